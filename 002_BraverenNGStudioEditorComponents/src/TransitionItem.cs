using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// One transition of the transition menus: its database id and name, and the command that
    /// replaces the clip's transition by it.
    /// </summary>
    public class TransitionItem
    {
        private readonly ICommand _replaceTransitionCommand;
        private readonly ModelCommand _replaceTransitionHandleCommand;

        public TransitionItem(uint id, string displayName, ICommand replaceTransitionCommand)
        {
            Id = id;
            DisplayName = displayName;
            _replaceTransitionCommand = replaceTransitionCommand;
            _replaceTransitionHandleCommand = new ModelCommand(ExecuteReplaceTransitionHandle, CanExecuteReplaceTransitionHandle);
        }

        public uint Id { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Runs the replace command with this transition's database object, the parameter that
        /// command expects.
        /// </summary>
        public ICommand ReplaceTransitionHandleCommand
        {
            get { return _replaceTransitionHandleCommand; }
        }

        private IDbObject DbObject
        {
            get { return PublicInterface.Get<IAssetDbQuery>().GetDbObject(Id); }
        }

        private void ExecuteReplaceTransitionHandle(object parameter)
        {
            IDbObject dbObject = DbObject;
            if (_replaceTransitionCommand.CanExecute(dbObject))
            {
                _replaceTransitionCommand.Execute(dbObject);
            }
        }

        private bool CanExecuteReplaceTransitionHandle(object parameter)
        {
            return _replaceTransitionCommand.CanExecute(DbObject);
        }
    }
}
