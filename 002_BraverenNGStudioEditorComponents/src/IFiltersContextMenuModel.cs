using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.Api;

using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for the filters component of the context menu
    /// </summary>
    public interface IFiltersContextMenuModel : IBaseClipContextMenuModel
    {
          // Display Corrections if true
        bool IsCorrectionsVisible
        {
            // Reached through ClipEffectsMenuModel, so the filters menu reuses the effects menu
            // component.
            get;
        }
        // Command to edit the correction on this clip
        ICommand CorrectionsEditCommand
        {
            get;
        }
        // Command to revert to correction on this clip.
        ICommand CorrectionsRevertToOriginalCommand
        {
            get;
        }
        //  returns the effects menu component from the clipContextMenu
        IClipEffectsMenuModel ClipEffectsMenuModel
        {
            // Exposes the effects component of the same clip context menu.
            get;
        }
    }
}
