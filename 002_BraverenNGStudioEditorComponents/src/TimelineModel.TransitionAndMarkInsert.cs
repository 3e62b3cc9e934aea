/*
 * Handles timeline edit actions in this model: adding an effect to a virtual track at a dropped
 * time, removing speed changes from selected clips, inserting ordinary or morphing transitions,
 * and inserting a clip between mark-in and mark-out. Each action builds a command with
 * CreateCommand, gives it the sequence and edit mode, and runs it through ExecuteCommand as a
 * simulation or a real edit. Unless testOnly is set, the actions also update the shared insert
 * state (IsInsertMode, IsInsertAllowed, IsScrubbing, InsertScrubberTime). The mark insert runs in
 * a fixed order: DoEditAction_newMarkClipInsert protects the current document version, sets a
 * mark-in if there is none and switches the main track. GetInsertParam then works out the timeline
 * and source spans, MarkClipInsert chooses a strategy by comparing them, and the marks are reset
 * or moved before the versions recorded during the action are purged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Sequence;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.NGStudio.EditorComponents.MediaEditor;
using Braveren.NGStudio.EditorComponents.Clip;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel
    {
        #region Mark In/Mark Out

        /// <summary>
        /// Adds the dropped effects at the clip under the drop time. If the drag data holds no
        /// database object list, no command is built and only the insert flags are updated. The
        /// command is aimed at one track and clip index, plus every track and clip pair that
        /// SequenceHelper reports for that position.
        /// </summary>
        private IEditActionResult DoEditAction_effectAddVirtualTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.SuccessResult;
            EditActionParameterEffectAdd param = parameter as EditActionParameterEffectAdd;
            bool onlyDelete = false;
            // The drag data must carry a list of database objects; any other payload skips command
            // building entirely.
            var dbObjectList = DataObjectHelper.GetData(param.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbObjectList != null)
            {
                var cmd = base.CreateCommand<IAddTrackExternEffectCommand>();
                cmd.SetSequence(GetSequence());
                cmd.SetEditMode(EditMode);
                cmd.TrackIndex = param.TrackIndex;

                if (param.ToTime != null)
                {
                    MTime time = new MTime((double)param.ToTime);
                    uint startClipIndex, endClipIndex;
                    // Start and end are the same instant, so the returned range covers only the
                    // clip at that time; equal indices mean no clip is there.
                    Sequence.GetRange(param.TrackIndex, time, time, out startClipIndex, out endClipIndex);
                    if (!testOnly)
                        InsertScrubberTime = (double)time;
                    // Only inequality is tested, which keeps the unsigned subtraction from
                    // mattering: a range of 3..4 gives CanDo true, and 3..3 gives false.
                    result.CanDo = endClipIndex - startClipIndex != 0;

                    cmd.ClipIndex = startClipIndex;

                    IList<uint> tracks;
                    IList<uint> clips;
                    // The two lists are parallel, so index i of tracks belongs with index i of
                    // clips and both are added to the command in the same order.
                    if (SequenceHelper.CreateVirtualTrackClipLists(Sequence, param.TrackIndex, startClipIndex, out tracks, out clips))
                    {
                        for (int i = 0; i < tracks.Count; i++)
                        {
                            cmd.AddTrackIndex(tracks[i]);
                            cmd.AddClipIndex(clips[i]);
                        }
                    }
                }

                // With no drop time, no clip is targeted; this flag then keeps insert mode off
                // below.
                onlyDelete = param.ToTime == null;

                if (result.CanDo)
                {
                    // Each dropped object is added in one of two ways. An effect record, or a
                    // sub-record whose super record is an effect, is added by its operator id
                    // together with a preset index taken from the first sub-id (0 when the path is
                    // empty). A composition asset is added by its guid alone. Any other object is
                    // ignored.
                    foreach (IDbObject obj in dbObjectList)
                    {
                        int subIndex = 0;
                        DbFxRecord record = obj.Record as DbFxRecord;
                        if (record == null)
                        {
                            DbSubRecord subRecord = obj.Record as DbSubRecord;
                            if (subRecord != null)
                            {
                                if (subRecord.SubIdPath.Length > 0)
                                    subIndex = subRecord.SubIdPath[0];

                                record = subRecord.SuperRecord as DbFxRecord;
                            }
                        }
                        if (record != null)
                        {
                            cmd.AddInsertInfo(new OperatorId(record.EngineGuid, record.EffectGuid, record.UIGuid), subIndex);
                        }
                        else if (obj.Record.AssetType == _effectCompositionAssetType)
                        {
                            cmd.AddInsertInfo(obj.Record.Guid);
                        }
                    }
                }
                // A drag-over simulation only tests the command; a drop executes it unless testOnly
                // is set.
                if (actionType == EditActionType.Simulate)
                {
                    result.CanDo = cmd != null ? ExecuteCommand(cmd, false, true) : false;
                }
                else
                {
                    // The second argument is always false in this branch, because actionType is
                    // not Simulate here.
                    result.CanDo = cmd != null ? ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly) : false;
                }
            }
            if (!testOnly)
            {
                // Insert mode is on only while a drag with a drop time is being simulated;
                // IsInsertAllowed also needs the command to have succeeded.
                IsInsertMode = !onlyDelete && actionType == EditActionType.Simulate;
                IsInsertAllowed = IsInsertMode && result.CanDo;
            }

            return result;
        }

        /// <summary>
        /// Removes speed changes from every selected clip of type Any, BaseAvClip or Clip, on every
        /// track, with one command per clip. The result starts as an error, so it stays an error
        /// when no clip qualifies. When several commands run, CanDo reflects only the last one.
        /// </summary>
        private IEditActionResult DoEditAction_clipSpeedDelete(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            // Track count and track length are read again on each pass, which stays correct if an
            // executed command changes them.
            for (uint iTrack = 0; iTrack < Sequence.GetTrackCount(); iTrack++)
            {
                var track = Sequence.GetTrack(iTrack);
                if (track == null) continue;

                for (uint iClip = 0; iClip < track.GetTrackLength(); iClip++)
                {
                    IBaseClip clip = track.GetClip(iClip);
                    if (!track.IsSelected(iClip))
                    {
                        continue;
                    }

                    if (clip.ObjectType != ObjectType.Any &&
                        clip.ObjectType != ObjectType.BaseAvClip &&
                        clip.ObjectType != ObjectType.Clip)
                    {
                        continue;
                    }

                    var command = base.CreateCommand<IClipSpeedDeleteCommand>();
                    command.TrackIndex = iTrack;
                    command.ClipIndex = iClip;
                    command.SetSequence(GetSequence());
                    command.SetEditMode(EditMode);
                    result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts the first transition asset from the drag data at the frame-aligned drop time
        /// onto the target track. The morphing transition goes through its own command, which
        /// carries image adjust points; every other transition uses the generic insert command.
        /// </summary>
        private IEditActionResult DoEditAction_transitionInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            IEditActionResult result = EditActionResultBase.SuccessResult;

            EditActionParameterClipInsert param = parameter as EditActionParameterClipInsert;
            double frameLen = (double)VideoFormat.FrameLength;
            // The drop time is snapped to a frame boundary so that the transition starts on a
            // frame.
            MTime insertTime = new MTime(param.ToTime).Align(frameLen);
            IDataObject dataObj = param.Data as IDataObject;
            if (dataObj == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            IList<IDbObject> documentAssetObjects = DataObjectHelper.GetData(dataObj, DragDropFormats.DbObjectList) as IList<IDbObject>;
            int subRecordId = 0;
            DbFxRecord fxRecord = null;
            if (documentAssetObjects != null)
            {
                // Only objects with the transition asset type are considered, and the first one
                // ends the search. An effect record is used directly and a sub-record through its
                // super record. A transition-typed object that is neither leaves fxRecord null, so
                // the action fails below.
                foreach (var obj in documentAssetObjects)
                {
                    if (obj.Record.AssetType == _transitionAssetType)
                    {
                        fxRecord = obj.Record as DbFxRecord;
                        if (fxRecord != null)
                            break;
                        else
                        {
                            DbSubRecord subRecord = obj.Record as DbSubRecord;
                            if (subRecord == null)
                                break;
                            fxRecord = subRecord.SuperRecord as DbFxRecord;
                            // Only the first element of the sub-id path is used as the preset id;
                            // an empty path keeps preset 0, as in the effect-add path.
                            if (subRecord.SubIdPath.Length > 0)
                                subRecordId = subRecord.SubIdPath[0];
                            break;
                        }
                    }
                }
            }
            // An error is returned here before any insert flag changes, so a drag without a
            // transition leaves the model state untouched.
            if (fxRecord == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            MTime defaultDuration = MTime.Zero;
            if (ProjectSettings != null)
            {
                defaultDuration = new MTime(ProjectSettings.DefaultTransitionsDuration).Align(frameLen);
            }
            // A missing project setting, or one that aligns to zero or less, falls back to
            // MTime(1) aligned to a frame, so the command never gets a zero duration.
            if (defaultDuration <= MTime.Zero)
            {
                defaultDuration = new MTime(1).Align(frameLen);
            }

            // When the drag source sets the hint "UseDefaultDuration", dynamic sizing is turned
            // off further down, whatever the current tool mode.
            string hint = (string)DataObjectHelper.GetData(dataObj, DragDropFormats.InsertClipHint);

            // On a protected track, result is replaced with a locked-track error. Because both
            // commands run only when result.CanDo holds, that result decides whether anything
            // executes; the insert flags are still set below.
            if (param.ToTrackIndex < Sequence.GetTrackCount() && Sequence.IsTrackProtected(param.ToTrackIndex))
            {
                result = new EditActionTransitionInsertMessageError(EditActionErrorTypes.LockedTrackError);
            }

            if (!testOnly)
            {
                IsInsertMode = actionType == EditActionType.Simulate;
                IsTransitionInsertMode = IsInsertMode;
                IsScrubbing = true;
                InsertScrubberTime = param.ToTime;
            }

            // The morphing transition is identified by its effect guid and takes the else branch.
            // Only the generic command reads the project inspector's overlap setting, and it falls
            // back to false when that panel is not available.
            if (!fxRecord.EffectGuid.Equals(BraverenStudio.MorphingTransitionEffectGUID))
            {
                var projectInspector = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                var cmd = base.CreateCommand<ISequenceInsertTransitionCommand>();
                cmd.SetSequence(GetSequence());
                cmd.Position = insertTime;
                cmd.DbRecordGuid = fxRecord.Guid;
                cmd.PresetID = subRecordId;
                cmd.TrackIndex = param.ToTrackIndex;
                cmd.CheckSelection = param.CheckSelection;
                cmd.SnapFrames = MagneticFrames;
                cmd.SetEditMode(EditMode);
                cmd.DefaultDuration = defaultDuration;
                cmd.SwitchInOut = false;
                cmd.IsDynamic = hint == "UseDefaultDuration" ? false : IsDynamicTransitionToolMode;
                cmd.IsOverlap = projectInspector != null && projectInspector.IsOverLapOrMaintainTimeline;
                if (result.CanDo)
                {
                    result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
                }
            }
            else
            {
                var cmd = base.CreateCommand<ISequenceInsertMorphingTransitionCommand>();
                cmd.SetSequence(GetSequence());
                cmd.Position = insertTime;
                cmd.DbRecordGuid = fxRecord.Guid;
                cmd.PresetID = subRecordId;
                cmd.TrackIndex = param.ToTrackIndex;
                cmd.CheckSelection = param.CheckSelection;
                cmd.SnapFrames = MagneticFrames;
                cmd.SetEditMode(EditMode);
                cmd.DefaultDuration = defaultDuration;
                cmd.SwitchInOut = false;

                cmd.IsDynamic = hint == "UseDefaultDuration" ? false : IsDynamicTransitionToolMode;
                List<System.Windows.Point> startFrameAdjustPointList = null;
                List<System.Windows.Point> endFrameAdjustPointList = null;
                // Building adjust points means grabbing and analysing frames, and this happens
                // only for a real drop. Simulated and cancelled actions send null point lists.
                if (actionType == EditActionType.DoIt)
                {
                    GetMorphingTransitionAdjustPointList(param.ToTrackIndex, insertTime, out startFrameAdjustPointList, out endFrameAdjustPointList);
                }
                cmd.StartFrameAdjustPointList = startFrameAdjustPointList;
                cmd.EndFrameAdjustPointList = endFrameAdjustPointList;
                if (result.CanDo)
                {
                    result.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
                }
            }

            // IsInsertAllowed first mirrors the command result, so that TransitionInserted fires
            // only after a successful real drop. It reports the record id. Any action other than
            // Simulate then clears IsInsertAllowed and scrubbing, while IsInsertMode keeps the
            // value set above.
            if (!testOnly)
            {
                IsInsertAllowed = result.CanDo;
                if (actionType == EditActionType.DoIt && IsInsertAllowed && TransitionInserted != null)
                {
                    TransitionInserted(fxRecord.Id);
                }
                if (actionType != EditActionType.Simulate)
                {
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the morphing adjust points from the clip found in the one-frame range starting at
        /// position. A position at or past the clip's midpoint selects the fade-out side, otherwise
        /// the fade-in side. The helper then picks the two frame times, the frames are read from
        /// the sequence and each is turned into a point list. Both lists start out empty, so
        /// callers get empty lists rather than null when no frame can be read.
        /// </summary>
        private void GetMorphingTransitionAdjustPointList(uint trackIndex, MTime position, out List<System.Windows.Point> startFrameAdjustPointList, out List<System.Windows.Point> endFrameAdjustPointList)
        {
            startFrameAdjustPointList = new List<System.Windows.Point>();
            endFrameAdjustPointList = new List<System.Windows.Point>();
            ITrack track = Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return;
            }
            uint startClipIndex, endClipIndex;
            track.GetRange(position, position + VideoFormat.FrameLength, out startClipIndex, out endClipIndex);
            MTime clipInTime = track.GetRecIn(startClipIndex);
            // The out time is rec-in plus duration. For a clip at 10 with duration 4, out is 14
            // and the midpoint (10 + 14) / 2 is 12, so a position of 12.5 selects the fade-out.
            MTime clipOutTime = track.GetRecIn(startClipIndex) + track.GetDuration(startClipIndex);
            MTime fadeinTime = track.GetRecFadeIn(startClipIndex);
            MTime fadeoutTime = track.GetRecFadeOut(startClipIndex);
            MTime startFrameNewPosition = (MTime)0;
            MTime endFrameNewPosition = (MTime)0;
            TransitionType transitionType = TransitionType.FadeIn;
            ITransition transition = track.GetFadeIn(startClipIndex);
            if (position >= (clipInTime + clipOutTime) / 2)
            {
                transitionType = TransitionType.FadeOut;
                transition = track.GetFadeOut(startClipIndex);
            }
            MorphingTransitionHelper.GetStartFrameAndEndFramePosition(transitionType, clipInTime, clipOutTime, fadeinTime, fadeoutTime, VideoFormat.FrameLength, ref startFrameNewPosition, ref endFrameNewPosition);
            uint subTypeID = 0;
            if (transition != null)
            {
                subTypeID = transition.ObjectId;
            }
            BitmapSource startFrame = null;
            BitmapSource endFrame = null;
            startFrame = MorphingTransitionHelper.GetFrameFromSeqence(Sequence, trackIndex, startFrameNewPosition);
            endFrame = MorphingTransitionHelper.GetFrameFromSeqence(Sequence, trackIndex, endFrameNewPosition);
            // When only one frame can be read, the other is replaced by a black frame of the same
            // format and size, so that both point lists come from comparable images.
            if (startFrame == null && endFrame == null)
            {
                return;
            }
            else if (startFrame == null || endFrame == null)
            {
                BitmapSource referFrame = null;
                if (startFrame == null)
                {
                    referFrame = endFrame;
                }
                else if (endFrame == null)
                {
                    referFrame = startFrame;
                }
                BitmapSource finalFrame = MorphingTransitionHelper.GetBlackFrameWithSameFormatAndSize(referFrame);
                if (startFrame == null)
                {
                    startFrame = finalFrame;
                }
                if (endFrame == null)
                {
                    endFrame = finalFrame;
                }
            }
            if (startFrame != null)
            {
                startFrameAdjustPointList = MorphingTransitionHelper.GetAdjustPointList(startFrame);
            }
            if (endFrame != null)
            {
                endFrameAdjustPointList = MorphingTransitionHelper.GetAdjustPointList(endFrame);
            }
        }
        /// <summary>
        /// Scans the track's clips in order and returns the clip time read with tag 1 for the last
        /// clip whose value is at or before MarkOut. The scan stops at the first clip beyond it.
        /// For example, with values 5, 9 and 14 and MarkOut 10, the result is 9. The method returns
        /// 0 when the track is missing, when the first clip is already past MarkOut, or when
        /// MarkOut is NaN, because every comparison with NaN is false.
        /// </summary>
        private double GetLastClip(uint trackIndex)
        {
            double PlayHeadPosition = 0;
            if (trackIndex >= Sequence.GetTrackCount())
            {
                return PlayHeadPosition;
            }
            ITrack track = Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return PlayHeadPosition;
            }
            uint lastClipIndex = track.GetTrackLength();
            for (uint i = 0; i < lastClipIndex; i++)
            {
                double clipOut = track.GetClipTime(i, 1);
                if (!(clipOut <= MarkOut))
                    break;

                PlayHeadPosition = clipOut;

            }
            return PlayHeadPosition;
        }
        /// <summary>
        /// Get insert to timeline start position
        /// </summary>
        /// <returns></returns>
        private MTime GetClipBeginTime(uint trackIndex, double clipLen)
        {
            // Outside mark mode the start is the scrubber time. In mark mode it is MarkIn in every
            // case except mark-out-only mode. There the clip is placed to end at MarkOut if it
            // fits after the last clip ending by MarkOut; otherwise it starts right after that
            // clip. Example: with MarkOut 20 and clipLen 5, a last clip ending at 12 gives 12 + 5
            // <= 20, so the start is 15; a last clip ending at 17 gives a start of 17.
            MTime time;
            double frameLen = (double)VideoFormat.FrameLength;

            if (!IsMarkInOutMode)
            {
                time = new MTime(ScrubberTime).Align(frameLen);
                return time;
            }
            else
            {
                if (!isMarkInMode && !isMarkOutMode)
                {
                    time = new MTime(MarkIn).Align(frameLen);
                }
                else if (isMarkInMode && !isMarkOutMode)
                {
                    time = new MTime(MarkIn).Align(frameLen);
                }
                else if (!isMarkInMode && isMarkOutMode)
                {
                    double last = GetLastClip(trackIndex);
                    if (last + clipLen <= MarkOut)
                    {
                        // This value is not aligned yet; the final return aligns it like every
                        // other branch.
                        time = (MTime)(MarkOut - clipLen);
                    }
                    else
                    {
                        time = new MTime(last).Align(frameLen);
                    }
                }
                else
                {
                    time = new MTime(MarkIn).Align(frameLen);
                }
            }
            return time.Align(frameLen);
        }

        /// <summary>
        /// Returns how much free space lies after position, measured one frame later. It is the gap
        /// to the next clip start, or 0 when that point lies inside a clip. Example, with a frame
        /// length of 0.04: position 3 becomes 3.04, and a next clip at 5 gives 1.96. In mark mode,
        /// clips starting at or after MarkOut end the scan. With no blocking clip, the method
        /// returns the clip's own span outside mark mode and MarkOut minus the shifted position
        /// inside it.
        /// </summary>
        private MTime GetClipLenght(uint trackIndex, double position, double clipStart, double clipEnd)
        {
            if (trackIndex >= Sequence.GetTrackCount())
            {
                return (MTime)0d;
            }
            position = (double)((MTime)position + VideoFormat.FrameLength);

            ITrack track = Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return (MTime)0d;
            }
            uint clipCount = track.GetTrackLength();
            for (uint index = 0; index < clipCount; index++)
            {
                var clipin = track.GetClipTime(index, (uint)e_HILO_AB_TAG.TT_MARK_IN);
                var clipout = track.GetClipTime(index, (uint)e_HILO_AB_TAG.TT_MARK_OUT);


                if (IsMarkInOutMode && clipin >= MarkOut)
                {
                    break;
                }
                if (clipin > position)
                {
                    return (MTime)(clipin - position);
                }
                if (clipin <=position && clipout >= position)
                {
                    return (MTime)0d;
                }
                else
                {
                    continue;
                }
            }

            if (!IsMarkInOutMode)
            {
                return (MTime)(clipEnd - clipStart);
            }
            return (MTime)(MarkOut - position);
        }

        /// <summary>
        /// Reports whether the point one frame after position lies inside any clip of the track.
        /// Both clip ends count as inside. A missing or out-of-range track counts as no clip.
        /// </summary>
        private bool IsAtClipArea(uint trackIndex, double position)
        {
            if (trackIndex >= Sequence.GetTrackCount())
            {
                return false;
            }


            position = position + VideoFormat.FrameLength.Seconds;
            ITrack track = Sequence.GetTrack(trackIndex);
            if (track == null)
            {
                return false;
            }
            uint clipCount = track.GetTrackLength();
            for (uint index = 0; index < clipCount; index++)
            {
                var clipin = track.GetClipTime(index, (uint)e_HILO_AB_TAG.TT_MARK_IN);
                var clipout = track.GetClipTime(index, (uint)e_HILO_AB_TAG.TT_MARK_OUT);

                if (clipin <= position && clipout >= position)
                {
                    return true;
                }
                else
                {
                    continue;
                }

            }
            return false;
        }




        /// <summary>
        /// Works out the timeline span to fill from the timeline mark types, and the source span
        /// from the marks supplied by OnGetMarkInMarkOut. The clip ranges at the aligned mark-in
        /// and mark-out times are used to detect gaps between clips.
        /// </summary>
        private EditActionParameterMarkInsert GetInsertParam(uint trackIndex)
        {
            double insertIn = Double.NaN;
            double insertOut = Double.NaN;
            double sourceInTime = 0;
            double sourceOutTime = 0;
            double sourDuration = 0;
            MarkType inType = GetMarkType(true);
            MarkType outType = GetMarkType(false);
            uint startClipAtIn;
            uint endClipAtIn;
            uint startClipAtOut;
            uint endClipAtOutThen;
            ITrack track = Sequence.GetTrack(trackIndex);
            uint PreTrackLength = track.GetClipCount();
            MTime MarkInTime = new MTime(MarkIn).Align(FrameLength);
            MTime MarkOutTime = new MTime(MarkOut).Align(FrameLength);
            // Start and end are each the same instant, so each call returns only the clip range at
            // that mark.
            track.GetRange(MarkInTime, MarkInTime, out startClipAtIn, out endClipAtIn);
            track.GetRange(MarkOutTime, MarkOutTime, out startClipAtOut, out endClipAtOutThen);


            {
                MarkInMarkOutStruct param;
                OnGetMarkInMarkOut(out param);
                sourceInTime = param.MarkIn;
                sourceOutTime = param.MarkOut;
                sourDuration = param.Duration;
                SourceCategories cate = param.SourceCategory;

                // With both timeline marks off, the raw, unaligned mark values are used.
                if (inType == MarkType.Off && outType == MarkType.Off)
                {
                    insertIn = MarkIn;
                    insertOut = MarkOut;
                }
                else if (outType == MarkType.Off)
                {
                    insertOut = (double)MarkOutTime;
                    // Starting from 0 means that, when no earlier clip applies, the Math.Max below
                    // picks the mark-in. Example: with MarkIn 2, MarkOut 10 in a gap and the
                    // previous clip ending at 6, insertIn becomes 6; if that clip ended at 1,
                    // insertIn would be 2.
                    insertIn = (double)new MTime(0f);
                    // An equal start and end index means the mark-out falls in a gap, so the
                    // insert begins at the end of the clip before the gap, but never before the
                    // mark-in; a gap before the first clip (or an empty track) has no clip before it.
                    if (startClipAtOut == endClipAtOutThen && startClipAtOut > 0)
                    {
                        MTime lastTimelineClipAssetIn = new MTime(track.GetClipTime(startClipAtOut - 1, (uint)e_HILO_AB_TAG.TT_MARK_OUT)).Align(FrameLength);
                        if (MarkOutTime > lastTimelineClipAssetIn)
                            insertIn = (double)lastTimelineClipAssetIn;
                    }
                    insertIn = Math.Max((double)MarkInTime, insertIn);
                }
                else if (inType == MarkType.Off)
                {
                    // By default the span runs from the mark-in to the out point of the track's
                    // last clip. Example: with MarkIn 12 in a gap past the last clip and source
                    // marks 3 to 7, insertOut becomes 12 + 4 = 16. If MarkIn sits in a gap before
                    // a clip, the span ends at that clip's start instead.
                    insertIn = (double)MarkInTime;
                    // An empty track has no last clip, and a mark-in past the last clip has no
                    // clip after it; the gap check below then takes the out point from the source
                    // length.
                    MTime lastTimelineClipAssetOut = PreTrackLength > 0 ? new MTime(track.GetClipTime(PreTrackLength - 1, (uint)e_HILO_AB_TAG.TT_MARK_OUT)).Align(FrameLength) : MarkInTime;
                    insertOut = (double)lastTimelineClipAssetOut;
                    if (startClipAtIn == endClipAtIn)
                    {
                        MTime fistTimelineClipAssetIn = startClipAtIn < PreTrackLength ? new MTime(track.GetClipTime(startClipAtIn, (uint)e_HILO_AB_TAG.TT_MARK_IN)).Align(FrameLength) : MarkInTime;
                        if (startClipAtIn >= PreTrackLength)
                            insertOut = (double)(insertIn + sourceOutTime - sourceInTime);
                        else if (MarkInTime < fistTimelineClipAssetIn)
                            insertOut = (double)fistTimelineClipAssetIn;
                    }
                }

                // Both timeline marks being set leaves both values NaN, so the mark range is used.
                // A missing MarkOut is replaced by MarkIn plus the source length.
                if (double.IsNaN(insertIn) && double.IsNaN(insertOut))
                {
                    insertIn = MarkIn;
                    if (double.IsNaN(MarkOut))
                    {
                        insertOut = (double)(insertIn + sourceOutTime - sourceInTime);
                    }
                    else
                    {
                        insertOut = MarkOut;
                    }
                }

                EditActionParameterMarkInsert actionParam = new EditActionParameterMarkInsert();
                // Slide is not passed on to the insert; it is treated as Overwrite.
                actionParam.EditMode = EditMode == SequenceEditMode.Slide ? SequenceEditMode.Overwrite : EditMode;
                actionParam.InsertIn = insertIn;
                actionParam.InsertOut = insertOut;
                actionParam.SourceIn = sourceInTime;
                actionParam.SourceOut = sourceOutTime;
                actionParam.SourceDuration = sourDuration;
                actionParam.TLInMarkType = inType;
                actionParam.TLOutMarkType = outType;
                actionParam.SourceInMarkType = param.MarkInType;
                actionParam.SourceOutMarkType = param.MarkOutType;

                DebugLog.Trace(DebugUser.Af.TimelineModel.SmartInsertParam, string.Format("SourceIn : {0}, SourceOut : {1}, InsertIn : {2}, InsertOut : {3}\r\n", sourceInTime, sourceOutTime, insertIn, insertOut));
                return actionParam;
            }
        }

        /// <summary>
        /// Runs a three-point insert between the timeline marks. The document version at the start
        /// is protected so that the mark and main-track changes made along the way can be purged
        /// later. testOnly returns success without doing anything, and Cancel clears the insert
        /// flags. Purging and unprotecting happen only when the insert succeeds.
        /// </summary>
        private IEditActionResult DoEditAction_newMarkClipInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (testOnly)
            {
                return EditActionResultBase.SuccessResult;
            }
            if (actionType == EditActionType.Cancel)
            {
                IsInsertMode = false;
                IsInsertAllowed = false;
                IsScrubbing = false;
                return EditActionResultBase.SuccessResult;
            }

            _newMarkClipInsertBeginDocumentVersion = Document.DocumentVersion;

            Document.SetVersionProtection(_newMarkClipInsertBeginDocumentVersion, true);
            // With no marks set, the scrubber position becomes the mark-in, so GetInsertParam
            // always has a start point.
            if (!MarkInState && !MarkOutState)
            {
                ExecuteSetMarkInCommand(ScrubberTime);
            }

            // The target track is made the main track before the spans are computed, and the
            // document is refreshed after the switch.
            if (Sequence.GetMainTrackIndex() != (parameter as EditActionParameterClipInsert).ToTrackIndex)
            {
                DoEditAction_setMainTrack(EditActionType.DoIt, new EditActionParameterTrackIndex((parameter as EditActionParameterClipInsert).ToTrackIndex), false);
                Document.Refresh();
            }
            EditActionParameterMarkInsert param = GetInsertParam((parameter as EditActionParameterClipInsert).ToTrackIndex);
            param.param = parameter as EditActionParameterClipInsert;

            // Both spans are frame-aligned. A timeline span no longer than the source span clears
            // the marks after the insert. Example: marks 2 to 5 (3) with source 1 to 6 (5) reset
            // the marks.
            MTime MarkDuration = new MTime(param.InsertOut - param.InsertIn).Align(FrameLength);
            MTime sourceDuration = new MTime(param.SourceOut - param.SourceIn).Align(FrameLength);

            IEditActionResult result = MarkClipInsert(actionType, parameter, testOnly, param);

            _isNewMarkClipInsert = true;
            if (result.CanDo)
            {
                if (MarkDuration <= sourceDuration)
                {
                    ExecuteResetMarkInOutCommand(null);
                }
                else if ((InsertAlignOption & MarkInsertOptionsEnum.Slow) != 0)
                {
                    ExecuteResetMarkInOutCommand(null);
                }
                else
                {
                    // With align options, the marks are either reset or moved. Align-in sets a new
                    // mark-in at the insert out point. Align-out sets a new mark-out at the insert
                    // in point and records this in _isNewMarkClipInsertAlignOut.
                    if ((InsertAlignOption & MarkInsertOptionsEnum.AlignIn) != 0)
                    {
                        MTime duration = new MTime(param.InsertOut - param.InsertIn).Align(FrameLength);

                        if (duration >= MarkDuration)
                        {
                            ExecuteResetMarkInOutCommand(null);
                        }
                        else
                        {
                            ExecuteSetMarkInCommand(param.InsertOut);
                        }
                    }
                    else if ((InsertAlignOption & MarkInsertOptionsEnum.AlignOut) != 0)
                    {
                        MTime duration = new MTime(param.InsertOut - param.InsertIn).Align(FrameLength);
                        if (duration >= MarkDuration)
                        {
                            ExecuteResetMarkInOutCommand(null);
                        }
                        else
                        {
                            ExecuteSetMarkOutCommand(param.InsertIn);
                            _isNewMarkClipInsertAlignOut = true;
                        }
                    }
                }

                // Drops the document versions recorded since this action began, then lifts
                // protection from the starting version.
                Document.PurgeBetween(_newMarkClipInsertBeginDocumentVersion, Document.DocumentVersion);
                Document.SetVersionProtection(_newMarkClipInsertBeginDocumentVersion, false);
            }

            return result;
        }

        /// <summary>
        /// Chooses an insert strategy by comparing the frame-aligned timeline span with the source
        /// span: equal spans, a longer source, or a longer timeline. Example: a timeline span of 2
        /// to 6 (4) against a source span of 1 to 4 (3) goes to MarkClipInsert_LongTl.
        /// </summary>
        private IEditActionResult MarkClipInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly, EditActionParameterMarkInsert para)
        {
            IEditActionResult result = EditActionResultBase.SuccessResult;
            EditActionParameterClipInsert param = parameter as EditActionParameterClipInsert;

            MTime InLocation = new MTime(para.InsertOut - para.InsertIn).Align(FrameLength);
            MTime OutLocation = new MTime(para.SourceOut - para.SourceIn).Align(FrameLength);
            if (InLocation == OutLocation)
            {
                return MarkClipInsert_Equal(actionType, param, testOnly, para, false);
            }
            else if (InLocation < OutLocation)
            {
                return MarkClipInsert_LongSource(actionType, param, testOnly, para);
            }
            else if (InLocation > OutLocation)
            {
                return MarkClipInsert_LongTl(actionType, param, testOnly, para);
            }
            return result;
        }

        /// <summary>
        /// Opens room for a mark insert by slicing the sequence and rippling later material by the
        /// insert span. The slice is at InsertIn for align-in, otherwise at InsertOut. Example:
        /// InsertIn 4 and InsertOut 7 ripple by 3. Overwrite and Slide modes need no room, so they
        /// return without a command. In Ripple mode the slice is limited to the target track from
        /// para.param, which must already be set.
        /// </summary>
        private void SliceAndRippleSequence(EditActionType actionType, EditActionParameterMarkInsert para, bool testOnly)
        {
            if (para.EditMode == SequenceEditMode.Overwrite || para.EditMode == SequenceEditMode.Slide)
                return;

            var command = base.CreateCommand<ISequenceSliceCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            command.SetPosition((MTime)(para.IsAlignIn ? para.InsertIn : para.InsertOut));
            command.DoRipple = true;
            command.Ripple = (MTime)(para.InsertOut - para.InsertIn);
            // The slice runs as a subcommand of the insert, and the key frame offset filtering is
            // enabled only when a template document is being edited.
            command.IsSubcommand = true;
            command.IsNeedFilterkeyFrameTimeOffset = IsEditingTemplateDocument();
            if (para.EditMode == SequenceEditMode.Ripple)
                command.TrackIndex = para.param.ToTrackIndex;

            ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
        }

        #endregion
    }
}
