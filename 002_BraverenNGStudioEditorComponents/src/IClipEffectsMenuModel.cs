using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for the effects menu component of the menu.
    /// </summary>
    public interface IClipEffectsMenuModel : IBaseClipContextMenuModel
    {
        /// <summary>
        /// True if the List of effects on the clip should be made visible
        /// </summary>
        bool IsEffectsVisible
        {
            // Controls whether the effect list section of the menu is shown.
            get;
        }
        /// <summary>
        /// command to act on Cut "all" effects
        /// </summary>
        ICommand EffectCutAllCommand
        {
            // Acts on every effect of the clip at once, not one item.
            get;
        }
        /// <summary>
        /// command to act on Copy "all"effects
        /// </summary>
        ICommand EffectCopyAllCommand
        {
            get;
        }
        /// <summary>
        /// command to act on Delete "all" effects
        /// </summary>
        ICommand EffectDeleteAllCommand
        {
            get;
        }
         /// <summary>
        /// command to act on Save  effect collection
        /// </summary>
        ICommand EffectSaveEffectCollectionCommand
        {
            get;
        }
        /// <summary>
        /// List of effects used in the effects menu
        /// </summary>
        IEnumerable<IEffectItemModel> EffectList
        {
            // Each item carries its own edit, delete and find-source commands.
            get;
        }
        /// <summary>
        /// List of Non-property effects used on the clip
        /// </summary>
        IEnumerable<IEffectItemModel> NoPropertyEffectList
        {
            // Kept apart from EffectList because these effects have no editable properties.
            get;
        }
    }
}
