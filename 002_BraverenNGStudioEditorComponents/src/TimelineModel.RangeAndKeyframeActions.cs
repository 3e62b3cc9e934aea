/*
 * Carries out the timeline's range, track and transparency-keyframe edit actions, each returning
 * an IEditActionResult. Every DoEditAction_ method returns before doing anything when the action
 * type is Cancel. The range, selection and track methods bind a sequence command to the current
 * sequence and EditMode and run it through a three-argument ExecuteCommand with a simulate flag.
 * The keyframe methods build IPropertyChangedCommand objects against a clip's effect and run them
 * through the two-argument ExecuteCommand below, whose flag decides between a synchronous commit
 * and an asynchronous run. Move and Slip drags share the tmp_dragkvpList snapshot from their first
 * call until the DoIt call clears it.
 */
#region USING

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Nodes;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Sequence.Import;
using Braveren.PinnacleServices.Synthesis;
using Braveren.NGStudio.JohanssonTools;
using Braveren.Sharp.Graphics;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

using MTime = Braveren.PinnacleServices.MTime;

#endregion

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
	public partial class TimelineModel : SequenceModel {

        /// <summary>
        /// Used both as the ID of the transparency parameter and as a direct index into an effect's
        /// Parameters list; Effect-type changes skip the parameter with this ID, and
        /// Transparency-type changes touch only it.
        /// </summary>
        private const int TransparencyParameterID = 6;

        #region FUNCTIONS

        /// <summary>
        /// Clears the clip selection through a sequence command; in Simulate mode the command is
        /// only simulated, so callers can test whether clearing is possible.
        /// </summary>
        private IEditActionResult DoEditAction_clearClipSelection(EditActionType actionType, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            ISequenceSelectionClearCommand cmd = CreateCommand<ISequenceSelectionClearCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            // CanDo carries the outcome of the command run, while the result object itself always
            // starts as SuccessResult here.
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;
        }

        /// <summary>
        /// Deletes the selected clips through a sequence command and then asks listeners to refresh
        /// the panorama view.
        /// </summary>
        private IEditActionResult DoEditAction_clipDelete(EditActionType actionType, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            ISequenceDeleteSelectedCommand cmd = CreateCommand<ISequenceDeleteSelectedCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            // Raised on every non-Cancel call, including simulated and test-only ones and ones
            // where CanDo is false.
            OnPropertyChanged("UpdatePanoramaView");

            return result;

        }

        /// <summary>
        /// Sets the sequence's range from a range-set parameter, but only when the range feature is
        /// enabled; otherwise it returns ErrorResult without building a command.
        /// </summary>
        private IEditActionResult DoEditAction_rangeSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.FEATURE_RANGE)) {
                return EditActionResultBase.ErrorResult;
            }

            EditActionParameterRangeSet rightParameter = parameter as EditActionParameterRangeSet;

            // Both ends are aligned to the video frame length so the range always falls on frame
            // boundaries.
            MTime start = new MTime(rightParameter.Start).Align(VideoFormat.FrameLength);
            MTime end = new MTime(rightParameter.End).Align(VideoFormat.FrameLength);

            // After alignment an empty or reversed range is rejected; for example, a start and end
            // that align to the same frame give end == start and return ErrorResult.
            if (end <= start) {
                return EditActionResultBase.ErrorResult;
            }

            ISequenceSetRangeCommand cmd = CreateCommand<ISequenceSetRangeCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            cmd.Start = start;
            cmd.End = end;
            // The magnetic frame count is passed so the command can snap the range ends.
            cmd.SnapFrames = this.MagneticFrames;

            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);            
            return result;       
        }

        /// <summary>
        /// Moves or copies the active range, depending on copy, so that it is shifted by the
        /// distance from its start to the scrubber.
        /// </summary>
        private IEditActionResult DoEditAction_rangeMoveCopy(EditActionType actionType, bool copy, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            MTime fullStart;
            MTime fullEnd;
            // Without an active range there is nothing to move, so ErrorResult is returned before
            // any command is built.
            if (Sequence.GetActiveRange(out fullStart, out fullEnd) == false) {
                return result;
            }

            ISequenceMoveRangeCommand cmd = CreateCommand<ISequenceMoveRangeCommand>();
            cmd.Copy = copy;
			// The shift is the offset from the range start to the scrubber; for a range starting
			// at 10 s with the scrubber at 25 s, TimeShift is 15 s, and a scrubber before the
			// start gives a negative shift.
			cmd.TimeShift = (MTime)ScrubberTime - fullStart;
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            
            return result;       
        }

        /// <summary>
        /// Runs the command that deletes gaps in the range of the current sequence; unlike the
        /// range methods above, it starts from ErrorResult and relies on CanDo from the command
        /// run.
        /// </summary>
        private IEditActionResult DoEditAction_rangeDeleteGaps(EditActionType actionType, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceDeleteRangeGapsCommand cmd = CreateCommand<ISequenceDeleteRangeGapsCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            
            return result;       
        }

        /// <summary>
        /// Runs the range delete command on the current sequence; the range itself is not read
        /// here.
        /// </summary>
        private IEditActionResult DoEditAction_rangeDelete(EditActionType actionType, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceDeleteRangeCommand cmd = CreateCommand<ISequenceDeleteRangeCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            
            return result;       
        }

        /// <summary>
        /// Runs the range clear command on the current sequence and edit mode.
        /// </summary>
        private IEditActionResult DoEditAction_rangeClear(EditActionType actionType, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceClearRangeCommand cmd = CreateCommand<ISequenceClearRangeCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
           
            return result;       
        }

        /// <summary>
        /// Marks the track given by the track-index parameter as the main track.
        /// </summary>
        private IEditActionResult DoEditAction_setMainTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrackIndex rightParameter = parameter as EditActionParameterTrackIndex;

            ISequenceSetMainTrackCommand cmd = CreateCommand<ISequenceSetMainTrackCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            cmd.TrackIndex = rightParameter.TrackIndex;
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
           
            return result;       
        }

        /// <summary>
        /// Marks the track given by the track-index parameter as the story track, with the same
        /// structure as the main-track action.
        /// </summary>
        private IEditActionResult DoEditAction_setStoryTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrackIndex rightParameter = parameter as EditActionParameterTrackIndex;

            ISequenceSetStoryTrackCommand cmd = CreateCommand<ISequenceSetStoryTrackCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            cmd.TrackIndex = rightParameter.TrackIndex;
            result.CanDo = ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            
            return result;       
        }

        /// <summary>
        /// Turns keyframing on or off for an effect's transparency parameter or for its other
        /// parameters, positioned at the scrubber's time inside the clip. Unlike the other actions,
        /// Cancel returns ErrorResult here.
        /// </summary>
        private IEditActionResult DoEditAction_PropertyParameterChange(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {

            EditActionPropertyParameterChange rightParameter = parameter as EditActionPropertyParameterChange;

            if (actionType == EditActionType.Cancel || rightParameter == null || Sequence == null) {
                return EditActionResultBase.ErrorResult;
            }
            
            ITrack track = Sequence.GetTrack(rightParameter.TrackIndex);
            // The property is taken from the effect by its own categories; a missing property or
            // track stops the action with ErrorResult.
            IOperatorProperty property = rightParameter.Effect.GetProperty(rightParameter.Effect.Categories);

            if (property == null || track == null) {
                return EditActionResultBase.ErrorResult;
            }

            // Only DoIt commits the change; every other non-Cancel type, such as Simulate, runs
            // the command as a simulation.
            bool execute = (actionType == EditActionType.DoIt);

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null) {
                return EditActionResultBase.ErrorResult;
            }
            
            int exclude = TransparencyParameterID;
            List<int> parameterIDs = new List<int>();
            // Transparency targets just the transparency parameter, Effect targets every parameter
            // except it, and any other PropertyType leaves the ID list empty.
            switch (rightParameter.PropertyType) {
                case PropertyType.Transparency:
                    parameterIDs.Add(exclude);
                    break;
                case PropertyType.Effect:
                    foreach (IParameter p in property.Parameters) {
                        if (p.ID != exclude) {
                            parameterIDs.Add(p.ID);
                        }
                    }
                    break;
            }

            IPropertyChangedCommand cmd = commandRegistry.CreateCommand<IPropertyChangedCommand>();
            cmd.Simulate = (!execute); 

            cmd.EffectId = rightParameter.Effect.ObjectId;
            // EnableKeyframe picks whether keyframing is switched on or off for the chosen
            // parameters.
            cmd.SetAction(rightParameter.EnableKeyframe ? OperatorParameterAction.eUserPropActn_Enable_Keyframe : OperatorParameterAction.eUserPropActn_Disable_Keyframe);
            cmd.SetParameterIDs(parameterIDs.ToArray());
            cmd.EffectDuration = track.GetDuration(rightParameter.ClipIndex);
            // The scrubber time is turned into a time inside the clip and aligned to the frame
            // length, so the command works in clip-local time.
            cmd.SetPosition(SequenceHelper.TimelineTimeToClipTime(ScrubberTime, track, rightParameter.ClipIndex).Align(FrameLength));
            cmd.ChangeType = rightParameter.PropertyType;
            // No interpolation actions are sent; the enable or disable action alone carries the
            // change.
            cmd.SetActions(null);
            cmd.KeySnapTolerance = FrameLength;

            // The result does not reflect whether the command ran; SuccessResult is returned even
            // if the command context could not be locked.
            this.ExecuteCommand(cmd, execute);

            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Dispatches a transparency keyframe request for one clip to the matching helper, based on
        /// the parameter's Action. The clip's transparency effect is looked up first and a missing
        /// effect returns ErrorResult.
        /// </summary>
        private IEditActionResult DoEditAction_TransparencyKeyframs(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.ErrorResult;
            }

            EditActionParameterVolumeKeyFrame rightParameter = parameter as EditActionParameterVolumeKeyFrame;
            if (rightParameter == null) {
                return EditActionResultBase.ErrorResult;
            }

            ITrack track = Sequence.GetTrack(rightParameter.TrackIndex);
            if (track == null) {
                return EditActionResultBase.ErrorResult;
            }

            // The effect is found on the given track and clip by a fixed GUID.
            IEffect property = GetEffect(rightParameter.TrackIndex,
                                             rightParameter.ClipIndex,
                                             new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D"));
            if (property == null) return EditActionResultBase.ErrorResult;

            switch (rightParameter.Action) {
                case ViewKeyFrameListAction.Add:
                    {
                        // Add is resolved here into either adding a keyframe or changing
                        // the one already at this position, so a second click at an existing
                        // keyframe edits it instead of duplicating it.
                        ViewKeyFrameListAction action = Braveren.NGStudio.EditorComponents.MovieEditorComponents.SequenceHelper.GetTransparencyEffectKey(Sequence,
                                           rightParameter.TrackIndex, rightParameter.ClipIndex, rightParameter.Position);
                        // Only Add and Adjust from the resolution are handled; any other resolved
                        // value makes this branch do nothing.
                        switch (action) {
                            case ViewKeyFrameListAction.Add:
                                // A new keyframe is handed to EffectKeyframeAction_Level along
                                // with the clip's duration.
                                EffectKeyframeAction_Level(property, track.GetDuration(rightParameter.ClipIndex),
                                    actionType, rightParameter, testOnly);
                                break;
                            case ViewKeyFrameListAction.Adjust:
                                OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];
                                // The parameter value is scaled by 100 before being set, so a
                                // Value of 0.4 writes 40 at the clicked position.
                                actions[0] = GetSetAction(TransparencyParameterID, rightParameter.Value * 100, rightParameter.Position);
                                this.ExecutePropertyEffectChange(actions, property, track.GetDuration(rightParameter.ClipIndex),
                                    PropertyType.Transparency, actionType == EditActionType.DoIt);
                                break;
                        }
                    }
                    break;
                // An explicit Adjust request goes to the same level helper as a new keyframe.
                case ViewKeyFrameListAction.Adjust:
                    EffectKeyframeAction_Level(property, track.GetDuration(rightParameter.ClipIndex),
                                    actionType, rightParameter, testOnly);
                    break;
                // A keyframe drag; repeated calls during the drag reuse the shared snapshot in
                // tmp_dragkvpList.
                case ViewKeyFrameListAction.Move:
                    EffectKeyframeAction_Move(property, track.GetDuration(rightParameter.ClipIndex),
                                   actionType, rightParameter, testOnly);
                        break;
                // Slipping shifts keyframes in time through the same drag snapshot as a move.
                case ViewKeyFrameListAction.SlipKeyFrame:
                        EffectKeyframeAction_Slip(property, track.GetDuration(rightParameter.ClipIndex), 
                                        actionType, rightParameter, testOnly);
                    break;
                case ViewKeyFrameListAction.InsertKeyFrame:
                // Insert and Toggle share one path that adds a keyframe holding the current
                // interpolated value.
                case ViewKeyFrameListAction.ToggleKeyFrame:
                    EffectKeyframeAction_Add(property, track.GetDuration(rightParameter.ClipIndex),
                                    actionType, rightParameter, testOnly);
                    break;
                case ViewKeyFrameListAction.RemoveSingleKeyFrame:
                        IOperatorProperty prop = property.GetProperty(property.Categories);
                        if (prop == null) {
                            return EditActionResultBase.ErrorResult;
                        } 
                        prop.Duration = track.GetDuration(rightParameter.ClipIndex);
                        IParameter transparency = prop.Parameters[TransparencyParameterID];
                        // Removing the only keyframe, found by exact time match, turns keyframing
                        // off for transparency instead of deleting the point, so the parameter
                        // returns to a non-keyframed state.
                        if (transparency.Keyframes.Count == 1 && transparency.Keyframes[0].key.Time == rightParameter.Position) {
                            // The nested call's result is ignored; this method still returns
                            // SuccessResult.
                            DoEditAction_PropertyParameterChange(actionType,
                                    new EditActionPropertyParameterChange(
                                        property, false,
                                        PropertyType.Transparency,
                                        rightParameter.TrackIndex,
                                        rightParameter.ClipIndex),
                                        testOnly);
                            
                        } else {
                            // Otherwise only the keyframe at exactly this position is deleted.
                            this.DeletePropertyKeyframes(property, track.GetDuration(rightParameter.ClipIndex),
                                                     rightParameter.Position, actionType, 
                                                     PropertyType.Transparency);
                        }
                    break;
                case ViewKeyFrameListAction.Remove:
                        // Remove clears transparency keyframing for the whole clip rather than one
                        // point.
                        EffectKeyframeAction_DeleteAllKey(property, track.GetDuration(rightParameter.ClipIndex),
                                    actionType, rightParameter, testOnly);
                    break;               
            }
            // SuccessResult is returned for every handled Action, and for unhandled ones, except
            // where the effect's property is missing during a single-keyframe removal.
            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Applies a track-wide transparency from a 0-to-1 style Value that is turned into a
        /// 0-to-100 transparency amount.
        /// </summary>
        private IEditActionResult DoEditAction_TransparencyTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
            if (actionType == EditActionType.Cancel) {
                return EditActionResultBase.ErrorResult;
            }

            EditActionParameterVolumeKeyFrame rightParameter = parameter as EditActionParameterVolumeKeyFrame;
            if (rightParameter == null) {
                return EditActionResultBase.ErrorResult;
            }

            ITrack track = Sequence.GetTrack(rightParameter.TrackIndex);
            if (track == null) {
                return EditActionResultBase.ErrorResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            // When the track has no transparency effect and Value is 1.0 or more, there is nothing
            // to apply, so success is returned without creating a command.
            if (GetEffect(rightParameter.TrackIndex, BraverenStudio.TransparencyPropertyEffectGUID) == null
                        && rightParameter.Value >= 1.0) {
                return result;
            }

            IApplyTrackTransparencyCommand cmd = CreateCommand<IApplyTrackTransparencyCommand>();
            cmd.SetSequence(this.GetSequence());
            cmd.SetEditMode(this.EditMode);
            cmd.TrackIndex = rightParameter.TrackIndex;
            double transparency = (rightParameter.Value * 100.0);
            // Value is scaled to a percentage, clamped to 0..100 and inverted; Value 0.25 gives 25
            // then 75, and Value 1.3 gives 130, clamped to 100, then 0.
            transparency = 100.0 - Math.Min(100.0, Math.Max(0.0, transparency));
            cmd.Transparency = transparency;
            // Here the simulate argument is true for every type other than DoIt.
            result.CanDo = ExecuteCommand(cmd, !(actionType == EditActionType.DoIt), testOnly);  
            
            return result;       
        }

        /// <summary>
        /// Deletes, for the given property type, the keyframes sitting exactly at position and
        /// commits or simulates that deletion; it returns quietly when the property, command
        /// registry or matching keyframes are missing.
        /// </summary>
        private void DeletePropertyKeyframes(IEffect property, 
                                            MTime duration, MTime position, 
                                            EditActionType actionType,
                                            PropertyType type) {
            IOperatorProperty prop = property.GetProperty(property.Categories);
            if (prop == null) {
                return;
            }

            // The duration is set on the property before its parameters and keyframes are read.
            prop.Duration = duration;
            bool executed = (actionType == EditActionType.DoIt);
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null) {
                return;
            }
            
            int exclude = TransparencyParameterID;
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            switch (type) {
                case PropertyType.Transparency:
                    IParameter param = prop.GetParameter(exclude);
                    // For Transparency nothing is deleted unless that parameter exists and has
                    // keyframing enabled.
                    if (param == null || !param.KeyframesEnabled) {
                        return;
                    }
                    foreach (Keyframe key in param.Keyframes) {
                        ParameterPoint point = key.key;
                        if (point.Time == position) {
                            OperatorInterpolationAction action = new OperatorInterpolationAction();
                            action.type = OperatorInterpolationActionType.DeleteKeyframePoint;
                            action.ParameterID = param.ID;
                            action.key = key;
                            actions.Add(action);
                            // At most one keyframe per parameter is deleted, the first whose time
                            // equals position.
                            break;
                        }
                    }
                    break;
                case PropertyType.Effect:
                    // For Effect, every parameter except the transparency one loses its keyframe
                    // at this time, if it has one.
                    foreach (IParameter p in prop.Parameters) {
                        if (p.ID != exclude) {
                            foreach (Keyframe key in p.Keyframes) {
                                if (key.key.Time == position) {
                                    OperatorInterpolationAction action = new OperatorInterpolationAction();
                                    action.type = OperatorInterpolationActionType.DeleteKeyframePoint;
                                    action.ParameterID = p.ID;
                                    action.key = key;
                                    actions.Add(action);
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }

            // No command is issued when no keyframe matched, so a click on an empty spot has no
            // effect.
            if (actions.Count == 0) {
                return;
            }
            
                IPropertyChangedCommand cmd = commandRegistry.CreateCommand<IPropertyChangedCommand>();
                cmd.Simulate = (!executed);
                cmd.EffectId = property.ObjectId;
                // The action and parameter ID list are left empty because the delete actions
                // themselves carry the parameter IDs and keys.
                cmd.SetAction(OperatorParameterAction.None);
                cmd.SetParameterIDs(null);
                cmd.EffectDuration = duration;
                cmd.SetPosition(position.Align(FrameLength));
                cmd.ChangeType = type;
                cmd.SetActions(actions.ToArray());
                cmd.KeySnapTolerance = FrameLength;

                this.ExecuteCommand(cmd, executed);
        }

        /// <summary>
        /// Runs a property command only if the command sequence's context can be locked without
        /// waiting (timeout 0); if the lock fails, the command is silently not run.
        /// </summary>
        private void ExecuteCommand(Braveren.PinnacleServices.Commands.ICommand cmd, bool commit)
        {
            if (this.CommandSequence.TryLockContext(cmd, 0))
            {
                // A commit executes synchronously; otherwise the command, already marked as a
                // simulation by the caller, runs asynchronously with no callbacks.
                if (commit)
                {
                    this.CommandSequence.Execute(cmd);
                }
                else
                {
                    this.CommandSequence.ExecuteAsync(cmd, null, null);
                }
            }
        }

        /// <summary>
        /// Removes all transparency keyframing from a clip by disabling keyframes on the
        /// transparency parameter and setting its value to 100 at the given position.
        /// </summary>
        private void EffectKeyframeAction_DeleteAllKey(IEffect property, MTime ClipDuration, 
                                        EditActionType actionType, 
                                        EditActionParameterVolumeKeyFrame param,
                                        bool testOnly) {
            IOperatorProperty prop = property.GetProperty(property.Categories);
            if (prop == null) return;
            bool executed = actionType == EditActionType.DoIt;

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (commandRegistry == null) {
                return;
            }
            int parameterId = TransparencyParameterID;
            List<int> parameterIDs = new List<int> { parameterId };
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];
            // The value 100 is written through a set action at param.Position together with the
            // disable action.
            actions[0] = GetSetAction(parameterId, 100, param.Position);

            IPropertyChangedCommand cmd = commandRegistry.CreateCommand<IPropertyChangedCommand>();
            cmd.Simulate = (!executed);
            cmd.EffectId = property.ObjectId;
            cmd.SetAction(OperatorParameterAction.eUserPropActn_Disable_Keyframe);
            cmd.SetParameterIDs(parameterIDs.ToArray());
            cmd.EffectDuration = ClipDuration;
            // The command position is clip time zero rather than the clicked position.
            cmd.SetPosition((MTime)0.0);
            cmd.ChangeType = PropertyType.Transparency;
            cmd.SetActions(actions);
            cmd.KeySnapTolerance = FrameLength;

            this.ExecuteCommand(cmd, executed);
        }

        /// <summary>
        /// Inserts a transparency keyframe at the frame-aligned position holding the value the
        /// curve already has there, so the curve's value at that time stays the same.
        /// </summary>
        private void EffectKeyframeAction_Add(IEffect property, MTime ClipDuration, 
                                        EditActionType actionType, 
                                        EditActionParameterVolumeKeyFrame param, 
                                        bool testOnly)
        {
            IOperatorProperty prop = property.GetProperty(property.Categories);
            if (prop == null) {
                return;
            }
            prop.Duration = ClipDuration;
            // The interpolated value is read at the aligned time; if it is not a double-typed
            // value, nothing is inserted.
            ParameterValue value = prop.Parameters[TransparencyParameterID].InterpolatedValue(param.Position.Align(FrameLength));
            TypedParameterValue<double> typedValue = value as TypedParameterValue<double>;
            if (typedValue == null) {
                return;
            }
            
            double tmp = typedValue.Value;
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[1];
            actions[0] = GetSetAction(TransparencyParameterID, tmp, param.Position.Align(FrameLength));
            this.ExecutePropertyEffectChange(actions, property, ClipDuration,
                                             PropertyType.Transparency, actionType == EditActionType.DoIt);
        }

        /// <summary>
        /// Slips transparency keyframes in time by param.Shift, using a keyframe snapshot that
        /// lives for the whole drag.
        /// </summary>
        private void EffectKeyframeAction_Slip(IEffect property, MTime ClipDuration, 
                                        EditActionType actionType, 
                                        EditActionParameterVolumeKeyFrame param,
                                        bool testOnly)
        {
            IOperatorProperty prop = property.GetProperty(property.Categories);
            prop.Duration = ClipDuration;
            // The snapshot is built only on the first call of a drag; SeekOffset records that
            // first position, and later calls reuse the same list.
            if (tmp_dragkvpList == null) {
                tmp_dragkvpList = new KeyframedParametersList();
                tmp_dragkvpList.EffectID = property.ObjectId;
                tmp_dragkvpList.EffectDuration = ClipDuration;
                tmp_dragkvpList.CommandSequence = this.CommandSequence;
                tmp_dragkvpList.SeekCommand = null;
                tmp_dragkvpList.SeekOffset = param.Position;
                tmp_dragkvpList.FrameLength = FrameLength;
                Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframeList kfList = new Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframeList();
                kfList.ParameterID = TransparencyParameterID;
                // The keyframes are copied into a new list so the snapshot stays fixed while the
                // drag changes the live parameter.
                List<Keyframe> tmpKey = new List<Keyframe>(prop.Parameters[TransparencyParameterID].Keyframes);
                foreach (Keyframe key in tmpKey) {
                    kfList.Add(new KeyframeListItem(key, "Transparency"));
                }
                tmp_dragkvpList.Add(kfList);
            }

            // The last argument commits on DoIt and only previews the slip otherwise.
            tmp_dragkvpList.Slip(param.Position, param.Shift, actionType == EditActionType.DoIt);
            if (actionType == EditActionType.DoIt) {
                // Clearing the snapshot after the commit makes the next drag start from fresh
                // keyframes.
                tmp_dragkvpList = null;
            }
            return;
        }

        /// <summary>
        /// Moves transparency keyframes by param.Shift while setting the dragged key's level, using
        /// the same drag snapshot as the slip action.
        /// </summary>
        private void EffectKeyframeAction_Move(IEffect property, MTime ClipDuration, 
                                        EditActionType actionType, 
                                        EditActionParameterVolumeKeyFrame param,
                                        bool testOnly)
        {
            IOperatorProperty prop = property.GetProperty(property.Categories);
            prop.Duration = ClipDuration;
            double value = param.Value * 100.0;
            // The level is scaled and clamped to 0..100; Value 0.4 gives 40 and Value -0.2 gives
            // 0.
            value = Math.Min(100.0, Math.Max(0.0, value));
            if (tmp_dragkvpList == null) {
                tmp_dragkvpList = new KeyframedParametersList();
                tmp_dragkvpList.EffectID = property.ObjectId;
                tmp_dragkvpList.EffectDuration = ClipDuration;
                tmp_dragkvpList.CommandSequence = this.CommandSequence;
                tmp_dragkvpList.SeekCommand = null;
                tmp_dragkvpList.SeekOffset = param.Position;
                tmp_dragkvpList.FrameLength = FrameLength;
                
                Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframeList kfList = new Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframeList();
                List<Keyframe> tmpKey = new List<Keyframe>(prop.Parameters[TransparencyParameterID].Keyframes);
                kfList.ParameterID = TransparencyParameterID;
                foreach (Keyframe key in tmpKey) {
                    kfList.Add(new KeyframeListItem(key, "Transparency"));
                }
                tmp_dragkvpList.Add(kfList);
            }
            // Position, shift and level go to the snapshot, which commits on DoIt and previews
            // otherwise.
            tmp_dragkvpList.TransparencyKeyframeMove(param.Position, param.Shift, value, actionType == EditActionType.DoIt);
            // After the commit the snapshot is dropped so a later drag rebuilds it from the
            // current keyframes.
            if (actionType == EditActionType.DoIt) {
                tmp_dragkvpList = null;
            }
        }
        #endregion
    }
}
