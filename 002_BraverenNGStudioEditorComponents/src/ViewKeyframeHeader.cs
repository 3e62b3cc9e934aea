/*
 * Draws a vertical value ruler for a keyframe view. It puts evenly spaced tick marks on the right
 * edge and five numeric labels on the left, running from 0 at the bottom to 100 at the top. Each
 * label can go through the optional ValueConvert converter and gets the Unit suffix. All drawing
 * happens in OnRender and depends only on the element's actual size and these properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.DataTypes;
using util = Braveren.NGStudio.EditorComponents.Util;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ViewKeyframeHeader : FrameworkElement
    {
        #region constructor

        public ViewKeyframeHeader()
        {
        }
        #endregion

        #region Dependency properties

        public static DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(ValuePropertyDouble), typeof(ViewKeyframeHeader), new
                PropertyMetadata(null));
        public ValuePropertyDouble Value
        {
            get
            {
                return ((ValuePropertyDouble)GetValue(ValueProperty));
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public static DependencyProperty ValueConvertProperty =
            DependencyProperty.Register("ValueConvert", typeof(ValuePropertyDoubleConverter), typeof(
            ViewKeyframeHeader), new
                PropertyMetadata(null));

        public ValuePropertyDoubleConverter ValueConvert
        {
            get
            {
                return ((ValuePropertyDoubleConverter)GetValue(ValueConvertProperty));
            }
            set
            {
                SetValue(ValueConvertProperty, value);
            }
        }

        public static DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(ViewKeyframeHeader), new PropertyMetadata
            (String.Empty));
        public string Unit
        {
            get
            {
                return ((string)GetValue(UnitProperty));
            }
            set
            {
                SetValue(UnitProperty, value);
            }
        }
        #endregion
        #region helper methods
        /// <summary>
        /// Turns a raw ruler position (0 to 100) into label text. Without a converter it appends
        /// Unit to the raw number. Otherwise it shows the converter's ConvertBack result plus Unit.
        /// </summary>
        private string GetValueString(double value)
        {
            // concert displayed data unit
            if (ValueConvert == null)
            {
                return value.ToString() + this.Unit;
            }
            // otherwise clculate the converted value using extreme care (since
            // we have code that uses convert directly
            object convert = this.ValueConvert.ConvertBack(value, typeof(double), null, CultureInfo.CurrentCulture);

            // make sure the valye can be converted
            if (convert == DependencyProperty.UnsetValue)
            {
                // If the converter reports UnsetValue, the label falls back to the raw value with
                // no decimals and no Unit. For example, 25 becomes "25".
                return String.Format("{0:0}", value);
            }
            return convert.ToString() + this.Unit;

        }

        #endregion
        /// <summary>
        /// Draws the tick column first, then the text labels, all in white.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // create graduations
            for (int i = 0; i <= _rulerGranularity; i++)
            {
                // Ticks are inset by DiamondRadius at the top and bottom. For a height of 70, the
                // radius is 5 and RulerHeight is 60, so the 21 ticks fall every 3 pixels from y=5
                // to y=65.
                double y = this.RulerHeight / _rulerGranularity * i + DiamondRadius;

                double x1 = this.ActualWidth - _graduationWidth;

                drawingContext.DrawLine(_graduationPen, new Point(x1, y), new Point(this.ActualWidth, y));
            }

            // text
            double step = 100.0 / _textGranularity;
            // The step is 25, so the labels are built from 0, 25, 50, 75 and 100.
            for (int i = 0; i <= _textGranularity; i++)
            {
                // convert range to unit range.
                string text = GetValueString((step * i));

                FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, new Typeface(string.Empty), 11,
                    new SolidColorBrush(Colors.White));

                // The vertical position is inverted so that i=0 sits at the bottom. With a height
                // of 100 and text 15 pixels high, the labels land at y=85, 63.75, 42.5, 21.25 and
                // 0.
                drawingContext.DrawText(formattedText, new Point(0, (this.ActualHeight - formattedText.Height) *
                    (_textGranularity - i) / _textGranularity));
            }
        }
        #region attributes

        /// <summary>
        /// The loop runs from 0 to this value inclusive, so it draws 21 lines.
        /// </summary>
        private int _rulerGranularity = 20; // number of ticks on ruler excluding top/bottom ticks

        private int _textGranularity = 4; // number of text legend on ruler

        private int _graduationWidth = 4;

        // pen to use to draw graduations
        private Pen _graduationPen = new Pen(new SolidColorBrush(Colors.White), 1.0);
        #endregion
        #region private methods

        /// <summary>
        /// Area of the circle that can be touched , and drawn
        /// </summary>
        private double ActiveAreaRadius
        {
            // DiamondRadius is half of this, clamped between 3 and 5. A height of 28 gives 4/2=2,
            // which is raised to 3. A height of 140 gives 10, which is capped at 5.
            get { return ActualHeight / 7.0; }

        }
        /// <summary>
        /// Diamond radius
        /// </summary>
        private double DiamondRadius
        {
            // bound the value depending on active area
            get { return Math.Min(5.0, Math.Max(3.0, ActiveAreaRadius / 2.0)); }
        }

        /// <summary>
        /// This is the span between the first and last tick. It shrinks by one DiamondRadius at
        /// each end.
        /// </summary>
        private double RulerHeight
        {
            get { return this.ActualHeight - this.DiamondRadius * 2; }
        }
        #endregion
    }
}
