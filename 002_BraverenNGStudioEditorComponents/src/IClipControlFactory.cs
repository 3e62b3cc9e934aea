/*
 * Per-view factory: it ranks itself for a view id, matches controls to ids and creates clip
 * controls.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IClipControlFactory
    {
        MvRanking GetRanking(string viewId);
        bool IsControlMatchViewId(object control, string viewId);
        ITimelineClipControl Create();
    }
}
