/*
 * View factory that ranks itself Normal for storyline connector models and None for any other
 * model. Create returns a new StorylineConnectorView and ignores the model and hint.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.AppFramework.WPF;
    using API = Braveren.NGStudio.Api;

    public class StorylineConnectorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new StorylineConnectorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!(model is API.IStorylineConnectorModel))
                return MvRanking.None;

            return MvRanking.Normal;
        }
    }
}
