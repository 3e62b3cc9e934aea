// Stand-in for the host application's editor-components utility assembly (X_EditorComponentsUtil).
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TimePanel : Control { }
}
