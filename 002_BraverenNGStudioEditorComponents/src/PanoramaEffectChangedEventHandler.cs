using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Told by the panorama preview when the view it shows changed the clip's panorama effect.
    /// </summary>
    public delegate void PanoramaEffectChangedEventHandler(IOperatorProperty property);
}
