/*
 * Tracks a rotation angle driven by pointer drags, kept within ±20 degrees, and raises
 * PropertyChanged when it changes. Call SetStartPosition when a drag begins to snapshot the point
 * and current angle, then CalculateAngle on each move; ApplyAngle and ResetAngle set the angle
 * directly.
 */
using System.ComponentModel;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents.Helper {
    public class StraightenHelper : INotifyPropertyChanged {
        internal const double MaxAngle = 20.0;

        Point _startPoint;

        double _angle;
        double _startAngle;

        public void SetStartPosition(Point position) {
            _startPoint = position;
            _startAngle = _angle;
        }

        public double Angle {
            get {
                return _angle;
            }
            private set {
                // Repeated clamped values raise no notification.
                if (_angle != value) {
                    _angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }

        public void CalculateAngle(Point position, Size size) {
            // Both axes add: a full-width drag adds 40 degrees, so on a 200-wide area dx 100 gives
            // +20.
            var newAngle = _startAngle + ((position.X - _startPoint.X) * 40.0 / size.Width) + ((position.Y - _startPoint.Y) * 40.0 / size.Height);
            ApplyAngle(newAngle);
        }

        public void ResetAngle() {
            ApplyAngle(0.0);
        }

        public void ApplyAngle(double angle) {
            // Clamps to [-20, 20], e.g. 25 becomes 20.
            Angle = angle > MaxAngle ? MaxAngle : angle < -MaxAngle ? -MaxAngle : angle;
        }
        #region INotifyPropertyChanged impl.

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName) {

            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion
    }
}
