using System.Collections.Generic;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// What the media editor's views read from and ask of the model besides its other pieces:
    /// whether a clip is open, its frame rate and id, the commands the colour-grading preview
    /// forwards to, the end of an effect preview when the mouse leaves the library, the order of
    /// the effect stack, and the keyframe seeks of the editor's keys.
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        /// <summary>Whether a clip is open in the editor.</summary>
        public bool IsSelectClip
        {
            get { return _source != null; }
        }

        /// <summary>The id of the clip open in the editor; null for none.</summary>
        public ID CurEditID
        {
            get { return _source == null ? null : _source.ObjectId; }
        }

        /// <summary>Frames per second of the timeline: 25 for frames of 0.04 s.</summary>
        public double FrameRate
        {
            get { return FrameLength > 0 ? 1.0 / FrameLength : 0; }
        }

        /// <summary>
        /// The seek and play of the colour-grading preview's transport, set by whoever plays the
        /// preview; the preview does nothing while they are unset.
        /// </summary>
        public ICommand ColorGradingSeekCommand { get; set; }

        public ICommand ColorGradingPlayCommand { get; set; }

        /// <summary>
        /// The mouse left the effect library: a preview waiting for its hover time is dropped and
        /// one already simulated on the clip is undone.
        /// </summary>
        public void OnEffectLibMouseLeave()
        {
            if (_hoverTimer != null)
                _hoverTimer.Stop();
            _hoverLibrary = null;

            if (_SimulatingAddEffect)
            {
                CommandSequence.CancelSimulation();
                _SimulatingAddEffect = false;
            }
        }

        /// <summary>
        /// Moves the effect at source of the stack to the place of the effect at destination. The
        /// stack lists the clip's effects last first, so the engine is given the destination
        /// effect's own index among the clip's effects.
        /// </summary>
        public void MoveFxStackEffect(TimelineFxCollection stack, int source, int destination)
        {
            if (stack == null || source < 0 || source >= stack.Count || destination < 0 || destination >= stack.Count || _track == null)
                return;

            IEffectCollection effects = _track.GetClipEffects(_clipIndex);
            int newIndex = -1;
            for (int i = 0; effects != null && i < effects.Count; i++)
            {
                if (effects[i].ObjectId == stack[destination].ObjectID)
                    newIndex = i;
            }
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (newIndex < 0 || registry == null)
                return;

            ISequenceMoveTrackEffectCommand command = registry.CreateCommand<ISequenceMoveTrackEffectCommand>();
            command.TrackIndex = TrackIndex;
            command.ClipIndex = ClipIndex;
            command.EffectId = stack[source].ObjectID;
            command.NewIndex = newIndex;
            command.SetSequence(_seq.ObjectId);
            command.SetEditMode(TimelineModel.EditMode);
            CommandSequence.Execute(command);
        }

        /// <summary>Moves the playhead to the nearest key of the edited effect before it.</summary>
        public void PreviousKeyframe()
        {
            SeekToKeyframe(false);
        }

        /// <summary>Moves the playhead to the nearest key of the edited effect after it.</summary>
        public void NextKeyframe()
        {
            SeekToKeyframe(true);
        }

        /// <summary>
        /// The keys of every parameter of the effect being edited count; a key within half a frame
        /// of the playhead is the one it stands on, not one beside it.
        /// </summary>
        private void SeekToKeyframe(bool forward)
        {
            IOperatorProperty property = GetEditedEffectProperty();
            if (property == null || property.Parameters == null)
                return;

            double current = Position - _recIn;
            double? nearest = null;
            foreach (IParameter parameter in property.Parameters)
            {
                if (parameter.Keyframes == null)
                    continue;
                foreach (Keyframe key in parameter.Keyframes)
                {
                    double offset = (double)key.key.Time - current;
                    bool beside = forward ? offset > FrameLength / 2 : offset < -FrameLength / 2;
                    if (beside && (nearest == null || (forward ? (double)key.key.Time < nearest.Value : (double)key.key.Time > nearest.Value)))
                        nearest = (double)key.key.Time;
                }
            }
            if (nearest != null)
                SetPosition(_recIn + nearest.Value);
        }

        private IOperatorProperty GetEditedEffectProperty()
        {
            ID editedId = null;
            foreach (TimelineFxCollection stack in new[] { FxEffect, FxCorrections })
            {
                for (int i = 0; stack != null && i < stack.Count && editedId == null; i++)
                {
                    if (stack[i].IsEditingEffect)
                        editedId = stack[i].ObjectID;
                }
            }
            IEffectCollection effects = (_track == null || editedId == null) ? null : _track.GetClipEffects(_clipIndex);
            if (effects == null)
                return null;
            foreach (IEffect effect in effects)
            {
                if (effect.ObjectId == editedId)
                    return effect.GetProperty(effect.Categories);
            }
            return null;
        }
    }
}
