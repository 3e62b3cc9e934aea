/*
 * Context menu for key frames, defined in XAML, with one shared instance that is created lazily.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for KeyFrameContextMenu.xaml
  /// </summary>
  public partial class KeyframeContextMenu : ContextMenu
  {
    private static KeyframeContextMenu _instance;

    /// <summary>
    /// Creates the menu on first access and hands back that same object afterwards. The public
    /// constructor can still build separate menus.
    /// </summary>
    public static KeyframeContextMenu Instance
    {
      get
      {
        if (_instance == null)
        {
          _instance = new KeyframeContextMenu();
        }
        return _instance;
      }
    }

    public KeyframeContextMenu()
    {
      InitializeComponent();
    }
  }
}
