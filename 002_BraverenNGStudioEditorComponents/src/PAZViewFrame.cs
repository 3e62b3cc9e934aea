/*
 * Draws a rotatable pan-and-zoom frame over a content rectangle in WPF, and lets the user move,
 * resize and rotate it with ten invisible Thumb controls. Each drag turns mouse motion into zoom,
 * position and rotation values in the PAZParameter. PAZ2View then turns those values back into
 * ScreenRect and into the rotated handle points in _des. ArrangeOverride uses those points to
 * place the thumbs, and OnRender uses them to draw the outline. The PAZPreviewModel taken from
 * DataContext does the geometry conversions. During a drag a pan timer hands it the edited
 * parameter through AddChange, and after the drag a change timer clears the model's IsChanging
 * flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// PAZViewFrame is a visual component comprised from a drawing surface and thumbs.
    /// </summary>
    public class PAZViewFrame : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the thumbs that the VisualChildrenCount and GetVisualChild overrides report as
        /// this control's visual children.
        /// </summary>
        private VisualCollection vc = null;
        private Thumb Ithumb, Lthumb, Tthumb, Rthumb, Bthumb, LTthumb, RTthumb, LBthumb, RBthumb, RotateThumb;
        /// <summary>
        /// _panTimer is created anew on each DragStarted and stopped in DragCompleted. _changeTimer
        /// is created once and keeps ticking after a drag until the model's IsChanging flag has
        /// been cleared.
        /// </summary>
        private DispatcherTimer _panTimer = null, _changeTimer = null;
        private bool _isDragging = false;
        private bool _isSelected = false;
        private bool _isOnTheFly = false;
        /// <summary>
        /// Static, so every instance shares one callback. DragCompleted calls it when an on-the-fly
        /// drag changed the zoom.
        /// </summary>
        public static PAZSetCustom PAZSetCustomEvent;
        /// <summary>
        /// Edited in place by the drag handlers and sent to the model by PanTimer_Tick. Replacing
        /// it through PAZ is refused while a drag is active.
        /// </summary>
        private PAZParameter _paz = new PAZParameter();
        private Rect _screenRect = new Rect();
        private Rect _innerGrabRect = new Rect();
        private bool _isStayIn = true;
        private Brush _mouseOverBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        private Brush _origionBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private BindingBase savForegroundBinding;
        private Brush _strokeBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        private Point _canvasPos = new Point(0, 0);
        private DateTime _lastChangeTime = DateTime.MinValue;
        private PropertyChangedEventHandler _propertyChanged;
        /// <summary>
        /// Cached rotated corner, edge and rotate-handle points, rebuilt by PAZ2View and read by
        /// ArrangeOverride and OnRender.
        /// </summary>
        private FrameControlDescribe _des = new FrameControlDescribe();
        /// <summary>
        /// Set during a resize drag when the zoom value changes, and read in DragCompleted to
        /// decide whether PAZSetCustomEvent fires.
        /// </summary>
        private bool _setCustom = false;
        /// <summary>
        /// Mouse position at the last handled drag step. Each DragDelta measures its movement from
        /// here and then moves it forward, so every step applies only the new motion.
        /// </summary>
        private Point PStart;
        private Point PLast;
        /// <summary>
        /// Dirty flag set by every drag step. It is passed by reference to Model.AddChange, so the
        /// model can read and reset it.
        /// </summary>
        private bool _isChanged;
        private DateTime _lastGetCursorTime = DateTime.Now;
        
        public PAZViewFrame()
        {
            int ChangeTime = 1;
            _changeTimer = new DispatcherTimer();
            // Ticks once a second. ChangeTimer_Tick compares against _lastChangeTime with a
            // one-second threshold, so IsChanging clears on a tick more than one second after the
            // drag started, and only once the drag has ended.
            _changeTimer.Interval = new TimeSpan(0, 0, 0, ChangeTime, 0);
            _changeTimer.Tick += ChangeTimer_Tick;

            vc = new VisualCollection(this);

            // All thumbs have opacity 0. They still take mouse input but are never seen; the
            // visible frame and dots come from OnRender.
            Ithumb = new Thumb();
            Ithumb.Cursor = Cursors.SizeAll;
            Ithumb.Opacity = 0;
            Ithumb.DragStarted += DragStarted;
            Ithumb.DragDelta += IThumbDrag;
            Ithumb.DragCompleted += DragCompleted;
            vc.Add(Ithumb);

            Lthumb = new Thumb();
            // Base cursor angles: 0 for the left and right edges, 90 for the top and bottom, and
            // 45 or 135 for the diagonal corners. ArrangeOverride regenerates these cursors with
            // the current rotation added.
            Lthumb.Cursor = SequenceHelper.GetResizeCursor(0);
            Lthumb.Opacity = 0;
            Lthumb.DragStarted += DragStarted;
            Lthumb.DragDelta += PThumbDrag;
            Lthumb.DragCompleted += DragCompleted;
            vc.Add(Lthumb);

            Tthumb = new Thumb();
            Tthumb.Cursor = SequenceHelper.GetResizeCursor(90);
            Tthumb.Opacity = 0;
            Tthumb.DragStarted += DragStarted;
            Tthumb.DragDelta += PThumbDrag;
            Tthumb.DragCompleted += DragCompleted;
            vc.Add(Tthumb);

            Rthumb = new Thumb();
            Rthumb.Cursor = SequenceHelper.GetResizeCursor(0);
            Rthumb.Opacity = 0;
            Rthumb.DragStarted += DragStarted;
            Rthumb.DragDelta += PThumbDrag;
            Rthumb.DragCompleted += DragCompleted;
            vc.Add(Rthumb);

            Bthumb = new Thumb();
            Bthumb.Cursor = SequenceHelper.GetResizeCursor(90);
            Bthumb.Opacity = 0;
            Bthumb.DragStarted += DragStarted;
            Bthumb.DragDelta += PThumbDrag;
            Bthumb.DragCompleted += DragCompleted;
            vc.Add(Bthumb);

            LTthumb = new Thumb();
            LTthumb.Cursor = SequenceHelper.GetResizeCursor(45);
            LTthumb.Opacity = 0;
            LTthumb.DragStarted += DragStarted;
            LTthumb.DragDelta += PThumbDrag;
            LTthumb.DragCompleted += DragCompleted;
            vc.Add(LTthumb);

            RTthumb = new Thumb();
            RTthumb.Cursor = SequenceHelper.GetResizeCursor(135);
            RTthumb.Opacity = 0;
            RTthumb.DragStarted += DragStarted;
            RTthumb.DragDelta += PThumbDrag;
            RTthumb.DragCompleted += DragCompleted;
            vc.Add(RTthumb);

            LBthumb = new Thumb();
            LBthumb.Cursor = SequenceHelper.GetResizeCursor(135);
            LBthumb.Opacity = 0;
            LBthumb.DragStarted += DragStarted;
            LBthumb.DragDelta += PThumbDrag;
            LBthumb.DragCompleted += DragCompleted;
            vc.Add(LBthumb);

            RBthumb = new Thumb();
            RBthumb.Cursor = SequenceHelper.GetResizeCursor(45);
            RBthumb.Opacity = 0;
            RBthumb.DragStarted += DragStarted;
            RBthumb.DragDelta += PThumbDrag;
            RBthumb.DragCompleted += DragCompleted;
            vc.Add(RBthumb);

            RotateThumb = new Thumb();
            // Comes from an application resource, so OnUnloaded and ArrangeOverride never delete
            // or replace this cursor.
            RotateThumb.Cursor = (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
            RotateThumb.Opacity = 0;
            RotateThumb.DragStarted += DragStarted;
            RotateThumb.DragDelta += PThumbDrag;
            RotateThumb.DragCompleted += DragCompleted;
            vc.Add(RotateThumb);

            // Unloading releases the generated resize cursors.
            this.Unloaded += OnUnloaded;
        }
        #region Property
        public PAZParameter PAZ
        {
            get
            {
                return _paz;
            }
            set
            {
                // Ignores outside updates during a drag, so a value pushed back from the model
                // cannot overwrite the parameter the drag handlers are editing.
                if (_isDragging)
                    return;
                _paz = value;
                PAZ2View();
            }
        }
        public Rect ContentRect
        {
            get
            {
                // Without a PAZPreviewModel DataContext this is an empty Rect, whose width and
                // height are 0.
                if (Model != null)
                    return Model.GetContentRect();
                else
                    return new Rect();
            }
        }
        public Rect ScreenRect
        {
            get
            {
                return _screenRect;
            }
            set
            {
                // Raises no notification here; PAZ2View raises ScreenRect after every
                // recalculation.
                if (_screenRect != value)
                {
                    _screenRect = value;
                }
            }
        }
        public Rect InnerGrabRect
        {
            get
            {
                return _innerGrabRect;
            }
            set
            {
                _innerGrabRect = value;
                // Triggers a new arrange and render pass, so ArrangeOverride rebuilds the rotated
                // clip of the move thumb from the new rect.
                this.InvalidateVisual();
            }
        }
        
        public Cursor DragMoveCursor
        {
            get { return GetValue(DragMoveCursorProperty) as Cursor; }
            // Only this CLR setter copies the cursor to the move thumb. A value set through
            // SetValue or a binding changes the property but leaves Ithumb's cursor as it was.
            set { SetValue(DragMoveCursorProperty, value); this.Ithumb.Cursor = value; }
        }
        
        public static readonly DependencyProperty DragMoveCursorProperty =
            DependencyProperty.Register("DragMoveCursor", typeof(Cursor), typeof(PAZViewFrame),
                new PropertyMetadata(Cursors.SizeAll));
                
        private PAZPreviewModel Model
        {
            get
            {
                // Null when DataContext is not a PAZPreviewModel. Several handlers below
                // dereference it without a check.
                return this.DataContext as PAZPreviewModel;
            }
        }
        
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    if (_isSelected)
                    {
                        // Saves the Foreground binding before assigning ActiveBrush, because the
                        // local value replaces the binding. The else branch puts it back. If no
                        // binding existed, Foreground keeps ActiveBrush after deselection.
                        savForegroundBinding = BindingOperations.GetBinding(this, Control.ForegroundProperty);
                        this.Foreground = ActiveBrush;
                        ToolTip tip = this.ToolTip as ToolTip;
                        if (tip != null)
                        {
                            tip.IsOpen = true;
                        }
                        // The frames named firstFrame and lastFrame move the player to the start
                        // or end of the range when selected, so the preview shows the frame being
                        // edited.
                        if (this.Name == "firstFrame")
                        {
                            Model.SeekPlayer(Model.RangeStart);
                        }
                        else if (this.Name == "lastFrame")
                        {
                            Model.SeekPlayer(Model.RangeEnd);
                        }
                    }
                    else
                    {
                        if (savForegroundBinding != null)
                        {
                            BindingOperations.SetBinding(this, Control.ForegroundProperty, savForegroundBinding);
                        }
                        savForegroundBinding = null;
                        ToolTip tip = this.ToolTip as ToolTip;
                        if (tip != null)
                        {
                            tip.IsOpen = false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A plain flag with no change notification. DragCompleted reads it to decide whether a
        /// zoom change is reported through PAZSetCustomEvent.
        /// </summary>
        public bool IsOnTheFly
        {
            get
            {
                return _isOnTheFly;
            }
            set
            {
                if (_isOnTheFly != value)
                {
                    _isOnTheFly = value;
                }
            }
        }
        
        public bool IsStayIn
        {
            get
            {
                return _isStayIn;
            }
            set
            {
                if (_isStayIn != value)
                {
                    _isStayIn = value;
                    OnPropertyChanged("IsStayIn");
                }
            }
        }
        
        public Brush StrokeBrush
        {
            get
            {
                return _strokeBrush;
            }
            set
            {
                if (this._strokeBrush != value)
                {
                    this._strokeBrush = value;
                    OnPropertyChanged("StrokeBrush");
                }
            }
        }
        
        public Point CanvasPosition
        {
            get
            {
                return _canvasPos;
            }
            set
            {
                _canvasPos = value;
                OnPropertyChanged("CanvasPosition");
            }
        }
        #endregion
        
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free subscription: it reads the current delegate, builds the combined one
                // and swaps it in only if the field has not changed meanwhile. Otherwise it
                // retries with the value another thread stored.
                PropertyChangedEventHandler handler = this._propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, updated, original);
                }
                while (handler != original);
            }
            remove
            {
                // Same compare-and-swap retry as add, using Delegate.Remove.
                PropertyChangedEventHandler handler = this._propertyChanged;
                PropertyChangedEventHandler original;
                do
                {
                    original = handler;
                    PropertyChangedEventHandler updated = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this._propertyChanged, updated, original);
                }
                while (handler != original);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            // Seeks the player the same way IsSelected does, before the drag begins.
            if (this.Name=="firstFrame")
            {
                Model.SeekPlayer(Model.RangeStart);
            }
            else if (this.Name == "lastFrame")
            {
                Model.SeekPlayer(Model.RangeEnd);
            }

            PStart = Mouse.GetPosition(this);
            PLast = PStart;
            _setCustom = false;

            // _isDragging must be set before IsSelected and the timers. It blocks the PAZ setter
            // and keeps ChangeTimer_Tick from clearing IsChanging mid-drag.
            _isDragging = true;
            IsSelected = true;
            StartChange();

            int time = 0;
            // During playback the pan timer runs once per video frame plus 1 ms. For example,
            // FrameLength 0.04 s gives 41 ms. Otherwise it uses a fixed 51 ms.
            if (Model.State == PAZStates.Playing)
            {
                Model.StartChange();
                time = (int)(Model.FrameLength * 1000) + 1;
            }
            else
            {
                time = 51;
            }
            _panTimer = new DispatcherTimer();
            _panTimer.Interval = new TimeSpan(0, 0, 0, 0, time);
            _panTimer.Tick += PanTimer_Tick;
            _panTimer.Start();
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isDragging = false;
            IsSelected = false;
            // Stopping here means no further AddChange calls, so edits made after the last pan
            // tick but before release are not sent by this timer.
            _panTimer.Stop();
            if (_isOnTheFly && _setCustom)
                PAZSetCustomEvent();
            // Pairs with Model.StartChange, which DragStarted calls when the state is Playing.
            if (Model.State == PAZStates.Playing)
            {
                Model.EndChange();
            }
        }

        private void IThumbDrag(object sender, DragDeltaEventArgs e)
        {
            // Mouse movement since the previous step, in this control's coordinates.
            Vector diff = Mouse.GetPosition(this) - PStart;

            var sRect = this.ScreenRect;
            sRect = Rect.Offset(sRect, diff);
            if (IsStayIn)
            {
                // The model may rewrite diff through ref. When it reports out-of-screen, the
                // rewritten vector is applied as a further offset on the rect that has already
                // moved.
                if (IsOutOfScreen(sRect, _paz.Rotation, ref diff))
                {
                    sRect = Rect.Offset(sRect, diff);
                }
            }
            // SetRect converts the moved rect back into zoom and position, then recalculates
            // ScreenRect from them.
            this.SetRect(sRect);
            PStart = Mouse.GetPosition(this);
            _isChanged = true;

            return;
        }

        private static Point AddPt(Point ptA, Point ptB)
        {
            return new Point(ptA.X + ptB.X, ptA.Y + ptB.Y);
        }

        private void PThumbDrag(object sender, DragDeltaEventArgs e)
        {
            if (Model == null)
                return;
            // k is the current size factor. The frame is w/k wide and h/k tall, so a larger k
            // means a smaller frame.
            double k = GetZoomSize(this._paz.Zoom);
            double z = 0; //new zoom
            double w, h; //old w h
            w = ContentRect.Right - ContentRect.Left;
            h = ContentRect.Bottom - ContentRect.Top;
            double dx = 0;
            double dy = 0;
            Point PDiff = Mouse.GetPosition(this);
            PDiff = new Point(PDiff.X - PStart.X, Mouse.GetPosition(this).Y - PStart.Y);
            // Rotates the mouse delta into the frame's own axes, so an edge drag is measured along
            // that edge's normal whatever the rotation.
            Point offset = SequenceHelper.RotationPoint(PDiff, _paz.Rotation / 180 * Math.PI);
            try
            {
                if (sender == Lthumb)
                {
                    // Dragging the left edge left (negative offset.X) widens the frame to w/k -
                    // offset.X. For example, w=800 and k=2 give width 400. Dragging 100 px left
                    // gives 800/500 = 1.6. Passing through GetZoomValue and GetZoomSize clamps the
                    // factor to the range that zoom values -100..100 allow.
                    z = w / (-offset.X + w / k);
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    // The centre moves by half the edge's travel, because the opposite edge stays
                    // put. The half-offset is rotated back into screen axes.
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, 0), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == Rthumb)
                {
                    z = w / (offset.X + w / k);
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, 0), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == Tthumb)
                {
                    z = h / (-offset.Y + h / k);
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(0, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == Bthumb)
                {
                    z = h / (offset.Y + h / k);
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(0, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == LTthumb)
                {
                    // z1 comes from vertical motion and z2 from horizontal motion. The one further
                    // from k wins. The other axis offset is then recomputed from the new width or
                    // height, so the corner keeps the frame's aspect ratio.
                    double z1 = h / (-offset.Y + h / k);
                    double z2 = w / (-offset.X + w / k);
                    if (Math.Abs(z1 - k) > Math.Abs(z2 - k))
                    {
                        z = z1;
                        // For the left side the edge moves by the negative of the width change:
                        // w/k - w/z. For example, k=2, z=1.6 and w=800 give 400 - 500 = -100.
                        offset.X = w / k - w / z;
                    }
                    else
                    {
                        z = z2;
                        offset.Y = h / k - h / z;
                    }
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == RTthumb)
                {
                    double z1 = h / (-offset.Y + h / k);
                    double z2 = w / (offset.X + w / k);
                    if (Math.Abs(z1 - k) > Math.Abs(z2 - k))
                    {
                        z = z1;
                        offset.X = -w / k + w / z;
                    }
                    else
                    {
                        z = z2;
                        offset.Y = h / k - h / z;
                    }
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == LBthumb)
                {
                    double z1 = h / (offset.Y + h / k);
                    double z2 = w / (-offset.X + w / k);
                    if (Math.Abs(z1 - k) > Math.Abs(z2 - k))
                    {
                        z = z1;
                        offset.X = w / k - w / z;
                    }
                    else
                    {
                        z = z2;
                        offset.Y = -h / k + h / z;
                    }
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == RBthumb)
                {
                    double z1 = h / (offset.Y + h / k);
                    double z2 = w / (offset.X + w / k);
                    if (Math.Abs(z1 - k) > Math.Abs(z2 - k))
                    {
                        z = z1;
                        offset.X = -w / k + w / z;
                    }
                    else
                    {
                        z = z2;
                        offset.Y = -h / k + h / z;
                    }
                    z = GetZoomValue(z);
                    z = GetZoomSize(z);
                    offset = SequenceHelper.RotationPoint(new Point(offset.X / 2, offset.Y / 2), -_paz.Rotation / 180 * Math.PI);
                }
                else if (sender == RotateThumb)
                {
                    /// rotate
                    Point pt;
                    // Angle of the mouse around the frame centre. Acos gives 0..180 and the sign
                    // comes from Y, so the raw result covers -180..180. After +90 and negation, a
                    // point straight above the centre gives 0, and a point to the right gives -90.
                    Point ctPt = new Point((ScreenRect.Left + ScreenRect.Right) / 2, (ScreenRect.Top + ScreenRect.Bottom) / 2);
                    pt = Mouse.GetPosition(this);
                    pt = new Point(pt.X - ctPt.X, pt.Y - ctPt.Y);
                    double newAngle = (pt.Y > 0 ? 1 : -1) * Math.Acos((pt.X) / Math.Sqrt(pt.X * pt.X + pt.Y * pt.Y)) / Math.PI * 180 + 90;
                    newAngle = -newAngle;
                    double delta = newAngle - _paz.Rotation;
                    // Wraps the change into -180..180, so rotation follows the shortest turn and
                    // accumulates past ±180. For example, current 170 and raw -175 give delta
                    // -345, which wraps to 15, so the new angle is 185.
                    while (delta > 180)
                    {
                        delta -= 360;
                    }
                    while (delta < -180)
                    {
                        delta += 360;
                    }
                    newAngle = _paz.Rotation + delta;
                    // Keeps the stored angle within -360..360 by steps of 720.
                    while (newAngle < -360)
                    {
                        newAngle += 720;
                    }
                    while (newAngle > 360)
                    {
                        newAngle -= 720;
                    }
                    _paz.Rotation = newAngle;
                    PAZ2View();

                    _isChanged = true;
                    return;
                }
                // Converts the centre shift into percent of content size. X is negated, matching
                // SetRect, where PositionX grows as the frame centre moves left.
                dx = (-offset.X / w) * 100;
                dy = (offset.Y / h) * 100;
                double newZoom = GetZoomValue(z);
                double newPosX = this._paz.PositionX + dx;
                double newPosY = this._paz.PositionY + dy;
                Rect rect = CalcRect(newZoom, newPosX, newPosY);
                // Only zoom changes count as custom for PAZSetCustomEvent; pure moves and
                // rotations do not set the flag.
                if (_paz.Zoom != GetZoomValue(z))
                    _setCustom = true;
                _paz.Zoom = GetZoomValue(z);
                _paz.PositionX = this._paz.PositionX + dx;
                _paz.PositionY = this._paz.PositionY + dy;
                PAZ2View();
                _isChanged = true;
            }
            catch (Exception)
            {
            }
            // Runs even when the calculation above throws, so the next step measures from the
            // current mouse position.
            PStart = Mouse.GetPosition(this);
        }

        /// <summary>
        /// The model decides the bounds and may rewrite vector. With no model, nothing counts as
        /// out of screen.
        /// </summary>
        private bool IsOutOfScreen(Rect rec, double rotation, ref Vector vector)
        {
            if (Model == null)
                return false;
            return Model.IsOutOfScreen(rec, rotation, ref vector);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // The ten thumbs are the only visual children reported, which is what lets them be
                // arranged and hit-tested.
                return vc.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return vc[index];
        }

        private void SetRect(Rect r)
        {
            if (Model != null)
            {
                // The rect width is divided by the model's zoom factor before WidthToZoom converts
                // it into the PAZ zoom value.
                _paz.Zoom = Model.WidthToZoom(r.Width / Model.GetZoomFactor());
                Vector v = new Vector();
                // The centre offset from the content centre. X is negated and Y kept, the same
                // sign convention PThumbDrag uses for PositionX and PositionY.
                v.X = -(r.Left + r.Width / 2 - (ContentRect.Left + ContentRect.Width / 2));
                v.Y = (r.Top + r.Height / 2 - (ContentRect.Top + ContentRect.Height / 2));
                v = v / Model.GetZoomFactor();
                Model.ShiftToXY(v, out _paz.PositionX, out _paz.PositionY);

                // Rebuilds ScreenRect from the new parameters, so the displayed rect is the
                // model's version of r, not r itself.
                PAZ2View();
            }
        }

        private FrameControlDescribe CalcDescribe(Rect rec, double rotate)
        {
            Point center = new Point((rec.Left + rec.Right) / 2, (rec.Top + rec.Bottom) / 2);
            // Extents are taken relative to the centre so the rotation pivots around the frame's
            // middle. The result is then moved back by OffSet.
            double xMin = rec.Left - center.X;
            double xMax = rec.Right - center.X;
            double yMin = rec.Top - center.Y;
            double yMax = rec.Bottom - center.Y;
            FrameControlDescribe describe = new FrameControlDescribe(xMin, xMax, yMin, yMax);
            describe.Rotate(-rotate / 180 * Math.PI);
            describe.OffSet(center);
            return describe;
        }
        
        private Rect CalcRect(double zoom, double X, double Y)
        {
            if (Model == null)
                return new Rect();
            return Model.CalcRect(zoom, X, Y);
        }
        
        private void PAZ2View()
        {
            // The single path from the parameter to the screen: ScreenRect first, then the rotated
            // points that depend on it, then notifications and a redraw.
            this.ScreenRect = this.CalcRect(this._paz.Zoom, this._paz.PositionX, this._paz.PositionY);
            this._des = CalcDescribe(this.ScreenRect, _paz.Rotation);
            OnPropertyChanged("ScreenRect");
            OnPropertyChanged("Parameter");
            OnPropertyChanged("FrameDescribe");
            this.InvalidateVisual();
        }

        private void StartChange()
        {
            _changeTimer.Start();
            PAZPreviewModel model = this.DataContext as PAZPreviewModel;
            if (model != null)
            {
                // Tells the model which named frame is being dragged and marks it as changing
                // until ChangeTimer_Tick clears the flag.
                model.DragViewFrame = this.Name;
                model.IsChanging = true;
                _lastChangeTime = DateTime.Now;
            }
        }
        
        private void ChangeTimer_Tick(object sender, EventArgs e)
        {
            // Never ends the changing state while a drag is still in progress.
            if (_isDragging)
                return;
            TimeSpan ts = DateTime.Now - _lastChangeTime;
            if (ts.TotalSeconds <= 1)
                return;
            _changeTimer.Stop();
            PAZPreviewModel model = this.DataContext as PAZPreviewModel;
            if (model != null)
            {
                model.IsChanging = false;
            }
        }

        private void PanTimer_Tick(object sender, EventArgs e)
        {
            // A tick already queued after DragCompleted is ignored.
            if (!_isDragging)
                return;
            // Hands the parameter being edited to the model on each tick.
            Model.AddChange(_paz, ref _isChanged);
        }

        private void ReGetCursor(Thumb t, double angle)
        {
            // Deletes the previous generated cursor before replacing it.
            CursorHelper.DeleteCursor(t.Cursor);
            t.Cursor = SequenceHelper.GetResizeCursor(angle);
        }

        private Point ConvIThumbPoint(Point point, Point ctPt)
        {
            // Rotates the point by the negative rotation around ctPt. This is the same sense
            // CalcDescribe uses, so the grab area turns with the frame.
            Point pt = point;
            pt = new Point(pt.X - ctPt.X, pt.Y - ctPt.Y);
            pt = SequenceHelper.RotationPoint(pt, -_paz.Rotation / 180 * Math.PI);
            pt = new Point(pt.X + ctPt.X, pt.Y + ctPt.Y);
            return pt;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            FrameControlDescribe describe = _des;
            // Each handle thumb is a square of side 2r centred on its point in _des.
            Lthumb.Arrange(new Rect(describe.LPt.X - r, describe.LPt.Y - r, 2 * r, 2 * r));
            Tthumb.Arrange(new Rect(describe.TPt.X - r, describe.TPt.Y - r, 2 * r, 2 * r));
            Rthumb.Arrange(new Rect(describe.RPt.X - r, describe.RPt.Y - r, 2 * r, 2 * r));
            Bthumb.Arrange(new Rect(describe.BPt.X - r, describe.BPt.Y - r, 2 * r, 2 * r));
            LTthumb.Arrange(new Rect(describe.TLPt.X - r, describe.TLPt.Y - r, r * 2, r * 2));
            RTthumb.Arrange(new Rect(describe.TRPt.X - r, describe.TRPt.Y - r, r * 2, r * 2));
            LBthumb.Arrange(new Rect(describe.BLPt.X - r, describe.BLPt.Y - r, r * 2, r * 2));
            RBthumb.Arrange(new Rect(describe.BRPt.X - r, describe.BRPt.Y - r, r * 2, r * 2));
            RotateThumb.Arrange(new Rect(describe.RotatePt.X - r, describe.RotatePt.Y - r, r * 2, r * 2));

            // Regenerates the resize cursors so their arrows follow the rotation. This is skipped
            // while the left button is down or the player is playing, so cursors are not recreated
            // during drags or playback.
            if (Mouse.LeftButton != MouseButtonState.Pressed && Model.State != PAZStates.Playing)
            {
                _lastGetCursorTime = DateTime.Now;
                ReGetCursor(Lthumb, -_paz.Rotation);
                ReGetCursor(Tthumb, -_paz.Rotation + 90);
                ReGetCursor(Rthumb, -_paz.Rotation);
                ReGetCursor(Bthumb, -_paz.Rotation + 90);
                ReGetCursor(LTthumb, -_paz.Rotation + 45);
                ReGetCursor(RTthumb, -_paz.Rotation + 135);
                ReGetCursor(LBthumb, -_paz.Rotation + 135);
                ReGetCursor(RBthumb, -_paz.Rotation + 45);
            }

            StreamGeometry StreamGeo = new StreamGeometry();
            using (StreamGeometryContext context = StreamGeo.Open())
            {
                Rect rect = InnerGrabRect;
                Point ctPt = new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
                {
                    // A filled, closed figure with unstroked sides. It is used only as the move
                    // thumb's clip, so only the rotated InnerGrabRect area takes drag-move input.
                    context.BeginFigure(ConvIThumbPoint(InnerGrabRect.TopLeft, ctPt), true, true);
                    context.LineTo(ConvIThumbPoint(InnerGrabRect.TopRight, ctPt), false, false);
                    context.LineTo(ConvIThumbPoint(InnerGrabRect.BottomRight, ctPt), false, false);
                    context.LineTo(ConvIThumbPoint(InnerGrabRect.BottomLeft, ctPt), false, false);
                }
            }
            // Frozen so the assigned clip cannot be modified afterwards.
            StreamGeo.Freeze();


            // The move thumb spans from the origin to Left+Right by Top+Bottom of the content
            // rect, and the clip above narrows its live area.
            Ithumb.Arrange(new Rect(0, 0, ContentRect.Left + ContentRect.Right, ContentRect.Top + ContentRect.Bottom));
            Ithumb.Clip = StreamGeo;

            return finalSize;
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            Brush activeBrush = Foreground;
            Pen pen = new Pen(activeBrush, 1);
            pen.DashStyle = DashStyles.Solid;
            var rect = this.ScreenRect;
            FrameControlDescribe describe = this._des;
            // Draws the rotated frame outline, then a line from the rotate handle to the top-edge
            // midpoint.
            drawingContext.DrawLine(pen, describe.TLPt, describe.TRPt);
            drawingContext.DrawLine(pen, describe.TRPt, describe.BRPt);
            drawingContext.DrawLine(pen, describe.BRPt, describe.BLPt);
            drawingContext.DrawLine(pen, describe.BLPt, describe.TLPt);
            drawingContext.DrawLine(pen, describe.RotatePt, describe.TPt);

            drawingContext.DrawEllipse(this.Foreground, pen, describe.TLPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.TRPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.BLPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.BRPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.TPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.RPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.BPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.LPt, er, er);
            drawingContext.DrawEllipse(this.Foreground, pen, describe.RotatePt, er, er);
            // The centre dot uses the unrotated ScreenRect centre, which is the same point, since
            // CalcDescribe rotates around it.
            drawingContext.DrawEllipse(this.Foreground, pen, new Point((rect.Left + rect.Width / 2), (rect.Top + rect.Height / 2)), er, er);
        }
        public Brush ActiveBrush { get; set; }
        
        public void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Releases the eight generated resize cursors. The rotate thumb's cursor comes from a
            // resource and is left alone.
            CursorHelper.DeleteCursor(Lthumb.Cursor);
            CursorHelper.DeleteCursor(Tthumb.Cursor);
            CursorHelper.DeleteCursor(Rthumb.Cursor);
            CursorHelper.DeleteCursor(Bthumb.Cursor);
            CursorHelper.DeleteCursor(LTthumb.Cursor);
            CursorHelper.DeleteCursor(LBthumb.Cursor);
            CursorHelper.DeleteCursor(RTthumb.Cursor);
            CursorHelper.DeleteCursor(RBthumb.Cursor);
        }
        
        public double GetZoomSize(double inZoom)
        {
            // Maps a zoom value to a size factor. 0 gives 1 and 50 gives 100/54.5 ≈ 1.835. 100
            // gives 100/9 ≈ 11.1, and -100 gives 100/210 ≈ 0.476.
            if (inZoom >= 0)
            {
                return 100 / (100 - inZoom * 0.91);
            }
            else
            {
                return 100 / (-inZoom * 1.1 + 100);
            }
        }

        /// <summary>
        /// Inverse of GetZoomSize, clamped to -100..100. For example, a factor of 1.835 gives (100
        /// - 54.5) / 0.91 = 50. A factor of 0 gives an infinite quotient and clamps to -100. A
        /// negative factor, from an edge dragged past the opposite one, clamps to 100.
        /// </summary>
        public double GetZoomValue(double inZoom)
        {
            // Factors of 1 or more map to zero or positive zoom, and factors in 0..1 map to
            // negative zoom. For example, 0.476 gives -(210 - 100)/1.1 = -100.
            if (inZoom >= 1 || inZoom < 0)
            {
                return Math.Min(100, (100 - (100 / inZoom)) / 0.91);
            }
            else
            {
                return Math.Max(-100, -((100 / inZoom) - 100) / 1.1);
            }
        }
        
        /// <summary>
        /// Half the side of each handle thumb's square hit area.
        /// </summary>
        double r = InnerGrabCalculator.GrabBorder;
        /// <summary>
        /// Radius of the dots OnRender draws at each handle and at the centre.
        /// </summary>
        readonly double er = 4.0;
        
        /// <summary>
        /// Parameterless callback type for the static PAZSetCustomEvent.
        /// </summary>
        public delegate void PAZSetCustom();
    }
}
