/*
 * Internal enum of storyline drag-drop actions, with None as zero.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    enum StorylineDragDropAction
    {
        None, 
        ClipInsert, 
        FilterInsert, 
        ClipMove
    }
}
