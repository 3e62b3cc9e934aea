using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Hands a view the changes of one round of document changes: the changed objects, how the
    /// view's scroll state changed and whether everything must be refreshed.
    /// </summary>
    public delegate void ViewRefreshEventHandler(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh);

    /// <summary>
    /// Base of the models that show and edit one sequence of a document (the timeline and the
    /// storyline). It holds the document, its sequence and the command sequence the edits run
    /// through, follows the document's changes and hands each round of them to the derived model
    /// (OnSequenceChanged, OnTrackStructureUpdate, EndDocumentChangesProcessingOverride) and then
    /// to the views (ViewRefreshEvent), and routes edit actions to the derived model.
    /// </summary>
    public abstract class SequenceModel : Model, IFeatureService
    {
        /// <summary>
        /// The most tracks a sequence may hold; adding a track is refused at this count.
        /// </summary>
        public const uint DefaultMaxAllowedTracks = 100;

        private IDocument _document;
        private ISequence _sequence;
        private TrackViewStructure _trackStructure;
        private bool _isTrimMode;
        private bool _isScrubbing;
        private double _scrubberTime;
        private ViewChangeStates _scrollState;
        private bool _isDocumentSimulating;
        private bool _isHooked;
        private bool _keyboardModeControl;
        private bool _keyboardModeShift;
        private bool _keyboardModeAlt;
        private bool _keyboardModeIns;
        private IPixieHelper _isFeatureEnabled;
        private ITrackViewStructure _viewKeyframesTrackStructure;
        private bool _isShowEntireTrackHead = true;
        private object _keyframesValueConvert;
        private object _keyframesTextConvert;
        private VideoFormat _videoFormat;
        private IObjectsInDocument _objectsToEdit;
        private readonly List<Action> _documentChangedActions = new List<Action>();
        private ICommandSequence _commandSequence;

        /// <summary>The markers of the sequence.</summary>
        protected readonly MarkerList _markers = new MarkerList();

        /// <summary>The asset types the insert actions tell apart, read from the asset type registry.</summary>
        protected readonly int _audioAssetType;
        protected readonly int _videoAssetType;
        protected readonly int _pictureAssetType;
        protected readonly int _titleAssetType;
        protected readonly int _transitionAssetType;
        protected readonly int _effectCompositionAssetType;
        protected readonly int _dvdProjectType;
        protected readonly int _dvdMenuType;
        protected readonly int _movieBundleType;
        protected readonly int _dvdBundleType;

        /// <summary>
        /// Raised at the end of each round of document changes for the views of the tracks to refresh.
        /// </summary>
        public event ViewRefreshEventHandler ViewRefreshEvent;

        /// <summary>
        /// Raised at the end of each round of document changes, after the views were refreshed.
        /// </summary>
        public event DocumentChangedHandler DocumentChanged;

        /// <summary>
        /// Tells the views the indices of the items whose views must be refreshed.
        /// </summary>
        public event Action<IList<uint>> RefreshItems;

        /// <summary>
        /// Raised, after ViewRefreshEvent, for a round of changes that only simulates an edit.
        /// </summary>
        public event ViewRefreshEventHandler SimulateViewRefreshEvent;

        /// <summary>
        /// Raised with ViewRefreshEvent for every round of changes, for views of the whole
        /// sequence rather than of one track.
        /// </summary>
        public event ViewRefreshEventHandler GlobalRefreshEvent;

        /// <summary>
        /// Raised when a clip is to be opened in the media editor, which the view's host shows.
        /// </summary>
        public event EventHandler OpenMediaClip;

        /// <summary>
        /// Reads the asset types from the host's asset type registry, where one is published, and allows the default number of tracks.
        /// </summary>
        protected SequenceModel()
        {
            IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();
            if (registry != null)
            {
                _audioAssetType = registry.GetTypeIdByName("Audio");
                _videoAssetType = registry.GetTypeIdByName("Video");
                _pictureAssetType = registry.GetTypeIdByName("Picture");
                _titleAssetType = registry.GetTypeIdByName("Title");
                _transitionAssetType = registry.GetTypeIdByName("Transition");
                _effectCompositionAssetType = registry.GetTypeIdByName(EffectCompositionModel.AssetTypeString);
                _dvdProjectType = registry.GetTypeIdByName("DVDProject");
                _dvdMenuType = registry.GetTypeIdByName("DVDMenu");
                _movieBundleType = registry.GetTypeIdByName("MovieBundle");
                _dvdBundleType = registry.GetTypeIdByName("DVDBundle");
            }
            MaxAllowedTracks = DefaultMaxAllowedTracks;
        }

        /// <summary>
        /// A model whose edits of compositions run through the commands.
        /// </summary>
        protected SequenceModel(ICompositionCommands compositionCommands)
            : this()
        {
            CompositionCommands = compositionCommands;
        }

        /// <summary>
        /// The commands that edit the compositions of the sequence; null when the model has none.
        /// </summary>
        public ICompositionCommands CompositionCommands { get; private set; }

        /// <summary>
        /// The name the model is known by in traces.
        /// </summary>
        public virtual string Description
        {
            get { return "SequenceModel"; }
        }

        /// <summary>
        /// The dispatcher of the view that shows the model; its timers and deferred work run there.
        /// </summary>
        public Dispatcher UIDispatcher { get; set; }

        /// <summary>
        /// The objects an editor opened from this model edits: a clip with its sequence and track.
        /// </summary>
        public IObjectsInDocument ObjectsToEdit
        {
            get { return _objectsToEdit; }
            set
            {
                if (_objectsToEdit != value)
                {
                    _objectsToEdit = value;
                    OnPropertyChanged("ObjectsToEdit");
                }
            }
        }

        #region Document and sequence

        /// <summary>
        /// The document whose sequence the model shows. Setting it drops the hook on the previous
        /// document's changes; OnSetDocument then lets the derived model react.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
            set
            {
                if (_document == value)
                    return;
                UnhookDocumentChanges();
                _document = value;
                OnSetDocument();
                OnPropertyChanged("Document");
            }
        }

        /// <summary>
        /// The sequence shown. Setting it lets the derived model take the new sequence
        /// (OnSetSequence), rebuilds the track structure for it and follows the document's changes.
        /// </summary>
        public ISequence Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value)
                    return;
                _sequence = value;
                OnSetSequence();
                if (_sequence != null)
                {
                    OnTrackStructureUpdate();
                    HookDocumentChanges(false);
                }
                OnPropertyChanged("Sequence");
                OnPropertyChanged("TimelineLength");
            }
        }

        /// <summary>
        /// The id of the sequence, as the engine's commands take it.
        /// </summary>
        protected ID GetSequence()
        {
            return Sequence == null ? null : Sequence.ObjectId;
        }

        protected virtual void OnSetDocument()
        {
        }

        protected virtual void OnSetSequence()
        {
        }

        /// <summary>
        /// The tracks of the view, one structure per track of the sequence.
        /// </summary>
        public TrackViewStructure TrackStructure
        {
            get { return _trackStructure; }
            set
            {
                if (_trackStructure != value)
                {
                    _trackStructure = value;
                    OnPropertyChanged("TrackStructure");
                }
            }
        }

        /// <summary>
        /// Called when a track's view settings were restored from the sequence.
        /// </summary>
        public virtual void OnTrackMetaDataRestore(ITrackViewStructure track, uint trackIndex)
        {
        }

        /// <summary>
        /// Called when the sequence was set or its tracks changed.
        /// </summary>
        protected virtual void OnTrackStructureUpdate()
        {
        }

        /// <summary>
        /// How many tracks the sequence may hold at most.
        /// </summary>
        public uint MaxAllowedTracks { get; protected set; }

        /// <summary>
        /// The editing settings of the project.
        /// </summary>
        public IProjectSettingsInspectorControlPanelModel ProjectSettings
        {
            get { return PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>(); }
        }

        /// <summary>
        /// The edition's features, as the host publishes them.
        /// </summary>
        public IPixieHelper IsFeatureEnabled
        {
            get { return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>()); }
        }

        #endregion

        #region Keyframe view

        /// <summary>
        /// The track whose keyframes the keyframe view shows; null while it is hidden.
        /// </summary>
        public ITrackViewStructure ViewKeyframesTrackStructure
        {
            get { return _viewKeyframesTrackStructure; }
            private set
            {
                if (_viewKeyframesTrackStructure != value)
                {
                    _viewKeyframesTrackStructure = value;
                    OnPropertyChanged("ViewKeyframesTrackStructure");
                    OnPropertyChanged("IsShowViewkeyframes");
                }
            }
        }

        /// <summary>
        /// Whether the keyframe view shows a track.
        /// </summary>
        public bool IsShowViewkeyframes
        {
            get { return _viewKeyframesTrackStructure != null; }
        }

        /// <summary>
        /// Shows the keyframes of the track in the keyframe view; none for an index past the tracks.
        /// </summary>
        public void ShowViewKeyframes(uint trackIndex)
        {
            ViewKeyframesTrackStructure = trackIndex < TrackStructure.Count ? TrackStructure[(int)trackIndex] : null;
        }

        /// <summary>
        /// Hides the keyframe view.
        /// </summary>
        public void HideViewkeyframes()
        {
            ViewKeyframesTrackStructure = null;
        }

        /// <summary>
        /// The converters of the keyframe view's value scale, which whoever shows the scale sets:
        /// the first turns a level (0..1) into the value shown, the second that value into its
        /// label. They are kept as objects, so the model loads without the WPF presentation
        /// assemblies.
        /// </summary>
        public System.Windows.Data.IValueConverter KeyframesValueConvert
        {
            get { return (System.Windows.Data.IValueConverter)_keyframesValueConvert; }
            set { _keyframesValueConvert = value; }
        }

        /// <summary>
        /// Turns a value of the keyframe view's scale into its label.
        /// </summary>
        public System.Windows.Data.IValueConverter KeyframesTextConvert
        {
            get { return (System.Windows.Data.IValueConverter)_keyframesTextConvert; }
            set { _keyframesTextConvert = value; }
        }

        /// <summary>
        /// Whether the track headers, and with them the keyframe view's value scale, are shown.
        /// </summary>
        public bool IsShowEntireTrackHead
        {
            get { return _isShowEntireTrackHead; }
            set
            {
                if (_isShowEntireTrackHead != value)
                {
                    _isShowEntireTrackHead = value;
                    OnPropertyChanged("IsShowEntireTrackHead");
                }
            }
        }

        #endregion

        #region Document changes

        /// <summary>
        /// True while the document shows a simulated (previewed) change rather than a committed one.
        /// </summary>
        public bool IsDocumentSimulating
        {
            get { return _isDocumentSimulating; }
        }

        /// <summary>
        /// Follows the changes of the document. With refresh, the views are refreshed at once.
        /// </summary>
        protected void HookDocumentChanges(bool refresh)
        {
            if (_document != null && !_isHooked)
            {
                _document.DocumentChanged += OnDocumentChanged;
                _isHooked = true;
            }
            if (refresh)
                RefreshView();
        }

        protected void UnhookDocumentChanges()
        {
            if (_document != null && _isHooked)
                _document.DocumentChanged -= OnDocumentChanged;
            _isHooked = false;
        }

        /// <summary>
        /// Runs the action once the current round of document changes has been processed.
        /// </summary>
        protected void PostDocumentChangedAction(Action action)
        {
            if (action != null)
                _documentChangedActions.Add(action);
        }

        /// <summary>
        /// One round of document changes: the derived model sees each change of the sequence,
        /// rebuilds its tracks when their number changed, ends the round, the views refresh and
        /// the posted actions run.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_sequence == null)
                return;

            _isDocumentSimulating = e.IsSimulating;
            BeginDocumentChangesProcessingOverride(e.ChangeType, e.ChangedInfos);

            bool trackStructureChanged = false;
            if (e.ChangedInfos != null)
            {
                foreach (ObjectChangedInfo info in e.ChangedInfos)
                {
                    if (info.ObjectId == _sequence.ObjectId)
                        trackStructureChanged |= OnSequenceChanged(_document.GetObject(info.ObjectId), info);
                }
            }
            if (trackStructureChanged)
                OnTrackStructureUpdate();

            bool forceRefresh = false;
            EndDocumentChangesProcessingOverride(e.ChangeType, e.ChangedInfos, ref forceRefresh);
            // The sequence's content may have grown or shrunk.
            OnPropertyChanged("TimelineLength");

            if (ViewRefreshEvent != null)
                ViewRefreshEvent(e.ChangedInfos, ScrollState, forceRefresh);
            if (GlobalRefreshEvent != null)
                GlobalRefreshEvent(e.ChangedInfos, ScrollState, forceRefresh);
            if (e.IsSimulating && SimulateViewRefreshEvent != null)
                SimulateViewRefreshEvent(e.ChangedInfos, ScrollState, forceRefresh);
            if (DocumentChanged != null)
                DocumentChanged(_document, e.ChangeType, e.ChangedInfos);

            List<Action> actions = new List<Action>(_documentChangedActions);
            _documentChangedActions.Clear();
            foreach (Action action in actions)
                action();
        }

        protected virtual void BeginDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
        }

        /// <summary>
        /// Called for each change of the sequence; true when its tracks must be rebuilt, which
        /// is when the number of tracks no longer matches the track structure.
        /// </summary>
        protected virtual bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info)
        {
            return TrackStructure == null || TrackStructure.Count != Sequence.GetTrackCount();
        }

        protected virtual void EndDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, ref bool bForceRefresh)
        {
        }

        /// <summary>
        /// Refreshes the views with everything.
        /// </summary>
        public void RefreshView()
        {
            if (ViewRefreshEvent != null)
                ViewRefreshEvent(new List<ObjectChangedInfo>(), ScrollState, true);
            if (GlobalRefreshEvent != null)
                GlobalRefreshEvent(new List<ObjectChangedInfo>(), ScrollState, true);
        }

        /// <summary>
        /// How the views scroll on the next refresh.
        /// </summary>
        public ViewChangeStates ScrollState
        {
            get { return _scrollState; }
            set
            {
                if (_scrollState != value)
                {
                    _scrollState = value;
                    OnPropertyChanged("ScrollState");
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command sequence of the document, through which the edits run and are undone. The
        /// model hears of each command it executed (OnCommandExecuted).
        /// </summary>
        public ICommandSequence CommandSequence
        {
            get { return _commandSequence; }
            set
            {
                if (_commandSequence != null)
                    _commandSequence.CommandExecuted -= OnCommandExecuted;
                _commandSequence = value;
                if (_commandSequence != null)
                    _commandSequence.CommandExecuted += OnCommandExecuted;
            }
        }

        /// <summary>A new engine command of the type, from the published command registry; null when none is published.</summary>
        public T CreateCommand<T>() where T : class, ICommand
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            return registry == null ? null : registry.CreateCommand<T>();
        }

        /// <summary>
        /// Runs the command. testOnly only asks whether it could run; a simulated command previews
        /// its change, which the next command replaces. Returns whether the command could run.
        /// </summary>
        protected bool ExecuteCommand(ICommand command, bool simulate, bool testOnly)
        {
            if (command == null || CommandSequence == null)
                return false;
            if (testOnly)
                return CommandSequence.CanExecute(command);
            if (!CommandSequence.TryLockContext(command, 0))
                return false;
            if (simulate)
            {
                CommandSequence.ExecuteAsync(command, null, null);
                return true;
            }
            return CommandSequence.Execute(command);
        }

        /// <summary>
        /// Runs the command for real.
        /// </summary>
        protected bool ExecuteCommand(ICommand command)
        {
            return ExecuteCommand(command, false, false);
        }

        /// <summary>
        /// Called by the command sequence for each command it executed.
        /// </summary>
        protected virtual void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
        }

        #endregion

        #region Edit actions

        /// <summary>
        /// Does the action, with no parameter.
        /// </summary>
        public IEditActionResult DoEditAction(EditActions action)
        {
            return DoEditAction(action, EditActionType.DoIt, null);
        }

        /// <summary>
        /// Asks whether the action could be done, with no parameter, changing nothing.
        /// </summary>
        public IEditActionResult CanDoEditAction(EditActions action)
        {
            return CanDoEditAction(action, EditActionType.DoIt, null);
        }

        /// <summary>
        /// Does the action with the parameter.
        /// </summary>
        public IEditActionResult DoEditAction(EditActions action, EditActionParameterBase parameter)
        {
            return DoEditAction(action, EditActionType.DoIt, parameter);
        }

        /// <summary>
        /// Does, simulates or cancels the action, with no parameter.
        /// </summary>
        public IEditActionResult DoEditAction(EditActions action, EditActionType actionType)
        {
            return DoEditAction(action, actionType, null);
        }

        /// <summary>
        /// Does, simulates or cancels the action with the parameter, as the derived model implements it.
        /// </summary>
        public IEditActionResult DoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            return OnEditAction(action, actionType, parameter);
        }

        /// <summary>
        /// Asks whether the action could be done, changing nothing.
        /// </summary>
        public IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            return OnCanEditAction(action, actionType, parameter);
        }

        /// <summary>
        /// Does the action and lets a failed result tell the user why.
        /// </summary>
        public IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            IEditActionResult result = DoEditAction(action, actionType, parameter);
            if (result != null && !result.CanDo)
                result.GetProcessor().ProcessError();
            return result;
        }

        protected abstract IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);

        protected IEditActionResult OnEditAction(EditActions action, EditActionType actionType)
        {
            return OnEditAction(action, actionType, null);
        }

        protected abstract IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);

        /// <summary>
        /// How an edit moves the clips beside it.
        /// </summary>
        public abstract SequenceEditMode EditMode { get; }

        #endregion

        #region Scrubber and trim

        /// <summary>
        /// Where the scrubber stands, in seconds.
        /// </summary>
        public double ScrubberTime
        {
            get { return _scrubberTime; }
            set
            {
                if (_scrubberTime != value)
                {
                    _scrubberTime = value;
                    OnPropertyChanged("ScrubberTime");
                }
            }
        }

        /// <summary>
        /// Whether the scrubber stands within the clip, from its start up to, not including, its end.
        /// </summary>
        public bool IsClipUnderScrubber(uint trackIndex, uint clipIndex)
        {
            ITrack track = Sequence == null ? null : Sequence.GetTrack(trackIndex);
            if (track == null || clipIndex >= track.GetClipCount())
                return false;
            MTime recIn = track.GetRecIn(clipIndex);
            return ScrubberTime >= recIn && ScrubberTime < recIn + track.GetDuration(clipIndex);
        }

        /// <summary>
        /// Whether the scrubber is being dragged.
        /// </summary>
        public bool IsScrubbing
        {
            get { return _isScrubbing; }
            set
            {
                if (_isScrubbing != value)
                {
                    _isScrubbing = value;
                    OnIsScrubbingChanged(value);
                    OnPropertyChanged("IsScrubbing");
                }
            }
        }

        protected virtual void OnIsScrubbingChanged(bool isScrubbing)
        {
        }

        /// <summary>
        /// Whether the sequence is in trim mode.
        /// </summary>
        public bool IsTrimMode
        {
            get { return _isTrimMode; }
            set
            {
                if (_isTrimMode != value)
                {
                    _isTrimMode = value;
                    OnPropertyChanged("IsTrimMode");
                    OnPropertyChanged("EditMode");
                }
            }
        }

        /// <summary>
        /// Static trim: the sequence is in trim mode while the project does not trim dynamically.
        /// </summary>
        public virtual bool IsStaticTrimMode
        {
            get
            {
                IProjectSettingsInspectorControlPanelModel settings = ProjectSettings;
                return Sequence != null && Sequence.IsTrimMode() && settings != null && !settings.IsDynamicTrimMode;
            }
        }

        #endregion

        #region Time line extent

        /// <summary>
        /// The video format of the sequence; null while there is no sequence.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get { return Sequence == null ? null : Sequence.VideoFormat; }
        }

        /// <summary>The length of one frame of the sequence's video format, in seconds.</summary>
        public double FrameLength
        {
            get { return VideoFormat == null ? 0 : (double)VideoFormat.FrameLength; }
        }

        /// <summary>
        /// The frames per second of the sequence's video format; 0 while it has none.
        /// </summary>
        public double FrameRate
        {
            get { return FrameLength > 0 ? 1 / FrameLength : 0; }
        }

        /// <summary>
        /// The width of the sequence's picture over its height (pixel aspect taken in); 16:9 while
        /// the format does not tell its size.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                VideoFormat format = VideoFormat;
                if (format == null || !format.PixelX.HasValue || !format.PixelY.HasValue || format.PixelY.Value == 0)
                    return 16.0 / 9.0;
                return format.PixelX.Value * format.PixelAspect.GetValueOrDefault(1.0) / format.PixelY.Value;
            }
        }

        /// <summary>
        /// Takes the video format of the sequence; true when it is another one than before.
        /// </summary>
        protected bool UpdateGetVideoFormat()
        {
            VideoFormat format = VideoFormat;
            if (format == _videoFormat)
                return false;
            _videoFormat = format;
            OnPropertyChanged("VideoFormat");
            OnPropertyChanged("AspectRatio");
            return true;
        }

        /// <summary>The start of the timeline: always 0.</summary>
        public double TimelineStart
        {
            get { return 0; }
        }

        /// <summary>The end of the sequence's content.</summary>
        public double SequenceEnd
        {
            get { return Sequence == null ? 0 : (double)Sequence.GetDuration(); }
        }

        /// <summary>The end of the timeline: the end of the sequence's content.</summary>
        public double TimelineEnd
        {
            get { return SequenceEnd; }
        }

        /// <summary>The length of the timeline, from its start to its end.</summary>
        public double TimelineLength
        {
            get { return TimelineEnd - TimelineStart; }
        }

        #endregion

        #region Keyboard modes

        /// <summary>
        /// Whether the Ctrl key is down.
        /// </summary>
        public bool KeyboardModeControl
        {
            get { return _keyboardModeControl; }
            set { if (_keyboardModeControl != value) { _keyboardModeControl = value; OnKeyboardCtrlModeChanged(); } }
        }

        /// <summary>
        /// Whether the Shift key is down.
        /// </summary>
        public bool KeyboardModeShift
        {
            get { return _keyboardModeShift; }
            set { if (_keyboardModeShift != value) { _keyboardModeShift = value; OnKeyboardShiftModeChanged(); } }
        }

        /// <summary>
        /// Whether the Alt key is down.
        /// </summary>
        public bool KeyboardModeAlt
        {
            get { return _keyboardModeAlt; }
            set { if (_keyboardModeAlt != value) { _keyboardModeAlt = value; OnKeyboardAltModeChanged(); } }
        }

        /// <summary>
        /// Whether the Insert mode of the keyboard is on.
        /// </summary>
        public bool KeyboardModeIns
        {
            get { return _keyboardModeIns; }
            set { if (_keyboardModeIns != value) { _keyboardModeIns = value; OnKeyboardInsModeChanged(); } }
        }

        protected virtual void OnKeyboardCtrlModeChanged() { }
        protected virtual void OnKeyboardShiftModeChanged() { }
        protected virtual void OnKeyboardAltModeChanged() { }
        protected virtual void OnKeyboardInsModeChanged() { }

        #endregion

        /// <summary>
        /// Opens the editor the host offers first for the clip (with the effect, when one is
        /// given); the hint names the kind of editor wanted.
        /// </summary>
        public void OpenEditor(uint trackIndex, uint clipIndex, ID effectId, string hint)
        {
            if (Sequence == null || !OnCanOpenNestedEditor(trackIndex, clipIndex, effectId, hint))
                return;
            IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
            ITrack track = Sequence.GetTrack(trackIndex);
            IBaseClip clip = track == null ? null : track.GetClip(clipIndex);
            if (manager == null || clip == null)
                return;

            List<ID> ids = new List<ID>();
            if (effectId != null && effectId != ID.InvalidId)
                ids.Add(effectId);
            ids.Add(clip.ObjectId);
            ids.Add(Sequence.ObjectId);
            ids.Add(track.ObjectId);
            ObjectsInDocument objects = new ObjectsInDocument(Document, ids.ToArray());
            IList<IEditorModelFactory> factories = manager.GetMatchingEditors(objects, hint);
            if (factories == null || factories.Count == 0)
                return;
            manager.OpenEditor(factories[0].Create(objects, hint, CommandSequence));
        }

        /// <summary>
        /// Opens a media clip (video, audio, picture, title or transition of one) in the media
        /// editor: tells the view's host through OpenMediaClip and answers true. Groups, nested
        /// sequences and montages answer false; the caller opens them in an editor of their own.
        /// </summary>
        public bool IsOpenMediaEditor(uint trackIndex, uint clipIndex, ID effectId, string hint)
        {
            ITrack track = Sequence == null ? null : Sequence.GetTrack(trackIndex);
            IBaseClip clip = track == null || clipIndex >= track.GetClipCount() ? null : track.GetClip(clipIndex);
            if (clip == null || clip.ObjectType == ObjectType.Group || clip.ObjectType == ObjectType.Sequence || clip.ObjectType == ObjectType.Montage)
                return false;
            if (OpenMediaClip != null)
                OpenMediaClip(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Tells the user that the track is locked, so its clip cannot be edited.
        /// </summary>
        public void ShowTrackLockErrorMessage()
        {
            IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
                throw (new InvalidOperationException("IErrorHandler implementation is not found"));
            string caption = StringTranslator.GetString("MECNS.BasicTimelineControl.ErrorCaption");
            string text = StringTranslator.GetString("MECNS.LockedTrackError");
            errorHandler.ReportModalError(System.Windows.Application.Current.MainWindow, "MovieEditor", text, caption);
        }

        /// <summary>
        /// The model an editor opened for the clip navigates with, to move to another clip; none
        /// unless the derived model offers one.
        /// </summary>
        protected virtual IModel GetContextNavigationModel(uint trackIndex, uint clipIndex)
        {
            return null;
        }

        /// <summary>
        /// Called when an editor opened from this model closed.
        /// </summary>
        protected virtual void OnMyNestedEditorClosed(IEditorModel editor, ModelShuttingDownEventArgs e)
        {
        }

        /// <summary>
        /// Whether the clip can be edited in an editor of its own.
        /// </summary>
        public bool CanEditClip(uint trackIndex, uint clipIndex)
        {
            return OnCanOpenNestedEditor(trackIndex, clipIndex, null, null);
        }

        /// <summary>
        /// Raised to show the asset with the GUID in the library, at the offset within it.
        /// </summary>
        public event Action<Guid, MTime> NavigateToDbGuid;

        /// <summary>
        /// Raises NavigateToDbGuid.
        /// </summary>
        public void OnNavigateToDbGuid(Guid dbGuid, MTime offset)
        {
            if (NavigateToDbGuid != null)
                NavigateToDbGuid(dbGuid, offset);
        }

        /// <summary>
        /// Raised to show the information of the asset with the GUID, at the offset within it.
        /// </summary>
        public event Action<Guid, MTime> NavigateShowDbGuidInfo;

        /// <summary>
        /// Raises NavigateShowDbGuidInfo.
        /// </summary>
        public void OnNavigateShowDbGuidInfo(Guid dbGuid, MTime offset)
        {
            if (NavigateShowDbGuidInfo != null)
                NavigateShowDbGuidInfo(dbGuid, offset);
        }

        /// <summary>
        /// Raised to edit the fade-in or fade-out transition of the clip the objects name.
        /// </summary>
        public event Action<IObjectsInDocument, Braveren.PinnacleServices.Commands.Sequence.TransitionType> TransitionEdit;

        /// <summary>
        /// Raises TransitionEdit.
        /// </summary>
        public void OnTransitionEdit(IObjectsInDocument objects, Braveren.PinnacleServices.Commands.Sequence.TransitionType transitionType)
        {
            if (TransitionEdit != null)
                TransitionEdit(objects, transitionType);
        }

        /// <summary>
        /// Asked for the database ids of the transitions used last; none while nobody answers.
        /// </summary>
        public event Func<IList<uint>> GetRecentTransitionCollection;

        /// <summary>
        /// Asks GetRecentTransitionCollection for the transitions used last.
        /// </summary>
        public IList<uint> OnGetRecentTransitionCollection()
        {
            return GetRecentTransitionCollection != null ? GetRecentTransitionCollection() : new List<uint>();
        }

        /// <summary>
        /// Whether an editor may be opened for the clip: it must exist.
        /// </summary>
        protected virtual bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, ID effectId, string hint)
        {
            ITrack track = Sequence == null ? null : Sequence.GetTrack(trackIndex);
            return track != null && clipIndex < track.GetClipCount();
        }

        /// <summary>
        /// Opens the objects as a sub-model (a nested project); false when the model cannot.
        /// </summary>
        protected virtual bool OpenSubModel(IObjectsInDocument ids, ICommandSequence commandSeqeuce)
        {
            return false;
        }

        #region Selection and dragged data

        /// <summary>
        /// The index of the first selected clip of the track; uint.MaxValue when none is.
        /// </summary>
        public uint GetFirstSelectedClipIndex(uint trackIndex)
        {
            ITrack track = Sequence == null ? null : Sequence.GetTrack(trackIndex);
            uint count = track == null ? 0 : track.GetClipCount();
            for (uint clipIndex = 0; clipIndex < count; clipIndex++)
            {
                if (track.IsSelected(clipIndex))
                    return clipIndex;
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// The index of the last selected clip of the track; uint.MaxValue when none is.
        /// </summary>
        public uint GetLastSelectedClipIndex(uint trackIndex)
        {
            ITrack track = Sequence == null ? null : Sequence.GetTrack(trackIndex);
            for (uint clipIndex = track == null ? 0 : track.GetClipCount(); clipIndex > 0; clipIndex--)
            {
                if (track.IsSelected(clipIndex - 1))
                    return clipIndex - 1;
            }
            return uint.MaxValue;
        }

        /// <summary>
        /// Where the first selected clip of the track starts; unassigned when none is selected.
        /// </summary>
        public MTime GetFirstSelectedClipStart(uint trackIndex)
        {
            uint clipIndex = GetFirstSelectedClipIndex(trackIndex);
            return clipIndex == uint.MaxValue ? MTime.Unassigned : Sequence.GetTrack(trackIndex).GetRecIn(clipIndex);
        }

        /// <summary>
        /// Whether the views follow the simulated (previewed) changes of the document too.
        /// </summary>
        public bool IsListenToSimulation { get; set; } = true;

        /// <summary>
        /// Whether the dragged data is media of the library or objects of the engine.
        /// </summary>
        public bool IsBrowserDragData(IDataObject data)
        {
            return data != null && (data.GetDataPresent(DragDropFormats.DbObjectList) || data.GetDataPresent(DragDropFormats.ObjectIdList));
        }

        /// <summary>
        /// Whether the library objects dragged are all effects (or effect compositions) to put on clips.
        /// </summary>
        public bool IsFilterDragData(IDataObject data)
        {
            IList<IDbObject> objects = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            return objects != null && objects.Count > 0 && objects.All(o => IsFilterRecord(o.Record));
        }

        /// <summary>
        /// Whether the library objects dragged are all transitions.
        /// </summary>
        public bool IsTransitionDragData(IDataObject data)
        {
            IList<IDbObject> objects = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            return objects != null && objects.Count > 0 && objects.All(o => o.Record.AssetType == _transitionAssetType);
        }

        private bool IsFilterRecord(DbRecord record)
        {
            if (record.AssetType == _transitionAssetType)
                return false;
            DbSubRecord subRecord = record as DbSubRecord;
            return record is DbFxRecord || (subRecord != null && subRecord.SuperRecord is DbFxRecord)
                || record.AssetType == _effectCompositionAssetType;
        }

        #endregion

        /// <summary>
        /// Stops following the document's changes.
        /// </summary>
        public override bool Shutdown()
        {
            UnhookDocumentChanges();
            return base.Shutdown();
        }
    }
}
