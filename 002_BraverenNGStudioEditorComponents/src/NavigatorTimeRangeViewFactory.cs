using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// This factory is responsible for creating a NavigatorTimeRangeView whose
    /// control contains the overview of where the time line starts and ends and
    /// handles the dragging of the left and right edge to zoom in on a particular 
    /// time range.
    /// </summary>
    public class NavigatorTimeRangeViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new NavigatorTimeRangeView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Any model that is not a NavigatorModel or subclass is refused before the hint is
            // read; after that only the exact config string "NavigatorTimeRangeView" is preferred,
            // and null or any other value is refused.
            if (!typeof(NavigatorModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.None;
            }

            if ((string)hint.config == "NavigatorTimeRangeView")
            {
                return MvRanking.Perfect;
            }

            return MvRanking.None;
        }

        #endregion
    }
}
