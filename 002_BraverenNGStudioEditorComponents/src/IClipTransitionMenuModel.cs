/*
 * Menu model for a clip's transition submenu, with one command each for edit, copy, remove,
 * ripple, find source and replace. It inherits ClipModel and change notifications from
 * IBaseClipContextMenuModel, so the clip it acts on comes from that property.
 * IClipContextMenuModel exposes two of these as FadeInModel and FadeOutModel.
 */
using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IClipTransitionMenuModel : IBaseClipContextMenuModel
    {
        ICommand EditTransitionCommand
        {
            get;
        }

        ICommand CopyTransitionCommand
        {
            get;
        }

        ICommand RemoveTransitionCommand
        {
            get;
        }
        ICommand RippleTransitionCommand
        {
            get;
        }
        ICommand FindSourceTransitionCommand
        {
            get;
        }

        ICommand ReplaceTransitionCommand
        {
            get;
        }       
        
    }
}
