/*
 * Shows a draggable, zoomable frame (PositionCanvas) inside MainCanvas that stands for the pan,
 * zoom and rotation held in a PAZParameter. PAZ2View turns the parameter into the frame's size,
 * offset and rotation, and Pan2PAZ does the reverse while dragging. A drag starts a pan timer:
 * during playback the timer samples the mouse and feeds the player, otherwise mouse moves update
 * the frame and the timer pushes _paz to the inlay. Wheel steps change the zoom, and StartChange
 * marks the bound PAZPreviewModel as changing until the change timer finds more than a second
 * without a new change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for PAZViewFinder.xaml
    /// </summary>
    public partial class PAZViewFinder : UserControl, INotifyPropertyChanged
    {
        private PAZPlayer _player;
        private PAZInlay _inlay;

        public PAZViewFinder(PAZPlayer player, PAZInlay inlay)
        {
            InitializeComponent();

            _inlay = inlay;
            _player = player;

            // The change timer ticks once a second; ChangeTimer_Tick compares against
            // _lastChangeTime, so IsChanging is cleared between one and two seconds after the last
            // change.
            int seconds = 1;

            _changeTimer = new DispatcherTimer();
            _changeTimer.Interval = new TimeSpan(0, 0, 0, seconds, 0);
            _changeTimer.Tick += new EventHandler(ChangeTimer_Tick);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised for StrokeBrush and CanvasPosition so bindings in the XAML can follow them.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region public data
        Brush _mouseOverBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0, 0));

        Brush _origionBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));

        Brush _strokeBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
        public Brush StrokeBrush
        {
            get
            {
                return _strokeBrush;
            }
            set
            {
                // Compares brush references, so assigning the brush already held raises no
                // notification.
                if (_strokeBrush != value)
                {
                    _strokeBrush = value;
                    this.OnPropertyChanged("StrokeBrush");
                }
            }
        }

        Point _canvasPos = new Point(0, 0);

        public Point CanvasPosition
        {
            get
            {
                return _canvasPos;
            }
            set
            {
                // Raises PropertyChanged on every set, even for an equal point, because each pan
                // step moves the frame.
                _canvasPos = value;
                this.OnPropertyChanged("CanvasPosition");
            }
        }
        double _zoom = 1;
        private PAZParameter _paz = new PAZParameter();

        /// <summary>
        /// Zoom maps nonlinearly to a scale factor: 0 gives 1 (frame fills the canvas), 50 gives
        /// 100/54.5 ≈ 1.83, 100 gives 100/9 ≈ 11.1, and -100 gives 100/210 ≈ 0.48, a frame about
        /// twice the canvas size.
        /// </summary>
        void PAZ2View()
        {
            if (_paz.Zoom >= 0)
            {
                _zoom = 100 / (100 - _paz.Zoom * 0.91);
            }
            else
            {
                _zoom = 100 / (-_paz.Zoom * 1.1 + 100);
            }

            _width = MainCanvas.ActualWidth / _zoom;
            _height = MainCanvas.ActualHeight / _zoom;

            // Position ±100 maps to half a canvas beyond either edge. X is inverted: PositionX 100
            // gives a centre at -0.5 × width, while PositionY 100 gives 1.5 × height, below the
            // canvas.
            _centerX = ((-_paz.PositionX) / 100 + 0.5) * MainCanvas.ActualWidth;
            _centerY = (_paz.PositionY / 100 + 0.5) * MainCanvas.ActualHeight;

            double posX = _centerX - _width / 2;
            double posY = _centerY - _height / 2;

            PositionCanvas.Width = _width;
            PositionCanvas.Height = _height;

            // Rotation is applied about the frame's own centre and with the opposite sign of the
            // parameter.
            CanvasPosition = new Point(posX, posY);
            CanvasRotation.Angle = -_paz.Rotation;
            CanvasRotation.CenterX = _width / 2;
            CanvasRotation.CenterY = _height / 2;
        }
        /// <summary>
        /// Reverses the centre formulas in PAZ2View for a frame moved by the mouse delta; the
        /// frame's size and zoom stay unchanged.
        /// </summary>
        void Pan2PAZ(double deltaX, double deltaY)
        {
            double destX, destY;

            destX = CanvasPosition.X + deltaX;
            destY = CanvasPosition.Y + deltaY;

            _centerX = destX + _width / 2;
            _centerY = destY + _height / 2;

            _paz.PositionX = (-_centerX / MainCanvas.ActualWidth + 0.5) * 100;
            _paz.PositionY = (_centerY / MainCanvas.ActualHeight - 0.5) * 100;

            // The clamp limits only the stored parameter to ±100; the frame position below uses
            // the unclamped destination.
            if (_paz.PositionX > 100)
            {
                _paz.PositionX = 100;
            }
            else if (_paz.PositionX < -100)
            {
                _paz.PositionX = -100;
            }
            if (_paz.PositionY > 100)
            {
                _paz.PositionY = 100;
            }
            else if (_paz.PositionY < -100)
            {
                _paz.PositionY = -100;
            }

            CanvasPosition = new Point(destX, destY);
            CanvasRotation.CenterX = _width / 2;
            CanvasRotation.CenterY = _height / 2;
        }

        public PAZParameter PAZ
        {
            get
            {
                return _paz;
            }
            set
            {
                // While the user drags, incoming values are dropped so they cannot reset the frame
                // under the mouse.
                if(_isDragging)
                    return;
                _paz = value;
                PAZ2View();
            }
        }
        void StartChange()
        {
            _changeTimer.Start();
            PAZPreviewModel model = this.DataContext as PAZPreviewModel;
            if (model != null)
            {
                model.IsChanging = true;
                // _lastChangeTime is updated only when a PAZPreviewModel is bound.
                _lastChangeTime = DateTime.Now;
            }
        }

        #endregion
        #region private data
        bool _isDragging = false;
        Point _position;
        double _width = 0, _height = 0;
        double _centerX = 0, _centerY = 0;
        DispatcherTimer _panTimer = null;
        DispatcherTimer _changeTimer = null;
        DateTime _lastChangeTime = DateTime.MinValue;

        void Canvas_MouseEnter(object sender, MouseEventArgs e)
        {
            this.StrokeBrush = _mouseOverBrush;
        }

        void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            this.StrokeBrush = _origionBrush;
        }
        void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_player.State == PAZStates.Seeking)
                return;

            this.PositionCanvas.CaptureMouse();
            _position = e.GetPosition(this.MainCanvas);
            _isDragging = true;

            int interval = 0;

            if (_player.State == PAZStates.Playing)
            {
                _player.StartPan();
                // Waits one frame period plus a millisecond between samples, for example 41 ms at
                // 25.0 frames per second; when not playing, a fixed 51 ms is used.
                interval = (int)(1 / _player.FrameRate * 1000) + 1;
            }
            else
            {
                interval = 51;
            }

            // A new timer is created for each drag and stopped on button up.
            _panTimer = new DispatcherTimer();
            _panTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            _panTimer.Tick += new EventHandler(PanTimer_Tick);
            _panTimer.Start();

            StartChange();
        }

        void ChangeTimer_Tick(object sender, EventArgs e)
        {
            // A drag keeps IsChanging set no matter how long it lasts.
            if (_isDragging)
                return;
            TimeSpan timeSpan = DateTime.Now - _lastChangeTime;
            if (timeSpan.TotalSeconds <= 1)
            {
                return;
            }
            _changeTimer.Stop();
            PAZPreviewModel model = this.DataContext as PAZPreviewModel;
            if (model != null)
            {
                model.IsChanging = false;
            }
        }

        void PanTimer_Tick(object sender, EventArgs e)
        {
            if (!_isDragging)
                return;

            // During playback the timer does the sampling itself, because Canvas_MouseMove ignores
            // moves in that state; each sample is recorded with AddPan.
            if (_player.State == PAZStates.Playing)
            {
                var pos = Mouse.GetPosition(this.MainCanvas);
                Pan2PAZ(pos.X - _position.X, pos.Y - _position.Y);
                _player.AddPan(_paz.PositionX, _paz.PositionY);

                _position = pos;
                return;
            }

            // When not playing, the frame was already moved by Canvas_MouseMove, so the timer only
            // pushes the current parameter to the inlay and its child.
            _inlay.UpdateView(_paz);

            if (_inlay.Child != null)
            {
                _inlay.Child.SetView(_paz);
            }
        }
        void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            _panTimer.Stop();
            // EndPan is called only when playing, matching the StartPan call made on button down
            // in that state.
            if (_player.State == PAZStates.Playing)
            {
                _player.EndPan();
            }

            this.PositionCanvas.ReleaseMouseCapture();
            _isDragging = false;
        }
        void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Skipped during playback, when PanTimer_Tick reads the mouse instead, and when the
            // player is closed.
            if (!_isDragging || _player.State == PAZStates.Playing ||
                _player.State == PAZStates.Closed ||
                _inlay == null)
                return;

            var pos = e.GetPosition(this.MainCanvas);

            Pan2PAZ(pos.X - _position.X, pos.Y - _position.Y);

            // Storing the last point makes each call apply only the movement since the previous
            // event.
            _position = pos;
        }
        #endregion
        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The mapping depends on MainCanvas.ActualWidth and ActualHeight, so a resize must
            // rebuild the frame.
            PAZ2View();
        }

        public event MouseWheelEventHandler Zoom;

        void Canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Zoom != null)
            {
                // Listeners are notified before _paz.Zoom changes, so they see the value from
                // before this step.
                Zoom(sender, e);
            }
            // Only the sign of Delta counts: each wheel event changes the zoom by one step,
            // whatever its size.
            if (e.Delta > 0)
            {
                _paz.Zoom++;
            }
            else
            {
                _paz.Zoom--;
            }
            if (_paz.Zoom > 100)
            {
                _paz.Zoom = 100;
            }
            else if (_paz.Zoom < -100)
            {
                _paz.Zoom = -100;
            }
            PAZ2View();
            StartChange();
        }
    }
}
