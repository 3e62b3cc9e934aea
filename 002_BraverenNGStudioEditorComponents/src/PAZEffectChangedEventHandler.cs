using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Told by the pan-and-zoom preview when the view it shows changed the clip's pan-and-zoom effect.
    /// </summary>
    public delegate void PAZEffectChangedEventHandler(IOperatorProperty property);
}
