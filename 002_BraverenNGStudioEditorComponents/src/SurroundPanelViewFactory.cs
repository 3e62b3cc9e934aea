/*
 * Create hands any model to the view without checking its type. Only GetRanking tests for
 * ISurroundPanelModel, and it answers None for any other model.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>Builds the surround panner panel's view of an ISurroundPanelModel.</summary>
    public class SurroundPanelViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new SurroundPanelView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is ISurroundPanelModel ? MvRanking.Good : MvRanking.None;
        }
    }
}
