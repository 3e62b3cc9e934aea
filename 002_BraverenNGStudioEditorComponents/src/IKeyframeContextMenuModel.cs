using System.Windows.Input;
using Braveren.AppFramework.WPF;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for the key frame context menu model
    /// </summary>
    public interface IKeyframeContextMenuModel : IModel, INotifyPropertyChanged
    {
        /// <summary>
        /// command to add a key frame
        /// </summary>
        ICommand AddKeyframeCommand
        {
            // Each command is expected to map to the matching add, delete or delete-all keyframe
            // method.
            get;
        }
         /// <summary>
        /// command to delete the Key frame
        /// </summary>
        ICommand DeleteKeyframeCommand
        {
            // Removes the selected keyframe only, unlike the delete-all command.
            get;
        }

        /// <summary>
        /// command to delete all key frames
        /// </summary>
        ICommand DeleteAllKeyframesCommand
        {
            get;
        }
    }
}
