using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Model for one effect entry, with the operator id that identifies it and its per-item
    /// commands.
    /// </summary>
    public interface IEffectItemModel
    {
        /// <summary>
        /// Effect Name
        /// </summary>
        string Name
        {
            get;
        }
        /// <summary>
        /// Effect Operator ID
        /// </summary>
        OperatorId ID
        {
            // Identifies which operator the effect uses.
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
