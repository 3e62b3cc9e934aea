using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Makes the NavigatorView, the default view of a NavigatorModel. A hint for a navigator part
    /// (NavigatorTimeRangeView) is served better by that part's factory.
    /// </summary>
    public class NavigatorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new NavigatorView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(NavigatorModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.None;
            }

            return MvRanking.Good;
        }
    }
}
