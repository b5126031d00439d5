/*
 * Manages the ordered page elements of a canvas and routes pointer input to the tool's handlers.
 * RebuildPageNames and InsertPage rewrite the Source of LayoutItem entries in Elements and set
 * Image to null on each item they change; InsertPage also keeps Items and ImageCache in step. The
 * mouse handlers first update the shared DragStart, EndPoint and DragEnd points. They then choose
 * which handlers run, and in what order, from IsEnabled3, IsCached2, ActiveChild and
 * ActiveElement. Hover points reach OnHoverPoint only when they fall inside the stretched layer
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Layout
{
    abstract partial class CanvasTool
    {
        /// <summary>
        /// Resets the pan before anything else. Sources are reassigned only when Elements holds
        /// more items than a count read from ConstantTable.
        /// </summary>
        public void RebuildPageNames()
        {
            ResetPan();
            if (this.Elements.Count > ConstantTable.GetInt32(13376))
            {
                System.Collections.Generic.List<string> layerSources =
                    new System.Collections.Generic.List<string>();
                foreach (LayoutItem layer in this.Elements)
                    if (!layer.IsBackgroundimage())
                        layerSources.Add(layer.Source);

                // Distinct keeps one entry per source, so elements that shared a source stop
                // sharing it. For example, sources A, A, B become [A, B], and a third
                // non-background element visited gets null.
                layerSources = layerSources.Distinct().ToList();

                // Sources are handed out by position over the non-background elements; background
                // layers keep their own source. Elements past the end of the distinct list get a null source.
                int next = 0;
                for (int i = ConstantTable.GetInt32(13380); i < this.Elements.Count; i += ConstantTable.GetInt32(13384))
                {
                    LayoutItem layer = (LayoutItem)this.Elements[i];
                    if (layer.IsBackgroundimage())
                        continue;
                    layer.Source = next < layerSources.Count ? layerSources[next] : null;
                    next++;
                    // Image is cleared because it no longer matches the new Source.
                    layer.Image = null;
                }
            }
        }
        /// <summary>
        /// Does nothing unless fileSource is longer than a table length, bm is non-null, and index
        /// is at or above a table minimum and below Elements.Count.
        /// </summary>
        public void InsertPage(string fileSource, BitmapImage bm, int index)
        {
            if (fileSource != null && fileSource.Length > ConstantTable.GetInt32(13388) && bm != null && index >= ConstantTable.GetInt32(13392) && index < this.Elements.Count)
            {
                // oldIndex starts at a sentinel and is overwritten on every match. If several
                // elements share fileSource, the last match visited wins.
                int oldIndex = ConstantTable.GetInt32(13396);
                for (int i = ConstantTable.GetInt32(13400); i < this.Elements.Count; i += ConstantTable.GetInt32(13404))
                {
                    if (fileSource == ((LayoutItem)this.Elements[i]).Source)
                        oldIndex = i;
                }
                // When fileSource is already on an element, the target and that element swap
                // sources, and bm is not stored. When index equals oldIndex, nothing changes.
                if (oldIndex != ConstantTable.GetInt32(13408))
                {
                    if (index != oldIndex)
                    {
                        LayoutItem l = (LayoutItem)this.Elements[index];
                        LayoutItem old = (LayoutItem)this.Elements[oldIndex];
                        String tmp = l.Source;
                        l.Source = old.Source;
                        old.Source = tmp;
                        l.Image = null;
                        old.Image = null;
                        return;
                    }
                }
                else
                {
                    // This is a new source. The loop counts the elements that share the target's
                    // source, and for a background layer the count keeps its initial value.
                    LayoutItem layer = (LayoutItem)this.Elements[index];
                    int uses = ConstantTable.GetInt32(13412);
                    if (!layer.IsBackgroundimage())
                    {
                        foreach (LayoutItem layerTmp in this.Elements)
                        {
                            if (layer.Source == layerTmp.Source)
                                uses += ConstantTable.GetInt32(13416);
                        }
                    }
                    // When the count equals the table value, the Items entry equal to the old
                    // source is replaced in place; otherwise fileSource is appended. If no entry
                    // matches, itemIndex keeps its initial table value and that slot is
                    // overwritten.
                    if (uses == ConstantTable.GetInt32(13420))
                    {
                        int itemIndex = ConstantTable.GetInt32(13424);
                        for (int p = ConstantTable.GetInt32(13428); p < this.Items.Count; p += ConstantTable.GetInt32(13432))
                        {
                            if (layer.Source.Equals(this.Items[p]))
                                itemIndex = p;
                        }
                        this.Items[itemIndex] = fileSource;
                    }
                    else
                    {
                        this.Items.Add(fileSource);
                    }

                    // bm is stored under fileSource before the layer is pointed at it.
                    this.ImageCache.Add(fileSource, bm);
                    layer.Source = fileSource;
                    layer.Image = null;
                }
            }
        }
        /// <summary>
        /// The current page is removed before Refresh, so the refresh reflects the removal.
        /// </summary>
        public void Stop()
        {
            RemoveCurrentPage();
            Refresh();
        }
        /// <summary>
        /// Draws Image through a CellOverlay bound to ActiveTool. The tick ratio uses double
        /// division, so 3 and 4 give 0.75 rather than integer 0. A CreatedTicks of zero gives
        /// infinity or NaN instead of throwing.
        /// </summary>
        public void Export()
        {
            CellOverlay overlay = new CellOverlay();
            overlay.Canvas = this.ActiveTool;

            Dictionary<String, Object> paramt = new Dictionary<String, Object>();
            // The parameter map holds a single entry whose key and value are the same string.
            paramt.Add(StringTable.GetString(13906), StringTable.GetString(13906));

            overlay.Draw(this.Image, (double)this.LastTicks / (double)this.CreatedTicks, this.Background,
                ConstantTable.GetInt32(13436) != 0, (LevelCode)ConstantTable.GetInt32(13440), paramt);
        }
        /// <summary>
        /// Background is the handler that Export passes to Draw.
        /// </summary>
        public void SetSettings(CallbackHandler handler) { this.Background = handler; }
        /// <summary>
        /// All three points are set to p, so each press starts a fresh drag.
        /// </summary>
        public void HandleMouseDown(PreviewHost host, Point p, double layerStretchWidth, double layerStretchHeight, MouseButtonEventArgs e)
        {
            this.DragStart = new Point(p.X, p.Y);
            this.EndPoint = new Point(p.X, p.Y);
            this.DragEnd = new Point(p.X, p.Y);
            // With neither flag set, OnMouseDown3 runs first, and OnMouseDown follows only while
            // ActiveChild still equals the table value. If both flags are set, only the points are
            // recorded.
            if ((!this.IsEnabled3) && (!this.IsCached2))
            {
                OnMouseDown3(host, p, layerStretchWidth, layerStretchHeight, e);
                if (this.ActiveChild != ConstantTable.GetInt32(13444))
                    return;
                OnMouseDown(host, p, layerStretchWidth, layerStretchHeight, e);

                return;
            }

            if ((this.IsEnabled3) && (!this.IsCached2))
            {
                OnMouseDown3(host, p, layerStretchWidth, layerStretchHeight, e);

                return;
            }
            if ((this.IsCached2) && (!this.IsEnabled3))
                OnMouseDown(host, p, layerStretchWidth, layerStretchHeight, e);
        }
        public void HandleMouseMove(PreviewHost host, Point p, double layerStretchWidth, double layerStretchHeight)
        {
            // EndPoint takes the previous DragEnd, so the pair spans the last step. For example, a
            // previous DragEnd of (10,10) and p of (12,15) give EndPoint (10,10) and DragEnd
            // (12,15).
            this.EndPoint = new Point(this.DragEnd.X, this.DragEnd.Y);
            this.DragEnd = new Point(p.X, p.Y);
            if ((!this.IsEnabled3) && (!this.IsCached2))
            {
                // The order depends on state. If this test holds, OnMouseMove runs first, and
                // ApplyDrag runs only if OnMouseMove leaves ActiveElement equal to the table
                // value. Otherwise ApplyDrag runs first, and OnMouseMove follows only if
                // ActiveChild matches.
                if ((this.ActiveChild == ConstantTable.GetInt32(13448)) &&
                    (this.ActiveElement != ConstantTable.GetInt32(13452)))
                {
                    OnMouseMove(host, p, layerStretchWidth, layerStretchHeight);
                    // ActiveElement is read again here because OnMouseMove may have changed it.
                    if (this.ActiveElement != ConstantTable.GetInt32(13456))
                        return;
                    ApplyDrag(host, p, layerStretchWidth, layerStretchHeight);
                    return;
                }
                ApplyDrag(host, p, layerStretchWidth, layerStretchHeight);
                if (this.ActiveChild != ConstantTable.GetInt32(13460))
                    return;
                OnMouseMove(host, p, layerStretchWidth, layerStretchHeight);

                return;
            }

            if ((this.IsEnabled3) && (!this.IsCached2))
            {
                ApplyDrag(host, p, layerStretchWidth, layerStretchHeight);

                return;
            }
            if ((this.IsCached2) && (!this.IsEnabled3))
                OnMouseMove(host, p, layerStretchWidth, layerStretchHeight);
        }
        /// <summary>
        /// Mirrors HandleMouseMove, with OnMouseUp in the place of OnMouseMove and OnMouseDown2 in
        /// the place of ApplyDrag. The same flag cases and state re-checks apply.
        /// </summary>
        public void HandleMouseUp(PreviewHost host, Point p, double layerStretchWidth, double layerStretchHeight, MouseButtonEventArgs e)
        {
            this.EndPoint = new Point(this.DragEnd.X, this.DragEnd.Y);
            this.DragEnd = new Point(p.X, p.Y);
            if ((!this.IsEnabled3) && (!this.IsCached2))
            {
                if ((this.ActiveChild == ConstantTable.GetInt32(13464)) &&
                    (this.ActiveElement != ConstantTable.GetInt32(13468)))
                {
                    OnMouseUp(host, p, layerStretchWidth, layerStretchHeight, e);
                    // ActiveElement is checked again after OnMouseUp, which may have changed it.
                    if (this.ActiveElement != ConstantTable.GetInt32(13472))
                        return;
                    OnMouseDown2(host, p, layerStretchWidth, layerStretchHeight, e);
                    return;
                }
                OnMouseDown2(host, p, layerStretchWidth, layerStretchHeight, e);
                if (this.ActiveChild != ConstantTable.GetInt32(13476))
                    return;
                OnMouseUp(host, p, layerStretchWidth, layerStretchHeight, e);

                return;
            }

            if ((this.IsEnabled3) && (!this.IsCached2))
            {
                OnMouseDown2(host, p, layerStretchWidth, layerStretchHeight, e);

                return;
            }
            if ((this.IsCached2) && (!this.IsEnabled3))
                OnMouseUp(host, p, layerStretchWidth, layerStretchHeight, e);
        }
        public virtual void HandleHoverPoint(PreviewHost host, Point p, double layerStretchWidth, double layerStretchHeight)
        {
            // Both ends of each bound are inclusive. The lower bounds come from ConstantTable and
            // the upper bounds are the stretched size. With a width of 200, x = 200 passes and x =
            // 200.5 is ignored.
            if ((p.X >= ConstantTable.GetDouble(13480)) &&
                (p.X <= layerStretchWidth) &&
                (p.Y >= ConstantTable.GetDouble(13488)) &&
                (p.Y <= layerStretchHeight))
            {
                OnHoverPoint(host, p, layerStretchWidth, layerStretchHeight);
            }
        }
        /// <summary>
        /// Empty by default, so hover has no effect unless a subclass overrides this method.
        /// </summary>
        public virtual void OnHoverPoint(PreviewHost host, Point p, double layerStretchWidth, double layerStretchHeight)
        {
        }
    }
}
