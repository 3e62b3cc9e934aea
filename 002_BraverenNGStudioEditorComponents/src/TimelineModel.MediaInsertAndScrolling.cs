using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Timeline;
using UEIPCS;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The timeline's own members that the other pieces use and none of them declares.
    /// </summary>
    public partial class TimelineModel
    {
        private SmartButtonModes _smartEditingMode;
        private bool _magneticMode;
        private bool _isMagneticToolMode;
        private bool _isRulerEnabled;
        private bool _isDynamicTransitionToolMode;
        private bool _isLogarithmicalZoomStepEnabled;
        private int _AudioDuckingLastMasterTrack = -1;
        private AudioMeterLevels _masterAudioLevels;
        private readonly ValuePropertyDouble _sequenceLevelProperty = new ValuePropertyDouble("SequenceLevel", "", 0, 1, 1);
        private readonly IPixieHandler _pixie = PublicInterface.Get<IPixieHandler>();
        private TimelineEditTools _timelineEditTool;
        private bool _isTFPMode;
        private SoloContextMode _soloMode;
        private bool _isAudioMixerExpanded;
        private bool _isTransparencyExpanded;
        private bool _isRefreshMode;
        private double _focusTime;
        private readonly SelectionController _selectionController = new SelectionController();
        private readonly List<UserTrack> _userTracks = new List<UserTrack>();
        private bool _liftEnabled;
        private bool _rippleEnabled;
        private int _maskTransparency;

        // The other pieces name these fields without the prefix.
        private bool isGainCurClip;
        private object maskInsertMode;
        private bool isMaskClipInsert;
        private bool isUseMarkInInsert;

        /// <summary>
        /// The project's commands (the document level), created with the timeline's commands.
        /// </summary>
        public IProjectCommands ProjectCommands { get; private set; }

        /// <summary>
        /// The commands of the compositions the timeline holds, created with the timeline's commands.
        /// </summary>
        public IMultiCompositionCommands MultiCompositionCommands { get; private set; }

        /// <summary>
        /// The properties of the sequence the timeline shows.
        /// </summary>
        public ISequenceProperties SequenceProperties { get; set; }

        /// <summary>
        /// The version of the document before a clip went into a montage template; the insert
        /// protects it so that the template edit can be purged back to it.
        /// </summary>
        public uint MontageTemplateBeginDocumentVersion { get; private set; }

        /// <summary>
        /// Tell that the track headers or mask track headers were replaced.
        /// </summary>
        public ModelCommand SelectionChangedCommand { get; } = new ModelCommand(null);

        /// <summary>
        /// Tell that another parameter track was selected.
        /// </summary>
        public ModelCommand SelectedParameterTrackChangedCommand { get; } = new ModelCommand(null);

        /// <summary>
        /// The tracks of the timeline the user works on.
        /// </summary>
        public IList<UserTrack> UserTracks
        {
            get { return _userTracks; }
        }

        /// <summary>
        /// Whether turning solo mode off recomputes which tracks play solo.
        /// </summary>
        public bool CanRefreshSolo { get; set; }

        /// <summary>
        /// Whether the lift tool is on: a deleted clip leaves its gap.
        /// </summary>
        public bool LiftEnabled
        {
            get { return _liftEnabled; }
            set
            {
                if (_liftEnabled != value)
                {
                    _liftEnabled = value;
                    OnPropertyChanged("LiftEnabled");
                }
            }
        }

        /// <summary>
        /// Whether the ripple tool is on: a deleted clip's gap closes.
        /// </summary>
        public bool RippleEnabled
        {
            get { return _rippleEnabled; }
            set
            {
                if (_rippleEnabled != value)
                {
                    _rippleEnabled = value;
                    OnPropertyChanged("RippleEnabled");
                }
            }
        }

        /// <summary>
        /// The transparency, in percent, mask tracks are shown with.
        /// </summary>
        public int MaskTransparency
        {
            get { return _maskTransparency; }
            set
            {
                if (_maskTransparency != value)
                {
                    _maskTransparency = value;
                    OnPropertyChanged("MaskTransparency");
                }
            }
        }

        /// <summary>
        /// Tells the views which user tracks now play solo, and then completes the task.
        /// </summary>
        private void UpdateSoloTracks(TaskCompletionSource<object> tcs)
        {
            OnPropertyChanged("UserTracks");
            tcs.TrySetResult(null);
        }

        /// <summary>
        /// Folds the track expander (the audio mixer) again.
        /// </summary>
        private void ResetTrackExpander()
        {
            IsAudioMixerExpanded = false;
        }

        /// <summary>
        /// Asks the editor to insert the video file, as InsertAudio does for audio.
        /// </summary>
        public void InsertVideo(string filePath, bool isLock)
        {
            PostMediaInsert(filePath, true, isLock);
        }

        /// <summary>
        /// Asks the editor to show the file's thumbnail, without inserting a clip.
        /// </summary>
        public void InsertThumbnail(string filePath)
        {
            PostMediaInsert(filePath, false, false);
        }

        private void PostMediaInsert(string filePath, bool isInsertClip, bool isLock)
        {
            MessageDispatcher messageDispatcher = TimelinePlayer == null ? null : TimelinePlayer.MessageDispatcher;
            if (messageDispatcher == null)
            {
                return;
            }
            ExternalMediaInsertMessageArgs args = new ExternalMediaInsertMessageArgs();
            args.IsInsertClip = isInsertClip;
            args.AssetPath = filePath;
            args.IsLock = isLock;
            messageDispatcher.PostMessage(this, args);
        }

        /// <summary>
        /// The scrubber follows the timeline player's position.
        /// </summary>
        private void TimelinePlayerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position" && TimelinePlayer != null)
            {
                ScrubberTime = (double)TimelinePlayer.Position;
            }
        }

        /// <summary>
        /// The clips show assets of the database, so the views refresh when it changes.
        /// </summary>
        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            RefreshView();
        }

        private void OnMessageReceiveActivity(object sender, AssetMessageActivityEventArgs e)
        {
            RefreshView();
        }

        private void MessageTransceiver_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshView();
        }

        /// <summary>
        /// Whether a montage template of the document is being edited: a clip went into one and
        /// the version before it is kept.
        /// </summary>
        private bool IsEditingTemplateDocument()
        {
            return MontageTemplateBeginDocumentVersion != 0;
        }

        /// <summary>
        /// The tool the timeline edits with.
        /// </summary>
        public TimelineEditTools TimelineEditTool
        {
            get { return _timelineEditTool; }
            set
            {
                if (_timelineEditTool != value)
                {
                    _timelineEditTool = value;
                    OnPropertyChanged("TimelineEditTool");
                }
            }
        }

        /// <summary>
        /// Whether the timeline works with the TFP editor (roll edits with left and right frames).
        /// </summary>
        public bool IsTFPMode
        {
            get { return _isTFPMode; }
            set
            {
                if (_isTFPMode != value)
                {
                    _isTFPMode = value;
                    OnPropertyChanged("IsTFPMode");
                }
            }
        }

        /// <summary>
        /// Whether the track headers show the audio mixer.
        /// </summary>
        public bool IsAudioMixerExpanded
        {
            get { return _isAudioMixerExpanded; }
            set
            {
                if (_isAudioMixerExpanded != value)
                {
                    _isAudioMixerExpanded = value;
                    OnPropertyChanged("IsAudioMixerExpanded");
                }
            }
        }

        /// <summary>
        /// Whether the track headers show the transparency controls.
        /// </summary>
        public bool IsTransparencyExpanded
        {
            get { return _isTransparencyExpanded; }
            set
            {
                if (_isTransparencyExpanded != value)
                {
                    _isTransparencyExpanded = value;
                    OnPropertyChanged("IsTransparencyExpanded");
                }
            }
        }

        /// <summary>
        /// Whether the timeline is being refreshed as a whole.
        /// </summary>
        public bool IsRefreshMode
        {
            get { return _isRefreshMode; }
            set
            {
                if (_isRefreshMode != value)
                {
                    _isRefreshMode = value;
                    OnPropertyChanged("IsRefreshMode");
                }
            }
        }

        /// <summary>
        /// The selected clips of all tracks, track by track.
        /// </summary>
        public List<PipInfo> SelectedClipList
        {
            get
            {
                List<PipInfo> list = new List<PipInfo>();
                if (Sequence == null)
                    return list;
                for (uint t = 0; t < Sequence.GetTrackCount(); t++)
                {
                    ITrack track = Sequence.GetTrack(t);
                    for (uint c = 0; track != null && c < track.GetClipCount(); c++)
                    {
                        if (track.IsSelected(c))
                            list.Add(new PipInfo(t, c));
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// The shortest span between two keyframes: one frame.
        /// </summary>
        private double MinKeyFrameSpan
        {
            get { return FrameLength; }
        }

        /// <summary>
        /// The time the timeline keeps in view when it zooms.
        /// </summary>
        public double FocusTime
        {
            get { return _focusTime; }
            set
            {
                if (_focusTime != value)
                {
                    _focusTime = value;
                    OnPropertyChanged("FocusTime");
                }
            }
        }

        /// <summary>
        /// The in mark of the timeline, in seconds.
        /// </summary>
        public double MarkIn
        {
            get { return _markIn; }
            set
            {
                if (_markIn != value)
                {
                    _markIn = value;
                    OnPropertyChanged("MarkIn");
                }
            }
        }

        /// <summary>
        /// Sets the marks the mark in/out control reports and puts them into the sequence; a NaN
        /// mark, or one the control hands back unchanged, is left as it is. While the marks are
        /// dragged (simulation) the sequence only previews them.
        /// </summary>
        public void SetMarkInOut(double markIn, double markOut, bool simulation)
        {
            // Only the mark that moved is set: the control hands the other back as it was.
            if (!double.IsNaN(markIn) && markIn != MarkIn)
            {
                MarkIn = markIn;
                MarkInState = true;
            }
            if (!double.IsNaN(markOut) && markOut != MarkOut)
            {
                MarkOut = markOut;
                MarkOutState = true;
            }
            SetMarkInOutToSequence(simulation);
        }

        /// <summary>
        /// Moves the scrubber by the step (negative: to the left).
        /// </summary>
        public void Scrub(MTime step)
        {
            ScrubberTime = ScrubberTime + step;
        }

        /// <summary>
        /// What the solo button solos while solo mode is on.
        /// </summary>
        public SoloContextMode SoloMode
        {
            get { return _soloMode; }
            set
            {
                if (_soloMode != value)
                {
                    _soloMode = value;
                    OnPropertyChanged("SoloMode");
                }
            }
        }

        /// <summary>
        /// The out mark of the timeline, in seconds; NaN means no out mark.
        /// </summary>
        public double MarkOut
        {
            get { return _markOut; }
            set
            {
                if (!_markOut.Equals(value))
                {
                    _markOut = value;
                    OnPropertyChanged("MarkOut");
                }
            }
        }

        /// <summary>
        /// Keeps a scrubber time within the timeline.
        /// </summary>
        private double OnRangeScrubberTime(double time)
        {
            return Math.Max(TimelineStart, Math.Min(time, Math.Max(TimelineStart, TimelineEnd)));
        }

        /// <summary>
        /// Keeps the visible range within the timeline after its length changed: the span is at
        /// least MINTIME and the start not past the end.
        /// </summary>
        private void RangeVisibleTimes()
        {
            if (VisibleTimespan < MINTIME)
                VisibleTimespan = MINTIME;
            if (VisibleStartTime > Math.Max(TimelineStart, TimelineEnd - VisibleTimespan))
                VisibleStartTime = Math.Max(TimelineStart, TimelineEnd - VisibleTimespan);
        }

        /// <summary>
        /// Brings the time into view; centred, or at the edge it lies beyond.
        /// </summary>
        protected void MoveView(MTime position, bool setToCenter)
        {
            double time = (double)position;
            if (setToCenter)
                VisibleStartTime = time - VisibleTimespan / 2;
            else if (time < VisibleStartTime)
                VisibleStartTime = time;
            else if (time > VisibleStartTime + VisibleTimespan)
                VisibleStartTime = time - VisibleTimespan;
        }

        /// <summary>
        /// Brings the time into view, at the edge it lies beyond.
        /// </summary>
        public void MoveView(MTime position)
        {
            MoveView(position, false);
        }

        /// <summary>
        /// Brings the scrubber into view.
        /// </summary>
        private void ScrollView()
        {
            MoveView((MTime)ScrubberTime);
        }

        /// <summary>
        /// Takes the focused clip as the anchor of shift-arrow selection, unless an anchor is held
        /// and no edit action ran since.
        /// </summary>
        private void GetCurClip()
        {
            if (_curClip != null && !isGainCurClip)
                return;
            uint trackIndex, clipIndex;
            if (Sequence != null && Sequence.GetFocus(out trackIndex, out clipIndex) && clipIndex != uint.MaxValue)
                _curClip = new EditActionParameterCurClipIndex(trackIndex, clipIndex);
        }

        /// <summary>
        /// The run of selected clips around the anchor clip on its track; null without an anchor.
        /// </summary>
        private EditActionParameterSlectClipRange GetShiftArrowSelectRange()
        {
            if (_curClip == null)
                return null;
            ITrack track = Sequence.GetTrack(_curClip.TrackIndex);
            if (track == null)
                return null;
            uint start = _curClip.ClipIndex;
            uint end = _curClip.ClipIndex;
            while (start > 0 && track.IsSelected(start - 1))
                start--;
            while (end + 1 < track.GetClipCount() && track.IsSelected(end + 1))
                end++;
            return new EditActionParameterSlectClipRange(_curClip.TrackIndex, start, _curClip.TrackIndex, end);
        }

        /// <summary>
        /// Opens the match colour editor for the clips: the sequence first, then each clip, as its
        /// factory takes them.
        /// </summary>
        private void OpenMatchColorEditor(List<PipInfo> clips)
        {
            IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
            if (manager == null || clips == null || Sequence == null)
                return;
            List<ID> ids = new List<ID> { Sequence.ObjectId };
            foreach (PipInfo info in clips)
                ids.Add(Sequence.GetTrack(info.TrackIndex).GetClip(info.ClipIndex).ObjectId);
            ObjectsInDocument objects = new ObjectsInDocument(Document, ids.ToArray());
            IList<IEditorModelFactory> factories = manager.GetMatchingEditors(objects, "MatchColor");
            if (factories != null && factories.Count > 0)
                manager.OpenEditor(factories[0].Create(objects, "MatchColor", CommandSequence));
        }
    }
}
