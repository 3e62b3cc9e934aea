/*
 * Top-level editor tabs, numbered from zero: Library, Editor, Mask.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum CurTabType : int
    {
        Library = 0,
        Editor = 1,
        Mask = 2,
    }
}
