#region Using directives

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The keyframe lines of a KeyframedParametersList, one row per parameter. A keyframe pressed
    /// on a line and dragged along it is moved through the list's ChangeRequest.
    /// </summary>
    public class KeyframesControl : ListBox
    {
        KeyframedParametersList _dragLists;
        KeyframeListItem _dragItem;
        KeyframesLineControlBase _dragLine;
        Point _dragStart;

        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(KeyframesControl), new PropertyMetadata(0.0));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(KeyframesControl), new PropertyMetadata(10.0));

        /// <summary>
        /// Each line of the list is a KeyframesLineControl over that line's keyframes, showing this
        /// control's visible time span.
        /// </summary>
        public KeyframesControl()
        {
            FrameworkElementFactory line = new FrameworkElementFactory(typeof(KeyframesLineControl));
            line.SetBinding(ItemsSourceProperty, new Binding());
            line.SetBinding(KeyframesLineControlBase.VisibleStartTimeProperty, new Binding("VisibleStartTime") { Source = this });
            line.SetBinding(KeyframesLineControlBase.VisibleTimespanProperty, new Binding("VisibleTimespan") { Source = this });
            ItemTemplate = new DataTemplate { VisualTree = line };
        }

        /// <summary>Start of the visible time span of the lines, in seconds.</summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>Length of the visible time span of the lines, in seconds.</summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            KeyframesControlItem container = new KeyframesControlItem();
            container.ParentListbox = this;
            return container;
        }

        /// <summary>
        /// A keyIndex of -1 is a press on the line beside its keyframes: it moves nothing, so its
        /// release still seeks.
        /// </summary>
        public void StartDragKeyframe(int parameterID, int keyIndex, MouseButtonEventArgs e)
        {
            _dragItem = null;
            _dragLists = ItemsSource as KeyframedParametersList;
            if (_dragLists == null || keyIndex < 0)
                return;

            foreach (KeyframeList list in _dragLists)
            {
                if (list.ParameterID == parameterID && keyIndex < list.Count)
                {
                    _dragItem = list[keyIndex];
                    break;
                }
            }
            _dragLine = VisualTree.FindParent<KeyframesLineControlBase>(e.OriginalSource as DependencyObject);
            if (_dragItem == null || _dragLine == null)
            {
                _dragItem = null;
                return;
            }
            _dragStart = e.GetPosition(_dragLine);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragItem != null)
                RequestMove(e, false);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_dragItem == null)
                return;

            RequestMove(e, true);
            _dragItem = null;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// The horizontal move is scaled to the line's visible time span: 50 pixels on a line 500
        /// pixels wide that shows 10 seconds move the keyframe by 1 second.
        /// </summary>
        void RequestMove(MouseEventArgs e, bool commit)
        {
            if (_dragLine.ActualWidth <= 0)
                return;

            MTime offset = (e.GetPosition(_dragLine).X - _dragStart.X) * _dragLine.VisibleTimespan / _dragLine.ActualWidth;
            _dragLists.RequestChange(new List<KeyframeListItem> { _dragItem }, offset, commit);
        }
    }

    /// <summary>
    /// A row of a KeyframesControl; it knows the control it sits in, so the keyframe line inside
    /// can hand its drags to it.
    /// </summary>
    public class KeyframesControlItem : ListBoxItem
    {
        public ListBox ParentListbox;
    }
}
