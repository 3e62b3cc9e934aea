/*
 * Carries out a set of timeline edit actions on the sequence: time freezes, video format, clip
 * moves, gap closing, multi-camera clip replacement, grouping, select-all and clearing trim
 * points. Most handlers follow one shape. Cancel returns success at once, the parameter is cast to
 * its specific type, and a sequence command is made with CreateCommand, given the sequence and an
 * edit mode, and run through ExecuteCommand with a simulate flag from EditActionType.Simulate plus
 * testOnly. Its outcome goes into CanDo. The group and ungroup actions instead change clips
 * directly with ITrack.ModifyGroup. GetMultipleGroup fills the fields _arrayGroup and
 * _selectAllClip, and the group, ungroup and custom visibility checks read them, so those checks
 * depend on the last refresh.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Service;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Parameters;
using Braveren.PinnacleServices.Sequence;
using Braveren.PinnacleServices.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Timeline 界面Model
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// 删除锁定帧
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_DeleteTimeFreeze(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // A cancelled delete has no pending state to reset, so it reports success without
            // building a command.
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            var result = EditActionResultBase.SuccessResult;

            // The parameter must carry a track and clip index; a null parameter or any other
            // parameter type yields ErrorResult before a command is created.
            var para = parameter as EditActionParameterTrackClipIndex;
            if (para == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            ISequenceDeleteTimeFreezeCommand command = CreateCommand<ISequenceDeleteTimeFreezeCommand>();
            command.SetSequence(GetSequence());
            // The delete always runs in EditLine mode, whatever the model's current EditMode is.
            command.SetEditMode(SequenceEditMode.EditLine);
            // The command's own Simulate flag stays false; a preview run is asked for through the
            // second argument of ExecuteCommand, which is true only for EditActionType.Simulate.
            command.Simulate = false;
            command.TrackIndex = (uint)para.TrackIndex;
            command.ClipIndex = (uint)para.ClipIndex;
            // CanDo holds the boolean from ExecuteCommand, and testOnly is passed through to it
            // unchanged.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        /// <summary>
        /// Inserts a freeze of para.Duration at para.Time into a clip, then lengthens that clip by
        /// the same amount. When the given indexes are not valid it falls back to the first
        /// selected clip, scanning tracks in order and clips in order within each track. It returns
        /// ErrorResult when there is no freeze handler, no usable parameter, no selected clip or no
        /// positive duration, and otherwise SuccessResult.
        /// </summary>
        private IEditActionResult DoEditAction_TimeFreeze(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // With no track structure there is nothing to index, so the action is treated as a
            // successful no-op rather than an error.
            if (actionType == EditActionType.Cancel || this.TrackStructure == null)
            {
                return EditActionResultBase.SuccessResult;
            }

            //Check which clip is selected
            var result = EditActionResultBase.SuccessResult;

            // OnTimeFreeze performs the actual freeze insert. Without it the action cannot go ahead, so it
            // fails before any document change is made.
            if (this.OnTimeFreeze == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            // The parameter must be an EditActionParameterTimeFreezeTime; anything else fails
            // before the document is touched.
            var para = parameter as EditActionParameterTimeFreezeTime;
            if (para == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            uint trackIndex = para.TrackIndex;
            uint clipIndex = para.ClipIndex;

            // Ensure the track and clip index are valid
            bool isValiedTrackIndex = true;
            ITrack track;
            // Both indexes must be in range: the track index below TrackStructure.Count and the
            // clip index below that track's clip count. For example, a track with 5 clips accepts
            // only clip indexes 0 to 4.
            if (trackIndex < TrackStructure.Count)
            {
                track = Sequence.GetTrack(trackIndex);
                if (track == null || clipIndex >= track.GetClipCount())
                {
                    isValiedTrackIndex = false;
                }
            }
            else
            {
                isValiedTrackIndex = false;
            }

            // Find the first selcted clip in the current sequence
            if (isValiedTrackIndex == false)
            {
                // Fallback search: trackIndex and clipIndex are reused as loop counters, so when
                // the search ends they point at the first selected clip found.
                trackIndex = 0;
                for (; trackIndex < TrackStructure.Count; trackIndex++)
                {
                    track = Sequence.GetTrack(trackIndex);
                    if (track == null)
                    {
                        continue;
                    }

                    // The inner loop leaves clipIndex equal to clipCount when no clip on the track
                    // is selected, and that tells the outer loop to move on. With clips 0 to 3 and
                    // clip 2 selected it breaks at 2, and 2 < 4 stops the track scan.
                    uint clipCount = track.GetClipCount();
                    for (clipIndex = 0; clipIndex < clipCount; ++clipIndex)
                    {
                        if (track.IsSelected(clipIndex))
                        {
                            break;
                        }
                    }
                    if (clipIndex < clipCount)
                    {
                        break;
                    }
                }
                // If every track was scanned without a break, trackIndex equals
                // TrackStructure.Count, meaning no clip is selected anywhere, so the freeze cannot
                // be placed.
                if (trackIndex == TrackStructure.Count)
                {
                    return EditActionResultBase.ErrorResult;
                }
            }

            // Fetches the track for the final trackIndex, whichever path chose it, so the reads
            // and the trim below act on that clip's track.
            track = Sequence.GetTrack(trackIndex);
            // The clip's existing freezes are read so that a ripple edit can account for one that
            // already starts at the requested time.
            TimeFreezeItem[] oldPts = SequenceHelper.GetTimeFreeze(track, clipIndex);
            // check if the selected clip can insert a time freeze by keep duration same
            double duration = new MTime(para.Duration).Align(VideoFormat.FrameLength);
            if (EditMode == SequenceEditMode.Ripple)
            {
                for (int i = 0; i < oldPts.Length; i++)
                {
                    // A freeze counts as the same point when its start is within 0.01 of
                    // para.Time, and only the first match is used. The part of it past the
                    // scrubber is taken off. For example, duration 2.0 with a freeze starting at
                    // 10.0 lasting 1.5 and the scrubber at 10.5 gives 2.0 - (11.5 - 10.5) = 1.0.
                    if (Math.Abs(para.Time - oldPts[i].Start) < 0.01)
                    {
                        duration -= (oldPts[i].Start + oldPts[i].Duration - this.ScrubberTime);
                        break;
                    }
                }
            }

            // Zero or less means the existing freeze already covers the whole requested length
            // past the scrubber, so no freeze is added.
            if (duration <= 0)
            {
                return EditActionResultBase.ErrorResult;
            }

            // The version reached before the edits is protected. After the freeze and trim,
            // PurgeBetween gets that version and the new DocumentVersion, and only then is the
            // protection released.
            uint version = Document.DocumentVersion;
            Document.SetVersionProtection(version, true);

            // Inserts the freeze through the OnTimeFreeze delegate first, unless this only tests the
            // action. The trim that follows then lengthens the clip by the same duration, so the
            // frozen frames add to the clip's length instead of replacing its frames.
            if (!testOnly)
                OnTimeFreeze(new EditActionParameterTimeFreeze(null, trackIndex, clipIndex, duration, para.Time));

            // The trim grabs the clip's tail at one frame before its record end, read after the
            // freeze insert. For example, rec-in 4.0, duration 6.0 and frame length 0.04 give a
            // position of 9.96, which is then shifted by the freeze duration.
            ISequenceAdjustCommand adjustCommand = this.CreateCommand<ISequenceAdjustCommand>();
            adjustCommand.Position = track.GetRecIn(clipIndex) + track.GetDuration(clipIndex) - this.VideoFormat.FrameLength;
            adjustCommand.Shift = duration;
            adjustCommand.TrackIndex = trackIndex;
            // Trim mode with TrimBoth off is fixed for this step, independent of the model's
            // EditMode.
            adjustCommand.SetEditMode(SequenceEditMode.Trim);
            adjustCommand.SetSequence(this.GetSequence());
            adjustCommand.SnapFrames = this.MagneticFrames;
            adjustCommand.TrimBoth = false;
            this.ExecuteCommand(adjustCommand, actionType == EditActionType.Simulate, testOnly);

            Document.PurgeBetween(version, Document.DocumentVersion);
            Document.SetVersionProtection(version, false);
            return EditActionResultBase.SuccessResult;
        }
        /// <summary>
        /// 设置视频制式
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_SetVideoFormat(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            var result = EditActionResultBase.SuccessResult;
            // args is read without a null check, so the parameter must be an
            // EditActionParameterVideoFormat; a null here would throw when its properties are
            // read.
            EditActionParameterVideoFormat args = parameter as EditActionParameterVideoFormat;

            ISetVideoFormatCommand setVideoFormatCommand = this.CreateCommand<ISetVideoFormatCommand>();
            setVideoFormatCommand.VideoFormat = args.VideoFormat;
            // The command is aimed at the sequence by its ObjectId instead of through SetSequence,
            // and IsSetApply is passed on as given.
            setVideoFormatCommand.SetObject(this.Sequence.ObjectId);
            setVideoFormatCommand.IsSetApply = args.IsSetApply;
            result.CanDo = ExecuteCommand(setVideoFormatCommand, actionType == EditActionType.Simulate, testOnly);
            return result;
        }
        /// <summary>
        /// clip拖拽移动后的实际操作
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_clipMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                // Cancelling a drag puts TimelineEditModes back to None so the timeline leaves its
                // drag state.
                this.TimelineEditModes = TimelineEditModes.None;
                return EditActionResultBase.SuccessResult;
            }

            var result = EditActionResultBase.SuccessResult;
            EditActionParameterClipMove args = parameter as EditActionParameterClipMove;
            // The shift is drop time minus pick-up time, aligned to the frame length. For example,
            // a drag from 3.0 to 5.5 gives a 2.5 shift before alignment.
            MTime time = new MTime(args.ToTime - args.FromTime).Align(this.VideoFormat.FrameLength);

            // A drag that did not move returns success, issues no command and leaves
            // TimelineEditModes as it is.
            if (args.NoMove)
            {
                return result;
            }
            // In the multi-camera edit window clip moves are ignored but still reported as
            // success.
            if (IsMultiCamEditWindow) return result;
            ISequenceMoveSelectedCommand moveCommand = CreateCommand<ISequenceMoveSelectedCommand>();
            moveCommand.TimeShift = time;
            // TrackShift is the signed track difference cast to int, so a drag from track 3 to
            // track 1 gives -2.
            moveCommand.TrackShift = (int)(args.ToTrackIndex - args.FromTrackIndex);
            // ControlMode is passed as the command's Copy flag.
            moveCommand.Copy = this.ControlMode;
            // With magnetism asked for, the snap distance is the sequence's ClipDuration in whole
            // seconds cast to int; otherwise it is the model's MagneticFrames.
            moveCommand.SnapFrames = args.UseMagnetic ? (int)this.Sequence.ClipDuration.Seconds : this.MagneticFrames;
            // The Overwrite and SlipOverwrite tools force Ripple mode on the command; every other
            // tool uses the model's EditMode.
            if (TimelineEditTool == TimelineEditTools.Overwrite ||
                this.TimelineEditTool == TimelineEditTools.SlipOverwrite)
            {
                moveCommand.SetEditMode(SequenceEditMode.Ripple);
            }
            else
            {
                moveCommand.SetEditMode(EditMode);
            }
            moveCommand.SetSequence(GetSequence());
            moveCommand.EditTool = TimelineEditTool;

            // For an overwrite drag of exactly one clip whose asset type is Video or Picture, the
            // command's own IsSimulate flag follows the action type. In every other case it is not
            // set here.
            if (this.TimelineEditTool == TimelineEditTools.Overwrite || this.TimelineEditTool == TimelineEditTools.SlipOverwrite)
            {
                var list = SelectedClipList;
                if (1 == list.Count)
                {
                    var track = Sequence.GetTrack(list[0].TrackIndex);
                    var clip = track.GetClip(list[0].ClipIndex);
                    var dClipRef = SequenceHelper.GetClipDbObject(clip);
                    // Asset types are compared by the ids the registry returns for the names Video
                    // and Picture, read from the clip's database record.
                    var typeReg = PublicInterface.Get<IAssetTypeRegistry>();
                    if (dClipRef.Record.AssetType == typeReg.GetTypeIdByName("Video")
                        || dClipRef.Record.AssetType == typeReg.GetTypeIdByName("Picture"))
                    {
                        moveCommand.IsSimulate = actionType == EditActionType.Simulate;
                    }
                }
            }
            // A Simulate pass puts the model in DrapTimeLine mode and a real move puts it back to
            // None, before the command runs.
            this.TimelineEditModes = actionType == EditActionType.Simulate ? TimelineEditModes.DrapTimeLine : Braveren.NGStudio.Api.TimelineEditModes.None;
            result.CanDo = ExecuteCommand(moveCommand, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        /// <summary>
        /// 关闭指定track上所有的GAP
        /// </summary>
        /// <param name="trackIndex"></param>
        /// <returns></returns>
        private bool CloseTrackAllGap(uint trackIndex)
        {
            // Closes every gap on one track in the model's EditMode, as a real run with neither
            // simulate nor testOnly. An out-of-range index returns false without creating a
            // command; otherwise the result is ExecuteCommand's result.
            if (trackIndex >= this.Sequence.GetTrackCount())
            {
                return false;
            }
            ISequenceCloseAllGapsCommand closeAllGaps = CreateCommand<ISequenceCloseAllGapsCommand>();
            closeAllGaps.uTrack = trackIndex;
            closeAllGaps.SetEditMode(EditMode);
            closeAllGaps.SetSequence(GetSequence());
            return ExecuteCommand(closeAllGaps, false, false);
        }
        /// <summary>
        /// Gap上右键Close Gap调用此命令
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_gapClose(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {

            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;
            // The parameter is read without a null check, so it must be an
            // EditActionParameterSelect carrying the clicked track and time.
            EditActionParameterSelect para = parameter as EditActionParameterSelect;
            // A test-only call succeeds at once, without looking at the clicked position.
            if (testOnly)
            {
                return result;
            }

            // An out-of-range track, a null track or an empty track all return success with no
            // change.
            if (para.StartTrack >= this.Sequence.GetTrackCount())
            {
                return result;
            }
            uint trackIdx = para.StartTrack;
            ITrack track = this.Sequence.GetTrack(trackIdx);
            double time = para.StartTime;
            if (track == null)
            {
                return result;
            }
            // GetTrackLength is used as the clip count for the index scans below.
            var clipCount = track.GetTrackLength();
            if (clipCount == 0)
            {
                return result;
            }

            uint clipIdx = 0;
            // A click before the first clip's mark-in is on the leading gap, so the close is aimed
            // at clip 0, the clip to the right of that gap, in Ripple mode.
            if (time < track.GetClipTime(0, (int)e_HILO_AB_TAG.TT_MARK_IN))
            {
                CloseGapClipListInTrack tracInsClip;
                tracInsClip.uTrackIndex = trackIdx;
                tracInsClip.ClipIndexList = new List<uint>();
                tracInsClip.ClipIndexList.Add(0);
                List<CloseGapClipListInTrack> selectedClipList = new List<CloseGapClipListInTrack>();
                selectedClipList.Add(tracInsClip);
                ISequenceCloseGapsCommand closeGapsCmd = CreateCommand<ISequenceCloseGapsCommand>();
                closeGapsCmd.SetSequence(GetSequence());
                closeGapsCmd.SetEditMode(SequenceEditMode.Ripple);
                closeGapsCmd.TrackList = selectedClipList;
                result.CanDo = ExecuteCommand(closeGapsCmd, false, testOnly);
                return result;
            }

            // Looks for the neighbouring pair whose out and in points strictly surround the click.
            // The gap belongs to the right-hand clip, so clipIdx + 1 is listed. For example, clip
            // 1 ending at 8.0, clip 2 starting at 10.0 and a click at 9.0 close the gap before
            // clip 2.
            for (clipIdx = 0; clipIdx < clipCount - 1; clipIdx++)
            {
                double cur_end = track.GetClipTime(clipIdx, (int)e_HILO_AB_TAG.TT_MARK_OUT);
                double next_start = track.GetClipTime(clipIdx + 1, (int)e_HILO_AB_TAG.TT_MARK_IN);
                if (time > cur_end && time < next_start)
                {
                    CloseGapClipListInTrack tracInsClip;
                    tracInsClip.uTrackIndex = trackIdx;
                    tracInsClip.ClipIndexList = new List<uint>();
                    tracInsClip.ClipIndexList.Add(clipIdx + 1);
                    List<CloseGapClipListInTrack> selectedClipList = new List<CloseGapClipListInTrack>();
                    selectedClipList.Add(tracInsClip);
                    ISequenceCloseGapsCommand closeGapsCmd = CreateCommand<ISequenceCloseGapsCommand>();
                    closeGapsCmd.SetSequence(GetSequence());
                    closeGapsCmd.SetEditMode(SequenceEditMode.Ripple);
                    closeGapsCmd.TrackList = selectedClipList;
                    result.CanDo = ExecuteCommand(closeGapsCmd, false, testOnly);
                    break;
                }
            }

            // A break leaves clipIdx below clipCount - 1. If no pair matched, every gap on the
            // track is closed instead. This covers a single-clip track, where the loop runs zero
            // times and 0 equals clipCount - 1, as well as a click on a clip or exactly on a
            // boundary.
            if (clipIdx >= clipCount - 1)//close all gap
            {
                result.CanDo = CloseTrackAllGap(trackIdx);
            }
            return result;
        }

        /// <summary>
        /// 将所有被选中clip右侧的gap全部关闭
        /// </summary>
        private void CloseMutilGaps()
        {
            // Collects, per track, the indexes of group-selected clips and closes the gaps for all
            // of them in one Ripple command run for real. Tracks with no such clips are left out,
            // and if none has any, no command is created.
            List<CloseGapClipListInTrack> selectedClipList = new List<CloseGapClipListInTrack>();
            for (uint trackIdx = 0; trackIdx < this.Sequence.GetTrackCount(); trackIdx++)
            {
                CloseGapClipListInTrack tracInsClip;
                // Each track gets its own fresh index list in the struct, so tracks never share
                // entries.
                tracInsClip.ClipIndexList = new List<uint>();
                tracInsClip.uTrackIndex = trackIdx;

                ITrack track = Sequence.GetTrack(trackIdx);
                if (track != null)
                {
                    for (uint clipIdx = 0; clipIdx < track.GetClipCount(); clipIdx++)
                    {
                        if (track.IsGroupSelected(clipIdx))
                        {
                            tracInsClip.ClipIndexList.Add(clipIdx);
                        }
                    }
                    if (tracInsClip.ClipIndexList.Count > 0)
                    {
                        selectedClipList.Add(tracInsClip);
                    }
                }
            }
            if (selectedClipList.Count == 0)
            {
                return;
            }
            ISequenceCloseGapsCommand closeGapsCmd = CreateCommand<ISequenceCloseGapsCommand>();
            closeGapsCmd.TrackList = selectedClipList;
            closeGapsCmd.SetSequence(GetSequence());
            closeGapsCmd.SetEditMode(SequenceEditMode.Ripple);
            ExecuteCommand(closeGapsCmd, false, false);
        }
        /// <summary>
        /// selection上右键Close Gaps调用此命令
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_selectionCloseGaps(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;

            // The parameter is read as EditActionParameterCopyTransition only for its track and
            // clip indexes, and it is not null-checked. The indexes only gate the call; the close
            // then covers group-selected clips on all tracks, not just the clicked one.
            EditActionParameterCopyTransition para = parameter as EditActionParameterCopyTransition;
            if (para.TrackIndex >= this.Sequence.GetTrackCount())
            {
                return result;
            }

            ITrack track = this.Sequence.GetTrack(para.TrackIndex);
            if (track == null)
            {
                return result;
            }
            if (para.ClipIndex >= track.GetTrackLength())
            {
                return result;
            }
            CloseMutilGaps();
            return result;
        }
        /// <summary>
        /// ClipList上右键 flatten or source时, 调用此方法
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_clipReplace(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // para names two clips: the target to replace (TrackIndex, ClipIndex) and a source on
            // a multi-camera track (MultiCameraTrackIndex, MultiCameraClipIndex). The replacement
            // takes the part of the source that overlaps the target's time range.
            EditActionParameterClipReplace para = parameter as EditActionParameterClipReplace;
            RecordInsertInfo insertInfo = null;
            double frameLength = this.VideoFormat.FrameLength;
            MTime mediaInTime = MTime.Unassigned;
            MTime duration = MTime.Unassigned;
            // gapDuration starts at zero. Two of the cases below set it to the space between the
            // target's start and the source's start when the source begins later.
            MTime gapDuration = new MTime(0).Align(frameLength);
            if (para == null)
            {
                return result;
            }

            ISequenceReplaceClipCommand command = CreateCommand<ISequenceReplaceClipCommand>();
            ITrack mainTrack = Sequence.GetTrack(para.TrackIndex);
            if (mainTrack == null)
                return result;
            double mainInPoint = mainTrack.GetClipTime(para.ClipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
            double mainOutPoint = mainTrack.GetClipTime(para.ClipIndex, (int)e_HILO_AB_TAG.TT_MARK_OUT);
            // The replace command is placed at the target clip's midpoint, so in 4.0 and out 10.0
            // give 7.0.
            double ripplePosition = (mainInPoint + mainOutPoint) / 2.0;

            // mainTrack is reused for the multi-camera track, so from here on it no longer refers
            // to the target's track.
            mainTrack = Sequence.GetTrack(para.MultiCameraTrackIndex);
            if (mainTrack == null)
                return result;
            double inPoint = mainTrack.GetClipTime(para.MultiCameraClipIndex, (int)e_HILO_AB_TAG.TT_MARK_IN);
            double outPoint = mainTrack.GetClipTime(para.MultiCameraClipIndex, (int)e_HILO_AB_TAG.TT_MARK_OUT);
            // The source clip's mark-in from GetMarkIn is the media offset the overlap is measured
            // from.
            double videoSrcInPoint = (double)mainTrack.GetMarkIn(para.MultiCameraClipIndex);
            double virtualMediaBeginTime = inPoint;
            string VirtualTrackName = Sequence.GetTrackName(para.MultiCameraTrackIndex);
            IBaseClip clip = mainTrack.GetClip(para.MultiCameraClipIndex);
            if (clip == null)
                return result;

            if ((mainInPoint < inPoint)
                && (mainOutPoint > inPoint)
                && (outPoint > mainOutPoint))
            {
                // Case one: the source starts inside the target and runs past its end. For
                // example, target 4–10 and source 6–12 with mark-in 1.0 give media in 1.0,
                // duration 4.0 and a gap of 2.0.
                mediaInTime = new MTime(videoSrcInPoint).Align(frameLength);
                duration = new MTime(mainOutPoint - inPoint).Align(frameLength);
                gapDuration = new MTime(inPoint - mainInPoint).Align(frameLength);
            }
            else if ((inPoint < mainInPoint)
                && (mainInPoint < outPoint)
                && (outPoint < mainOutPoint))
            {
                // Case two: the source starts before the target and ends inside it, so the media
                // is offset by how far the target starts into the source. For example, target 4–10
                // and source 2–8 with mark-in 1.0 give media in 3.0, duration 4.0 and no gap.
                mediaInTime = new MTime(mainInPoint - inPoint + videoSrcInPoint).Align(frameLength);
                duration = new MTime(outPoint - mainInPoint).Align(frameLength);
                gapDuration = new MTime(0).Align(frameLength);
            }
            else if (mainInPoint >= inPoint && mainOutPoint <= outPoint)
            {
                // Case three: the target lies within the source, with equal bounds allowed. For
                // example, target 4–10 and source 2–12 with mark-in 1.0 give media in 3.0 and
                // duration 6.0.
                mediaInTime = new MTime(mainInPoint - inPoint + videoSrcInPoint).Align(frameLength);
                duration = new MTime(mainOutPoint - mainInPoint).Align(frameLength);
                gapDuration = new MTime(0).Align(frameLength);
            }
            else if (mainInPoint <= inPoint && mainOutPoint >= outPoint)
            {
                // Case four: the source lies within the target and is used whole. For example,
                // target 4–10 and source 5–9 with mark-in 1.0 give media in 1.0, duration 4.0 and
                // a gap of 1.0.
                mediaInTime = new MTime(videoSrcInPoint).Align(frameLength);
                duration = new MTime(outPoint - inPoint).Align(frameLength);
                gapDuration = new MTime(inPoint - mainInPoint).Align(frameLength);
            }
            // If no case matched, as when the clips do not overlap, mediaInTime and duration stay
            // Unassigned and go into the insert info that way. Insert info is built only for a
            // source backed by a DbFileRecord.
            IDbObject dbObj = SequenceHelper.GetClipDbObject(clip);
            if (dbObj != null)
            {
                if (dbObj.Record != null)
                {
                    if (dbObj.Record is DbFileRecord)
                    {
                        insertInfo = new RecordInsertInfo(dbObj.Record.Guid, mediaInTime, duration);
                    }
                }
            }

            // A null object or record, or a record of another type, leaves insertInfo null, and
            // the action returns ErrorResult without running the command.
            if (null == insertInfo)
            {
                return result;
            }
            command.TrackIndex = para.TrackIndex;
            command.ClipIndex = para.ClipIndex;
            command.Position = new MTime(ripplePosition).Align(frameLength);
            command.InsertInfo = insertInfo;
            command.TimeShift = gapDuration;
            command.SnapFrames = MagneticFrames;

            // The SourceEffect indexes point the command at the multi-camera clip, and the virtual
            // track fields carry its track name and record start.
            command.SourceEffectTrackIndex = para.MultiCameraTrackIndex;
            command.SourceEffectClipIndex = para.MultiCameraClipIndex;
            command.Categories = para.Categories;
            command.VirtualTrackIndex = para.VirtualTrackIndex;
            command.VirtualMediaBeginTime = virtualMediaBeginTime;
            command.VirtualTrackName = VirtualTrackName;
            command.SetSequence(this.GetSequence());
            command.SetEditMode(SequenceEditMode.Ripple);
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            return result;
        }

        /// <summary>
        /// group操作
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_selectionGroup(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;
            // A clip joins the new group if it is group-selected, or if its non-zero group id is
            // in arrayGroup from FindGroup. Clips of those groups are therefore merged in along
            // with the selected ones.
            ArrayList arrayGroup = FindGroup();
            // Zero here means no new group has been created yet during this pass.
            uint selectedGroup = 0; // Default group

            for (uint i = 0; i < this.TrackStructure.Count; i++)
            {
                ITrack track = this.Sequence.GetTrack(i);
                if (track != null)
                {
                    uint itemsCount = track.GetTrackLength();
                    for (uint j = 0; j < itemsCount; j++)
                    {

                        bool isGroup = false;
                        if (track.IsGroupSelected(j))
                        {
                            isGroup = true;
                        }
                        else
                        {
                            uint curclip_group = track.GetGroup(j);
                            if (curclip_group != 0 && arrayGroup.Contains(curclip_group))
                            {
                                isGroup = true;
                            }
                        }
                        if (isGroup)
                        {
                            // The first matching clip, in track-then-clip order, creates a new
                            // group by passing 0, and the id it gets is read back. Every later
                            // match is put into that same id, so track 0 clip 2 and track 1 clip 0
                            // end up in one group.
                            if (selectedGroup == 0)
                            {
                                track.ModifyGroup(j, (int)GroupState.NewGroup, 0);
                                selectedGroup = track.GetGroup(j);
                            }
                            else
                            {
                                track.ModifyGroup(j, (int)GroupState.NewGroup, selectedGroup);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Rebuilds the shared lists from the group-selected clips of every track, after clearing
        /// both. _selectAllClip gets one ClipInfo per such clip, and _arrayGroup gets group ids.
        /// Both stay empty when TrackStructure is null.
        /// </summary>
        private void GetMultipleGroup()
        {
            _arrayGroup.Clear();
            _selectAllClip.Clear();
            if (TrackStructure == null)
            {
                return;
            }

            for (uint i = 0; i < this.TrackStructure.Count; i++)
            {
                ITrack track = this.Sequence.GetTrack(i);
                if (track != null)
                {
                    uint clipsCount = track.GetTrackLength();
                    for (uint j = 0; j < clipsCount; j++)
                    {
                        if (track.IsGroupSelected(j))
                        {
                            ClipInfo clipInfo = new ClipInfo();
                            clipInfo.clipIndex = j;
                            clipInfo.trackIndex = i;
                            _selectAllClip.Add(clipInfo);
                            uint group = track.GetGroup(j);
                            // A non-zero group id is added once only, but 0 is added for every
                            // ungrouped selected clip. Two ungrouped clips therefore give [0, 0],
                            // and one group plus one ungrouped clip gives two entries.
                            if (group != 0)
                            {
                                if (!_arrayGroup.Contains(group))
                                    _arrayGroup.Add(group);
                            }
                            else
                            {
                                _arrayGroup.Add(group);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes the group lists only when the clicked clip is itself group-selected. A null
        /// sequence or track, an out-of-range index or an unselected clip leaves _arrayGroup and
        /// _selectAllClip as the last refresh left them.
        /// </summary>
        private void IsClipSelect(uint trackIndex, uint clipIndex)
        {
            if (this.Sequence != null)
            {
                if (trackIndex < this.Sequence.GetTrackCount())
                {
                    ITrack track = this.Sequence.GetTrack(trackIndex);
                    if (track != null)
                    {
                        if (clipIndex < track.GetTrackLength())
                        {
                            if (track.IsGroupSelected(clipIndex))
                            {
                                GetMultipleGroup();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 仅选中一个clip时，custom按钮才可响应。
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_IsCustomVisible(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            // True for zero or one entry in _selectAllClip as recorded by the last
            // GetMultipleGroup call; this method does not refresh the list itself.
            result.CanDo = _selectAllClip.Count > 1 ? false : true;
            return result;

        }
        /// <summary>
        /// Grouping is offered when the refreshed _arrayGroup has two or more entries, such as two
        /// separate groups, a group plus an ungrouped clip, or two ungrouped clips. A single group,
        /// or a single ungrouped clip, disables it.
        /// </summary>
        private IEditActionResult DoEditAction_IsGroupVisible(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            result.CanDo = true;
            int count = 0;
            EditActionParameterCopyTransition para = parameter as EditActionParameterCopyTransition;
            IsClipSelect(para.TrackIndex, para.ClipIndex);
            if (_arrayGroup != null)
            {
                count = _arrayGroup.Count;
                if (count < 2)
                {
                    result.CanDo = false;
                }
            }
            return result;

        }

        #region Motiontrack Enable

        private IEditActionResult DoEditAction_MotionTrackEditorEnabled(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            var result = EditActionResultBase.ErrorResult;
            // CanDo comes straight from CanExecuteToggleMotionTrack for the same parameter; the
            // action type and testOnly are not used.
            result.CanDo = this.CanExecuteToggleMotionTrack(parameter);
            return result;
        }

        #endregion
        /// <summary>
        /// Ungroup is offered only when _arrayGroup holds exactly one entry and that entry is not
        /// 0, meaning every selected clip shares one group. A lone ungrouped clip gives [0] and is
        /// rejected, as is a group plus an ungrouped clip.
        /// </summary>
        private IEditActionResult DoEditAction_IsUnGroupVisible(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            result.CanDo = false;
            int count = 0;
            EditActionParameterCopyTransition para = parameter as EditActionParameterCopyTransition;
            IsClipSelect(para.TrackIndex, para.ClipIndex);
            if (_arrayGroup != null)
            {
                count = _arrayGroup.Count;
                if (count == 1)
                {
                    if (!_arrayGroup.Contains(0u))
                    {
                        result.CanDo = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Ungroup 操作
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_selectionUngroup(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;
            // Every group-selected clip on every track is taken out of its group directly on the
            // track through ModifyGroup with removeGroup; no command object is built.
            for (uint i = 0; i < this.TrackStructure.Count; i++)
            {
                ITrack track = this.Sequence.GetTrack(i);
                if (track != null)
                {
                    uint itemsCount = track.GetTrackLength();
                    for (uint j = 0; j < itemsCount; j++)
                    {
                        if (track.IsGroupSelected(j))
                        {
                            track.ModifyGroup(j, (int)GroupState.removeGroup, 0);
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 选择所有clip
        /// </summary>
        /// <param name="actionType"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_selectAllClips(EditActionType actionType, bool testOnly)
        {

            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            ISequenceSelectCommand selectCmd = CreateCommand<ISequenceSelectCommand>();
            selectCmd.SetSequence(GetSequence());
            // The region spans tracks 0 to TrackStructure.Count - 1 and times from TimelineStart
            // to TimelineEnd, and the local SelectionType.Select is cast to the PinnacleServices
            // enum.
            selectCmd.SetRegion(0, (uint)(this.TrackStructure.Count - 1), new MTime(this.TimelineStart), new MTime(this.TimelineEnd),
                (PinnacleServices.SelectionType)SelectionType.Select, false);
            selectCmd.SetEditMode(EditMode);

            result.CanDo = ExecuteCommand(selectCmd, actionType == EditActionType.Simulate, testOnly);
            return result;
        }
        /// <summary>
        /// 清除入出点
        /// </summary>
        /// <param name="actionType"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_clearTrimPoints(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;
            // Clearing needs no parameter; the command runs on the whole sequence in the model's
            // current EditMode.
            ISequenceClearTrimPointsCommand clearTrimPointsCmd = this.CreateCommand<ISequenceClearTrimPointsCommand>();
            clearTrimPointsCmd.SetSequence(this.GetSequence());
            clearTrimPointsCmd.SetEditMode(this.EditMode);

            result.CanDo = ExecuteCommand(clearTrimPointsCmd, actionType == EditActionType.Simulate, testOnly);
            return result;
        }
    }
}
