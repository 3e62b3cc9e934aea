using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The movie editor registers this factory for its floating panels; no code names the model it
    /// shows, so it ranks every model None and builds no view.
    /// </summary>
    public class MovieEditorFloatingPanelsViewFactory : IViewFactory
    {
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return MvRanking.None;
        }

        public IView Create(IModel model, MvViewHint hint)
        {
            return null;
        }
    }
}
