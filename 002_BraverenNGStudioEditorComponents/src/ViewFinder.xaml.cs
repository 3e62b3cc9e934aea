/*
 * A WPF control that shows a panorama view direction as a marker on a canvas and lets the user
 * drag it to change pan and tilt. Pan from -180 to 180 maps across the canvas width, and tilt from
 * 90 to -90 maps down its height. A left-button press starts a repeating timer. In Editing state,
 * each tick moves the marker by the mouse delta and sends the angle to the player. In other
 * states, MouseMove moves the marker and each tick pushes the angle to the inlay. On release,
 * keyframes are updated and a half-second one-shot timer asks the player to refresh the editor.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Braveren.NGStudio.EditorComponents.Util;
using System.ComponentModel;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class ViewFinder : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Pixel shift between the angle-derived point and CanvasPosition; every angle-to-position
        /// conversion subtracts it and every reverse conversion adds it back.
        /// </summary>
        private static double Offset = 20;
        /// <summary>
        /// Pan and tilt limits that define the linear mapping between angles and canvas pixels.
        /// </summary>
        private double _minPan = -180;
        private double _maxPan = 180;
        private double _minTilt = - 90;
        private double _maxTilt = 90;
        private double _minFov = 30;
        private double _maxFov = 165;
        private PanoramaPlayer _player;
        private PanoramaInlay _inlay;
        private Brush _mouseOverBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
        private Brush _origionBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        private DispatcherTimer _panTimer;
        public event PropertyChangedEventHandler PropertyChanged;
        private Brush _strokeBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        public Brush StrokeBrush { get { return _strokeBrush; } set { if (_strokeBrush != value) { _strokeBrush = value; OnPropertyChanged("StrokeBrush");} } }
        private Point _countDownPos = new Point(0, 0);
        public Point CountDownPos { get { return _countDownPos; } set { _countDownPos = value; OnPropertyChanged("CountDownPos"); } }
        private Point _canvasPos = new Point(0, 0);
        public Point CanvasPosition { get { return _canvasPos; } set { _canvasPos = value; OnPropertyChanged("CanvasPosition"); } }
        private PanoramaAngle _angle = new PanoramaAngle();  
        public PanoramaAngle Angle { get { return _angle; } 
            set 
            {
                // While dragging, the drag owns the position, so an incoming angle must not pull
                // the marker away from the mouse.
                if (_isDragging)
                {
                    return;
                }
                _angle = value;
                // Example with width 400, Pan 0: (0+180)/360*400-20 = 180. Tilt is negated so
                // positive tilt sits higher; with height 200, Tilt 45: (-45+90)/180*200-20 = 30.
                double x = (_angle.Pan - _minPan) / (_maxPan - _minPan) * MainCanvas.ActualWidth - Offset;
                double y = (-_angle.Tilt - _minTilt) / (_maxTilt - _minTilt) * MainCanvas.ActualHeight - Offset;
                if (CanvasPosition.X != x || CanvasPosition.Y != y)
                {
                    CanvasPosition = new Point(x, y);
                }
                
            }
        }
        
        public ViewFinder(PanoramaPlayer player, PanoramaInlay inlay)
        {
            InitializeComponent();
            _inlay = inlay;
            _player = player;
            // One-shot delay: it is started on mouse-up and stops itself on its first tick.
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(OnTimerTick);
            timer.Interval = TimeSpan.FromSeconds(0.5);
            
        }
        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Canvas_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            StrokeBrush = _mouseOverBrush;
        }

        private void Canvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            StrokeBrush = _origionBrush;
        }

        Point _position;
        private bool _isDragging = false;
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is not allowed while the player is seeking, so no capture or timer starts.
            if (_player.State == PanoramaStates.Seeking)
            {
                return;
            }
            // Capturing the mouse keeps mouse-up delivered here even if the pointer leaves the
            // control.
            PositionCanvas.CaptureMouse();
            _position = e.GetPosition(MainCanvas);
            _isDragging = true;
            
            int interval = 0;
            if (_player.State == PanoramaStates.Editing)
            {
                _player.StartPan();
                // One frame period in milliseconds plus one, e.g. 25 fps gives 40+1 = 41 ms, so
                // the timer samples about once per frame.
                interval = (int)((1 / _player.FrameRate) * 1000) + 1;
            }
            else
            {
                interval = 51;
            }

            // A new timer is created for each press; the previous one was stopped in the mouse-up
            // handler.
            _panTimer = new DispatcherTimer();
            _panTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            _panTimer.Tick += PanTimer_Tick;
            _panTimer.Start();
        }
        
        private void PanTimer_Tick(object sender, EventArgs e)
        {
            if (!_isDragging)
            {
                return;
            }

            if (_player.State == PanoramaStates.Editing)
            {
                // In Editing state the drag is sampled here instead of in MouseMove, which returns
                // early for Editing.
                var newPosition = Mouse.GetPosition(MainCanvas);
                var x = CanvasPosition.X + newPosition.X - _position.X;
                var y = CanvasPosition.Y + newPosition.Y - _position.Y;

                // Horizontal wrap-around: with width 400, x = -30 becomes 370, so dragging past
                // one edge continues from the other.
                if (x < -Offset)
                {
                    x += MainCanvas.ActualWidth;
                }
                else if (x > MainCanvas.ActualWidth - Offset)
                {
                    x -= MainCanvas.ActualWidth;
                }

                // Vertical positions wrap within a band two canvas-heights tall, from -(20+H/2) to
                // 1.5H-20, by adding or subtracting 2H.
                if (y < -(Offset + MainCanvas.ActualHeight / 2))
                {
                    y += MainCanvas.ActualHeight * 2;
                }
                else if (y > MainCanvas.ActualHeight / 2 * 3 - Offset)
                {
                    y -= MainCanvas.ActualHeight * 2;
                }

                if (CanvasPosition.X != x || CanvasPosition.Y != y)
                {
                    CanvasPosition = new Point(x, y);
                    // Inverse of the Angle setter mapping: x = 180, width 400 gives
                    // 360*200/400-180 = 0 pan; y = 30, height 200 gives 180*(1-50/200)-90 = 45
                    // tilt.
                    _angle.Pan = (_maxPan - _minPan) * (x + Offset) / MainCanvas.ActualWidth + _minPan;
                    _angle.Tilt = (_maxTilt - _minTilt) * (1 - (y + Offset) / MainCanvas.ActualHeight) + _minTilt;

                    // Only samples where the marker actually moved are sent to the player.
                    _player.AddPan(_angle.Pan, _angle.Tilt);
                }

                // Resetting the reference point makes the next tick's delta relative to this
                // sample.
                _position = newPosition;
            }
            else
            {
                // Outside Editing, MouseMove updates _angle and this tick forwards it to the inlay
                // and, if present, its child.
                _inlay.UpdateView(_angle);
                if (_inlay.Child != null)
                {
                    _inlay.Child.SetView(_angle);
                }
            }
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up can arrive without a drag, for example after a press ignored during
            // seeking.
            if (!_isDragging)
            {
                return;
            }
            _panTimer.Stop();
            if (_player.State == PanoramaStates.Editing)
            {
                _player.EndPan();
            }
            // Keyframes are updated after every drag, whatever the player state.
            _player.UpdateKeyFrames(false, true);

            PositionCanvas.ReleaseMouseCapture();
            _isDragging = false;
            // Starts the delay so UpdateEditor runs half a second after release.
            timer.Start();
        }

        private DispatcherTimer timer;
        private void OnTimerTick(object sender, EventArgs e)
        {
            // The player is reached through the data context here, not through _player.
            PanoramaPreviewModel model = this.DataContext as PanoramaPreviewModel;
            model.Player.UpdateEditor();
            timer.Stop();
        }
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            // Editing drags are handled by the pan timer. Closed players and a missing inlay
            // ignore movement.
            if (!_isDragging || _player.State == PanoramaStates.Editing || _player.State == PanoramaStates.Closed || _inlay == null)
            {
                return;
            }
            Point newPosition = e.GetPosition(MainCanvas);
            var x = CanvasPosition.X + newPosition.X - _position.X;
            var y = CanvasPosition.Y + newPosition.Y - _position.Y;

            if (x < -Offset)
            {
                x += MainCanvas.ActualWidth;
            }
            else if (x > MainCanvas.ActualWidth - Offset)
            {
                x -= MainCanvas.ActualWidth;
            }

            if (y < -(Offset + MainCanvas.ActualHeight / 2))
            {
                y += MainCanvas.ActualHeight * 2;
            }
            else if (y > MainCanvas.ActualHeight / 2 * 3 - Offset)
            {
                y -= MainCanvas.ActualHeight * 2;
            }

            if (CanvasPosition.X != x || CanvasPosition.Y != y)
            {
                CanvasPosition = new Point( x, y );
                _angle.Pan = (_maxPan - _minPan) * (x + Offset) / MainCanvas.ActualWidth + _minPan;
                _angle.Tilt = (_maxTilt - _minTilt) * (1 - (y + Offset) / MainCanvas.ActualHeight) + _minTilt;
            }
            _position = newPosition;
        }

        /// <summary>
        /// Recomputes the marker from the stored angle so it keeps the same direction when the
        /// canvas is resized; the countdown is placed 25 pixels above the marker.
        /// </summary>
        private void MainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double x = (_angle.Pan - _minPan) / (_maxPan - _minPan) * MainCanvas.ActualWidth - Offset;
            double y = (-_angle.Tilt - _minTilt) / (_maxTilt - _minTilt) * MainCanvas.ActualHeight - Offset;
            if (CanvasPosition.X != x || CanvasPosition.Y != y )
            {
                CanvasPosition = new Point(x, y);
            }
            if (CountDownPos.X != x || CountDownPos.Y != y)
            {
                CountDownPos = new Point(x, y-25);
            }
        }

        public void CountDownStart()
        {
            Countdown.CountdownStart(CountdownControl.CountdownView.RED);
        }
    }
}
