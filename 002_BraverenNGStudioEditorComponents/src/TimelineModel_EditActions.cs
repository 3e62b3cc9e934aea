/*
 * Runs the timeline's edit actions and its clip selection. Each DoEditAction_ method builds one
 * sequence command from its parameter, gives it the current edit mode and sequence, and runs it
 * through ExecuteCommand as a simulation, a test or a real edit. Cancel returns success without
 * building a command. Mouse, Shift and Control selections collect clips into the shared
 * _selectAllClip list. That list grows breadth-first through group IDs, using _queue and the
 * visited list _arrayGroup, and through clips on the sub-track below that share a clip's media
 * GUID. ClearUnnecessaryClip and AllClipsSelectCommand then prune the list and send one cursor
 * select command per clip, so callers must clear the shared lists before starting a fresh
 * selection.
 */
using System;
using System.Linq;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.NGStudio.Api;
using System.Collections;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.AppFramework;
    using Braveren.NGStudio.JohanssonTools;

    // Partial TimelineModel that encapsulates edit action management.
    
    public partial class TimelineModel
    {
        #region EditActions

        #region ClipAdjust

        /// <summary>
        /// Trims or shifts a clip edge at a position. Simulate runs the command as a preview while
        /// a drag is in progress, and testOnly only asks whether the edit could be done. The
        /// parameter must be an EditActionParameterClipAdjust, because the result of the cast is
        /// read without a null check.
        /// </summary>
        private IEditActionResult DoEditAction_clipAdjust(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // undo and redo - just use multiple commands per action

            if (actionType == EditActionType.Cancel)
            {
                // Cancelling the drag only leaves edit mode; no command is run.
                this.TimelineEditModes = TimelineEditModes.None;

                return EditActionResultBase.SuccessResult;
            }

            // The result starts as the error result and only CanDo is overwritten from the
            // command.
            IEditActionResult result = EditActionResultBase.ErrorResult;
            var paramClipAdjust = parameter as EditActionParameterClipAdjust;
            ISequenceAdjustCommand command = this.CreateCommand<ISequenceAdjustCommand>();
           
            // The shift is snapped to a multiple of the frame length so that the trim lands on a
            // frame boundary. For example, with 40 ms frames a 95 ms shift becomes a whole number
            // of frames.
            MTime shift = new MTime(paramClipAdjust.Shift).Align(this.VideoFormat.FrameLength);

            command.Position = new MTime(paramClipAdjust.Position);
            command.Shift = shift;
            command.TrackIndex = paramClipAdjust.TrackIndex;
            command.SetEditMode(this.EditMode);
            command.SetSequence(GetSequence());
            // MagneticFrames is passed through so the command can snap edges to nearby edit
            // points.
            command.SnapFrames = this.MagneticFrames;
            // Both asks the command to trim both neighbouring edges at once instead of one.
            command.TrimBoth = paramClipAdjust.Both;

            // The mode is set before execution so the model already reads DoingEditAction while
            // the command runs; a test-only call leaves the mode untouched.
            if (!testOnly) this.TimelineEditModes = TimelineEditModes.DoingEditAction;

            // Execute the command.
            result.CanDo = ExecuteCommand(command, (actionType == EditActionType.Simulate), testOnly);

            // Update TimelineEditModes.
            if (!testOnly)
            {
                // A simulation keeps DoingEditAction because the drag continues; a real edit
                // returns the mode to None.
                this.TimelineEditModes = actionType == EditActionType.Simulate ? TimelineEditModes.DoingEditAction : TimelineEditModes.None;
            }
            
            return result;
        }

        #endregion
        #region ClipAdjustFade

        /// <summary>
        /// Moves a clip's fade edge with the same position, shift and track values as a clip
        /// adjust. Unlike DoEditAction_clipAdjust, Cancel here leaves TimelineEditModes as it is.
        /// </summary>
        private IEditActionResult DoEditAction_clipAdjustFade(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            // The project settings decide whether the fade overlaps neighbouring clips; a missing
            // settings object is treated as no overlap.
            IProjectSettingsInspectorControlPanelModel settings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();


            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterClipAdjust paramClipAdjust = parameter as EditActionParameterClipAdjust;
            ISequenceAdjustFadeCommand command = this.CreateCommand<ISequenceAdjustFadeCommand>();

            // The fade shift is snapped to whole frames in the same way as in a clip adjust.
            MTime shift = new MTime(paramClipAdjust.Shift).Align(this.VideoFormat.FrameLength);

            // Here the mode is switched before the command runs: AdjustingFade while simulating,
            // None for a real edit, and untouched for a test.
            if (!testOnly) this.TimelineEditModes = actionType == EditActionType.Simulate ? TimelineEditModes.AdjustingFade : TimelineEditModes.None;

            command.Position = new MTime(paramClipAdjust.Position);
            command.Shift = shift;
            command.TrackIndex = paramClipAdjust.TrackIndex;
            command.SetEditMode(this.EditMode);
            command.SetSequence(GetSequence());
            command.SnapFrames = this.MagneticFrames;

            // A null settings object gives false, so the command then runs without overlap.
            command.IsOverlap = settings != null && settings.IsOverLapOrMaintainTimeline;

            // Execute the command.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
           
            return result;
        }

        #endregion
        #region SetDuration

        /// <summary>
        /// Sets the duration of the current selection to a time from the parameter. The parameter
        /// must be an EditActionParameterTime; this method does not change TimelineEditModes.
        /// </summary>
        private IEditActionResult DoEditAction_clipSetDuration(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterTime paramManualPosition = parameter as EditActionParameterTime;
            ISequenceSelectionSetDurationCommand command = this.CreateCommand<ISequenceSelectionSetDurationCommand>();
            // The time is passed as given, without frame alignment, unlike the shift and
            // transition values.
            command.SetDuration(new MTime(paramManualPosition.Time));
            command.SetEditMode(this.EditMode);
            command.SetSequence(GetSequence());
         
            // Execute the command.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
           
            return result;
        }

        #endregion
        #region ClipRouting

        /// <summary>
        /// Reroutes every selected clip to the categories in the parameter by running one
        /// IRoutingCommand per selected clip.
        /// </summary>
        private IEditActionResult DoEditAction_clipRouting(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }


            // When no clip is selected the loop runs no command, and the error result comes back
            // unchanged.
            IEditActionResult result = EditActionResultBase.ErrorResult;
            var paramClipRouting = parameter as EditActionParameterClipRouting;


            // Every track of the sequence is scanned, so the selection may span several tracks.
            uint nTrackCount = this.Sequence.GetTrackCount();

            for (uint nTrackIndex = 0x00; nTrackIndex < nTrackCount; nTrackIndex++)
            {
                ITrack track = this.Sequence.GetTrack(nTrackIndex);

                if (track != null)
                {
                    uint nClipCount = track.GetTrackLength();

                    for (uint nClipIndex = 0x00; nClipIndex < nClipCount; nClipIndex++)
                    {
                        // Selection is checked for each clip index, and each hit gets its own
                        // command; result.CanDo ends up with the outcome of the last command run.
                        if (track.IsSelected(nClipIndex))
                        {
                            // Ok, we found a selected clip, get it down.

                            IRoutingCommand command = this.CreateCommand<IRoutingCommand>();

                            command.ClipIndex = nClipIndex;
                            command.TrackIndex = nTrackIndex;
                            command.Categories = paramClipRouting.Categories;
                            command.SetEditMode(this.EditMode);
                            command.SetSequence(GetSequence());

                            // Execute the command.
                            result.CanDo = ExecuteCommand(command, (actionType == EditActionType.Simulate), testOnly);
                        }
                    }
                }
            }

            return result;
        }

        #endregion // ClipRouting
        #region ClipTransitionDuration

        /// <summary>
        /// Sets the length of a transition on a given clip and track. The parameter must be an
        /// EditActionParameterSetTransitionDuration.
        /// </summary>
        private IEditActionResult DoEditAction_clipTransitionDuration(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterSetTransitionDuration parameterTransition = parameter as EditActionParameterSetTransitionDuration;
            ISequenceSetTransitionDurationCommand command = this.CreateCommand<ISequenceSetTransitionDurationCommand>();

            command.ObjectIndex = parameterTransition.ClipIndex;
            command.TrackIndex = parameterTransition.TrackIndex;
            command.Type = parameterTransition.TransitionType;
            // The duration is snapped to whole frames so the transition starts and ends on frame
            // boundaries.
            command.Duration = parameterTransition.Duration.Align(this.VideoFormat.FrameLength);
            command.SetEditMode(this.EditMode);
            command.SetSequence(GetSequence());

            // Execute the command.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

            return result;
        }

        #endregion // ClipTransitionDuration

        // External selection changed...
        public void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            // Selection changes that come from outside only move the playhead; the view is not
            // scrolled, which is why false is passed.
            UpdateOnSelectionChanged(selectionType,trackIndex,position,false);
        }

        /// <summary>
        /// After a single selection, moves the playhead to the start of the clip under the position
        /// if the playhead lies outside that clip, and can scroll the view there. Other selection
        /// types and positions with no clip change nothing.
        /// </summary>
        private void UpdateOnSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position, bool bMoveView)
        {
            if (selectionType != SelectionType.Single)
                    return;

            // A null track, such as one for an index past the end, ends the update.
            ITrack track = this.Sequence.GetTrack(trackIndex);
            
            if (track == null) return;

            // Get clip under the position.
            uint clipIndex;
            uint rangeClipIndex;
            
            // The query covers one frame from the position. The two out indices bound the clips
            // that touch that window, so equal values mean the window is empty.
            track.GetRange(position, position + VideoFormat.FrameLength, out rangeClipIndex, out clipIndex);
            
            if (clipIndex == rangeClipIndex) // No clip under position?
                return;

            // need to snap to track boundary
            MTime recIn = track.GetRecIn(rangeClipIndex);
            // The clip's edges are snapped to frames so that they compare frame by frame with the
            // scrubber frame.
            MTime trackSnappedRecIn = recIn.Align(this.VideoFormat.FrameLength);
            MTime recOut = (track.GetRecIn(rangeClipIndex) + track.GetDuration(rangeClipIndex));
            MTime trackSnappedRecOut = recOut.Align(this.VideoFormat.FrameLength);
            MTime currentScrubberFrame = new MTime(this.ScrubberTime).Align(this.VideoFormat.FrameLength);
            // The clip covers the half-open range from in to out. For example, with in 4.0 s and
            // out 6.0 s, a scrubber at 5.0 s stays where it is, while 3.5 s or 6.0 s snaps to 4.0
            // s.
            bool needToSnapPlayHead = (currentScrubberFrame < trackSnappedRecIn || currentScrubberFrame >= trackSnappedRecOut);
            
            if (needToSnapPlayHead)
            {
                // The new scrubber time is assigned while IsScrubbing reads true, and the flag is
                // reset right after.
                this.IsScrubbing = true;
                this.ScrubberTime = trackSnappedRecIn;
                this.IsScrubbing = false;
            }
            
            if (bMoveView)
            {
                // The view is only moved for callers that ask for it, such as a left click in
                // ClickClipCursor.
                this.MoveView(position, true);
            }
        }
        
        /// <summary>
        /// Tells FocusChanged listeners which clip sits exactly at a position. The track index must
        /// name an existing track, because the track is used without a null check.
        /// </summary>
        private void RaiseFocusChanged(uint focusTrackIndex, MTime position)
        {
            ITrack track = this.Sequence.GetTrack(focusTrackIndex);
            
            uint rangeClipIndex;
            uint nextClipIndex;

            // A zero-length range gives, in rangeClipIndex, the clip that covers the position.
            track.GetRange(position, position, out rangeClipIndex, out nextClipIndex);
            
            // Raises FocusChanged only when a clip is actually under the position. An index at or past the
            // clip count means no clip.
            if ((rangeClipIndex < track.GetClipCount()) && FocusChanged != null)
            {
                FocusChanged(focusTrackIndex, rangeClipIndex);
            }
        }

        /// <summary>
        /// Returns the distinct nonzero group IDs of all group-selected clips on the tracks in
        /// TrackStructure. Group ID 0 marks a clip with no group and is never collected.
        /// </summary>
        private ArrayList FindGroup()
        {
            ArrayList arrayGroup = new ArrayList();

            for (uint trackIndex = 0; trackIndex < this.TrackStructure.Count; trackIndex++)
            {
                ITrack track = this.Sequence.GetTrack(trackIndex);
                
                if (track != null)
                {
                    uint count = track.GetTrackLength();
                    
                    for (uint clipIndex = 0; clipIndex < count; clipIndex++)
                    {
                        if (track.IsGroupSelected(clipIndex))
                        {
                            uint groupID = track.GetGroup(clipIndex);
                            
                            // The IDs are boxed in the ArrayList, and Contains compares them by
                            // value, so each group is listed once.
                            if (groupID != 0 && !arrayGroup.Contains(groupID))
                            {
                                arrayGroup.Add(groupID);
                            }
                        }
                    }
                }
            }
            
            return arrayGroup;
        }

        #region SelectCommand

        /// <summary>
        /// Sends a cursor select command over a span of one varied-up step at a time on one track.
        /// It is the single call that all the group and list selection code uses to change the
        /// sequence selection of a clip, and it returns true whatever the command reports.
        /// </summary>
        private bool ClipSelectCommand(uint curTrack, double curTime)
        {
            IEditActionResult result = EditActionResultBase.ErrorResult;
            ISequenceSelectCommand command = this.CreateCommand<ISequenceSelectCommand>();

            command.SetSequence(GetSequence());
            command.SetEditMode(this.EditMode);
            command.SetRegion(curTrack, curTrack, new MTime(curTime), new MTime(curTime).VariedUp(), SelectionType.Cursor, false);
            // With the multi-select feature on, holding Shift and Control together sets
            // bSelectAfter on the command.
            if (IsFeatureEnabled[PixieFeatureenum.BIN_MUTI_SELECT_CLIP.ToString()])
            {
                command.bSelectAfter = KeyboardModeShift && KeyboardModeControl;
            }
            // The mode is set to SelectingClip before execution so the model reads it while the
            // command runs.
            TimelineEditModes = TimelineEditModes.SelectingClip;

            result.CanDo = ExecuteCommand(command);

            return true;
        }

        /// <summary>
        /// Returns the midpoint of a clip, a time that lies inside it and is used to target it with
        /// a cursor select. For example, a clip from 10 to 14 gives 12. A null track or an index
        /// past the clip count gives 0.
        /// </summary>
        private double GetClickClipTime(ITrack track, uint clipIndex)
        {
            if (track == null || clipIndex >= track.GetClipCount())
                return 0;

            return (track.GetClipTime(clipIndex, 0) + track.GetClipTime(clipIndex, 1)) / 2.0;
        }

        /// <summary>
        /// Sends a cursor select command at the midpoint of every group-selected clip.
        /// AllClipsSelectCommand calls it before selecting the collected clips.
        /// </summary>
        private bool ClearSelectGroup()
        {
            for (uint trackIndex = 0; trackIndex < this.TrackStructure.Count; trackIndex++)
            {
                ITrack track = this.Sequence.GetTrack(trackIndex);
                if (track != null)
                {
                    uint count = track.GetTrackLength();
                    for (uint clipIndex = 0; clipIndex < count; clipIndex++)
                    {
                        if (track.IsGroupSelected(clipIndex))
                        {
                            double clickTime = GetClickClipTime(track, clipIndex);
                            ClipSelectCommand(trackIndex, clickTime);
                        }
                    }
                }
            }

            return true;
        }

        #endregion

        #region SubTrack Select

        /// <summary>
        /// Adds to _selectAllClip each clip on sub-track curTrack that lies in the given time range
        /// and has the media GUID faGuid. This is how a clip's linked clip on the sub-track below
        /// joins a selection. A track index past the end, or a track with sub level 0, is skipped.
        /// </summary>
        private void SubTrackClip(uint curTrack, double clipBegin, double clipEnd, Guid faGuid)
        {
            if (curTrack >= Sequence.GetTrackCount() || Sequence.GetTrackSubLevel(curTrack) == 0)
                return;
            ITrack track = Sequence.GetTrack(curTrack);
            if (null == track)
                return;

            uint endClipIndex, startClipIndex;
            track.GetRange( new MTime( clipBegin) ,new MTime (clipEnd), out startClipIndex, out endClipIndex);

            // GetRange bounds the clips in the range, from startClipIndex up to but not including
            // endClipIndex.
            for (uint curClipIndex = startClipIndex; curClipIndex < endClipIndex; curClipIndex++)
            {
                if( SequenceHelper.GetClipMediaGuid(track,curClipIndex) ==faGuid)
                {
                    ClipInfo clipInfo = new ClipInfo();
                    clipInfo.trackIndex = curTrack;
                    clipInfo.clipIndex = curClipIndex;
                    if (false == _selectAllClip.Contains(clipInfo))
                        _selectAllClip.Add(clipInfo);

                    // A nonzero group that has not been seen yet is queued for the breadth-first
                    // walk and marked as visited at once, so it is queued only once.
                    uint groupID = track.GetGroup(curClipIndex);
                    if (groupID != 0 && false == _arrayGroup.Contains(groupID))
                    {
                        _queue.Enqueue(groupID);
                        _arrayGroup.Add(groupID);
                    }
                    // Group 0 is still recorded, so an ungrouped clip leaves a trace in
                    // _arrayGroup.
                    if (groupID == 0)
                    {
                        _arrayGroup.Add(groupID);
                    }
                }
            }
        }
        /// <summary>
        /// Checks whether a sub-track clip is already covered by a collected clip on its parent
        /// track. curTrack is the parent track, and curTrack + 1 is the sub-track that holds
        /// faClipIndex. It returns true when a parent clip with the same media overlaps the sub
        /// clip in marks and is already in _selectAllClip.
        /// </summary>
        private bool FatherTrackClip(uint curTrack, double clipBegin, double clipEnd, Guid faGuid, uint faClipIndex)
        {
           // Only a top-level track, with sub level 0, can act as the parent. A caller that passes
           // trackIndex - 1 for track 0 gets uint.MaxValue, which fails the count check.
           if (curTrack < 0 || curTrack >= Sequence.GetTrackCount() || Sequence.GetTrackSubLevel(curTrack) > 0  )
               return false;
            ITrack track = Sequence.GetTrack(curTrack);
            ITrack fatherTrack = Sequence.GetTrack(curTrack +1);
            if (null == track || null == fatherTrack)
                return false;
            uint endClipIndex, startClipIndex;
            track.GetRange(new MTime(clipBegin), new MTime(clipEnd), out startClipIndex, out endClipIndex);

            for (uint curClipIndex = startClipIndex; curClipIndex < endClipIndex; curClipIndex++)
            {
                if (SequenceHelper.GetClipMediaGuid(track, curClipIndex) == faGuid)
                {
                    track.GetClip(curClipIndex);

                    // The overlap is the later of the two mark-ins and the earlier of the two
                    // mark-outs. For example, parent marks 2 to 8 and sub marks 5 to 10 give 5 to
                    // 8, which counts, while parent 2 to 4 against sub 5 to 10 gives no overlap.
                    MTime clipMarkIn = track.GetMarkIn(curClipIndex) >= fatherTrack.GetMarkIn(faClipIndex) ? track.GetMarkIn(curClipIndex) : fatherTrack.GetMarkIn(faClipIndex);
                    MTime clipMarkOut =  track.GetMarkOut(curClipIndex) <= fatherTrack.GetMarkOut(faClipIndex) ? track.GetMarkOut(curClipIndex) : fatherTrack.GetMarkOut(faClipIndex);
                    if( clipMarkOut > clipMarkIn)
                    {
                        ClipInfo clipInfo = new ClipInfo();
                        clipInfo.clipIndex = curClipIndex;
                        clipInfo.trackIndex = curTrack;
                        if (_selectAllClip.Contains(clipInfo))
                            return true;
                    }
                }
            }
            return false;
        }

        #endregion

        #region Manage BFS

        /// <summary>
        /// Expands one collected clip into everything linked to it. An ungrouped clip only pulls in
        /// its sub-track partners. A grouped clip starts a breadth-first walk in which each group
        /// adds its members, and their sub-track partners can queue further groups through
        /// SubTrackClip.
        /// </summary>
        private void SelectClipBFSTraverse(uint trackIndex, uint clipIndex)
        {
            // The queue is per walk. _arrayGroup is not cleared here, so groups visited earlier in
            // the same selection are not walked again.
            _queue.Clear();

            if (trackIndex >= Sequence.GetTrackCount())
                return;
            ITrack track = Sequence.GetTrack(trackIndex);
            if (null == track)
                return;

            uint groupType = track.GetGroup(clipIndex);

            if (0 == groupType)
            {
                _arrayGroup.Add(groupType);
                // The sub-track is the track right below, trackIndex + 1, and partners are
                // searched over this clip's own start and end times.
                SubTrackClip(trackIndex + 1, track.GetClipTime(clipIndex, 0), track.GetClipTime(clipIndex, 1), SequenceHelper.GetClipMediaGuid(track, clipIndex));
            }
            else
            {
                // A group that has already been visited ends the walk at once, because its members
                // are already collected.
                if (_arrayGroup.Contains(groupType))
                    return;
                _queue.Enqueue(groupType);
            }

            while (_queue.Count > 0)
            {
                groupType = _queue.Dequeue();
                _arrayGroup.Add(groupType);
                SelectGroup(groupType);
            }
        }

        /// <summary>
        /// Adds every clip of the given nonzero group, on all tracks in TrackStructure, to
        /// _selectAllClip. Each newly added clip also pulls in its sub-track partners. It always
        /// returns true.
        /// </summary>
        private bool SelectGroup(uint groupType)
        {
            for (uint i = 0; i < this.TrackStructure.Count; ++i)
            {
                ITrack track = Sequence.GetTrack(i);
                if (track != null)
                {
                    uint trackLength = track.GetTrackLength();

                    for (uint j = 0; j < trackLength; ++j)
                    {
                        uint curGroupType = track.GetGroup(j);

                        if (0 != curGroupType && curGroupType == groupType)
                        {
                            ClipInfo scr;
                            scr.trackIndex = i;
                            scr.clipIndex = j;

                            // Only clips that are new trigger the sub-track search, which stops
                            // the walk from looping through clips it has already handled.
                            if (false == _selectAllClip.Contains(scr))
                            {
                                _selectAllClip.Add(scr);
                                SubTrackClip(i + 1, track.GetClipTime(j, 0), track.GetClipTime(j, 1), SequenceHelper.GetClipMediaGuid(track, j));
                            }
                        }
                    }
                }
            }
            return true;
        }

        #endregion

        #region Select Command
        
        /// <summary>
        /// Selects at one point on one track through the sequence select command and returns the
        /// result of that command. startTrack must name an existing track, because the track is
        /// used without a null check.
        /// </summary>
        public bool SelectSingle(uint startTrack, MTime position, SelectionType selectType)
        {
            ITrack track = this.Sequence.GetTrack(startTrack);
            if (selectType == SelectionType.Single && track.GetTrackType() == TrackType.Effect)
            {
                // A single select on an effect track also raises a change notice for
                // SelectedEffectTrack.
                this.OnPropertyChanged("SelectedEffectTrack");
            }

            var cmd = this.CreateCommand<ISequenceSelectCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(this.EditMode);
            // The region spans from the position to the next varied-up step, so only the clip at
            // that point is hit.
            cmd.SetRegion(startTrack, startTrack, position, position.VariedUp(), selectType, false);
            if (IsFeatureEnabled[PixieFeatureenum.BIN_MUTI_SELECT_CLIP.ToString()])
            {
                cmd.bSelectAfter = KeyboardModeShift && KeyboardModeControl;
            }
            TimelineEditModes = TimelineEditModes.SelectingClip;
            bool result = ExecuteCommand(cmd);

            return result;
        }      
        #endregion

        #region Select command for group&&novice

        /// <summary>
        /// Collects the clips on tracks StartTrack to EndTrack, both included, that overlap the
        /// time range of the parameter, and expands each new clip through its groups and sub-track.
        /// Clips in groups that have already been visited are skipped, because the walk has already
        /// added them.
        /// </summary>
        private bool SelectAllGroupClip(EditActionParameterSelect param)
        {
            for (uint trackIndex = param.StartTrack; trackIndex <= param.EndTrack; trackIndex++)
            {
                ITrack track = this.Sequence.GetTrack(trackIndex);
                if (track != null)
                {
                    uint count = track.GetTrackLength();
                    for (uint clipIndex = 0; clipIndex < count; clipIndex++)
                    {
                        double clipStartTime = track.GetClipTime(clipIndex, 0);
                        double clipEndTime = track.GetClipTime(clipIndex, 1);
                        uint groupID = track.GetGroup(clipIndex);
                        if (groupID == 0 || false == _arrayGroup.Contains(groupID))
                        {
                            // A clip is taken if it lies inside the range, if the range starts
                            // inside it, or if the range ends inside it. For example, a range from
                            // 3 to 7 takes a clip from 5 to 9, because 7 falls in it, takes a clip
                            // from 1 to 10, because 3 falls in it, and skips a clip from 8 to 9.
                            if (param.StartTime <= clipStartTime && param.EndTime >= clipEndTime
                                || (param.StartTime >= clipStartTime && param.StartTime <= clipEndTime
                                || param.EndTime >= clipStartTime && param.EndTime <= clipEndTime))
                            {
                                ClipInfo scr;
                                scr.trackIndex = trackIndex;
                                scr.clipIndex = clipIndex;
                                if (false == _selectAllClip.Contains(scr))
                                {
                                    _selectAllClip.Add(scr);
                                    SelectClipBFSTraverse(trackIndex, clipIndex);
                                }
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles a rubber-band drag. Only a range of nonzero width is handled, and a click with
        /// equal start and end returns false.
        /// </summary>
        private bool SelectMouseClip(EditActionParameterSelect param)
        {
            if (param.StartTime != param.EndTime)
            {
                // A single selection replaces the collection by clearing both shared lists first,
                // while a cursor selection adds to what is already collected.
                if (param.SelectionType == SelectionType.Single)
                {
                    _arrayGroup.Clear();
                    _selectAllClip.Clear();
                    SelectAllGroupClip(param);
                }
                else if (param.SelectionType == SelectionType.Cursor)
                {
                    SelectAllGroupClip(param);
                }

                // Selection types other than these two collect nothing new, but the existing
                // collection is still pruned and sent.
                ClearUnnecessaryClip();
                AllClipsSelectCommand();

                return true;
            }

            return false;
        }



        #endregion

        #region Select Shift and Control Clip

        /// <summary>
        /// Handles Shift-click within the clicked track: selects every clip between the clicked
        /// clip and the furthest group-selected clips on that track. It returns false if the track
        /// is missing or no clip lies under the click time.
        /// </summary>
        private bool SelectShiftClip_InOneTrack(EditActionParameterSelect param)
        {
            // Find the range in current selecting track.

            if (param.StartTrack >= this.Sequence.GetTrackCount())
                return false;

            ITrack track = this.Sequence.GetTrack(param.StartTrack);

            if (track == null)
                return false;

            uint clipIndexStart = 0;
            uint clipIndexEnd = 0;
            bool bFindClipUnderCursor = false;

            uint count = track.GetTrackLength();

            for (uint clipIndex = 0; clipIndex < count; clipIndex++)
            {
                double clipStart = track.GetClipTime(clipIndex, 0);
                double clipEnd = track.GetClipTime(clipIndex, 1);

                // Both clip ends are inclusive, so a click on the boundary between two clips picks
                // the earlier clip.
                if (param.StartTime >= clipStart && param.StartTime <= clipEnd)
                {
                    clipIndexStart = clipIndexEnd = clipIndex;
                    bFindClipUnderCursor = true;
                    break;
                }
            }

            if (!bFindClipUnderCursor)
                return false;

            // The index range is widened to cover the group-selected clips. For example, clicking
            // clip 5 with clips 2 and 3 selected gives 2 to 5, and with clip 7 selected it gives 5
            // to 7.
            for (uint clipIndex = 0; clipIndex < count; clipIndex++)
            {
                if (track.IsGroupSelected(clipIndex))
                {
                    if (clipIndex < clipIndexStart)
                    {
                        clipIndexStart = clipIndex;
                    }
                    if (clipIndex > clipIndexEnd)
                    {
                        clipIndexEnd = clipIndex;
                    }
                }
            }

            // Get all clips in start - end.
            for (uint clipIndex = clipIndexStart; clipIndex <= clipIndexEnd; clipIndex++)
            {
                uint groupID = track.GetGroup(clipIndex);

                ClipInfo scr;

                scr.trackIndex = param.StartTrack;
                scr.clipIndex = clipIndex;

                if (false == _selectAllClip.Contains(scr))
                {
                    _selectAllClip.Add(scr);
                    SelectClipBFSTraverse(param.StartTrack, clipIndex);
                }
            }

            ClearUnnecessaryClip();
            AllClipsSelectCommand();

            return true;
        }
        
        /// <summary>
        /// Computes the bounding box of the current selection across all tracks: the first and last
        /// track that have a selection, the earliest selected start and the latest selected end.
        /// When nothing is selected, startTrack stays at uint.MaxValue and the other values are not
        /// touched.
        /// </summary>
        private void Selection_GetSections(ref uint startTrack, ref uint endTrack, ref double bgTime, ref double endTime)
        {
            startTrack = uint.MaxValue;

            uint TrackCount = Sequence.GetTrackCount();

            for (uint i = 0; i < TrackCount; i++)
            {
                ITrack track = Sequence.GetTrack(i);
                // Each index below the track count is assumed to give a track, because the result
                // is used without a null check.
                MTime timeMark = track.GetMinSelect();
                MTime timeMarkEnd = track.GetMaxSelect();

                // An unassigned minimum marks a track with nothing selected.
                if (timeMark.IsUnassigned == false)
                {
                    if (startTrack == uint.MaxValue)
                    {
                        startTrack = i;
                        endTrack = i;
                        bgTime = timeMark;
                        endTime = timeMarkEnd;
                    }
                    else
                    {
                        // Tracks are scanned in ascending order, so the first hit fixes startTrack
                        // and each later hit can only raise endTrack.
                        if (i > endTrack)
                        {
                            endTrack = i;
                        }
                        if (timeMark < new MTime(bgTime))
                        {
                            bgTime = timeMark;
                        }
                        if (timeMarkEnd > new MTime(endTime))
                        {
                            endTime = timeMarkEnd;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles Shift-click when the clicked track has no selection: selects every clip, on
        /// every track in the bounding box of the current selection, that overlaps the box after it
        /// is widened to include the clicked clip.
        /// </summary>
        private bool SelectShiftClip_InAllTrack(EditActionParameterSelect param)
        {
            double viewstartTime = double.NaN;
            double viewendTime = double.NaN;
            uint startTrack = uint.MaxValue;
            uint endTrack = uint.MaxValue;
            uint curClip = uint.MaxValue;

            if (param.StartTrack >= this.Sequence.GetTrackCount())
                return false;

            ITrack track = this.Sequence.GetTrack(param.StartTrack);

            if (track == null)
                return false;

            uint cur_ClipIdxA, cur_ClipIdxB;

            // GetRange reporting false means there is no usable clip at the click time, so nothing
            // is selected.
            if (false == track.GetRange(param.StartTime, param.StartTime, out cur_ClipIdxA, out cur_ClipIdxB))
                return false;

            curClip = cur_ClipIdxA;

            Selection_GetSections(ref startTrack, ref endTrack, ref viewstartTime, ref viewendTime);

            // These lines widen the box to include the clicked track and clip. With no earlier
            // selection, startTrack becomes the clicked track but endTrack stays at uint.MaxValue.
            // The NaN times fail each comparison and take the clicked clip's times instead.
            startTrack = startTrack <= param.StartTrack ? startTrack : param.StartTrack;
            endTrack = endTrack >= param.StartTrack ? endTrack : param.StartTrack;
            viewstartTime = viewstartTime <= track.GetClipTime(curClip, 0) ? viewstartTime : track.GetClipTime(curClip, 0);
            viewendTime = viewendTime >= track.GetClipTime(curClip, 1) ? viewendTime : track.GetClipTime(curClip, 1);

            // The endTrack sentinel sends the no-earlier-selection case here, where only the
            // clicked clip and what links to it are selected.
            if (startTrack == uint.MaxValue || endTrack == uint.MaxValue || viewstartTime == double.NaN || viewendTime == double.NaN)
            {
                ClipInfo src;
                src.trackIndex = param.StartTrack;
                src.clipIndex = curClip;

                if (false == _selectAllClip.Contains(src))
                {
                    _selectAllClip.Add(src);
                    SelectClipBFSTraverse(param.StartTrack, curClip);
                    ClearUnnecessaryClip();
                    AllClipsSelectCommand();
                }

                return true;
            }

            for (uint tempTrack = startTrack; tempTrack <= endTrack; tempTrack++)
            {
                ITrack trackPoint = Sequence.GetTrack(tempTrack);

                uint clipCount = trackPoint.GetClipCount();

                for (uint i = 0; i < clipCount; ++i)
                {
                    // A clip counts if it starts in the half-open box from start to end, ends in
                    // the half-open range after the start up to the end, or spans the whole box.
                    // For example, with a box from 4 to 10, a clip from 9 to 12 counts, while a
                    // clip from 10 to 12 does not.
                    if (((MTime)trackPoint.GetClipTime(i, 0) >= (MTime)viewstartTime && (MTime)trackPoint.GetClipTime(i, 0) < (MTime)viewendTime)
                        || ((MTime)trackPoint.GetClipTime(i, 1) > (MTime)viewstartTime && (MTime)trackPoint.GetClipTime(i, 1) <= (MTime)viewendTime)
                        || ((MTime)trackPoint.GetClipTime(i, 0) <= (MTime)viewstartTime && (MTime)trackPoint.GetClipTime(i, 1) >= (MTime)viewendTime))
                    {
                        ClipInfo scr;
                        scr.trackIndex = tempTrack;
                        scr.clipIndex = i;
                        if (false == _selectAllClip.Contains(scr))
                        {
                            _selectAllClip.Add(scr);
                            SelectClipBFSTraverse(tempTrack, i);
                        }
                    }
                }
            }

            ClearUnnecessaryClip();
            AllClipsSelectCommand();

            return true;
        }

        /// <summary>
        /// Picks the Shift-click strategy. When the clicked track already has selected clips, the
        /// range stays within that track; otherwise the range is built from the selection on all
        /// tracks. The clicked track must exist, because it is used without a null check.
        /// </summary>
        private bool SelectShiftClip(EditActionParameterSelect param)
        {
            ITrack track = this.Sequence.GetTrack(param.StartTrack);

            // From cur selecting track
            if (track.GetSelectClipCount() > 0)
                return SelectShiftClip_InOneTrack(param);

            // From all selecting tracks
            return SelectShiftClip_InAllTrack(param);
        }

        #endregion
        
        /// <summary>
        /// Follows up on a click: a left click moves the playhead and view to the clicked clip,
        /// listeners for mask clip editing are told about the click, and focus moves to the clip
        /// under a click that is a point rather than a range.
        /// </summary>
        private void ClickClipCursor(EditActionParameterSelect param)
        {
            if (param.IsMouseLeft)
            {
                UpdateOnSelectionChanged(param.SelectionType, param.StartTrack, new MTime(param.StartTime), true);
            }
            
            if (CurrentSelectedMaskClipEdit != null)
            {
                CurrentSelectedMaskClipEdit(param.SelectionType, param.StartTrack, new MTime(param.StartTime));
            }

            if (param.StartTrack == param.EndTrack && param.StartTime == param.EndTime)
                RaiseFocusChanged(param.StartTrack, param.StartTime);
        }

        /// <summary>
        /// Sends the collected selection to the sequence. First the current group-selected clips
        /// are hit by ClearSelectGroup, then one cursor select command goes to the midpoint of each
        /// entry in _selectAllClip.
        /// </summary>
        private bool AllClipsSelectCommand()
        {
            ClearSelectGroup();

            foreach (ClipInfo clipInfo in _selectAllClip)
            {
                if (clipInfo.trackIndex < this.Sequence.GetTrackCount())
                {
                    ITrack track = this.Sequence.GetTrack(clipInfo.trackIndex);
                    GetClickClipTime(track, clipInfo.clipIndex);

                    // Entries whose track or clip index no longer exists are skipped, because
                    // stored indices can point past the end after an edit.
                    if (track != null && clipInfo.clipIndex < track.GetTrackLength())
                    {
                        ClipSelectCommand(clipInfo.trackIndex, GetClickClipTime(track, clipInfo.clipIndex));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Drops each collected sub-track clip whose overlapping parent-track clip, with the same
        /// media, is also collected, so that only the parent is selected directly.
        /// </summary>
        private void ClearUnnecessaryClip()
        {
            // The loop runs backwards so that a removal does not shift entries that have not been
            // visited yet.
            for (int i = _selectAllClip.Count - 1; i >= 0; --i)
            {
                ClipInfo cur = _selectAllClip[i];

                if (cur.trackIndex < this.Sequence.GetTrackCount())
                {
                    ITrack track = this.Sequence.GetTrack(cur.trackIndex);
                    if (track != null && cur.clipIndex < track.GetTrackLength() && Sequence.GetTrackSubLevel(cur.trackIndex) > 0)
                    {
                        // The parent track is the track one index above. The sub clip's own times,
                        // media GUID and index are passed so FatherTrackClip can match its parent
                        // clip.
                        if (FatherTrackClip(cur.trackIndex - 1, track.GetClipTime(cur.clipIndex, 0), track.GetClipTime(cur.clipIndex, 1), SequenceHelper.GetClipMediaGuid(track,cur.clipIndex), cur.clipIndex))
                        {
                            _selectAllClip.Remove(cur);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every collected clip of a group from _selectAllClip and sends a cursor select
        /// command at each removed clip. RemoveSelectClip only calls it with a nonzero group ID.
        /// </summary>
        private void RemoveGroupClip(uint groupID)
        {
            for (uint i = 0; i < this.TrackStructure.Count; ++i)
            {
                ITrack track = this.Sequence.GetTrack(i);

                if (track != null)
                {
                    uint trackLength = track.GetTrackLength();

                    for (uint j = 0; j < trackLength; ++j)
                    {
                        uint curGroupType = track.GetGroup(j);
                        if (curGroupType == groupID)
                        {
                            ClipInfo scr;
                            scr.clipIndex = j;
                            scr.trackIndex = i;

                            if (_selectAllClip.Contains(scr))
                            {
                                _selectAllClip.Remove(scr);
                                this.ClipSelectCommand(scr.trackIndex, GetClickClipTime(track,scr.clipIndex));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes one clip from the collected selection: an ungrouped clip is removed alone, while
        /// a grouped clip takes its whole group with it. It returns false only when the track index
        /// is out of range or the track is missing.
        /// </summary>
        private bool RemoveSelectClip(ClipInfo clip)
        {
            if (clip.trackIndex >= this.Sequence.GetTrackCount())
                return false;

            ITrack track = this.Sequence.GetTrack(clip.trackIndex);
            if (track == null)
                return false;

            uint groupID = track.GetGroup(clip.clipIndex);

            if (0 == groupID)
            {
                if (_selectAllClip.Contains(clip))
                {
                    _selectAllClip.Remove(clip);
                    // The cursor select command is sent only for a clip that was actually in the
                    // collection.
                    this.ClipSelectCommand(clip.trackIndex, GetClickClipTime(track, clip.clipIndex));
                }
            }
            else
            {
                RemoveGroupClip(groupID);
            }

            return true;
        }

        #endregion
    }
}
