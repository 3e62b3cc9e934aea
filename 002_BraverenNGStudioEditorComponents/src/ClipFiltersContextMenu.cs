using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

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

        /// <summary>
        /// One item per command of the filters menu model, which the menu reaches through its
        /// DataContext, the view; each header is the menu's own text of the item.
        /// </summary>
        public ClipFiltersContextMenu()
        {
            AddItem("CorrectionsEdit", "Edit corrections", "IsCorrectionsVisible");
            AddItem("CorrectionsRevertToOriginal", "Revert corrections", "IsCorrectionsVisible");
            AddItem("PanoramaViewDelete", "Remove 360 to standard", "IsPanoramaViewChecked");
            AddItem("PanoramaConvertDelete", "Remove 360 convert", "IsPanoramaConvertChecked");
            AddItem("SingleFisheyeToStandardDelete", "Remove single fisheye to standard", "IsSingleFisheyeToStandardChecked");
            AddItem("DualFisheyeToStandardDelete", "Remove dual fisheye to standard", "IsDualFisheyeToStandardChecked");
            AddItem("SingleFisheyeToEquirectangularDelete", "Remove single fisheye to equirectangular", "IsSingleFisheyeToEquirectangularChecked");
            AddItem("DualFisheyeToEquirectangularDelete", "Remove dual fisheye to equirectangular", "IsDualFisheyeToEquirectangularChecked");
            AddItem("EquirectangularToSphericalPanoramaDelete", "Remove equirectangular to spherical panorama", "IsEquirectangularToSphericalPanoramaChecked");
        }

        /// <summary>
        /// Adds the item of the model's command name + "Command", shown while the model's flag
        /// holds: a 360 item only while the clip holds that effect.
        /// </summary>
        private void AddItem(string name, string text, string visibleFlag)
        {
            string key = "ClipFiltersContextMenu." + name;
            Resources[key] = text;

            MenuItem item = new MenuItem();
            item.SetResourceReference(MenuItem.HeaderProperty, key);
            item.SetBinding(MenuItem.CommandProperty, new Binding("Model." + name + "Command"));
            item.SetBinding(VisibilityProperty, new Binding("Model." + visibleFlag) { Converter = new BooleanToVisibilityConverter() });
            Items.Add(item);
        }
    }
}
