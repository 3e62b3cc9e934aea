/*
 * Exposes a settable volume and mute flag with property change notification.
 */
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IVolumeOperator : INotifyPropertyChanged
    {
        double Volume { get; set; }
        bool IsMuted { get; set; }
    }
}
