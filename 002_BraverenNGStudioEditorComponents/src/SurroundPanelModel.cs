using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The surround panner panel's model: the pan position, LFE level and panner mode of the
    /// timeline's surround track (SurroundPanelTrackIndex), sent as pan keyframes of the clip at
    /// the scrubber of the timeline it is nested in; it keeps the keyframe times it set.
    /// </summary>
    public class SurroundPanelModel : Model, ISurroundPanelModel
    {
        private readonly List<double> _keyFrames = new List<double>();
        private readonly List<SurroundItem> _surroundModes = SurroundItem.GetSurroundModes().ToList();
        private SurroundItem _surroundMode;
        private Point _pannerPosition;
        private double _lfeValue;
        private TimelineModel _timeline;

        public SurroundPanelModel()
        {
            // The mode the engine starts a track in.
            _surroundMode = _surroundModes.First(m => m.PannerMode == default(PannerMode));
            MoveToLeftKeyFrame = new ModelCommand(p => MoveToKeyFrame(false));
            MoveToRightKeyFrame = new ModelCommand(p => MoveToKeyFrame(true));
            DeleteAllKeyFrames = new ModelCommand(p => { SendPanKeyFrame(ViewKeyFrameListAction.Remove); _keyFrames.Clear(); Refresh(); });
            SetKeyFrame = new ModelCommand(p => UpdateSurroundTrackData(false));
            DeleteKeyFrame = new ModelCommand(p => { SendPanKeyFrame(ViewKeyFrameListAction.RemoveSingleKeyFrame); _keyFrames.Remove(Position); Refresh(); });
            ToggleKeyFrame = new ModelCommand(p => (_keyFrames.Contains(Position) ? DeleteKeyFrame : SetKeyFrame).Execute(p));
        }

        /// <summary>Nested in a timeline, the panel is its open surround panner.</summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _timeline = FindParentModel(typeof(TimelineModel)) as TimelineModel;
            if (_timeline == null)
                return;
            _timeline.PropertyChanged += OnTimelinePropertyChanged;
            _timeline.IsSurroundPanelActivated = true;
        }

        public override bool Shutdown()
        {
            if (_timeline != null)
            {
                _timeline.PropertyChanged -= OnTimelinePropertyChanged;
                _timeline.IsSurroundPanelActivated = false;
                _timeline = null;
            }
            return base.Shutdown();
        }

        /// <summary>
        /// The buttons follow the scrubber; the keyframes kept are those of the surround track, so
        /// another track starts with none.
        /// </summary>
        private void OnTimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SurroundPanelTrackIndex")
                _keyFrames.Clear();
            if (e.PropertyName == "ScrubberTime" || e.PropertyName == "SurroundPanelTrackIndex")
                Refresh();
        }

        public ICommand MoveToLeftKeyFrame { get; private set; }
        public ICommand MoveToRightKeyFrame { get; private set; }
        public ICommand DeleteAllKeyFrames { get; private set; }
        public ICommand SetKeyFrame { get; private set; }
        public ICommand DeleteKeyFrame { get; private set; }
        public ICommand ToggleKeyFrame { get; private set; }

        /// <summary>The panner modes the panel's list offers.</summary>
        public IList<SurroundItem> SurroundModes
        {
            get { return _surroundModes; }
        }

        /// <summary>The panner mode; its Focus goes with the pan keyframes.</summary>
        public SurroundItem SurroundMode
        {
            get { return _surroundMode; }
            set
            {
                if (_surroundMode == value || value == null)
                    return;
                _surroundMode = value;
                OnPropertyChanged("SurroundMode");
            }
        }

        /// <summary>Where the sound stands between the speakers (x, y).</summary>
        public Point PannerPosition
        {
            get { return _pannerPosition; }
            set
            {
                if (_pannerPosition == value)
                    return;
                _pannerPosition = value;
                OnPropertyChanged("PannerPosition");
            }
        }

        /// <summary>The level sent to the low-frequency (LFE) channel.</summary>
        public double LfeValue
        {
            get { return _lfeValue; }
            set
            {
                if (_lfeValue == value)
                    return;
                _lfeValue = value;
                OnPropertyChanged("LfeValue");
            }
        }

        /// <summary>The keyframe times, in order.</summary>
        public IList<double> KeyFrames
        {
            get { return _keyFrames.AsReadOnly(); }
        }

        public bool IsDeleteKeyFrameButtonVisible
        {
            get { return _keyFrames.Contains(Position); }
        }

        public bool IsAddKeyFrameButtonVisible
        {
            get { return !IsDeleteKeyFrameButtonVisible; }
        }

        public bool IsSelectionChangeCommitDisabled { get; set; }

        /// <summary>
        /// The panel's values changed at the scrubber: when the change ends, the pan position,
        /// LFE and mode go to the track as a keyframe there (the start of a change sends nothing
        /// yet).
        /// </summary>
        public void UpdateSurroundTrackData(bool isStartAction)
        {
            if (isStartAction)
                return;
            SendPanKeyFrame(ViewKeyFrameListAction.Add);
            if (!_keyFrames.Contains(Position))
            {
                _keyFrames.Add(Position);
                _keyFrames.Sort();
            }
            Refresh();
        }

        /// <summary>Tells the panel's buttons the keyframes or the scrubber changed.</summary>
        public void Refresh()
        {
            OnPropertyChanged("KeyFrames");
            OnPropertyChanged("IsDeleteKeyFrameButtonVisible");
            OnPropertyChanged("IsAddKeyFrameButtonVisible");
        }

        /// <summary>
        /// Has the timeline run the pan keyframe action for the clip of the surround track at the
        /// scrubber (for deleting all, for each clip of the track); nothing without a timeline, its
        /// sequence or such a clip.
        /// </summary>
        private void SendPanKeyFrame(ViewKeyFrameListAction action)
        {
            TimelineModel timeline = FindParentModel(typeof(TimelineModel)) as TimelineModel;
            ISequence sequence = timeline == null ? null : timeline.Sequence;
            if (sequence == null || timeline.SurroundPanelTrackIndex >= sequence.GetTrackCount())
                return;
            uint trackIndex = timeline.SurroundPanelTrackIndex;
            for (uint clipIndex = 0; clipIndex < sequence.GetTrack(trackIndex).GetClipCount(); clipIndex++)
            {
                // Deleting all keyframes clears every clip of the track.
                if (action != ViewKeyFrameListAction.Remove && !timeline.IsClipUnderScrubber(trackIndex, clipIndex))
                    continue;
                timeline.DoEditAction(EditActions.PAN_KEYFRAME, EditActionType.DoIt,
                    new EditActionParameterPanKeyFrame(action, (MTime)Position, MTime.Zero, 0, trackIndex, clipIndex,
                        PannerPosition.X, PannerPosition.Y, LfeValue, SurroundMode.Focus, MTime.Zero, true));
            }
        }

        /// <summary>The scrubber of the timeline the panel is nested in; 0 without one.</summary>
        private double Position
        {
            get
            {
                TimelineModel timeline = FindParentModel(typeof(TimelineModel)) as TimelineModel;
                return timeline == null ? 0 : timeline.ScrubberTime;
            }
        }

        /// <summary>Moves the scrubber to the nearest keyframe before (after) it, if there is one.</summary>
        private void MoveToKeyFrame(bool right)
        {
            TimelineModel timeline = FindParentModel(typeof(TimelineModel)) as TimelineModel;
            double position = Position;
            IEnumerable<double> side = right ? _keyFrames.Where(t => t > position) : _keyFrames.Where(t => t < position).Reverse();
            if (timeline == null || !side.Any())
                return;
            timeline.ScrubberTime = side.First();
            Refresh();
        }
    }
}
