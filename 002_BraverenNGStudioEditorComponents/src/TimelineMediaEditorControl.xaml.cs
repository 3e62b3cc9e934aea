/*
 * Hosts the timeline media editor for a TimelineMediaEditorModel held in DataContext, swapping the
 * editor content and tab states to match the model's CurEditEffect and following model property
 * changes across DataContext swaps and load and unload. On load it fills the model's effect and
 * transition category lists from the first merged resource dictionary. A transparent canvas lets
 * the user drag a rubber band over keyframe rows; the shared fields _mouseDownPt, proT, proB,
 * hitKeyFrameControl and isMouseDown carry the drag from button down through moves to button up,
 * which trims the model's selected keyframe controls and highlights the keyframe buttons inside
 * the band. A thumb resizes the effect or transition list, storing widths in the shared
 * TimelineEditorDefine.Instance. Keyboard commands switch editors, step keyframes and zoom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using Braveren.AppFramework.WPF;

using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using System.Windows.Threading;
using TimelineEditor;
using UEIPCS;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorControl : UserControl, IMediaEditorKeyframeParentControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

         /// <summary>
         /// Hooking DataContextChanged here keeps the model subscription moving with every later
         /// DataContext swap, including ones made before the control loads.
         /// </summary>
         public TimelineMediaEditorControl()
        {
            InitializeComponent();
            InitCommands();

            DataContextChanged += OnDataContextChanged;
            
        }



        /// <summary>
        /// Flips the model's IsKeyframeExpand flag on each click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as TimelineMediaEditorModel).IsKeyframeExpand = !(DataContext as TimelineMediaEditorModel).IsKeyframeExpand;
        }

        
        /// <summary>
        /// Picks the category from the clicked button's x:Name, so renaming these buttons in XAML
        /// silently turns this handler into a no-op.
        /// </summary>
        private void AssetTypeButton_Click(Object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            // When user click the video button, set effect categories to video
            if (button.Name == "videoButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Video");
                (DataContext as TimelineMediaEditorModel).EffectCategories = SourceCategories.Video;
            }
            // When user click the audio button, set effect categories to audio
            else if (button.Name == "audioButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Audio");
                (DataContext as TimelineMediaEditorModel).EffectCategories = SourceCategories.Audio;
            }


        }

        

        /// <summary>
        /// The five lists are looked up by key in MergedDictionaries[0]; the `as ArrayList` casts
        /// yield null for any entry that is missing or of another type.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if(editorModel != null)
            {
                editorModel.FxCategoriesList = Resources.MergedDictionaries[0]["TimelineMediaEditor_Video_FxCategoriesList"] as ArrayList;
                editorModel.FxCategoriesAddon = Resources.MergedDictionaries[0]["TimelineMediaEditor_FxCategories_Addon"] as ArrayList;
                editorModel.FxCategoriesMyEffectCompositions = Resources.MergedDictionaries[0]["TimelineMediaEditor_FxCategories_MyEffectComposition"] as ArrayList;

                editorModel.FxTransitionsList = Resources.MergedDictionaries[0]["TimelineMediaEditor_Video_FxTransitionsList"] as ArrayList;
                editorModel.FxTransitionsAddon = Resources.MergedDictionaries[0]["TimelineMediaEditor_FxTransitions_Addon"] as ArrayList;


                // Runs only after all five lists are assigned, so the rebuild sees the new
                // category and transition sources.
                editorModel.RebuildFxCategories();

                editorModel.PropertyChanged += OnModelPropertyChanged;
            }
            // Runs even without a model, in which case RefreshEditorContent returns at once.
            RefreshEditorContent();
            // Catches the seek request that keyframe controls raise as a routed event, so it must
            // be registered before any keyframe inside the content can seek.
            AddHandler(TimelineKeyframeControl.MediaEditorSeekRequireEvent, new RoutedEventHandler(OnMediaEditorSeekRequireEvent));            
        }

        /// <summary>
        /// Undoes the Loaded subscriptions; RemoveHandler works with a new delegate because
        /// delegates for the same method and target compare equal.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel != null)
            {
                editorModel.PropertyChanged -= OnModelPropertyChanged;
            }
            RemoveHandler(TimelineKeyframeControl.MediaEditorSeekRequireEvent, new RoutedEventHandler(OnMediaEditorSeekRequireEvent));            
        }

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so a discarded
        /// model no longer drives this control.
        /// </summary>
        public void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TimelineMediaEditorModel oldEditor = e.OldValue as TimelineMediaEditorModel;
            if (oldEditor != null)
            {
                oldEditor.PropertyChanged -= OnModelPropertyChanged;
            }

            TimelineMediaEditorModel  editorModel = e.NewValue as TimelineMediaEditorModel;
            if (editorModel != null)
            {
                editorModel.PropertyChanged += OnModelPropertyChanged;
            }
            // MediaEditorKeyframeContentModel is computed from DataContext, so its change is
            // announced here by hand.
            OnPropertyChanged("MediaEditorKeyframeContentModel");
        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Refresh editor content when edit effect changes
            if(e.PropertyName == "CurEditEffect")
            {
                // Swaps the hosted editor whenever the model announces a new CurEditEffect.
                RefreshEditorContent();
            }

            // color grading related

            if (e.PropertyName == "IsShowColorGradingPreview"){
                TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
                
                // Fires ExitDrawingModeEvent only when the preview has just been switched off and
                // a handler is attached; switching it on does nothing here.
                if(editorModel.ExitDrawingModeEvent != null && !editorModel.IsShowColorGradingPreview)
                    editorModel.ExitDrawingModeEvent();
            }
           
                
        }


        /// <summary>
        /// Chooses the hosted editor for the model's CurEditEffect, marks the matching tab active,
        /// shows or hides the ruler and scrubber, and then moves focus. An enum value with no case
        /// leaves the current content in place.
        /// </summary>
        private void RefreshEditorContent()
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel == null)
            {
                return;
            }

            switch (editorModel.CurEditEffect)
            {
                case TimelineMediaEditorModel.CurEditEffectType.Property:
                    // FindResource returns the instance kept in the resources, so returning to a
                    // tab shows the same control again; it throws if the key is not found.
                    timelineMediaEditorContent.Content = FindResource("propertyControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.Corrections:
                    timelineMediaEditorContent.Content = FindResource("correctionsControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.Color:
                    timelineMediaEditorContent.Content = FindResource("colorControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.Effect:
                    // Unlike the other editors, the effect editor is built fresh on each refresh,
                    // so it keeps no state between visits.
                    timelineMediaEditorContent.Content = new TimelineEffectEditControl();
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.PanAndZoom:
                    timelineMediaEditorContent.Content = FindResource("panAndZoomControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.TransitionIn:
                // Both transition directions share one control; CurEditEffect on the model tells
                // them apart.
                case TimelineMediaEditorModel.CurEditEffectType.TransitionOut:
                    timelineMediaEditorContent.Content = FindResource("transitionControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.TimeRemapping:
                    timelineMediaEditorContent.Content = FindResource("timeRemappingControl");
                    break;

                case TimelineMediaEditorModel.CurEditEffectType.ChannelMixer:
                    timelineMediaEditorContent.Content = FindResource("audioControl");
                    break;
                case TimelineMediaEditorModel.CurEditEffectType.Panorama:
                    timelineMediaEditorContent.Content = FindResource("panoramaControl");
                    break;
            }

            // The tab button whose Tag names the current editor is the Active one.
            foreach (StateButton sButton in tagList.Children.OfType<StateButton>())
            {
                // A tab matches when its Tag string equals the enum name, for example Tag
                // "TimeRemapping" for CurEditEffectType.TimeRemapping; every other StateButton is
                // reset to Normal.
                sButton.State = (sButton.Tag as String) == editorModel.CurEditEffect.ToString() ? StateButton.States.Active : StateButton.States.Normal;
            }

            // Time remapping has no ruler or scrubber: a 0-pixel height closes row 0 of
            // contentGrid and row 3 of mainGrid, and the other editors restore them to Auto.
            if (editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TimeRemapping)
            {
                contentGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                mainGrid.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
                scrubberGrid.Visibility = Visibility.Collapsed;
                rulerGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                contentGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Auto);
                mainGrid.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Auto);
                scrubberGrid.Visibility = Visibility.Visible;
                rulerGrid.Visibility = Visibility.Visible;
            }

            // Focus is queued at ApplicationIdle so it lands after the new content has loaded and
            // been laid out.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                videoButton.Focus();
            }));
        }


        /// <summary>
        /// Switches the editor from the clicked tab's x:Name. Setting CurEditEffect refreshes the
        /// content through OnModelPropertyChanged when the model raises PropertyChanged for that
        /// property.
        /// </summary>
        private void EffectTabButtonClick(Object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            Button button = sender as Button;
            if (editorModel == null || button == null)
            {
                return;
            }

            (DataContext as TimelineMediaEditorModel).IsShowVideoScope = false;
            // Runs for every button that reaches this handler, so the video scope closes even when
            // the name matches no tab.
            if (button.Name == "propertiesButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Properties");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.Property;
            }
            else if (button.Name == "correctionsButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Corrections");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.Corrections;
            }
            else if (button.Name == "colorButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Color");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.Color;
            }
            else if (button.Name == "effectButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Effect");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.Effect;
            }
            else if (button.Name == "panAndZoomButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "PanAndZoom");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.PanAndZoom;
            }
            else if (button.Name == "transitionInButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "Transition");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.TransitionIn;
            }
            else if(button.Name == "transitionOutButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "TransitionOut");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.TransitionOut;
            }
            else if (button.Name == "timeRemappingButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "TimeRemapping");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.TimeRemapping;
            }
            else if (button.Name == "channelMixerButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "ChannelMixer");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.ChannelMixer;
            }
            else if (button.Name == "panoramaButton")
            {
                UEIPAdapter.Trace("TimelineMediaEditor", "360 Video");
                editorModel.CurEditEffect = TimelineMediaEditorModel.CurEditEffectType.Panorama;
            }
        }


        /// <summary>
        /// Moves the model's playhead to the start time of the TimelineItem that raised the
        /// request; marking the event handled stops it from bubbling further.
        /// </summary>
        private void OnMediaEditorSeekRequireEvent(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            TimelineItem item = e.OriginalSource as TimelineItem;
            if (item == null || editorModel == null)
            {
                return;
            }


            editorModel.Position = (double)item.GetValue(TimelinePanel.StartTimeProperty);

            e.Handled = true;
        }


        #region Thumb event

        /// <summary>
        /// List width at drag start; DragDelta and DragCompleted add the drag distance to it.
        /// </summary>
        double _startWidth;
        /// <summary>
        /// Mouse position relative to this control at drag start, used by DragDelta as its origin.
        /// </summary>
        Point _startPt;
        /// <summary>
        /// Reads the starting width from the list that belongs to the current editor: the
        /// transition width for either transition tab, the effect width otherwise.
        /// </summary>
        void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            Mouse.Capture(sender as IInputElement);

            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            bool isTransition = editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionIn || editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionOut;
            _startWidth = isTransition ? TimelineEditorDefine.Instance.TransitionEffectListWidth : TimelineEditorDefine.Instance.EffectListWidth;
            _startPt = Mouse.GetPosition(this);
        }

        /// <summary>
        /// Commits start width plus the thumb's total horizontal change, capped so
        /// MinKeyframeListWidth stays free: with ActualWidth 1000, minimum 300, start 400 and
        /// change +400, the width becomes min(700, 800) = 700. No lower bound is applied here.
        /// </summary>
        void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            bool isTransition = editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionIn || editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionOut;
            if (isTransition)
            {
                TimelineEditorDefine.Instance.TransitionEffectListWidth = Math.Min(ActualWidth - TimelineEditorDefine.Instance.MinKeyframeListWidth, _startWidth + e.HorizontalChange);
            }
            else
            {
                TimelineEditorDefine.Instance.EffectListWidth = Math.Min(ActualWidth - TimelineEditorDefine.Instance.MinKeyframeListWidth, _startWidth + e.HorizontalChange);
            }
            // Releases the capture taken in DragStarted.
            Mouse.Capture(null);
        }

        /// <summary>
        /// Uses the live mouse offset from _startPt rather than the event's change, so each update
        /// is absolute: start 400 with the mouse 50 px right of _startPt gives 450, capped as in
        /// DragCompleted.
        /// </summary>
        void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point pt = Mouse.GetPosition(this);

            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            bool isTransition = editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionIn || editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TransitionOut;
            if (isTransition)
            {
                TimelineEditorDefine.Instance.TransitionEffectListWidth = Math.Min(ActualWidth - TimelineEditorDefine.Instance.MinKeyframeListWidth, _startWidth + (pt.X - _startPt.X));
            }
            else
            {
                TimelineEditorDefine.Instance.EffectListWidth = Math.Min(ActualWidth - TimelineEditorDefine.Instance.MinKeyframeListWidth, _startWidth + (pt.X - _startPt.X));
            }
        }

        #endregion

        /// <summary>
        /// Forwards the mouse leaving the effect library to the model.
        /// </summary>
        private void EffectLib_MouseLeave(object sender, MouseEventArgs e)
        {
            (this.DataContext as TimelineMediaEditorModel).OnEffectLibMouseLeave();
        }

        /// <summary>
        /// Anchor of the rubber band in selectKeyFrameCanvas coordinates, set on left button down.
        /// </summary>
        private Point _mouseDownPt = new Point();

        /// <summary>
        /// Decides on each move which layer takes the mouse: the keyframe items, the scrubber, or
        /// the selection canvas. Nothing changes while the scrubber is being dragged.
        /// </summary>
        private void contentGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if(scrubber.IsDragging)
                return;

            Point pt = Mouse.GetPosition(timelineMediaEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(timelineMediaEditorContent, pt);
            if (result == null || result.VisualHit == null)
            {

                // Fix WLD4154: Move the current time marker by the mouse while the ctrl key is pressed.
                scrubber.IsHitTestVisible = true;
                scrubberGrid.IsHitTestVisible = true;
                return;
            }

            ///
            /// Find out whether the mouse is over the keyframe.
            /// 
            TimelineItem cur = VisualTree.FindParent<TimelineItem>(result.VisualHit);
            // Over a keyframe item the scrubber and canvas stop hit testing so the item gets the
            // clicks, but during a rubber-band drag the canvas stays live so the band keeps
            // following the mouse.
            if (cur != null)
            {
                scrubber.IsHitTestVisible = false;
                scrubberGrid.IsHitTestVisible = false;

                if (!isMouseDown)
                    selectKeyFrameCanvas.IsHitTestVisible = false;

                return;
            }

            scrubber.IsHitTestVisible = true;
            scrubberGrid.IsHitTestVisible = true;
            selectKeyFrameCanvas.IsHitTestVisible = true;
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;

            // Time remapping allows no rubber-band selection, so the canvas is switched off again
            // after being enabled above.
            if (editorModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.TimeRemapping)
            {
                selectKeyFrameCanvas.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// proT and proB hold the data of the keyframe controls at the two ends of a rubber-band
        /// drag; hitKeyFrameControl tells whether proT has been set, and isMouseDown is true
        /// between button down and button up.
        /// </summary>
        ExtendedParameterValueProperty proT = null;
        ExtendedParameterValueProperty proB = null;
        Boolean hitKeyFrameControl = false;
        Boolean isMouseDown = false;
        /// <summary>
        /// Starts a rubber-band drag: resets both ends, draws a 1x1 band at the press point, and
        /// then, only when something lies under the mouse, captures the mouse, records a keyframe
        /// control under it as proT and clears the previous selection.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (proT != null)
                proT = null;
            if (proB != null)
                proB = null;

            hitKeyFrameControl = false;

            isMouseDown = true;

            
            Point position = e.GetPosition(selectKeyFrameCanvas);
            // The canvas holds at most this one rectangle; move and up read it back as
            // Children[0], and button up removes it.
            if (selectKeyFrameCanvas.Children.Count == 0)
            {
                Rectangle rect = new Rectangle();
                rect.Fill = new SolidColorBrush(Colors.Transparent);
                rect.StrokeThickness = 1;
                rect.Stroke = new SolidColorBrush(Colors.White);
                rect.Width = 1;
                rect.Height = 1;
                selectKeyFrameCanvas.Children.Add(rect);
                Canvas.SetLeft(rect, position.X);
                Canvas.SetTop(rect, position.Y);
            }

            _mouseDownPt = position;

            Point pt = e.GetPosition(timelineMediaEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(timelineMediaEditorContent, pt);
            // On empty space the drag keeps no capture and the previous selection and its
            // highlights stay as they were.
            if (result == null || result.VisualHit == null)
            {
                return;
            }

            selectKeyFrameCanvas.CaptureMouse();
            TimelineKeyframeControl hitKeyframeControl = VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);
            if (hitKeyframeControl != null)
            {
                proT = hitKeyframeControl.DataContext as ExtendedParameterValueProperty;
                hitKeyFrameControl = true;
            }


            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;

            // Restores the normal text brush on every keyframe button of the previous selection
            // before the list is emptied.
            for (int i = 0; i < editorModel.SelectKeyframeControl.Count; i++)
            {
                for (int k = 0; k < editorModel.SelectKeyframeControl[i].timelinePanel.Children.Count; k++)
                {
                    TimelineItem item = editorModel.SelectKeyframeControl[i].timelinePanel.Children[k] as TimelineItem;
                    Button bt = item.Content as Button;

                    if(bt != null)
                        bt.Foreground = FindResource("Skin05_TextColor_Normal") as Brush;
                    
                }
            }

            editorModel.SelectKeyframeControl.Clear();
            editorModel.SelectKeyframeRect = new Rect();


        }

        /// <summary>
        /// Normalises the band between the anchor and the mouse: anchor (50, 80) and mouse (20,
        /// 100) give left 20, top 80, width 30, height 20.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (selectKeyFrameCanvas.Children.Count == 0)
                return;

            Point position = e.GetPosition(selectKeyFrameCanvas);
            Point tl = new Point(Math.Min(position.X, _mouseDownPt.X), Math.Min(position.Y, _mouseDownPt.Y));
            Point br = new Point(Math.Max(position.X, _mouseDownPt.X), Math.Max(position.Y, _mouseDownPt.Y));
            Rectangle rect = selectKeyFrameCanvas.Children[0] as Rectangle;
            Canvas.SetLeft(rect, tl.X);
            Canvas.SetTop(rect, tl.Y);
            rect.Width = br.X - tl.X;
            rect.Height = br.Y - tl.Y;


            // While the button is held, the band is also stored in screen coordinates, and the
            // keyframe control under the mouse joins the selection once only. The first control
            // hit becomes proT unless one was set at button down; every later hit overwrites proB,
            // so proB is the latest control touched.
            if (isMouseDown)
            {
                TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
                editorModel.SelectKeyframeRect = new Rect(selectKeyFrameCanvas.PointToScreen(tl), selectKeyFrameCanvas.PointToScreen(br));

                Point pt = e.GetPosition(timelineMediaEditorContent);
                HitTestResult result = VisualTreeHelper.HitTest(timelineMediaEditorContent, pt);
                if (result == null || result.VisualHit == null)
                {
                    return;
                }

                TimelineKeyframeControl hitKeyframeControl = VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);
                if (hitKeyframeControl != null)
                {
                    if (editorModel.SelectKeyframeControl.Contains(hitKeyframeControl) == false)
                        editorModel.SelectKeyframeControl.Add(hitKeyframeControl);

                    if (!hitKeyFrameControl)
                    {
                        proT = hitKeyframeControl.DataContext as ExtendedParameterValueProperty;
                        hitKeyFrameControl = true;
                    }
                    else
                    {
                        proB = hitKeyframeControl.DataContext as ExtendedParameterValueProperty;
                    }
                }
            }

        }

        /// <summary>
        /// Ends the drag: resizes the band one last time, keeps only the keyframe controls between
        /// the two ends, highlights the buttons inside the band's horizontal span, and then removes
        /// the band and releases the mouse.
        /// </summary>
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (selectKeyFrameCanvas.Children.Count == 0)
                return;

            Point position = e.GetPosition(selectKeyFrameCanvas);
            Point tl = new Point(Math.Min(position.X, _mouseDownPt.X), Math.Min(position.Y, _mouseDownPt.Y));
            Point br = new Point(Math.Max(position.X, _mouseDownPt.X), Math.Max(position.Y, _mouseDownPt.Y));
            Rectangle rect = selectKeyFrameCanvas.Children[0] as Rectangle;
            Canvas.SetLeft(rect, tl.X);
            Canvas.SetTop(rect, tl.Y);
            rect.Width = br.X - tl.X;
            rect.Height = br.Y - tl.Y;


            // On an upward drag proT is the lower control and proB the upper one, so they are
            // swapped and proT becomes the upper end.
            if (_mouseDownPt.Y > position.Y)
            {
                ExtendedParameterValueProperty swap = proT;
                proT = proB;
                proB = swap;
            }


            // Both ends are needed; when either is null the list built during the drag is left
            // untouched and nothing is highlighted. A drag within one control sets both ends to it
            // and selects just that control.
            if (proT != null && proB != null)
            {
                TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
                editorModel.SelectKeyframeRect = new Rect(selectKeyFrameCanvas.PointToScreen(tl), selectKeyFrameCanvas.PointToScreen(br));
                IList<TimelineKeyframeControl> selectKeyFrameList = new List<TimelineKeyframeControl>();
                    
                    
                bool isHit = false;

                if (_mouseDownPt.Y > position.Y)
                {
                    // After the upward swap proT was added last, so the list is walked from its
                    // end to meet proT first and then collect through proB; ends are matched by
                    // ValueProperty.ID.
                    for (int i = editorModel.SelectKeyframeControl.Count - 1; i >= 0; i--)
                    {
                        ExtendedParameterValueProperty proListT = editorModel.SelectKeyframeControl[i].DataContext as ExtendedParameterValueProperty;
                        if (proListT.ValueProperty.ID == proT.ValueProperty.ID)
                            isHit = true;

                        if (isHit)
                        {
                            selectKeyFrameList.Add(editorModel.SelectKeyframeControl[i]);
                            if (proListT.ValueProperty.ID == proB.ValueProperty.ID)
                                isHit = false;
                        }
                    }
                }
                else
                {
                    // Collects from the control whose ID matches proT up to and including the one
                    // matching proB, in the order the controls were touched.
                    for (int i = 0; i < editorModel.SelectKeyframeControl.Count; i++)
                    {
                        ExtendedParameterValueProperty proListT = editorModel.SelectKeyframeControl[i].DataContext as ExtendedParameterValueProperty;
                        if (proListT.ValueProperty.ID == proT.ValueProperty.ID)
                            isHit = true;

                        if (isHit)
                        {
                            selectKeyFrameList.Add(editorModel.SelectKeyframeControl[i]);
                            if (proListT.ValueProperty.ID == proB.ValueProperty.ID)
                                isHit = false;
                        }
                    }
                }


                // The trimmed list replaces the one built during the drag.
                editorModel.SelectKeyframeControl.Clear();
                editorModel.SelectKeyframeControl = selectKeyFrameList;


                // Maps each keyframe's start time to canvas X and highlights it only when it lies
                // strictly inside the band: start 10, span 20, width 400 and time 15 give (15 −
                // 10) / 20 × 400 = 100, shown active when tl.X < 100 < br.X.
                for (int i = 0; i < editorModel.SelectKeyframeControl.Count; i++)
                {
                    for (int k = 0; k < editorModel.SelectKeyframeControl[i].timelinePanel.Children.Count; k++)
                    {
                        TimelineItem item = editorModel.SelectKeyframeControl[i].timelinePanel.Children[k] as TimelineItem;
                        Button bt = item.Content as Button;
                        
                        if (bt != null)
                        {

                            double x = (double)item.GetValue(TimelinePanel.StartTimeProperty);
                            Point child = new Point();
                            child.X = (x - editorModel.VisibleStartTime) / editorModel.VisibleTimespan * selectKeyFrameCanvas.ActualWidth;
                            if (child.X > tl.X && child.X < br.X)
                                bt.Foreground = FindResource("Skin05_TextColor_Active") as SolidColorBrush;
                        }
                    }
                }

            }
            // Always removes the band, so the next button down draws a new one.
            selectKeyFrameCanvas.Children.Clear();
            isMouseDown = false;
            selectKeyFrameCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Closes an open subcategory when the left button is released outside grid, measured from
        /// the grid's top-left to its DesiredSize. Releases on an EffectCategory item in an
        /// FxCategoriesControl return early so that picking a category is not undone.
        /// </summary>
        private void GridPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(e.Source is FxCategoriesControl)
            {
                ListBoxItem listBoxItem = VisualTree.FindParent<ListBoxItem>(e.OriginalSource as DependencyObject);
                if (listBoxItem != null)
                {
                    EffectCategory item = listBoxItem.DataContext as EffectCategory;
                    if (item != null)
                        return;
                    
                }
            }
            
            Point mouseUpPosition = e.GetPosition(grid);
            TimelineMediaEditorModel model = DataContext as TimelineMediaEditorModel;
            Rect _rect = new Rect(0, 0, grid.DesiredSize.Width, grid.DesiredSize.Height);

            // Fix WLD-3932: click blank area close subcategories
            if (model.Categories != null && model.Categories.SelectedSubCategory != null)
            {
                if (!_rect.Contains(mouseUpPosition))
                {
                    // Rebuilding the categories and clearing the library filter together return
                    // the effect list to its unfiltered top level.
                    model.RebuildFxCategories();
                    model.SetFXLibraryFilter(null);
                }
            }
        }


        /// <summary>
        /// Opens the context menu of a keyframe control on right-button release over it; anywhere
        /// else this handler does nothing.
        /// </summary>
        private void Grid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pt = Mouse.GetPosition(timelineMediaEditorContent);
            HitTestResult result = VisualTreeHelper.HitTest(timelineMediaEditorContent, pt);
            if (result == null || result.VisualHit == null)
            {
                return;
            }

            TimelineKeyframeControl hitKeyframeControl = VisualTree.FindParent<TimelineKeyframeControl>(result.VisualHit);
            if (hitKeyframeControl != null)
            {
                hitKeyframeControl.ContextMenu.IsOpen = true;
                return;

            }

        }


        /// <summary>
        /// DataContext seen through the keyframe content interface, or null when it does not
        /// implement it; OnDataContextChanged announces its changes.
        /// </summary>
        public IMediaEditorKeyframeContentModel MediaEditorKeyframeContentModel
        {
            get { return DataContext as IMediaEditorKeyframeContentModel; }
        }

        /// <summary>
        /// Keeps the effect list from crowding out the keyframe area as the control shrinks. A zero
        /// width is skipped because it would clamp the list to a negative width, for example 0 −
        /// 300. Only EffectListWidth is clamped, not the transition width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualWidth == 0)
            {
                return;
            }

            TimelineEditorDefine.Instance.EffectListWidth = Math.Min(ActualWidth - TimelineEditorDefine.Instance.MinKeyframeListWidth, TimelineEditorDefine.Instance.EffectListWidth);
        }

        #region Key & Mouse
        private void InitCommands()
        {
            // Loads the command list from a component resource dictionary by its key; when the key
            // is missing or holds another type, the commands are still created but never bound.
            ViewCommandList viewCommand = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineMediaEditor/TimelineMediaEditorCommands.xaml")
            }["TimelineEditorCommands"] as ViewCommandList;

            PreEditor = new ModelCommand(PreEditorExec, null);
            NextEditor = new ModelCommand(NextEditorExec, null);
            NextKeyframe = new ModelCommand(NextKeyframeExec, null);
            PreviousKeyframe = new ModelCommand(PreviousKeyframeExec, null);
            ZoomIn = new ModelCommand(ZoomInExec, null);
            ZoomOut = new ModelCommand(ZoomOutExec, null);

            if (viewCommand != null)
            {
                // Each model command is bound under a fixed key that the command resource uses,
                // and the list is then registered on this control.
                viewCommand.SetModelCommand("TimelineEditorCommands.PreviousEditor", PreEditor);
                viewCommand.SetModelCommand("TimelineEditorCommands.NextEditor", NextEditor);
                viewCommand.SetModelCommand("TimelineEditorCommands.PreviousKeyframe", PreviousKeyframe);
                viewCommand.SetModelCommand("TimelineEditorCommands.NextKeyframe", NextKeyframe);
                viewCommand.SetModelCommand("TimelineEditorCommands.ZoomIn", ZoomIn);
                viewCommand.SetModelCommand("TimelineEditorCommands.ZoomOut", ZoomOut);
                CommandRegistry.SetViewCommands(this, viewCommand);
            }
        }

        /// <summary>
        /// Created once by InitCommands in the constructor and never replaced.
        /// </summary>
        public ModelCommand PreEditor { get; private set; }
        public ModelCommand NextEditor { get; private set; }
        public ModelCommand PreviousKeyframe { get; private set; }
        public ModelCommand NextKeyframe { get; private set; }
        public ModelCommand ZoomIn { get; private set; }
        public ModelCommand ZoomOut { get; private set; }

        /// <summary>
        /// Moves to the nearest visible tab before the active one. Nothing happens without a model,
        /// without a CurEditID, or when the active tab is first or missing: with tabs [Property,
        /// Corrections (collapsed), Color (active)] it skips Corrections and selects Property.
        /// </summary>
        private void PreEditorExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;

            // When current editor content is empty.
            if (editorModel == null || editorModel.CurEditID == null)
            {
                return;
            }


            int iCount = tagList.Children.Count;
            int nCur = -1;

            //Find Current state button index  
            for (int i = 0; i < iCount; ++i)
            {
                StateButton sButton = tagList.Children[i] as StateButton;
                if (sButton != null && sButton.State == StateButton.States.Active)
                {
                    nCur = i;
                    break;
                }
            }

            //At first,do not move  
            if (nCur <= 0)
                return;

            //Find previous visible button, if has, change state  
            for (int i = nCur - 1; i >= 0; --i)
            {
                StateButton sButton = tagList.Children[i] as StateButton;
                if (sButton!=null && sButton.Visibility == Visibility.Visible)
                {
                    // The tab's Tag must be a CurEditEffectType name, because Enum.Parse throws
                    // ArgumentException for anything else; setting CurEditEffect then refreshes
                    // the editor through the model's change notification.
                    Object obj = Enum.Parse(editorModel.CurEditEffect.GetType(), sButton.Tag as String);
                    editorModel.CurEditEffect = (TimelineMediaEditorModel.CurEditEffectType)obj;
                    break;
                }
            } 
        }

        /// <summary>
        /// Mirrors PreEditorExec in the other direction: it picks the nearest later tab whose
        /// Visibility is Visible and does nothing when the active tab is last or none is active.
        /// </summary>
        private void NextEditorExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;

            if (editorModel == null || editorModel.CurEditID == null)
            {
                return;
            }


            int iCount = tagList.Children.Count;
            int nCur = -1;
            for (int i = 0; i < iCount; ++i)
            {
                StateButton sButton = tagList.Children[i] as StateButton;

                if (sButton != null && sButton.State == StateButton.States.Active)
                {
                    nCur = i;
                    break;
                }
            }

            if (nCur < 0)
                return;

            for (int i = nCur + 1; i < iCount; ++i)
            {
                StateButton sButton = tagList.Children[i] as StateButton;
                if (sButton != null && sButton.Visibility == Visibility.Visible)
                {
                    Object obj = Enum.Parse(editorModel.CurEditEffect.GetType(), sButton.Tag as String);
                    editorModel.CurEditEffect = (TimelineMediaEditorModel.CurEditEffectType)obj;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Stepping between keyframes is left to the model; the control only checks that one is
        /// present.
        /// </summary>
        private void PreviousKeyframeExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel == null)
            {
                return;
            }

            editorModel.PreviousKeyframe();
        }

        private void NextKeyframeExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel == null)
            {
                return;
            }

            editorModel.NextKeyframe();
        }
        /// <summary>
        /// Zooms the time view one step in through dragZoomTimeControl; ZoomOutExec passes −1 for
        /// the opposite step. The model is checked for presence only.
        /// </summary>
        private void ZoomInExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel == null)
            {
                return;
            }

            dragZoomTimeControl.DoZoom(1);
        }

        private void ZoomOutExec(object param)
        {
            TimelineMediaEditorModel editorModel = DataContext as TimelineMediaEditorModel;
            if (editorModel == null)
            {
                return;
            }

            dragZoomTimeControl.DoZoom(-1);
        }

        #endregion
    }
}
