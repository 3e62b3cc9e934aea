/*
 * Builds a ChapterMarkerView for any model, but ranks itself Good only when the model is a
 * ChapterMarkerModel or a derived type, and None otherwise.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Interfaces;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ChapterMarkerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ChapterMarkerView(model);
        }
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(ChapterMarkerModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.None;
            }
            return MvRanking.Good;
        }
    }
}
