using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The surround panner panel's model: the keyframe times of the panned track, edited at the
    /// scrubber of the timeline it is nested in.
    /// </summary>
    public class SurroundPanelModel : Model, ISurroundPanelModel
    {
        private readonly List<double> _keyFrames = new List<double>();

        public SurroundPanelModel()
        {
            MoveToLeftKeyFrame = new ModelCommand(p => MoveToKeyFrame(false));
            MoveToRightKeyFrame = new ModelCommand(p => MoveToKeyFrame(true));
            DeleteAllKeyFrames = new ModelCommand(p => { _keyFrames.Clear(); Refresh(); });
            SetKeyFrame = new ModelCommand(p => UpdateSurroundTrackData(false));
            DeleteKeyFrame = new ModelCommand(p => { _keyFrames.Remove(Position); Refresh(); });
            ToggleKeyFrame = new ModelCommand(p => (_keyFrames.Contains(Position) ? DeleteKeyFrame : SetKeyFrame).Execute(p));
        }

        public ICommand MoveToLeftKeyFrame { get; private set; }
        public ICommand MoveToRightKeyFrame { get; private set; }
        public ICommand DeleteAllKeyFrames { get; private set; }
        public ICommand SetKeyFrame { get; private set; }
        public ICommand DeleteKeyFrame { get; private set; }
        public ICommand ToggleKeyFrame { get; private set; }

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
        /// The panel's values changed at the scrubber: when the change ends, a keyframe stands
        /// there (the start of a change adds nothing yet).
        /// </summary>
        public void UpdateSurroundTrackData(bool isStartAction)
        {
            if (isStartAction || _keyFrames.Contains(Position))
                return;
            _keyFrames.Add(Position);
            _keyFrames.Sort();
            Refresh();
        }

        /// <summary>Tells the panel's buttons the keyframes or the scrubber changed.</summary>
        public void Refresh()
        {
            OnPropertyChanged("KeyFrames");
            OnPropertyChanged("IsDeleteKeyFrameButtonVisible");
            OnPropertyChanged("IsAddKeyFrameButtonVisible");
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
