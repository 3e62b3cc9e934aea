using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Runtime.InteropServices;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The TrimEditorModel provides the preview & transport model of the opened 
    /// trim view of the timeline. The underlying backend (media player, etc.) for 
    /// this model depends on the currently set smart tool mode.
    /// Should be used in cooperation with the TimelineEditorModel available in TimelineEditorComponent.dll.
    /// </summary>
    internal sealed class TrimEditorModel : Model, ITrimEditorModelInternal
    {
        private ITrimPreviewModel _timelinePreviewModel;
        private ITrimEditorTransportModel _trimEditorTransportModel;
        private IDocument _document;
        private ISequence _sequence;
        private uint _referenceDocVersion;
        private Dispatcher _uiDispatcher;
        private bool _isClosed;
        private readonly ModelCommand _switchToLeftTrimPointCommand;
        private readonly ModelCommand _switchToRightTrimPointCommand;

        /// <summary>
        /// The preview model for the left trim point/trim monitor
        /// </summary>
        public ITrimPreviewModel LeftPreviewModel
        {
            get { return _leftPreviewModel; }
            private set 
            {
                if (_leftPreviewModel != null)
                {
                    _leftPreviewModel.PropertyChanged -= OnChildPreviewModelPropertyChanged;
                }

                _leftPreviewModel = value;
                
                if (_leftPreviewModel != null)
                {
                    _leftPreviewModel.PropertyChanged += OnChildPreviewModelPropertyChanged;
                }
                
                OnPropertyChanged("LeftPreviewModel");
            }
        }

        private ITrimPreviewModel _leftPreviewModel;


        /// <summary>
        /// The preview model for the right trim point/trim monitor
        /// </summary>
        public ITrimPreviewModel RightPreviewModel 
        {
            get { return _rightPreviewModel; }
            private set 
            {
                if (_rightPreviewModel != null)
                {
                    _rightPreviewModel.PropertyChanged -= OnChildPreviewModelPropertyChanged;
                }

                _rightPreviewModel = value;

                if (_rightPreviewModel != null)
                {
                    _rightPreviewModel.PropertyChanged += OnChildPreviewModelPropertyChanged;
                }

                OnPropertyChanged("RightPreviewModel");
            }
        }

        private ITrimPreviewModel _rightPreviewModel;


        /// <summary>
        /// Event handler to be called when the set trim point command is executed.
        /// The left trim point is set as default.
        /// </summary>
        public EventHandler<SetTrimPointEventArgs> OnSetTrimPoint
        {
            private get;
            set;
        }

        /// <summary>
        /// Event handler to be called when the trimming step command is executed.
        /// </summary>
        public EventHandler<DoTrimEventArgs> OnDoTrim
        {
            private get;
            set;
        }

        public event ClipPropertyChangedEventHandler ClipPropertyChanged;

        public TrimEditorModel()
        {
            // Starting closed keeps the preview and solo setters from touching players before a
            // document is attached.
            IsClosed = true; // We are closed by default

            LeftPreviewModel = new TrimPreviewModel();
            AddNestedModel(LeftPreviewModel);

            RightPreviewModel = new TrimPreviewModel();
            AddNestedModel(RightPreviewModel);

            _trimEditorTransportModel = new TrimEditorTransportModel();

            _trimEditorTransportModel.OnStartPlayback += OnTransportModelStartPlayback;

            _trimEditorTransportModel.PropertyChanged += OnTrimEditorTransportModelPropertyChanged;

            // Initialize commands for code behind, but are not visible/accessible as commands directly
            _switchToLeftTrimPointCommand = new ModelCommand(ExecuteSwitchToLeftTrimPoint);
            _switchToRightTrimPointCommand = new ModelCommand(ExecuteSwitchToRightTrimPoint);

            // Unassigned makes Position fall back to the active model's position until a trim
            // position has been computed.
            _trimMonitorPosition = MTime.Unassigned;

            // Set at least an initial value to prevent errors while committing the trim preview
            TimelinePreviewModel = LeftPreviewModel;
            
            IsSoloMode = false;
        }

        /// <summary>
        /// Shutdown the object
        /// </summary>
        public override bool Shutdown()
        {
            // Unload runs only while a document is attached; it also clears the document
            // subscription before the transport is shut down.
            if (IsClosed == false)
            {
                Unload();
            }

            // The start-playback handler stays attached; only the property change handler is
            // removed before the transport is shut down and dropped.
            _trimEditorTransportModel.PropertyChanged -= OnTrimEditorTransportModelPropertyChanged;

            _trimEditorTransportModel.Shutdown();
            _trimEditorTransportModel = null;

            // Setting null detaches the child property change handlers through the property
            // setters.
            LeftPreviewModel = null;
            RightPreviewModel = null;

            return base.Shutdown();
        }

        public string Description
        {
            get { return "TrimEditorModel"; }
        }

        #region Event Handlers

        /// <summary>
        /// Callback for when the transport model starts playback, update the preview model to reflect
        /// that the control is in timeline preview mode.
        /// </summary>
        /// <returns></returns>
        private bool OnTransportModelStartPlayback()
        {
            IsTimelinePreviewMode = true;

            return true;
        }
        
        /// <summary>
        /// Handles the property changed event of the nested ITrimEditorTransportModel.
        /// </summary>
        private void OnTrimEditorTransportModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PlaybackDisplayMode":
                    OnPropertyChanged("IsHardwareModeActive");
                    break;
            }
        }

        /// <summary>
        /// Forwards the property changes of the nested preview models and leaves the timeline
        /// preview mode when playback stops.
        /// </summary>
        private void OnChildPreviewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every child property change is re-raised under the same name, because most
            // properties here read through to the active child model.
            OnPropertyChanged(e.PropertyName);

            switch (e.PropertyName)
            {
                case "IsPlaying":
                    // Stopping playback on either monitor drops timeline preview mode, so the trim
                    // position is shown again.
                    if (!IsPlaying)
                    {
                        IsTimelinePreviewMode = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Update the trim transport model to use the base player, timeline preview model and update its position
        /// </summary>
        private void UpdateTrimTransportModel()
        {
            // The transport is rebound only when the active model has a player; otherwise it keeps
            // its previous player.
            if (_timelinePreviewModel.Player != null)
            {
                _trimEditorTransportModel.SetPlayer(_timelinePreviewModel.Player,
                    _timelinePreviewModel.M_Transport.IsPlayable, 
                    _timelinePreviewModel.Position);

                OnPropertyChanged("M_Transport");
                OnPropertyChanged("IsHardwareModeActive");
            }
        }

        #endregion

        #region Preview and Transport Models

        /// <summary>
        /// Is the document, etc closed or not
        /// </summary>
        private bool IsClosed
        {
            get { return _isClosed; }
            set { _isClosed = value; }
        }

        /// <summary>
        /// The timeline preview model, based on the smart tool currently in use, will alternate 
        /// between LeftPreviewModel and RightPreviewModel.
        /// </summary>
        private ITrimPreviewModel TimelinePreviewModel
        {
            get { return _timelinePreviewModel; }
            set
            {
                // Rebinding happens only on an actual change of model, so repeated assignments of
                // the same side do not reset the transport.
                if (_timelinePreviewModel != value)
                {
                    _timelinePreviewModel = value;

                    UpdateTrimTransportModel();

                    OnPropertyChanged("M_Player");
                }
            }
        }

        /// <summary>
        /// Set the current soloed object. This will alter the video frame & waveform forms being displayed. Can be null to 
        /// specify that no track object should be soloed.
        /// </summary>
        /// <param name="sequence">The sequence</param>
        /// <param name="track">The track</param>
        /// <param name="firstSeekPos">Position to first seek (Can be MTime.Unassigned)</param>
        /// <param name="videoFormat">Invalid video format means no change, otherwise is top override the current video format</param>
        /// <param name="display3D">Whether 3D display is on or off</param>
        /// <param name="isMaskObjectPreviewMode">Whether it is in Mask Object Preview Mode</param>
        /// <param name="isShowWholeObject">Whether it is to show whole object</param>
        /// <param name="isMaskObjectSemiTransparent">Whether to show ROI as semitransparent mask Object</param>
        /// <param name="forceNew">Force a connection to a new render chain</param>
        public void SetTrack(ISequence sequence, ITrack track, MTime firstSeekPos, VideoFormat videoFormat, bool display3D, 
            bool isMaskObjectPreviewMode, bool isShowWholeObject, bool isMaskObjectSemiTransparent, bool forceNew)
        {
        }

        /// <summary>
        /// Whether the timeline preview mode should be on, will automatically set the relevant opened trim
        /// preview model as the M_Player property to the binding clients
        /// </summary>
        public bool IsTimelinePreviewMode
        {
            get { return _isTimelinePreviewMode; }
            set
            {
                if (_isTimelinePreviewMode != value)
                {
                    _isTimelinePreviewMode = value;

                    OnPropertyChanged("IsTimelinePreviewMode");
                    // IsSoloMode depends on this flag, so bindings must be told it may have
                    // changed too.
                    OnPropertyChanged("IsSoloMode");

                    // The change notifications above are raised even while closed, but the players
                    // are reconfigured only when a document is attached.
                    if (IsClosed == true)
                    {
                        return;
                    }

                    #region Update timeline preview settings
                    // Entering preview mode makes the player seek the unmodified timeline and
                    // clears any solo, so playback shows the plain sequence rather than the trim
                    // window.
                    if (_isTimelinePreviewMode)
                    {
                        // Disable soloing and make the player seek the trim monitor unmodified (not the trim window)
                        TimelinePreviewModel.Player.SeekMonitor = eSeekMonitor.SEEK_MONITOR_UNMODIFIED;
                        TimelinePreviewModel.Player.SetSolo(ID.InvalidId, ID.InvalidId, SoloContextMode.SOLO_CONTEXT_UNITY, false);
                    }
                    else
                    {
                        // Leaving preview restores per-side seek monitors, refreshes trim
                        // positions and solo, then seeks back to the trim monitor position. The
                        // order matters: Update recomputes the primary model and its position
                        // before the seek uses them.
                        SetSeekMonitorCore();
                        Update();
                        UpdateSoloState();

                        SeekCore(TimelinePreviewModel.TrimMonitorPosition, 0, false);
                        Position = TimelinePreviewModel.TrimMonitorPosition;
                    }
                    #endregion
                }
            }
        }
        private bool _isTimelinePreviewMode;

        /// <summary>
        /// Whether the soloed object should be previewed, this will have no effect if IsTimelinePreviewMode is true.
        /// </summary>
        public bool IsSoloMode
        {
            // Solo is reported only while not previewing the timeline; the stored flag is kept, so
            // solo comes back when preview mode ends.
            get { return (_isSoloMode && IsTimelinePreviewMode == false); }
            set
            {
                if (_isSoloMode != value)
                {
                    _isSoloMode = value;

                    OnPropertyChanged("IsSoloMode");

                    // While closed only the flag changes; players are updated on the next Activate
                    // or preview exit.
                    if (IsClosed == false)
                    {
                        Update();
                        UpdateSoloState();
                    }
                }
            }
        }
        private bool _isSoloMode;

        #endregion

        #region Trim Point & Trimming Functions

        /// <summary>
        /// Switch the currently trimmed monitor to the specified destination trim model (Left/Right preview model)
        /// </summary>
        /// <param name="sourceTrimModel">The source trim preview model</param>
        /// <param name="targetTrimModel">The target trim preview model</param>
        private void SwitchTrimPointCore(ITrimPreviewModel sourceTrimModel, ITrimPreviewModel targetTrimModel)
        {
            // Nothing to switch when not over a trim point or when rolling
            if ((sourceTrimModel.IsOverTrimPoint == false) || 
                (sourceTrimModel.TrimType == TrimType.TrimTypeRoll)) 
            {
                return;
            }

            // Update the trim point position (causing for these switches to almost always be a jump in post)
            if (OnSetTrimPoint != null)
            {
                // The target side's trim monitor position and track are handed to the subscriber,
                // which moves the trim point; this model changes no state itself.
                OnSetTrimPoint(this,
                    new SetTrimPointEventArgs(new MTime((double)targetTrimModel.TrimMonitorPosition), 
                        targetTrimModel.TrackIndex, targetTrimModel.IsOverTrimPoint));
            }
        }

        /// <summary>
        /// Switch the trim monitor to the left trim point
        ///  See CS Interface Gui_Adaptor::SwitchToLeftTrimPoint
        /// </summary>
        public ICommand SwitchToLeftTrimPointCommand
        {
            get { return _switchToLeftTrimPointCommand; }
        }  

        /// <summary>
        /// Executes the SwitchToLeftTrimPointCommand (binding code for left arrow)
        /// </summary>
        /// <param name="parameter">Unused</param>
        private void ExecuteSwitchToLeftTrimPoint(object parameter)
        {
            // The source model is checked and the target model's position is sent, so the left
            // command tests the right side and jumps to the left.
            SwitchTrimPointCore(RightPreviewModel, LeftPreviewModel);
        }

        /// <summary>
        /// Switch the trim monitor to the right trim point
        ///  See CS Interface Gui_Adaptor::SwitchToRightTrimPoint
        /// </summary>
        public ICommand SwitchToRightTrimPointCommand
        {
            get { return _switchToRightTrimPointCommand; }
        }

        /// <summary>
        /// Executes the SwitchToRightTrimPointCommand (binding code for right arrow)
        /// </summary>
        /// <param name="parameter">Unused</param>
        private void ExecuteSwitchToRightTrimPoint(object parameter)
        {
            SwitchTrimPointCore(LeftPreviewModel, RightPreviewModel);
        }

        /// <summary>
        /// Enter trim mode direct from timeline editor. Usually trigger by hot key.
        /// </summary>
        /// <param name="isLeftTrim"></param>
        /// <returns></returns>
        public bool EnterTrim(bool isLeftTrim)
        {
            BraverenStudio.leftOrRight = isLeftTrim;

            bool isOverTrimPoint = isLeftTrim ? LeftPreviewModel.IsOverTrimPoint : RightPreviewModel.IsOverTrimPoint;

            // The switch command runs only when the requested side has no trim point; it checks
            // the opposite side, so nothing happens unless that side has one.
            if (!isOverTrimPoint)
            {
                if (isLeftTrim)
                    SwitchToLeftTrimPointCommand.Execute(null);
                else
                    SwitchToRightTrimPointCommand.Execute(null);
            }

            return true;
        }

        /// <summary>
        /// Perform a trim operation
        /// See CS Interface Gui_Adaptor::TrimThisPosition
        /// </summary>
        /// <param name="framesCount">The amount to trim in frames, can be negative for left or right trim point</param>
        /// <param name="isLeftTrim">Whether to use the left (True) or right (False) trim point.</param>
        /// <param name="actionType">The relevant edit action type, e.g. kEditAction_LeftTrim, kEditAction_RightTrim etc.</param>
        public void DoTrim(int framesCount, bool isLeftTrim, EditActionType actionType)
        {
            // The position comes from the chosen side, while the frame length comes from the
            // active model's video format, which may be the other side.
            ITrimPreviewModel previewModel = (isLeftTrim) ? LeftPreviewModel : RightPreviewModel;

            if (OnDoTrim != null)
            {
                OnDoTrim(this, 
                    new DoTrimEventArgs(previewModel.TrimMonitorPosition, new MTime((double)((MTime)(double)framesCount * VideoFormat.FrameLength)), 
                                        previewModel.TrackIndex, actionType));
            }
        }

        #endregion

        #region Implementation of IGenericPreviewModel

        /// <summary>
        /// Activate the preview model enabling it to perform other operations
        /// </summary>
        public void Activate(ISequence sequence, uint referenceDocVersion)
        {
            _sequence = sequence;
            _referenceDocVersion = referenceDocVersion;

            // Each monitor's player names the other's window as its sync master, so the two
            // monitors stay in step.
            LeftPreviewModel.M_Player.SyncMasterHWnd = RightPreviewModel.M_Player.hWnd;
            RightPreviewModel.M_Player.SyncMasterHWnd = LeftPreviewModel.M_Player.hWnd;

            // Both players get a fixed overhang of one time unit.
            LeftPreviewModel.Player.FakeOverhang = new MTime(1.0);
            RightPreviewModel.Player.FakeOverhang = new MTime(1.0);

            // Seek monitors are set before Update, and the transport is rebound last so it picks
            // up the model chosen by Update.
            SetSeekMonitorCore();

            Update();
            UpdateSoloState();

            UpdateTrimTransportModel();
        }

        public Dispatcher UIDispatcher
        {
            get { return _uiDispatcher; }
            set { _uiDispatcher = value; }
        }

        public IEditorCanvasContentControlModel ContentControlModel
        {
            get { return null; }
        }

        public bool IsFloat
        {
            get { return false; }
        }

        public bool IsClipDirty
        {
            get { return TimelinePreviewModel.IsClipDirty; }
            set
            {
                LeftPreviewModel.IsClipDirty = value;
                RightPreviewModel.IsClipDirty = value;

                OnPropertyChanged("IsClipDirty");
            }
        }

        /// <summary>
        /// Whether the opened trim editors are enabled (using trim overhang) or just a pure preview of the current position
        /// </summary>
        public bool IsTrimMode
        {
            get { return LeftPreviewModel.IsTrimMode; }
            set 
            {
                // The comparison reads the left model only, so a right model left out of step is
                // corrected only when the value changes.
                if (IsTrimMode != value)
                {
                    LeftPreviewModel.IsTrimMode = value;
                    RightPreviewModel.IsTrimMode = value;

                    M_Transport.IsTrimMode = value;

                    OnPropertyChanged("IsTrimMode");
                }
            }
        }

        /// <summary>
        /// Whether one of the trim points is in focus or not. TrimEditorTransport for example uses this
        /// property to update its EnableMarkInOut property. Notifies property change.
        /// </summary>
        public bool IsFocusedTrimPoint
        {
            get { return _isFocusedTrimPoint; }
            set
            {
                if (_isFocusedTrimPoint != value)
                {
                    _isFocusedTrimPoint = value;

                    OnPropertyChanged("IsFocusedTrimPoint");
                }
            }
        }
        private bool _isFocusedTrimPoint;

        /// <summary>
        /// Whether in trim mode the frame of the currently trimmed object should be shown.
        /// Notifies property change.
        /// </summary>
        public bool ShowTrimModeFrame
        {
            get { return _showTrimModeFrame; }
            set
            {
                if (_showTrimModeFrame != value)
                {
                    _showTrimModeFrame = value;

                    OnPropertyChanged("ShowTrimModeFrame");
                }
            }
        }
        private bool _showTrimModeFrame;

        /// <summary>
        /// Whether the currently played back media is a video or not, depends on the smart tool and soloed object
        /// on the timeline and timeline preview mode also. Will be set all to all preview models
        /// </summary>
        public bool IsVideo
        {
            get { return TimelinePreviewModel.IsVideo; }
        }

        /// <summary>
        /// Wheter the currently played back media has an audio component
        /// </summary>
        public bool HasAudio
        {
            get { return TimelinePreviewModel.HasAudio; }
        }

        /// <summary>
        /// Whether the media should be previewed in video mode or not. Cannot be set when IsVideo == false.
        /// Notifies property change.
        /// </summary>
        public bool VideoMode
        {
            // Reads come from the active side while writes go to both sides, so the two stay equal
            // only when set through this model.
            get { return TimelinePreviewModel.VideoMode; }
            set 
            {
                LeftPreviewModel.VideoMode = value;
                RightPreviewModel.VideoMode = value;

                OnPropertyChanged("VideoMode");
            }
        }

        /// <summary>
        /// Whether the player is in dual-trim mode, affects its behavior in the editor
        /// after smart tool changes etc.
        /// Notifies property change.
        /// </summary>
        public bool IsDualMode
        {
            get { return _isDualMode; }
            set 
            {
                if (_isDualMode != value)
                {
                    _isDualMode = value;

                    OnPropertyChanged("IsDualMode");
                }
            }
        }
        private bool _isDualMode;

        /// <summary>
        /// The players player, that is the low-level wrapper for the Pinnacle engine Player.
        /// </summary>
        public IPlayer Player
        {
            get { return TimelinePreviewModel.Player; }
        }

        /// <summary>
        /// The clip that is currently being previewed
        /// </summary>
        public IBaseClip Clip
        {
            get { return TimelinePreviewModel.Clip; }
        }

        /// <summary>
        /// The position that will be seeked to, if SeekPlayer() is called.
        /// Only when used this way will this property return what's set, otherwise zero.
        /// </summary>
        public double WantSeekPosition
        {
            get { return TimelinePreviewModel.WantSeekPosition; }
        }

        /// <summary>
        /// Whether the media player shows a solo-in and solo-out point, if true will also
        /// make it show solo marks no the clipbar. Will be hooked up to be propagated 
        /// to both preview models.
        /// Notifies property change.
        /// </summary>
        public bool EnableMarkInOut
        {
            set 
            {
                LeftPreviewModel.EnableMarkInOut = value;
                RightPreviewModel.EnableMarkInOut = value;

                M_Transport.EnableMarkInOut = value;

                OnPropertyChanged("EnableMarkInOut");
            }
        }

        /// <summary>
        /// Whether the scrub zoom should be enabled or not. Is set to false by default, logic is applied in
        /// views binding.
        /// Notifies property change.
        /// </summary>
        public bool EnableWavePreviewScrubZoom
        {
            get { return TimelinePreviewModel.EnableWavePreviewScrubZoom; }
            set
            {
                LeftPreviewModel.EnableWavePreviewScrubZoom = value;
                RightPreviewModel.EnableWavePreviewScrubZoom = value;

                OnPropertyChanged("EnableWavePreviewScrubZoom");
            }
        }

        /// <summary>
        /// Set an external jump behavior to be applied after the regular jump command
        /// has been executed. Will be hooked up to be propagated 
        /// to both preview models.
        /// </summary>
        public ExecuteJumpDelegate OnExecuteJump
        {
            set
            {
                LeftPreviewModel.OnExecuteJump = value;
                RightPreviewModel.OnExecuteJump = value;

                M_Transport.OnExecuteJump = value;
            }
        }

        /// <summary>
        /// Triggered when the media player requests the TC for start or end of clip ("Go to start", etc commands)
        /// </summary>
        public event TransPortGetStartEndEventHandler GetStartEnd
        {
            add
            {
                LeftPreviewModel.GetStartEnd += value;
                RightPreviewModel.GetStartEnd += value;

                M_Transport.GetStartEnd += value;
            }
            remove
            {
                LeftPreviewModel.GetStartEnd -= value;
                RightPreviewModel.GetStartEnd -= value;

                M_Transport.GetStartEnd -= value;
            }
        }

        /// <summary>
        /// The playback mode determine the quality and smoothness of a playback: Quality, Best effort, Real time.
        /// Notifies property change.
        /// </summary>
        public PlaybackQuality PlaybackQualityMode
        {
            get { return TimelinePreviewModel.PlaybackQualityMode; }
            set 
            {
                LeftPreviewModel.PlaybackQualityMode = value;
                RightPreviewModel.PlaybackQualityMode = value;
                
                OnPropertyChanged("PlaybackQualityMode");
            }
        }

        /// <summary>
        /// Whether double clicking on the media player will launch quickpreview or not
        /// Notifies property change.
        /// </summary>
        public bool EnableDoubleClick
        {
            get { return TimelinePreviewModel.EnableDoubleClick; }
            set 
            {
                LeftPreviewModel.EnableDoubleClick = value;
                RightPreviewModel.EnableDoubleClick = value;
                
                OnPropertyChanged("EnableDoubleClick");
            }
        }

        /// <summary>
        /// The video format used by the preview model
        /// </summary>
        public VideoFormat VideoFormat
        {
            get { return TimelinePreviewModel.VideoFormat; }
            set 
            {
                LeftPreviewModel.VideoFormat = value;
                RightPreviewModel.VideoFormat = value;

                M_Transport.VideoFormat = value;
                
                OnPropertyChanged("VideoFormat"); 
            }
        }

        /// <summary>
        /// Waveform peaks of the audio clip currently being played back
        /// </summary>
        public float[] Peaks
        {
            get { return TimelinePreviewModel.Peaks; }
        }

        /// <summary>
        /// Suspend closing any attached player
        /// </summary>
        public void SuspendClose()
        {
            LeftPreviewModel.SuspendClose();
            RightPreviewModel.SuspendClose();
        }

        /// <summary>
        /// Placeholder, not used just yet
        /// </summary>
        public void Suspend()
        {
        }

        /// <summary>
        /// Resumes any suspended player (See SuspendClose)
        /// </summary>
        public void Resume()
        {
            LeftPreviewModel.Resume();
            RightPreviewModel.Resume();
        }

        /// <summary>
        /// Releases any document/clip/player the player might have borrowed
        /// </summary>
        public void Unload()
        {
            if (IsClosed == true)
            {
                return;
            }

            LeftPreviewModel.Unload();
            RightPreviewModel.Unload();

            // The transport must release both players before the children drop them.
            _trimEditorTransportModel.SetNestedPlayers(null, null);

            // Switching to null also marks the model closed and unsubscribes from document
            // changes.
            SwitchDocument(null);

            _uiDispatcher = null;

            _sequence = null;

            // OnDoTrim is kept, so trim steps still reach their subscriber after unload.
            OnSetTrimPoint = null;
        }

        /// <summary>
        /// Seeks to the starting point of the clip (e.g. in the audio case, it takes the mark in point into account)
        /// </summary>
        public void SetPlayerStart(MTime startPos)
        {
            LeftPreviewModel.SetPlayerStart(startPos);
            RightPreviewModel.SetPlayerStart(startPos);
        }

        /// <summary>
        /// Seeks to the ending point of the clip (e.g. in the audio case, it takes the mark out point into account)
        /// </summary>
        public void SetPlayerEnd(MTime endPos)
        {
            LeftPreviewModel.SetPlayerEnd(endPos);
            RightPreviewModel.SetPlayerEnd(endPos);
        }

        /// <summary>
        /// Do seek implementation
        /// </summary>
        ///
        private void SeekCore(MTime position, int seekId, bool bFirstSeek)
        {
            TimelinePreviewModel.Seek(position, seekId, bFirstSeek);
        }

        /// <summary>
        /// Seeks to the specified position, goes into timeline preview mode.
        /// </summary>
        /// <param name="position">The position to seek to</param>
        public void Seek(MTime position)
        {
            Seek(position, 0, false);
        }

        /// <summary>
        /// Seeks to the specified position with an seekId bypasses the internal seekId handling, goes into timeline preview mode.
        /// </summary>
        /// <param name="position">The position to seek to</param>
        /// <param name="seekId">the seekId to use when seeking.</param>
        public void Seek(MTime position, int seekId, bool bFirstSeek)
        {
            IsTimelinePreviewMode = true;

            SeekCore(position, seekId, bFirstSeek);
        }

        /// <summary>
        /// Set the seek monitor of the underlying preview model(s)
        /// </summary>
        private void SetSeekMonitorCore()
        {
            LeftPreviewModel.Player.SeekMonitor = eSeekMonitor.SEEK_MONITOR_LEFT_IN;
            RightPreviewModel.Player.SeekMonitor = eSeekMonitor.SEEK_MONITOR_RIGHT_IN;
        }

        /// <summary>
        /// Set the seek monitor of the underlying preview model(s)
        /// </summary>
        public void SetSeekMonitor(eSeekMonitor seekMonitor = eSeekMonitor.SEEK_MONITOR_UNMODIFIED)
        {
            // Currently not used
        }

        /// <summary>
        /// Changes the simulate mode of the player. The simulate mode affects how displayed timecodes should behave.
        /// </summary>
        public void SetSimulateMode(eSimulateMode simulateMode)
        {
            LeftPreviewModel.SetSimulateMode(simulateMode);
            RightPreviewModel.SetSimulateMode(simulateMode);
        }

        /// <summary>
        /// The backend used on a per-backend basis, see abstract class documentation.
        /// </summary>
        public IBasePlayerModel M_Player
        {
            get
            {
                return TimelinePreviewModel.M_Player;
            }
        }

        /// <summary>
        /// The transport/jog, etc, user control model, see abstract class documentation.
        /// </summary>
        public ITransportModel M_Transport
        {
            get { return _trimEditorTransportModel; }
        }

        /// <summary>
        /// Sets an external file by path to the player. Not used just yet in the trimming view.
        /// </summary>
        /// <param name="Filename">The path to a file</param>
        public void SetFile(string Filename)
        {
        }

        /// <summary>
        /// Associate the preview and trim monitors with a document. Load and attach the media player
        /// to the specified document.
        /// </summary>
        public void SetDocument(IDocument document)
        {
            SetDocument(document, false);
        }

        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            SetDocument(document, customPlayerInfo, false);
        }

        public void SetDocument(IDocument document, bool bCloseDocument)
        {
            SetDocument(document, null, bCloseDocument);
        }

        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument)
        {
            SetDocument(document, customPlayerInfo, bCloseDocument, MTime.Unassigned);
        }

        /// <summary>
        /// Associate the preview and trim monitors with a document. Load and attach the media player
        /// to the specified document.
        /// </summary>
        public void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument, MTime initialPos)
        {
            // A null document is treated as an unload.
            if (document == null)
            {
                Unload();
                return;
            }

            SwitchDocument(document);

            // The caller's initial position is not passed on; both monitors start unassigned and
            // get their positions from the trim points.
            LeftPreviewModel.SetDocument(document, customPlayerInfo, bCloseDocument, MTime.Unassigned);
            RightPreviewModel.SetDocument(document, customPlayerInfo, bCloseDocument, MTime.Unassigned);

            _trimEditorTransportModel.SetNestedPlayers(LeftPreviewModel.Player, RightPreviewModel.Player);
        }

        /// <summary>
        /// Make it updates attachments and connects to specified document
        /// </summary>
        /// <param name="document">The new doc</param>
        private void SwitchDocument(IDocument document)
        {
            if (_document != null)
            {
                _document.DocumentChanged -= OnDocumentChanged;
            }

            _document = document;

            // Closed means exactly no attached document; every attach or detach path goes through
            // here.
            IsClosed = _document == null;

            if (_document != null)
            {
                _document.DocumentChanged += OnDocumentChanged;
            }
        }

        /// <summary>
        /// Called when the attached document changes, make it refresh and update the UI about this
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Document changes are ignored until a UI dispatcher is set, and after Unload clears
            // it.
            if (UIDispatcher == null)
            {
                return;
            }

            // Send priority runs the refresh ahead of other queued UI work. The document captured
            // now may differ from the one attached when the call runs.
            UIDispatcher.BeginInvoke(
                DispatcherPriority.Send,
                new Action<IDocument, DocumentChangedEventArgs>(
                    OnDocumentChangedUIThread),
                _document, e);
        }

        /// <summary>
        /// Called when the attached document changes from the UI thread
        /// </summary>
        /// <param name="document">The document that changed</param>
        /// <param name="e">Event arguments</param>
        private void OnDocumentChangedUIThread(IDocument document, DocumentChangedEventArgs e)
        {
            // The document can be detached between queuing and execution, so the refresh is
            // skipped in that case.
            if (_document == null)
            {
                return;
            }

            _document.Refresh();
            Update();
        }

        /// <summary>
        /// Close any loaded/opened document and clean up
        /// </summary>
        public void CloseDocument()
        {
            LeftPreviewModel.CloseDocument();
            RightPreviewModel.CloseDocument();

            SwitchDocument(null);
        }

        /// <summary>
        /// Update based on new information or settings
        /// </summary>
        private void Update()
        {
            UpdateVideoFormat();

            // Just sets this state but do not seek
            UpdateTrimMonitors();
        }

        /// <summary>
        /// Updates the video format based on the sequence
        /// </summary>
        private void UpdateVideoFormat()
        {
            // Without a sequence the current format is kept; the format is read at time zero of
            // the sequence.
            if (_sequence == null)
            {
                return;
            }

            VideoSourceInfo info;
            _sequence.As<ISource>().GetVideoSourceInfo((MTime)0.0, out info);

            LeftPreviewModel.VideoFormat = info.VideoFormat;
            RightPreviewModel.VideoFormat = info.VideoFormat;
        }

        /// <summary>
        /// Updates the soloed track object(s) state
        /// </summary>
        private void UpdateSoloState()
        {
            SoloContextMode soloContext = (IsSoloMode) ? SoloContextMode.SOLO_CONTEXT_FULL_PREVIEW : SoloContextMode.SOLO_CONTEXT_UNITY;

            // Each side solos only its own trimmed object, with both ids the same; an invalid id
            // when there is no trim point is passed straight to the player.
            LeftPreviewModel.Player.SetSolo(LeftPreviewModel.TrimObjectId, LeftPreviewModel.TrimObjectId, soloContext, true);
            RightPreviewModel.Player.SetSolo(RightPreviewModel.TrimObjectId, RightPreviewModel.TrimObjectId, soloContext, true);
        }

        /// <summary>
        /// Sets an ITrimPreviewModel to its "fallback" value, since no trim point is available
        /// </summary>
        /// <param name="previewModel">The model to invalidate</param>
        private void InvalidatePreviewModel(ITrimPreviewModel previewModel)
        {
            previewModel.TrimmedTime = MTime.Zero;
            // UInt32.MaxValue is the same no-track marker the sequence uses for clip indices.
            previewModel.TrackIndex = UInt32.MaxValue;
            previewModel.TrimType = TrimType.TrimTypeNone;
            previewModel.TrimObjectId = ID.InvalidId;
        }

        /// <summary>
        /// Updates the underlying preview model(s) setting the trim parameters and monitor positions
        /// </summary>
        private void UpdateTrimMonitors()
        {
            // Leaving timeline preview mode here runs the preview-exit path, which itself calls
            // Update and so comes back into this method; the second call returns immediately from
            // the setter because the flag is already false.
            IsTimelinePreviewMode = false;

            MTime time1, time2;
            ID id1, id2;

            if ((_sequence != null) && (_sequence.GetTrimMonitorPositions(out time1, out id1, out time2, out id2)))
            {
                // Update the trim monitor values
                bool isLeftFirst = (time1 <= time2);
                    
                ITrimPreviewModel previewModel1 = (isLeftFirst) ? LeftPreviewModel : RightPreviewModel;
                ITrimPreviewModel previewModel2 = (isLeftFirst) ? RightPreviewModel : LeftPreviewModel;

                // Assign the primary model before setting positions, because this setter rebinds
                // the shared transport to the new model's player and position.
                TimelinePreviewModel = previewModel1;

                TrimMonitorPosition = time1;
                previewModel1.TrimMonitorPosition = time1;
                previewModel1.TrimObjectId = id1;
                previewModel1.IsFocusedTrimPoint = true;

                // Outside dual mode the secondary monitor keeps its previous position, focus and
                // object id; only its trimmed amount, track and type are refreshed below.
                if (IsDualMode)
                {
                    previewModel2.TrimMonitorPosition = time2;
                    previewModel2.IsFocusedTrimPoint = false;
                    previewModel2.TrimObjectId = id2;
                }
                
                // GetTrimFocusInfo
                // Update meaningful properties
                // (only update first object's trimmedTime property if it's a trim left or a roll, 
                // only update second object's trimmedTime property if it's a trim right or a roll)
                UInt32 trackIndex;
                MTime timePrimeAmt, timeSecAmt;
                TrimType trimTypePrime, trimTypeSec;

                GetTrimFocusInfo(out trackIndex, out trimTypePrime, out trimTypeSec, 
                                    out timePrimeAmt, out timeSecAmt);

                previewModel1.TrimmedTime = timePrimeAmt;
                previewModel1.TrackIndex = trackIndex;
                previewModel1.TrimType = trimTypePrime;

                // In solo mode, the TrimmedMonitorPosition property is not changed correctly, so
                // always update the second player as well, it still works with jogging.
                previewModel2.TrimmedTime = timeSecAmt;
                previewModel2.TrackIndex = trackIndex;
                previewModel2.TrimType = trimTypeSec;
            }
            else
            {
                // Without edit points the left model always falls back to no trim, while the right
                // model is reset only in dual mode.
                InvalidatePreviewModel(LeftPreviewModel);
                
                if (IsDualMode)
                {
                    InvalidatePreviewModel(RightPreviewModel);
                }
            }
        }

        /// <summary>
        /// Updates the TrimmedTime, TrimType, TrackIndex properties so that it's possible to show
        /// left and right monitors at the same time (component API does not support this though)
        /// </summary>
        /// <param name="trackIndex">The track index</param>
        /// <param name="trimTypePrime">The prime trim point type</param>
        /// <param name="trimTypeSecond">The second type, can be TrimTypeNone for single trims and no rolls</param>
        /// <param name="trimmedTimePrime">The amount trimmed in the prime clip</param>
        /// <param name="trimmedTimeSecond">The amount trimmed in the second clip, zero if no second clip because of single trim or no rolls</param>
        private void GetTrimFocusInfo(out UInt32 trackIndex, out TrimType trimTypePrime, out TrimType trimTypeSecond, 
                                      out MTime trimmedTimePrime, out MTime trimmedTimeSecond)
        {
            UInt32 trimClipIndex, trimClipIndex2;
            TrimPosition trimPosition, trimPosition2;

            // If the sequence reports no trim focus, both amounts are zero while the track index
            // and trim types are whatever the sequence wrote to its out parameters.
            if (_sequence.GetTrimFocusInfo(out trackIndex, out trimClipIndex, out trimClipIndex2, out trimTypePrime,
                out trimTypeSecond, out trimPosition, out trimPosition2))
            {
                ID trimmedId = ID.InvalidId;
                ID trimmedId2 = ID.InvalidId;

                // The track is looked up only when focus info exists; an index of UInt32.MaxValue
                // on both sides never touches it.
                ITrack track = _sequence.GetTrack(trackIndex);

                // Update meaningful properties
                // (only update first object's trimmedTime property if it's a trim left or a roll, 
                // only update second object's trimmedTime property if it's a trim right or a roll)

                if (trimClipIndex != UInt32.MaxValue)
                {
                    trimmedId = track.GetClipEntryId(trimClipIndex);
                }

                if (trimClipIndex2 != UInt32.MaxValue)
                {
                    trimmedId2 = track.GetClipEntryId(trimClipIndex2);
                }

                trimmedTimePrime = GetTrimmedAmount(trimmedId, trimTypePrime, trimPosition);

                // When a second clip exists but has no trim type of its own, it is read as a left
                // trim on the side opposite the prime position, so a prime on the left position
                // reads the second clip's right value and vice versa.
                trimmedTimeSecond = ((trimmedId2 != ID.InvalidId) && (trimTypeSecond == TrimType.TrimTypeNone)) ?
                                        GetTrimmedAmount(trimmedId2, TrimType.TrimTypeLeft, 
                                                            (trimPosition == TrimPosition.TrimPositionLeft) ? TrimPosition.TrimPositionRight : TrimPosition.TrimPositionLeft) :
                                        GetTrimmedAmount(trimmedId2, trimTypeSecond, trimPosition2);
            }
            else
            {
                trimmedTimePrime = MTime.Zero;
                trimmedTimeSecond = MTime.Zero;
            }
        }

        /// <summary>
        /// Gets the trimmed amount of a particular track object from its previous value based on 
        /// the trim type and trim position.
        /// </summary>
        /// <param name="trimmedId">The tracked ID of a track object</param>
        /// <param name="trimType">The trim type (left, right, roll, etc)</param>
        /// <param name="trimPosition">Which trim point to return the value for, left or right.</param>
        /// <returns>The trimmed value based on the parameters</returns>
        private MTime GetTrimmedAmount(ID trimmedId, TrimType trimType, TrimPosition trimPosition)
        {
            // An invalid id, or a sequence that cannot report amounts for the reference document
            // version, always yields zero instead of an error.
            if (trimmedId == ID.InvalidId)
            {
                return MTime.Zero;
            }

            MTime mtimeA, mtimeB, mtimeL, mtimeR, mtimeT, mtimeLTo;
            // Amounts are measured against the document version captured in Activate, so they show
            // the change since that version.
            if (_sequence.GetTrimmedAmounts(_referenceDocVersion, trimmedId, out mtimeA, out mtimeB,
                                                out mtimeL, out mtimeR, out mtimeT, out mtimeLTo) == false)
            {
                return MTime.Zero;
            }

            // Each trim type maps the requested position to one of the six amounts the sequence
            // returns: left and grip pick A or L, right picks T or LTo, roll picks B or R. Any
            // other type yields zero.
            switch (trimType)
            {
                case TrimType.TrimTypeLeft:
                case TrimType.TrimTypeGripInOut:
                    return (trimPosition == TrimPosition.TrimPositionLeft) ? mtimeA : mtimeL;

                case TrimType.TrimTypeRight:
                    return (trimPosition == TrimPosition.TrimPositionRight) ? mtimeT : mtimeLTo;

                case TrimType.TrimTypeRoll:
                    return (trimPosition == TrimPosition.TrimPositionLeft) ? mtimeB : mtimeR;

                default:
                    {
                        return new MTime(0.0);
                    }
            }
        }

        /// <summary>
        /// Set a clip to be trimmed (single, or both trim points if available)
        /// </summary>
        /// <param name="clip">The clip to open a trim editor on</param>
        public void SetClip(IBaseClip clip)
        {
            SetClip(clip, MTime.Unassigned);
        }

        /// <summary>
        /// Set a clip to be trimmed (single, or both trim points if available)
        /// </summary>
        /// <param name="clip">The clip to open a trim editor on</param>
        /// <param name="InitialPosition">The initial position of the trim player</param>
        public void SetClip(IBaseClip clip, MTime InitialPosition)
        {
            IDocumentManager documentManager = AppFramework.PublicInterface.Get<IDocumentManager>();
            if (documentManager == null)
            {
                return;
            }

            // A null clip detaches the document and closes the model, but the children still get
            // the null clip.
            IDocument document = (clip != null) ? documentManager.GetDocument(clip.ObjectId) : null;

            SwitchDocument(document);

            // Each side keeps its current trim monitor position, so the caller's initial position
            // is not used.
            LeftPreviewModel.SetClip(clip, LeftPreviewModel.TrimMonitorPosition);
            RightPreviewModel.SetClip(clip, RightPreviewModel.TrimMonitorPosition);

            _trimEditorTransportModel.SetNestedPlayers(LeftPreviewModel.Player, RightPreviewModel.Player);
        }

        /// <summary>
        /// Dummy - not used
        /// </summary>
        public void SetClip(IDbObject dbObject)
        {
        }

        /// <summary>
        /// Dummy - not used
        /// </summary>
        /// <param name="track"></param>
        /// <param name="clip"></param>
        public void SetClip(ITrack track, IBaseClip clip, bool bEntireTrackToPlay)
        {
        }

        /// <summary>
        /// Dummy - not used
        /// </summary>
        public void SetClip(ITrack track, IBaseClip clip, MTime firstSeekPos, bool bEntireTrackToPlay)
        {

        }

        /// <summary>
        /// Starts playback
        /// </summary>
        public void Play()
        {
            // Playback always runs on the active model's player in timeline preview mode.
            IsTimelinePreviewMode = true;
            TimelinePreviewModel.Play();
        }

        /// <summary>
        /// Stops playback
        /// </summary>
        public void Stop()
        {
            TimelinePreviewModel.Stop();
        }

        /// <summary>
        /// Whether the player is playing or not
        /// </summary>
        public bool IsPlaying
        {
            get { return TimelinePreviewModel.IsPlaying; }
        }

        /// <summary>
        /// Whether the system has been fully initialized and we can request clips/thumbnail servers
        /// for the trim "movie" bitmaps needed when using database access.
        /// </summary>
        public bool IsAssetLoaded
        {
            get { return TimelinePreviewModel.IsAssetLoaded; }
        }

        /// <summary>
        /// Whether the player is at the first position of the player (start pos)
        /// </summary>
        public bool IsPlayerAtStartPos
        {
            get { return TimelinePreviewModel.IsPlayerAtStartPos; }
        }

        /// <summary>
        /// Wheter the player is at the end position of the player (end pos)
        /// </summary>
        public bool IsPlayerAtEndPos
        {
            get { return TimelinePreviewModel.IsPlayerAtEndPos; }
        }

        /// <summary>
        /// Whether the user is scrubbing or not
        /// </summary>
        public bool IsScrubbing
        {
            get { return TimelinePreviewModel.IsScrubbing; }

            set 
            {
                TimelinePreviewModel.IsScrubbing = value;

                OnPropertyChanged("IsScrubbing");

                // Set to timeline preview mode after trimming, so that current position is 
                // displayed on trim point.
                IsTimelinePreviewMode = TimelinePreviewModel.IsScrubbing;
            }
        }

        /// <summary>
        /// Whether hardware mode is currently active. Is automatically kept in sync with the embedded transport
        /// (TrimEditorTransportModel).
        /// </summary>
        public bool IsHardwareModeActive
        {
            // External display mode means hardware playback; transport changes to this mode are
            // forwarded as IsHardwareModeActive.
            get { return _trimEditorTransportModel.PlaybackDisplayMode == PlaybackDisplayMode.Hardware; }
        }

        /// <summary>
        /// Places the media player in fullscreen mode or not
        /// </summary>
        public bool IsFullScreen
        {
            get { return TimelinePreviewModel.IsFullScreen; }
            set 
            {
                if (TimelinePreviewModel.IsFullScreen != value)
                {
                    TimelinePreviewModel.IsFullScreen = value;

                    OnPropertyChanged("IsFullScreen");
                }
            }
        }

        /// <summary>
        /// Whether jumping to start is allowed or not. Will be set for both previw models.
        /// Notifies property change.
        /// </summary>
        public bool IsJumpToStartAllowed
        {
            get { return TimelinePreviewModel.IsJumpToStartAllowed; }
            set 
            {
                LeftPreviewModel.IsJumpToStartAllowed = value;
                RightPreviewModel.IsJumpToStartAllowed = value;

                OnPropertyChanged("IsJumpToStartAllowed");
            }
        }

        /// <summary>
        /// Required for standard interface API, use not fully known.
        /// </summary>
        public string SettingsSection
        {
            get { return TimelinePreviewModel.SettingsSection; }
            set
            {
                LeftPreviewModel.SettingsSection = value;
                RightPreviewModel.SettingsSection = value;

                OnPropertyChanged("SettingsSection"); 
            }
        }

        /// <summary>
        /// The guid of the preview clip
        /// </summary>
        public Guid ClipGuid
        {
            get { return TimelinePreviewModel.ClipGuid; }
        }

        /// <summary>
        /// The own timecode mark in/out values, if different than given by the player
        /// </summary>
        public MTime MarkIn
        {
            get { return TimelinePreviewModel.MarkIn; }
        }
        public MTime MarkOut
        {
            get { return TimelinePreviewModel.MarkOut; }
        }

        /// <summary>
        /// The source size, e.g. from a movie resolution size, the size available in pixels to present
        /// should match that (set by the application, e.g. for ProduceX and Fluent)
        /// </summary>
        public System.Windows.Size OriginalSize
        {
            get { return TimelinePreviewModel.OriginalSize; }
        }

        /// <summary>
        /// Whether the duration of the clip is to be shown in timecode or not, notifies property change.
        /// </summary>
        public bool ShowDuration
        {
            get { return TimelinePreviewModel.ShowDuration; }
            set 
            {
                LeftPreviewModel.ShowDuration = value;
                RightPreviewModel.ShowDuration = value;

                OnPropertyChanged("ShowDuration");
            }
        }

        /// <summary>
        /// The duration of the media to be played. If using the edit engine, the duration
        /// is affected by the trimming overhang being enabled or not.
        /// </summary>
        public MTime Duration
        {
            get { return TimelinePreviewModel.Duration; }
        }

        /// <summary>
        /// The position of the player (takes trim window position into account, e.g. goes from < 0-overhang to Duration(), 
        /// rather than just position in clip (MTime.Zero <> Duration)). Notifies property change.
        /// </summary>
        public MTime Position
        {
            get 
            {
                // If the user never performed a proper seek during when the trim editor was initially opened
                // use the timeline preview position to ensure that we are not getting a position
                // in the trim monitor window (e.g. -2 frames to 98 frames)
                if ((TrimMonitorPosition.IsAssigned == false) || (IsTimelinePreviewMode))
                {
                    return TimelinePreviewModel.Position;
                }

                return TrimMonitorPosition;
            }

            set 
            {
                // Writes go straight to the active player, and a notification is raised only when
                // its position changes; while a trim position is set, reads return that position
                // instead.
                if (TimelinePreviewModel.Position != value)
                {
                    TimelinePreviewModel.Position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// The trim monitor position. Notifies the position property change when changing
        /// as well.
        /// </summary>
        public MTime TrimMonitorPosition
        {
            get
            {
                return _trimMonitorPosition;
            }
            
            private set
            {
                // Position reads this value, so its notification is raised as well.
                if (_trimMonitorPosition != value)
                {
                    _trimMonitorPosition = value;

                    OnPropertyChanged("TrimMonitorPosition");

                    // Update position
                    OnPropertyChanged("Position");
                }
            }
        }
        private MTime _trimMonitorPosition;

        /// <summary>
        /// The starting point of the player. Notifies property change.
        /// </summary>
        public MTime StartPos
        {
            get { return TimelinePreviewModel.StartPos; }
            set 
            {
                LeftPreviewModel.StartPos = value;
                RightPreviewModel.StartPos = value;

                OnPropertyChanged("StartPos");
            }
        }

        /// <summary>
        /// The end pos of the player. Notifies property change.
        /// </summary>
        public MTime EndPos
        {
            get { return TimelinePreviewModel.EndPos; }
            set 
            {
                LeftPreviewModel.EndPos = value;
                RightPreviewModel.EndPos = value;

                OnPropertyChanged("EndPos");
            }
        }

        /// <summary>
        /// The source category mode, e.g. clip, file sequence, scene stack, extended. Notifies property change.
        /// </summary>
        public SourceCategories SourceCategoryMode
        {
            get { return TimelinePreviewModel.SourceCategoryMode; }
            set 
            {
                LeftPreviewModel.SourceCategoryMode = value;
                RightPreviewModel.SourceCategoryMode = value;

                OnPropertyChanged("SourceCategoryMode"); 
            }
        }

        /// <summary>
        /// The name of the source, e.g. movie name, etc that will be shown by the bar name on the transport
        /// (but it is not yet).
        /// Notifies property change.
        /// </summary>
        public string Name
        {
            get { return TimelinePreviewModel.Name; }
            set 
            {
                LeftPreviewModel.Name = value;
                RightPreviewModel.Name = value;

                OnPropertyChanged("Name"); 
            }
        }

        /// <summary>
        /// Whether to scrub by audio. Exposed to allow binding from the control.
        /// </summary>
        public bool IsAudioScrubbing
        {
            get { return TimelinePreviewModel.IsAudioScrubbing; }
            // Only the active side changes and no notification is raised.
            set { TimelinePreviewModel.IsAudioScrubbing = value; }
        }

        #endregion
    }
}
