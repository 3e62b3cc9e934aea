/*
 * Shared base of the clip, effects, filters and transition menu models: a notifying IModel holding
 * the clip it acts upon.
 */
using System.Windows;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IBaseClipContextMenuModel : IModel, INotifyPropertyChanged
    {
       
        ISequenceClipModel ClipModel
        {
            get;
            set;
        }
    }
}
