/*
 * A modal dialog for editing one fade-in or fade-out transition on a sequence clip: its duration,
 * its parameters through the player's modal editor, and an optional invert flag. The static Invoke
 * method finds the sequence, track and clip, fills the dialog's state, subscribes to document
 * changes and shows the window. Each button action goes either to the shared command sequence or
 * to the edit-actions handler. Document change notifications are moved to the UI thread, where
 * they refresh the duration, invert flag and source. Cancel winds the command sequence back by
 * however many commands ran while the dialog was open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.EventManagement;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Layout;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TransitionEditDialog.xaml
    /// </summary>
    public partial class TransitionEditDialog : BraverenWindow
    {
        #region Fields

        /// <summary>
        /// Dispatcher of the thread that called Invoke. Document change events are posted to it,
        /// and when it is null they are ignored.
        /// </summary>
        private Dispatcher _uiDispatcher;

        /// <summary>
        /// Shared undo stack for property and invert edits. _initialUndoCount is its UndoCount when
        /// the dialog opened, so Cancel can tell how many commands to wind back.
        /// </summary>
        private ICommandSequence _commandSequence;
        private uint _initialUndoCount;

        private IPlayer _player;
        private IDocument _document;
        private ISequence _sequence;
        private ITrack _track;
        private uint _trackIndex;
        private uint _clipIndex;
        private TransitionType _transitionType;
        private IEditActions _editingHandler;

        // Transition edit properties
        private IOperatorProperty _property;
        /// <summary>
        /// Parameter ID used both to read the invert state in UpdateProperty and to write it in
        /// ExecuteRevertTransition.
        /// </summary>
        private static readonly int _InvertParameterID = 969;
        IParameter _invertParameter;

        #region Commands

        /// <summary>
        /// Created in the constructor before InitializeComponent. Edit and revert have can-execute
        /// checks that are refreshed through UpdateCommands.
        /// </summary>
        private ModelCommand _editTransitionCommand;
        private ModelCommand _revertTransitionCommand;
        private ModelCommand _setTransitionDurationCommand;
        private ModelCommand _commitDialogCommand;
        private ModelCommand _cancelDialogCommand;

        #endregion // Commands

        #endregion // Fields

        #region Dependency Properties

        public static readonly DependencyProperty TransitionSourceProperty = DependencyProperty.Register("TransitionSource", typeof(IImageSource), typeof(TransitionEditDialog));
        public IImageSource TransitionSource
        {
            get { return (IImageSource)GetValue(TransitionSourceProperty); }
            set { SetValue(TransitionSourceProperty, value); }
        }

        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(MTime), typeof(TransitionEditDialog));
        public MTime TransitionDuration
        {
            get { return (MTime)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        public static readonly DependencyProperty MaxTransitionDurationProperty = DependencyProperty.Register("MaxTransitionDuration", typeof(MTime), typeof(TransitionEditDialog));
        public MTime MaxTransitionDuration
        {
            get { return (MTime)GetValue(MaxTransitionDurationProperty); }
            set { SetValue(MaxTransitionDurationProperty, value); }
        }

        /// <summary>
        /// Set to true in Invoke only when the operator manager reports a clip custom editor for
        /// the transition's property.
        /// </summary>
        public static readonly DependencyProperty CanEditTransitionProperty = DependencyProperty.Register("CanEditTransition", typeof(bool), typeof(TransitionEditDialog));
        public bool CanEditTransition
        {
            get { return (bool)GetValue(CanEditTransitionProperty); }
            set { SetValue(CanEditTransitionProperty, value); }
        }

        public static readonly DependencyProperty CanRevertTransitionProperty = DependencyProperty.Register("CanRevertTransition", typeof(bool), typeof(TransitionEditDialog));
        public bool CanRevertTransition
        {
            get { return (bool)GetValue(CanRevertTransitionProperty); }
            set { SetValue(CanRevertTransitionProperty, value); }
        }

        /// <summary>
        /// The change callback writes the incoming value back to the same property.
        /// </summary>
        public static readonly DependencyProperty RevertTransitionProperty = DependencyProperty.Register("RevertTransition", typeof(bool), typeof(TransitionEditDialog), new PropertyMetadata(false, OnRevertTransitionChanged));
        public bool RevertTransition
        {
            get { return (bool)GetValue(RevertTransitionProperty); }
            set { SetValue(RevertTransitionProperty, value); }
        }
        static void OnRevertTransitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TransitionEditDialog dialog = d as TransitionEditDialog;
            dialog.RevertTransition = (bool)e.NewValue;
        }
        #endregion // Dependency Properties

        #region C'Tor
        /// <summary>
        /// The command fields are created before InitializeComponent so that XAML bindings to the
        /// command properties see non-null commands.
        /// </summary>
        public TransitionEditDialog()
        {
            _editTransitionCommand = new ModelCommand(ExecuteEditTransition, CanExecuteEditTransition);
            _revertTransitionCommand = new ModelCommand(ExecuteRevertTransition, CanExecuteRevertTransition);
            _setTransitionDurationCommand = new ModelCommand(ExecuteSetTransitionDuration);
            _commitDialogCommand = new ModelCommand(ExecuteCommitDialog);
            _cancelDialogCommand = new ModelCommand(ExecuteCancelDialog);

            InitializeComponent();
        }

        #endregion // C'Tor

        #region Properties

        /// <summary>
        /// The Execute command for the Edit Transition button
        /// </summary>
        public ICommand EditTransitionCommand
        {
            get { return _editTransitionCommand; }
        }

        /// <summary>
        /// Finds the current fade's effect ID, opens the player's modal editor parented to this
        /// window, and wraps the returned property in an effect property-set command. Running it
        /// through the shared command sequence makes it part of what Cancel can wind back.
        /// </summary>
        private void ExecuteEditTransition(object param)
        {
            // PRT-39166 The Transition's AVX property set should be done through the same Undo Command as the Duration change.
            // Open the Effect Dialog and let the user change the AVX parameters.
            // Create a new AVX Property Set command.
            // Save the AVX Parameter object and also the Duration for the Redo;

            WindowInteropHelper winHelper = new WindowInteropHelper(this);

            // Any type other than FadeIn is treated as the fade-out side here; Invoke has already
            // rejected Key.
            ID effectId = (_transitionType == TransitionType.FadeIn) ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);

            // A null result ends the action with no command, as do a missing registry or a failed
            // command creation below.
            IOperatorProperty newProp = _player.EditModal(effectId, _property.ID, winHelper.Handle);
            if (newProp == null)
                return;

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
                return;

            IEffectPropertySetCommand command = commandRegistry.CreateCommand<IEffectPropertySetCommand>();
            if (command == null)
                return;

            command.EffectId = effectId;
            // The command takes its duration from the time control's current value, not from the
            // TransitionDuration dependency property.
            command.EffectDuration = tcDuration.Time;
            command.SetNewProp(newProp);

            // Any exception from execution is discarded, so the dialog stays open and its state is
            // unchanged.
            try
            {
                _commandSequence.Execute( command );
            }
            catch
            {
            }
        }

        private bool CanExecuteEditTransition(object param)
        {
            return CanEditTransition;
        }

        /// <summary>
        /// The Execute command for the Revert Transition checkbox
        /// </summary>
        public ICommand RevertTransitionCommand
        {
            get { return _revertTransitionCommand; }
        }

        /// <summary>
        /// Writes the RevertTransition value as a single keyframe on the invert parameter of the
        /// current fade effect, through the shared command sequence.
        /// </summary>
        private void ExecuteRevertTransition(object param)
        {
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null)
                return;

            IEffectInterpolationCommand command = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            if (command == null)
                return;

            bool revert = RevertTransition;

            command.EffectDuration = TransitionDuration;
            command.EffectId = (_transitionType == TransitionType.FadeIn) ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);

            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];

            // The keyframe is at position 0.0 with no interpolation, holding 1 when reverted and 0
            // otherwise. UpdateProperty reads the state back from the same position.
            actions[0].key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, revert ? 1 : 0), 0.0), null, InterpolationTypes.eInterp_None, TimeInterpolation.Linear);
            actions[0].ParameterID = _InvertParameterID;
            actions[0].type = OperatorInterpolationActionType.Set;

            command.SetActions(actions);

            try
            {
                _commandSequence.Execute( command );
            }
            catch
            {
            }
        }

        private bool CanExecuteRevertTransition(object param)
        {
            return CanRevertTransition;
        }

        /// <summary>
        /// The Execute command for the Set Transition Duration button
        /// </summary>
        public ICommand SetTransitionDurationCommand
        {
            get { return _setTransitionDurationCommand; }
        }

        /// <summary>
        /// Turns the requested TransitionDuration into a trim delta at the fade edge and sends it
        /// to the edit-actions handler as CLIP_FADE_ADJUST. This bypasses the command sequence, so
        /// Cancel does not wind these changes back.
        /// </summary>
        private void ExecuteSetTransitionDuration(object param)
        {

            // PRT-39172 Changing transition duration on a transition changes the pivot trim point when the mouse hovers the clip edge
            // Send AF to the Edit Handler instead of signally the edit codes
            MTime edgeFade;
            // Positive means the fade grows, for either fade type.
            MTime trimDelta;

            // Fade-in example: recIn 10s and fade-in edge 12s give a current length of 2s. A
            // request of 3s gives trimDelta = 3 - 2 = 1s.
            if (_transitionType == TransitionType.FadeIn)
            {
                edgeFade = _track.GetRecFadeIn(_clipIndex);
                trimDelta = edgeFade - _track.GetRecIn(_clipIndex);
                trimDelta = TransitionDuration - trimDelta;
            }
            else // (_transitionType == kFadeOutType)
            {
                // Fade-out example: recIn 10s, duration 20s and fade-out edge 27s give a current
                // length of 3s. A request of 5s gives trimDelta = 3 - 5 = -2s.
                edgeFade = _track.GetRecFadeOut(_clipIndex);
                trimDelta = _track.GetRecIn(_clipIndex) + _track.GetDuration(_clipIndex) - edgeFade;
                trimDelta = trimDelta - TransitionDuration;
            }

			_editingHandler.DoEditAction(EditActions.CLIP_FADE_ADJUST, EditActionType.DoIt, new EditActionParameterClipAdjust(trimDelta,
                                                                                                                                      edgeFade,
                                                                                                                                      _trackIndex,
                                                                                                                                      false));
        }

        /// <summary>
        /// Execute command for the OK button on the Transition Edit dialog
        /// </summary>
        public ICommand CommitDialogCommand
        {
            get { return _commitDialogCommand; }
        }

        /// <summary>
        /// Clearing Document first unsubscribes from change events before the window closes.
        /// Commands already executed stay on the undo stack.
        /// </summary>
        private void ExecuteCommitDialog(object param)
        {
            Document = null;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Execute command for the Cancel button on the Transition Edit dialog
        /// </summary>
        public ICommand CancelDialogCommand
        {
            get { return _cancelDialogCommand; }
        }

        /// <summary>
        /// Undoes every command executed since Invoke captured _initialUndoCount, then clears the
        /// document subscription and closes with a false result.
        /// </summary>
        private void ExecuteCancelDialog(object param)
        {
            if (_commandSequence != null)
		    {
   			    // The subtraction is on uint in the default unchecked context. With an initial
   			    // count of 5 and a current count of 8, it wraps and the int cast yields -3, the
   			    // negated number of new commands.
   			    _commandSequence.Wind( (int)(_initialUndoCount - _commandSequence.UndoCount) );
      	    }

            Document = null;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The Document containing the IOperatorProperty to be edited.
        /// </summary>
        public IDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                // The setter moves the DocumentChanged subscription from the old document to the
                // new one, and does nothing when the same instance is assigned again.
                if (_document != value)
                {
                    if (_document != null)
                    {
                        _document.DocumentChanged -= OnDocumentChanged;
                    }
                    _document = value;
                    if (_document != null)
                    {
                        _document.DocumentChanged += OnDocumentChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Raises CanExecuteChanged so controls bound to edit and revert re-query CanEditTransition
        /// and CanRevertTransition after Invoke has set them.
        /// </summary>
        private void UpdateCommands()
        {
            _editTransitionCommand.OnCanExecuteChanged();
            _revertTransitionCommand.OnCanExecuteChanged();
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// May be raised off the UI thread. After filtering, the work is posted to the UI
        /// dispatcher because the handler sets dependency properties.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Don't process events that don't belong to our document
            IDocument document = sender as IDocument;
            if (_document == null || _document != document || _uiDispatcher == null)
                return;
            // Send priority puts this ahead of other pending dispatcher work.
            _uiDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<IDocument, DocumentChangedEventArgs>(_OnDocumentChangedUIThread), document, e);
        }

        /// <summary>
        /// Checks the document again because it may have been cleared by commit, cancel or Invoke
        /// between posting and running.
        /// </summary>
        void _OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
            if (_document == null || _document != Document)
                return;
            // Refresh runs before the track is read, so the duration and source reflect the
            // change.
            Document.Refresh();

            ID transitionId = (_transitionType == TransitionType.FadeIn) ? _track.GetFadeInId(_clipIndex) : _track.GetFadeOutId(_clipIndex);
            ID trackId = _track.ObjectId;

            // A change to either the current fade effect or the owning track triggers a full
            // update. With several matching entries, the update runs once for each of them.
            foreach (ObjectChangedInfo info in changedArgs.ChangedInfos)
            {
                IObjectSnapshot snapshot = Document.GetObject(info.ObjectId);
                if (snapshot == null)
                    continue;

                // Does the change occured in one of our Transitions ?
                if (snapshot.ObjectId != transitionId && snapshot.ObjectId != trackId)
                    continue;

                UpdateDuration();
                UpdateProperty(snapshot);
                UpdateSource();
            }
        }

        /// <summary>
        /// Finds the editable operator property through the snapshot's category (Effect if the
        /// snapshot has no category interface) and looks up the invert parameter on it. When an
        /// interface is missing, the previous _property and _invertParameter are kept.
        /// </summary>
        private void UpdateProperty(IObjectSnapshot Transition)
        {
            // Get the Category to locate the IOperatorProperty to edit
            SourceCategories category = SourceCategories.Effect;
            ICategories categories = Transition.As<ICategories>();
            if (categories != null)
            {
                category = categories.Categories;
            }

            // Get the IOperatorProperty to edit
            IAccessProperty accessProperty = Transition.As<IAccessProperty>();
            if (accessProperty != null)
            {
                _property = accessProperty.GetProperty(category);
            }

            // Get the "Invert" parameter
            if (_property != null)
            {
                // Revert is offered only for the Effect category with an Int32 invert parameter.
                // Its checked state is whether the parameter's value at position 0.0 is non-zero,
                // and that value is read only when revert is offered.
                _invertParameter = _property.GetParameter(_InvertParameterID);
            }

            // Can the Transition always be reversed ?
            CanRevertTransition = (category == SourceCategories.Effect) && (_invertParameter != null && _invertParameter.ValueType == ParameterType.eParmType_Int32);

            // Is the Transition reversed ?
            RevertTransition = (CanRevertTransition) && ((_invertParameter.InterpolatedValue(0.0) as TypedParameterValue<int>).Value != 0);
        }

        /// <summary>
        /// The fade-in length runs from the record-in point to the fade-in edge. The fade-out
        /// length runs from the fade-out edge to the clip end (record-in + duration).
        /// </summary>
        private void UpdateDuration()
        {
            if (_transitionType == TransitionType.FadeIn)
            {
                MTime FadeIn = _track.GetRecFadeIn(_clipIndex);
                MTime In = _track.GetRecIn(_clipIndex);
                TransitionDuration = FadeIn - In;
            }
            else if (_transitionType == TransitionType.FadeOut)
            {
                MTime FadeOut = _track.GetRecFadeOut(_clipIndex);
                MTime In = _track.GetRecIn(_clipIndex);
                MTime Duration = _track.GetDuration(_clipIndex);
                TransitionDuration = In + Duration - FadeOut;
            }
            // A transition may never be longer than its clip.
            MaxTransitionDuration = _track.GetDuration(_clipIndex);
        }

        /// <summary>
        /// Sets the fade object itself as the image source shown by the dialog.
        /// </summary>
        private void UpdateSource()
        {
            if (_transitionType == TransitionType.FadeIn)
            {
                TransitionSource = _track.GetFadeIn(_clipIndex);
            }
            else if (_transitionType == TransitionType.FadeOut)
            {
                TransitionSource = _track.GetFadeOut(_clipIndex);
            }
        }

        /// <summary>
        /// Returns true only when the dialog was shown and closed through OK. It returns false
        /// without showing anything if any object, service or index lookup fails, if the type is
        /// Key, or if editingHandler or commandSequence is null.
        /// </summary>
        public static bool Invoke(IObjectsInDocument objectsInDocument, TransitionType transitionType, IEditActions editingHandler,  Window owner, Point position, ICommandSequence commandSequence, IPlayer player)
        {
            bool commandSucceeded = false;

            TransitionEditDialog dialog = new TransitionEditDialog();
            dialog.Owner = owner;
            dialog.Left = position.X;
            dialog.Top = position.Y;
            // Captured from the calling thread, which is expected to be the UI thread that shows
            // the dialog.
            dialog._uiDispatcher = Dispatcher.CurrentDispatcher;

            // Assigned to the field directly, bypassing the Document setter, so no subscription
            // exists until the explicit one just before ShowDialog. Early returns therefore leave
            // nothing subscribed.
            if (objectsInDocument == null || objectsInDocument.Document == null)
                return commandSucceeded;
            dialog._document = objectsInDocument.Document;

            if (objectsInDocument.AllObjects == null)
                return commandSucceeded;

            IBaseClip transitionClip = null;
            int objectIndex;
            // The first sequence found is kept, and the last track wins. transitionClip takes the
            // IBaseClip cast of the last object that is neither of these, so a later non-clip
            // object resets it to null.
            for (objectIndex = 0; objectIndex < objectsInDocument.AllObjects.Length; objectIndex++)
            {
                IObjectSnapshot  objectSnapshot = dialog._document.GetObject(objectsInDocument.AllObjects[objectIndex]);
                if (objectSnapshot == null)
                    continue;

                ISequence sequence = objectSnapshot.As<ISequence>();
                if (sequence != null && dialog._sequence == null)
                {
                    dialog._sequence = sequence;
                    continue;
                }

                ITrack track = objectSnapshot.As<ITrack>();
                if (track != null)
                {
                    dialog._track = track;
                    continue;
                }

                transitionClip = objectSnapshot.As<IBaseClip>();
            }

            if (dialog._sequence == null || dialog._track == null || transitionClip == null)
                return commandSucceeded;

            ISource source = dialog._sequence.As<ISource>();
            if (source == null)
                return commandSucceeded;

            VideoSourceInfo sourceInfo;
            // Format information is read at time zero only to get the frame length used for the
            // duration control.
            if (! source.GetVideoSourceInfo(MTime.Zero, out sourceInfo))
                return commandSucceeded;

            if (transitionType == TransitionType.Key)
                return commandSucceeded;

            // Type and indexes must be set before the UpdateDuration, UpdateSource and
            // UpdateProperty calls below, which all read them.
            dialog._transitionType = transitionType;

            // Get the clip's indexes
            if (! dialog._sequence.GetTrackAndIndex(transitionClip.ObjectId, out dialog._trackIndex, out dialog._clipIndex))
                return commandSucceeded;

            // The fade-in or fade-out object selected here supplies the window title and the
            // initial property and invert state.
            ITransition Transition = (transitionType == TransitionType.FadeIn) ? dialog._track.GetFadeIn(dialog._clipIndex) : dialog._track.GetFadeOut(dialog._clipIndex);
            if (Transition == null)
                return commandSucceeded;

            dialog.Title = Transition.Name;

            // Set the Framerate of the Duration TimeControl
            if (sourceInfo.VideoFormat.FrameLength.IsAssigned && sourceInfo.VideoFormat.FrameLength != MTime.Zero)
            {
                // The frame rate is the reciprocal of the frame length, for example 0.04s gives 25
                // fps. The fallback of 25 is used when no frame length is assigned or it is zero.
                dialog.tcDuration.FrameRate = 1.0 / sourceInfo.VideoFormat.FrameLength.Seconds;
            }
            else
            {
                // Set a default Frame Rate if for any reason the Format doesn't give one (PAL Frame Rate)
                dialog.tcDuration.FrameRate = 25;
            }

            // UpdateDuration runs before UpdateProperty, matching the order used on document
            // changes.
            dialog.UpdateDuration();
            dialog.UpdateSource();
            dialog.UpdateProperty(Transition);

            // The player is needed both to open the modal editor and to decide whether editing is
            // offered below.
            dialog._player = player;

            if (dialog._property != null && dialog._player != null)
            {
                // Is the custom editor defined ?
                IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
                if ( operatorManager != null )
                {
                    IOperatorEditorDescription editorDescription = operatorManager.GetEditorDescription(dialog._property.ID);
                    if (editorDescription != null && editorDescription.CustomEditor == CustomEditorType.kOEClipCustomEditor )
                    {
                        dialog.CanEditTransition = true;
                    }
                }
            }

            // Get the Editing Service
            if (editingHandler == null)
                return commandSucceeded;
            // Services are stored only after the display state is ready. commandSequence is
            // checked last because the undo baseline is taken from it.
            dialog._editingHandler = editingHandler;

            // command sequence
            if (commandSequence == null)
                return commandSucceeded;
			// The baseline is captured before anything can be executed through the dialog, so
			// Cancel winds back only the edits made in this session.
			dialog._initialUndoCount = commandSequence.UndoCount;
            dialog._commandSequence = commandSequence;
            dialog.UpdateCommands();

            // Subscribed only now that all state is in place, so the change handler never sees a
            // half-built dialog.
            dialog._document.DocumentChanged += dialog.OnDocumentChanged;
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue)
                commandSucceeded = dialogResult.Value;

            // Finished - no more Commands
            dialog._commandSequence = null;
            // The Document setter unsubscribes the handler. Clearing _commandSequence first means
            // no further command goes to the sequence after the dialog has closed.
            dialog.Document = null;

            return commandSucceeded;
        }
        #endregion // Methods
    }
}
