/*
 * View detail levels with explicit values; none is last at 4, not zero.
 */
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum ViewDetail
    {
        block = 0,
        simple = 1,
        full= 2,
        fullcontrol = 3,
        none = 4
    }
}
