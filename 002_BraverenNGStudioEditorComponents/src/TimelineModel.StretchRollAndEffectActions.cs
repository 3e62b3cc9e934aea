/*
 * Carries out a group of timeline edits on the partial TimelineModel: handle stretch and rolling
 * at cuts, effect clipboard and deletion, media lookup, montage paste, effect refresh, master
 * volume, track expansion and external-effect removal on virtual tracks. Most handlers share one
 * shape: they return success on Cancel, start from an error result, and build a command with
 * CreateCommand. They bind it to the current sequence and edit mode, then set CanDo from
 * ExecuteCommand with the Simulate flag. Effects reach the system clipboard under the
 * IClipboardObject format, which is the format the montage paste reads back. Several handlers call
 * one another or queue work to run after the document changes.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using System.Windows;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator
	{
		#region DoEditAction
		/// <summary>
		/// Returns success without building anything on Cancel, when the parameter is not a rolling
		/// parameter, or when testOnly is set. This means testOnly is always false by the time
		/// ExecuteCommand runs. The speed command carries two sub-commands in order: first the
		/// speed type, then the handle offset set to Shift. RollingType 0 edits the left handle
		/// offset; any other value edits the right one.
		/// </summary>
		IEditActionResult DoEditAction_clipStretch(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
		    if (actionType == EditActionType.Cancel || !(parameter is EditActionParameterRolling) || testOnly)
		        return EditActionResultBase.SuccessResult;
		    var result = EditActionResultBase.ErrorResult;

		    var epr = parameter as EditActionParameterRolling;

			var cmdList = new List<SpeedSetCommandBase>();

			var setTypeCmd = new SpeedSetCommandSpeedTypesSet();
			setTypeCmd.value = SpeedTypes.LeftHandle;
			cmdList.Add(setTypeCmd);

			var setPropCmd = new SpeedSetCommandDoubleSet();
			setPropCmd.Type = epr.RollingType == 0 ? SpeedDoubleSetType.LeftHandleOffsetEdited :
				SpeedDoubleSetType.RightHandleOffsetEdited;
			setPropCmd.value = epr.Shift;
			cmdList.Add(setPropCmd);

			var editCmd = CreateCommand<ISequenceSpeedCommand>();
			editCmd.TrackIndex = epr.TrackIndex;
			editCmd.ClipIndex = epr.ClipIndex;
			editCmd.CommandList= cmdList;
			editCmd.Duration = MTime.Zero;
			editCmd.Position = MTime.Zero;
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(SequenceEditMode.SpeedAdjust);

			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			return result;
		}

		/// <summary>
		/// Uses the same early-return rules as the stretch handler, so testOnly is always false by
		/// the time the command runs. Shift is aligned to FrameLength before it is handed to the
		/// rolling command, so the cut lands on a frame boundary.
		/// </summary>
		IEditActionResult DoEditAction_clipRolling(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel || !(parameter is EditActionParameterRolling) || testOnly)
				return EditActionResultBase.SuccessResult;
			var result = EditActionResultBase.ErrorResult;
			var epr = parameter as EditActionParameterRolling;

			var editCmd = CreateCommand<ISequenceClipRollingCommand>();
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(SequenceEditMode.SpeedAdjust);
			editCmd.TrackIndex = epr.TrackIndex;
			editCmd.ClipIndex = epr.ClipIndex;
			editCmd.Shift = new MTime(epr.Shift).Align(FrameLength);
			editCmd.RollingType = epr.RollingType;

			// RollingType 0 rolls the cut before ClipIndex and any other value rolls the cut after
			// it. For example, ClipIndex 3 gives clips 2 and 3 for type 0, and clips 3 and 4
			// otherwise.
			uint iLeftClipIndex = (epr.RollingType == 0 ? epr.ClipIndex - 1 : epr.ClipIndex);
			uint iRightClipIndex = iLeftClipIndex + 1;

			var track = Sequence.GetTrack(epr.TrackIndex);

			var leftClip = track.GetClip(iLeftClipIndex);
			var rightClip = track.GetClip(iRightClipIndex);

			var leftClipDb = SequenceHelper.GetClipDbObject(leftClip);
			var rightClipDb = SequenceHelper.GetClipDbObject(rightClip);

			var assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();

			// IsSimulate is set only when both clips beside the cut are Video or Picture assets;
			// otherwise the command keeps its value as created. The Simulate flag is still passed
			// to ExecuteCommand in every case.
			if (((leftClipDb.Record.AssetType == assetTypeRegistry.GetTypeIdByName("Video")) 
				|| (leftClipDb.Record.AssetType == assetTypeRegistry.GetTypeIdByName("Picture"))) && (
				(rightClipDb.Record.AssetType == assetTypeRegistry.GetTypeIdByName("Video")) 
				|| (rightClipDb.Record.AssetType == assetTypeRegistry.GetTypeIdByName("Picture")))) {
					editCmd.IsSimulate = actionType == EditActionType.Simulate;				
			}

			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);

			// The movie editor's TFP editor takes over the edit point being rolled, so its
			// previews show it in the timeline's format and its arrow keys roll the same point.
			IMovieEditorModel movieEditorModel = FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
			TFPEditorModel tfpEditorModel = movieEditorModel == null ? null : movieEditorModel.TFPEditorModel as TFPEditorModel;
			if (tfpEditorModel != null)
			{
				tfpEditorModel.CurRollingTrackIndex = epr.TrackIndex;
				tfpEditorModel.CurRollingClipIndex = epr.ClipIndex;
				tfpEditorModel.CurRollingType = epr.RollingType;
				tfpEditorModel.VideoFormat = VideoFormat;
				// Its previews show the sequence at the cut as the roll left it: the start of the
				// clip right of it.
				tfpEditorModel.Activate(Sequence, Document.DocumentVersion);
				// The clip index chosen here is the same as iRightClipIndex.
				tfpEditorModel.SetDocument(Document, null, false, Sequence.GetTrack(epr.TrackIndex).GetRecIn(epr.RollingType == 0 ? epr.ClipIndex : epr.ClipIndex + 1));
			}

			return result;
		}

		/// <summary>
		/// A TrackClipIndex parameter copies one clip's effects; any other parameter is read as a
		/// TrackIndex parameter and copies the whole track's effects. CanDo is true exactly when a
		/// clipboard object was produced. A test run returns at that point without touching the
		/// system clipboard.
		/// </summary>
		IEditActionResult DoEditAction_copyAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel)
				return EditActionResultBase.SuccessResult;
			var result = EditActionResultBase.ErrorResult;

			IClipboardObject clipboardObj = null;

			if (parameter is EditActionParameterTrackClipIndex)
			{
				var epcti = parameter as EditActionParameterTrackClipIndex;

				var track = Sequence.GetTrack(epcti.TrackIndex);
				clipboardObj = track.GetEffectsClipboard(epcti.ClipIndex);
			}
			else
			{
				var epti = parameter as EditActionParameterTrackIndex;

				clipboardObj = Sequence.GetTrackEffectsClipboard(epti.TrackIndex);
			}

			result.CanDo = clipboardObj != null;

			if (testOnly || !result.CanDo)
				return result;

			// The object is stored without serialization under the IClipboardObject format.
			// DoEditAction_PasteInputToMontage checks for that same format before it pastes.
			var dataObj = new DataObject();

            DataObjectHelper.SetDataNonSerialized(dataObj, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipboardObj);
			ClipboardWrapper.SetDataObject(dataObj);

			return result;
		}

		/// <summary>
		/// A TrackClipIndex parameter limits the deletion to one clip. A track-only parameter
		/// leaves clipIndex null, so the command's ClipIndex is never set.
		/// </summary>
		IEditActionResult DoEditAction_deleteAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel)
				return EditActionResultBase.SuccessResult;
			var result = EditActionResultBase.ErrorResult;

			uint trackIndex = uint.MaxValue;
			uint? clipIndex = null;

			if (parameter is EditActionParameterTrackClipIndex)
			{
				var epcti = parameter as EditActionParameterTrackClipIndex;

				trackIndex = epcti.TrackIndex;
				clipIndex = epcti.ClipIndex;
			}
			else
			{
				var epti = parameter as EditActionParameterTrackIndex;

				trackIndex = epti.TrackIndex;
			}

			//ext. effect
			if (IsTrackSourceCategoriesVirtual(trackIndex)) {				
				return DoEditAction_deleteAllExternEffects(actionType, parameter, testOnly);
			}

			var editCmd = CreateCommand<IDeleteTrackEffectCommand>();
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(EditMode);
			editCmd.TrackIndex = trackIndex;
			editCmd.Position = -1;
			if (clipIndex.HasValue) {
				editCmd.ClipIndex = clipIndex.Value;
			}
				
			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			return result;
		}

		/// <summary>
		/// Copy runs first, and the delete runs only if the copy reported CanDo. A failed copy
		/// therefore never loses effects. In test mode the copy leaves the clipboard alone and the
		/// delete runs as a test.
		/// </summary>
		IEditActionResult DoEditAction_cutAllEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			var result = DoEditAction_copyAllEffects(actionType, parameter, testOnly);

			if (!result.CanDo)
				return result;

			return DoEditAction_deleteAllEffects(actionType, parameter, testOnly);
		}

		/// <summary>
		/// Scans every track and compares rec-in times of selected clips, keeping the track and
		/// clip of the earliest one. The break ends the scan of the current track at the first
		/// selected clip that beats the best so far. The remaining clips of that track are not
		/// compared.
		/// </summary>
		void MoveViewToFirstSelectedClip()
		{
			// find the selected clip with the smallest start time
			MTime clipStart = MTime.Unassigned;
			uint trackIndex = uint.MaxValue;
			uint clipIndex = uint.MaxValue;

			uint numTracks = Sequence.GetTrackCount();
			for (uint trackIx = 0; trackIx < numTracks; ++trackIx)
			{
				var track = Sequence.GetTrack(trackIx);
				uint numClips = track.GetClipCount();
				for (uint clipIx = 0; clipIx < numClips; ++clipIx)
				{
					if (track.IsSelected(clipIx))
					{
						MTime clipIn = track.GetRecIn(clipIx);
						if (clipStart.IsUnassigned || clipIn < clipStart)
						{
							clipStart = clipIn;
							trackIndex = trackIx;
							clipIndex = clipIx;

							break;
						}
					}
				}
			}
		
			// This is reached only when some selected clip was found, so trackIndex and clipIndex
			// hold real indices here.
			if (clipStart != MTime.Unassigned) {
				IsScrubbing = true;         // bypass ChangeScruber guards
				MoveView(clipStart);        // send ourselves in front by moving the view to the clip start time
				ScrubberTime = (double)clipStart;
				IsScrubbing = false;        // scrubber change complete

                // FocusChanged is optional; when no handler is attached, the view still moves and only the
                // notification is skipped.
                if (FocusChanged != null)
				    FocusChanged(trackIndex, clipIndex);
            }
		}

		/// <summary>
		/// When the record is a sub-record, the search uses its super record's Guid, so the whole
		/// media is matched. The start and end bounds are passed on only when they are assigned.
		/// </summary>
		public IEditActionResult DoEditAction_findMedia(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel)
				return EditActionResultBase.SuccessResult;
			var result = EditActionResultBase.ErrorResult;

			var parm = parameter as EditActionParameterFindMedia;
			DbRecord rec = parm.DbObject.Record;

			var subRec = rec as DbSubRecord;
			var editCmd = CreateCommand<ISequenceSelectMediaCommand>();
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(EditMode);
			editCmd.MediaGuid = subRec != null ? subRec.SuperRecord.Guid : rec.Guid;

			MTime start = parm.MediaStart;
			if (start.IsAssigned)
				editCmd.MediaStart = parm.MediaStart;

			if (parm.MediaEnd.IsAssigned)
				editCmd.MediaEnd = parm.MediaEnd;

			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			// The view jump is queued through PostDocumentChangedAction after any non-test run,
			// simulations included. This lets it see the selection the command leaves behind.
			if (!testOnly)
				PostDocumentChangedAction(MoveViewToFirstSelectedClip);
			return result;
		}

		/// <summary>
		/// Returns the error result when the command cannot be created, when the clipboard is
		/// empty, or when the clipboard lacks the IClipboardObject format that
		/// DoEditAction_copyAllEffects writes.
		/// </summary>
		public IEditActionResult DoEditAction_PasteInputToMontage(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel) {
				return EditActionResultBase.SuccessResult;
			}

			var result = EditActionResultBase.ErrorResult;

			var editCmd = CreateCommand<IPasteToMontageInputCommand>();
			if (editCmd == null) {
				return result;
			}
			
			var epPasteToMontage = parameter as EditActionParameterPasteInputToMontage;			

			IDataObject dataObj = ClipboardWrapper.GetDataObject();
			if (dataObj == null)
				return result;

			if (!dataObj.GetDataPresent(DragDropFormats.Braveren_PinnacleServices_IClipboardObject))
				return result;
		
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(EditMode);
			editCmd.Clipboard = DataObjectHelper.GetData(dataObj, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
			editCmd.TrackIndex = epPasteToMontage.TrackIndex;
			editCmd.ClipIndex = epPasteToMontage.ClipIndex;
			editCmd.DropZoneIndex = epPasteToMontage.DropZoneIndex;		
				

			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);			
			return result;
		}

		/// <summary>
		/// Always returns success, Cancel and test runs included. Each call flips IsRefreshMode, so
		/// two calls restore the previous mode.
		/// </summary>
		IEditActionResult DoEditAction_EffectRefresh(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			var result = EditActionResultBase.SuccessResult;

			var ep = parameter as EditActionParameterCopyTransition;		

			var track = Sequence.GetTrack(ep.TrackIndex);
			if (track == null) {
				return result;
			}

			ClipSelectCommand(ep.TrackIndex, GetClickClipTime(track, ep.ClipIndex));//selecting the clip - but on 2nd click it seems to unselect it
			ClipSelectCommand(ep.TrackIndex, GetClickClipTime(track, ep.ClipIndex));//selecting again seems to ensure it stays locked in				
			
			IsRefreshMode = !IsRefreshMode;

			return result;
		}

		/// <summary>
		/// A missing parameter or a NaN value returns the error result before any command is
		/// created. The command targets the sequence through SourceId rather than through
		/// SetSequence and SetEditMode.
		/// </summary>
		IEditActionResult DoEditAction_SetMasterVolume(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel)
				return EditActionResultBase.SuccessResult;

			var result = EditActionResultBase.ErrorResult;

			var epd = parameter as EditActionParameterDouble;

			if (epd == null || Double.IsNaN(epd.Value))
				return result;

			//set master volume property
			var editCmd = CreateCommand<ISourceSetVolumeCommand>();
			editCmd.Volume = epd.Value;
            editCmd.SourceId = GetSequence();				
				
			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);

			return result;
		}

		/////// track header
		IEditActionResult DoEditAction_TrackIsExpandedToggle(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
		{
			if (actionType == EditActionType.Cancel)
				return EditActionResultBase.SuccessResult;

			var result = EditActionResultBase.ErrorResult;

			var editCmd = CreateCommand<ISequenceModifyTrackCommand>();
			var epti = parameter as EditActionParameterTrackIndex;
			editCmd.TrackIndex = epti.TrackIndex;
			editCmd.Expanded = !Sequence.IsTrackExpanded(epti.TrackIndex);
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(EditMode);
			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			return result;
		}
		
		// ext. effect
		IEditActionResult DoEditAction_externEffectDeleteVirtualTrack(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
			if (actionType == EditActionType.Cancel) {
				return EditActionResultBase.SuccessResult;
			}

			var result = EditActionResultBase.ErrorResult;
			var parms = parameter as EditActionParameterEffectDelete;

            ResDebug.wPrintf(RD.User, RD.EditAction, "DoEditAction_effectDelete: actionType: " + actionType + "\n");

			uint? clipIndex = parms.ClipIndex;
			if (!clipIndex.HasValue) {
				return result;
			}

			var editCmd = CreateCommand<IDeleteTrackExternEffectCommand>();
			editCmd.SetSequence(GetSequence());
			editCmd.SetEditMode(EditMode);
			editCmd.TrackIndex = parms.TrackIndex;
			editCmd.Position = parms.Pos;
			editCmd.ClipIndex = parms.ClipIndex.Value;
					
			IList<uint> trackIndexList;
			IList<uint> clipIndexList;
				
			if (SequenceHelper.CreateVirtualTrackClipLists(Sequence, parms.TrackIndex, parms.ClipIndex.Value, out trackIndexList, out clipIndexList)) {
				for (int i = 0; i < trackIndexList.Count; i++) {
					editCmd.AddTrackIndex(trackIndexList[i]);
					editCmd.AddClipIndex(clipIndexList[i]);
				}					
			}				
				
			result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			return result;
		}

		/// <summary>
		/// Only a TrackClipIndex parameter that carries a clip index leads to a command. Any other
		/// parameter returns the error result unchanged. The virtual track and clip pairs are
		/// gathered the same way as in DoEditAction_externEffectDeleteVirtualTrack.
		/// </summary>
		IEditActionResult DoEditAction_deleteAllExternEffects(EditActionType actionType, EditActionParameterBase parameter, bool testOnly) {
			if (actionType == EditActionType.Cancel) {
				return EditActionResultBase.SuccessResult;
			}

			var result = EditActionResultBase.ErrorResult;

			uint trackIndex = uint.MaxValue;
			uint? clipIndex = null;

			if (parameter is EditActionParameterTrackClipIndex) {
				var epcti = parameter as EditActionParameterTrackClipIndex;

				trackIndex = epcti.TrackIndex;
				clipIndex = epcti.ClipIndex;

				if (!clipIndex.HasValue) {
					return result;
				}

				var editCmd = CreateCommand<IDeleteTrackExternEffectCommand>();
				editCmd.SetSequence(GetSequence());
				editCmd.SetEditMode(EditMode);
				editCmd.Position = -1;
				editCmd.TrackIndex = trackIndex;
				editCmd.ClipIndex = clipIndex.Value;

				IList<uint> trackIndexList;
				IList<uint> clipIndexList;
				
				if (SequenceHelper.CreateVirtualTrackClipLists(Sequence, epcti.TrackIndex, clipIndex.Value, out trackIndexList, out clipIndexList)) {
					for (int i = 0; i < trackIndexList.Count; i++) {
						editCmd.AddTrackIndex(trackIndexList[i]);
						editCmd.AddClipIndex(clipIndexList[i]);
					}					
				}				

				result.CanDo = ExecuteCommand(editCmd, actionType == EditActionType.Simulate, testOnly);
			}

			return result;
		}
		////// ext. effect		
		#endregion
	}
}
