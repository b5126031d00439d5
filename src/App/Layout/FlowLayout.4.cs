/*
 * Renders a list of rectangular items into a container visual, either for on-screen editing or for
 * export, and then adds editing overlays on top. RenderLayer builds one intermediate layer and
 * optionally gives it a drop shadow. It draws each item that falls near the visible band as a
 * filled frame with its image, or as a placeholder outline. It then attaches that layer to the
 * target and draws the drag preview, outlines, corner icons, guide line and spacing label straight
 * onto the target. The shared state read here is Elements, ActiveElement, Cursor, Anchor,
 * IsSelecting, DragStart and DragEnd, and the drag overlays only line up when DragStart and
 * DragEnd are current for the ongoing drag.
 */
namespace App.Layout {
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.ComponentModel;
    
    
    internal partial class FlowLayout : CanvasTool {
        
        /// <summary>
        /// Every visual created here is appended to target, directly or through the intermediate
        /// layer, and nothing is removed. Calling this twice on the same target therefore stacks
        /// two renderings. progressStart and progressRange are used only when worker is non-null
        /// and isExport is true.
        /// </summary>
        public override void RenderLayer(System.Windows.Media.ContainerVisual target, double width, double height, double viewTop, double viewHeight, bool isExport, System.ComponentModel.BackgroundWorker worker, double progressStart, double progressRange) {
            // Assigned only in the drag-preview branch, where it is set from activeRect plus the
            // drag delta.
            System.Windows.Rect dragRect = default(System.Windows.Rect);
            // When Elements is too small, the method returns before anything is added to target,
            // so the editing overlays and guide are skipped as well.
            if ((StaticHolder10.Call(this.Elements) <= ConstantTable.GetInt(21208))) {
                return;
            }
            // All item frames and images go into this layer rather than into target, so a shadow
            // effect set on the layer applies to them but not to the overlays drawn on target
            // later.
            System.Windows.Media.ContainerVisual layer = StaticHolder34.Invoke();
            double shadowExtent;
            // Keeps this default value unless IsFlipped is set. It feeds the visibility tolerance
            // in the item loop.
            shadowExtent = ConstantTable.GetDouble(21212);
            if (this.IsFlipped) {
                System.Windows.Media.Effects.DropShadowEffect shadow = StaticHolder22.Invoke();
                // Each shadow quantity is scaled by width over a constant, so the shadow grows
                // with the rendered width. This keeps an export at a larger width looking the same
                // as the on-screen view.
                ServiceHolder127.Call(shadow, this.Margin*ConstantTable.GetDouble(21220)*(width/ConstantTable.GetDouble(21228)));
                ServiceHolder47.Call(shadow, ConstantTable.GetDouble(21236));
                double horizontalShadow = this.Left*(width/ConstantTable.GetDouble(21244))*ConstantTable.GetDouble(21252);
                double verticalShadow = this.MinWidth*(width/ConstantTable.GetDouble(21260))*ConstantTable.GetDouble(21268);
                // shadowExtent becomes the larger of the two offsets. For example, horizontal 3
                // and vertical 4 give 4.
                shadowExtent = ((horizontalShadow > verticalShadow) 
                            ? horizontalShadow
                            : verticalShadow);
                // The direction comes from the vertical and horizontal offsets taken as a pair
                // (vertical first), then multiplied by a constant.
                SharedInstanceHolder08.Call(shadow, InstanceHolder081.Invoke(verticalShadow, horizontalShadow) * ConstantTable.GetDouble(21276));
                // The depth is derived from the squared length of the offset. With 3 and 4 the
                // argument is 9 + 16 = 25.
                StaticHolder45.Call(shadow, Holder97.Invoke(((horizontalShadow*horizontalShadow) + (verticalShadow*verticalShadow))));
                // Export and on-screen rendering use different RenderingBias values, each read
                // from the constant table.
                if (isExport) {
                    SingletonHolder86.Call(shadow, ((System.Windows.Media.Effects.RenderingBias)(ConstantTable.GetInt(21284))));
                }
                else {
                    SingletonHolder86.Call(shadow, ((System.Windows.Media.Effects.RenderingBias)(ConstantTable.GetInt(21288))));
                }
                // Attaches the configured shadow to the layer, so it covers every item drawn into
                // the layer below.
                InstanceHolder065.Call(layer, shadow);
            }
            double radius;
            // radius is the corner radius for frames, outlines and selection rings. scaledGap is
            // passed to ExpandItemBounds. inset shrinks the frame to the image rectangle.
            radius = this.MeasureDistance(width, height);
            double scaledGap;
            scaledGap = this.MeasureScaledDistance(width, height);
            double inset;
            inset = this.MeasureExtent(width, height);
            double opacity;
            // opacity scales the fill alpha and the image opacity for every item drawn after this
            // point.
            opacity = ConstantTable.GetDouble(21292);
            // Only on screen, and only for the two matching cursor modes, the active item's image
            // is drawn first at a fixed opacity. opacity is then switched for all later items,
            // including the active one when the loop reaches it.
            if ((this.ActiveElement >= ConstantTable.GetInt(21300))) {
                if ((((int)this.Cursor == ConstantTable.GetInt(21304)) 
                            || ((int)this.Cursor == ConstantTable.GetInt(21308)))) {
                    if ((isExport == false)) {
                        RectItem activeItem = ((RectItem)(StaticHolder65.Call(this.Elements, this.ActiveElement)));
                        if ((activeItem.IsEmpty() == false)) {
                            System.Windows.Rect activeBounds;
                            activeBounds = this.ExpandItemBounds(activeItem, scaledGap, width, height);
                            System.Windows.Rect activeImageRect;
                            activeImageRect = Logger.AdjustRect(activeBounds, inset, inset);
                            this.DrawImage(layer, this.LoadBitmap(activeItem.ImagePath, isExport, ConstantTable.GetInt(21312)), activeImageRect, activeItem.IconHandler, ConstantTable.GetDouble(21316));
                            opacity = ConstantTable.GetDouble(21324);
                        }
                    }
                }
            }
            System.Windows.Rect activeRect = default(System.Windows.Rect);
            // The loop draws into the layer in element order, so later elements paint over earlier
            // ones.
            for (int index = ConstantTable.GetInt(21332); (index 
                        < StaticHolder10.Call(this.Elements)); index = (index + ConstantTable.GetInt(21524))) {
                // Progress is reported only during an export with a worker, and only when the
                // element count exceeds a threshold. For example, progressStart 20, progressRange
                // 50 and index 3 of 10 report 20 + 50 × 0.3 = 35, truncated to int.
                if (((worker != null) 
                            && isExport)) {
                    if ((StaticHolder10.Call(this.Elements) > ConstantTable.GetInt(21336))) {
                        Holder128.Call(worker, ((int)((progressStart + (progressRange * ((double)(index) / (double)(StaticHolder10.Call(this.Elements))))))));
                    }
                }
                RectItem item = ((RectItem)(StaticHolder65.Call(this.Elements, index)));
                System.Windows.Rect bounds = this.ExpandItemBounds(item, scaledGap, width, height);
                // An item is drawn unless its bounds lie wholly above or wholly below the band
                // from viewTop to viewTop + viewHeight. Each side of the band is moved by a
                // constant and by a multiple of shadowExtent, so the tolerance changes when a
                // shadow is configured.
                if (((((DefaultInstanceHolder06.Invoke(ref bounds) + Holder39.Invoke(ref bounds)) 
                            < ((viewTop - ConstantTable.GetDouble(21340)) 
                            - (ConstantTable.GetDouble(21348) * shadowExtent))) == false) 
                            && ((DefaultInstanceHolder06.Invoke(ref bounds) 
                            > (((viewTop + viewHeight) 
                            + ConstantTable.GetDouble(21356)) + (ConstantTable.GetDouble(21364) * shadowExtent))) == false))) {
                    // imageRect stays default for empty items and for items that no Anchor branch
                    // draws. That default is what activeRect receives when such an item is active.
                    System.Windows.Rect imageRect = default(System.Windows.Rect);
                    if ((item.IsEmpty() == false)) {
                        if (((int)this.Anchor == ConstantTable.GetInt(21372))) {
                            // For non-active items the test uses one constant, and for the active
                            // item it depends on Cursor. The result is bitwise-ORed with isExport,
                            // so during an export every non-empty item in this anchor mode is
                            // drawn regardless of selection state.
                            if (((((this.ActiveElement != index) 
                                        ? ConstantTable.GetInt(21392) 
                                        : (((int)this.Cursor == ConstantTable.GetInt(21376))
                                            ? ConstantTable.GetInt(21388)
                                            : (((((int)this.Cursor == ConstantTable.GetInt(21380))
                                                ? 1
                                                : 0) 
                                        == ConstantTable.GetInt(21384)) ? 1 : 0))) | (isExport ? 1 : 0)) != 0)) {
                                imageRect = Logger.AdjustRect(bounds, inset, inset);
                                System.Windows.Media.DrawingVisual frameVisual = Holder134.Invoke();
                                using (var frameContext = SharedInstanceHolder19.Call(frameVisual)) {
                                    // The fill colour copies three channels from BorderColor and
                                    // takes its alpha from a constant times opacity, cast to byte.
                                    // Lowering opacity therefore fades the frame fill.
                                    SingletonHolder102.Call(frameContext, InstanceHolder21.Invoke(Holder17.Invoke(((byte)((ConstantTable.GetDouble(21396) * opacity))), ServiceHolder44.Invoke(ref this.BorderColor), InstanceHolder068.Invoke(ref this.BorderColor), ServiceHolder17.Invoke(ref this.BorderColor))), null, bounds, radius, radius);
                                }
                                SingletonHolder18.Call(ServiceHolder16.Call(layer), frameVisual);
                                // The image corner radius is radius minus inset, so the image
                                // corners sit inside the frame corners. For example, radius 12 and
                                // inset 4 give 8.
                                this.DrawImage(layer, item.ImagePath, isExport, (ConstantTable.GetInt(21404) != 0), imageRect, item.IconHandler, opacity, (radius - inset));
                            }
                        }
                        else {
                            // Items whose Anchor matches neither branch are not drawn at all,
                            // although their selection ring can still be drawn below.
                            if (((int)this.Anchor == 0)) {
                                System.Windows.Media.Imaging.BitmapImage bitmap = this.LoadBitmap(item.ImagePath, (ConstantTable.GetInt(21408) != 0), ConstantTable.GetInt(21412));
                                System.Windows.Rect fitRect;
                                // Compares the bounds' aspect ratio (InstanceHolder08 over
                                // Holder39) with the bitmap's ratio (SharedHolder11 over
                                // ServiceHolder43) to choose which side drives the fit. With a
                                // bounds ratio of 2 and a bitmap ratio of 1.5, this branch runs:
                                // the height is kept and fitWidth = fitHeight × 1.5.
                                if (((InstanceHolder08.Invoke(ref bounds) 
                                                / Holder39.Invoke(ref bounds)) 
                                                > (SharedHolder11.Call(bitmap) / ServiceHolder43.Call(bitmap)))) {
                                    double fitHeight = (Holder39.Invoke(ref bounds) - (ConstantTable.GetDouble(21416) * inset));
                                    double fitWidth = (fitHeight * (SharedHolder11.Call(bitmap) / ServiceHolder43.Call(bitmap)));
                                    // The horizontal adjustment is the width left over after
                                    // removing fitWidth and a multiple of inset, divided by a
                                    // constant. The vertical adjustment is a fixed constant.
                                    fitRect = Logger.AdjustRect(bounds, ((InstanceHolder08.Invoke(ref bounds) - fitWidth) 
                                                    - (ConstantTable.GetDouble(21424) * inset)) / ConstantTable.GetDouble(21432), ConstantTable.GetDouble(21440));
                                }
                                else {
                                    // The bitmap is relatively wider here, so the width drives the
                                    // fit and fitHeight follows from the inverted bitmap ratio.
                                    // The vertical adjustment is then computed from the height
                                    // that is left over.
                                    double fitWidth = (InstanceHolder08.Invoke(ref bounds) - (ConstantTable.GetDouble(21448) * inset));
                                    double fitHeight = (fitWidth * (ServiceHolder43.Call(bitmap) / SharedHolder11.Call(bitmap)));
                                    fitRect = Logger.AdjustRect(bounds, ConstantTable.GetDouble(21456), ((Holder39.Invoke(ref bounds) - fitHeight) 
                                                    - (ConstantTable.GetDouble(21464) * inset)) / ConstantTable.GetDouble(21472));
                                }
                                imageRect = Logger.AdjustRect(fitRect, inset, inset);
                                System.Windows.Media.DrawingVisual fitVisual = Holder134.Invoke();
                                using (var fitContext = SharedInstanceHolder19.Call(fitVisual)) {
                                    // Unlike the other anchor mode, the frame fill here uses
                                    // fitRect rather than the full item bounds, so it hugs the
                                    // fitted image.
                                    SingletonHolder102.Call(fitContext, InstanceHolder21.Invoke(Holder17.Invoke(((byte)((ConstantTable.GetDouble(21480) * opacity))), ServiceHolder44.Invoke(ref this.BorderColor), InstanceHolder068.Invoke(ref this.BorderColor), ServiceHolder17.Invoke(ref this.BorderColor))), null, fitRect, radius, radius);
                                }
                                SingletonHolder18.Call(ServiceHolder16.Call(layer), fitVisual);
                                // No IconHandler is passed in this mode, unlike the other anchor
                                // branch.
                                this.DrawImage(layer, item.ImagePath, isExport, (ConstantTable.GetInt(21488) != 0), imageRect, null, opacity, (radius - inset));
                            }
                        }
                    }
                    else {
                        // Empty items produce nothing during an export. On screen they get a
                        // two-pen outline and an optional hint.
                        if ((isExport == false)) {
                            System.Windows.Media.DrawingVisual placeholderVisual = Holder134.Invoke();
                            using (var placeholderContext = SharedInstanceHolder19.Call(placeholderVisual)) {
                                System.Windows.Media.Pen outerPen = InstanceHolder018.Invoke(InstanceHolder05.Invoke(), ConstantTable.GetDouble(21492));
                                ServiceHolder14.Call(outerPen, ServiceHolder45.Invoke());
                                System.Windows.Media.Pen innerPen = InstanceHolder018.Invoke(Holder74.Invoke(), ConstantTable.GetDouble(21500));
                                ServiceHolder14.Call(innerPen, ServiceHolder45.Invoke());
                                // Both pens stroke the same rounded rectangle, one after the
                                // other, with no fill. The inner pen is drawn second and so lies
                                // on top of the outer one.
                                SingletonHolder102.Call(placeholderContext, null, outerPen, bounds, radius, radius);
                                SingletonHolder102.Call(placeholderContext, null, innerPen, bounds, radius, radius);
                            }
                            SingletonHolder18.Call(ServiceHolder16.Call(layer), placeholderVisual);
                            if ((item.HideHint == false)) {
                                // The hint is placed by ComputeImageRect from the item bounds and
                                // drawn into the layer, so it also receives any shadow.
                                System.Windows.Rect hintRect = this.ComputeImageRect(bounds);
                                this.RenderTo(hintRect, item.HintFlag, layer);
                            }
                        }
                    }
                    // The selection ring is drawn only for the active item and only while it
                    // passes the visibility test. activeRect is therefore left at its default
                    // whenever the active item is off-band.
                    if (((isExport == false) 
                                && (this.ActiveElement == index))) {
                        // Recorded for the drag preview after the loop, which offsets this
                        // rectangle by the drag delta.
                        activeRect = imageRect;
                        System.Windows.Media.DrawingVisual selectionVisual = Holder134.Invoke();
                        using (var selectionContext = SharedInstanceHolder19.Call(selectionVisual)) {
                            SingletonHolder102.Call(selectionContext, null, InstanceHolder018.Invoke(InstanceHolder05.Invoke(), ConstantTable.GetDouble(21508)), bounds, radius, radius);
                            SingletonHolder102.Call(selectionContext, null, InstanceHolder018.Invoke(StaticHolder49.Invoke(), ConstantTable.GetDouble(21516)), bounds, radius, radius);
                        }
                        SingletonHolder18.Call(ServiceHolder16.Call(layer), selectionVisual);
                    }
                }
            }
            // The layer is attached here, before the overlays, so every visual added to target
            // afterwards appears above the items and is not shadowed.
            SingletonHolder18.Call(ServiceHolder16.Call(target), layer);
            if (((this.ActiveElement >= ConstantTable.GetInt(21528)) 
                        && (isExport == false))) {
                RectItem selected = ((RectItem)(StaticHolder65.Call(this.Elements, this.ActiveElement)));
                // While selecting in any cursor mode other than the two excluded ones, a drag
                // preview and item outlines are shown. Otherwise the corner icons are shown
                // instead.
                if ((this.IsSelecting 
                            && (((int)this.Cursor != ConstantTable.GetInt(21532)) 
                            && ((int)this.Cursor != ConstantTable.GetInt(21536))))) {
                    if ((selected.IsEmpty() == false)) {
                        // The preview keeps activeRect's size and shifts its position by DragEnd
                        // minus DragStart. For example, activeRect at (100, 50) with a drag from
                        // (10, 10) to (30, 5) gives (120, 45).
                        Holder143.Invoke(ref dragRect, (DefaultInstanceHolder03.Invoke(ref activeRect) + (StaticHolder54.Invoke(ref this.DragEnd) - StaticHolder54.Invoke(ref this.DragStart))), (DefaultInstanceHolder06.Invoke(ref activeRect) + (SingletonHolder68.Invoke(ref this.DragEnd) - SingletonHolder68.Invoke(ref this.DragStart))), InstanceHolder08.Invoke(ref activeRect), Holder39.Invoke(ref activeRect));
                        if (((int)this.Anchor == ConstantTable.GetInt(21540))) {
                            this.DrawImage(target, selected.ImagePath, isExport, (ConstantTable.GetInt(21544) != 0), dragRect, selected.IconHandler, ConstantTable.GetDouble(21548));
                        }
                        else {
                            if (((int)this.Anchor == 0)) {
                                this.DrawImage(target, selected.ImagePath, isExport, (ConstantTable.GetInt(21556) != 0), dragRect, null, ConstantTable.GetDouble(21560));
                            }
                        }
                    }
                    // Outlines are drawn onto target for the elements this loop visits, the active
                    // one included, without the visibility test used in the main loop.
                    for (int otherIndex = ConstantTable.GetInt(21568); (otherIndex 
                                < StaticHolder10.Call(this.Elements)); otherIndex = (otherIndex + ConstantTable.GetInt(21588))) {
                        RectItem otherItem = ((RectItem)(StaticHolder65.Call(this.Elements, otherIndex)));
                        System.Windows.Rect otherBounds = this.ExpandItemBounds(otherItem, scaledGap, width, height);
                        System.Windows.Media.DrawingVisual outlineVisual = Holder134.Invoke();
                        using (var outlineContext = SharedInstanceHolder19.Call(outlineVisual)) {
                            System.Windows.Media.Pen outerPen = InstanceHolder018.Invoke(InstanceHolder05.Invoke(), ConstantTable.GetDouble(21572));
                            System.Windows.Media.Pen innerPen = InstanceHolder018.Invoke(Holder74.Invoke(), ConstantTable.GetDouble(21580));
                            SingletonHolder102.Call(outlineContext, null, outerPen, otherBounds, radius, radius);
                            SingletonHolder102.Call(outlineContext, null, innerPen, otherBounds, radius, radius);
                        }
                        SingletonHolder18.Call(ServiceHolder16.Call(target), outlineVisual);
                    }
                }
                else {
                    // This reads the same element as selected above. The icons appear only for a
                    // non-empty item in the matching Anchor mode.
                    RectItem handleItem = ((RectItem)(StaticHolder65.Call(this.Elements, this.ActiveElement)));
                    if (((handleItem.IsEmpty() == false) 
                                && ((int)this.Anchor == ConstantTable.GetInt(21592)))) {
                        // Each icon is shown when not selecting, or when the cursor mode belongs
                        // to that icon. Only that icon follows the drag.
                        if (((this.IsSelecting == false) 
                                    || ((int)this.Cursor == ConstantTable.GetInt(21596)))) {
                            System.Windows.Point rotatePoint = this.TopLeft;
                            if ((this.IsSelecting 
                                        && ((int)this.Cursor == ConstantTable.GetInt(21600)))) {
                                // The icon's origin is shifted by the drag delta on both axes, in
                                // the same way as the drag preview.
                                ServiceHolder35.Invoke(ref rotatePoint, (StaticHolder54.Invoke(ref rotatePoint) + (StaticHolder54.Invoke(ref this.DragEnd) - StaticHolder54.Invoke(ref this.DragStart))));
                                SingletonHolder61.Invoke(ref rotatePoint, (SingletonHolder68.Invoke(ref rotatePoint) + (SingletonHolder68.Invoke(ref this.DragEnd) - SingletonHolder68.Invoke(ref this.DragStart))));
                            }
                            System.Windows.Media.DrawingVisual rotateVisual = Holder134.Invoke();
                            using (var rotateContext = SharedInstanceHolder19.Call(rotateVisual)) {
                                // The icon is drawn at its own measured size with its top-left
                                // corner at rotatePoint.
                                SharedHolder27.Call(rotateContext, this.RotateIcon, new System.Windows.Rect(StaticHolder54.Invoke(ref rotatePoint), SingletonHolder68.Invoke(ref rotatePoint), SharedHolder11.Call(this.RotateIcon), ServiceHolder43.Call(this.RotateIcon)));
                            }
                            SingletonHolder18.Call(ServiceHolder16.Call(target), rotateVisual);
                        }
                        if (((this.IsSelecting == false) 
                                    || ((int)this.Cursor == ConstantTable.GetInt(21604)))) {
                            // Mirrors the rotate-icon logic, using TopRight, CopyIcon and their
                            // own cursor modes.
                            System.Windows.Point copyPoint = this.TopRight;
                            if ((this.IsSelecting 
                                        && ((int)this.Cursor == ConstantTable.GetInt(21608)))) {
                                ServiceHolder35.Invoke(ref copyPoint, (StaticHolder54.Invoke(ref copyPoint) + (StaticHolder54.Invoke(ref this.DragEnd) - StaticHolder54.Invoke(ref this.DragStart))));
                                SingletonHolder61.Invoke(ref copyPoint, (SingletonHolder68.Invoke(ref copyPoint) + (SingletonHolder68.Invoke(ref this.DragEnd) - SingletonHolder68.Invoke(ref this.DragStart))));
                            }
                            System.Windows.Media.DrawingVisual copyVisual = Holder134.Invoke();
                            using (var copyContext = SharedInstanceHolder19.Call(copyVisual)) {
                                SharedHolder27.Call(copyContext, this.CopyIcon, new System.Windows.Rect(StaticHolder54.Invoke(ref copyPoint), SingletonHolder68.Invoke(ref copyPoint), SharedHolder11.Call(this.CopyIcon), ServiceHolder43.Call(this.CopyIcon)));
                            }
                            SingletonHolder18.Call(ServiceHolder16.Call(target), copyVisual);
                        }
                    }
                }
            }
            // The guide appears only in compact mode while selecting on screen. Cursor chooses
            // between a vertical line and a horizontal line.
            if ((this.IsSelecting 
                        && (this.isCompact 
                        && (isExport == false)))) {
                System.Windows.Media.DrawingVisual guideVisual = Holder134.Invoke();
                using (var guideContext = SharedInstanceHolder19.Call(guideVisual)) {
                    System.Windows.Media.Pen guidePen = InstanceHolder018.Invoke(ServiceHolder62.Invoke(), ConstantTable.GetDouble(21612));
                    if (((int)this.Cursor == ConstantTable.GetInt(21620))) {
                        // lineSpacing acts as a fraction of the width. For example, a width of 800
                        // and a lineSpacing of 0.25 put the vertical line at x = 200, with
                        // constants extending its ends.
                        Holder117.Call(guideContext, guidePen, new System.Windows.Point((width * this.lineSpacing), ConstantTable.GetDouble(21624)), new System.Windows.Point((width * this.lineSpacing), (height + ConstantTable.GetDouble(21632))));
                    }
                    else {
                        if (((int)this.Cursor == ConstantTable.GetInt(21640))) {
                            // The horizontal variant places the line at height × lineSpacing in
                            // the same way.
                            Holder117.Call(guideContext, guidePen, new System.Windows.Point(ConstantTable.GetDouble(21644), (height * this.lineSpacing)), new System.Windows.Point((width + ConstantTable.GetDouble(21652)), (height * this.lineSpacing)));
                        }
                    }
                }
                SingletonHolder18.Call(ServiceHolder16.Call(target), guideVisual);
            }
            // While selecting on screen in either of two cursor modes, the current lineSpacing is
            // shown as text next to the pointer.
            if (((isExport == false) 
                        && (this.IsSelecting == true))) {
                if ((((int)this.Cursor == ConstantTable.GetInt(21660)) 
                            || ((int)this.Cursor == ConstantTable.GetInt(21664)))) {
                    // The text is formatted from a format string in StringTable with lineSpacing
                    // as its argument.
                    string label = InstanceHolder087.Invoke(StringTable.Get(30560), ((object)(this.lineSpacing)));
                    System.Windows.Media.DrawingVisual labelVisual = Holder134.Invoke();
                    using (var labelContext = SharedInstanceHolder19.Call(labelVisual)) {
                        System.Windows.Media.FormattedText labelText = Holder08.Invoke(label, ServiceHolder85.Invoke(), ((System.Windows.FlowDirection)(ConstantTable.GetInt(21668))), ServiceHolder21.Invoke(StringTable.Get(30575)), ConstantTable.GetDouble(21672), ServiceHolder112.Invoke());
                        // The label is anchored at DragEnd plus fixed offsets, so it follows the
                        // drag as the method is called again.
                        Holder52.Call(labelContext, labelText, new System.Windows.Point((StaticHolder54.Invoke(ref this.DragEnd) + ConstantTable.GetDouble(21680)), (SingletonHolder68.Invoke(ref this.DragEnd) + ConstantTable.GetDouble(21688))));
                    }
                    SingletonHolder18.Call(ServiceHolder16.Call(target), labelVisual);
                }
            }
        }
    }
}
