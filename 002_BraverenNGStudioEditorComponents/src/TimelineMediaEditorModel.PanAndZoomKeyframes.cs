/*
 * Turns pan-and-zoom edits into formatter interpolation actions and runs them as one command on
 * the clip, synchronously, or asynchronously when simulating. In Animated mode both command paths,
 * unless told otherwise, first pass the actions through the array overload of
 * SynchronizeLastkeyframe, which appends Hold edits on the last keyframe of each parameter in
 * _syncIDs. The public overload instead resets those last keyframes to the first keyframe's value.
 * GetCurTimeInterpolation supplies the time interpolation for new and modified keys from
 * _motionSelectIndex. Keyframe stepping, preset-size lists and preset zoom actions complete the
 * editing surface.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.NGStudio.JohanssonTools;
    using System.Linq;
    using Braveren.PinnacleServices;

    /// <summary>
    /// Model for the TimelineMediaEditor
    /// Contains all data that is specific to any media editor.
    ///  - video source
    /// </summary>
    public partial class TimelineMediaEditorModel : EditorModel, Braveren.NGStudio.Api.IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Adds one MODIFY_KEY for each action on a synced parameter, so its last keyframe takes
        /// the value that action sets. The input actions are kept first and in order. Returns them
        /// unchanged when there is no formatter property.
        /// </summary>
        private OperatorInterpolationAction[] SynchronizeLastkeyframe(OperatorInterpolationAction[] actions)
        {
            if (_FormatterProperty == null)
                return actions;

            System.Collections.Generic.List<OperatorInterpolationAction> resActions = new System.Collections.Generic.List<OperatorInterpolationAction>();

            // The loop below reads the input array and appends to this separate list, so the
            // collection being enumerated never changes while items are added.
            resActions = actions.ToList();

            foreach (OperatorInterpolationAction action in actions)
            {
                // Two actions for the same synced parameter each append their own MODIFY_KEY, both
                // aimed at the same last keyframe.
                if (_syncIDs.Contains(action.ParameterID))
                {
                    IParameter curP = _FormatterProperty.GetParameter(action.ParameterID);
                    // A parameter with no keyframes has no last keyframe to rewrite, so it is
                    // skipped.
                    if (curP.Keyframes.Count == 0)
                        continue;

                    var endKeyFrame = curP.Keyframes[curP.Keyframes.Count - 1];
                    ParameterValue value;
                    // An added node supplies its own value. A modify uses the last anchor point of
                    // the new key. Without anchors, the value falls back to the parameter's first
                    // keyframe, not to the modified key.
                    if (action.type == OperatorInterpolationActionType.AddNodeAction)
                        value = action.key.key.Value;
                    else if (action.ModifiedKey.AnchorPoints != null && action.ModifiedKey.AnchorPoints.Length > 0)
                        value = action.ModifiedKey.AnchorPoints[action.ModifiedKey.AnchorPoints.Length - 1].Value;
                    else
                        value = curP.Keyframes[0].key.Value;

                    // Only the value changes: the point keeps the end keyframe's time and anchors,
                    // and it gets Hold interpolation plus the current time interpolation.
                    var newPt = new ParameterPoint(value, endKeyFrame.key.Time);
                    var modifyAction = new OperatorInterpolationAction
                    {
                        ParameterID = action.ParameterID,
                        type = OperatorInterpolationActionType.ModifyAction,
                        key = endKeyFrame,
                        ModifiedKey = new Keyframe(newPt, endKeyFrame.AnchorPoints, InterpolationTypes.eInterp_Hold, GetCurTimeInterpolation())
                    };

                    resActions.Add(modifyAction);
                }
            }

            return resActions.ToArray();
        }

        /// <summary>
        /// 计算最后一个关键帧
        /// </summary>
        public void SynchronizeLastkeyframe()
        {
            if (_FormatterProperty == null)
                return;

            // One MODIFY_KEY is built for each synced parameter that has keyframes, so the last
            // keyframe repeats the first. For example, with zoom 50 at time 0 and 80 at time 10,
            // the key at time 10 becomes 50.
            System.Collections.Generic.List<OperatorInterpolationAction> actions = new System.Collections.Generic.List<OperatorInterpolationAction>();
            for (int index = 0; index < _syncIDs.Count; index++)
            {
                IParameter curP = _FormatterProperty.GetParameter(_syncIDs[index]);
                if (curP.Keyframes.Count == 0)
                    continue;

                var startKeyFrame = curP.Keyframes[0];
                var endKeyFrame = curP.Keyframes[curP.Keyframes.Count - 1];
                ParameterValue value;
                // The first keyframe's last anchor point wins over its own key value when anchors
                // exist.
                if (startKeyFrame.AnchorPoints != null && startKeyFrame.AnchorPoints.Length > 0)
                    value = startKeyFrame.AnchorPoints[startKeyFrame.AnchorPoints.Length - 1].Value;
                else
                    value = startKeyFrame.key.Value;

                var newPt = new ParameterPoint(value, endKeyFrame.key.Time);
                var modifyAction = new OperatorInterpolationAction
                {
                    ParameterID = _syncIDs[index],
                    type = OperatorInterpolationActionType.ModifyAction,
                    key = endKeyFrame,
                    ModifiedKey = new Keyframe(newPt, endKeyFrame.AnchorPoints, InterpolationTypes.eInterp_Hold, GetCurTimeInterpolation())
                };

                actions.Add(modifyAction);
            }

            // False stops ModifyFormatterInterpolationPCLE from running the array overload again,
            // which would append a second round of edits on the same keyframes. If no synced
            // parameter has keyframes, the empty array makes that call return false.
            ModifyFormatterInterpolationPCLE(actions.ToArray(), false);
        }

        /// <summary>
        /// Returns false when a dependency is missing, the action list is empty, the clip is not
        /// found in the sequence, the command cannot be created or its context cannot be locked.
        /// Otherwise it returns the synchronous result, or true once the command has been queued.
        /// </summary>
        private bool ModifyFormatterInterpolationPCLE(OperatorInterpolationAction[] actions, bool isSynchronizeLastkeyframe = true)
        {
            if (_cmdRegistry == null || _seq == null || _track == null || actions == null || actions.Length == 0 || CommandSequence == null)
                return false;

            uint newTrackIndex;
            uint newClipIndex;

            // Track and clip indexes are looked up from the source object on every call.
            // SetPropertyPCLEByAction uses stored indexes instead.
            if (!_seq.GetTrackAndIndex(_source.ObjectId, out newTrackIndex, out newClipIndex))
                return false;

            // Last-keyframe syncing applies only in Animated mode and only when the caller allows
            // it.
            if (isSynchronizeLastkeyframe && this.EditMode == PanAndZoomEditMode.Animated)
                actions = SynchronizeLastkeyframe(actions);

            var cmdModify = _cmdRegistry.CreateCommand<Braveren.PinnacleServices.IFormatterInterpolationCommand>();
            if (cmdModify == null)
                return false;

            this.CurrentFormatterPreset = null;

            cmdModify.SetEditMode(SequenceEditMode.FORMATTER_INTERPOLATION_EDIT);
            cmdModify.SetSequence(_seq.ObjectId);
            cmdModify.TrackIndex = newTrackIndex;
            cmdModify.ClipIndex = newClipIndex;
            cmdModify.SetActions(actions);
            // Dragging decides both simulation and the asynchronous path below, so a drag previews
            // without waiting for a result.
            cmdModify.Simulate = Dragging;
            // The effect spans the clip's record range, RecOut minus RecIn.
            cmdModify.EffectDuration = (MTime)(RecOut - RecIn);

            if (!CommandSequence.TryLockContext(cmdModify))
                return false;

            // simulation only when dragging
            if (Dragging)
            {
                // simulated,asynchronous execution
                CommandSequence.ExecuteAsync(cmdModify);
                // The asynchronous path reports success as soon as the command is queued, not when
                // it finishes.
                return true;
            }
            else
            {
                return CommandSequence.Execute(cmdModify);
            }
        }

        /// <summary>
        /// Maps the motion selection to a time interpolation: 0 is Linear, 1 is SMOOTH, and 2 is
        /// INSTANT in OnTheFly mode, else POSITIONAL_ACCEL. Index 3 and any other value fall to
        /// Constant.
        /// </summary>
        private TimeInterpolation GetCurTimeInterpolation()
        {
            switch (_motionSelectIndex)
            {
                case 0:
                    return TimeInterpolation.Linear;
                case 1:
                    return TimeInterpolation.SMOOTH;
                case 2:
                    return _editMode == PanAndZoomEditMode.OnTheFly ? TimeInterpolation.INSTANT : TimeInterpolation.POSITIONAL_ACCEL;
                case 3:
                    return TimeInterpolation.Constant;
                default:
                    return TimeInterpolation.Constant;
            }
        }

        // 关键帧上翻
        private void KeyFrame_Previous_Next_PanAndZoom(bool isPrevious)
        {
            // Searches every keyframe time and anchor-point time of the parameters with keyframes
            // enabled. It keeps the nearest time strictly before (isPrevious) or strictly after
            // the current position. With Position 5 and keys at 2, 4 and 7, previous gives 4 and
            // next gives 7. A key exactly at 5 is ignored.
            if (FormatterProperty == null)
                return;

            Braveren.PinnacleServices.MTime upKeyFramePos = Braveren.PinnacleServices.MTime.Unassigned;
            var pos = (Braveren.PinnacleServices.MTime)Position;
            var curPos = pos;
            foreach (var item in FormatterProperty.Parameters)
            {
                if (item.KeyframesEnabled)
                {
                    for (int key_index = 0; key_index < item.Keyframes.Count; key_index++)
                    {
                        if (item.Keyframes[key_index].AnchorPoints != null)
                        {
                            for (int i = 0; i < item.Keyframes[key_index].AnchorPoints.Length; i++)
                            {
                                var curKeyFrame = item.Keyframes[key_index];
                                var curFramePos = curKeyFrame.AnchorPoints[i].Time;
                                var res = curPos - curFramePos;

                                if (isPrevious ? res > (Braveren.PinnacleServices.MTime)0d : res < (Braveren.PinnacleServices.MTime)0d)
                                {
                                    // An unassigned candidate means none has been found yet, so
                                    // the first match is always taken.
                                    if (upKeyFramePos.IsUnassigned || (isPrevious ? upKeyFramePos < curFramePos : upKeyFramePos > curFramePos))
                                        upKeyFramePos = curFramePos;
                                }
                            }
                        }

                        var keyFramePos = item.Keyframes[key_index].key.Time;
                        var rest = curPos - keyFramePos;
                        if (isPrevious ? rest > (Braveren.PinnacleServices.MTime)0d : rest < (Braveren.PinnacleServices.MTime)0d)
                        {
                            if (upKeyFramePos.IsAssigned)
                            {
                                // A candidate already closer to the position is kept. Continue
                                // moves on to the next keyframe, since this is the loop's last
                                // step.
                                if (!(isPrevious ? upKeyFramePos < keyFramePos : upKeyFramePos > keyFramePos))
                                    continue;
                            }
                            upKeyFramePos = keyFramePos;
                        }
                    }
                }
            }

            // With no earlier or later key, for example at the first or last keyframe, the
            // position stays unchanged.
            if (upKeyFramePos.IsAssigned)
                Position = (double)upKeyFramePos;
        }

        /// <summary>
        /// Only raises a change notification under this name; any frame selection happens in
        /// whatever listens for it.
        /// </summary>
        public void SelectFirstFrame()
        {
            OnPropertyChanged("SelectFirstFrame");
        }

        public void SelectLastFrame()
        {
            OnPropertyChanged("SelectLastFrame");
        }

        /// <summary>
        /// Rebuilds the list with the sizes the video format can hold. A 1920x1080 format gives
        /// Default, 480P, 720P and 1080P. A 3840x2160 format gives Default, 480P, 720P, 2K and 4K.
        /// </summary>
        public void SetPresetSizeCombobox()
        {
            _presetSizeList.Clear();
            _presetSizeList.Add("Default");
            System.Windows.Size fromat = new System.Windows.Size(System.Convert.ToDouble(VideoFormat.PixelX), System.Convert.ToDouble(VideoFormat.PixelY));
            if (fromat.Height >= 480)
                _presetSizeList.Add("480P");
            if (fromat.Height >= 720)
                _presetSizeList.Add("720P");
            // Formats 2048 or more wide drop 1080P and are offered 2K or 4K by width instead.
            if (fromat.Height >= 1080 && fromat.Width < 2048)
                _presetSizeList.Add("1080P");
            if (fromat.Width >= 2048)
                _presetSizeList.Add("2K");
            if (fromat.Width >= 3840)
                _presetSizeList.Add("4K");

            OnPropertyChanged("PresetSizeList");
        }

        /// <summary>
        /// Builds four AddNodeAction keys at the current position, for parameter IDs 0 to 3. Only
        /// ID 0 gets the preset percentage; the others get 0.
        /// </summary>
        private OperatorInterpolationAction[] GetAction(PresetSize presetSize)
        {
            System.Collections.Generic.List<OperatorInterpolationAction> list = new System.Collections.Generic.List<OperatorInterpolationAction>();

            System.Windows.Size imageFormat = new System.Windows.Size(System.Convert.ToDouble(VideoFormat.PixelX), System.Convert.ToDouble(VideoFormat.PixelY));
            double scalePer = 0;
            switch (presetSize)
            {
                case PresetSize._480P:
                    // Height is a double, so the division is floating point. For a 1080-high
                    // format, 720P gives (1 - 720/1080) * 100 ≈ 33.33.
                    scalePer = (1 - 480 / imageFormat.Height) * 100;
                    break;
                case PresetSize._720P:
                    scalePer = (1 - 720 / imageFormat.Height) * 100;
                    break;
                case PresetSize._1080P:
                    scalePer = (1 - 1080 / imageFormat.Height) * 100;
                    break;
                case PresetSize._2K:
                    scalePer = (1 - 2048 / imageFormat.Width) * 100;
                    break;
                case PresetSize._4K:
                    scalePer = (1 - 3840 / imageFormat.Width) * 100;
                    break;
                // Any other preset leaves the percentage at 0.
                default:
                    break;
            }

            for (int index = 0; index < 4; index++)
            {
                OperatorInterpolationAction action = new OperatorInterpolationAction();
                action.type = OperatorInterpolationActionType.INVALID;

                ParameterValue curValue;
                if (index == 0) // zoom
                    curValue = new TypedParameterValue<double>(PinnacleServices.ParameterType.eParmType_Double, scalePer);
                else
                    curValue = new TypedParameterValue<double>(PinnacleServices.ParameterType.eParmType_Double, 0);

                // Key time is relative to the clip start: Position minus RecIn.
                ParameterPoint curPoint = new ParameterPoint(curValue, (MTime)(Position - RecIn));
                action.key = new Keyframe(curPoint, null, InterpolationTypes.eInterp_Linear);

                action.ParameterID = index;
                action.type = OperatorInterpolationActionType.AddNodeAction;
                list.Add(action);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Returns false when the model is inactive, a dependency is missing, the list is empty or
        /// the context cannot be locked. Otherwise it returns the synchronous result, or true once
        /// the command has been queued.
        /// </summary>
        private bool SetPropertyPCLEByAction(OperatorInterpolationAction[] actions, bool bSimulate = false)
        {
            if (!this.IsActive)
                return false;

            CheckPanAndZoomEffect();

            if (_cmdRegistry == null || _seq == null || _track == null || actions.Length == 0)
                return false;

            // The helper may replace the array through ref, so the checks and syncing that follow
            // work on its adjusted actions.
            var pz = Braveren.AppFramework.PublicInterface.Get<IPAZHelper>();
            pz.CheckOperatorInterpolationActionsForSmooth(actions, this.GetCurTimeInterpolation());
            pz.ChangeOperatorInterpolationActionsForKeyframsMode(this.EditMode, new MTime(this.Position - this.RecIn), this._FormatterParameter, this._FormatterProperty, this.GetCurTimeInterpolation(), new MTime(this.FrameLength), ref actions);


            // Syncing runs after the helper, so the appended last-keyframe edits reflect the
            // actions that will actually be sent.
            if (this.EditMode == PanAndZoomEditMode.Animated)
                actions = SynchronizeLastkeyframe(actions);

            this.CurrentFormatterPreset = null;
            var cmd = _cmdRegistry.CreateCommand<Braveren.PinnacleServices.IFormatterInterpolationCommand>();
            cmd.SetEditMode(SequenceEditMode.FORMATTER_INTERPOLATION_EDIT);
            cmd.SetSequence(_seq.ObjectId);
            // Uses the stored track and clip indexes rather than looking them up from the
            // sequence.
            cmd.TrackIndex = this._trackIndex;
            cmd.ClipIndex = ClipIndex;
            // Simulation here comes from the caller, not from Dragging.
            cmd.Simulate = bSimulate;
            cmd.EffectDuration = Duration;
            cmd.SetActions(actions);

            if (!CommandSequence.TryLockContext(cmd))
                return false;

            // simulation only when dragging
            if (bSimulate)
            {
                // simulated,asynchronous execution
                CommandSequence.ExecuteAsync(cmd);
            }
            else
            {

                return CommandSequence.Execute(cmd);
            }

            return true;
        }

        /// <summary>
        /// Raises one of two notifications so that listeners bound to either name update.
        /// </summary>
        void IsOnTheFlyEditMode(bool isOnTheFly)
        {
            if (isOnTheFly)
                OnPropertyChanged("IsOnTheFly");
            else
                OnPropertyChanged("IsNotOnTheFly");
        }

        /// <summary>
        /// Setting a custom pan and zoom clears the chosen preset size.
        /// </summary>
        void OnPAZSetCustom()
        {
            CurrentPresetSize = null;
        }
    }
}
