/*
 * Draws a vertical value ruler: 21 ticks along the right edge and labels for the normalized values
 * 1, 0.75, 0.5, 0.25 and 0, formatted through the SequenceModel found in DataContext. Tick layout
 * comes from ActualHeight through ActiveAreaRadius, DiamondRadius and RulerHeight. A DataContext
 * change moves the PropertyChanged subscription to the new model and redraws. Nothing is drawn
 * while ValueConvert is null.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using System.Windows;

using Braveren.AppFramework;

using Braveren.NGStudio.Interfaces;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.NGStudio.Api.Shell;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ViewKeyframesHeader : FrameworkElement
    {
        public ValuePropertyDoubleConverter ValueConvert
        {
            get { return (ValuePropertyDoubleConverter)GetValue(ValueConvertProperty); }
            set { SetValue(ValueConvertProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes each new value trigger a redraw; OnRender only checks this property
        /// for null and does not use it for formatting.
        /// </summary>
        public static DependencyProperty ValueConvertProperty = DependencyProperty.Register(
          "ValueConvert",
          typeof(ValuePropertyDoubleConverter),
          typeof(ViewKeyframesHeader),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
        );

        /// <summary>
        /// Tick length in pixels, measured leftward from the right edge.
        /// </summary>
        private int _graduationWidth = 4;
        private Pen _graduationPen = new Pen(new SolidColorBrush(Colors.White), 1d);

        public ViewKeyframesHeader()
	    {
            DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }
        private double ActiveAreaRadius
        {
            get
            {
                return ActualHeight/7d;
            }
        }
        private double DiamondRadius
        {
            get
            {
                // Clamped to 3..5. With ActualHeight 70, ActiveAreaRadius is 10, and half of that
                // is 5; with height 28, half the radius is 2, which is raised to 3.
                return Math.Min(5d, Math.Max(3d, ActiveAreaRadius/2d));
            }
        }
        private double RulerHeight
        {
            get
            {
                // Leaves one diamond radius free at the top and at the bottom, so height 70 gives
                // 70 - 10 = 60.
                return ActualHeight - DiamondRadius*2;
            }
        }
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing keeps a replaced model from invalidating this element.
            SequenceModel oldModel = e.OldValue as SequenceModel;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnModelPropertyChanged;
            }

            SequenceModel newModel = e.NewValue as SequenceModel;
            if (newModel != null)
            {
                newModel.PropertyChanged += OnModelPropertyChanged;
            }
            InvalidateVisual();
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ValueConvert == null)
            {
                return;
            }
            // The inclusive bound yields 21 ticks. With height 70 they fall every 3 pixels, from 5
            // to 65.
            for (int i = 0; i <= 20; i++)
            {
                double pY = RulerHeight/20*i+DiamondRadius;
                double pX = this.ActualWidth - this._graduationWidth;
                drawingContext.DrawLine(this._graduationPen, new Point(pX, pY) , new Point(this.ActualWidth, pY));
            }
            // Labels are placed by quarters of ActualHeight rather than RulerHeight, each shifted
            // 7 pixels up. The top label sits at 0 and the bottom label 15 pixels above the bottom
            // edge.
            FormattedText formatedText = new FormattedText(GetValueString(1), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(string.Empty), 11, new SolidColorBrush(Colors.White));
            drawingContext.DrawText(formatedText, new Point(0,0));

            formatedText = new FormattedText(GetValueString(0.75), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(string.Empty), 11, new SolidColorBrush(Colors.White));
            drawingContext.DrawText(formatedText, new Point(0, this.ActualHeight / 4 - 7));

            formatedText = new FormattedText(GetValueString(0.5), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(string.Empty), 11, new SolidColorBrush(Colors.White));
            drawingContext.DrawText(formatedText, new Point(0, this.ActualHeight / 2 - 7));

            formatedText = new FormattedText(GetValueString(0.25), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(string.Empty), 11, new SolidColorBrush(Colors.White));
            drawingContext.DrawText(formatedText, new Point(0, this.ActualHeight / 4 * 3 - 7));

            formatedText = new FormattedText(GetValueString(0), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(string.Empty), 11, new SolidColorBrush(Colors.White));
            drawingContext.DrawText(formatedText, new Point(0, this.ActualHeight - 15));
        }

        /// <summary>
        /// Passes the value through the model's KeyframesValueConvert, whose result is cast to
        /// double, and then through KeyframesTextConvert. Without a model, or when the text
        /// converter returns UnsetValue, it formats with no decimals, so 0.75 shows as 1.
        /// </summary>
        private string GetValueString(double value)
        {
            SequenceModel model = DataContext as SequenceModel;
            if (model == null)
            {
                return String.Format("{0:0}", value);
            }
            object returnValue = model.KeyframesTextConvert.Convert((double)model.KeyframesValueConvert.Convert(value, typeof(double), null, System.Globalization.CultureInfo.CurrentCulture), typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            if (returnValue == DependencyProperty.UnsetValue)
            {
                return String.Format("{0:0}", value);
            }
            return (string)returnValue;

        }

        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two flags cause a redraw, and only while the model shows the entire track
            // head and this element is visible.
            if (e.PropertyName == "IsTransparencyExpanded" || e.PropertyName == "IsAudioMixerExpanded")
            {
                SequenceModel model = DataContext as SequenceModel;
                if ((model != null) && model.IsShowEntireTrackHead && this.Visibility == Visibility.Visible)
                {
                    InvalidateVisual();
                }
            }
        }

    }
}
