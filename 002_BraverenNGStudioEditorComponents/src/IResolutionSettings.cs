/*
 * Exposes a single readable and writable flag for resolution edit mode.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IResolutionSettings
    {
        Boolean ResolutionEditMode { get; set; }
    }
}
