using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Builds the context menu views of a clip: the clip menu (the mask clip menu for the "Mask"
    /// hint), the filters menu and the transition menu, each for its menu model.
    /// </summary>
    public class ClipContextMenuViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            if (model is IClipContextMenuModel)
            {
                if ((hint.config as string) == "Mask")
                {
                    return new MaskClipContextMenuView();
                }
                return new ClipContextMenuView();
            }
            if (model is IFiltersContextMenuModel)
            {
                return new ClipFiltersContextMenuView();
            }
            if (model is IClipTransitionMenuModel)
            {
                return new ClipTransitionMenuView();
            }
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is IClipContextMenuModel || model is IFiltersContextMenuModel || model is IClipTransitionMenuModel)
            {
                return MvRanking.High;
            }
            return MvRanking.None;
        }
    }
}
