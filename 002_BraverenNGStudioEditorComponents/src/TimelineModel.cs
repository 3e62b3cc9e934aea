namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Braveren.AppFramework.WPF;
    using Braveren.Localization;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.EffectEditorComponents;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.AssetDb;
    using Braveren.PinnacleServices.AssetWatcherService;
    using Braveren.PinnacleServices.Facility;
    using Braveren.PinnacleServices.Timeline;
    using Braveren.PinnacleServices.Timing;
    using Braveren.PinnacleServices.VideoEngine;
    using Braveren.PinnacleServices.VideoEngine.Operators;
    using EditorComponents.Common;
    using EditorComponents.Common.BackgroundTask;
    using EditorComponents.EditModeMessageArgs;
    using UEIPCS;
    using UEIPCS.Service;
    using WPFLayoutToolkit;
    using X_RTFxWrapperCSLib;

    using XLocalization = Braveren.Localization.Languages.X_MovieEditorComponents.Strings;

    public partial class TimelineModel : SequenceModel, ITimelineModel, IModel, IEditActions, ICommandSequenceHolder, INestedObjectEditorHost, IStuffInsert, IVolumeOperator, INotifyPropertyChanged, IResolutionSettings
    {
        /// <summary>
        /// Lower and upper time bounds. 24 * 60 * 60 is 86400, so with times in seconds, as the
        /// one-frame steps of 1 / FrameRate treat them, the zoom-out limit is one day of timeline.
        /// </summary>
        public const double MINTIME = 1;
        public const double MAXTIMELINEZOOMOUT = 24 * 60 * 60;

        /// <summary>
        /// Events raised toward the editor views. The constructor subscribes OnSelectionChanged to
        /// SelectionChanged, so each selection change resets the track expander, and ClipInserted
        /// is raised with a count of 1 at the end of InsertAudioFileOnSuccess.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;
        public event Action<uint, uint> FocusChanged;
        public event EventHandler<ClipInsertedEventArgs> ClipInserted;
        public event Action<uint> TransitionInserted;
        public event OnTimeFreezeHandler OnTimeFreeze;
        public event Action<int> CurrentSelectedClipEffectEdit;
        public event OpenSubProjectHandler OpenSubProject;
        public event QuerySaveProjectPathHandler QuerySaveProjectPath;
        public event MaskClipSelectedHandler CurrentSelectedMaskClipEdit;

        public event TranslateValueHandler TranslateValueEvent;
        public event CanRefreshMarkHandler CanRefreshMarkEvent;
        private const string TIMELINEMETADATATAG = "TimelineMetadata";
        private const double CLICKFRAMELENGTH = 0.0005;
        private const uint UNGROUPCLIP = 0U;
        /// <summary>
        /// Registry path for the 3D title editor. The constructor reads a string from the same
        /// literal path and shows the 3D title button only when that read returns non-null.
        /// </summary>
        private const string New3DTitleKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\Pinnacle\3DTitleEditor";

        /// <summary>
        /// _visibleStartTime and _visibleTimespan define the visible window, and
        /// TimelineVisibleEndTime is their sum. The start is clamped to zero on every write path
        /// shown here, while the span is stored as given.
        /// </summary>
        private double _visibleStartTime;
        private double _visibleTimespan;
        /// <summary>
        /// The navigator range is kept apart from the visible window: writing it changes neither
        /// VisibleStartTime nor VisibleTimespan, and the reverse also holds.
        /// </summary>
        private double _navigatorStartTime;
        private double _navigatorTimeSpan;
        /// <summary>
        /// Stored independently and not derived from the visible start and span, so
        /// TimelineVisibleEnd and the computed TimelineVisibleEndTime can differ.
        /// </summary>
        private double _timelineVisibleEnd;
        /// <summary>
        /// Mark times handed to the player as strings by UpdateMarkInOutOnShuttling; _markInState
        /// and _markOutState decide whether each one is sent or cleared.
        /// </summary>
        private double _markIn;
        private double _markOut;
        private bool isMarkInMode;
        private bool isMarkOutMode;
        private EditActionParameterCurClipIndex _curClip;
        private ModelCommand _scrubCompleteCommand;
        private ModelCommand _lockTrack;
        private ModelCommand _toggleVideo;
        private ModelCommand _toggleAudio;
        private ModelCommand _selectAllCommand;
        private ModelCommand _clearSelectionCommand;
        private ModelCommand _sliceCommand;
        private ModelCommand _nudgeClipOneFrameLeftCommand;
        private ModelCommand _nudgeClipOneFrameRightCommand;
        private ModelCommand _deleteSelectedClipsCommand;
        private ModelCommand _resolutionCommand;
        private ModelCommand _toggleMarkerCommand;
        private ModelCommand _prevMarkerCommand;
        private ModelCommand _nextMarkerCommand;
        private ModelCommand _toggleMarkerPanelCommand;
        private ModelCommand _toggleTrimModeCommand;
        private ModelCommand _toggleVolumeKeyFrameModeCommand;
        private ModelCommand _disbandCommand;
        private ModelCommand _toggleMagneticCommand;
        private ModelCommand _toggleAudioDuckingCommand;
        private ModelCommand _toggleDynamicTransitionCommand;
        private ModelCommand _toggleTrackExpanderCommand;
        private ModelCommand _toggleMultiCamCommand;
        private ModelCommand _toggleParseXMLToMultiCamCommand;
        private ModelCommand _toggleTransparencyCommand;
        private ModelCommand _toggleMotionTrackCommand;
        private ModelCommand _toggleMatchColorCommand;
        private ModelCommand _toggleEditTool;
        private ModelCommand _zoomInCommand;
        private ModelCommand _zoomOutCommand;
        private ModelCommand _fitSequencetoWindowCommand;
        private ModelCommand _showEveryFrameCommand;
        private ModelCommand _zoomSecondsCommand;
        private ModelCommand _trim10LeftCommand;
        private ModelCommand _trim10RightCommand;
        private ModelCommand _trimLeftCommand;
        private ModelCommand _trimRightCommand;
        private ModelCommand _forwardOneFrameCommand;
        private ModelCommand _backwardOneFrameCommand;
        private ModelCommand _forward10FramesCommand;
        private ModelCommand _backward10FramesCommand;
        private ModelCommand _gotoNextEditCommand;
        private ModelCommand _gotoNextGapCommand;
        private ModelCommand _gotoPreviousEditCommand;
        private ModelCommand _gotoPreviousGapCommand;
        private ModelCommand _gotoHomeCommand;
        private ModelCommand _gotoEndCommand;
        private ModelCommand _scrollLeftCommand;
        private ModelCommand _scrollRightCommand;
        private ModelCommand _altModeToggleCommand;
        private ModelCommand _insModeToggleCommand;
        private ModelCommand _tabToNextTrimPointCommand;
        private ModelCommand _tabToPreviousTrimPointCommand;
        private ModelCommand _findSourceCommand;
        private ModelCommand _resetVolumeCommand;
        private ModelCommand _shiftLeftSelectCommand;
        private ModelCommand _shiftRightSelectCommand;
        private readonly ModelCommand _setAllTracksSizeCommand;
        private readonly ModelCommand _insertFirstTrackCommand;
        private readonly ModelCommand _resetMarkInOutCommand;
        private readonly ModelCommand _resetMarkInCommand;
        private readonly ModelCommand _resetMarkOutCommand;
        private readonly ModelCommand _setMarkOutCommand;
        private readonly ModelCommand _setMarkInCommand;
        private readonly ModelCommand _setMarkOutByDialogCommand;
        private readonly ModelCommand _setMarkInByDialogCommand;
        private double _insertScrubberTime;
        private bool _isInsertMode;
        private bool _isInsertAllowed;
        private bool _isTransitionInsertMode;
        private bool _altMode;
        private bool _insMode;
        private bool _controlMode;
        private bool _shiftMode;
        /// <summary>
        /// Set to a one-element array by InsertAudioFileOnSuccess when it can resolve the inserted
        /// clip's model; otherwise it keeps whatever value it had before.
        /// </summary>
        private Braveren.PinnacleServices.ID[] _insertedClips;
        private bool _resolutionEditMode;
        private ZoomCalculator _zoomCalculator;
        private ObservableCollection<TrackHeaderModel> _trackHeaderModels;
        private ObservableCollection<MaskTrackHeader> _maskTrackHeaderModels;
        /// <summary>
        /// _assetDbQuery is the channel of _assetDbClient. AssetDbClient exposes this channel, not
        /// the client, and GetLatestAssetPath queries through it.
        /// </summary>
        private IAssetDbQuery _assetDbQuery;
        private AssetDbClientLibMoveNextMethod _assetDbClient;
        private IAssetMessageTransceiver _messageTransceiver;
        private bool _isShow3DTitleButton;
        private bool _isTrackAdded;
        private bool _isTrackRemoved;
        private int _nTrackChangedIndex;
        private bool _soloModeEnabled;
        private IPlayer _timelinePlayer;
        private bool _markInState;
        private bool _markOutState;
        private MarkInsertOptionsEnum _insertAlignOption;
        private bool _isMaskFeatureEnable;
        private string _toolTipTrackInfo;
        private OnMultiCamStartWindowButtonClick _startMulticamWindowButtonClickEvent;
        private bool _prevIsVolumeKeyFrameMode;
        private bool _isNewMarkClipInsert;
        private bool _isNewMarkClipInsertAlignOut;
        private uint _newMarkClipInsertBeginDocumentVersion;
        private KeyframedParametersList tmp_dragkvpList;
        private GetFirstProjectBinHandler _firstProjectBinHandler;
        private bool _isMarkInOutMode;
        private bool _isMarkInOutEdit;
        private bool _isTrimModeAllowed;
        private PipEditMode _pipEditMode;
        private bool _isAudioDuckingMode;
        private bool _isVolumeKeyFrameMode;
        private bool _isAudioScrubbing;
        private ModelCommand _audioScrubbingToggleCommand;
        private double _selectionRectStartTime;
        private double _selectionRectEndTime;
        private double _selectionRectTopPercent;
        private double _selectionRectBottomPercent;
        private bool _selectionRectVisible;
        private GetMarkInMarkOutEventHandler _getMarkInMarkOut;
        private bool _isAutoScrolling;
        private TimelineInsertMenuItemHandler _queryTimelineInsertMenuItem;
        private double _volume;
        private double _preSimulateVolume;
        private bool _isSimulateVolumeMode;
        private bool _isMuted;
        private bool _isMultiCamEditWindow;
        private IEditorCanvasContentControlModel _previewContentControlModel;
        /// <summary>
        /// Stays null until CurClipDuration is first set, so reading CurClipDuration before that
        /// dereferences null.
        /// </summary>
        private MTime _curClipDuration;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineModel"/> class.
        /// </summary>
        /// <param name="projectCommands">The project commands.</param>
        /// <param name="compositionCommands">The composition commands.</param>
        /// <param name="multiCompositionCommands">The multi composition commands.</param>
        public TimelineModel(IProjectCommands projectCommands, ICompositionCommands compositionCommands, IMultiCompositionCommands multiCompositionCommands)
            : base(compositionCommands)
        {
            // The commands run the Execute and CanExecute handlers of their names; the zoom
            // commands work through the zoom calculator.
            _altModeToggleCommand = new ModelCommand(ExecuteAltModeToggle);
            _audioScrubbingToggleCommand = new ModelCommand(ExecuteAudioScrubbingToggle);
            _backward10FramesCommand = new ModelCommand(ExecuteBackward10Frames);
            _backwardOneFrameCommand = new ModelCommand(ExecuteBackwardOneFrame);
            _clearSelectionCommand = new ModelCommand(ExecuteClearSelection);
            _deleteSelectedClipsCommand = new ModelCommand(ExecuteDeleteSelectedClips);
            _disbandCommand = new ModelCommand(ExecuteDisband);
            _findSourceCommand = new ModelCommand(ExecuteFindSource);
            _fitSequencetoWindowCommand = new ModelCommand(ExecuteFitSequencetoWindow);
            _forward10FramesCommand = new ModelCommand(ExecuteForward10Frames);
            _forwardOneFrameCommand = new ModelCommand(ExecuteForwardOneFrame);
            _gotoEndCommand = new ModelCommand(ExecuteGotoEnd);
            _gotoHomeCommand = new ModelCommand(ExecuteGotoHome);
            _gotoNextEditCommand = new ModelCommand(ExecuteGotoNextEdit);
            _gotoNextGapCommand = new ModelCommand(ExecuteGotoNextGap);
            _gotoPreviousEditCommand = new ModelCommand(ExecuteGotoPreviousEdit);
            _gotoPreviousGapCommand = new ModelCommand(ExecuteGotoPreviousGap);
            _insModeToggleCommand = new ModelCommand(ExecuteInsModeToggle);
            // Six commands pass a CanExecute handler: these two and the dynamic-transition,
            // motion-track, trim-mode and volume-keyframe commands. The rest are built with an
            // Execute handler alone.
            _insertFirstTrackCommand = new ModelCommand(ExecuteInsertFirstTrack, CanExecuteInsertFirstTrack);
            _lockTrack = new ModelCommand(ExecuteLockTrack, CanExecuteLockTrack);
            _nextMarkerCommand = new ModelCommand(ExecuteNextMarker);
            _nudgeClipOneFrameLeftCommand = new ModelCommand(ExecuteNudgeClipOneFrameLeft);
            _nudgeClipOneFrameRightCommand = new ModelCommand(ExecuteNudgeClipOneFrameRight);
            _prevMarkerCommand = new ModelCommand(ExecutePrevMarker);
            _resetMarkInCommand = new ModelCommand(ExecuteResetMarkInCommand);
            _resetMarkInOutCommand = new ModelCommand(ExecuteResetMarkInOutCommand);
            _resetMarkOutCommand = new ModelCommand(ExecuteResetMarkOutCommand);
            _resetVolumeCommand = new ModelCommand(ExecuteResetVolume);
            _resolutionCommand = new ModelCommand(ExecuteResolution);
            _scrollLeftCommand = new ModelCommand(ExecuteScrollLeft);
            _scrollRightCommand = new ModelCommand(ExecuteScrollRight);
            _scrubCompleteCommand = new ModelCommand(ExecuteScrubComplete);
            _selectAllCommand = new ModelCommand(ExecuteSelectAll);
            _setAllTracksSizeCommand = new ModelCommand(ExecuteSetAllTracksSize);
            _setMarkInByDialogCommand = new ModelCommand(ExecuteSetMarkInByDialogCommand);
            _setMarkInCommand = new ModelCommand(ExecuteSetMarkInCommand);
            _setMarkOutByDialogCommand = new ModelCommand(ExecuteSetMarkOutByDialogCommand);
            _setMarkOutCommand = new ModelCommand(ExecuteSetMarkOutCommand);
            _shiftLeftSelectCommand = new ModelCommand(ExecuteShiftLeftSelect);
            _shiftRightSelectCommand = new ModelCommand(ExecuteShiftRightSelect);
            _showEveryFrameCommand = new ModelCommand(ExecuteShowEveryFrame);
            _sliceCommand = new ModelCommand(ExecuteSlice);
            _tabToNextTrimPointCommand = new ModelCommand(ExecuteTabToNextTrimPoint);
            _tabToPreviousTrimPointCommand = new ModelCommand(ExecuteTabToPreviousTrimPoint);
            _toggleAudio = new ModelCommand(ExecuteToggleAudio);
            _toggleAudioDuckingCommand = new ModelCommand(ExecuteToggleAudioDucking);
            _toggleDynamicTransitionCommand = new ModelCommand(ExecuteDynamicTransition, CanExecuteDynamicTransition);
            _toggleEditTool = new ModelCommand(ExecuteToggleEditTool);
            _toggleMagneticCommand = new ModelCommand(ExecuteToggleMagnetic);
            _toggleMarkerCommand = new ModelCommand(ExecuteToggleMarker);
            _toggleMarkerPanelCommand = new ModelCommand(ExecuteToggleMarkerPanel);
            _toggleMatchColorCommand = new ModelCommand(ExecuteToggleMatchColor);
            _toggleMotionTrackCommand = new ModelCommand(ExecuteToggleMotionTrack, CanExecuteToggleMotionTrack);
            _toggleMultiCamCommand = new ModelCommand(ExecuteToggleMultiCam);
            _toggleParseXMLToMultiCamCommand = new ModelCommand(ExecuteToggleParseXMLToMultiCam);
            _toggleTrackExpanderCommand = new ModelCommand(ExecuteToggleTrackExpander);
            _toggleTransparencyCommand = new ModelCommand(ExecuteToggleTransparency);
            _toggleTrimModeCommand = new ModelCommand(ExecuteToggleTrimModeCommand, CanExecuteToggleTrimModeCommand);
            _toggleVideo = new ModelCommand(ExecuteToggleVideo);
            _toggleVolumeKeyFrameModeCommand = new ModelCommand(ExecuteToggleVolumeKeyFrameMode, CanExecuteToggleVolumeKeyFrameMode);
            _trim10LeftCommand = new ModelCommand(ExecuteTrim10Left);
            _trim10RightCommand = new ModelCommand(ExecuteTrim10Right);
            _trimLeftCommand = new ModelCommand(ExecuteTrimLeft);
            _trimRightCommand = new ModelCommand(ExecuteTrimRight);
            _zoomInCommand = new ModelCommand(ExecuteZoomIn);
            _zoomOutCommand = new ModelCommand(ExecuteZoomOut);
            _zoomSecondsCommand = new ModelCommand(ExecuteZoomSeconds);
            _zoomCalculator = new ZoomCalculator(double.NegativeInfinity, double.PositiveInfinity, 0);

            this.ProjectCommands = projectCommands;
            this.MultiCompositionCommands = multiCompositionCommands;
            // Lift and ripple start enabled for each new model.
            this.Features = new TimelineFeatures();
            this.LiftEnabled = true;
            this.RippleEnabled = true;

            GlobalSettings.Register(MagneticTimeline.KEY, MagneticTimeline.Vista);

            // Subscribed before the header collections are assigned, so the track-expander reset
            // is wired up from the first selection change onward.
            this.SelectionChanged += this.OnSelectionChanged;
            // Assigning through the property setters also calls OnCanExecuteChanged on
            // SelectionChangedCommand and SelectedParameterTrackChangedCommand, so both commands
            // must already exist when the constructor reaches these lines.
            this.TrackHeaderModels = new ObservableCollection<TrackHeaderModel>();
            this.MaskTrackHeaderModels = new ObservableCollection<MaskTrackHeader>();
            // The client is kept until Shutdown so its query channel stays usable.
            this._assetDbClient = new AssetDbClientLibMoveNextMethod();
            this._assetDbQuery = this._assetDbClient.Channel;

            // A separate transceiver from the query client above; its PropertyChanged events reach
            // MessageTransceiver_PropertyChanged.
            this._messageTransceiver = new AssetDbClientLibMessagePropertyChanged();
            this._messageTransceiver.PropertyChanged += this.MessageTransceiver_PropertyChanged;
            // The button shows only when the registry read returns a string; a null read hides it.
            // Because the property is change-only, this raises IsShow3DTitleButton only when the
            // result is true.
            this.IsShow3DTitleButton = (null != Utility.ReadRegistryString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Cyrofen\Pinnacle\3DTitleEditor"));
            // The insert alignment starts from the shared MarkInsertOption instance, cast to
            // MarkInsertOptionsEnum.
            this.InsertAlignOption = (MarkInsertOptionsEnum)MarkInsertOption.Instance.InsertOption;

            //In System.NGStudio.Editorcomponents.EditorComponents.Test, we need set this.TimelinePlayer separately to make it work
            //If this.TimelinePlayer is null, then probable we are running in System.NGStudio.Editorcomponents.EditorComponents.Test, so just make some scenarios work.
            if (this.TimelinePlayer != null)
            {
                this.TimelinePlayer.PropertyChanged += this.TimelinePlayerChanged;
            }

            this.MaskTransparency = 100;
        }

        #endregion

        /// <summary>
        /// Clears the selection.
        /// </summary>
        public void ClearSelection()
        {
            // Clears only when at least one track selection exists, so an empty selection makes no
            // ClearSelection call on the controller.
            if (this.SelectionController.TrackSelection.Any())
            {
                this.SelectionController.ClearSelection();
            }
        }

        public TrackGroup RootTrackGroup { get; set; }

        /// <summary>
        /// Goes the back one frame.
        /// </summary>
        public void GoBackOneFrame()
        {
            // One frame lasts 1 / FrameRate seconds, for example 0.04 at 25 fps, so FocusTime
            // moves from 10.00 to 9.96. No lower clamp is applied here; any limit comes from the
            // FocusTime setter. The division is floating point, so a FrameRate of 0 gives an
            // infinite step rather than an exception.
            var one = 1.0 / this.FrameRate;
            this.FocusTime = this.FocusTime - one;
        }

        /// <summary>
        /// Nudges the forward one frame.
        /// </summary>
        public void GoForwardOneFrame()
        {
            // Mirror of GoBackOneFrame, adding one frame duration instead; at 30 fps the step is
            // about 0.0333 s.
            var one = 1.0 / this.FrameRate;
            this.FocusTime = this.FocusTime + one;
        }

        /// <summary>
        /// Gets or sets the visible start time.
        /// </summary>
        /// <value>The visible start time.</value>
        public double VisibleStartTime
        {
            get
            {
                return this._visibleStartTime;
            }

            set
            {
                // The value is stored and then clamped, so a negative start such as -3, from
                // scrolling past the left edge, becomes 0. There is no equality check, so each
                // assignment raises all four names, including TimelineVisibleEndTime, which is
                // derived from this field.
                this._visibleStartTime = value;
                if (this._visibleStartTime < 0)
                {
                    this._visibleStartTime = 0;
                }

                this.OnPropertyChanged("VisibleStartTime");
                this.OnPropertyChanged("TimelineRulerVisibleStartTime");
                this.OnPropertyChanged("TimelineScrollBarVisibleStartTime");
                this.OnPropertyChanged("TimelineVisibleEndTime");
            }
        }

        /// <summary>
        /// Gets or sets the visible duration.
        /// </summary>
        /// <value>The visible duration.</value>
        public double VisibleTimespan
        {
            get
            {
                return this._visibleTimespan;
            }
            set
            {
                // The span is neither clamped nor compared. Each assignment raises the ruler and
                // scroll-bar end names, VisibleTimespan itself and the derived
                // TimelineVisibleEndTime.
                this._visibleTimespan = value;
                this.OnPropertyChanged("TimelineRulerVisibleEndTime");
                this.OnPropertyChanged("TimelineScrollBarVisibleEndTime");
                this.OnPropertyChanged("TimelineScrollBarVisibleTime");
                this.OnPropertyChanged("VisibleTimespan");
                this.OnPropertyChanged("TimelineVisibleEndTime");
            }
        }

        /// <summary>
        /// The end of the visible range; the setters of the start and the span raise it.
        /// </summary>
        public double TimelineVisibleEndTime
        {
            // Computed on each read; for example, a start of 12 and a span of 30 give 42.
            get { return this._visibleStartTime + this._visibleTimespan; }
        }

        /// <summary>
        /// Sets the visible start time and duration.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="duration">The duration.</param>
        public void SetVisibleStartTimeAndDuration(double start, double duration)
        {
            // Both fields are written before any notification, so a handler reading
            // TimelineVisibleEndTime sees the new start and span together. For example, start -2
            // and duration 10 store 0 and 10, so the end reads 10. The start clamp matches the
            // VisibleStartTime setter, and the duration is stored as given.
            this._visibleStartTime = start;
            if (this._visibleStartTime < 0)
            {
                this._visibleStartTime = 0;
            }
            this._visibleTimespan = duration;
            this.OnPropertyChanged("VisibleStartTime");
            this.OnPropertyChanged("TimelineRulerVisibleStartTime");
            this.OnPropertyChanged("TimelineScrollBarVisibleStartTime");
            this.OnPropertyChanged("TimelineRulerVisibleEndTime");
            this.OnPropertyChanged("VisibleTimespan");
            this.OnPropertyChanged("TimelineVisibleEndTime");
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public SelectionController SelectionController
        {
            get
            {
                return this._selectionController;
            }
        }

        /// <summary>
        /// Gets or sets the navigator visible start time.
        /// </summary>
        /// <value>The navigator visible start time.</value>
        public double NavigatorVisibleStartTime
        {
            get
            {
                return this._navigatorStartTime;
            }
            set
            {
                // Each assignment notifies, even when the value is unchanged.
                this._navigatorStartTime = value;
                this.OnPropertyChanged("NavigatorVisibleStartTime");
            }
        }

        /// <summary>
        /// Gets or sets the navigator visible duration.
        /// </summary>
        /// <value>The navigator visible duration.</value>
        public double NavigatorVisibleDuration
        {
            get
            {
                return this._navigatorTimeSpan;
            }
            set
            {
                this._navigatorTimeSpan = value;
                this.OnPropertyChanged("NavigatorVisibleDuration");
            }
        }
        /// <summary>
        /// Gets or sets the timeline visible end.
        /// </summary>
        /// <value>
        /// The timeline visible end.
        /// </value>
        public double TimelineVisibleEnd
        {
            get
            {
                return this._timelineVisibleEnd;
            }
            set
            {
                this._timelineVisibleEnd = value;
                this.OnPropertyChanged("TimelineVisibleEnd");
            }
        }

        /// <summary>
        /// Gets or sets the mark in time.
        /// Providing this property seems completely redundant with MarkInInfo, 
        /// but it is convenient.
        /// </summary>
        /// <value>The mark in.</value>
        public double MarkInTime
        {
            get
            {
                return this._markIn;
            }

            set
            {
                // Notifies only on change, using an exact double comparison, so a value that
                // differs only by rounding still counts as new. No ordering against MarkOutTime is
                // enforced here, so a mark in later than the mark out is stored as given.
                if (this._markIn != value)
                {
                    this._markIn = value;
                    this.OnPropertyChanged("MarkInTime");
                }
            }
        }

        /// <summary>
        /// Gets or sets the mark out time.
        /// Providing this property seems completely redundant with MarkOutInfo, 
        /// but it is convenient.
        /// </summary>
        /// <value>The mark out.</value>
        public double MarkOutTime
        {
            get
            {
                return this._markOut;
            }

            set
            {
                // Same change-only notification as MarkInTime.
                if (this._markOut != value)
                {
                    this._markOut = value;
                    this.OnPropertyChanged("MarkOutTime");
                }
            }
        }

        #region Commands
        
        /// <summary>
        /// Gets the scrub complete command.
        /// </summary>
        /// <value>The scrub complete command.</value>
        public ModelCommand ScrubCompleteCommand
        {
            get
            {
                return this._scrubCompleteCommand;
            }
        }


        /// <summary>
        /// Gets the lock track.
        /// </summary>
        /// <value>The lock track.</value>
        public ModelCommand LockTrack
        {
            get
            {
                return this._lockTrack;
            }
        }

        /// <summary>
        /// Gets the toggle video.
        /// </summary>
        /// <value>The toggle video.</value>
        public ModelCommand ToggleVideo
        {
            get
            {
                return this._toggleVideo;
            }
        }

        /// <summary>
        /// Gets the toggle audio.
        /// </summary>
        /// <value>The toggle audio.</value>
        public ModelCommand ToggleAudio
        {
            get
            {
                return this._toggleAudio;
            }
        }

        /// <summary>
        /// Gets the select all command.
        /// </summary>
        /// <value>The select all command.</value>
        public ModelCommand SelectAllCommand
        {
            get
            {
                return this._selectAllCommand;
            }
        }

        /// <summary>
        /// Gets the clear selection command.
        /// </summary>
        /// <value>The clear selection command.</value>
        public ModelCommand ClearSelectionCommand
        {
            get
            {
                return this._clearSelectionCommand;
            }
        }

        /// <summary>
        /// Slice commanded.
        /// </summary>
        public ModelCommand SliceCommand
        {
            get
            {
                return this._sliceCommand;
            }
        }


        #region nudge frame command

        /// <summary>
        /// Nudges the clip one frame left.
        /// </summary>
        public ModelCommand NudgeClipOneFrameLeftCommand
        {
            get
            {
                return this._nudgeClipOneFrameLeftCommand;
            }
        }

        /// <summary>
        /// Nudges the clip one frame right.
        /// </summary>
        public ModelCommand NudgeClipOneFrameRightCommand
        {
            get
            {
                return this._nudgeClipOneFrameRightCommand;
            }
        }

        #endregion

        /// <summary>
        /// Gets the delete command.
        /// </summary>
        /// <value>The delete command.</value>
        public ModelCommand DeleteSelectedClipsCommand
        {
            get
            {
                return this._deleteSelectedClipsCommand;
            }
        }

        /// <summary>
        /// resolutionCommand
        /// </summary>
        public ModelCommand ResolutionCommand
        {
            get
            {
                return this._resolutionCommand;
            }
        }

        /// <summary>
        /// ToggleMarkerCommand.
        /// </summary>
        public ModelCommand ToggleMarkerCommand
        {
            get
            {
                return this._toggleMarkerCommand;
            }
        }

        /// <summary>
        /// Previous marker command
        /// </summary>
        public ModelCommand PrevMarkerCommand
        {
            get
            {
                return this._prevMarkerCommand;
            }
        }

        /// <summary>
        /// Next marker command.
        /// </summary>
        public ModelCommand NextMarkerCommand
        {
            get
            {
                return this._nextMarkerCommand;
            }
        }

        /// <summary>
        /// Toggle Marker Panel commad.
        /// </summary>
        public ModelCommand ToggleMarkerPanelCommand
        {
            get
            {
                return this._toggleMarkerPanelCommand;
            }
        }


        /// <summary>
        /// Toggle MultiCam Track Mode.
        /// </summary>
        public ModelCommand ToggleMultiCamCommand
        {
            get
            {
                return this._toggleMultiCamCommand;
            }

        }

        /// <summary>
        /// Toggle Multicam track
        /// </summary>
        public ModelCommand ToggleParseXMLToMultiCamCommand
        {
            get
            {
                return this._toggleParseXMLToMultiCamCommand;
            }
        }

        /// <summary>
        /// Toggle track transparency
        /// </summary>
        public ModelCommand ToggleTransparencyCommand
        {
            get
            {
                return this._toggleTransparencyCommand;
            }
        }


        /// <summary>
        /// Toggle track motiontrack
        /// </summary>
        public ModelCommand ToggleMotionTrackCommand
        {
            get
            {
                return this._toggleMotionTrackCommand;
            }
        }

        /// <summary>
        /// Toggle track motiontrack
        /// </summary>
        public ModelCommand ToggleMatchColorCommand
        {
            get
            {
                return this._toggleMatchColorCommand;
            }
        }


        /// <summary>
        /// Toggle Trim Mode.
        /// </summary>
        public ModelCommand ToggleTrimModeCommand
        {
            get
            {
                return this._toggleTrimModeCommand;
            }
        }

        /// <summary>
        /// Toggle Volume Keyframe Mode.
        /// </summary>
        public ModelCommand ToggleVolumeKeyFrameModeCommand
        {
            get
            {
                return this._toggleVolumeKeyFrameModeCommand;
            }
        }

        /// <summary>
        /// Disband Command (Splits a clip so all of it's sub clips are their own clip)
        /// </summary>
        public ModelCommand DisbandCommand
        {
            get
            {
                return this._disbandCommand;
            }
        }

        /// <summary>
        /// Toggle Magnetic Timeline Command.
        /// </summary>
        public ModelCommand ToggleMagneticCommand
        {
            get
            {
                return this._toggleMagneticCommand;
            }
        }

        /// <summary>
        /// Toggle Auto Duck Command
        /// </summary>
        public ModelCommand ToggleAudioDuckingCommand
        {
            get
            {
                return this._toggleAudioDuckingCommand;
            }
        }

        /// <summary>
        /// Toggles inserting transitions with the transition effect(Overlap).
        /// 
        /// </summary>
        public ModelCommand ToggleDynamicTransitionCommand
        {
            get
            {
                return this._toggleDynamicTransitionCommand;
            }
        }

        /// <summary>
        /// Toggle Track Expander
        /// </summary>
        public ModelCommand ToggleTrackExpanderCommand
        {
            get
            {
                return this._toggleTrackExpanderCommand;
            }
        }

        public ModelCommand ToggleEditTool
        {
            get
            {
                return this._toggleEditTool;
            }
        }



        #region zoom commands

        /// <summary>
        /// Zoom in
        /// </summary>
        public ModelCommand ZoomInCommand
        {
            get
            {
                return this._zoomInCommand;
            }
        }

        /// <summary>
        /// Zooms out.
        /// </summary>
        public ModelCommand ZoomOutCommand
        {
            get
            {
                return this._zoomOutCommand;
            }
        }

        /// <summary>
        /// Fit sequence to timeline window command.
        /// </summary>
        public ModelCommand FitSequencetoWindowCommand
        {
            get
            {
                return this._fitSequencetoWindowCommand;
            }
        }

        /// <summary>
        /// Command for showing timeline's every frame.
        /// </summary>
        public ModelCommand ShowEveryFrameCommand
        {
            get
            {
                return this._showEveryFrameCommand;
            }
        }

        /// <summary>
        /// Gets the zoom seconds command.
        /// </summary>
        public ModelCommand ZoomSecondsCommand
        {
            get
            {
                return this._zoomSecondsCommand;
            }
        }

        #endregion

        #region trim commands
        /// <summary>
        /// Command to trip 10 frames of the clip that's prior to the transition 
        /// </summary>
        public ModelCommand Trim10LeftCommand
        {
            get
            {
                return this._trim10LeftCommand;
            }
        }

        /// <summary>
        /// Command to trip 10 frames of the clip that's next to the transition
        /// </summary>
        public ModelCommand Trim10RightCommand
        {
            get
            {
                return this._trim10RightCommand;
            }

        }

        /// <summary>
        /// Command to trim prior to the transition.
        /// </summary>
        public ModelCommand TrimLeftCommand
        {
            get
            {
                return this._trimLeftCommand;
            }
        }

        /// <summary>
        /// Command to trim after the transition.
        /// </summary>
        public ModelCommand TrimRightCommand
        {
            get
            {
                return this._trimRightCommand;
            }
        }

        #endregion

        #region forward/backward frame command

        /// <summary>
        /// Nudges the forward one frame.
        /// </summary>
        public ModelCommand ForwardOneFrameCommand
        {
            get
            {
                return this._forwardOneFrameCommand;
            }
        }

        /// <summary>
        /// Goes the back one frame.
        /// </summary>
        public ModelCommand BackwardOneFrameCommand
        {
            get
            {
                return this._backwardOneFrameCommand;
            }
        }

        /// <summary>
        /// Nudges the forward 10 frames.
        /// </summary>
        public ModelCommand Forward10FramesCommand
        {
            get
            {
                return this._forward10FramesCommand;
            }
        }

        /// <summary>
        /// Goes the back 10 frames.
        /// </summary>
        public ModelCommand Backward10FramesCommand
        {
            get
            {
                return this._backward10FramesCommand;
            }
        }

        #endregion

        #region Gap/Edit commands

        /// <summary>
        /// Gets the next edit command.
        /// </summary>
        /// <value>The next edit command.</value>
        public ModelCommand GotoNextEditCommand
        {
            get
            {
                return this._gotoNextEditCommand;
            }
        }

        /// <summary>
        /// Gets the next gap command.
        /// </summary>
        /// <value>The next gap command.</value>
        public ModelCommand GotoNextGapCommand
        {
            get
            {
                return this._gotoNextGapCommand;
            }
        }

        /// <summary>
        /// Gets the previous edit command.
        /// </summary>
        /// <value>The previous edit command.</value>
        public ModelCommand GotoPreviousEditCommand
        {
            get
            {
                return this._gotoPreviousEditCommand;
            }
        }

        /// <summary>
        /// Gets the previous gap command.
        /// </summary>
        /// <value>The previous gap command.</value>
        public ModelCommand GotoPreviousGapCommand
        {
            get
            {
                return this._gotoPreviousGapCommand;
            }
        }

        /// <summary>
        /// Gets the home command.
        /// </summary>
        /// <value>The home command.</value>
        public ModelCommand GotoHomeCommand
        {
            get
            {
                return this._gotoHomeCommand;
            }
        }

        /// <summary>
        /// Gets the end command.
        /// </summary>
        /// <value>The end command.</value>
        public ModelCommand GotoEndCommand
        {
            get
            {
                return this._gotoEndCommand;
            }
        }
        #endregion

        #region scroll commands

        /// <summary>
        /// Scrolls the left.
        /// </summary>
        public ModelCommand ScrollLeftCommand
        {
            get
            {
                return this._scrollLeftCommand;
            }
        }

        /// <summary>
        /// Scrolls the right.
        /// </summary>
        public ModelCommand ScrollRightCommand
        {
            get
            {
                return this._scrollRightCommand;
            }
        }

        #endregion

        #region alt and ins mode commands

        /// <summary>
        /// Toggles from ins mode to ripple mode when alt key is pressed.
        /// </summary>
        public ModelCommand AltModeToggleCommand
        {
            get
            {
                return this._altModeToggleCommand;
            }
        }

        /// <summary>
        /// Toggles from ins mode to no ripple mode when the ins key is pressed.
        /// </summary>
        public ModelCommand InsModeToggleCommand
        {
            get
            {
                return this._insModeToggleCommand;
            }
        }
        #endregion

        /// <summary>
        /// Command to tab to the next trim point in the sequence.
        /// </summary>
        public ModelCommand TabToNextTrimPointCommand
        {
            get
            {
                return this._tabToNextTrimPointCommand;
            }
        }

        /// <summary>
        /// Command to tab to the previous trim point in the sequence.
        /// </summary>
        public ModelCommand TabToPreviousTrimPointCommand
        {
            get
            {
                return this._tabToPreviousTrimPointCommand;
            }
        }

        /// <summary>
        /// References the timeline model to the media browser.
        /// </summary>
        public ModelCommand FindSourceCommand
        {
            get
            {
                return this._findSourceCommand;
            }
        }

        /// <summary>
        /// Gets or sets the reset volume command.
        /// </summary>
        /// <value>The reset volume command.</value>
        public ModelCommand ResetVolumeCommand
        {
            get
            {
                return this._resetVolumeCommand;
            }

            // The setter replaces the command built in the constructor without raising
            // PropertyChanged, so a binding that already read the old command keeps it until it
            // reads again. ShiftLeftSelectCommand and ShiftRightSelectCommand below work the same
            // way.
            set
            {
                this._resetVolumeCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets the shift + left key select command.
        /// </summary>
        /// <value>The shift + left key select command.</value>
        public ModelCommand ShiftLeftSelectCommand
        {
            get
            {
                return this._shiftLeftSelectCommand;
            }

            set
            {
                this._shiftLeftSelectCommand = value;
            }
        }

        /// <summary>
        /// Gets or sets the shift + right key select command.
        /// </summary>
        /// <value>The shift + right key select command.</value>
        public ModelCommand ShiftRightSelectCommand
        {
            get
            {
                return this._shiftRightSelectCommand;
            }

            set
            {
                this._shiftRightSelectCommand = value;
            }
        }

        /// <summary>
        /// Sets All Tracks Size Command
        /// </summary>
        public ModelCommand SetAllTracksSizeCommand
        {
            get
            {
                return this._setAllTracksSizeCommand;
            }
        }

        /// <summary>
        /// Insert first track commad.
        /// </summary>
        public ModelCommand InsertFirstTrackCommand
        {
            get
            {
                return this._insertFirstTrackCommand;
            }
        }
        #region Mark command
        public ModelCommand ResetMarkInOutCommand
        {
            // The mark commands are readonly fields assigned once in the constructor, so these
            // getters return the same instances for the model's lifetime.
            get { return this._resetMarkInOutCommand; }
        }

        public ModelCommand ResetMarkInCommand
        {
            get { return this._resetMarkInCommand; }
        }

        public ModelCommand ResetMarkOutCommand
        {
            get { return this._resetMarkOutCommand; }
        }

        public ModelCommand SetMarkOutCommand
        {
            get { return this._setMarkOutCommand; }
        }

        public ModelCommand SetMarkInCommand
        {
            get { return this._setMarkInCommand; }
        }

        public ModelCommand SetMarkOutByDialogCommand
        {
            get { return this._setMarkOutByDialogCommand; }
        }

        public ModelCommand SetMarkInByDialogCommand
        {
            get { return this._setMarkInByDialogCommand; }
        }
        #endregion
        #endregion

        #region Insert

        public bool IsInsertMode
        {
            get
            {
                return this._isInsertMode;
            }
            set
            {
                // Change-only. IsMarkInOutInEditMode reads _isInsertMode, so it is raised here,
                // and IsInsertAllowed and IsTrimModeAllowed are raised alongside it so their
                // bindings re-read too.
                if (value != this._isInsertMode)
                {
                    this._isInsertMode = value;
                    this.OnPropertyChanged("IsInsertMode");
                    this.OnPropertyChanged("IsInsertAllowed");
                    this.OnPropertyChanged("IsTrimModeAllowed");
                    this.OnPropertyChanged("IsMarkInOutInEditMode");
                }
            }
        }

        public bool IsControlDown()
        {
            // Reads live key state through the player's message dispatcher, so TimelinePlayer must
            // be set; either the left or the right Ctrl key counts.
            return this.TimelinePlayer.MessageDispatcher.IsKeyDown(Key.LeftCtrl) || this.TimelinePlayer.MessageDispatcher.IsKeyDown(Key.RightCtrl);
        }

        public bool IsShiftDown()
        {
            // Same check as IsControlDown, for either Shift key.
            return this.TimelinePlayer.MessageDispatcher.IsKeyDown(Key.LeftShift) || this.TimelinePlayer.MessageDispatcher.IsKeyDown(Key.RightShift);
        }

        public bool EpicEditorMoveHasActivated()
        { 
            // Offers two synthetic key-down messages, a Right-arrow one and an LKeyDown one built
            // with the value 70 and a zero handle, to each EpicGlobalKeyDownEvent subscriber. The
            // || evaluates left to right, so the Right-arrow message is offered only when a
            // subscriber refuses the first. The first subscriber to accept either message makes
            // the result true; other subscriber types are skipped, and the result is false when
            // none accepts.
            IKeyDownMessageArgs keyDownArgs = new KeyDownMessageArgs(Key.Right);
            ILKeyDownMessageArgs leftKeyDownArgs= new LKeyDownMessageArgsClass(70, IntPtr.Zero);
            foreach (var item in this.TimelinePlayer.MessageDispatcher.SubscriberList)
            {
                if (item is EpicEditorComponents.EpicGlobalKeyDownEvent)
                {
                    if ((item as EpicEditorComponents.EpicGlobalKeyDownEvent).KeyDown(leftKeyDownArgs) || (item as EpicEditorComponents.EpicGlobalKeyDownEvent).KeyDown(keyDownArgs))
                    {
                        
                        return true;
                    }
                   
                }
            }
            return false;
        }

        public Braveren.PinnacleServices.ID[] InsertedClips
        {
            get
            {
                return this._insertedClips;
            }
            set
            {
                this._insertedClips = value;
            }
        }

        public bool IsSelectedHasTransition
        {
            get
            {
                // A missing controller, selection list, track selection or clip list counts as no
                // transition rather than throwing. The scan returns on the first selected clip
                // whose ID has ObjectType.Transition.
                if (this.SelectionController == null || this.SelectionController.TrackSelection == null)
                {
                    return false;
                }

                foreach (var trackSelection in this.SelectionController.TrackSelection)
                {
                    if (trackSelection != null && trackSelection.SelectedClips != null)
                    {
                        foreach (var clipModel in trackSelection.SelectedClips)
                        {
                            if (clipModel.ID.ObjectType == ObjectType.Transition)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is resolution edit mode.
        /// Resolution edit mode is setting equal to PIP
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is resolution edit mode; otherwise, <c>false</c>.
        /// </value>
        public bool ResolutionEditMode
        {
            get
            {
                return this._resolutionEditMode;
            }
            set
            {
                // Change-only notification, like the other mode flags.
                if (this._resolutionEditMode != value)
                {
                    this._resolutionEditMode = value;
                    this.OnPropertyChanged("ResolutionEditMode");
                }
            }
        }

        public ZoomCalculator ZoomCalculator
        {
            get
            {
                return this._zoomCalculator;
            }
        }

        /// <summary>
        /// Gets or sets the track header models.
        /// </summary>
        /// <value>The track header models.</value>
        public ObservableCollection<TrackHeaderModel> TrackHeaderModels
        {
            get
            {
                return this._trackHeaderModels;
            }

            set
            {
                // Replacing the collection raises no PropertyChanged for TrackHeaderModels.
                // Instead, SelectionChangedCommand re-evaluates CanExecute, so that command must
                // exist whenever this setter runs.
                this._trackHeaderModels = value;

                this.SelectionChangedCommand.OnCanExecuteChanged();
            }
        }

        public ObservableCollection<MaskTrackHeader> MaskTrackHeaderModels
        {
            get
            {
                return this._maskTrackHeaderModels;
            }

            set
            {
                // Same pattern for the mask headers, refreshing
                // SelectedParameterTrackChangedCommand instead.
                this._maskTrackHeaderModels = value;

                this.SelectedParameterTrackChangedCommand.OnCanExecuteChanged();
            }
        }


        public IAssetDbQuery AssetDbClient
        {
            get
            {
                // Returns the query channel of the client created in the constructor, so all
                // callers share that one channel.
                return this._assetDbQuery;
            }
        }

        public bool IsShow3DTitleButton
        {
            get
            {
                return this._isShow3DTitleButton;
            }
            set
            {
                // Change-only; the constructor sets it from the registry read.
                if (value != this._isShow3DTitleButton)
                {
                    this._isShow3DTitleButton = value;
                    this.OnPropertyChanged("IsShow3DTitleButton");
                }
            }
        }

        public bool IsTrackAdded
        {
            get
            {
                return this._isTrackAdded;
            }
            set
            {
                // IsTrackAdded, IsTrackRemoved and NTrackChangedIndex are plain storage, so
                // readers get no change notification when they are written.
                this._isTrackAdded = value;
            }
        }

        public bool IsTrackRemoved
        {
            get
            {
                return this._isTrackRemoved;
            }
            set
            {
                this._isTrackRemoved = value;
            }
        }

        public int NTrackChangedIndex
        {
            get
            {
                return this._nTrackChangedIndex;
            }
            set
            {
                this._nTrackChangedIndex = value;
            }
        }

        public bool SoloModeEnabled
        {
            get
            {
                return this._soloModeEnabled;
            }
            set
            {
                // Notifies on every assignment. Only a switch to false while CanRefreshSolo is
                // true does more: each user track's Solo flag is cleared, then UpdateSoloTracks
                // runs with a new TaskCompletionSource that this setter does not wait on. Setting
                // true leaves the tracks untouched, and setting false again repeats the clearing.
                this._soloModeEnabled = value;
                this.OnPropertyChanged("SoloModeEnabled");
                if (!this._soloModeEnabled && this.CanRefreshSolo)
                {
                    TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
                    foreach (var track in this.UserTracks)
                    {
                        track.Solo = false;
                    }

                    this.UpdateSoloTracks(tcs);
                }
            }
        }

        public IPlayer TimelinePlayer
        {
            get { return this._timelinePlayer; }
            set {
                  // The field is stored before the subscription, so assigning null stores it and
                  // then throws when subscribing. Each assignment attaches TimelinePlayerChanged
                  // to the new player, and nothing here detaches it from a previous one.
                  this._timelinePlayer = value;
                  this._timelinePlayer.PropertyChanged += this.TimelinePlayerChanged;
            }
        }

        public bool MarkInState
        {
            get { return this._markInState; }
            set
            {
                // MarkInState and MarkOutState notify only on change; UpdateMarkInOutOnShuttling
                // reads them to decide whether to send or clear each mark.
                if (this._markInState != value)
                {
                    this._markInState = value;
                    this.OnPropertyChanged("MarkInState");
                }
            }
        }

        public bool MarkOutState
        {
            get { return this._markOutState; }
            set
            {
                if (this._markOutState != value)
                {
                    this._markOutState = value;
                    this.OnPropertyChanged("MarkOutState");
                }
            }
        }

        public MarkInsertOptionsEnum InsertAlignOption
        {
            get
            {
                return this._insertAlignOption;
            }
            set
            {
                // The early return on an equal value keeps repeated assignments of the same option
                // from notifying.
                if (this._insertAlignOption == value)
                {
                    return;
                }

                this._insertAlignOption = value;
                this.OnPropertyChanged("InsertAlignOption");
            }
        }

        public bool IsMaskFeatureEnable
        {
            get { return this._isMaskFeatureEnable; }

            set
            {
                // Stored without notification.
                this._isMaskFeatureEnable = value;
            }
        }

        public string ToolTipTrackInfo
        {
            get
            {
                return this._toolTipTrackInfo;
            }
            set
            {
                this._toolTipTrackInfo = value;
                this.OnPropertyChanged("ToolTipTrackInfo");
            }
        }

        public OnMultiCamStartWindowButtonClick StartMulticamWindowButtonClickEvent
        {
            get { return this._startMulticamWindowButtonClickEvent; }
            set
            {
                this._startMulticamWindowButtonClickEvent = value;
            }
        }

        /// <summary>
        /// Temparoray solution: Flash the markIn and markOut.
        /// </summary>
        public void UpdateMarkInOutOnShuttling()
        {
            // Both markers are sent on each call, regardless of which state changed. The mark in
            // goes out as Marker_Mark and the mark out as Marker_RippleMark, each converted with
            // ToString in the current culture; a false state sends null for that marker instead.
            if (this._markInState)
            {
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new MarkChangedForPlayerMessageArgs(eMarkerType.Marker_Mark, this._markIn.ToString()));
            }

            else
            {
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new MarkChangedForPlayerMessageArgs(eMarkerType.Marker_Mark, null));
            }

            if (this._markOutState)
            {
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new MarkChangedForPlayerMessageArgs(eMarkerType.Marker_RippleMark, this._markOut.ToString()));
            }
            else
            {
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new MarkChangedForPlayerMessageArgs(eMarkerType.Marker_RippleMark, null));
            }
        }

        public void InsertAudio(string filePath, ivid print, TrackIDListPair trackIDPair, double? clickedTime = null, bool isLock = false, GetFirstProjectBinHandler firstProjHandler = null, bool isCalledByXML = false)
        {
            // With no user tracks, nothing is created or posted and the success handler is never
            // attached.
            if (!this.UserTracks.Any())
            {
                return;
            }
            
            ividFactory factory = new ividFactoryClass();
            // The placeholder is named with a fresh GUID string, so each call's placeholder has
            // its own name. InsertAudioFileOnSuccess later sends this asset in its placeholder and
            // drop-target calls.
            ivid placeHolder = factory.CreateInstance(FactoryClsid.CLSID_QuartzPlaceHolder);
            string guid = Guid.NewGuid().ToString();
            placeHolder.put_Name(guid);

            // The message Id is the directory part of the file path; for example, \Bin\song.wav
            // gives \Bin.
            string id = Path.GetDirectoryName(filePath);

            ExternalMediaInsertMessageArgs args = new ExternalMediaInsertMessageArgs();
            
            args.IsInsertClip = true;
            args.Id = id;
            args.AssetPath = filePath;
            args.Asset = placeHolder;
            // The target tracks travel in TrackIDs, not Position, and InsertAudioFileOnSuccess
            // stops when that list is empty.
            args.Position = TimelineHitTest.TrackIndex.Invalid;
            args.IsDisplaySequenceSetting = false;
            args.Clip = print;
            args.TrackIDs = trackIDPair.TrackIndices;
            

            // Time stays unset unless a clicked time is given; InsertAudioFileOnSuccess passes
            // args.Time on in the ClipInsertion message.
            if (clickedTime != null)
            {
                args.Time = clickedTime;
            }

            args.IsLock = isLock;
            args.FirstProjHandler = firstProjHandler;
            args.IsCalledByXML = isCalledByXML;
            // Subscribed before posting, and InsertAudioFileOnSuccess unsubscribes itself first,
            // so the handler runs at most once for this message.
            args.Success += this.InsertAudioFileOnSuccess;
            if (TimelineModel.IsClipNameFollowingBin())
            {
                args.Name = Path.GetFileNameWithoutExtension(filePath);
            }
            // PostMessage is available only on the concrete MessageDispatcher; with any other
            // dispatcher type, the method returns without posting.
            var messageDispatcher = this.TimelinePlayer.MessageDispatcher as MessageDispatcher;
            if (messageDispatcher == null)
            {
                return;
            }

            messageDispatcher.PostMessage(this, args);
        }

        public void InsertFirstTrackVideo()
        {
            // Runs only for a new sequence, or when SequenceProperties is null; an existing
            // sequence returns at once.
            if (this.SequenceProperties != null && !this.SequenceProperties.IsNew)
            {
                return;
            }

            // The selected track's group is captured right after the first track is inserted, then
            // the selection is refreshed and that group is added back, so it stays selected across
            // the refresh.
            this.InsertFirstTrackCommand.Execute(null);
            TrackGroup firstVideoTrackGroup = this.SelectionController.SelectedTrack.TrackGroup;
            this.SelectionController.Refresh();
            this.SelectionController.AddTrackSelection(firstVideoTrackGroup);

            // A separate client is created and disposed by this using block, independent of the
            // model's long-lived _assetDbClient.
            using (var assetDb = new AssetDbClientLibMoveNextMethod())
            {
                var firstProjPath = Utility.GetFirstMasterBinProjPath();
                firstProjPath = firstProjPath.PadAndEscapePath();

                // The first master bin project path is padded and escaped before the unfiltered
                // listing, and the first record whose RelativeLocation contains \Video\ is used.
                var containerRecords = assetDb.Channel.GetContainerContentsUnFiltered(firstProjPath);
                DbFileRecord firstVideoRecord = null;
                if (containerRecords != null && containerRecords.Any())
                {
                    firstVideoRecord = containerRecords.FirstOrDefault(o => o.RelativeLocation.Contains(@"\Video\"));
                }

                if (firstVideoRecord != null)
                {
                    // The container name is the directory of the found video record with its last
                    // path segment removed. Remove throws if no backslash remains after trimming.
                    string containerName = GlobalFunction.GetDirectoryName(firstVideoRecord.RelativeLocation).Trim(System.IO.Path.DirectorySeparatorChar);
                    containerName = containerName.Remove(containerName.LastIndexOf(@"\"));

                    // If the trimmed container name is A\B, id becomes **Container**A\B\, and path
                    // appends *.Video*, the record's RelativeLocation and a trailing backslash.
                    // Utility.ConvertIdToAssetPath turns that into the file path used for both
                    // InsertVideo and InsertThumbnail.
                    string id = "**Container**" + containerName + @"\";
                    string path = id + "*.Video*" + firstVideoRecord.RelativeLocation + @"\";

                    string filePath = Utility.ConvertIdToAssetPath(path);
                    this.InsertVideo(filePath, true);
                    this.InsertThumbnail(filePath);
                }
                else
                {
                    var stripped = firstProjPath.Trim(System.IO.Path.DirectorySeparatorChar);
                    var index = stripped.LastIndexOf(@"\");
                    //There will be no \"/" in the projPath if it is in root bin,should skip this case
                    if (index > 0)
                    {
                        // For \Master\Proj\, stripped is Master\Proj, index is 6 and the bin path
                        // is built from Master. The container's media path is then searched for a
                        // file of type Video, and the final path is built from stripped, the
                        // project, with a leading backslash.
                        var binPath = stripped.Remove(index).PadAndEscapePath();
                        var containerRecord = assetDb.Channel.GetProjectBinContainer(binPath);
                        if (containerRecord != null)
                        {
                            var binMediaPath = containerRecord.mediaPath;
                            var fileRecord = assetDb.Channel.GetFileNoContainerExt(binMediaPath, null, "Video", null, null, null);
                            if (fileRecord != null)
                            {
                                var path = @"\**Container**" + stripped + @"\*.Video*" + fileRecord.RelativeLocation + @"\";
                                string filePath = Utility.ConvertIdToAssetPath(path);

                                this.InsertVideo(filePath, true);
                                this.InsertThumbnail(filePath);
                            }
                        }
                    }
                }
            }
        }

        private static bool IsClipNameFollowingBin()
        {
            // Reads the global clip-name setting on each call, so a change takes effect at the
            // next insert.
            return GlobalSettings.ClipNameSetting == ClipNameSetting.FollowBin;
        }

        /// <summary>
        /// Gets first master bin from current project.
        /// </summary>
        /// <param name="projectBin">
        /// The project Bin.
        /// </param>
        /// <returns></returns>
        private static string GetFirstMasterBin(string projectBin)
        {
            // For example, \Master\Proj gives \Master. A path with no backslash gives \, while a
            // path with only a leading backslash, such as \Proj, finds index 0 and gives an empty
            // string.
            var indexOfLastSlash = projectBin.LastIndexOf(@"\");
            
            if (indexOfLastSlash < 0)
            {
                return @"\";
            }
            return projectBin.Substring(0, indexOfLastSlash);
        }

        /// <summary>
        /// Inserts the audio file on success.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="guid">The Unique Guid.</param>
        private void InsertAudioFileOnSuccess(object sender, string guid)
        {
            // Success is expected to be raised with the message args as its sender; any other
            // sender is ignored.
            var args = sender as ExternalMediaInsertMessageArgs;
            if (args == null)
            {
                return;
            }

            // Unsubscribing first means a later raise of Success on the same args does nothing.
            // With no target track IDs, the method stops right after this.
            args.Success -= this.InsertAudioFileOnSuccess;
            
            if (args.TrackIDs.Count < 1)
            {
                return;
            }
            
            // Default thumbnail duration, written in the value-and-scale form that CurClipDuration
            // also uses (seconds times 1000 over 1000); here it is 2 over 1, which is two seconds.
            MTime defaultThumbnailDuration = new MTimeClass();
            defaultThumbnailDuration.SetValue(2, 1);

            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            // These tasks are started and never awaited, so their order relative to each other and
            // to the code below is not fixed. The placeholder asset is announced twice: once
            // plainly, and once more with isFollowingBin set when clip names follow the bin.
            Task.Factory.StartNew(() => this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new CalculateResolutionMessageArgs(GlobalSettings.OutputVideoResolution.Width, GlobalSettings.OutputVideoResolution.Height)));
            Task.Factory.StartNew(() => this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new CatchPlaceHolderMessageArgs(args.Asset)));
            Task.Factory.StartNew(() =>
            {
                if (TimelineModel.IsClipNameFollowingBin())
                {
                    this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new CatchPlaceHolderMessageArgs(args.Asset, isFollowingBin: true));
                }
                else
                {
                    this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new CatchPlaceHolderMessageArgs(args.Asset));
                }
            });

            Task.Factory.StartNew(() =>
            {
                // The tab index is the position in UserTracks of the first track whose TrackIndex
                // equals the first target ID; if TrackIDs[0] is 7 and that is the third user
                // track, "2" is sent. First throws when no track matches, and the exception stays
                // inside this unawaited task.
                var trackGroup = this.UserTracks.IndexOf(this.UserTracks.First(t => t.TrackIndex == args.TrackIDs[0])).ToString();
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new TabIndexMessageArgs(trackGroup));
            });

            iless lessLib = new ilessClass();

            // The action imports the clip content and, when a name is needed and a project handler
            // is given, resolves a container path into tcs. This method only hands it to the
            // drop-target calls in the switch below and never calls it itself.
            Action action = () =>
            {
                ivideo video = this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ContentImportMessageArgs(args.Clip, args.InPoint, args.OutPoint, args.Duration, args.Locked, args.Position, defaultThumbnailDuration)) as ivideo;

                if (args.NeedName && args.FirstProjHandler != null)
                {
                    // Finds subscribers that implement IGetFirstProject, with a case-insensitive
                    // interface lookup by name, then picks the one whose firstProjectHandler is
                    // the handler carried by the message.
                    var bins = from item in this.TimelinePlayer.MessageDispatcher.SubscriberList
                                    where item.GetType().GetInterface("IGetFirstProject", true) != null
                                    select item as IGetFirstProject;


                    var proj = bins.FirstOrDefault(item => item.firstProjectHandler == args.FirstProjHandler);
                    if (proj != null && proj.proj != null)
                    {
                        var tracks = video as itracks;
                        if (tracks != null)
                        { 
                            DbFileRecord record;
                            var trackCount = tracks.GetTrackCount();
                            var project = this.TimelinePlayer.FromJohanssonType(this.TimelinePlayer.Options.FrameRate) as IProject;
                            if (trackCount > 0)
                            {
                                if (project != null)
                                {
                                    string containerPath = null;
                                    int i;
                                    // Walks the imported video's tracks in order and stops at the
                                    // first VividTrack of audio type; other object types and
                                    // non-audio tracks are skipped.
                                    for (i = 0; i < trackCount; ++i)
                                    {
                                        int TrackId = 0;
                                        tracks.GetTrackByIndex(i, out TrackId);
                                        ID trackId = project.GetIDByIndex(TrackId);

                                        if (trackId.ObjectType != ObjectType.VividTrack)
                                        {
                                            continue;
                                        }

                                        IVividTrack vividTrack = project.GetTrack(trackId) as IVividTrack;
                                        if (vividTrack != null && vividTrack.TrackType == TrackType.Audio)
                                        {
                                            record = vividTrack.AssetDBRecord;
                                        }
                                        else
                                        {
                                            continue;
                                        }

                                        // With FreeformData, the path is a backslash plus
                                        // FreeformData trimmed of separators, and
                                        // GetLatestAssetPath looks for a current location when
                                        // IsPlaceHolder rejects it. Without FreeformData, the path
                                        // is two backslashes plus the file name without extension,
                                        // so song.wav gives \\song.
                                        if (record.FreeformData != null)
                                        {
                                            containerPath = @"\" + record.FreeformData.Trim(GlobalConstants.SEPARATOR_CHAR);
                                            Console.WriteLine(containerPath);
                                            if (!this.IsPlaceHolder(containerPath))
                                            {
                                                containerPath = this.GetLatestAssetPath(containerPath);
                                            }
                                        }
                                        else
                                        {
                                            string filename = Path.GetFileNameWithoutExtension(record.RelativeLocation);
                                            containerPath = @"\\" + filename;
                                        }

                                        break;
                                    }

                                    // containerPath stays null when no audio vivid track is found,
                                    // and that null becomes the result.
                                    tcs.SetResult(containerPath);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no name needed, or no project handler, the result is set to null at
                    // once.
                    tcs.SetResult(null);
                }
            };

            // NewAudioClip opens a sequence built from a drop target for the placeholder asset,
            // AudioTrimSet builds a trim drop target, and AudioTrim sends the import directly
            // without the action. Any other option imports nothing here.
            switch (args.InsertOption)
            {
                case XlessInsertOption.NewAudioClip:
                    {
                        this.TimelinePlayer.OpenSequence(
								(ivid)lessLib.InsertDropTarget((X_RTFxWrapperCSLib.ivid)args.Asset, action));
                    }

                    break;

                case XlessInsertOption.AudioTrimSet:
                    {
                        lessLib.CreateTrimDropTarget((X_RTFxWrapperCSLib.ivid)args.Asset, action);
                    }
                    break;

                case XlessInsertOption.AudioTrim:
                    {
                        this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ContentImportMessageArgs(args.Asset, args.InPoint, args.OutPoint, args.Duration, args.Locked, args.Position, defaultThumbnailDuration));
                    }

                    break;
            }

            double time = -1.0;
            if (args.Time != null)
            {
                time = args.Time.Value;
            }

            Task<double> task = Task<double>.Factory.StartNew(() =>
            {
                // The mark-in-out changed flag is switched off for the insertion. task.Result
                // blocks the calling thread until the insertion message returns, and a null reply
                // becomes 0.0. The mask insert mode is added only when isMaskClipInsert is set and
                // maskInsertMode is not null.
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ChangeMarkInOutChangedFlagMessageArgs(false));
                if (!isMaskClipInsert || maskInsertMode == null)
                {
                    return (double?)this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ClipInsertionMessageArgs(guid, args.Time,args.Gap,MediaType.Audio, XlessInsertOption.NewAudioClip, false, position: args.Position)) ?? 0.0;
                }
                return (double?)this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ClipInsertionMessageArgs(guid, args.Time, args.Gap, MediaType.Audio, XlessInsertOption.NewAudioClip, false, position: args.Position, maskInsertMode: maskInsertMode)) ?? 0.0;
            });

            time = task.Result;
            
            // Started only after task.Result has returned, so the flag is switched back on after
            // the insertion message has completed.
            Task.Factory.StartNew(() =>  this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new ChangeMarkInOutChangedFlagMessageArgs(true)));

            // Announces completion with the same project handler, setting IsNameHandled when clip
            // names follow the bin.
            Task.Factory.StartNew(() =>
            {
                ExternalMediaInsertCompletedMessageArgs msgArgs = new ExternalMediaInsertCompletedMessageArgs();
                msgArgs.FirstProjHandler = args.FirstProjHandler;
                if (IsClipNameFollowingBin())
                {
                    msgArgs.IsNameHandled = true;
                }
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(msgArgs);
            });
            


           
            // A mark is sent at the inserted time only when the insertion returned a positive time
            // and isUseMarkInInsert is set; the 0.0 from a null reply sends nothing.
            if (time > 0 && isUseMarkInInsert)
            {
                this.TimelinePlayer.MessageDispatcher.SendMessageToSubs(new MarkChangedForPlayerMessageArgs(eMarkerType.Marker_Mark, time.ToString()));
            }

            IMediaTypes clipInsertedClip = null;
            // The inserted clip is looked up through the sender's player: the current clip first,
            // then the first Video clip as a fallback, and then its ID is mapped to a clip model.
            // The FindClipAsset result is only written to the console.
            var player = args.Sender as IPlayer;

            if (player != null)
            {
                var asset = player.MessageDispatcher.SendMessageToSubs(new FindClipAssetMessageArgs("Video", 1)) as iclip;
                if (asset != null)
                {
                    Console.WriteLine(asset.GetName());
                }

                var clip = player.MessageDispatcher.SendMessageToSubs(new GetClipMessageArgs()) as iclip;

                if (clip == null)
                {
                    clip = player.MessageDispatcher.SendMessageToSubs(new FindClipMessageArgs("Video", 1)) as iclip;
                }
                if (clip != null)
                {
                    var clipId = player.MessageDispatcher.SendMessageToSubs(new GetIdMessageArgs(clip)) as ID;
                    if (clipId != null)
                    {
                        clipInsertedClip = TimelineInsertCommandHelper.GetClipModel(clipId);
                    }
                }
            }

            if (clipInsertedClip != null)
            {
                // InsertedClips is replaced only when a clip model was found; otherwise it keeps
                // its previous value.
                this.InsertedClips = new ID[1] { clipInsertedClip.ID };
            }
            var messageDispatcher = this.TimelinePlayer.MessageDispatcher as MessageDispatcher;
            if (messageDispatcher != null)
            {
                // A refresh is posted after the insert, and ClipInserted is raised with 1 whether
                // or not a clip model was found.
                messageDispatcher.PostMessage(this, new RefreshMessageArgs());
            }

            if (this.ClipInserted != null)
            {
                this.ClipInserted(this, new ClipInsertedEventArgs(1));
            }
        }

        public double CurClipDuration
        {
            // The getter reads seconds from the stored MTime. The setter stores value * 1000 over
            // 1000, truncated toward zero: 2.5 becomes 2500/1000, and 1.2345 becomes 1234/1000,
            // which reads back as 1.234.
            get { return this._curClipDuration.GetTime().seconds; }
            set {
                    this._curClipDuration = new MTimeClass();
                    this._curClipDuration.SetValue((long)(value * 1000.0), 1000);
                }
        }

        //if the path has updated the index might be different and DB3 is not updated, so here we search the DB by track relative
        //path fetch the new asset path first then update the asset.
        private string GetLatestAssetPath(string oldPath)
        {
            // The first pass finds the root-listing record whose location, trimmed and prefixed
            // with a backslash, equals oldPath ignoring case. With no match, oldPath is returned
            // unchanged.
            var records = this._assetDbQuery.GetContainerContentsUnFiltered(@"\");
            var record = records.FirstOrDefault(r => r != null && r.RelativeLocation != null && (@"\" + r.RelativeLocation.Trim(GlobalConstants.SEPARATOR_CHAR)).Equals(oldPath, StringComparison.OrdinalIgnoreCase));

            if (record == null)
            {
                return oldPath;
            }

            var newRecordFileType = record.FileType;

            // binPath is the directory of oldPath plus one separator. When that is only the
            // separator, meaning oldPath has no directory part, the root is queried with an empty
            // bin path. An empty listing is retried once with a second separator appended.
            var binPath = Path.GetDirectoryName(oldPath) + GlobalConstants.SEPARATOR_CHAR;
            if (GlobalConstants.SEPARATOR_STRING == binPath)
            {
                binPath = @"";
            }
            var fileName = GlobalConstants.SEPARATOR_CHAR + Path.GetFileName(oldPath);

            var list = this._assetDbQuery.GetContainerContentsUnFiltered(binPath);

            if (list != null && list.Length == 0)
            {
                binPath += GlobalConstants.SEPARATOR_CHAR;
                list = this._assetDbQuery.GetContainerContentsUnFiltered(binPath);
            }

            // Candidates must match the file name (case-insensitive, separators trimmed), must not
            // be deleted, and must have a container flag that differs from the first record's full
            // FileType value. Of these, the first audio-only item, with HasAudio set and HasVideo
            // clear, supplies the returned path.
            var listWithSameType = from item in list
                                   where ((item.FileType & DbFile.FileTypes.IsContainer) != newRecordFileType) && string.Compare(item.RelativeLocation, fileName.Trim(GlobalConstants.SEPARATOR_CHAR), true) == 0 && item.Deleted == 0
                                   select item;

            var firstAudioOnly = from item in listWithSameType
                                 where (item.FileType & DbFile.FileTypes.HasAudio) != 0 && (item.FileType & DbFile.FileTypes.HasVideo) == 0
                                 select item;
            if (firstAudioOnly.Any())
            {
                return @"\" + firstAudioOnly.First().FullLocation.Trim(GlobalConstants.SEPARATOR_CHAR);
            }
            else
            {
                // if no audio only or container audio only record available, return empty string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks whether the given path is a placeholder.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// true is the given path refers to a valid path for a placeholder, otherwise false.
        /// </returns>
        private bool IsPlaceHolder(string path)
        {
            // True only when the path starts with the separator string and contains exactly six
            // NUL characters; a path with five or seven of them is not a placeholder.
            return path.StartsWith(GlobalConstants.SEPARATOR_STRING, StringComparison.Ordinal) && path.Count(c => c == (char)0) == 6;
        }

        private void OnSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            // The selection type, track index and position are ignored; any selection change
            // resets the track expander.
            this.ResetTrackExpander();
        }
        #region APIs Implementation

        public WPFLayoutToolkit.LayoutSplitter.LinkedResizingControl linkedResizingControl { set; get; }

        private DbFileRecord _placeHolderRecord;

        public bool IsMarkInOutInEditMode
        {
            get
            {
                // Derived, with no field of its own: true when mark-in-out mode is on and either
                // insert mode or mark-in-out edit is on. For example, mode on, insert off and edit
                // on gives true. The IsInsertMode and IsMarkInOutEdit setters raise it.
                return this._isMarkInOutMode && (this._isInsertMode || this._isMarkInOutEdit);
            }
        }

        public bool IsMarkInOutEdit
        {
            get
            {
                return this._isMarkInOutEdit;
            }
            set
            {
                // Change-only, and it also raises the derived IsMarkInOutInEditMode, which reads
                // this field.
                if (value != this._isMarkInOutEdit)
                {
                    this._isMarkInOutEdit = value;
                    this.OnPropertyChanged("IsMarkInOutEdit");
                    this.OnPropertyChanged("IsMarkInOutInEditMode");
                }
            }
        }

        public bool SkipRefreshMarkInOut;

        /// <summary>
        /// Re-entry guard used while LeaveTrimMode clears IsTrimModeAllowed.
        /// </summary>
        private bool _isLeavingTrimMode;

        public void CancelAndLeaveTrimMode()
        {
            // Returns at once while a LeaveTrimMode call is in progress, so a cancel reached from
            // inside the IsTrimModeAllowed setter does not clear it a second time. Otherwise it
            // clears the flag without raising the guard.
            if (this._isLeavingTrimMode)
            {
                return;
            }

            this.IsTrimModeAllowed = false;
        }

        public void LeaveTrimMode()
        {
            if (this._isLeavingTrimMode)
            {
                return;
            }

            // The guard is raised around the assignment, so nested calls to either method return
            // early. It is reset only after the setter returns normally; an exception there leaves
            // it set, and both methods then return early.
            this._isLeavingTrimMode = true;
            this.IsTrimModeAllowed = false;
            this._isLeavingTrimMode = false;
        }

        public bool IsAudioDuckingMode
        {
            get
            {
                return this._isAudioDuckingMode;
            }
            set
            {
                // Writes first and notifies only if the value changed; IsVolumeKeyFrameMode below
                // follows the same order.
                bool old = this._isAudioDuckingMode;

                this._isAudioDuckingMode = value;
                if (old != value)
                {
                    this.OnPropertyChanged("IsAudioDuckingMode");
                }
            }
        }

        public bool IsVolumeKeyFrameMode
        {
            get
            {
                return this._isVolumeKeyFrameMode;
            }
            set
            {
                bool old = this._isVolumeKeyFrameMode;
                this._isVolumeKeyFrameMode = value;

                if (old != value)
                {
                    this.OnPropertyChanged("IsVolumeKeyFrameMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TimelineModel"/> is audio scrubbing when scrubbing audio track.
        /// </summary>
        /// <value>
        ///   <c>true</c> if audio scrubbing; otherwise, <c>false</c>.
        /// </value>
        public bool IsAudioScrubbing
        {
            get
            {
                return this._isAudioScrubbing;
            }
            set
            {
                if (this._isAudioScrubbing != value)
                {
                    // Change-only notification.
                    this._isAudioScrubbing = value;
                    this.OnPropertyChanged("IsAudioScrubbing");
                }
            }
        }

        /// <summary>
        /// Gets the toggle audio scrubbing command.
        /// </summary>
        /// <value>
        /// The toggle audio Srubbing command.
        /// </value>
        public ModelCommand AudioScrubbingToggleCommand
        {
            get
            {
                return this._audioScrubbingToggleCommand;
            }
        }

        public GetMarkInMarkOutEventHandler GetMarkInMarkOut
        {
            get
            {
                return this._getMarkInMarkOut;
            }
            set
            {
                this._getMarkInMarkOut = value;
            }
        }
        public Template StageTemplate { get; set; }


        private Dictionary<int, float[]> _peakList;

        // Use this property to identify if Audio Panner is opened.
        // this variable is initialized with false when one timeline model is instantiated.
        // IsSurroundPanelActivated will trigger property changed event and allow synchronization for state of mutiple tracks Surround Audio Panner.
        private bool _isSurroundPanelActivated = false;

        // Use this variable to identify track index of current Surround Audio Panner at editing.
        private uint _surroundPanelTrackIndex;

        // Surround Audio data structure shared
        private Braveren.NGStudio.Api.ISurroundTrackData _surroundTrackData;

        private bool _isStorylineActive;

        private TimelineFeatures _features;

        private TimelineEditModes _timelineEditModes;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TimelineModel"/> is autoscrolling.
        /// </summary>
        /// <value>
        ///   <c>true</c> if autoscrolling; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoScrolling
        {
            get
            {
                return this._isAutoScrolling;
            }
            set
            {
                if (this._isAutoScrolling != value)
                {
                    // Change-only notification.
                    this._isAutoScrolling = value;
                    this.OnPropertyChanged("IsAutoScrolling");
                }
            }
        }


        public TimelineInsertMenuItemHandler QueryTimelineInsertMenuItem
        {
            get
            {
                return this._queryTimelineInsertMenuItem;
            }
            set
            {
                this._queryTimelineInsertMenuItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the volume changed event.
        /// </summary>
        public EventHandler<VolumeChangedEventArgs> VolumeChangedScroll { get; set; }

        public double PreSimulateVolume
        {
            get
            {
                return this._preSimulateVolume;
            }

            set
            {
                // Change-only, with an exact double comparison, so any different value, however
                // small the difference, notifies.
                if (this._preSimulateVolume != value)
                {
                    this._preSimulateVolume = value;
                    this.OnPropertyChanged("PreSimulateVolume");
                }
            }
        }

        public bool IsMultiCamEditWindow
        {
            get { return this._isMultiCamEditWindow; }

            set
            {
                // Stored without notification, so views bound to it do not update on assignment;
                // PreviewContentControlModel below behaves the same.
                this._isMultiCamEditWindow = value;
            }
        }
        public IEditorCanvasContentControlModel PreviewContentControlModel
        {
            get { return this._previewContentControlModel; }

            set
            {
                this._previewContentControlModel = value;
            }
        }

        #endregion
    }
}
