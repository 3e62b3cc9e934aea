/*
 * Hosts a mask editor whose DataContext is expected to be a MaskEditorModel: it swaps the central
 * panel to match the model's CurMaskTab, lets the user draw a rubber-band rectangle over keyframe
 * rows to select and highlight keyframes, and resizes the effect list through a drag thumb. Loaded
 * subscribes to the model, fills its effect category lists from resources and builds the first
 * panel, and Unloaded undoes the subscription and the seek handler. The three canvas mouse
 * handlers must run in order (down, moves, up) because they share _mouseDownPt, _isMouseDown,
 * _hitKeyFrameControl and the _proT/_proB anchor rows. EffectListWidth lives on the shared
 * MaskEditorDefine.Instance, so the size handler and the thumb handlers both clamp it against this
 * control's width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskEditorControl : UserControl, IMediaEditorKeyframeParentControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers it does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Effect list width and mouse point captured when the splitter thumb drag starts;
        /// DragDelta measures against them.
        /// </summary>
        double _startWidth;
        Point _startPt;

        public MaskEditorControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += OnDataContextChanged;
            // Registered on this control so rename events raised by any EffectNameControl inside
            // it reach OnEffectNameChanged.
            this.AddHandler(EffectNameControl.EffectNameChangedEvent, new RoutedEventHandler(OnEffectNameChanged));
        }

      
        #region IMediaEditorKeyframeParentControl implementation
        /// <summary>
        /// Always detaches from the old model, but attaches to the new one only when already
        /// loaded; before load, UserControl_Loaded does the attach, so the model is not subscribed
        /// twice. The interface property change is raised in every case.
        /// </summary>
        public void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldModel = e.OldValue as MaskEditorModel;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnModelPropertyChanged;
            }
            if (this.IsLoaded)
            {
                var newModel = e.NewValue as MaskEditorModel;
                if (newModel != null)
                {
                    newModel.PropertyChanged += OnModelPropertyChanged;
                }
                RefreshEditorContent();
            }
            OnPropertyChanged("MediaEditorKeyframeContentModel");
        }

        /// <summary>
        /// Yields null when the DataContext does not implement the keyframe content model
        /// interface.
        /// </summary>
        public IMediaEditorKeyframeContentModel MediaEditorKeyframeContentModel
        {
            get { return this.DataContext as IMediaEditorKeyframeContentModel; }
        }
        #endregion
       

        #region UserControl Functions
        /// <summary>
        /// Runs each time the control enters the visual tree, so it pairs with UserControl_Unloaded
        /// for both the model subscription and the seek handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var maskEditorModel = this.DataContext as MaskEditorModel;
            if (maskEditorModel != null)
            {
                maskEditorModel.PropertyChanged += OnModelPropertyChanged;
                // The effect categories are the media editor's video filter lists, which the
                // application's resources hold; missing keys leave them null.
                maskEditorModel.FxCategoriesList = TryFindResource("TimelineMediaEditor_Video_FxCategoriesList") as System.Collections.ArrayList;
                maskEditorModel.FxCategoriesAddon = TryFindResource("TimelineMediaEditor_FxCategories_Addon") as System.Collections.ArrayList;
                maskEditorModel.FxCategoriesMyEffectCompositions = TryFindResource("TimelineMediaEditor_FxCategories_MyEffectComposition") as System.Collections.ArrayList;
                maskEditorModel.RebuildFxCategories();
            }

            RefreshEditorContent();

            // Added here and removed in Unloaded, so keyframe seek requests are only handled while
            // the control is on screen.
            this.AddHandler(TimelineKeyframeControl.MediaEditorSeekRequireEvent, new RoutedEventHandler(OnMediaEditorSeekRequireEvent));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var maskEditorModel = this.DataContext as MaskEditorModel;
            if (maskEditorModel != null)
            {
                maskEditorModel.PropertyChanged -= OnModelPropertyChanged;
            }
            this.RemoveHandler(TimelineKeyframeControl.MediaEditorSeekRequireEvent, new RoutedEventHandler(OnMediaEditorSeekRequireEvent));
        }

        /// <summary>
        /// scrubbing playhead position, when selecting keyframe in timeline.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMediaEditorSeekRequireEvent(object sender, RoutedEventArgs e)
        {
            var editModel = this.DataContext as MaskEditorModel;
            var timelineItem = e.OriginalSource as TimelineItem;
            if (null == timelineItem || null == editModel)
                return;
            // Moves the model position to the clicked keyframe item's start time, read from the
            // TimelinePanel attached property, and marks the event handled so it stops bubbling.
            editModel.Position = (double)timelineItem.GetValue(TimelinePanel.StartTimeProperty);
            e.Handled = true;
        }

        /// <summary>
        /// Only a CurMaskTab change rebuilds the central panel; other model properties are ignored
        /// here.
        /// </summary>
        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurMaskTab")
            {
                RefreshEditorContent();
            }
        }

        public void OnModelActiveChanged()
        {
            var model = this.DataContext as MaskEditorModel;
            if (null == model) return;
            model.RefreshMaskEnable(); // when change the selected layer on Model, refresh MaskEnable.
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualWidth == 0) //prevent exception in binding
            {
                return;
            }
            // Caps the effect list so at least MinKeyframeListWidth stays for the keyframe list,
            // e.g. ActualWidth 800 and minimum 300 cap it at 500: a width of 600 becomes 500, a
            // width of 400 stays. There is no lower bound.
            MaskEditorDefine.Instance.EffectListWidth = Math.Min(this.ActualWidth - MaskEditorDefine.Instance.MinKeyframeListWidth, MaskEditorDefine.Instance.EffectListWidth);
        }
        #endregion

        #region Private & protected Functions
        /// <summary>
        /// Puts the resource for the current tab into maskEditorContent; an unlisted tab value
        /// leaves the content as it was, but the timeline row and scrubber/ruler reset below still
        /// run.
        /// </summary>
        private void RefreshEditorContent()
        {
            var RefreshModel = this.DataContext as MaskEditorModel;
            if (null == RefreshModel)
            {
                return;
            }
            switch (RefreshModel.CurMaskTab)
            {
                case CurMaskTabType.Create: //in create state, is the contorl, show keyframe list only
                    maskEditorContent.Content = this.FindResource("maskCreateControl"); //Create         
                    break;
                case CurMaskTabType.Shape:
                    var shapeControl = this.FindResource("maskShapeControl") as MaskShapeControl;//Shape
                    // The source element is inserted only while sourceContent is empty, so
                    // assigning MaskObjectSourceElement later does not replace one already shown.
                    if (shapeControl.sourceContent.Content == null)
                    {
                        shapeControl.sourceContent.Content = MaskObjectSourceElement;
                    }
                    maskEditorContent.Content = shapeControl;
                    break;
                case CurMaskTabType.Effect:
                    maskEditorContent.Content = this.FindResource("maskEffectControl"); //Effect
                    break;
                case CurMaskTabType.Content:
                    var panelContent = this.FindResource("maskPanelContentControl") as MaskPanelContent;//content                   
                    // Same one-time fill as the Shape tab, using SourceElement for the Content
                    // tab.
                    if (panelContent.sourceContent.Content == null)
                    {
                        panelContent.sourceContent.Content = SourceElement;
                    }
                    maskEditorContent.Content = panelContent;
                    break;

                case CurMaskTabType.MaskType:
                    maskEditorContent.Content = this.FindResource("maskTypeSetControl"); //maskTypeSetControl         
                    break;

                case CurMaskTabType.Property3D:
                    maskEditorContent.Content = this.FindResource("mask3DPropertyControl"); //mask3DPropertyControl         
                    break;
            }

            // Every tab shows the timeline row at its natural height with scrubber and ruler
            // visible.
            contentGrid.RowDefinitions[0/*timelinePart*/].Height = new GridLength(1, GridUnitType.Auto);
            scrubberGrid.Visibility = System.Windows.Visibility.Visible;
            rulerGrid.Visibility = System.Windows.Visibility.Visible;

        }

        private void OnProjectBinsClick(object sender, RoutedEventArgs e)
        {
            var editModel = this.DataContext as MaskEditorModel;
            // When project bins are not the current source, a popup is opened to pick one (handled
            // in Ct_MouseUp); otherwise the model is called with an empty name.
            if (editModel.CurPanelSourceType != PanelSourceLibraryState.ProjectBins) // --- Panel Open PanelSource
            {
                PART_LevelPopup.IsOpen = true;
            }
            else // --- Model Close PanelSource
            {
                editModel.PanelSourceCommand_ProjectBins(string.Empty);
            }
        }

        private void MaskTabButtonClick(object sender, RoutedEventArgs e)
        {
            var maskEditorModel = this.DataContext as MaskEditorModel;
            var button = sender as Button;
            if (null == maskEditorModel || null == button)
            {
                return;
            }
            // Each branch traces the tab name and sets CurMaskTab; the panel swap itself happens
            // in OnModelPropertyChanged when the model reports that property changed.
            if (button.Name == "maskCreateButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "Create");
                maskEditorModel.CurMaskTab = CurMaskTabType.Create;
            }
            else if (button.Name == "maskShapeButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "Shape");
                maskEditorModel.CurMaskTab = CurMaskTabType.Shape;
            }
            else if (button.Name == "maskEffectButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "Effect");
                maskEditorModel.CurMaskTab = CurMaskTabType.Effect;
            }
            else if (button.Name == "maskContentButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "Content");
                maskEditorModel.CurMaskTab = CurMaskTabType.Content;
            }
            else if (button.Name == "maskTypeButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "MaskType");
                maskEditorModel.CurMaskTab = CurMaskTabType.MaskType;
            }
            else if (button.Name == "mask3DPropertyButton")
            {
                UEIPCS.UEIPAdapter.Trace("MaskEditor", "3D");
                maskEditorModel.CurMaskTab = CurMaskTabType.Property3D;
            }
        }

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Mouse capture keeps drag events arriving while the pointer leaves the thumb.
            Mouse.Capture(sender as IInputElement);
            _startWidth = MaskEditorDefine.Instance.EffectListWidth;
            _startPt = Mouse.GetPosition(this);
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Final width uses the thumb's total horizontal change from the start width, clamped
            // the same way as in DragDelta.
            MaskEditorDefine.Instance.EffectListWidth = Math.Min(this.ActualWidth - MaskEditorDefine.Instance.MinKeyframeListWidth, _startWidth + e.HorizontalChange);
            Mouse.Capture(null);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point curPt = Mouse.GetPosition(this);
            // Uses the live mouse offset rather than e.HorizontalChange, e.g. start width 250,
            // start X 100 and current X 160 give 310 before the clamp.
            MaskEditorDefine.Instance.EffectListWidth = Math.Min(this.ActualWidth - MaskEditorDefine.Instance.MinKeyframeListWidth, _startWidth + curPt.X - _startPt.X);
        }

        /// <summary>
        /// Forwards the mouse leaving the effect library to the model.
        /// </summary>
        private void EffectLib_MouseLeave(object sender, MouseEventArgs e)
        {
            (this.DataContext as MaskEditorModel).OnEffectLibMouseLeave();
        }

        private void contentGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While the scrubber is being dragged, hit-test settings are left untouched so the
            // drag is not interrupted.
            if (scrubber.IsDragging)
            {
                return;
            }
            Point mousePoint = Mouse.GetPosition(maskEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(maskEditorContent, mousePoint);
            if (result == null || result.VisualHit == null)
            {
                scrubber.IsHitTestVisible = true;
                scrubberGrid.IsHitTestVisible = true;
                return;
            }
            // Over a timeline item, the scrubber layers stop taking hits so the item receives the
            // mouse; the selection canvas is also disabled unless a rubber-band drag is in
            // progress, so an active selection keeps receiving moves.
            TimelineItem element = Braveren.AppFramework.WPF.VisualTree.FindParent<TimelineItem>(result.VisualHit);
            if (element != null)
            {

                scrubber.IsHitTestVisible = false;
                scrubberGrid.IsHitTestVisible = false;
                if (!_isMouseDown)
                {
                    selectKeyFrameCanvas.IsHitTestVisible = false;
                }
            }
            else
            {
                // Away from timeline items all three layers take hits again, letting the canvas
                // start a new selection.
                scrubber.IsHitTestVisible = true;
                scrubberGrid.IsHitTestVisible = true;
                selectKeyFrameCanvas.IsHitTestVisible = true;
            }
        }

        #endregion

        #region Select KeyFrames
        private FrameworkElement _sourceElement;
        /// <summary>
        /// Element placed in the Content tab's sourceContent the first time that tab is shown.
        /// </summary>
        public FrameworkElement SourceElement
        {
            get
            {
                return _sourceElement;
            }
            set
            {
                _sourceElement = value;
            }
        }
        /// <summary>
        /// Rows where the selection drag first and most recently touched a keyframe control;
        /// _hitKeyFrameControl records whether the first one has been taken, and _mouseDownPt is
        /// the drag origin in canvas coordinates.
        /// </summary>
        ExtendedParameterValueProperty _proT;
        ExtendedParameterValueProperty _proB;
        bool _hitKeyFrameControl = false;
        bool _isMouseDown;
        Point _mouseDownPt = new Point();
        /// <summary>
        /// Starts a rubber-band selection: clears the anchors and draws a 1x1 rectangle at the
        /// press point, reused if one already exists since MouseLeftButtonUp clears the canvas
        /// children.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_proT != null)
            {
                _proT = null;
            }
            if (_proB != null)
            {
                _proB = null;
            }
            _hitKeyFrameControl = false;
            _isMouseDown = true;
            Point mousePoint = e.GetPosition(selectKeyFrameCanvas);
            Rectangle rect;
            if (selectKeyFrameCanvas.Children.Count == 0)
            {
                rect = new Rectangle();
                rect.Fill = new SolidColorBrush(Colors.Transparent);
                rect.StrokeThickness = 1;
                rect.Stroke = new SolidColorBrush(Colors.White);
                rect.Width = 1;
                rect.Height = 1;
                selectKeyFrameCanvas.Children.Add(rect);
                Canvas.SetLeft(rect, mousePoint.X);
                Canvas.SetTop(rect, mousePoint.Y);
            }
            _mouseDownPt = mousePoint;
            Point mousePt = e.GetPosition(maskEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(maskEditorContent, mousePt);
            // A press that hits nothing inside maskEditorContent returns here, before capturing
            // the mouse and before the previous selection is cleared or unhighlighted.
            if (result == null || result.VisualHit == null)
            {
                return;
            }
            //选中时取消selectkeyframeControl
            selectKeyFrameCanvas.CaptureMouse();
            TimelineKeyframeControl TimelineKeyframeControlItem = Braveren.AppFramework.WPF.VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);
            if (TimelineKeyframeControlItem != null)
            {
                // A press that lands on a keyframe row makes that row the first anchor.
                _proT = TimelineKeyframeControlItem.DataContext as ExtendedParameterValueProperty;
                _hitKeyFrameControl = true;
            }

            MaskEditorModel model = this.DataContext as MaskEditorModel;
            // Resets every keyframe button of the previous selection to the normal text brush
            // before clearing the selection list and rectangle.
            for (int j = 0; j < model.SelectKeyframeControl.Count; j++)
            {
                for (int i = 0; i < model.SelectKeyframeControl[j].timelinePanel.Children.Count; i++)
                {
                    var stackItem = model.SelectKeyframeControl[j].timelinePanel.Children[i] as TimelineItem;
                    Button button = stackItem.Content as Button;
                    if (button!=null)
                    {                        
                        button.Foreground = this.FindResource("Skin05_TextColor_Normal") as Brush;
                    }
                }
            }
            model.SelectKeyframeControl.Clear();
            model.SelectKeyframeRect = new Rect();
        }

        /// <summary>
        /// Grows the rectangle from the press point to the pointer whatever the drag direction,
        /// e.g. press (50,80) and pointer (20,100) give top-left (20,80) and size 30x20.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (selectKeyFrameCanvas.Children.Count == 0)
            {
                return;
            }
            Point mousePoint = e.GetPosition(selectKeyFrameCanvas);
            //矩形的左上角坐标
            Point ptLeftTop = new Point(Math.Min(mousePoint.X, _mouseDownPt.X), Math.Min(mousePoint.Y, _mouseDownPt.Y));
            //矩形的右下角坐标
            Point ptRingTTop = new Point(Math.Max(mousePoint.X, _mouseDownPt.X), Math.Max(mousePoint.Y, _mouseDownPt.Y));
            Rectangle rect = selectKeyFrameCanvas.Children[0] as Rectangle;
            Canvas.SetLeft(rect, ptLeftTop.X);
            Canvas.SetTop(rect, ptLeftTop.Y);
            rect.Width = ptRingTTop.X - ptLeftTop.X;
            rect.Height = ptRingTTop.Y - ptLeftTop.Y;
            if (_isMouseDown)
            {
                MaskEditorModel model = this.DataContext as MaskEditorModel;

                // The model receives the rectangle in screen coordinates, with the canvas corners
                // converted through rulerGrid.
                model.SelectKeyframeRect = new Rect(rulerGrid.PointToScreen(ptLeftTop), rulerGrid.PointToScreen(ptRingTTop));

                Point mousePt = e.GetPosition(maskEditorContent);
                HitTestResult result = VisualTreeHelper.HitTest(maskEditorContent, mousePt);

                if (result == null || result.VisualHit == null)
                {
                    return;
                }
                TimelineKeyframeControl TimelineKeyframeControlItem = Braveren.AppFramework.WPF.VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);

                if (TimelineKeyframeControlItem != null)
                {
                    // Each keyframe row the pointer passes is added once, in the order it was
                    // reached; the first becomes _proT and every later hit overwrites _proB, so
                    // _proB is the most recently touched row.
                    if (!model.SelectKeyframeControl.Contains(TimelineKeyframeControlItem))
                    {
                        model.SelectKeyframeControl.Add(TimelineKeyframeControlItem);
                    }
                    if (!_hitKeyFrameControl)
                    {
                        _proT = TimelineKeyframeControlItem.DataContext as ExtendedParameterValueProperty;
                        _hitKeyFrameControl = true;
                    }
                    else
                    {
                        _proB = TimelineKeyframeControlItem.DataContext as ExtendedParameterValueProperty;
                    }
                }
            }
        }

        /// <summary>
        /// Finishes the selection: trims the collected rows to those between the two anchors,
        /// highlights keyframes inside the rectangle's time span, then always clears the rectangle,
        /// the pressed flag and the capture.
        /// </summary>
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectKeyFrameCanvas.Children.Count == 0)
            {
                return;
            }
            Point mousePoint = e.GetPosition(selectKeyFrameCanvas);
            Point ptLeftTop = new Point(Math.Min(mousePoint.X, _mouseDownPt.X), Math.Min(mousePoint.Y, _mouseDownPt.Y));
            Point ptRingTTop = new Point(Math.Max(mousePoint.X, _mouseDownPt.X), Math.Max(mousePoint.Y, _mouseDownPt.Y));
            Rectangle rect = selectKeyFrameCanvas.Children[0] as Rectangle;
            Canvas.SetLeft(rect, ptLeftTop.X);
            Canvas.SetTop(rect, ptLeftTop.Y);
            rect.Width = ptRingTTop.X - ptLeftTop.X;
            rect.Height = ptRingTTop.Y - ptLeftTop.Y;
            // For an upward drag the start row is the lower one, so swapping makes _proT the
            // last-touched upper row and _proB the start row.
            if (_mouseDownPt.Y > mousePoint.Y)
            {
                ExtendedParameterValueProperty t = _proT;
                _proT = _proB;
                _proB = t;
            }
            // Trimming and highlighting need both anchors; if no second row was touched, the list
            // from MouseMove stays as it is and nothing is highlighted.
            if (_proT != null && _proB != null)
            {
                MaskEditorModel model = this.DataContext as MaskEditorModel;

                model.SelectKeyframeRect = new Rect(rulerGrid.PointToScreen(ptLeftTop), rulerGrid.PointToScreen(ptRingTTop));

                IList<TimelineKeyframeControl> alList = new List<TimelineKeyframeControl>();
                bool add = false;

                // Rows were added in touch order, so an upward drag is walked from the end; in
                // both directions the kept list runs from the upper anchor down to the lower one,
                // matched by ValueProperty.ID.
                if (_mouseDownPt.Y > mousePoint.Y)
                {
                    for (int i = model.SelectKeyframeControl.Count - 1; i >= 0; i--)
                    {
                        ExtendedParameterValueProperty xproT = model.SelectKeyframeControl[i].DataContext as ExtendedParameterValueProperty;
                        if (xproT.ValueProperty.ID == _proT.ValueProperty.ID)
                        {
                            add = true;
                        }
                        if (add)
                        {
                            alList.Add(model.SelectKeyframeControl[i]);
                            if (xproT.ValueProperty.ID == _proB.ValueProperty.ID)
                            {
                                add = false;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < model.SelectKeyframeControl.Count; i++)
                    {
                        ExtendedParameterValueProperty xproB = model.SelectKeyframeControl[i].DataContext as ExtendedParameterValueProperty;
                        if (xproB.ValueProperty.ID == _proT.ValueProperty.ID)
                        {
                            add = true;
                        }
                        if (add)
                        {
                            alList.Add(model.SelectKeyframeControl[i]);
                            if (xproB.ValueProperty.ID == _proB.ValueProperty.ID)
                            {
                                add = false;
                            }
                        }
                    }
                }
                model.SelectKeyframeControl.Clear();
                model.SelectKeyframeControl = alList;
                // Converts the rectangle's x range to times on the visible span, e.g.
                // VisibleStartTime 10, VisibleTimespan 20, ruler width 400 and x from 100 to 200
                // give times 15 to 20.
                var visibleEndTime = model.VisibleStartTime + ptRingTTop.X * model.VisibleTimespan / rulerGrid.ActualWidth;
                var visibleStartime = model.VisibleStartTime + ptLeftTop.X * model.VisibleTimespan / rulerGrid.ActualWidth;
                for (int j = 0; j < model.SelectKeyframeControl.Count; j++)
                {
                    for (int i = 0; i < model.SelectKeyframeControl[j].timelinePanel.Children.Count; i++)
                    {
                        var stackItem = model.SelectKeyframeControl[j].timelinePanel.Children[i] as TimelineItem;
                        Button button = stackItem.Content as Button;
                        if (button!=null)
                        {
                            var startTime =(double) stackItem.GetValue(TimelinePanel.StartTimeProperty);
                            // The comparison is strict, so a keyframe exactly at either edge time
                            // (15 or 20 above) is not highlighted.
                            if (startTime>visibleStartime&&startTime<visibleEndTime)
                            {
                                button.Foreground = this.FindResource("Skin05_TextColor_Active") as SolidColorBrush;
                            }
                        }
                    }
                }
            }
            selectKeyFrameCanvas.Children.Clear();
            _isMouseDown = false;
            selectKeyFrameCanvas.ReleaseMouseCapture();
        }
        #endregion

        #region context menu
        /// <summary>
        /// A right-click release over a keyframe row opens that row's own context menu; elsewhere
        /// nothing happens.
        /// </summary>
        private void Grid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mousePoint = Mouse.GetPosition(maskEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(maskEditorContent, mousePoint);
            if (result == null || result.VisualHit == null)
            {
                return;
            }
            TimelineKeyframeControl TimelineKeyframeControlItem = Braveren.AppFramework.WPF.VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);
            if (TimelineKeyframeControlItem != null)
            {
                TimelineKeyframeControlItem.ContextMenu.IsOpen = true;
            }                  
        }
        #endregion

        #region EffectName changed

        /// <summary>
        /// Passes the renamed control's ValuePropertyBag and its edited text to the model; without
        /// a model or an EffectNameControl source it does nothing.
        /// </summary>
        void OnEffectNameChanged(object sender, RoutedEventArgs e)
        {
            MaskEditorModel model = this.DataContext as MaskEditorModel;

            EffectNameControl enc = e.OriginalSource as EffectNameControl;
            if (null == model || null == enc)
            {
                return;
            }
            ValuePropertyBag bag = (enc as FrameworkElement).DataContext as ValuePropertyBag;
            model.OnEffectNameChanged(bag, enc.EditText);
        }
        #endregion

        /// <summary>
        /// Closes the project-bins popup first, then hands the clicked item's MaskEffectStruct name
        /// to the model; items without that data context only close the popup.
        /// </summary>
        private void Ct_MouseUp(object sender, MouseButtonEventArgs e)
        {
            PART_LevelPopup.IsOpen = false;
            FrameworkElement fe = sender as FrameworkElement;
            if (null == fe) return;
            MaskEffectStruct mask = fe.DataContext as MaskEffectStruct;
            if (mask == null) return;
            MaskEditorModel model = this.DataContext as MaskEditorModel;
            model.PanelSourceCommand_ProjectBins(mask.Name);
        }

        private void GridPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks on a category entry inside FxCategoriesControl are ignored here, so picking a
            // category does not reset the source library.
            if (e.Source is FxCategoriesControl)
            {
                var listBoxItem = Braveren.AppFramework.WPF.VisualTree.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (null != listBoxItem && listBoxItem.DataContext is EffectCategory)
                {
                    return;
                }
            }
            Point mousePoint = e.GetPosition(assetListDetailGrid);
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            // The asset detail area is taken as its DesiredSize measured from its own top-left; a
            // click outside it while a subcategory is selected resets the source type to None and
            // reapplies the filter.
            Rect rect = new Rect(0.0, 0.0, assetListDetailGrid.DesiredSize.Width, assetListDetailGrid.DesiredSize.Height);
            if (editorModel.Categories != null && editorModel.Categories.SelectedSubCategory != null && !rect.Contains(mousePoint))
            {
                editorModel.CurPanelSourceType = PanelSourceLibraryState.None;
                editorModel.SetPanelSourceLibraryFilter(editorModel.CurPanelSourceType);
            }
        }

        private FrameworkElement _maskObjectSourceElement;
        /// <summary>
        /// Element placed in the Shape tab's sourceContent the first time that tab is shown.
        /// </summary>
        public FrameworkElement MaskObjectSourceElement
        {
            get
            {
                return _maskObjectSourceElement;
            }
            set
            {
                _maskObjectSourceElement = value;
            }
        }
        /// <summary>
        /// Delegates applying the selected library object to the mask object to the model.
        /// </summary>
        private void OnApplyBtnClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel maskEditorModel = this.DataContext as MaskEditorModel;
            if (maskEditorModel == null)
            {
                return;
            }
            maskEditorModel.ApplySelectedDbObjectIntoMaskObject();
        }

        /// <summary>
        /// Cancels the same way an outside click does: source type back to None and the filter
        /// reapplied.
        /// </summary>
        private void OnCancelBtnClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel maskEditorModel = this.DataContext as MaskEditorModel;
            if (maskEditorModel == null)
            {
                return;
            }
            maskEditorModel.CurPanelSourceType = PanelSourceLibraryState.None;
            maskEditorModel.SetPanelSourceLibraryFilter(maskEditorModel.CurPanelSourceType);
        }
    }
}
