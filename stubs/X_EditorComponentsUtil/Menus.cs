// Stand-in for the host application's editor-components utility assembly: the time entry of the
// time-freeze dialog.
using System.Windows.Controls;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TimeControl : Control
    {
        public MTime Time { get; set; }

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
