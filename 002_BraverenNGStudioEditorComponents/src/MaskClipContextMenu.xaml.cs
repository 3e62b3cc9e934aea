/*
 * Defines a WPF context menu built from its XAML markup, and keeps one shared copy that is created
 * the first time it is requested.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for MaskClipContextMenuView.xaml
    /// </summary>
    public partial class MaskClipContextMenu : ContextMenu
    {
        private static MaskClipContextMenu _instance;

        public MaskClipContextMenu()
        {
            InitializeComponent();
        }

        #region Properties
        public static MaskClipContextMenu Instance
        {
            get
            {
                // The first read creates and caches the menu, and every later read returns that
                // same object.
                if (_instance == null)
                {
                    _instance = new MaskClipContextMenu();
                }
                return _instance;
            }
        }
        #endregion
    }
}
