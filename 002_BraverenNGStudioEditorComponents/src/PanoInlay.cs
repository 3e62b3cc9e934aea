using System.Windows.Controls;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The inlay of the pano preview: the element that shows the picture of its player.
    /// </summary>
    public class PanoInlay : Grid
    {
        public PanoInlay(IBasePlayerModel player)
        {
            Player = player;
        }

        public IBasePlayerModel Player { get; private set; }
    }
}
