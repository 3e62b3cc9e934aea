// Stand-in for the host application's editor-components utility assembly: the time entry of the
// transition dialog.
using System.Windows.Controls;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TimeControl : Control
    {
        /// <summary>The time entered; bindable, as a dialog's duration is bound to it.</summary>
        public static readonly System.Windows.DependencyProperty TimeProperty = System.Windows.DependencyProperty.Register("Time", typeof(MTime), typeof(TimeControl));

        public MTime Time { get { return (MTime)GetValue(TimeProperty); } set { SetValue(TimeProperty, value); } }

        public double FrameRate { get; set; }
    }
}

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>The media browser's horizontal view; the stand-in shows an empty grid.</summary>
    public class HorizontalNavigatorView : Braveren.AppFramework.WPF.View
    {
        readonly Grid _element = new Grid();

        public override string ViewName { get { return "HorizontalNavigatorView"; } }

        public override System.Windows.FrameworkElement UIElement { get { return _element; } }
    }
}
