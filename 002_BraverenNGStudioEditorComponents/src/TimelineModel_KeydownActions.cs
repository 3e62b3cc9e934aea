/*
 * Keyboard command handlers for the timeline: each Execute method reads the mode flags (IsTFPMode,
 * IsTrimMode, TimelineEditTool) and turns a key press into an edit action through DoEditAction or
 * OnEditAction, a scrubber jump, a selection change or a change of the visible time window. Step
 * sizes are one or ten multiples of VideoFormat.FrameLength, signed negative for leftward or
 * backward keys. In TFP mode, clip moves target the first selected clip found by
 * GetCurSelecteClipTrackIndex, and rolls target the rolling point held by the parent
 * TFPEditorModel. Scrubber jumps set IsScrubbing to true around the ScrubberTime assignment. View
 * changes pass through Zoom, the zoom calculator and SetViewRange, which checks bounds before
 * storing the new range.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel
    {
        #region TrimModeToggleCommand

        private bool CanExecuteToggleTrimModeCommand(object parameter)
        {
            // A feature-changed notification for TrimMode is raised every time the command is
            // queried, and only then is the flag read, so enablement is recomputed each time the
            // command's availability is checked.
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.TrimMode.ToString());
            return IsFeatureEnabled[PixieFeatureenum.TrimMode.ToString()];
        }

        #endregion

        #region Trim10LeftCommand

        private void ExecuteTrim10Left(object parameter)
        {
            // In TFP mode the move or roll is ten frames. This branch has no return, so if trim
            // mode is on as well, the trim below also runs in the same call.
            if (IsTFPMode)
            {
                uint clipIndex = 0;
                // GetCurSelecteClipTrackIndex returns UInt32.MaxValue when no clip is selected.
                // clipIndex is filled but not used here.
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                // The ripple tool and the slip/slide tool share the same clip-move call. For a
                // leftward key the ten-frame offset goes in the first time argument and zero in
                // the second, and the move stays on the same track as source and destination.
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, 10 * VideoFormat.FrameLength, 0, false));
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    // TFPEditorModel is guaranteed non-null by the condition above, but the cast
                    // with "as" yields null if the model is of another type. The rolling track,
                    // clip and type come from the state that model currently holds.
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, -10 * VideoFormat.FrameLength));
                }
            }
            // When neither TFP mode nor trim mode is on, this key does nothing.
            if(!IsTrimMode)
            {
                return;
            }
            // A trim is only issued when at least one trim point exists. The signed offset is
            // minus ten frames, and isKeyboard marks the trim as keyboard-driven.
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction( EditActions.CLIP_TRIM, EditActionType.DoIt,
                            new EditActionParameterTrim(-VideoFormat.FrameLength*10, isKeyboard: true));
            }
        }
        #endregion

        #region Trim10RightCommand

        private void ExecuteTrim10Right(object parameter)
        {
            // This mirrors ExecuteTrim10Left with the sign and argument slot reversed: the
            // clip-move offset goes in the second time argument and the roll offset is +10 frames.
            if(IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, 0, 10 * VideoFormat.FrameLength, false));
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, 10 * VideoFormat.FrameLength));
                }
            }
            // Like the leftward version, this trim step can run after a TFP move in the same call
            // when both modes are on.
            if (!IsTrimMode)
            {
                return;
            }
            if (GetTrimPointsCount() > 0)
            {
                DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                            new EditActionParameterTrim(VideoFormat.FrameLength * 10, isKeyboard: true));
            }
        }
        #endregion

        #region TrimLeftCommand

        private void ExecuteTrimLeft(object parameter)
        {
            // Three-way dispatch on modes. In TFP mode, a one-frame move or roll returns at once.
            // Outside both modes, the key steps to the previous marker. Trim mode alone trims by
            // one frame. In TFP mode with no selected clip, or with a tool other than ripple,
            // slip/slide or roll, nothing happens, because the final check requires !IsTFPMode.
            if (IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, VideoFormat.FrameLength, 0, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, -VideoFormat.FrameLength));
                    return;
                }
            }
            else if (!IsTrimMode&&!IsTFPMode)
            {
                // With no edit mode active, the left key navigates markers instead of editing.
                _markers.GoToPrevious();
                return;
            }
            // Reached only in TFP mode when no branch above returned (no action taken), or in trim
            // mode without TFP.
            if(IsTrimMode && !IsTFPMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,new EditActionParameterTrim(-VideoFormat.FrameLength, isKeyboard: true));
                }
            }
        }

        #endregion

        #region TrimRightCommand

        private void ExecuteTrimRight(object parameter)
        {
            // Rightward mirror of ExecuteTrimLeft: a one-frame move (offset in the second slot) or
            // a +1 frame roll in TFP mode, the next marker with no mode, and a +1 frame trim in
            // trim mode alone.
            if (IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, 0, VideoFormat.FrameLength, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, VideoFormat.FrameLength));
                    return;
                }
            }
            else if (!IsTrimMode && !IsTFPMode)
            {
                // Marker navigation runs only when both trim mode and TFP mode are off.
                _markers.GoToNext();
                return;
            }
            if (IsTrimMode && !IsTFPMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                                 new EditActionParameterTrim(VideoFormat.FrameLength, isKeyboard: true));
                }
            }
        } 

        #endregion

        // 获取当前片段
        internal uint GetCurSelecteClipTrackIndex(ref uint clipIndex)
        {
            // Tracks are scanned in index order and clips within each track in index order, so the
            // first selected clip wins. For example, with clip 2 selected on track 0 and clip 0 on
            // track 1, this returns track 0 and sets clipIndex to 2. When nothing is selected,
            // UInt32.MaxValue is returned and clipIndex keeps the caller's value.
            uint tracksCount = Sequence.GetTrackCount();
            for(uint i = 0;i < tracksCount;i++)
            {
                ITrack tempTrack = Sequence.GetTrack(i);
                uint tempCount = tempTrack.GetClipCount();
                for (uint j = 0; j < tempCount; j++)
                {
                    if (tempTrack.IsSelected(j))
                    {
                        clipIndex = j;
                        return i;
                    }
                }
            }
            return UInt32.MaxValue;
        }

        #region ForwardOneFrameCommand

        /// <summary>
        /// Trim mode takes precedence over TFP mode here: a trim is tried first. Only when trim
        /// mode is off does TFP handling run, and with neither mode active the scrubber advances
        /// one frame.
        /// </summary>
        private void ExecuteForwardOneFrame(object parameter)
        {
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                                 new EditActionParameterTrim(VideoFormat.FrameLength, isKeyboard: true));

                    // ScrollView is called only after a trim was actually issued, i.e. when there
                    // was at least one trim point.
                    ScrollView();
                }
            }
            else if(IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    // When TFP mode has no selected clip, or a tool other than ripple, slip/slide
                    // or roll is active, the method returns without moving the scrubber.
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, 0, VideoFormat.FrameLength, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null &&movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, VideoFormat.FrameLength));
                    return;
                }
            }
            else
            {
                // IsScrubbing is held true only while ScrubberTime is advanced by one frame and
                // MoveView follows it to the new position.
                IsScrubbing = true;
                ScrubberTime = ScrubberTime + VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        } 
        #endregion

        #region BackwardOneFrameCommand

        /// <summary>
        /// Backward counterpart of ExecuteForwardOneFrame. The clip move puts the one-frame offset
        /// in the first time argument, and the roll and trim offsets are minus one frame.
        /// </summary>
        private void ExecuteBackwardOneFrame(object parameter)
        {
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                                 new EditActionParameterTrim(-VideoFormat.FrameLength, isKeyboard: true));

                    ScrollView();
                }
            }
            else if(IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                     new EditActionParameterClipMove(trackIndex, trackIndex, VideoFormat.FrameLength, 0, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, -VideoFormat.FrameLength));
                    return;
                }
            }
            else
            {
                IsScrubbing = true;
                // No lower bound is applied to the scrubber here; the value is simply one frame
                // less than before.
                ScrubberTime = ScrubberTime - VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        } 
        #endregion

        #region Forward10FramesCommand

        /// <summary>
        /// There is no TFP branch, so in TFP mode without trim mode this key scrubs ten frames
        /// instead of editing.
        /// </summary>
        private void ExecuteForward10Frames(object parameter)
        {
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                                 new EditActionParameterTrim(VideoFormat.FrameLength * 10, isKeyboard: true));

                    ScrollView();
                }
            }
            else
            {
                IsScrubbing = true;
                // For example, with a frame length of 40 time units, the scrubber advances 400
                // units and the view follows it.
                ScrubberTime = ScrubberTime + 10 * VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        } 
        #endregion

        #region Backward10FramesCommand

        /// <summary>
        /// Backward counterpart of ExecuteForward10Frames: a ten-frame negative trim in trim mode,
        /// otherwise a ten-frame backward scrub.
        /// </summary>
        private void ExecuteBackward10Frames(object parameter)
        {
            if (IsTrimMode)
            {
                if (GetTrimPointsCount() > 0)
                {
                    DoEditAction(EditActions.CLIP_TRIM, EditActionType.DoIt,
                                 new EditActionParameterTrim(-VideoFormat.FrameLength * 10, isKeyboard: true));

                    ScrollView();
                }
            }
            else
            {
                IsScrubbing = true;
                ScrubberTime = ScrubberTime - 10 * VideoFormat.FrameLength;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        } 
        #endregion

        #region GotoNextEditCommand

        private void ExecuteGotoNextEdit(object parameter)
        {
            // The search covers all video tracks, and the true flag requests the forward
            // direction. An unassigned result means no later non-gap position was found, and the
            // scrubber jumps to the sequence end instead.
            MTime time = Sequence.SnapToNonGap(new MTime(ScrubberTime), TrackSelector.TS_AllVideo, true);
            
            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = time;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
            else
            {
                ExecuteGotoEnd(parameter);
            }
        } 
        #endregion

        #region GotoNextGapCommand

        private void ExecuteGotoNextGap(object parameter)
        {
            // Forward search for the next gap on all video tracks. On success, only ScrubberTime
            // is set; MoveView is not called here, unlike the edit-navigation commands.
            MTime time = Sequence.SnapToGap(new MTime(ScrubberTime), TrackSelector.TS_AllVideo, true);

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = time;
                IsScrubbing = false;
            }
            else
            {
                ExecuteGotoEnd(parameter);
            }
        }

        #endregion

        #region GotoPreviousEditCommand

        private void ExecuteGotoPreviousEdit(object parameter)
        {
            // Same search as ExecuteGotoNextEdit with the direction flag false. When nothing
            // earlier is found, the scrubber falls back to the timeline start.
            MTime time = Sequence.SnapToNonGap(new MTime(ScrubberTime), TrackSelector.TS_AllVideo, false);

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = time;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
            else
            {
                ExecuteGotoHome(parameter);
            }
        } 
        #endregion

        #region GotoPreviousGapCommand

        private void ExecuteGotoPreviousGap(object parameter)
        {
            // Backward gap search; it falls back to ExecuteGotoHome when no earlier gap is found.
            // As with the forward gap command, the view is not moved on success.
            MTime time = Sequence.SnapToGap(new MTime(ScrubberTime), TrackSelector.TS_AllVideo, false);

            if (time.IsAssigned)
            {
                IsScrubbing = true;
                ScrubberTime = time;
                IsScrubbing = false;
            }
            else
            {
                ExecuteGotoHome(parameter);
            }
        } 
        #endregion

        #region GotoHomeCommand

        private void ExecuteGotoHome(object parameter)
        {
            IsScrubbing = true;
            // Home is TimelineStart rather than zero, so the lower bound set for the timeline is
            // respected.
            ScrubberTime = TimelineStart;
            MoveView(ScrubberTime);
            IsScrubbing = false;
        } 
        #endregion

        #region GotoEndCommand

        private void ExecuteGotoEnd(object parameter)
        {
            // When SequenceEnd is zero or less (e.g. an empty sequence), the scrubber and view
            // stay where they are.
            if (SequenceEnd > 0)
            {
                IsScrubbing = true;
                ScrubberTime = SequenceEnd;
                MoveView(ScrubberTime);
                IsScrubbing = false;
            }
        } 
        #endregion

        #region ScrollLeftCommand

        private void ExecuteScrollLeft(object parameter)
        {
            // Each scroll shifts the window by one twentieth of its width. For example, with a
            // visible span of 2000, the start moves 100 to the left. The property setter receives
            // the value without any clamping here.
            VisibleStartTime -= VisibleTimespan / 20;
        } 
        #endregion

        #region ScrollRightCommand

        private void ExecuteScrollRight(object parameter)
        {
            // Same one-twentieth step as ExecuteScrollLeft, toward later times.
            VisibleStartTime += VisibleTimespan / 20;
        } 
        #endregion

        #region AltModeToggleCommand

        private void ExecuteAltModeToggle(object parameter)
        {
            // Each invocation flips the flag, so two presses restore the previous state.
            AltMode = !AltMode;
        } 
        #endregion

        #region InsModeToggleCommand

        private void ExecuteInsModeToggle(object parameter)
        {
            InsMode = !InsMode;
        } 
        #endregion

        #region TabToNextTrimPointCommand

        private void ExecuteTabToNextTrimPoint(object parameter)
        {
            if (IsTrimMode)
            {
                // The same edit action serves both directions: true selects the next trim point
                // and false the previous one. Nothing happens outside trim mode.
                OnEditAction(EditActions.TRIM_NEXT_MONITOR_POSITION, EditActionType.DoIt, new EditActionParameterBool(true));
            }
        }
        #endregion

        #region TabToPreviousTrimPointCommand

        private void ExecuteTabToPreviousTrimPoint(object parameter)
        {
            if (IsTrimMode)
            {
                OnEditAction(EditActions.TRIM_NEXT_MONITOR_POSITION, EditActionType.DoIt, new EditActionParameterBool(false));
            }
        } 
        #endregion

        #region ZoomSecondsCommand

        private void ExecuteZoomSeconds(object parameter)
        {
            double seconds;
            // The parameter must be a string holding a number. Any other type, or unparsable text,
            // makes the command do nothing. The zoom factor is the ratio of the requested span to
            // the current one; for example, "30" against a visible span of 60 gives a factor of
            // 0.5.
            if (Double.TryParse(parameter as String, out seconds))
            {
                Zoom(seconds / VisibleTimespan);
            }
        } 
        #endregion

        #region ShiftLeftSelectCommand

        private void ExecuteShiftLeftSelect(object parameter)
        {
            // In TFP mode this shift-arrow key behaves exactly like ExecuteTrim10Left's TFP branch
            // (ten-frame move or roll) but returns afterwards. Otherwise it adjusts the clip
            // selection range.
            if (IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                new EditActionParameterClipMove(trackIndex, trackIndex, 10 * VideoFormat.FrameLength, 0, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, -10 * VideoFormat.FrameLength));
                    return;
                }
            }
            else
            {
                string debugMessage = "ExecuteShiftLeftSelect: " + isGainCurClip.ToString() + "\n";
                ResDebug.wPrintf(804, 0x1e, debugMessage);
                // GetCurClip is called first so that _curClip is refreshed before the range is
                // read. When either the range or _curClip is null, the command stops before
                // selecting anything.
                GetCurClip();
                EditActionParameterSlectClipRange range = GetShiftArrowSelectRange();
                if (range == null || _curClip == null)
                    return;
                // Shift+Left first shrinks the range from the right until it reaches the current
                // clip, then grows it to the left. For example, with current clip 3: range 3..5
                // becomes 3..4, range 2..3 becomes 1..3, and range 0..3 stays unchanged but is
                // still re-selected.
                if (range.EndClipIndex > _curClip.ClipIndex)
                    --range.EndClipIndex;
                else if (range.StartClipIndex > 0)
                    --range.StartClipIndex;

                ExecuteSelectCommand(range);
                // isGainCurClip is reset after the selection is applied.
                isGainCurClip = false;
                debugMessage = "ExecuteShiftLeftSelect: " + isGainCurClip.ToString() + "\n";
                ResDebug.wPrintf(804, 0x1e, debugMessage);
            }
        }

        #endregion

        #region ShiftRightSelectCommand

        private void ExecuteShiftRightSelect(object parameter)
        {
            // Rightward counterpart of ExecuteShiftLeftSelect: a ten-frame move (offset in the
            // second slot) or a +10 frame roll in TFP mode, otherwise a change to the selection
            // range.
            if(IsTFPMode)
            {
                uint clipIndex = 0;
                uint trackIndex = GetCurSelecteClipTrackIndex(ref clipIndex);
                IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                if (TimelineEditTool == TimelineEditTools.RippleTool || TimelineEditTool == TimelineEditTools.SlipSlideTool)
                {
                    if (trackIndex != UInt32.MaxValue)
                    {
                        DoEditAction(EditActions.CLIP_MOVE, EditActionType.DoIt,
                                new EditActionParameterClipMove(trackIndex, trackIndex, 0, 10 * VideoFormat.FrameLength, false));
                        return;
                    }
                }
                else if (TimelineEditTool == TimelineEditTools.RollTool && movieEditorModel != null && movieEditorModel.TFPEditorModel != null)
                {
                    TFPEditorModel tempTFPEditorModel = movieEditorModel.TFPEditorModel as TFPEditorModel;
                    DoEditAction(EditActions.CLIP_ROLLING, EditActionType.DoIt,
                                     new EditActionParameterRolling(tempTFPEditorModel.CurRollingTrackIndex, tempTFPEditorModel.CurRollingClipIndex, tempTFPEditorModel.CurRollingType, 10 * VideoFormat.FrameLength));
                    return;
                }
            }
            else
            {
                string debugMessage = "ExecuteShiftRightSelect: " + isGainCurClip.ToString() + "\n";
                ResDebug.wPrintf(804, 0x1e, debugMessage);
                GetCurClip();
                EditActionParameterSlectClipRange range = GetShiftArrowSelectRange();
                if (range == null || _curClip == null)
                    return;
                // Unlike the leftward version, the range is applied only when the current clip's
                // track can be fetched. isGainCurClip is reset only in that case.
                ITrack track = Sequence.GetTrack(_curClip.TrackIndex);
                if (track != null)
                {
                    // The upper limit for growing the range is taken from the track's
                    // GetTrackLength, cast to int.
                    int clipCount = (int)track.GetTrackLength();
                    // Shift+Right first shrinks the range from the left toward the current clip,
                    // then grows it to the right. For example, with current clip 3 and a limit of
                    // 6: range 1..3 becomes 2..3, range 3..4 becomes 3..5, and range 3..5 stays
                    // unchanged.
                    if (range.StartClipIndex < _curClip.ClipIndex)
                        ++range.StartClipIndex;
                    else if (range.EndClipIndex < clipCount - 1)
                        ++range.EndClipIndex;

                    ExecuteSelectCommand(range);
                    isGainCurClip = false;
                }   
                debugMessage = "ExecuteShiftRightSelect: " + isGainCurClip.ToString() + "\n";
                ResDebug.wPrintf(804, 0x1e, debugMessage);
            }
        }
        #endregion

        public void Zoom(double fact)
        {
            // The zoom anchors on the scrubber when it lies inside the visible window, otherwise
            // on the window's centre. For example, with start 100 and span 50, a scrubber at 120
            // anchors at 120, while a scrubber at 200 anchors at 125.
            bool focusOnCenter = ScrubberTime >= VisibleStartTime && ScrubberTime <= VisibleStartTime + VisibleTimespan;
        	Zoom(fact, focusOnCenter ? ScrubberTime : VisibleStartTime + VisibleTimespan/2);
        }

        public void Zoom(double fact, MTime anchorPosition, bool bForceKeepAnchor = false)
        {
            // ScrollState is set before the calculation, so it is marked as a horizontal zoom even
            // when the calculator rejects the zoom.
            ScrollState = ViewChangeStates.Zoom | ViewChangeStates.Horizontal;
            // The anchor is clamped into the visible window. For example, an anchor of 10 with the
            // window 100..150 becomes 100.
            anchorPosition = Math.Max(VisibleStartTime, Math.Min(VisibleStartTime + VisibleTimespan, anchorPosition));
            // The calculator is bounded by TimelineStart and MAXTIMELINEZOOMOUT and is prepared
            // with the current range and anchor before the factor is applied. The view is changed
            // only when ZoomByFactor reports success.
            _zoomCalculator.SetBoundaries(TimelineStart, MAXTIMELINEZOOMOUT);
            _zoomCalculator.PrepareZoom(VisibleStartTime, VisibleTimespan, anchorPosition, bForceKeepAnchor);
            double newStartTime;
            double newTimeSpan;
            if (_zoomCalculator.ZoomByFactor(fact, out newStartTime, out newTimeSpan))
                SetViewRange(newStartTime, newTimeSpan);
        }

        public bool SetViewRange(double visibleStartTime, double visibleTimespan)
        {
            // A range is rejected when its span is below 1, when it starts before TimelineStart,
            // or when it would end past MAXTIMELINEZOOMOUT. On rejection it returns false and
            // leaves the current view untouched.
            if (visibleTimespan < 1 || visibleTimespan > MAXTIMELINEZOOMOUT - visibleStartTime 
                || visibleStartTime < TimelineStart || visibleStartTime > MAXTIMELINEZOOMOUT-visibleTimespan)
                return false;
        	// The changes are measured before the backing fields are written, so afterwards
        	// notifications are raised only for the values that actually changed. The fields are
        	// set directly, bypassing the property setters.
        	bool bStartChanged = VisibleStartTime != visibleStartTime;
        	bool bTimeSpanChanged = VisibleTimespan != visibleTimespan;
            _visibleStartTime = visibleStartTime;
            _visibleTimespan = visibleTimespan;
            if (bStartChanged)
                OnPropertyChanged("VisibleStartTime");
            if (bTimeSpanChanged)
                OnPropertyChanged("VisibleTimespan");
            return true;
        }

        public bool IsLogarithmicalZoomStepEnabled
        {
            get { return _isLogarithmicalZoomStepEnabled; }
            set
            {
                // The change notification is raised on every assignment, even when the value is
                // unchanged.
                _isLogarithmicalZoomStepEnabled = value;
                OnPropertyChanged("IsLogarithmicalZoomStepEnabled");
            }
        }

        #region ZoomInCommand

        private void ExecuteZoomIn(object parameter)
        {
            // A factor of 0.5 is passed for zooming in, which ExecuteZoomStep may reshape on a
            // logarithmic scale.
            ExecuteZoomStep(0.5);
        }
        #endregion

        #region ZoomOutCommand

        private void ExecuteZoomOut(object parameter)
        {
            ExecuteZoomStep(2);
        }

        /// <summary>
        /// A factor of 0.5 zooms in and 2 zooms out. With logarithmic steps enabled, the factor is
        /// rebuilt from a size difference scaled by the timeline length, bounded between 1 and
        /// MAXTIMELINEZOOMOUT.
        /// </summary>
        private void ExecuteZoomStep(double factor)
        {
            if (IsLogarithmicalZoomStepEnabled)
            {
                // For example, a span of 100 with factor 2 gives a delta of 100. If the calculator
                // returns a difference of 60, the new factor is (100 + 60) / 100 = 1.6.
                double delta = VisibleTimespan * (factor - 1);
                double logViewportSizeDiff = ZoomCalculator.CalcLogViewportSizeDiff(VisibleTimespan, delta,
                                                                                    TimelineLength, 1, MAXTIMELINEZOOMOUT);
                factor = (VisibleTimespan + logViewportSizeDiff)/VisibleTimespan;
            }
            Zoom(factor);
        }
        #endregion

        #region FindSourceCommand

        private void ExecuteFindSource(object parameter)
        {
            // With no sequence loaded, the command does nothing.
            if (Sequence == null)
                return;
            uint count = Sequence.GetTrackCount();
            // It uses the same track-then-clip scan order as GetCurSelecteClipTrackIndex. Only the
            // first selected clip is used, and the navigation request carries its media GUID and
            // scene offset.
            for (uint i = 0; i < count; ++i)
            {
                ITrack track = Sequence.GetTrack(i);
                uint count2 = track.GetClipCount();
                for (uint j = 0; j < count2; ++j)
                {
                    if (track.IsSelected(j))
                    {
                        OnNavigateToDbGuid(SequenceHelper.GetClipMediaGuid(track, j),
                                           SequenceHelper.GetSceneOffset(track, j));
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
