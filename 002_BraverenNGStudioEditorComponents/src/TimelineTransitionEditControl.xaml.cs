/*
 * Turns the user's edits of a transition on the timeline strip into calls on the
 * TimelineMediaEditorModel found in DataContext. Timeline panel callbacks push a new start or
 * duration into the model's fade-in or fade-out. Mouse drags on the strip's body or edges become
 * time deltas for the model. During a drag the mouse is captured on transTimeline and
 * PauseRefreshTime is set, and button-up undoes both. A radio button sets the project-wide overlap
 * setting and notifies the model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// TimelineTransitionEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimelineTransitionEditControl : UserControl
    {
        public TimelineTransitionEditControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }


        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Only the new duration is passed on, as the fade-out; the element and time change are
        /// unused.
        /// </summary>
        private void TimelinePanelDurationChanged(TimelineItem Element, double TimeChange, double NewDuration, bool SimulateOn)
        {
            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }
            Model.UpdateFadeOut((MTime)NewDuration,SimulateOn);
       
        }

        /// <summary>
        /// Only the new start is passed on, as the fade-in; the new duration is ignored.
        /// </summary>
        private void TimelinePanelOnStartAndDurationChanged(TimelineItem Element, double TimeChange, double NewStart, double NewDuration, bool SimulateOn)
        {
            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }
            Model.UpdateFadeIn((MTime)NewStart, SimulateOn);

        }
        /// <summary>
        /// Pointer position in transTimeline coordinates at the press; it is not updated while
        /// moving.
        /// </summary>
        private Point _lastPt = new Point();

        private bool _isDrag;
        private DragType _dragType;


        /// <summary>
        /// Which part was pressed: the thumb moves the transition, left and right resize it from
        /// that edge.
        /// </summary>
        enum DragType
        {
            thumb,
            left,
            right
        }


        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragType = DragType.thumb;

            transTimeline.Cursor = Cursors.Hand;

            // Capture keeps move and button-up events coming to the panel even after the pointer
            // leaves it.
            transTimeline.CaptureMouse();

            _isDrag = true;

            _lastPt = e.GetPosition(transTimeline);

            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }

            // Pauses the model's time refresh for the drag; button-up sets it back to false.
            Model.PauseRefreshTime = true;
        }

        private void Left_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragType = DragType.left;

            // Both edges use the skin's trim/fade cursor; if the resource is not a CursorHelper
            // the cursor is left unchanged.
            CursorHelper c = FindResource("Skin02_TimelineCursorTrimAdjustFade") as CursorHelper;

            if (c != null)
            {
                transTimeline.Cursor = c.Cursor;
            }

            transTimeline.CaptureMouse();

            _isDrag = true;

            _lastPt = e.GetPosition(transTimeline);


            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }

            Model.PauseRefreshTime = true;
        }

        private void Right_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragType = DragType.right;
            CursorHelper c = FindResource("Skin02_TimelineCursorTrimAdjustFade") as CursorHelper;

            if (c != null)
            {
                transTimeline.Cursor = c.Cursor;
            }
            transTimeline.CaptureMouse();

            _isDrag = true;

            _lastPt = e.GetPosition(transTimeline);


            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }

            Model.PauseRefreshTime = true;
        }

        private void rightGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDrag)
            {
                return;
            }

            Point pt = e.GetPosition(transTimeline);

            // Positions during the move are sent as simulated updates; only button-up sends the
            // final one.
            DealDrag(pt, true);
        }

        /// <summary>
        /// Runs on any left button-up over the panel; with a drag in progress it applies a final
        /// non-simulated update.
        /// </summary>
        private void rightGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDrag)
            {
                return;
            }

            _isDrag = false;

            Point pt = e.GetPosition(transTimeline);

            DealDrag(pt, false);

            transTimeline.ReleaseMouseCapture();

            transTimeline.Cursor = Cursors.Arrow;

            TimelineMediaEditorModel Model = DataContext as TimelineMediaEditorModel;
            if (Model == null)
            {
                return;
            }

            Model.PauseRefreshTime = false;
        }

        private void DealDrag(Point pt, bool isSimulate)
        {
            TimelineMediaEditorModel model = DataContext as TimelineMediaEditorModel;
            if (model == null)
            {
                return;
            }

            // Because _lastPt is the press point, pressing at X = 100 and moving to 130, then 160,
            // gives deltas for 100→130 and then 100→160. Each delta is a running total, not a
            // step.
            double oldTime = transTimeline.GetTimeFromX(_lastPt.X, transTimeline.ActualWidth);
            double newTime = transTimeline.GetTimeFromX(pt.X, transTimeline.ActualWidth);
            double deltaTime = newTime - oldTime;

            // True for the left edge while editing the transition in, or the right edge while
            // editing it out. With IsEditTransIn true, a left-edge drag gives true and a
            // right-edge drag gives false.
            bool isMaintainTime = (model.IsEditTransIn && _dragType == DragType.left) || (!model.IsEditTransIn && _dragType == DragType.right);

            switch (_dragType)
            {
                case DragType.thumb:
                    model.DealDragCurTransition(deltaTime, isSimulate);
                    break;
                case DragType.left:
                case DragType.right:
                    
                    model.DealAdjustTransition(isMaintainTime, model.IsEditTransIn, deltaTime, isSimulate);
                        
                    break;
                default:
                    break;
            }
        }


        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel model = DataContext as TimelineMediaEditorModel;
            if (model == null)
            {
                return;
            }

            RadioButton radio = sender as RadioButton;
            if (radio == null)
            {
                return;
            }

            IProjectSettingsInspectorControlPanelModel set = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            if (set != null)
            {
                // Any radio button not named OverlapRadioButton sets false. Without the settings
                // service nothing changes and the model is not notified.
                set.IsOverLapOrMaintainTimeline = (radio.Name == "OverlapRadioButton");
                model.NotifyIsOverlapChanged();
            }          
        }

       

    }
}
