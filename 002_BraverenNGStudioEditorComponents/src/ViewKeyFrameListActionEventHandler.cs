/*
 * Delegate for keyframe list actions, passing the action, a position, a shift, a value and the
 * edit action type.
 */
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public delegate void ViewKeyFrameListActionEventHandler(
        ViewKeyFrameListAction action,
        MTime position,
        MTime shift,
        double value,
        EditActionType actionType);
}
