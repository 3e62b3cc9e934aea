using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Utility;
using Braveren.NGStudio.Localization;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// CustomPanel for the TransportView
    /// </summary>
    public class TransportView_Controls_CustomPanel : Panel
    {
        private TransportElements _elements;
        private double _dWidth;

        /// <summary>
        /// Define the Element Dependency Property.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty ElementProperty =
            DependencyProperty.RegisterAttached("Element",
                                                typeof(TransportElements),
                                                typeof(TransportView_Controls_CustomPanel),                                                
                                                new FrameworkPropertyMetadata(TransportElements.Play,
                                                                              FrameworkPropertyMetadataOptions.AffectsMeasure));
        
        /// <summary>
        /// Setter method for Element
        /// </summary>
        /// <param name="element">dependency object</param>
        /// <param name="elem">transporelements</param>
        public static void SetElement(DependencyObject element, TransportElements elem)
        {
            element.SetValue(ElementProperty, elem);
        }

        /// <summary>
        /// Getter method for Element.
        /// </summary>
        /// <param name="element">dependency object</param>
        /// <returns>TransportElements</returns>
        public static TransportElements GetElement(DependencyObject element)
        {
            return (TransportElements)element.GetValue(ElementProperty);
        }

        /// <summary>
        /// Define the Elements Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ElementsProperty =
            DependencyProperty.Register("Elements",
                                        typeof(TransportElements),
                                        typeof(TransportView_Controls_CustomPanel),                
                                        new FrameworkPropertyMetadata(TransportElements.All,
                                        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        /// <summary>
        /// Property which holds the elements details.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public TransportElements Elements
        {
            get { return (TransportElements)GetValue(ElementsProperty); }
            set { SetValue(ElementsProperty, value); }
        }

        /// <summary>
        /// Returns true if given element is a Transport element of given type.
        /// </summary>
        /// <param name="elem">transportelements</param>
        /// <param name="el">frameworkelement</param>
        /// <returns>true or false</returns>
        private bool IsElement(TransportElements elem, FrameworkElement el)
        {
            // Guards against a value that is not a TransportElements before the cast below.
            if ((el.GetValue(ElementProperty) is TransportElements) == false)
            {
                return false;
            }

            TransportElements tmpElem = (TransportElements)el.GetValue(ElementProperty);
            // True only when every bit of elem is set on the child, so a child tagged with several
            // groups matches each of them.
            return (tmpElem & elem) == elem;
        }

        /// <summary>
        /// Returns true if given element is enabled.
        /// </summary>
        /// <param name="lookin_els">transportelements</param>
        /// <param name="el">framework element</param>
        /// <returns>true/false</returns>
        private bool IsElementEnabled(TransportElements lookin_els, FrameworkElement el)
        {
            TransportElements tmpElem = (TransportElements) el.GetValue(ElementProperty);
            // True when any bit of the child's tag is still set in lookin_els.
            return ((lookin_els & tmpElem) != 0);
        }

        /// <summary>
        /// Disable an element of given type (updates the given flags and width arguments)
        /// </summary>
        /// <param name="flags">transportelements</param>
        /// <param name="TotalWidth">double</param>
        /// <param name="oftype">transportelements</param>
        private void DisableAllElements(ref TransportElements flags, ref double TotalWidth, TransportElements oftype)
        {
            // Returns early so a group cleared by an earlier step is not subtracted twice.
            if ((flags & oftype) == 0)
            {
                return;
            }

            // first measure sizes
            foreach (FrameworkElement el in InternalChildren)
            {
                // Subtracts each matching child even if it was excluded from the total in
                // MeasureOverride, so a child never counted there can push TotalWidth below the
                // real width.
                if (IsElement(oftype, el))
                {
                    TotalWidth -= el.DesiredSize.Width;
                }
            }

            // now disable from flags
            flags &= ~oftype;
        }

        /// <summary>
        /// lets the panel determine its size
        /// </summary>
        /// <param name="availableSize">the size available to the panel</param>
        /// <returns>size that element computes</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Set false only by the default case, once every group in the priority order has been
            // tried; the loop also stops as soon as the enabled width fits.
            bool bDisable_Elements = true;
            double dHeight = 0;

            // _dWidth and _elements are fields because ArrangeOverride and the offset helpers
            // reuse the reduced width and flags from this pass.
            _dWidth = 0;

            _elements = Elements;

            foreach (FrameworkElement el in InternalChildren)
            {   
                Size measureSize = availableSize;                
                // Every child is measured, hidden ones too, so DisableAllElements can subtract a
                // DesiredSize that is current for this pass.
                el.Measure(measureSize);

                if (IsElementEnabled(_elements, el))
                {
                    _dWidth += el.DesiredSize.Width;
                    dHeight = Math.Max(dHeight, el.DesiredSize.Height);
                }          
            }
            // A DataContext that is not a TransportModel, or a null root model, only means the GoTo
            // group is never hidden.
            TransportModel transportModel = DataContext as TransportModel;
            IMovieEditorModel rootModel = (transportModel != null) ? transportModel.FindRootModel() as IMovieEditorModel : null;
            // stepCount walks the Steps cases in order, so groups are hidden one at a time from
            // the first case down to the shuttle. If the width still does not fit after the last
            // case, the bar keeps its overflowing width.
            for (int stepCount = 0; bDisable_Elements && _dWidth > availableSize.Width; stepCount++ )
            {
                switch (stepCount)
                {
                    // Each case removes its group's width from _dWidth and clears its flags; a
                    // group already cleared is skipped without changing the width.
                    case (int)Steps.InOutMob:
                        // try to disable the In/Out/Mob                                 
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.InOutMob);
                        break;
                    case (int)Steps.ViewToggle:
                        // try to disable the View toggle                        
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.ViewToggle);                       
                        break;
                    case (int)Steps.TimecodeDisplay:
                        //try to disable the timecode display
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.TimecodeDisplay);
                        break;
                    case (int)Steps.Repositions:
                        //try to disable all the repositions
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.Repositions);                       
                        break;
                    case (int)Steps.StepFrame:
                        // try to disable the step frame                       
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.StepFrame);
                        break;
                    case (int)Steps.GoTo:
                        // try to disable the goto frame                        
                        if (null != rootModel && !rootModel.TimelineModel.IsThreeOrFourPointsMode)
                        {
                            DisableAllElements(ref _elements, ref _dWidth, TransportElements.GoTo);
                        }
                        break;
                    case (int)Steps.Splice:
                        // try to disable the In/Out                        
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.Splice);
                        break;
                    case (int)Steps.RecordOverStopCopyPaste:
                        // try to disable the play controls (except play)                        
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.RecordOverStopCopyPaste);
                        break;
                    // Play itself is never cleared here, so it stays after every other group is
                    // gone.
                    case (int)Steps.Play:
                        // try to disable the shuttle
                        DisableAllElements(ref _elements, ref _dWidth, TransportElements.Shuttle);
                        break;
                    default:
                        // Nothing else to do;
                        bDisable_Elements = false;
                        break;
                }                
            }

            Size size = availableSize;
            // With unbounded space the panel reports the width of the elements still shown,
            // otherwise it takes all it is offered.
            if (Double.IsInfinity(size.Width))
            {
                size.Width = _dWidth;
            }
            if (Double.IsInfinity(size.Height))
            {
                size.Height = dHeight;
            }
            return size;
        }

        /// <summary>
        /// arranges elements for this panel
        /// </summary>
        /// <param name="finalSize">final size for this panel</param>
        /// <returns>the final size given</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            double dXOffset = 0;
            double dXOffsetPlay = 0;
            // Play-centring is tried only while Play is still shown; otherwise the whole bar is
            // centred.
            bool bWantOffsetPlay = (_elements & TransportElements.Play) != 0;

            // Trying to center the content with respect to its parent toolbar
            // Need to find the parent node of the actual toolbar -and- its width too
            // At end, this is just filling dXOffsetPlay with the correct centering value
            //
            // This doesn't detect the TransportView being hosted in a toolbar, or another nested panel.
            // If that happens, we're subject to the clipMC path below, not counting other visible toolbar children.

            if (bWantOffsetPlay)
            {
                double ToolBarTrayWidth = 0;
                double ToolBarWidth = finalSize.Width;

                // Looks up the first Grid ancestor whose injected-element flag is set. Its Tag,
                // when it is a UIElement, gives the width that sits before this panel in the
                // toolbar.
                Grid toolBarTray = FindVisualParentByProp<Grid>(this, true);
                if (toolBarTray != null && toolBarTray.Tag != null)
                {
                    UIElement e = toolBarTray.Tag as UIElement;
                    ToolBarTrayWidth = (e != null) ? e.DesiredSize.Width : 0;

                    ToolBarWidth = toolBarTray.DesiredSize.Width;
                }

                // Offset that puts the middle of Play at the middle of the toolbar width, not of
                // this panel.
                dXOffsetPlay = GetPlayToCenterOffset(ToolBarWidth, ToolBarTrayWidth);

                // Try the equivalent of clipMC...
                double dXSize = 0;
                foreach (FrameworkElement el in InternalChildren)
                {
                    if (IsElementEnabled(_elements, el))
                    {
                        dXSize += el.DesiredSize.Width;
                        // If Play-centring would push any shown element past the panel's right
                        // edge, it falls back to centring the whole bar.
                        if (dXSize + dXOffsetPlay > finalSize.Width)
                        {
                            dXOffsetPlay = GetDefaultOffset(finalSize.Width);
                            break;
                        }
                    }
                }
            }
            else
            {
                dXOffsetPlay = GetDefaultOffset(finalSize.Width);
            }

            foreach (FrameworkElement el in InternalChildren)
            {
                if (IsElementEnabled(_elements, el))
                {
                    // center vertically
                    double dYOffset = (finalSize.Height - el.DesiredSize.Height) / 2;
                    // Hidden, not Collapsed, so the layout state of children left out stays the
                    // same.
                    el.Visibility = Visibility.Visible;
                    // Elements are packed left to right in child order, starting at the computed
                    // offset.
                    Rect rect = new Rect(new Point(dXOffsetPlay + dXOffset, dYOffset),
                                         new Size(el.DesiredSize.Width,
                                                  el.DesiredSize.Height
                                                  ));
                    el.Arrange(rect);
                    dXOffset += el.DesiredSize.Width;
                }
                else
                {
                    el.Visibility = Visibility.Hidden;
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Positions all the elements from index 0 position.
        /// </summary>
        /// <param name="finalWidth"></param>
        /// <returns></returns>
        private double GetDefaultOffset(double finalWidth)
        {
            // Centres the total shown width, never going left of 0. For example, a width of 500
            // and _dWidth 300 gives an offset of 100; _dWidth 600 gives 0.
            return Math.Max(0, (finalWidth - _dWidth) / 2);
        }
        
        /// <summary>
        /// Positions all the elements depending on the play and record pointer offsets.
        /// </summary>
        /// <param name="finalWidth"></param>
        /// <param name="offs"></param>
        /// <returns></returns>
        private double GetPlayToCenterOffset(double finalWidth, double offs)
        {
            bool bBeforePlay = true;
            double dMiddle = 0;
                    
            
            // Look for the play element; its index divides the toolbar into 2 sides.
            //
            foreach (FrameworkElement el in InternalChildren)
            {   
                if (IsElementEnabled(_elements, el))
                {
                    // Exact match, so only a child tagged with Play alone counts as the centre.
                    bool isPlay = (((TransportElements) el.GetValue(ElementProperty)) == TransportElements.Play);

                    if (isPlay)
                    {
                        dMiddle += el.DesiredSize.Width/2;
                        // Flips to the after-Play side; the next shown element ends the scan.
                        bBeforePlay = !bBeforePlay;
                    }
                    else
                    {
                        if (false == bBeforePlay)
                        {
                            break;
                        }

                        // Collect only the width of the 1st side
                        dMiddle += el.DesiredSize.Width;
                    }

                }
            }

            // Half the toolbar minus the width before the centre of Play and the preceding tray
            // width, never negative. For example, a toolbar of 800, a tray of 100, 150 before Play
            // and Play 40 wide gives 400 - (170 + 100) = 130.
            return Math.Max(0, finalWidth / 2 - (dMiddle + offs));
        }

        /// <summary>
        /// Defines what occurs when size is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Searches for parents of the given type, where the parent's 'HasInjectedElement' state
        /// matches the 'Injected' argument.
        /// If parents are found but don't match the injection state, the search continues up.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="injected"></param>
        /// <returns></returns>
        private static T FindVisualParentByProp<T>(DependencyObject element, bool injected) where T : DependencyObject
        {
            DependencyObject parent;
            for (parent = element;
                 parent != null;
                 parent = VisualTreeHelper.GetParent(parent))
            {
                // The injected flag is read for every ancestor, including this element itself.
                bool isInjected = TransportViewHelper.GetHasInjectedElement(parent);

                T parentCasted = parent as T;
                if (parentCasted != null &&
                    isInjected == injected)
                {
                    return parentCasted;
                }
            }
            return null;
        } 
    }
}
