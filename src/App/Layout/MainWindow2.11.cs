namespace App.Layout {
    
    
    public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private void PanContent(System.Windows.Input.MouseEventArgs e) {
            System.Windows.Point position = this.GetContentPosition(e);
            this.dragOrigin = this.currentPoint;
            this.currentPoint = position;
            double deltaX = (this.currentPoint.X - this.dragOrigin.X);
            double deltaY = (this.currentPoint.Y - this.dragOrigin.Y);
            if ((this.dragContext == BinaryChoiceKind.dragging)) {
                this.origin = new System.Windows.Point((this.origin.X + (deltaX / this.contentBounds.Width)), (this.origin.Y + (deltaY / this.contentBounds.Height)));
                if ((this.origin.X < (this.renderBounds.Width / 10))) {
                    this.origin = new System.Windows.Point((this.renderBounds.Width / 20), this.origin.Y);
                }
                if ((this.origin.X > (1 
                            - (this.renderBounds.Width / 10)))) {
                    this.origin = new System.Windows.Point((1 
                                - (this.renderBounds.Width / 20)), this.origin.Y);
                }
                if ((this.origin.Y < (this.renderBounds.Height / 10))) {
                    this.origin = new System.Windows.Point(this.origin.X, (this.renderBounds.Height / 20));
                }
                if ((this.origin.Y > (1 
                            - (this.renderBounds.Height / 10)))) {
                    this.origin = new System.Windows.Point(this.origin.X, (1 
                                - (this.renderBounds.Height / 20)));
                }
                this.ZoomController.InvalidateVisual();
            }
            e.Handled = false;
        }
        
        private void HandleMouseRightButtonUp(System.Windows.Input.MouseEventArgs e) {
            e.Handled = false;
        }
        
        private System.Windows.Point GetContentPosition(System.Windows.Input.MouseEventArgs e) {
            System.Windows.Point position = e.GetPosition(this.ZoomHost);
            return new System.Windows.Point((position.X - this.contentBounds.X), (position.Y - this.contentBounds.Y));
        }
        
        private void zoomView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.dragContext = BinaryChoiceKind.dragging;
            System.Windows.Point point = this.GetContentPosition(e);
            this.dragStartPoint = point;
            this.dragOrigin = point;
            this.currentPoint = point;
            System.Windows.Rect bounds = default(System.Windows.Rect);
            bounds.X = (this.contentBounds.Width * this.renderBounds.X);
            bounds.Y = (this.contentBounds.Height * this.renderBounds.Y);
            bounds.Width = (this.contentBounds.Width 
                        * this.renderBounds.Width);
            bounds.Height = (this.contentBounds.Height 
                        * this.renderBounds.Height);
            System.Windows.Rect hitBounds = System.Windows.Rect.Inflate(bounds, 10, 10);
            if (hitBounds.Contains(point)) {
                this.dragContext = BinaryChoiceKind.dragging;
                this.ZoomHost.Cursor = System.Windows.Input.Cursors.SizeAll;
            }
            else {
                this.dragContext = BinaryChoiceKind.waitingdragging;
            }
            e.Handled = false;
        }
        
        private void zoomView_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            System.Windows.Point position = this.GetContentPosition(e);
            this.dragOrigin = this.currentPoint;
            this.currentPoint = position;
            if ((this.dragContext != BinaryChoiceKind.zooming)) {
                this.ZoomHost.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            this.dragContext = BinaryChoiceKind.Moving;
            e.Handled = false;
        }
        
        private void zoomView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            e.Handled = false;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.isClosing) {
                return;
            }
            this.isClosing = true;
            System.Uri resourceLocater = new System.Uri("/5670dd31da17e356decf66e993175ae13;component/main.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}
