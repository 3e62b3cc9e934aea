// Stand-in for the host application's editor-components utility assembly (X_EditorComponentsUtil).
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>Shows the times of the visible span VisibleStartTime..VisibleStartTime + VisibleTimespan.</summary>
    public class TimePanel : Control
    {
        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimePanel), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimePanel), new PropertyMetadata(0.0));

        public double VisibleStartTime { get { return (double)GetValue(VisibleStartTimeProperty); } set { SetValue(VisibleStartTimeProperty, value); } }
        public double VisibleTimespan { get { return (double)GetValue(VisibleTimespanProperty); } set { SetValue(VisibleTimespanProperty, value); } }
    }
}
