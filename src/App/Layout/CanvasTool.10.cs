/*
 * Draws each page of the canvas into a WPF container and answers questions about the active
 * element and active page. Render walks Pages in order, and for each page builds a background
 * visual and a text visual from the page's bounds, transform and formatted text. It then attaches
 * optional drop shadows and appends both visuals to the container. When dragging with an outline,
 * it adds one more visual with guide lines. The smaller methods read the shared ActiveElement and
 * ActiveChild indices, which select an entry in Elements or Pages.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace App.Layout
{
    internal abstract partial class CanvasTool
    {
        /// <summary>
        /// Returns without touching the container when the StaticHolder10 value for Pages is at or
        /// below a table constant. Otherwise each page adds a background visual and then its text
        /// visual, so the two stay adjacent and in that order for every page.
        /// </summary>
        public void Render(ContainerVisual container, double width, double height, bool isPreview)
        {
            if (StaticHolder10.Invoke(Pages) <= ConstantTable.GetInt(14360))
            {
                return;
            }
            int index = ConstantTable.GetInt(14364);
            while (index < StaticHolder10.Invoke(Pages))
            {
                PageItem page = (PageItem)StaticHolder65.Invoke(Pages, index);
                Rect bounds = page.GetBounds(width, LastTicks, CreatedTicks, isPreview);
                TransformGroup transform = page.GetTransform(width, height);
                // The background rectangle is the page bounds passed through Logger.Expand with
                // negative amounts. Both amounts are built from the sum of two values read from
                // bounds, scaled by table constants.
                Rect background = Logger.Expand(bounds,
                    -(InstanceHolder08.Call(ref bounds) + Holder39.Call(ref bounds)) * ConstantTable.GetDouble(14368) * ConstantTable.GetDouble(14376),
                    -(InstanceHolder08.Call(ref bounds) + Holder39.Call(ref bounds)) * ConstantTable.GetDouble(14384) * ConstantTable.GetDouble(14392));
                DrawingVisual textVisual = Holder134.Call();
                DrawingVisual backgroundVisual = Holder134.Call();
                // The text context is opened inside the background context's try block. Each
                // context is therefore handed to ServiceHolder74 in its own finally, even if
                // drawing throws part way.
                DrawingContext backgroundContext = SharedInstanceHolder19.Invoke(backgroundVisual);
                try
                {
                    DrawingContext textContext = SharedInstanceHolder19.Invoke(textVisual);
                    try
                    {
                        // The same transform is pushed on both contexts, so the text and its
                        // background line up.
                        SharedHolder04.Invoke(textContext, transform);
                        SharedHolder04.Invoke(backgroundContext, transform);
                        FormattedText text = page.CreateText(width, LastTicks, CreatedTicks);
                        Holder52.Invoke(textContext, text, new Point(DefaultInstanceHolder03.Call(ref bounds), DefaultInstanceHolder06.Call(ref bounds)));
                        Holder87.Invoke(backgroundContext, InstanceHolder21.Call(page.Background), null, background);
                        Rect frame = page.GetFrame(bounds);
                        // Only the active page gets the selection frame, and only outside preview.
                        // A non-active page gets a frame with the modified pen only while
                        // dragging.
                        if (!isPreview && ActiveChild == index)
                        {
                            Holder87.Invoke(textContext, null, InstanceHolder018.Call(Holder88.Call(), ConstantTable.GetDouble(14416)), frame);
                            // Side handles are skipped when ActiveChild is below a table constant,
                            // or while dragging with Cursor equal to a table value.
                            if (!(ActiveChild < ConstantTable.GetInt(14424) || isPreview || IsDragging && (int)Cursor == ConstantTable.GetInt(14428)))
                            {
                                // right is the larger of X and X plus the width value, and left is
                                // the smaller. This keeps the handles correct if the second value
                                // is negative: with X=10 and width=-4, right=10 and left=6.
                                double right = DefaultInstanceHolder03.Call(ref frame) < DefaultInstanceHolder03.Call(ref frame) + InstanceHolder08.Call(ref frame)
                                    ? DefaultInstanceHolder03.Call(ref frame) + InstanceHolder08.Call(ref frame)
                                    : DefaultInstanceHolder03.Call(ref frame);
                                double left = DefaultInstanceHolder03.Call(ref frame) > DefaultInstanceHolder03.Call(ref frame) + InstanceHolder08.Call(ref frame)
                                    ? DefaultInstanceHolder03.Call(ref frame) + InstanceHolder08.Call(ref frame)
                                    : DefaultInstanceHolder03.Call(ref frame);
                                // Both handles sit at the same vertical position, derived from the
                                // frame's top value plus its height value divided by a table
                                // constant.
                                double middle = DefaultInstanceHolder06.Call(ref frame) + Holder39.Call(ref frame) / ConstantTable.GetDouble(14432);
                                DrawHandle(new Point(right, middle), textContext);
                                DrawHandle(new Point(left, middle), textContext);
                            }
                        }
                        else if (IsDragging && !isPreview)
                        {
                            Pen pen = InstanceHolder018.Call(Holder74.Call(), ConstantTable.GetDouble(14440));
                            ServiceHolder14.Invoke(pen, ServiceHolder45.Call());
                            Holder87.Invoke(textContext, null, pen, frame);
                        }
                    }
                    finally
                    {
                        if (textContext != null)
                        {
                            ServiceHolder74.Invoke(textContext);
                        }
                    }
                }
                finally
                {
                    if (backgroundContext != null)
                    {
                        ServiceHolder74.Invoke(backgroundContext);
                    }
                }
                // Shadows are attached to the visuals after their contexts have been closed. The
                // text and background each get their own DropShadowEffect, with different table
                // constants but the same page softness and offsets.
                if (page.HasShadow)
                {
                    DropShadowEffect textShadow = StaticHolder22.Call();
                    // The blur is scaled by the render width and page.ShadowSoftness, so the
                    // shadow keeps its look at different output sizes.
                    ServiceHolder127.Invoke(textShadow, ConstantTable.GetDouble(14448) * (width / ConstantTable.GetDouble(14456)) * page.ShadowSoftness);
                    ServiceHolder47.Invoke(textShadow, ConstantTable.GetDouble(14464));
                    double textOffsetX = ConstantTable.GetDouble(14472) * page.ShadowOffsetX * (width * ConstantTable.GetDouble(14480) / ConstantTable.GetDouble(14488));
                    double textOffsetY = ConstantTable.GetDouble(14496) * page.ShadowOffsetY * (width * ConstantTable.GetDouble(14504) / ConstantTable.GetDouble(14512));
                    // The direction comes from InstanceHolder081 applied to the Y and X offsets,
                    // scaled by a constant. The depth comes from Holder97 applied to the sum of
                    // the squared offsets, so both follow the page's X/Y shadow offset.
                    SharedInstanceHolder08.Invoke(textShadow, InstanceHolder081.Call(textOffsetY, textOffsetX) * ConstantTable.GetDouble(14520));
                    StaticHolder45.Invoke(textShadow, Holder97.Call(textOffsetX * textOffsetX + textOffsetY * textOffsetY));
                    // Preview and final output use different RenderingBias values taken from the
                    // table.
                    if (isPreview)
                    {
                        SingletonHolder86.Invoke(textShadow, (RenderingBias)ConstantTable.GetInt(14528));
                    }
                    else
                    {
                        SingletonHolder86.Invoke(textShadow, (RenderingBias)ConstantTable.GetInt(14532));
                    }
                    InstanceHolder065.Invoke(textVisual, textShadow);
                    DropShadowEffect backgroundShadow = StaticHolder22.Call();
                    ServiceHolder127.Invoke(backgroundShadow, ConstantTable.GetDouble(14536) * (width / ConstantTable.GetDouble(14544)) * page.ShadowSoftness);
                    ServiceHolder47.Invoke(backgroundShadow, ConstantTable.GetDouble(14552));
                    double backgroundOffsetX = page.ShadowOffsetX * (width / ConstantTable.GetDouble(14560)) * ConstantTable.GetDouble(14568);
                    double backgroundOffsetY = page.ShadowOffsetY * (width / ConstantTable.GetDouble(14576)) * ConstantTable.GetDouble(14584);
                    SharedInstanceHolder08.Invoke(backgroundShadow, InstanceHolder081.Call(backgroundOffsetY, backgroundOffsetX) * ConstantTable.GetDouble(14592));
                    StaticHolder45.Invoke(backgroundShadow, Holder97.Call(backgroundOffsetX * backgroundOffsetX + backgroundOffsetY * backgroundOffsetY));
                    if (isPreview)
                    {
                        SingletonHolder86.Invoke(backgroundShadow, (RenderingBias)ConstantTable.GetInt(14600));
                    }
                    else
                    {
                        SingletonHolder86.Invoke(backgroundShadow, (RenderingBias)ConstantTable.GetInt(14604));
                    }
                    InstanceHolder065.Invoke(backgroundVisual, backgroundShadow);
                }
                // Only the background visual is tagged with page.Key.
                Holder38.Invoke(backgroundVisual, page.Key);
                SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), backgroundVisual);
                SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), textVisual);
                // The step is a table constant; the loop ends once index reaches the
                // StaticHolder10 count for Pages.
                index += ConstantTable.GetInt(14608);
            }
            // Guides are drawn only while dragging with HasOutline set and outside preview. They
            // go into one extra visual appended after every page, so they follow all page visuals
            // in the container.
            if (IsDragging && HasOutline && !isPreview)
            {
                DrawingVisual guideVisual = Holder134.Call();
                DrawingContext guideContext = SharedInstanceHolder19.Invoke(guideVisual);
                try
                {
                    Pen pen = InstanceHolder018.Call(ServiceHolder62.Call(), ConstantTable.GetDouble(14612));
                    // Each entry in LeftOffsets is a fraction of the width and yields a vertical
                    // line spanning from a table constant to the height plus a constant. Entries
                    // must be boxed doubles, or the cast throws InvalidCastException.
                    if (LeftOffsets != null)
                    {
                        IEnumerator offsets = SingletonHolder60.Invoke(LeftOffsets);
                        try
                        {
                            while (StaticHolder92.Invoke(offsets))
                            {
                                double offset = (double)SingletonHolder16.Invoke(offsets);
                                Holder117.Invoke(guideContext, pen, new Point(width * offset, ConstantTable.GetDouble(14620)), new Point(width * offset, height + ConstantTable.GetDouble(14628)));
                            }
                        }
                        finally
                        {
                            // When the enumerator implements IDisposable it is passed to
                            // ServiceHolder74, mirroring what foreach does.
                            IDisposable disposable = offsets as IDisposable;
                            if (disposable != null)
                            {
                                ServiceHolder74.Invoke(disposable);
                            }
                        }
                    }
                    // Each entry in PendingItems is a fraction of the height and yields a
                    // horizontal line across the width, with the same double-cast requirement as
                    // the offsets.
                    if (PendingItems != null)
                    {
                        IEnumerator items = SingletonHolder60.Invoke(PendingItems);
                        try
                        {
                            while (StaticHolder92.Invoke(items))
                            {
                                double item = (double)SingletonHolder16.Invoke(items);
                                Holder117.Invoke(guideContext, pen, new Point(ConstantTable.GetDouble(14636), height * item), new Point(width + ConstantTable.GetDouble(14644), height * item));
                            }
                        }
                        finally
                        {
                            IDisposable disposable = items as IDisposable;
                            if (disposable != null)
                            {
                                ServiceHolder74.Invoke(disposable);
                            }
                        }
                    }
                }
                finally
                {
                    if (guideContext != null)
                    {
                        ServiceHolder74.Invoke(guideContext);
                    }
                }
                SingletonHolder18.Invoke(ServiceHolder16.Invoke(container), guideVisual);
            }
        }

        /// <summary>
        /// Below a threshold on ActiveElement, the result depends only on whether ActiveChild is
        /// below another constant. Otherwise a fixed table value decides it.
        /// </summary>
        public bool HasPrevious()
        {
            if (ActiveElement < ConstantTable.GetInt(14652))
            {
                return (ActiveChild < ConstantTable.GetInt(14656) ? 1 : 0) == ConstantTable.GetInt(14660);
            }
            return ConstantTable.GetInt(14664) != 0;
        }

        public bool IsNegative()
        {
            return (ActiveElement < ConstantTable.GetInt(14668) ? 1 : 0) == ConstantTable.GetInt(14672);
        }

        /// <summary>
        /// ActiveElement indexes Elements and the entry must be a LayoutItem. An empty item and a
        /// non-empty one map to separate table flags, and an index below the threshold maps to a
        /// third.
        /// </summary>
        public bool HasEntry()
        {
            if (ActiveElement >= ConstantTable.GetInt(14676))
            {
                LayoutItem element = (LayoutItem)StaticHolder65.Invoke(Elements, ActiveElement);
                if (element.IsEmpty())
                {
                    return ConstantTable.GetInt(14680) != 0;
                }
                return ConstantTable.GetInt(14684) != 0;
            }
            return ConstantTable.GetInt(14688) != 0;
        }

        /// <summary>
        /// A non-empty element whose Title matches any of three table strings returns its own flag
        /// when Anchor is the default ToggleKind. Every other non-empty case falls through to the
        /// common flag.
        /// </summary>
        public bool NeedsRedraw()
        {
            if (ActiveElement >= ConstantTable.GetInt(14692))
            {
                LayoutItem element = (LayoutItem)StaticHolder65.Invoke(Elements, ActiveElement);
                if (element.IsEmpty())
                {
                    return ConstantTable.GetInt(14696) != 0;
                }
                if (Holder104.Invoke(Title, StringTable.Get(10671)) || Holder104.Invoke(Title, StringTable.Get(10710)) || Holder104.Invoke(Title, StringTable.Get(10757)))
                {
                    if (Anchor == default(ToggleKind))
                    {
                        return ConstantTable.GetInt(14700) != 0;
                    }
                }
                return ConstantTable.GetInt(14704) != 0;
            }
            return ConstantTable.GetInt(14708) != 0;
        }

        /// <summary>
        /// The handler is kept only on a non-empty active element; an empty one has its Callback
        /// cleared instead. The value argument is not read here.
        /// </summary>
        public virtual void SetCallback(double value, CallbackHandler handler)
        {
            if (ActiveElement >= ConstantTable.GetInt(14712))
            {
                LayoutItem element = (LayoutItem)StaticHolder65.Invoke(Elements, ActiveElement);
                if (!element.IsEmpty())
                {
                    element.Callback = handler;
                    return;
                }
                element.Callback = null;
            }
        }

        /// <summary>
        /// Clears the callback on the active element whether or not it is empty, as long as
        /// ActiveElement passes the table threshold.
        /// </summary>
        public virtual void ClearCallback()
        {
            if (ActiveElement >= ConstantTable.GetInt(14716))
            {
                LayoutItem element = (LayoutItem)StaticHolder65.Invoke(Elements, ActiveElement);
                element.Callback = null;
            }
        }

        public bool IsReversed()
        {
            return (ActiveChild < ConstantTable.GetInt(14720) ? 1 : 0) == ConstantTable.GetInt(14724);
        }

        /// <summary>
        /// ActiveChild equal to the table sentinel means no page is current, so null is returned.
        /// Any other value is used directly as an index into Pages.
        /// </summary>
        public PageItem CurrentEntry()
        {
            if (ActiveChild == ConstantTable.GetInt(14728))
            {
                return null;
            }
            return (PageItem)StaticHolder65.Invoke(Pages, ActiveChild);
        }
    }
}
