using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The transition tab's drags: moving the whole transition being edited and trimming one of
    /// its edges. A drag passes its total offset from the press point; isSimulate previews the
    /// change while dragging, and the button-up call commits it.
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        /// <summary>Set by the transition tab while one of its drags runs.</summary>
        public bool PauseRefreshTime
        {
            get { return _pauseRefreshTime; }
            set { _pauseRefreshTime = value; }
        }

        /// <summary>The overlap/maintain-timeline setting was just stored in the project settings.</summary>
        public void NotifyIsOverlapChanged()
        {
            OnPropertyChanged("IsOverlap");
        }

        /// <summary>Where the transition being edited starts on the timeline.</summary>
        public double TransitionIn
        {
            get { return _TransitionIn; }
        }

        /// <summary>Where the transition being edited ends on the timeline.</summary>
        public double TransitionOut
        {
            get { return _TransitionOut; }
        }

        /// <summary>The length of the transition being edited, shown in the transition tab's length box.</summary>
        public double TransitionDuration
        {
            get { return _TransitionOut - _TransitionIn; }
        }

        /// <summary>
        /// Moves the transition being edited by deltaTime, as the timeline moves a transition
        /// dragged from a point inside it.
        /// </summary>
        public void DealDragCurTransition(double deltaTime, bool isSimulate)
        {
            uint trackIndex, clipIndex;
            if (TimelineModel == null || _seq == null || !_seq.GetTrackAndIndex(_source.ObjectId, out trackIndex, out clipIndex))
                return;

            double fromTime = (_TransitionIn + _TransitionOut) / 2;
            EditActionParameterClipMove param = new EditActionParameterClipMove(trackIndex, trackIndex, fromTime, fromTime + deltaTime, false);
            TimelineModel.DoEditAction(EditActions.MOVE_TRANSITION, isSimulate ? EditActionType.Simulate : EditActionType.DoIt, param);

            if (!isSimulate)
                RefreshTransitionTime(true);
        }

        /// <summary>
        /// Trims the edge of the transition being edited that the tab's drag took: the outer edge
        /// when isMaintainTime (the timeline keeps its length), the inner edge otherwise (the
        /// clips overlap).
        /// </summary>
        public void DealAdjustTransition(bool isMaintainTime, bool isTransIn, double deltaTime, bool isSimulate)
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (registry == null)
                return;

            ISequenceAdjustFadeCommand cmd = registry.CreateCommand<ISequenceAdjustFadeCommand>();
            if (cmd == null)
                return;

            uint trackIndex, clipIndex;
            if (!_seq.GetTrackAndIndex(_source.ObjectId, out trackIndex, out clipIndex))
                return;
            // The outer edge of a fade-in and the inner edge of a fade-out are its start.
            cmd.Position = (MTime)(isTransIn == isMaintainTime ? _TransitionIn : _TransitionOut);
            cmd.Shift = new MTime(deltaTime).Align(FrameLength);
            cmd.TrackIndex = trackIndex;
            cmd.IsOverlap = !isMaintainTime;
            cmd.Simulate = isSimulate;
            cmd.SetEditMode(SequenceEditMode.kTransition);
            cmd.SetSequence(_seq.ObjectId);
            CommandSequence.Execute(cmd);

            if (!isSimulate)
                RefreshTransitionTime(true);
        }
    }
}
