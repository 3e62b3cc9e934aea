using System;
using Braveren.PinnacleServices;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceEffects
{
    /// <summary>
    /// Raised before an effect model applies a preset. A handler may supply the command that
    /// applies it; without one the model creates an IEffectPropertyPresetCommand.
    /// </summary>
    public class EffectPresetApplyingEventArgs : EventArgs
    {
        public IEffectPropertyPresetCommand Command { get; set; }
    }

    /// <summary>
    /// Raised by a virtual effect model instead of sending commands: either a preset name or the
    /// parameter actions of an edit.
    /// </summary>
    public delegate void VirtualPropertyChangedEvent(string presetName, OperatorInterpolationAction[] actions, bool commit);
}
