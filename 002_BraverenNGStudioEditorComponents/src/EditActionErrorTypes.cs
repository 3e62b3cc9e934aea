/*
 * Edit action error kinds; LockedTrackError, the only member, is zero.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum EditActionErrorTypes : int
    {
        LockedTrackError
    }
}
