using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class StorylineViewFactory : IViewFactory
    {

        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new StorylineView();
        }

        /// <summary>
        /// Only storyline models are claimed; all others get None, which makes Create rely
        /// on this check because it ignores the model and hint.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is IStorylineModelInternal)
            {
                return MvRanking.High;
            }

            return MvRanking.None;
        }
        #endregion         
    }
}
