using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// factory takes an ImagePresenterModel and creates an ImagePresenterView for it
    /// </summary>
    public class ImagePresenterViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ImagePresenterView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Any model that is an ImagePresenterModel or derives from it is accepted; other models
            // get None so this factory is never chosen for them.
            if (!typeof(ImagePresenterModel).IsAssignableFrom(model.GetType()))
                return MvRanking.None;

            return MvRanking.High;
        }
    }
}
