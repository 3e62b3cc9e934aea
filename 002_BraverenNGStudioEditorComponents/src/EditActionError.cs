/*
 * Represents the outcome of an edit action as a CanDo flag plus a processor for handling failure.
 * The base result hands back a processor that does nothing. Message errors translate a text key
 * into Message and an action into ActionText, then hand themselves to a processor that shows both.
 * The translation happens at the moment the key or action is set, so those setters must run for
 * the texts to be filled.
 */
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Most of internal edit action error can be resolved by caller, there is no need to provide to user.
    /// </summary>
    public class EditActionResultBase : IEditActionResult
    {
        protected bool _canDo;
        public bool CanDo
        {
            get { return _canDo; }
            set { _canDo = value; }
        }

        public virtual IEditActionErrorProcessor GetProcessor()
        {
            return new EditActionErrorProcessorBase();
        }

        /// <summary>
        /// Each access builds a new instance rather than returning a shared one.
        /// </summary>
        public static IEditActionResult SuccessResult
        {
            get { return new EditActionResultBase() { _canDo = true }; }
        }
        public static IEditActionResult ErrorResult
        {
            get { return new EditActionResultBase(); }
        }
    }

    public class EditActionMessageError : EditActionResultBase
    {
        public EditActionMessageError()
        {
            _canDo = false;
        }

        /// <summary>
        /// A text key is set only for locked-track errors on insert, range replacement, or effect
        /// add and replace; any other combination leaves Message empty, though ActionText is still
        /// filled from the action.
        /// </summary>
        public EditActionMessageError(EditActionErrorTypes errorType, EditActions action)
            : this()
        {
            Action = action;
            
            switch (action)
            {
                case EditActions.CLIP_INSERT:
                case EditActions.REPLACE_RANGE:
                    if (errorType == EditActionErrorTypes.LockedTrackError)
                    {
                        ErrorTextKey = "MECNS.LockedTrackError_ClipInsert";
                    }
                    break;
                case EditActions.EFFECT_REPLACE:
                case EditActions.EFFECT_ADD:
                    if (errorType == EditActionErrorTypes.LockedTrackError)
                    {
                        ErrorTextKey = "MECNS.LockedTrackError_EffectAdd";
                    }
                    break;
            }
        }

        protected string _message = string.Empty;
        public string Message
        {
            get { return _message; }
        }
        
        private string _errorTextKey = string.Empty;
        protected string ErrorTextKey
        {
            get { return _errorTextKey; }
            set 
            { 
                _errorTextKey = value;
                // Because _message is an out argument, this lookup always reassigns it, so Message
                // follows the latest key.
                StringTranslator.TryGetString(_errorTextKey, out _message);
            }
        }

        private EditActions _action;
        protected EditActions Action
        {
            get { return _action; }
            set 
            {
                _action = value;
                _actionText = EditActionsHelper.EditActionToString(value);
            }
        }

        protected string _actionText;
        public string ActionText { get { return _actionText; } }

        public override string ToString()
        {
            // Joins the two texts with a colon, e.g. action text "Insert" and message "Track
            // locked" give "Insert: Track locked".
            return string.Format("{0}: {1}", _actionText, _message);
        }

        public override IEditActionErrorProcessor GetProcessor()
        {
            return new EditActionErrorMessageProcessor(this);
        }
    }

    public class EditActionTransitionInsertMessageError : EditActionMessageError
    {
        /// <summary>
        /// Chains to the parameterless constructor, so Action is never set and ActionText comes
        /// only from the transition-insert translation below; error types other than
        /// LockedTrackError leave Message empty.
        /// </summary>
        public EditActionTransitionInsertMessageError(EditActionErrorTypes errorType)
        {
            if (errorType == EditActionErrorTypes.LockedTrackError)
            {
                ErrorTextKey = "MECNS.LockedTrackError_TransitionAdd";
            }
            StringTranslator.TryGetString("MECNS.EditAction_TransitionInsert", out _actionText);
        }
    }
}
