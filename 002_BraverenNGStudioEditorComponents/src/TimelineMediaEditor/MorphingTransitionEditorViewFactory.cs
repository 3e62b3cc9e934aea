/*
 * Creates the morphing transition view and ranks it Perfect for any model that is, or derives
 * from, MorphingTransitionEditorModel.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
    public class MorphingTransitionEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MorphingTransitionEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Every other model type gets None; Create ignores both model and hint.
            if (!typeof(MorphingTransitionEditorModel).IsAssignableFrom(model.GetType()))
                return MvRanking.None;

            return MvRanking.Perfect;
        }
    }
}
