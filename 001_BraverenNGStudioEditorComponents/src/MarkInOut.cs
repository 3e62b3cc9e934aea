/*
 * Draws the marked range as a filled bar and turns mouse presses and drags into new mark times.
 * Times map linearly, with Start at the left edge and End at the right. A NaN MarkIn is read as
 * Start and a NaN MarkOut as End, both when drawing and when choosing a mark. A press picks the
 * nearer mark and captures the mouse. Every move while captured, and the release, then goes
 * through Move, which keeps the two marks in order and raises SetMarkInOut.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Strip that shows the mark in/out range between Start and End and lets the user drag it:
    /// a press sets the nearer mark, dragging moves it. SetMarkInOut reports (markIn, markOut,
    /// simulation): simulation is true while dragging and false when the button is released.
    /// </summary>
    public class MarkInOut : FrameworkElement
    {
        public static readonly DependencyProperty StartProperty = Register("Start", 0.0);
        public static readonly DependencyProperty EndProperty = Register("End", 0.0);
        /// <summary>
        /// NaN by default, meaning the mark is not set; the code never turns a set mark back into
        /// NaN.
        /// </summary>
        public static readonly DependencyProperty MarkInProperty = Register("MarkIn", double.NaN);
        public static readonly DependencyProperty MarkOutProperty = Register("MarkOut", double.NaN);

        /// <summary>
        /// True while the in mark is the dragged one; set on each press and kept until the next
        /// press.
        /// </summary>
        private bool _draggingIn;

        public event Action<double, double, bool> SetMarkInOut;

        public MarkInOut()
        {
            Height = 8;
        }

        public double Start { get { return (double)GetValue(StartProperty); } set { SetValue(StartProperty, value); } }
        public double End { get { return (double)GetValue(EndProperty); } set { SetValue(EndProperty, value); } }
        public double MarkIn { get { return (double)GetValue(MarkInProperty); } set { SetValue(MarkInProperty, value); } }
        public double MarkOut { get { return (double)GetValue(MarkOutProperty); } set { SetValue(MarkOutProperty, value); } }

        /// <summary>
        /// AffectsRender makes any change of Start, End, MarkIn or MarkOut redraw the strip.
        /// </summary>
        private static DependencyProperty Register(string name, double defaultValue)
        {
            return DependencyProperty.Register(name, typeof(double), typeof(MarkInOut),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        private double TimeFromX(double x)
        {
            // Example: Start 0, End 10, width 200, x 50 gives 0 + 10 * 50 / 200 = 2.5. Math.Max(1,
            // ActualWidth) keeps the division finite before layout gives a width. The clamp that
            // follows keeps drags past either edge at Start or End.
            double time = Start + (End - Start) * x / Math.Max(1.0, ActualWidth);
            return Math.Max(Start, Math.Min(End, time));
        }

        private double XFromTime(double time)
        {
            // Inverse of TimeFromX; when End is not greater than Start every time maps to x 0, so
            // the bar has no width.
            return End > Start ? (time - Start) * ActualWidth / (End - Start) : 0.0;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A transparent fill over the whole render size makes the entire strip hit-testable,
            // so presses outside the blue bar still reach the mouse handlers.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            double markIn = double.IsNaN(MarkIn) ? Start : MarkIn;
            double markOut = double.IsNaN(MarkOut) ? End : MarkOut;
            // Nothing is drawn when the range is empty or reversed.
            if (markOut > markIn)
                dc.DrawRectangle(Brushes.SteelBlue, null, new Rect(XFromTime(markIn), 0, XFromTime(markOut) - XFromTime(markIn), ActualHeight));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            double time = TimeFromX(e.GetPosition(this).X);
            double markIn = double.IsNaN(MarkIn) ? Start : MarkIn;
            double markOut = double.IsNaN(MarkOut) ? End : MarkOut;
            // Example: in 2, out 8, press at 4 gives distances 2 and 4, so the in mark is chosen;
            // on a tie the in mark wins.
            _draggingIn = Math.Abs(time - markIn) <= Math.Abs(time - markOut);
            // Capture keeps move and release events coming after the pointer leaves the strip; the
            // move and release handlers act only while capture is held.
            CaptureMouse();
            Move(time, true);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
                Move(TimeFromX(e.GetPosition(this).X), true);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A release without a press on this strip holds no capture and is ignored.
            if (!IsMouseCaptured)
                return;
            ReleaseMouseCapture();
            // Capture is released before the final Move, which reports with simulation false to
            // mark the end of the drag.
            Move(TimeFromX(e.GetPosition(this).X), false);
        }

        /// <summary>
        /// Moves the dragged mark; SetCurrentValue keeps the marks' bindings to the model, which
        /// a local value would replace after the first drag.
        /// </summary>
        private void Move(double time, bool simulation)
        {
            // Each mark is clamped against the other, so they never cross: with MarkOut 6,
            // dragging the in mark to 7 sets it to 6. An unset other mark gives no clamp, and the
            // time is already within Start..End.
            if (_draggingIn)
                SetCurrentValue(MarkInProperty, double.IsNaN(MarkOut) ? time : Math.Min(time, MarkOut));
            else
                SetCurrentValue(MarkOutProperty, double.IsNaN(MarkIn) ? time : Math.Max(time, MarkIn));
            // The event reads the properties back, so a mark that was never set is passed as NaN,
            // not as Start or End.
            if (SetMarkInOut != null)
                SetMarkInOut(MarkIn, MarkOut, simulation);
        }
    }
}
