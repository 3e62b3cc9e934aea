/*
 * Turns timeline edit actions into sequence commands for TimelineModel: clip selection, clipboard
 * cut, copy and paste, formatter modes, track insert, move, delete, rename, protect, volume and
 * metadata, and time freeze. Most handlers share one shape. Cancel returns the success result at
 * once, and the parameter is cast to its specific type. A command is made with CreateCommand and
 * bound to the sequence and an edit mode. It then runs through ExecuteCommand with a simulate flag
 * taken from the action type plus the testOnly flag, and the return becomes CanDo. Clip selection
 * instead keeps its state in the shared _selectAllClip and _arrayGroup lists. The paste handlers
 * read an IClipboardObject from the system clipboard through ClipboardWrapper, and copy writes the
 * sequence's own Clipboard object back under that same format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

using Braveren.AppFramework.WPF;

using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Rule;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Asset;
using Braveren.PinnacleServices.Commands.MediaManager;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.StaticLayer;

using Braveren.LocalizationTools;
using PR06172_InstantAudioMix;
using System.Xml.Serialization;
using System.Windows.Controls;
using Braveren.AppFramework;

using Ceps.GraphicsArchitecture.Impl;
using Braveren.PinnacleServices.StaticLayer.DMTranscoder;
using Braveren.AppFramework.WPF.DragAndDrop;
using Braveren.NGStudio.Api.Rule.L3TimelineSticky;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents.ES;
using Ceps.Services.Framework.Attributes;

using AppLog = TRC.ApplicationServices.Logging.Log;
using AppLogType = TRC.ApplicationServices.Logging.LogType;
using AppLogLevel = TRC.ApplicationServices.Logging.LogLevel;
using Braveren.PinnacleServices.VideoEngine.Operators;
using Braveren.PinnacleServices.VideoEngine;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Timeline object model.
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator {

        #region select clip

        /// <summary>
        /// Select clip
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_clipSelect(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // Cancel ends the action at once with the success result, and the selection is left as
            // it was.
            if (actionType == EditActionType.Cancel)
            {
                return  EditActionResultBase.SuccessResult;
            }

            // Starts from the error result but sets CanDo to true, so every early return below
            // reports the action as doable even when nothing was selected.
            IEditActionResult result = EditActionResultBase.ErrorResult;
            result.CanDo = true;
            // Callers must pass an EditActionParameterSelect, because parm is read directly below.
            EditActionParameterSelect parm = parameter as EditActionParameterSelect;

            // Runs on every non-Cancel pass, before the mouse-clip and group tests that follow.
            GetMultipleGroup();

            //if click select between two group, check those group.
            if (SelectMouseClip(parm))
            {
                // SelectMouseClip handled the click, so the action ends here with CanDo true and
                // skips the cursor update at the end.
                return result;
            }

            // A start track at or past the track count has no track to read, so the action ends
            // here with CanDo still true.
            if (parm.StartTrack >= Sequence.GetTrackCount())
            {
                return result;
            }

            ITrack track = this.Sequence.GetTrack(parm.StartTrack);
            if (track == null)
            {
                return result;
            }
            uint startClipIndex;
            uint endClipIndex;
            MTime frameLength = this.VideoFormat.FrameLength;
            // The query covers one frame from the click time: with StartTime t and frame length f
            // it asks for t to t + f. The first out value is stored in endClipIndex, and that is
            // the value used as the clicked clip's index from here on.
            track.GetRange(new MTime(parm.StartTime), new MTime(parm.StartTime) + frameLength, out endClipIndex, out startClipIndex);
            
            // Equal indices are taken as no clip under the click, so the action ends without
            // changing the selection.
            if (startClipIndex == endClipIndex)
            {
                return result;
            }
           
            // Group id 0 counts as no group. If the clicked clip's group is in _arrayGroup and the
            // click is not an Add, only the cursor moves and the action ends. This path calls
            // ClickClipCursor even on a testOnly pass.
            uint blueGroup = track.GetGroup(endClipIndex);
            if (blueGroup != 0 && _arrayGroup.Contains(blueGroup) && parm.SelectionType != SelectionType.Add)
            {
                ClickClipCursor(parm);//If clips are in a blue group, select these clips before click the clip.
                return result;
            }

            // For Replace, a click on a clip already in the selection narrows the selection to
            // that one clip. A click anywhere else rebuilds the selection starting from the
            // clicked clip.
            if (parm.SelectionType == SelectionType.Replace)//if click on a group selected clip or select clip not exist on timeline, show all select clips.
            {
                // The clicked clip is keyed by its track index and clip index, and _selectAllClip
                // membership is tested with this pair.
                ClipInfo clickClip = new ClipInfo();

                clickClip.trackIndex = parm.StartTrack;
                clickClip.clipIndex = endClipIndex;

                if (_selectAllClip.Contains(clickClip))
                {
                    // SelectSingle addresses the clip by its time on the track, so the clip index
                    // is turned back into a time through GetClickClipTime.
                    result.CanDo = SelectSingle(clickClip.trackIndex, new MTime(GetClickClipTime(track, clickClip.clipIndex)), parm.SelectionType);

                    OnPropertyChanged("CheckPanoramaView");
                }
                else
                {
                    // Both lists are emptied before the rebuild, so nothing from the previous
                    // selection or its groups survives a Replace click on an unselected clip.
                    _arrayGroup.Clear();
                    _selectAllClip.Clear();
                    // The list was just emptied, so this test passes and the clicked clip is
                    // always the first entry.
                    if (!_selectAllClip.Contains(clickClip))
                    {
                        _selectAllClip.Add(clickClip);
                        // The traversal starts from the clicked track and clip index, with the
                        // clicked clip already in the list.
                        SelectClipBFSTraverse(parm.StartTrack, endClipIndex);
                    }

                    // Pruning happens before the count is checked, so the choice between one clip
                    // and many is made on the pruned list.
                    ClearUnnecessaryClip();
                    if (_selectAllClip.Count == 1)
                    {
                        // The remaining clip is read from the list rather than reused from
                        // clickClip, and its track is fetched again, because after traversal and
                        // pruning it can sit on another track.
                        ClipInfo select = _selectAllClip[0];
                        track = this.Sequence.GetTrack(select.trackIndex);
                        result.CanDo = SelectSingle(select.trackIndex, new MTime(GetClickClipTime(track, select.clipIndex)), parm.SelectionType);

                        // A single selection reached through a rebuild raises UpdatePanoramaView,
                        // while the already-selected path above raises CheckPanoramaView.
                        OnPropertyChanged("UpdatePanoramaView");
                    }
                    else
                    {
                        // With two or more clips left, the selection goes through
                        // AllClipsSelectCommand, and its return becomes CanDo.
                        result.CanDo = AllClipsSelectCommand();
                    }
                }
            }
            else if (parm.SelectionType == SelectionType.Add)//If keys MouseLeftButtonDown Ctrl down, select all clips.
            {
                // Add toggles a clip. A clip not yet selected is added together with its
                // traversal, and one already selected is removed through RemoveSelectClip.
                ClipInfo clickClip = new ClipInfo();

                clickClip.trackIndex = parm.StartTrack;
                clickClip.clipIndex = endClipIndex;
                if (!_selectAllClip.Contains(clickClip))
                {
                    // Unlike Replace, the existing selection is kept and extended. For example,
                    // with A and B selected, Ctrl-clicking C gives A, B, C plus whatever the
                    // traversal adds, and then pruning runs. SelectSingle is used only if exactly
                    // one clip is left.
                    _selectAllClip.Add(clickClip);
                    SelectClipBFSTraverse(parm.StartTrack, endClipIndex);

                    ClearUnnecessaryClip();
                    if (_selectAllClip.Count == 1)
                    {
                        ClipInfo select = _selectAllClip[0];
                        track = this.Sequence.GetTrack(select.trackIndex);
                        // No panorama property change is raised on the Add path.
                        result.CanDo = SelectSingle(select.trackIndex, new MTime(GetClickClipTime(track, select.clipIndex)), parm.SelectionType);
                    }
                    else
                    {
                        result.CanDo = AllClipsSelectCommand();
                    }
                }
                else
                {
                    result.CanDo = RemoveSelectClip(clickClip);
                }

            }
            else         //If keys MouseLeftButtonDown Shift down.
            {
                // Any other selection type goes to SelectShiftClip. Its outcome is not stored, so
                // CanDo stays true.
                SelectShiftClip(parm);
            }

            // Only the cursor move depends on testOnly. The selection lists above are changed on
            // test passes as well.
            if (!testOnly)
            {
                ClickClipCursor(parm);
            }
                        
            return result;
        }
        #endregion select clip

        #region paste clip
        private IEditActionResult DoEditAction_SelectionPasteToMovie(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            // The system clipboard is read through ClipboardWrapper, and with no data object the
            // action fails before delegating.
            IDataObject dropData = ClipboardWrapper.GetDataObject();
            
            if (dropData == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            return DoEditAction_PasteToMovie(actionType, parameter, dropData, testOnly);
        }

        /// <summary>
        /// Paste/Over on Movie
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="iDO"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_PasteToMovie(EditActionType actionType, EditActionParameterBase parameter, IDataObject iDO, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            // Each early return below hands back this error result unchanged.
            IEditActionResult result = EditActionResultBase.ErrorResult;

            if (iDO == null)
            {
                return result;
            }

            // Only data stored under the IClipboardObject format is pasted here. Other clipboard
            // content makes this action fail, whereas SelectionPaste routes such content to clip
            // insert.
            if (iDO.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject) == false)
            {
                return result;
            }

            IClipboardObject clipboardObj = DataObjectHelper.GetData(iDO, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;

            if (clipboardObj == null)
            {
                return result;
            }

            // A missing or differently typed parameter gives null here, and then int.MaxValue is
            // sent as the track index instead of a caller-chosen track.
            EditActionParameterTrackIndex parm = parameter as EditActionParameterTrackIndex;
            IPasteToSequenceCommand cmd = base.CreateCommand<IPasteToSequenceCommand>();
            if (cmd != null)
            {
                cmd.SetSequence(GetSequence());
                cmd.SetEditMode(EditMode);

                if (parm == null)
                {
                    cmd.TrackIndex = int.MaxValue;
                }
                else
                {
                    cmd.TrackIndex = parm.TrackIndex;
                }
                // The paste position is always the current scrubber time, never a position taken
                // from the parameter.
                cmd.Position = (MTime)this.ScrubberTime;
                cmd.Clipboard = clipboardObj;

                // ExecuteCommand gets the simulate flag and testOnly separately, and its return
                // becomes CanDo. If CreateCommand returned null, the error result goes back
                // unchanged.
                result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            }
            
            return result;
        }

        private IEditActionResult DoEditAction_SelectionPasteToTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            IDataObject iDO = ClipboardWrapper.GetDataObject();


            if (iDO == null)
            {
                return result;
            }

            if (iDO.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject) == false)
            {
                return result;
            }

            IClipboardObject clipboardObj = DataObjectHelper.GetData(iDO, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;

            if (clipboardObj == null)
            {
                return result;
            }


            // Unlike the movie paste, the target comes entirely from an
            // EditActionParameterTrackTime: its Time is the paste position and its TrackIndex the
            // track, so the scrubber time plays no part.
            EditActionParameterTrackTime parm = parameter as EditActionParameterTrackTime;

            IPasteToTrackPositionCommand cmd = base.CreateCommand<IPasteToTrackPositionCommand>();

            cmd.Position = parm.Time;
            cmd.TrackIndex = parm.TrackIndex;
            cmd.Clipboard = clipboardObj;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// Selection paste common function.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_SelectionPaste(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // This handler has no Cancel test of its own; the action type is passed on to
            // whichever handler is chosen below.
            IDataObject iDO = ClipboardWrapper.GetDataObject();
            if (iDO == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            // Content in the IClipboardObject format goes to the movie paste, which reads the
            // object from the data object a second time itself.
            if (iDO.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
            {
                IClipboardObject o = DataObjectHelper.GetData(iDO, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
                if (o != null)
                {
                    return DoEditAction_PasteToMovie(actionType, parameter, iDO, testOnly);
                }
            }

            // Any other clipboard content is sent to clip insert on the main track at the scrubber
            // time, with the same data object and three false flags in
            // EditActionParameterClipInsert.
            return DoEditAction_clipInsert(actionType, new EditActionParameterClipInsert(this.Sequence.GetMainTrackIndex(), iDO, this.ScrubberTime, false, false,false), testOnly);

        }

        #endregion paste clip

        #region cut copy clip

        private IEditActionResult DoEditAction_SelectionCut(EditActionType actionType, bool testOnly)
        {
            // Copy runs first so that the clipboard holds the selection before it is deleted. If
            // the copy cannot be done, its result is returned and nothing is deleted.
            IEditActionResult result = DoEditAction_SelectionCopy(actionType, testOnly);
            if (!result.CanDo)
            {
                return result;
            }

            // The delete gets the same action type and testOnly flag, so a test pass checks both
            // steps without writing the system clipboard.
            return DoEditAction_clipDelete(actionType, testOnly);

        }

        private IEditActionResult DoEditAction_SelectionCopy(EditActionType actionType, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;
            // The object to copy comes from the sequence's own Clipboard property, and CanDo only
            // tracks whether that object is non-null.
            IClipboardObject clipboardObj = this.Sequence.Clipboard;

            result.CanDo = (clipboardObj != null);

            // A test pass only reports whether there is something to copy and leaves the system
            // clipboard alone.
            if (testOnly)
            {
                return result;
            }

            // Both Simulate and DoIt reach this point, so either of them replaces the system
            // clipboard content.
            if (clipboardObj != null)
            {
                System.Windows.DataObject DObj = new System.Windows.DataObject();
                // The object is stored under the same IClipboardObject format that the paste
                // handlers test for, so a later paste finds it.
                DataObjectHelper.SetDataNonSerialized(DObj, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipboardObj);
                ClipboardWrapper.SetDataObject(DObj);
            }

            return result;
        }

        #endregion cut copy clip

        private IEditActionResult DoEditAction_clipSetFormatter(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            // Every value is taken from an EditActionParameterClipSetFormatter and copied onto the
            // command unchanged; bDeleteParam supplies ResetParam.
            EditActionParameterClipSetFormatter parm = parameter as EditActionParameterClipSetFormatter;

            ISetFormatterModesCommand cmd = base.CreateCommand<ISetFormatterModesCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            cmd.AlphaMode = parm.AlphaModes;
            cmd.ScalerMode = parm.ScaleModes;
            cmd.TrackIndices = parm.TrackIndices;
            cmd.ClipIndices = parm.ClipIndices;
            cmd.ResetParam = parm.bDeleteParam;
            
            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            return result;
        }

        #region track

        private IEditActionResult DoEditAction_trackMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return  EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;
            // FromTrackIndex becomes the command's TrackIndex and ToTrackIndex its TargetIndex,
            // both cast to uint. Copy picks between copying and moving the track.
            EditActionParameterTrackMove parm = parameter as EditActionParameterTrackMove;
           
            ISequenceMoveCopyTracksCommand cmd = base.CreateCommand<ISequenceMoveCopyTracksCommand>();
            
            cmd.TargetIndex = (uint)parm.ToTrackIndex;
            cmd.TrackIndex = (uint)parm.FromTrackIndex;
            cmd.Copy = parm.Copy;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            
            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;    
        }
        private string GetNewTrackName(uint newNumber)
        {
            // The localized base text gets the number in parentheses, so for newNumber 3 the
            // result is the translated text followed by " (3)".
            return Braveren.AppFramework.WPF.StringTranslator.GetString("MECNS.NewTrackName") + " (" + newNumber.ToString() + ")";
        }


        public string GetNewMaskTrackName(uint newNumber)
        {
            // Follows the same pattern as GetNewTrackName but uses the mask-track text key. Unlike
            // GetNewTrackName, it is public.
            return Braveren.AppFramework.WPF.StringTranslator.GetString("MECNS.NewMaskTrackName") + " (" + newNumber.ToString() + ")";
        }

        private uint GetNormalTrackCnt()
        {
            // Walks every track and counts only those of type Normal. Mask tracks and any other
            // types are left out, so the result can be less than GetTrackCount.
            uint cnt = 0;

            for (int i = 0; i < Sequence.GetTrackCount(); i++)
            {
                ITrack track = Sequence.GetTrack((uint)i);
                if (track.GetTrackType() == TrackType.Normal)
                {
                    cnt++;
                }
            }

            return cnt;

        }
        /// <summary>
        /// Return how many mask tracks present in given position.
        /// </summary>
        /// <param name="insertTrackIndex"></param>
        /// <returns></returns>
        public uint GetMaskTrackCnt(uint insertTrackIndex)
        {
            // Counts the run of consecutive mask tracks around insertTrackIndex. The test for >= 0
            // always holds for a uint, so only the upper bound filters, and an index at or past
            // the track count gives 0.
            uint numTracks = Sequence.GetTrackCount();
            uint maskCount = 0;

            if ((insertTrackIndex >= 0) && (insertTrackIndex < numTracks))
            {
                // The forward scan includes insertTrackIndex itself and stops at the first track
                // that is not a mask.
                for (int i = (int) insertTrackIndex; i < numTracks; i++)
                {
                    ITrack track1 = Sequence.GetTrack((uint)i);
                    if (track1.GetTrackType() != TrackType.Mask)
                        break;
                    maskCount++;
                }

                // The backward scan starts one below the index, so no track is counted twice. With
                // types Normal, Mask, Mask, Normal at indices 0 to 3, index 2 gives 1 forward plus
                // 1 backward, which is 2. Index 3 gives 0 forward but still 2 backward, so masks
                // just before a non-mask index are counted.
                for (int i = (int) insertTrackIndex - 1; i >= 0; i--)
                {
                    ITrack track1 = Sequence.GetTrack((uint)i);
                    if (track1.GetTrackType() != TrackType.Mask)
                        break;
                    maskCount++;
                }
            }

            return maskCount;
        }

        private IEditActionResult DoEditAction_trackInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }
            IEditActionResult result = EditActionResultBase.ErrorResult;

            //Can't add track
            uint numTracks = Sequence.GetTrackCount();
            // The limit is checked before anything is built, and once the sequence has
            // MaxAllowedTracks tracks the action fails.
            if (numTracks >= MaxAllowedTracks)
            {
                return result;
            }

            ISequenceInsertTrackCommand cmd = base.CreateCommand<ISequenceInsertTrackCommand>();

            EditActionParameterTrackIndex parm = parameter as EditActionParameterTrackIndex;

            // A caller-supplied name always wins, and only a null or empty name gets a generated
            // one.
            string str = parm.TrackName;
            if (string.IsNullOrEmpty(str))
            {
                if (parm.IsEffectTrack)
                {
                    // Effect tracks are numbered within the run of mask tracks at the index given
                    // by GetInsertMaskTrackIndex. With two masks already in that run, the new name
                    // ends in " (3)".
                    uint maskTrackCnt = GetMaskTrackCnt(this.GetInsertMaskTrackIndex(parm.TrackIndex));
                    str = GetNewMaskTrackName(maskTrackCnt + 1);
                }
                else
                {
                    // Normal tracks are numbered by the count of all Normal tracks in the
                    // sequence, not by their position, so with two normal tracks the new one ends
                    // in " (3)".
                    uint normalTrackCnt = GetNormalTrackCnt();
                    str = GetNewTrackName(normalTrackCnt + 1);
                }
            }

            if (parm.IsEffectTrack)
            {
                // An effect track is actually a mask track with a bunch of
                // effect stuff added to it.
                uint maskIndex = GetInsertMaskTrackIndex(parm.TrackIndex);

                ISequenceAddEffectClipTrackCommand effectCmd = base.CreateCommand<ISequenceAddEffectClipTrackCommand>();
                effectCmd.NewTrackName = str;
                effectCmd.TrackIndex = maskIndex;

                effectCmd.SetSequence(GetSequence());
                effectCmd.SetEditMode(EditMode);

                // The effect path returns with its own command's result, so the level, name and
                // index settings below apply only to normal tracks.
                result.CanDo = base.ExecuteCommand(effectCmd, (actionType == EditActionType.Simulate), testOnly);
                return result;
            }

            // Level of normal track is alway 0
            cmd.Level = 0;
            cmd.TrackName = str;
            // A normal track is inserted at parm.TrackIndex as given, while the effect path uses
            // the index from GetInsertMaskTrackIndex.
            cmd.Index = parm.TrackIndex;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);
            return result;

        }

        private IEditActionResult DoEditAction_trackEffectsPaste(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            IDataObject dataObj = ClipboardWrapper.GetDataObject();

            if (dataObj == null)
            {
                return result;
            }

            if (dataObj.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject) == false)
            {
                return result;
            }

            // The clipboard checks match the movie paste: a data object must exist, contain the
            // format and yield an IClipboardObject.
            IClipboardObject clipObj = DataObjectHelper.GetData(dataObj, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
            if (clipObj == null)
            {
                return result;
            }

            EditActionParameterTrackIndex parm = parameter as EditActionParameterTrackIndex;

            IPasteTrackEffectsCommand pasteTrackFxAttributesCmd = base.CreateCommand<IPasteTrackEffectsCommand>();
            if (pasteTrackFxAttributesCmd != null)
            {
                pasteTrackFxAttributesCmd.SetSequence(GetSequence());
                pasteTrackFxAttributesCmd.SetEditMode(EditMode);

                pasteTrackFxAttributesCmd.Clipboard = clipObj;
                // The command receives only the clipboard object and one track index. A null
                // command leaves the error result in place.
                pasteTrackFxAttributesCmd.TrackIndex = parm.TrackIndex;

                result.CanDo = base.ExecuteCommand(pasteTrackFxAttributesCmd, (actionType == EditActionType.Simulate), testOnly);
            }

            return result;
        }

        private IEditActionResult DoEditAction_trackDelete(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            //We shouldn't delete last track
            if (this.Sequence.GetTrackCount() <= 1)
            {
                // While the sequence has one track or none, the error result is returned, so this
                // handler never removes the only track.
                return result;
            }

            EditActionParameterTrackIndex parm = parameter as EditActionParameterTrackIndex;

            ISequenceDeleteTracksCommand cmd = base.CreateCommand<ISequenceDeleteTracksCommand>();
            // Exactly one index is added, so each delete action removes a single track.
            cmd.AddTrackIndex(parm.TrackIndex);

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        private IEditActionResult DoEditAction_trackEditName(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterName parm = parameter as EditActionParameterName;

            ISequenceModifyTrackCommand cmd = base.CreateCommand<ISequenceModifyTrackCommand>();
            // Renaming goes through the same modify-track command that the source, protect and
            // metadata handlers use, with only the name set.
            cmd.TrackIndex = parm.TrackIndex;
            cmd.TrackName = parm.Name;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// If fail, may propagate back to caller.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_trackSourceSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrackSourceSet parm = parameter as EditActionParameterTrackSourceSet;


            ISequenceModifyTrackCommand cmd = base.CreateCommand<ISequenceModifyTrackCommand>();
            cmd.TrackIndex = parm.TrackIndex;
            // Categories and Toggle come straight from the parameter, along with the track index.
            cmd.Categories = parm.Categories;
            cmd.Toggle = parm.Toggle;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// If fail, may propagate back to caller.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_trackLevel(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            EditActionParameterTrackLevel parm = parameter as EditActionParameterTrackLevel;

            ISequenceSetTrackVolumeCommand cmd = base.CreateCommand<ISequenceSetTrackVolumeCommand>();
            cmd.TrackIndex = parm.TrackIndex;
            // The track level goes to the volume command as Volume, unchanged from parm.Level.
            cmd.Volume = parm.Level;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// If fail, may propagate back to caller.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_trackIsProtectedToggle(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceModifyTrackCommand cmd = base.CreateCommand<ISequenceModifyTrackCommand>();
           
            EditActionParameterTrackIndex parm = parameter as EditActionParameterTrackIndex;
            
            cmd.TrackIndex = parm.TrackIndex;
            // The new state is the opposite of what IsTrackProtected reports when the action is
            // built, so each DoIt flips the track. Simulate and DoIt passes each read the state
            // afresh.
            cmd.Protect = (Sequence.IsTrackProtected(parm.TrackIndex) == false);
         
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// If fail, may propagate back to caller.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_trackProtectedAll(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.ErrorResult;

            ISequenceModifyTrackCommand cmd = base.CreateCommand<ISequenceModifyTrackCommand>();

            EditActionParameterBool parm = parameter as EditActionParameterBool;
            
            // The track count, one past the last valid index, is passed instead of a single
            // track's index, and parm.Value sets the protect flag.
            cmd.TrackIndex = this.Sequence.GetTrackCount();
            cmd.Protect = parm.Value;

            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        /// <summary>
        /// If fail, may propagate back to caller.
        /// </summary>
        /// <param name="actionType"></param>
        /// <param name="parameter"></param>
        /// <param name="testOnly"></param>
        /// <returns></returns>
        private IEditActionResult DoEditAction_trackMetadataStore(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }

            // Starts from the success result rather than the error result, but CanDo is
            // overwritten by ExecuteCommand below in either case.
            IEditActionResult result = EditActionResultBase.SuccessResult;

            EditActionParameterTrackMetadataStore parm = parameter as EditActionParameterTrackMetadataStore;

            ISequenceModifyTrackCommand cmd = base.CreateCommand<ISequenceModifyTrackCommand>();
            // The metadata and the track index come straight from the parameter.
            cmd.Metadata = parm.Metadata;
            cmd.TrackIndex = parm.TrackIndex;
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;

        }

        #endregion track

        #region time freeze/ 'countunit/ slip

        private IEditActionResult DoEditAction_insertTimeFreezeFrame(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {

            // A null TrackStructure also returns the success result, so nothing runs and the
            // caller still sees success.
            if (actionType == EditActionType.Cancel || this.TrackStructure == null)
            {
                return EditActionResultBase.SuccessResult;
            }

            IEditActionResult result = EditActionResultBase.SuccessResult;

            EditActionParameterTimeFreeze parm = parameter as EditActionParameterTimeFreeze;
            this.Sequence.GetTrack(parm.TrackIndex);

            ISequenceTimeFreezeCommand cmd = base.CreateCommand<ISequenceTimeFreezeCommand>();
            cmd.SetSequence(GetSequence());

            cmd.Position = parm.Position;
            // The timeline's frame length is cast to MTime and sent with the position, duration,
            // track index and clip index from the parameter.
            cmd.FrameLength = (MTime)FrameLength;
            cmd.Duration = parm.Duration;
            cmd.TrackIndex = parm.TrackIndex;
            cmd.ClipIndex = parm.ClipIndex;

            // The edit mode is set to TimelineClip directly. A test pass only asks whether the
            // command could run; Simulate previews it, DoIt runs it.
            cmd.SetEditMode(SequenceEditMode.TimelineClip);
            // The command's own Simulate property is set false on every pass, while the simulate
            // flag given to ExecuteCommand still follows the action type.
            cmd.Simulate = false;

            result.CanDo = base.ExecuteCommand(cmd, (actionType == EditActionType.Simulate), testOnly);

            return result;
        }

        #endregion

    }
}
