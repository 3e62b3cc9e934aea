/*
 * Supplies the Match Color editor view to the view framework. GetRanking claims a perfect match
 * for MatchColorEditorModel or any subclass of it, and none otherwise. Create returns a new view
 * whatever its arguments.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    public class MatchColorEditorViewFactory : IViewFactory
    {
        #region IViewFactory Members
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MatchColorEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(MatchColorEditorModel).IsAssignableFrom(model.GetType()))
                return MvRanking.None;

            return MvRanking.Perfect;
        }
        #endregion
    }
}
