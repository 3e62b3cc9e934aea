/*
 * Aspect ratio choices for shapes; Free is zero, and 16_9 and 4_3 each sit next to their swapped
 * forms.
 */
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum ShapeAspect
    {
        Aspect_Free = 0,
        Aspect_16_9 = 1,
        Aspect_9_16 = 2,
        Aspect_4_3 = 3,
        Aspect_3_4 = 4,
        Aspect_1_1 = 5,
    }
}
