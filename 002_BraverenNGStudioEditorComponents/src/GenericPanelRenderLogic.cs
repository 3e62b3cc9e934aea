/*
 * Combinable render flags; RenderBlockingAndFullControl is 3, with both bits set together.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    [Flags]
    public enum GenericPanelRenderLogic : int
    {
        RenderBlocking = 1,
        FullControl = 2,
        RenderBlockingAndFullControl = RenderBlocking | FullControl
    }
}
