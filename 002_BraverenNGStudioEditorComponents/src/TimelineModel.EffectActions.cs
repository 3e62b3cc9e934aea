/*
 * Carries out the timeline's effect-related edit actions: slicing and disbanding, adding and
 * deleting clip effects and panorama effects, inserting a rotation operator, applying presets,
 * dropping or toggling keyframes, and a clip volume-key check. Most handlers cast the generic
 * parameter to their own type, look up the track through Sequence, create a command with
 * CreateCommand, bind it with SetSequence and SetEditMode, and pass it to ExecuteCommand with a
 * simulate flag taken from actionType plus the caller's testOnly flag. A few handlers skip that
 * path and run through CommandSequence.Execute or ExecutePropertyChange, so testOnly does not gate
 * them. Effect add and delete first send panorama parameters, then virtual-track parameters, to
 * their own handlers. OnCommandExecuted keeps _insertedClips pointing at the clips from the latest
 * successful undoable insert.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.PinnacleServices.VideoEngine.Operators;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.WPFLayoutToolkit;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, IModel, IEditActions, ICommandSequenceHolder, INestedObjectEditorHost, IStuffInsert, IVolumeOperator, INotifyPropertyChanged, IResolutionSettings
    {
        /// <summary>
        /// Runs after commands execute. Only a successful insert or stuff-insert command in a user-
        /// or system-undoable mode reaches OnSequenceSourceInserted. Failed runs and other
        /// execution modes leave _insertedClips as it was.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            ICommandInfo info = e.CustomCommandInfo;

            // The check compares the exact interface types. A command registered under some other
            // type is ignored even if it inserts clips.
            if (info.CommandType == typeof(ISequenceStuffInsertCommand) || info.CommandType == typeof(ISequenceInsertCommand))
            {
                if (info.Success)
                {
                    if (info.ExecutionMode == CommandExecutionMode.UserUndoable || info.ExecutionMode == CommandExecutionMode.SystemUndoable)
                    {
                        OnSequenceSourceInserted(info as ISequenceInsertCommandInfo);
                    }
                }
            }
        }
        void OnSequenceSourceInserted(ISequenceInsertCommandInfo info)
        {
            // Assigns rather than appends, so _insertedClips holds only the clips from the most
            // recent qualifying insert.
            _insertedClips = info.InsertedClips;
        }
        /// <summary>
        /// Cuts the sequence at the scrubber. A Cancel action succeeds at once without building a
        /// command.
        /// </summary>
        IEditActionResult DoEditAction_slice(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;

            // Starts as ErrorResult. Only CanDo is filled in from the command outcome, so callers
            // read success through CanDo.
            IEditActionResult res = EditActionResultBase.ErrorResult;
            ISequenceSliceCommand cmd = this.CreateCommand<ISequenceSliceCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            // Snaps the scrubber time to the frame grid given by VideoFormat.FrameLength, so the
            // cut position sits on a frame boundary.
            MTime to = new MTime(ScrubberTime).Align(VideoFormat.FrameLength);
            cmd.SetPosition(to);
            // The keyframe time offset flag is switched on only while a template document is being
            // edited.
            cmd.IsNeedFilterkeyFrameTimeOffset = IsEditingTemplateDocument();
            // A Simulate action runs the command as a simulation. testOnly is passed through
            // unchanged.
            res.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return res;
        }

        /// <summary>
        /// This handler has no Cancel shortcut. When the disband feature is off in _pixie, it
        /// returns ErrorResult before any command is created.
        /// </summary>
        IEditActionResult DoEditAction_disband(EditActionType actionType, bool testOnly)
        {
            IEditActionResult res = EditActionResultBase.ErrorResult;
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.PixieFeature_Enable_Disband_Selected))
                return res;
            ISequenceDisbandSelectedCommand cmd = this.CreateCommand<ISequenceDisbandSelectedCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            res.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return res;
        }

        /// <summary>
        /// Returns true only when a sequence exists and the track's source categories equal Virtual
        /// exactly. A null Sequence gives false instead of an exception.
        /// </summary>
        private bool IsTrackSourceCategoriesVirtual(uint trackIndex)
        {
            return Sequence != null && Sequence.GetTrackSourceCategories(trackIndex) == SourceCategories.Virtual;
        }
        /// <summary>
        /// Deletes one track effect. Panorama and virtual-track requests are routed away before the
        /// generic delete command is built.
        /// </summary>
        IEditActionResult DoEditAction_effectDelete(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult res = EditActionResultBase.ErrorResult;

            EditActionParameterEffectDelete EffectDeleteParameter = parameter as EditActionParameterEffectDelete;
            EditActionParameterPanoramaEffectDelete panoramaEffectDeleteParameter = parameter as EditActionParameterPanoramaEffectDelete;

            ResDebug.wPrintf(RD.User, RD.EditAction, "DoEditAction_effectDelete: actionType: " + actionType.ToString() + "\n");


            // The panorama check comes before any use of EffectDeleteParameter, because a panorama
            // parameter is not read through that cast.
            if(panoramaEffectDeleteParameter != null)
            {
                return DoEditAction_panoramaEffectDelect(actionType, parameter, testOnly);
            }
            
            // Effects on virtual tracks go through the extern-effect delete path instead of
            // IDeleteTrackEffectCommand.
            if (IsTrackSourceCategoriesVirtual(EffectDeleteParameter.TrackIndex))
            {
                return DoEditAction_externEffectDeleteVirtualTrack(actionType, parameter, testOnly);
            }

       
            
            IDeleteTrackEffectCommand cmd = this.CreateCommand<IDeleteTrackEffectCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            cmd.TrackIndex = EffectDeleteParameter.TrackIndex;
            cmd.Position = EffectDeleteParameter.Pos;
            // ClipIndex is nullable. When it is null, the command is given only TrackIndex and
            // Position to locate the effect.
            if (EffectDeleteParameter.ClipIndex != null)
            {
                cmd.ClipIndex = EffectDeleteParameter.ClipIndex.Value;
            }

            res.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return res;
        }

        /// <summary>
        /// Clears all source corrections of one clip. The command is addressed by the clip's source
        /// id alone and gets no sequence or edit mode.
        /// </summary>
        private IEditActionResult DoEditAction_deleteAllCorrections(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;

            IEditActionResult res = EditActionResultBase.ErrorResult;

            var clipParam = parameter as EditActionParameterTrackClipIndex;

            var track = Sequence.GetTrack(clipParam.TrackIndex);

            var cmd = this.CreateCommand<IResetSourceCorrectionsCommand>();
            // The clip's id is looked up from the track and clip index in the parameter.
            cmd.SourceId = track.GetClipId(clipParam.ClipIndex);
            res.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return res;
        }

        /// <summary>
        /// Adds the rotation operator to every listed clip that does not already carry it.
        /// TrackIndices and ClipIndices are parallel lists paired by position i, so ClipIndices
        /// needs at least as many entries as TrackIndices.
        /// </summary>
        private IEditActionResult DoEditAction_AddRotationEffect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IAddTrackEffectCommand cmd = this.CreateCommand<IAddTrackEffectCommand>();
            EditActionParameterTrackClipIndexList trackClipParameter = parameter as EditActionParameterTrackClipIndexList;

            for (int i = 0; i < trackClipParameter.TrackIndices.Count; i++)
            {
                var track = Sequence.GetTrack(trackClipParameter.TrackIndices[i]);

                // Pairs whose track is missing are skipped silently, and the remaining pairs still
                // go into the command.
                if (track != null)
                {
                    IEffectCollection effectCollection = track.GetClipEffects(trackClipParameter.ClipIndices[i]);
                    bool isVariableAspect = false;
                    if (effectCollection != null)
                    {
                        for (int k = 0; k < effectCollection.Count; k++)
                        {
                            // A clip already holding an effect whose operator GUID matches the one
                            // inserted below is marked isVariableAspect and left out, so the
                            // operator is not added to it twice.
                            if (effectCollection[k].GetProperty(effectCollection[k].Categories).ID.Operator.Equals(Guid.Parse("{8a8c3277-8305-464c-8ef8-579fbd725580}")))
                            {
                                isVariableAspect = true;
                                break;
                            }
                        }
                    }
                    if (!isVariableAspect)
                    {
                        // The clip index and the track index are added together, which keeps the
                        // command's two lists aligned pair by pair.
                        cmd.AddClipIndex(trackClipParameter.ClipIndices[i]);
                        cmd.AddTrackIndex(trackClipParameter.TrackIndices[i]);
                    }
                }


            }

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            Guid engineGuid = Guid.Parse("{de43a45f-212e-41fe-8ffb-0f0203d79579}");
            Guid effectGuid = Guid.Parse("{8a8c3277-8305-464c-8ef8-579fbd725580}");     //{8a8c3277-8305-464c-8ef8-579fbd725580}
            Guid uiGuid = Guid.Parse("{77a462ea-5ec3-43e2-b92b-acfcb8e411e4}");    //{77a462ea-5ec3-43e2-b92b-acfcb8e411e4}
            // The OperatorId is built from the three GUIDs above. The second argument is the sub
            // id, 0 here.
            cmd.AddInsertInfo(new OperatorId(engineGuid, effectGuid, uiGuid), 0);

            // The command runs for real with simulate and testOnly both false. The method returns
            // SuccessResult whatever ExecuteCommand reports.
            ExecuteCommand(cmd, false, false);

            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Applies a named preset to each effect on the clip whose operator GUID matches
        /// Param.EffectGuid. It returns ErrorResult only for a missing parameter or track.
        /// </summary>
        private IEditActionResult DoEditAction_EffectApplyPreset(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            EditActionParameterEffectApplyPreset Param = parameter as EditActionParameterEffectApplyPreset;
            if (Param == null)
            {
                return EditActionResultBase.ErrorResult;
            }
            var track = Sequence.GetTrack(Param.TrackIndex);
            if (track == null)
            {
                return EditActionResultBase.ErrorResult;
            }
            IEffectCollection collection = track.GetClipEffects(Param.ClipIndex);
            string Preset = Param.Preset;
            // Each matching effect gets its own preset command, so a clip with two matching
            // effects runs two commands.
            foreach (IEffect Effect in collection)
            {
                if (Effect.GetProperty(Effect.Categories).ID.Operator.Equals(Param.EffectGuid))
                {
                    IEffectPropertyPresetCommand Cmd = this.CreateCommand<IEffectPropertyPresetCommand>();
                    string strLastApply = null, strDefault = null;
                    Cmd.EffectId = Effect.ObjectId;
                    // The clip's duration is passed so the preset can be laid out over the clip's
                    // length.
                    Cmd.EffectDuration = track.GetDuration(Param.ClipIndex);

                    // The two translated special names are compared first. strDefault and
                    // strLastApply are both null at this point, so either special name sends a
                    // null preset name, and any other string is passed through as given.
                    if (Preset == StringTranslator.GetString("Effect_NoPreset"))
                    {
                        Cmd.SetPresetName(strDefault);
                    }
                    else if(Preset == StringTranslator.GetString("Effect_Default"))
                    {
                        Cmd.SetPresetName(strLastApply);
                    }
                    else
                    {
                        Cmd.SetPresetName(Preset);
                    }
                    // Executes directly on CommandSequence, so neither actionType nor testOnly
                    // changes whether it runs.
                    CommandSequence.Execute(Cmd);
                }
            }

            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Confirms with the user, then runs the clip volume-key command. A missing parameter or a
        /// declined dialog returns SuccessResult without running any command.
        /// </summary>
        IEditActionResult DoEditAction_RemoveVolume(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult res = EditActionResultBase.SuccessResult;
            EditActionParameterSelectIndex selParameter = parameter as EditActionParameterSelectIndex;
            if (selParameter == null)
            {

                return res;
            }

            string caption = StringTranslator.GetString("warningCaption");
            string messageStr = StringTranslator.GetString("Timeline.WarnRemoveDucking");
            // The warning dialog appears only on real runs, never when testOnly is set.
            if (!testOnly)
            {
                string dontAskAgainKey = "RemoveDuckingWarning";
                MessageBoxResult dontAskResult = BraverenMessageBox.GetDontAskAgain(dontAskAgainKey);
                if (dontAskResult == MessageBoxResult.None)//if it is check, it will not show again message box
                {
                    //dialog show
                    MessageBoxResult result = BraverenMessageBox.Show(dontAskAgainKey, MessageBoxResult.OK, messageStr, caption);
                    // Any answer other than OK stops the action here.
                    if (result != MessageBoxResult.OK)
                    {
                        return res;
                    }
                }
            }


            ISequenceCheckClipVolumeKeyExistCommand cmd = this.CreateCommand<ISequenceCheckClipVolumeKeyExistCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            cmd.TrackIndex = selParameter.TrackIndex;
            cmd.ClipIndex = selParameter.ClipIndex;
            // The simulate flag is always false here, so only testOnly keeps the command from
            // executing.
            res.CanDo = ExecuteCommand(cmd, false, testOnly);
            return res;
        }

        /// <summary>
        /// Drops effect keyframes on one clip, or on every clip of a track. It returns ErrorResult
        /// only for a missing parameter or a missing track in the whole-track case.
        /// </summary>
        IEditActionResult DoEditAction_DeleteEffectKeyframes(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            EditActionParameterDeleteKeyframe keyframeParam = parameter as EditActionParameterDeleteKeyframe;
            if (keyframeParam == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            // In whole-track mode every clip index from 0 to count minus 1 gets the same effect
            // id, position and flag. Clips without the effect simply produce no actions.
            if (keyframeParam.IsActionToEntireTrack)
            {
                var track = Sequence.GetTrack(keyframeParam.TrackIndex);

                if (track == null)
                {
                    return EditActionResultBase.ErrorResult;
                }

                var clipcount = track.GetClipCount();

                for (uint i = 0; i < clipcount; i++)
                {
                    // The helper returns nothing, so this method reports success once the track is
                    // found, whether or not any keyframe was dropped.
                    DoEditAction_DeleteClipEffectKeyframes(keyframeParam.EffectID, actionType, keyframeParam.Position, keyframeParam.IsDeleteAllKeyframes, keyframeParam.TrackIndex, i, testOnly);
                }
            }
            else
            {
                DoEditAction_DeleteClipEffectKeyframes(keyframeParam.EffectID, actionType, keyframeParam.Position, keyframeParam.IsDeleteAllKeyframes, keyframeParam.TrackIndex, keyframeParam.ClipIndex, testOnly);
            }

            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Collects one drop-interpolation action for each selected keyframe of the effects that
        /// match effectId, and applies them through ExecutePropertyChange. A missing track returns
        /// quietly.
        /// </summary>
        void DoEditAction_DeleteClipEffectKeyframes(Guid effectId, EditActionType actionType, MTime position, bool isToAll, uint TrackIndex, uint ClipIndex, bool testOnly)
        {
            var track = Sequence.GetTrack(TrackIndex);
            if (track == null)
            {
                return;
            }

            IEffectCollection collection = track.GetClipEffects(ClipIndex);

            ArrayList interpolationActionList = new ArrayList();
            foreach (IEffect Effect in collection)
            {
                IOperatorProperty property = Effect.GetProperty(Effect.Categories);
                if (property != null)
                {
                    if (property.ID.Operator == effectId)
                    {
                        // The property duration is set to the clip's length before its keyframes
                        // are read.
                        property.Duration = track.GetDuration(ClipIndex);
                        foreach (IParameter op in property.Parameters)
                        {
                            foreach (Keyframe key in op.Keyframes)
                            {
                                // When isToAll is false, only keyframes whose time equals position
                                // exactly are dropped. For example, a position of 2 s drops a key
                                // at 2 s but leaves one at 1.999 s.
                                if (isToAll == false)
                                {
                                    if (key.key.Time != position)
                                        continue;
                                }
                                // Each action carries the owning parameter's ID alongside the
                                // keyframe, so the drop is applied to the right parameter.
                                OperatorInterpolationAction Action = new OperatorInterpolationAction();
                                Action.type = OperatorInterpolationActionType.OperatorInterpolationActionType_DropInterpolation;
                                Action.ParameterID = op.ID;
                                Action.key = key;
                                interpolationActionList.Add(Action);
                            }
                        }

                        // When no keyframe was selected, nothing is executed for this effect.
                        if (interpolationActionList.Count > 0)
                        {
                            OperatorInterpolationAction[] actionArray = (OperatorInterpolationAction[])interpolationActionList.ToArray(typeof(OperatorInterpolationAction));

                            // The last argument is !testOnly, so a test run passes false.
                            ExecutePropertyChange(actionArray, Effect, track.GetDuration(ClipIndex), !testOnly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns keyframing on or off for every parameter of one effect. A missing parameter,
        /// command or track returns SuccessResult without doing anything.
        /// </summary>
        IEditActionResult DoEditAction_EnableEffectKeyframes(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult res = EditActionResultBase.SuccessResult;
            EditActionParameterEnableKeyFrame keyframeParam = parameter as EditActionParameterEnableKeyFrame;
            if (keyframeParam == null)
            {
                return res;
            }

            // This command comes from the ICommandRegistry obtained through PublicInterface, not
            // from this.CreateCommand. It is never given a sequence or an edit mode.
            var cmdRegistry = PublicInterface.Get<ICommandRegistry>();
            IEffectPropertyParameterCommand cmd = cmdRegistry.CreateCommand<IEffectPropertyParameterCommand>();

            var track = Sequence.GetTrack(keyframeParam.TrackIndex);
            if (cmd != null && track != null)
            {
                IEffect Effect = keyframeParam.Effect;
                IOperatorProperty collection = Effect.GetProperty(Effect.Categories);
                var action = keyframeParam.EnableKeyframe ? OperatorParameterAction.eUserPropActn_Enable_Keyframe : OperatorParameterAction.eUserPropActn_Disable_Keyframe;

                // Collects every parameter ID so that the enable or disable action covers all of
                // the effect's parameters.
                var array = new int[collection.Parameters.Count];
                for (int i = 0; i < collection.Parameters.Count; i++)
                {
                    array[i] = collection.Parameters[i].ID;
                }
                cmd.EffectId = Effect.ObjectId;
                cmd.SetAction(action);
                cmd.SetParameterIDs(array);
                cmd.EffectDuration = track.GetDuration(keyframeParam.ClipIndex);

                // Only enabling sets a position, at time 0. Disabling leaves the position unset.
                if (keyframeParam.EnableKeyframe)
                {
                    cmd.SetPosition(0);
                }
                // Runs directly on CommandSequence, regardless of actionType and testOnly.
                CommandSequence.Execute(cmd);
            }

            return res;
        }

        /// <summary>
        /// Inserts the rotation operator as an extern effect on a clip, optionally together with
        /// extra track and clip pairs. A Cancel action, a missing parameter and a missing track all
        /// return SuccessResult.
        /// </summary>
        IEditActionResult DoEditAction_AddRotationExternEffect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;

            // Successfull by default.
            IEditActionResult result = EditActionResultBase.SuccessResult;

            EditActionParameterExternEffectClipList Param = parameter as EditActionParameterExternEffectClipList;

            if (Param == null)
            {
                return result;
            }

            var track = Sequence.GetTrack(Param.TrackIndex);

            if (track == null)
            {
                return result;
            }
            IEffectCollection collection = track.GetClipEffects(Param.ClipIndex);
            bool isVariableAspect = false;
            if (collection != null)
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    // This is the same duplicate check as in DoEditAction_AddRotationEffect,
                    // applied only to Param.ClipIndex. If the operator is already present, nothing
                    // runs and the result stays a success.
                    if (collection[i].GetProperty(collection[i].Categories).ID.Operator.Equals(Guid.Parse("{8a8c3277-8305-464c-8ef8-579fbd725580}")))
                    {
                        isVariableAspect = true;
                        break;
                    }
                }
            }

            if (!isVariableAspect)
            {
                IAddTrackExternEffectCommand cmd = this.CreateCommand<IAddTrackExternEffectCommand>();
                cmd.SetSequence(GetSequence());
                cmd.SetEditMode(EditMode);

                // The primary clip is always set. The extra pairs are added only when both lists
                // exist and have the same length; otherwise they are ignored as a whole.
                cmd.TrackIndex = Param.TrackIndex;
                cmd.ClipIndex = Param.ClipIndex;

                if (Param.TrackIndices != null && Param.ClipIndices != null && Param.ClipIndices.Count == Param.TrackIndices.Count)
                {
                    for (int i = 0; i < Param.TrackIndices.Count; i++)
                    {
                        cmd.AddTrackIndex(Param.TrackIndices[i]);
                        cmd.AddClipIndex(Param.ClipIndices[i]);
                    }
                }

                Guid engineGuid = Guid.Parse("{de43a45f-212e-41fe-8ffb-0f0203d79579}");
                Guid effectGuid = Guid.Parse("{8a8c3277-8305-464c-8ef8-579fbd725580}");     //{8a8c3277-8305-464c-8ef8-579fbd725580}
                Guid uiGuid = Guid.Parse("{77a462ea-5ec3-43e2-b92b-acfcb8e411e4}");    //{77a462ea-5ec3-43e2-b92b-acfcb8e411e4}
                cmd.AddInsertInfo(new OperatorId(engineGuid, effectGuid, uiGuid), 0);

                // Executes for real whatever actionType or testOnly say. Only CanDo reflects the
                // outcome.
                result.CanDo = ExecuteCommand(cmd, false, false);
            }


            return result;
        }
        /// <summary>
        /// Deletes the panorama effect of one clip. This runs through ExecuteCommand with the
        /// given actionType and testOnly.
        /// </summary>
        private IEditActionResult DoEditAction_panoramaEffectDelect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // A wrong parameter type or a missing track fails before any command is created.
            EditActionParameterPanoramaEffectDelete Param = parameter as EditActionParameterPanoramaEffectDelete;

            if (Param == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            var track = Sequence.GetTrack(Param.TrackIndex);

            if (track == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            IPanoramaDelectEffectCommand cmd = this.CreateCommand<IPanoramaDelectEffectCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(this.EditMode);

            cmd.TrackIndex = Param.TrackIndex;
            cmd.ClipIndex = Param.ClipIndex;
            // A failed execution returns ErrorResult. Otherwise a fresh SuccessResult is returned.
            if (ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly) == false)
            {
                return EditActionResultBase.ErrorResult;
            }
            return EditActionResultBase.SuccessResult;

        }
        /// <summary>
        /// Adds a panorama effect to the clip under Param.Position, running through ExecuteCommand
        /// with the given actionType and testOnly.
        /// </summary>
        private IEditActionResult DoEditAction_panoramaEffectAdd(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            EditActionParameterPanoramaEffectAdd Param = parameter as EditActionParameterPanoramaEffectAdd;

            if (Param == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            var track = Sequence.GetTrack(Param.TrackIndex);

            if (track == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            uint clipStartIndex;
            uint clipEndIndex;

            // Giving GetRange the same start and end time looks up the clip at that time.
            // clipStartIndex becomes the target, and a failed lookup returns ErrorResult.
            if (!track.GetRange(Param.Position, Param.Position, out clipStartIndex, out clipEndIndex))
            {
                return EditActionResultBase.ErrorResult;
            }
            IPanoramaAddEffect cmd = this.CreateCommand<IPanoramaAddEffect>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(this.EditMode);

            cmd.EffectOperatorId = Param.EffectID;
            cmd.TrackIndex = Param.TrackIndex;
            cmd.ClipIndex = clipStartIndex;
            if (ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly) == false)
            {
                return EditActionResultBase.ErrorResult;
            }
            return EditActionResultBase.SuccessResult;
        }
        /// <summary>
        /// Handles dropping effects from a drag payload onto a track clip. The steps are panorama
        /// and virtual-track routing, locked-track flagging, target clip lookup, an optional mask
        /// dialog, collecting insert infos, executing or simulating the command, and finally
        /// updating the insert-mode flags.
        /// </summary>
        IEditActionResult DoEditAction_effectAdd(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // A Cancel clears IsInsertAllowed, except on test-only runs.
            if (actionType == EditActionType.Cancel)
            {
                if (!testOnly)
                    IsInsertAllowed = false;
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult res = EditActionResultBase.SuccessResult;

            EditActionParameterEffectAdd EffectAddParameter = parameter as EditActionParameterEffectAdd;
            EditActionParameterPanoramaEffectAdd panoramaEffectAddParameter = parameter as EditActionParameterPanoramaEffectAdd;

            if (panoramaEffectAddParameter != null)
            { 
                return DoEditAction_panoramaEffectAdd(actionType, parameter, testOnly);
            }

            // Effects on virtual tracks use their own add path.
            if (IsTrackSourceCategoriesVirtual(EffectAddParameter.TrackIndex))
            {
                return DoEditAction_effectAddVirtualTrack(actionType, parameter, testOnly);
            }

            // A protected track replaces res with a LockedTrackError, but processing goes on. The
            // command path below may still set CanDo on that error result.
            if (Sequence.IsTrackProtected(EffectAddParameter.TrackIndex))
            {
                res = new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.EFFECT_ADD);
            }

            bool showInsertModeButtons = false;

            // The drag data must hold an IDbObject list. Otherwise no command is built and res is
            // returned as it stands.
            IList<IDbObject> list = DataObjectHelper.GetData(EffectAddParameter.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

            if (null != list)
            {
                IAddTrackEffectCommand cmd = this.CreateCommand<IAddTrackEffectCommand>();
                cmd.SetSequence(GetSequence());
                cmd.SetEditMode(this.EditMode);

                cmd.AddTrackIndex(EffectAddParameter.TrackIndex);
                cmd.EnablePosition = EffectAddParameter.EnablePosition;
                cmd.Position = EffectAddParameter.Position;

                uint startClipIndex = 0;
                uint endClipIndex = 0;
                // With a ToTime, the clip at that time is looked up. CanDo is true only when the
                // end and start indices differ; for example, 3 and 4 give true, while 3 and 3 give
                // false.
                if (EffectAddParameter.ToTime != null)
                {
                    MTime mtime = new MTime((double)EffectAddParameter.ToTime);
                    Sequence.GetRange(EffectAddParameter.TrackIndex, mtime, mtime, out startClipIndex, out endClipIndex);
                    // InsertScrubberTime follows the drop point only on real runs.
                    if (!testOnly)
                        InsertScrubberTime = (double)mtime;

                    res.CanDo = endClipIndex - startClipIndex != 0;
                    cmd.AddClipIndex(startClipIndex);
                }

                // Without a ToTime, no clip index is added, startClipIndex stays 0, and the
                // insert-mode buttons are requested.
                showInsertModeButtons = EffectAddParameter.ToTime == null;

                if (res.CanDo)
                {
                    // is mask track need to show mask effect insert option
                    bool isMaskClip = IsMaskClip(EffectAddParameter.TrackIndex, startClipIndex);
                    // The mask dialog appears only when the action is DoIt, never while a drag is
                    // being simulated.
                    if (isMaskClip && (actionType == EditActionType.DoIt))
                    {
                        var dlg = new MaskEffectInsertOptions();
                        dlg.Owner = Application.Current.MainWindow;
                        bool? _result = dlg.ShowDialog();

                        bool isToMaskBackground;
                        if (_result.HasValue && _result.Value)
                        {
                            isToMaskBackground = dlg.IsInsertToMaskArea;
                            // ToMaskBackground is set to the inverse of the dialog's
                            // IsInsertToMaskArea. Closing the dialog without confirming returns
                            // ErrorResult.
                            cmd.ToMaskBackground = !isToMaskBackground;
                        }
                        else
                        {
                            return EditActionResultBase.ErrorResult;
                        }

                        // change the effect insert position
                        var maskTrack = Sequence.GetTrack(EffectAddParameter.TrackIndex);
                        var maskEffectCollection = ClipEditorComponents.EffectCollectionHandler.GetCollection(maskTrack, maskTrack.GetClip(startClipIndex));
                        var maskBackEffectCollection = ClipEditorComponents.EffectCollectionHandler.GetCollection_MaskBackground(maskTrack, maskTrack.GetClip(startClipIndex));

                        // The insert position is the count of the collection on the chosen side,
                        // so the new effect lands after the existing ones. For example, three
                        // effects in maskEffectCollection give position 3.
                        int insertPos = 0;
                        if (isToMaskBackground && maskEffectCollection != null)
                        {
                            insertPos = maskEffectCollection.Count;
                        }

                        if (!isToMaskBackground && maskBackEffectCollection != null)
                        {
                            insertPos = maskBackEffectCollection.Count;
                        }

                        // Mask inserts switch the command to NoSlipSlide and override the position
                        // set earlier from the parameter.
                        cmd.SetEditMode(SequenceEditMode.NoSlipSlide);
                        cmd.Position = insertPos;
                    }

                    IEnumerator<IDbObject> iter = list.GetEnumerator();

                    // Each dragged object becomes one insert info on the same command, so a single
                    // drop of several effects is executed as one command.
                    while (iter.MoveNext())
                    {
                        int subId = 0;
                        DbFxRecord record = iter.Current.Record as DbFxRecord;
                        if (record == null)
                        {
                            // A sub-record is resolved to its parent fx record. The first
                            // SubIdPath entry becomes the sub id, and an empty path keeps 0.
                            DbSubRecord subRecord = iter.Current.Record as DbSubRecord;
                            if (subRecord != null)
                            {
                                if (subRecord.SubIdPath.Length > 0)
                                {
                                    subId = subRecord.SubIdPath[0];
                                }
                                record = subRecord.SuperRecord as DbFxRecord;
                            }
                        }

                        if (record != null)
                        {
                            cmd.AddInsertInfo(new OperatorId(record.EngineGuid, record.EffectGuid, record.UIGuid), subId);

                           
                            // On mask clips, the panorama view effect is forced to position 0. The
                            // 360 insert keeps the chosen position but enables it.
                            if (isMaskClip)
                            {
                                if (record.EffectGuid == BraverenStudio.PanoramaViewGuid)
                                {
                                    cmd.Position = 0;
                                    cmd.EnablePosition = true;

                                }
                                else if (record.EffectGuid == BraverenStudio.InsertAs360ID)
                                {
                                    cmd.EnablePosition = true;
                                }

                            }

                        }
                        else if (iter.Current.Record.AssetType == _effectCompositionAssetType)
                        {
                            cmd.AddInsertInfo(iter.Current.Record.Guid);
                        }
                    }
                }

                // A drag-over simulation only tests the command; a drop executes it unless testOnly
                // is set.
                if (actionType == EditActionType.Simulate)
                {
                    res.CanDo = cmd != null ? ExecuteCommand(cmd, false, true) : false;
                }
                else
                {
                    res.CanDo = cmd != null ? ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly) : false;
                }
            }

            // The insert-mode flags change only on real runs. IsInsertMode is true only for a
            // simulated drag without a ToTime, and IsInsertAllowed also requires CanDo and a track
            // that is not a mask track.
            if (!testOnly)
            {
                IsInsertMode = !showInsertModeButtons && actionType == EditActionType.Simulate;
                // _trackHeaderModels is indexed by the track index cast to int, so it must hold an
                // entry for every track index that can arrive here.
                var isMaskTrack = _trackHeaderModels[(int)EffectAddParameter.TrackIndex].IsMaskTrack;
                IsInsertAllowed = IsInsertMode && res.CanDo && !isMaskTrack;
            }

            return res;
        }
    }
}
