/*
 * Turns timeline edit actions into sequence commands or clipboard data. They cover volume and pan
 * keyframes, clip speed, transitions and copies of clip attributes. Most DoEditAction_ methods
 * follow one shape: Cancel returns success at once, the result starts as the error result, and a
 * command is created, bound to the sequence and edit mode, filled from the cast parameter and
 * passed to ExecuteCommand, whose return becomes CanDo. The copy methods instead fetch an
 * IClipboardObject from the track or clip and put it on the clipboard, skipping that when only
 * testing. Volume levels on effects go through EffectKeyframeAction_Level, which keeps a keyframe
 * list in tmp_dragkvpList across calls until a DoIt action clears it.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Sets an effect's volume level at a position. When parameter 6 has keyframes enabled it
        /// edits a keyframe list; otherwise it applies a single Set interpolation action. The
        /// commit flag given to Level and to ExecutePropertyChange is true only for DoIt.
        /// </summary>
        private void EffectKeyframeAction_Level(IEffect property, MTime ClipDuration, EditActionType actionType, EditActionParameterVolumeKeyFrame param, bool testOnly)
        {
            // The operator property is looked up with the effect's own Categories, and its
            // Duration is set to the clip duration before any parameter is read or changed.
            IOperatorProperty volume = property.GetProperty(property.Categories) as IOperatorProperty;
            volume.Duration = ClipDuration;

            // param.Value is scaled by 100 and clamped to 0..100. For example, 0.5 gives 50, 1.3
            // gives 130 and then 100, and -0.2 gives -20 and then 0.
            double level = param.Value * 100;
            level = Math.Min(100, Math.Max(0, level));

            OperatorInterpolationAction[] Actions = null;
            if (volume.GetParameter(6).KeyframesEnabled) // volume level
            {
                // tmp_dragkvpList is a field, so the list built on the first call is reused by
                // later calls. It is only rebuilt after a DoIt call has set it back to null, and
                // SeekOffset keeps the position of that first call.
                if (tmp_dragkvpList == null)
                {
                    // for clip ID
                    tmp_dragkvpList = new KeyframedParametersList { EffectID = property.ObjectId };
                    tmp_dragkvpList.EffectDuration = ClipDuration;
                    tmp_dragkvpList.CommandSequence = CommandSequence;
                    tmp_dragkvpList.SeekCommand = null;
                    tmp_dragkvpList.SeekOffset = param.Position;
                    tmp_dragkvpList.FrameLength = FrameLength;

                    KeyframeList l = new KeyframeList { ParameterID = 6 };

                    // The current keyframes of parameter 6 are copied into a new list, and each
                    // one is wrapped in a KeyframeListItem, so the KeyframeList starts from the
                    // parameter's keyframes as they stand now.
                    var list = new List<Keyframe>(volume.Parameters[6].Keyframes);
                    foreach (var x in list)
                    {
                        l.Add(new KeyframeListItem(x, "Transparency"));
                    }

                    // add to list
                    tmp_dragkvpList.Add(l);
                }

                // Level gets the position, the clamped level and whether this call is the DoIt
                // that ends the sequence of calls.
                tmp_dragkvpList.Level(param.Position, level, actionType == EditActionType.DoIt);

                // Clearing the field after DoIt makes the next call build a fresh list from the
                // keyframes as they are then, instead of reusing this one.
                if (actionType == EditActionType.DoIt)
                {
                    tmp_dragkvpList = null;
                }
            }
            else
            {
                // Without keyframes enabled, the level is applied as one Set action at
                // param.Position, built by GetSetAction.
                Actions = new OperatorInterpolationAction[1];
                Actions[0] = GetSetAction(6, level, param.Position);

                ExecutePropertyChange(Actions, property, ClipDuration, actionType == EditActionType.DoIt);
            }
        }

        /// <summary>
        /// Builds a Set interpolation action for one parameter. Its key is a keyframe holding value
        /// as a double at pos, and null is passed as the keyframe's second constructor argument.
        /// </summary>
        private OperatorInterpolationAction GetSetAction(int ParameterID, double value, MTime pos)
        {
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            action.type = OperatorInterpolationActionType.Set;
            action.ParameterID = ParameterID;

            Keyframe kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), pos), null);
            action.key = kf;

            return action;
        }

        /// <summary>
        /// Maps a volume keyframe edit from the view onto an ISequenceVolumeKeyframeCommand for the
        /// clip at TrackIndex and ClipIndex. Cancel returns success without building a command; for
        /// every other action type, CanDo takes the return of ExecuteCommand.
        /// </summary>
        private IEditActionResult DoEditAction_volumeKeyFrame(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterVolumeKeyFrame param = parameter as EditActionParameterVolumeKeyFrame;

            ISequenceVolumeKeyframeCommand command = CreateCommand<ISequenceVolumeKeyframeCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.Position = param.Position;
            command.TrackIndex = param.TrackIndex;
            command.ObjectIndex = param.ClipIndex;
            // Volume and Shift come straight from the parameter, and SnapVolume is always false
            // for this command.
            command.Volume = param.Value;
            command.Shift = param.Shift;
            command.SnapVolume = false;

            // Each listed ViewKeyFrameListAction maps to the SequenceVolumeKeyframeAction of the
            // same name. Any action not listed here, SetFocus for example, falls to default and
            // returns the error result without running the command.
            switch (param.Action)
            {
                case ViewKeyFrameListAction.Add:
                    command.Action = SequenceVolumeKeyframeAction.Add;
                    break;
                case ViewKeyFrameListAction.Adjust:
                    command.Action = SequenceVolumeKeyframeAction.Set;
                    break;
                case ViewKeyFrameListAction.Copy:
                    command.Action = SequenceVolumeKeyframeAction.Copy;
                    break;
                case ViewKeyFrameListAction.Fade:
                    command.Action = SequenceVolumeKeyframeAction.Fade;
                    break;
                case ViewKeyFrameListAction.Move:
                    command.Action = SequenceVolumeKeyframeAction.Move;
                    break;
                case ViewKeyFrameListAction.Paste:
                    command.Action = SequenceVolumeKeyframeAction.Paste;
                    break;
                case ViewKeyFrameListAction.Ramp:
                    command.Action = SequenceVolumeKeyframeAction.Ramp;
                    break;
                case ViewKeyFrameListAction.Remove:
                    command.Action = SequenceVolumeKeyframeAction.Remove;
                    break;
                case ViewKeyFrameListAction.RemoveSingleKeyFrame:
                    command.Action = SequenceVolumeKeyframeAction.RemoveSingleKeyFrame;
                    break;
                case ViewKeyFrameListAction.Trim:
                    command.Action = SequenceVolumeKeyframeAction.Trim;
                    break;
                case ViewKeyFrameListAction.TrimTo:
                    command.Action = SequenceVolumeKeyframeAction.TrimTo;
                    break;
                default:
                    return result;
            }

            // Simulate runs the command asynchronously, as a preview; the other action types run
            // it at once. testOnly only asks whether it could run.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        /// <summary>
        /// Changes a clip's volume through an ISequenceTrackKnobCommand rather than the keyframe
        /// command. It always sets bAddKeyframe and passes the parameter's SnapRange.
        /// </summary>
        private IEditActionResult DoEditAction_volumeKeyFrameAdjust(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterVolumeKeyFrame param = parameter as EditActionParameterVolumeKeyFrame;

            ISequenceTrackKnobCommand command = CreateCommand<ISequenceTrackKnobCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.Position = param.Position;
            command.TrackIndex = param.TrackIndex;
            command.ObjectIndex = param.ClipIndex;
            command.Volume = param.Value;
            command.SnapRange = param.SnapRange;
            command.bAddKeyframe = true;

            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        /// <summary>
        /// Picks one of three pan commands by param.Action. Remove builds the delete-all panning
        /// command for the clip, and RemoveSingleKeyFrame builds the delete command at Position.
        /// SetFocus sends a knob command carrying only Focus beside the indices. Any other action
        /// sends a knob command with position, snap range, X and Y, LFE, focus and force-keyframe
        /// values.
        /// </summary>
        private IEditActionResult DoEditAction_panKeyFrame(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterPanKeyFrame param = parameter as EditActionParameterPanKeyFrame;
            Braveren.PinnacleServices.Commands.ICommand command = null;

            switch (param.Action)
            {
                case ViewKeyFrameListAction.Remove:
                    {
                        ISequenceTrackPanningDeleteAllCommand c = CreateCommand<ISequenceTrackPanningDeleteAllCommand>();
                        c.SetSequence(GetSequence());
                        c.SetEditMode(EditMode);
                        c.TrackIndex = param.TrackIndex;
                        c.ObjectIndex = param.ClipIndex;
                        command = c;
                    }
                    break;
                case ViewKeyFrameListAction.RemoveSingleKeyFrame:
                    {
                        ISequenceTrackPanningDeleteCommand c = CreateCommand<ISequenceTrackPanningDeleteCommand>();
                        c.SetSequence(GetSequence());
                        c.SetEditMode(EditMode);
                        c.Position = param.Position;
                        c.TrackIndex = param.TrackIndex;
                        c.ObjectIndex = param.ClipIndex;
                        command = c;
                    }
                    break;
                case ViewKeyFrameListAction.SetFocus:
                    {
                        ISequenceTrackPanKnobCommand c = CreateCommand<ISequenceTrackPanKnobCommand>();
                        c.SetSequence(GetSequence());
                        c.SetEditMode(EditMode);
                        c.Position = param.Position;
                        c.TrackIndex = param.TrackIndex;
                        c.ObjectIndex = param.ClipIndex;
                        c.Focus = param.Focus;
                        command = c                ;
                    }
                    break;
                default:
                    ISequenceTrackPanKnobCommand c2 = CreateCommand<ISequenceTrackPanKnobCommand>();
                    c2.SetSequence(GetSequence());
                    c2.SetEditMode(EditMode);
                    c2.Position = param.Position;
                    c2.SnapRange = param.SnapRange;
                    c2.TrackIndex = param.TrackIndex;
                    c2.ObjectIndex = param.ClipIndex;
                    c2.XPos = param.XPos;
                    c2.YPos = param.YPos;
                    c2.LFE = param.LFE;
                    c2.Focus = param.Focus;
                    c2.bForceKeyframe = param.bForceKeyframe;
                    command = c2;
                    break;
            }

            // Returns the error result without running anything when no command was built.
            if (command == null)
            {
                return result;
            }
            
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        /// <summary>
        /// Applies the speed effect to each selected Video, Audio or Group clip on every track. It
        /// creates one IClipSpeedApplyEffectCommand per clip from the same
        /// EditActionParameterApplySpeedEffect. Each run overwrites CanDo, so it ends as the
        /// outcome of the last command, and when no selected clip qualifies the error result comes
        /// back unchanged.
        /// </summary>
        private IEditActionResult DoEditAction_clipApplySpeedEffect(EditActionType actionType,
            EditActionParameterBase parameter, bool testOnly)
        {
           if (actionType == EditActionType.Cancel)
           {
              return EditActionResultBase.SuccessResult;
           }

           IEditActionResult result = EditActionResultBase.ErrorResult;

           // Track and clip indices are unsigned and bounded by GetTrackCount and GetTrackLength;
           // a null track is skipped.
           for (uint ti = 0; ti < Sequence.GetTrackCount(); ti++)
           {
              ITrack track = Sequence.GetTrack(ti);
              if (null != track)
              {
                 for (uint ci = 0; ci < track.GetTrackLength(); ci++)
                 {
                    IBaseClip bc = track.GetClip(ci);
                    // Only selected clips are considered, and of those only the three object types
                    // listed; other selected objects are passed over.
                    if (track.IsSelected(ci))
                    {
                        if (bc.ObjectType == ObjectType.Video || bc.ObjectType == ObjectType.Audio
                            || bc.ObjectType == ObjectType.Group)
                        {
                            {
                                var c = CreateCommand<IClipSpeedApplyEffectCommand>();
                                var p = parameter as EditActionParameterApplySpeedEffect;
                                c.SetSequence(GetSequence());
                                c.SetEditMode(EditMode);
                                c.ClipIndex = ci;
                                c.TrackIndex = ti;
                                c.AnchorPosition = p.AnchorPosition;
                                c.Speed = p.Speed;
                                c.Mode = p.SpeedMode;
                                c.HoldPitch = p.HoldPitch;
                                c.Reverse = p.Reverse;
                                c.Smooth = p.Smooth;

                                // Each command runs as soon as it is built, with the same Simulate
                                // and testOnly flags, so clips are handled one at a time in track
                                // order, then clip order.
                                result.CanDo = ExecuteCommand(c, actionType == EditActionType.Simulate, testOnly);
                            }
                        }
                    }
                 }
              }
           }

           return result;
        }

       /// <summary>
       /// Sets only the speed and anchor position of the one clip given by TrackIndex and
       /// ClipIndex; speed mode and options are set by the two methods below.
       /// </summary>
       private IEditActionResult DoEditAction_clipSetSpeed(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
       {
          if (actionType == EditActionType.Cancel)
          {
             return EditActionResultBase.SuccessResult;
          }

          IEditActionResult result = EditActionResultBase.ErrorResult;

          IClipSpeedSetSpeedCommand command = CreateCommand<IClipSpeedSetSpeedCommand>();
          EditActionParameterSetSpeed param = parameter as EditActionParameterSetSpeed;
          command.SetSequence(GetSequence());
          command.SetEditMode(EditMode);
          command.ClipIndex = param.ClipIndex;
          command.TrackIndex = param.TrackIndex;
          command.AnchorPosition = param.AnchorPosition;
          command.Speed = param.Speed;
          result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

          return result;
       }

       /// <summary>
       /// Sets only the speed mode of one clip, addressed by track and clip index.
       /// </summary>
       private IEditActionResult DoEditAction_clipSetSpeedMode(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
       {
          if (actionType == EditActionType.Cancel)
          {
             return EditActionResultBase.SuccessResult;
          }

          IEditActionResult result = EditActionResultBase.ErrorResult;

          IClipSpeedSetModeCommand command = CreateCommand<IClipSpeedSetModeCommand>();
          EditActionParameterSetSpeedMode param = parameter as EditActionParameterSetSpeedMode;
          command.SetSequence(GetSequence());
          command.SetEditMode(EditMode);
          command.ClipIndex = param.ClipIndex;
          command.TrackIndex = param.TrackIndex;
          command.Mode = param.SpeedMode;
          result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

          return result;
       }

       /// <summary>
       /// Sets only the hold-pitch, reverse and smooth options of one clip. These are the same
       /// three options DoEditAction_clipApplySpeedEffect passes along with speed and mode.
       /// </summary>
       private IEditActionResult DoEditAction_clipSetSpeedOptions(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
       {
          if (actionType == EditActionType.Cancel)
          {
             return EditActionResultBase.SuccessResult;
          }

          IEditActionResult result = EditActionResultBase.ErrorResult;

          IClipSpeedSetOptionsCommand command = CreateCommand<IClipSpeedSetOptionsCommand>();
          EditActionParameterSetSpeedOptions param = parameter as EditActionParameterSetSpeedOptions;
          command.SetSequence(GetSequence());
          command.SetEditMode(EditMode);
          command.ClipIndex = param.ClipIndex;
          command.TrackIndex = param.TrackIndex;
          command.HoldPitch = param.HoldPitch;
          command.Reverse = param.Reverse;
          command.Smooth = param.Smooth;
          result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

          return result;
       }

        /// <summary>
        /// Copies a clip's fade-in or fade-out to the clipboard. CanDo depends only on whether the
        /// track exists, and the clipboard is written only when the track returns a clipboard
        /// object for the clip.
        /// </summary>
        private IEditActionResult DoEditAction_copyTransition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterCopyTransition param = parameter as EditActionParameterCopyTransition;

            ITrack track = Sequence.GetTrack(param.TrackIndex);
            result.CanDo = track != null;

            if (testOnly)
            {
                return result;
            }

            if (track != null)
            {
                IClipboardObject clipBoardObj;
                // Any TransitionType other than FadeIn, None included, reads the fade-out
                // clipboard.
                if (param.TransitionType == TransitionType.FadeIn)
                {
                    clipBoardObj = track.GetFadeInClipboard(param.ClipIndex);
                }
                else
                {
                    clipBoardObj = track.GetFadeOutClipboard(param.ClipIndex);
                }

                if (clipBoardObj != null)
                {
                    // The object is stored in a new DataObject under the IClipboardObject format
                    // through the non-serialized helper, and the DataObject is handed to
                    // ClipboardWrapper.
                    DataObject clipboardData = new DataObject();
                    DataObjectHelper.SetDataNonSerialized(clipboardData, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipBoardObj);
                    ClipboardWrapper.SetDataObject(clipboardData);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs an ISequenceRippleTransitionCommand for a clip's transition. It returns the error
        /// result when the track is missing, when zero or one clips are selected, or when no
        /// transition type can be found.
        /// </summary>
        private IEditActionResult DoEditAction_rippleTransition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterCopyTransition param = parameter as EditActionParameterCopyTransition;

            ITrack track = Sequence.GetTrack(param.TrackIndex);
            if (track == null)
            {
                return result;
            }

            // When the caller passes None, the type is taken from the clip itself. A fade-in wins
            // over a fade-out, and with neither, tType stays None and no command runs.
            TransitionType tType = param.TransitionType;
            if (param.TransitionType == TransitionType.None)
            {
                // we need to find out which transition it is
                if (track.GetFadeIn(param.ClipIndex) != null)
                    tType = TransitionType.FadeIn;
                else if (track.GetFadeOut(param.ClipIndex) != null)
                    tType = TransitionType.FadeOut;
            }

            // The selected-clip count is checked after the type is worked out; a count of zero or
            // one returns before any command is created.
            if (SequenceHelper.GetSelectedClipsCount(Sequence) <= 1)
            {
               return result;
            }
            if (tType != TransitionType.None)
            {
                IProjectSettingsInspectorControlPanelModel tmp = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                {
                    ISequenceRippleTransitionCommand command = CreateCommand<ISequenceRippleTransitionCommand>();
                    if (command != null)
                    {
                        command.SetSequence(GetSequence());
                        command.SetEditMode(EditMode);
                        command.TrackIndex = param.TrackIndex;
                        command.ClipIndex = param.ClipIndex;
                        command.Type = tType;
                        // IsOverlap comes from the project settings panel model when
                        // PublicInterface returns one, and is false when it returns null.
                        command.IsOverlap = tmp != null && tmp.IsOverLapOrMaintainTimeline;
                        result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes transitions with a command given only the sequence and edit mode, so this method
        /// takes no edit parameter, and which transitions are affected is left to the command.
        /// </summary>
        private IEditActionResult DoEditAction_removeTransition(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceRemoveTransitionCommand command = CreateCommand<ISequenceRemoveTransitionCommand>();
            if (command != null)
            {
                command.SetSequence(GetSequence());
                command.SetEditMode(EditMode);
                result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            }

            return result;
        }

        /// <summary>
        /// Copies the clip's corrections to the clipboard. The parameter must be an
        /// EditActionParameterTrackClipIndex. A missing track, clip, ICorrections view or clipboard
        /// object each leaves clipBoardObj null, which makes CanDo false.
        /// </summary>
        private IEditActionResult DoEditAction_copyAllCorrection(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // get clipboard item
            IClipboardObject clipBoardObj = null;
            if (parameter is EditActionParameterTrackClipIndex)
            {
                EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;
                ITrack track = Sequence.GetTrack(param.TrackIndex);
                IBaseClip clip = track == null ? null : track.GetClip(param.ClipIndex);
                ICorrections corrections = clip == null ? null : clip.As<ICorrections>();
                clipBoardObj = corrections == null ? null : corrections.CorrectionsClipboard;
            }
            result.CanDo = clipBoardObj != null;

            // Returning here when testOnly is set keeps a test from touching the clipboard, and a
            // false CanDo returns the error result with nothing copied.
            if (testOnly || !result.CanDo)
            {
                return result;
            }

            DataObject clipboardData = new DataObject();
            DataObjectHelper.SetDataNonSerialized(clipboardData, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipBoardObj);
            ClipboardWrapper.SetDataObject(clipboardData);

            return result;
        }

        /// <summary>
        /// Follows the same steps as DoEditAction_copyAllCorrection, but reads the ColorsClipboard
        /// of the clip's IColors view.
        /// </summary>
        private IEditActionResult DoEditAction_copyColor(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // get clipboard item
            IClipboardObject clipBoardObj = null;
            if (parameter is EditActionParameterTrackClipIndex)
            {
                EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;
                ITrack track = Sequence.GetTrack(param.TrackIndex);
                IBaseClip clip = track == null ? null : track.GetClip(param.ClipIndex);
                IColors colors = clip == null ? null : clip.As<IColors>();
                clipBoardObj = colors == null ? null : colors.ColorsClipboard;
            }
            result.CanDo = clipBoardObj != null;

            if (testOnly || !result.CanDo)
            {
                return result;
            }

            DataObject clipboardData = new DataObject();
            DataObjectHelper.SetDataNonSerialized(clipboardData, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipBoardObj);
            ClipboardWrapper.SetDataObject(clipboardData);

            return result;
        }

        /// <summary>
        /// Follows the same steps as the other copy methods, except that the clipboard object comes
        /// from the track's GetPanoramaClipBoard for the clip index rather than from a view on the
        /// clip.
        /// </summary>
        private IEditActionResult DoEditAction_copyPanorama(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // get clipboard item
            IClipboardObject clipBoardObj = null;
            if (parameter is EditActionParameterTrackClipIndex)
            {
                EditActionParameterTrackClipIndex param = parameter as EditActionParameterTrackClipIndex;
                ITrack track = Sequence.GetTrack(param.TrackIndex);
                clipBoardObj = track == null ? null : track.GetPanoramaClipBoard(param.ClipIndex);
            }
            result.CanDo = clipBoardObj != null;

            if (testOnly || !result.CanDo)
            {
                return result;
            }

            DataObject clipboardData = new DataObject();
            DataObjectHelper.SetDataNonSerialized(clipboardData, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipBoardObj);
            ClipboardWrapper.SetDataObject(clipboardData);

            return result;
        }
    }
}
