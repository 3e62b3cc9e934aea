/*
 * Turns an edit action result into follow-up handling: the base processor does nothing, and the
 * message processor shows the error's Message under its ActionText caption in a warning box with
 * an OK button.
 */
using System.Windows;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionErrorProcessorBase : IEditActionErrorProcessor
    {
        public virtual void ProcessError()
        { }
    }

    public class EditActionErrorMessageProcessor : EditActionErrorProcessorBase
    {
        EditActionMessageError _error;
        public EditActionErrorMessageProcessor(EditActionMessageError error)
        {
            _error = error; 
        }

        public override void ProcessError()
        {
            BraverenMessageBox.Show(_error.Message, _error.ActionText, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
