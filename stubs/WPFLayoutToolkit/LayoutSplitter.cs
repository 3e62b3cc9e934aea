// Stand-in for the host's layout toolkit: the control that resizes linked panels together.
namespace Braveren.NGStudio.WPFLayoutToolkit.LayoutSplitter
{
    public class LinkedResizingControl { }
}
