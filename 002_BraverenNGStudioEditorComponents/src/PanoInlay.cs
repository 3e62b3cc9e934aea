using System.Windows.Controls;
using Braveren.AppFramework.WPF;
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
            // The picture is the player's own view, as the other previews show it.
            IView view = player == null ? null : ModelViewManager.GetView(player, new MvViewHint(MvExpertLevel.Novice, "Inlay"));
            if (view != null)
                Children.Add(view.UIElement);
        }

        public IBasePlayerModel Player { get; private set; }
    }
}
