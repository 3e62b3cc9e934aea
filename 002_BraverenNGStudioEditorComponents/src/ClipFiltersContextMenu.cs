using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The context menu of a clip's filters; one shared instance, created on first access.
    /// </summary>
    public class ClipFiltersContextMenu : ContextMenu
    {
        private static ClipFiltersContextMenu _instance;

        public static ClipFiltersContextMenu Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ClipFiltersContextMenu();
                }
                return _instance;
            }
        }
    }
}
