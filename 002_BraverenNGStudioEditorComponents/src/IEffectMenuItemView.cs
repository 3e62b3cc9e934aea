using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// View side of an effect entry; same members as IEffectItemModel except the operator id.
    /// </summary>
    public interface IEffectMenuItemView
    {
        /// <summary>
        /// Effect Name
        /// </summary>
        string Name
        {
            get;
        }
        /// <summary>
        /// Edit the effect
        /// </summary>
        ICommand EditCommand { get; }
        /// <summary>
        /// Delete the effect
        /// </summary>
        ICommand DeleteCommand { get; }
         /// <summary>
        /// Find the source of this effect in the Source Browser.
        /// </summary>
        ICommand FindSourceCommand { get; }
    }
}
