/*
 * Turns a marked insert (timeline marks and source marks held in an EditActionParameterMarkInsert)
 * into sequence commands. MarkClipInsert_Equal builds and runs one ISequenceInsertCommand from the
 * dragged database objects. The _LongTl and _LongSource paths either reshape the marks and hand
 * them to MarkClipInsert_Equal, or chain an insert, optional ripples and a speed command. In that
 * chain, Document.Refresh runs between steps before the next step reads the sequence. These paths
 * rewrite fields of para in place, so the caller sees the changed marks afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.VideoEngine;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  /// <summary>
  /// ViewModel of a Movie/TV editor.
  /// </summary>
  public partial class TimelineModel : SequenceModel,
      ITimelineModel,
      IVolumeOperator,
      IResolutionSettings
  {
    #region (+) Mounting ...

    /// <summary>
    /// Reads the dragged IDbObject list from param.Data and returns ErrorResult if none is found.
    /// It adds one insert info per usable item, sets format, position and track options, then
    /// executes the command. When the caller passes a Simulate action, the command is only
    /// simulated.
    /// </summary>
    private IEditActionResult MarkClipInsert_Equal(EditActionType actionType, EditActionParameterClipInsert param, bool testOnly, EditActionParameterMarkInsert para, bool subCommand = false)
    {
      IEditActionResult retV = EditActionResultBase.SuccessResult;
      // Stays null when param.Data is not an IDataObject or carries no DbObjectList, which leads
      // to the early error return below.
      IList<IDbObject> data = null;      
      if (param.Data is IDataObject)
      {
        data = DataObjectHelper.GetData(param.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;
      }

      if (data == null)
      {
        return EditActionResultBase.ErrorResult;
      }

      bool bMonTag = false;
      bool bPicture = false;

      IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
      // Montage template handling applies only to a drop of exactly one item; an item of that type
      // among several is treated as an ordinary clip.
      if (data.Count == 1 && data[0].Record.AssetType == assetTypeRegistry.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName))
      {
        bMonTag = true;
      }
      // Only the first item is checked. If it is a picture, format deduction is turned off below
      // even when later items are video.
      if (data.Count >= 1 && data[0].Record.AssetType == _pictureAssetType)
      {
        bPicture = true;
      }

      ISequenceInsertCommand command = CreateCommand<ISequenceInsertCommand>();

      double frameLength = (double)this.VideoFormat.FrameLength;
      bool bIsRouterAudio = IsFeatureEnabled[PixieFeatureenum.InstantRouter.ToString()];
      foreach (IDbObject item in data)
      {
        RecordInsertInfo RII = null;
        SceneInsertInfo SII = null;
        var purchasedMusicItem = PurchaseMusicItem.Create(item);

        // A purchased music item is inserted only when it reports an HTTP web connection. Other
        // items, for which Create returns null, always pass.
        if (purchasedMusicItem == null || purchasedMusicItem.IsHttpWebConnection())
        {
          if (item.Record is DbSubRecord && (item.Record.StatusFlags & DbRecordStatusFlags.OfflineSubclip) == DbRecordStatusFlags.OfflineSubclip)
          {
            DbSubRecord RecordItem = (DbSubRecord)item.Record;
            // The sub-id path is copied element by element into a uint array for SceneInsertInfo.
            uint[] SubRecordPath = new uint[RecordItem.SubIdPath.Length];
            for (uint u = 0; u < RecordItem.SubIdPath.Length; ++u)
              SubRecordPath[u] = (uint)RecordItem.SubIdPath[u];
            // Duration is the source mark span. For example, SourceIn 2 and SourceOut 6 give an in
            // point of 2 and a length of 4.
            SII = new SceneInsertInfo(RecordItem.SuperRecordId, SubRecordPath, (MTime)para.SourceIn, (MTime)(para.SourceOut - para.SourceIn));
          }
          else if (data.Count == 1)
          {
            // With a single item, the source marks define the inserted range.
            RII = new RecordInsertInfo(item.Record.Guid, (MTime)para.SourceIn, (MTime)(para.SourceOut - para.SourceIn));
          }
          else
          {
            // With several items, the marks cannot apply to each of them, so in and length are
            // left Unassigned.
            RII = new RecordInsertInfo(item.Record.Guid, MTime.Unassigned, MTime.Unassigned);
          }

          if (RII != null)
          {
            command.AddInsertInfo(RII);
          }
          else if (SII != null)
          {
            command.AddInsertInfo(SII);
          }
        }
      }
      command.SetSequence(GetSequence());
      command.Is3DEnable = IsFeatureEnabled[PixieFeatureenum.R_3D_Editing.ToString()];
      // Pictures never deduce the format from the first clip. A montage template deduces it only
      // when the project uses first-clip settings and the sequence has no timeline setting
      // applied. Other clips follow the project setting.
      if (!bMonTag)
      {
        if (bPicture)
        {
          command.DeduceFormatFromFirstClip = false;
        }
        else
        {
          command.DeduceFormatFromFirstClip = ProjectSettings.IsUseFirstClipSettings;
        }
      }
      else if (!ProjectSettings.IsUseFirstClipSettings)
      {
        command.DeduceFormatFromFirstClip = false;
      }
      else
      {
        if (Sequence.IsTimelineSettingApply)
        {
          command.DeduceFormatFromFirstClip = false;
        }
        else
        {
          command.DeduceFormatFromFirstClip = ProjectSettings.IsUseFirstClipSettings;
        }
      }
      command.ReplaceExistingClip = false;
      if (this.EditMode == SequenceEditMode.Slip ||
        this.EditMode == SequenceEditMode.Slide)
      {
        // In Slip and Slide modes the clip is always placed at the timeline mark-in. Otherwise
        // IsAlignIn chooses mark-in or mark-out, and the position is snapped to the frame grid.
        command.Position = new MTime(para.InsertIn).Align(frameLength);
      }
      else
      {
        command.Position = new MTime(para.IsAlignIn ? para.InsertIn : para.InsertOut).Align(frameLength);
      }
      command.InsertNewTrack = false;
      command.Categories = para.SourceCategory;
      command.NewTrackName = String.Empty;
      command.TrackIndex = param.ToTrackIndex;
      // Magnetic snapping uses MagneticFrames; zero disables it.
      command.SnapFrames = param.UseMagnetic ? MagneticFrames : 0;
      command.AutoSnapFirstClip = false;
      command.SetEditMode(para.EditMode);
      // An explicit default format is supplied only when the project does not take its format from
      // the first clip.
      if (!ProjectSettings.IsUseFirstClipSettings)
      {
        command.DefaultFormat = ProjectSettings.DefaultVideoFormat;
      }
      // For a montage template outside simulation, the insert is forced to run as a subcommand,
      // since a split-screen format step follows it.
      if (bMonTag && actionType != EditActionType.Simulate)
      {
        subCommand = true;
      }
      command.IsSubcommand = subCommand;
      retV.CanDo = this.ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);

      if (bMonTag && actionType != EditActionType.Simulate)
      {
        // This replaces CanDo from the insert with the result of the split-screen format call.
        retV.CanDo = this.AsyncSplitScreenVideoFormat(param.ToTrackIndex, param.ToTime, false);
      }
      return retV;
    }

    /// <summary>
    /// Handles a timeline mark that differs in length from the source mark. The Slow option fills
    /// the timeline span by slowing the clip. AlignIn and AlignOut instead recompute one end of the
    /// marks and insert at normal speed.
    /// </summary>
    private IEditActionResult MarkClipInsert_LongTl(EditActionType actionType, EditActionParameterClipInsert param, bool testOnly, EditActionParameterMarkInsert para)
    {
      IEditActionResult retV = EditActionResultBase.SuccessResult;
      MarkInsertOptions options = new MarkInsertOptions();
      options.InitialLongTl(para, param);
      if (param.IsKeepSpeed)
      {
        // The option dialog appears only under IsKeepSpeed, and only when the enabled options are
        // not exactly AlignIn alone or AlignOut alone with no sub-options. Cancelling the dialog
        // returns ErrorResult.
        if (!((options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignIn) != 0 && (options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignOut) == 0 && (options.EnabledSubOptions == MarkInsertOptionsAlignSubOptionsEnum.None)))
        {
          if (!((options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignOut) != 0 && (options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignIn) == 0 && options.EnabledSubOptions == MarkInsertOptionsAlignSubOptionsEnum.None))
          {
            if (!options.ShowWindow())
            {
              return EditActionResultBase.ErrorResult;
            }
          }
        }
      }
      // The chosen option is stored on the model before any branch runs.
      this.InsertAlignOption = options.AlignOption;
      if ((options.AlignOption & MarkInsertOptionsEnum.Slow) != 0)
      {
        // First, a normal insert as a subcommand, using the source marks as given.
        if (!this.MarkClipInsert_Equal(actionType, param, testOnly, para, subCommand: true).CanDo)
        {
          return EditActionResultBase.ErrorResult;
        }

        // Refresh document
        this.Document.Refresh();

        // TL mark <length>, to calculate source mark
        MTime originLength = new MTime(para.InsertOut - para.InsertIn);

        if (this.EditMode == SequenceEditMode.Normal || this.EditMode == SequenceEditMode.Ripple)
        {
          // TL Mark to the length new tl, Ripple Sequence
          para.InsertOut = (double)((MTime)para.InsertIn + originLength - (MTime)(para.SourceOut - para.SourceIn));
          para.EditMode = SequenceEditMode.Ripple;
          SliceAndRippleSequence(actionType, para, testOnly);

          // Refresh document
          this.Document.Refresh();
          // 3-point Clip Insert With EditMode::Slip
          para.EditMode = SequenceEditMode.Slip;
          // Second insert in Slip mode, which places the clip at InsertIn.
          if (!this.MarkClipInsert_Equal(actionType, param, testOnly, para, subCommand: true).CanDo)
          {
            return EditActionResultBase.ErrorResult;
          }
          this.Document.Refresh();

          // In Normal mode, every other track is rippled with the same marks so that the tracks
          // stay in sync. The target track index is restored after the loop.
          if (this.EditMode == SequenceEditMode.Normal)
          {
            // All track, Ripple Sequence
            uint originalTrackIndex = para.param.ToTrackIndex;
            para.EditMode = SequenceEditMode.Ripple;
            for (uint i = 0; i < this.Sequence.GetTrackCount(); ++i)
            {
              if (i != originalTrackIndex)
              {
                para.param.ToTrackIndex = i;
                this.SliceAndRippleSequence(actionType, para, testOnly);
              }
            }
            para.param.ToTrackIndex = originalTrackIndex;
          }
        }
        // Get clip index
        uint headClipIndex;
        uint tailClipIndex;
        // The clip that now starts at InsertIn on the target track is taken as the clip whose
        // speed is changed.
        this.Sequence.GetRange(param.ToTrackIndex, (MTime)para.InsertIn, (MTime)para.InsertIn, out headClipIndex, out tailClipIndex);

        // Change speed to change out point
        List<SpeedSetCommandBase> commandList = new List<SpeedSetCommandBase>();
        SpeedSetCommandSpeedTypesSet commandSpeedTypesSet = new SpeedSetCommandSpeedTypesSet();
        commandSpeedTypesSet.value = SpeedTypes.SlowMotion;
        commandList.Add(commandSpeedTypesSet);
        SpeedSetCommandDoubleSet commandDoubleSet = new SpeedSetCommandDoubleSet();
        commandDoubleSet.Type = SpeedDoubleSetType.SourceOutRelative;
        // The source-out moves by the timeline length minus the source length, snapped to the
        // frame grid. With the numbers above, it moves by 10 − 4 = 6.
        commandDoubleSet.value = (double)new MTime((double)(originLength - (MTime)(para.SourceOut - para.SourceIn))).Align(this.FrameLength);
        commandList.Add(commandDoubleSet);

        ISequenceSpeedCommand changeSpeedCommand = CreateCommand<ISequenceSpeedCommand>();
        changeSpeedCommand.TrackIndex = param.ToTrackIndex;
        changeSpeedCommand.ClipIndex = headClipIndex;
        changeSpeedCommand.CommandList = commandList;

        // Position and duration are zero because the clip is addressed by TrackIndex and
        // ClipIndex.
        changeSpeedCommand.Duration = MTime.Zero;
        changeSpeedCommand.Position = MTime.Zero;
        changeSpeedCommand.SetSequence(this.GetSequence());
        changeSpeedCommand.SetEditMode(this.EditMode);
        changeSpeedCommand.FrameLength = (MTime)this.FrameLength;
        changeSpeedCommand.IsSubcommand = false;

        // The result of the speed command is what the Slow path reports.
        retV.CanDo = this.ExecuteCommand(changeSpeedCommand, actionType == EditActionType.Simulate, testOnly);
      }
      else
      {
        if ((options.AlignOption & MarkInsertOptionsEnum.AlignIn) != 0)
        {
          if (options.SubOption == MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceOut)
          {
            // IgnoreSourceOut stretches the source to the timeline length, capped at the source
            // duration. For example, SourceIn 2, timeline marks 0–10 and duration 8 give min(8,
            // 12) = 8.
            para.SourceOut = Math.Min(para.SourceDuration, para.SourceIn + para.InsertOut - para.InsertIn);
          }
          // The timeline out then follows the source span. Continuing the example, InsertOut = 0 +
          // 8 − 2 = 6.
          para.InsertOut = para.InsertIn + para.SourceOut - para.SourceIn;
          return MarkClipInsert_Equal(actionType, param, testOnly, para);
        }
        else if ((options.AlignOption & MarkInsertOptionsEnum.AlignOut) != 0)
        {
          // This makes MarkClipInsert_Equal position the clip at InsertOut rather than InsertIn,
          // outside Slip and Slide modes.
          para.IsAlignIn = false;
          if (options.SubOption == MarkInsertOptionsAlignSubOptionsEnum.IgnoreSourceIn)
          {
            // IgnoreSourceIn extends the source backwards to the timeline length, floored at zero.
            para.SourceIn = Math.Max(0, para.SourceOut - (para.InsertOut - para.InsertIn));
          }
          para.InsertIn = para.InsertOut - (para.SourceOut - para.SourceIn);
          return MarkClipInsert_Equal(actionType, param, testOnly, para);
        }
      }
      // Reached after the Slow path, or with success when the chosen option sets none of Slow,
      // AlignIn or AlignOut, in which case nothing is inserted.
      return retV;
    }

    /// <summary>
    /// Movie TL mark with slow source mark
    /// </summary>
    private IEditActionResult MarkClipInsert_LongSource(EditActionType actionType, EditActionParameterClipInsert param, bool testOnly, EditActionParameterMarkInsert para)
    {
      // The prompting rules match the _LongTl path. Increase inserts a source span trimmed to the
      // timeline length, then applies slow motion with the original source marks. The align
      // options trim either the source or the timeline marks before a plain insert.
      IEditActionResult retV = EditActionResultBase.SuccessResult;
      MarkInsertOptions options = new MarkInsertOptions();
      options.InitialLongSource(para, param);
      if (param.IsKeepSpeed)
      {
        if (!((options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignIn) != 0 && (options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignOut) == 0 && (options.EnabledSubOptions == MarkInsertOptionsAlignSubOptionsEnum.None)))
        {
          if (!((options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignOut) != 0 && (options.EnalbedAlignOption & MarkInsertOptionsEnum.AlignIn) == 0 && options.EnabledSubOptions == MarkInsertOptionsAlignSubOptionsEnum.None))
          {
            if (!options.ShowWindow())
            {
              return EditActionResultBase.ErrorResult;
            }
          }
        }
      }
      if ((options.AlignOption & MarkInsertOptionsEnum.Increase) != 0)
      {
        double originSourceIn = para.SourceIn, originSourceOut = para.SourceOut;
        // For example, timeline marks 0–4 and source marks 2–10 give SourceOut = 2 + 4 = 6. The
        // original marks 2 and 10 are kept for the speed command, while para keeps the trimmed
        // value.
        para.SourceOut = para.SourceIn + (para.InsertOut - para.InsertIn);
        if (!this.MarkClipInsert_Equal(actionType, param, testOnly, para).CanDo)
        {
          return EditActionResultBase.ErrorResult;
        }

        // Refresh document
        this.Document.Refresh();

        uint headClipIndex;
        uint tailClipIndex;
        // Finds the clip just inserted at InsertIn on the target track.
        this.Sequence.GetRange(param.ToTrackIndex, (MTime)para.InsertIn, (MTime)para.InsertIn, out headClipIndex, out tailClipIndex);
        // Change speed to change out point
        List<SpeedSetCommandBase> commandList = new List<SpeedSetCommandBase>();
        SpeedSetCommandSpeedTypesSet commandSpeedTypesSet = new SpeedSetCommandSpeedTypesSet();
        commandSpeedTypesSet.value = SpeedTypes.SlowMotion;
        commandList.Add(commandSpeedTypesSet);
        SpeedSetCommandOrigionMarkSet commandFrameRange = new SpeedSetCommandOrigionMarkSet();
        commandFrameRange.MarkIn = (double)new MTime(originSourceIn).Align(this.FrameLength);
        // The original source marks are passed on, snapped to the frame grid.
        commandFrameRange.MarkOut = (double)new MTime(originSourceOut).Align(this.FrameLength);
        commandList.Add(commandFrameRange);

        ISequenceSpeedCommand changeSpeedCommand = CreateCommand<ISequenceSpeedCommand>();
        changeSpeedCommand.TrackIndex = param.ToTrackIndex;
        changeSpeedCommand.ClipIndex = headClipIndex;
        changeSpeedCommand.CommandList = commandList;

        changeSpeedCommand.Duration = MTime.Zero;
        changeSpeedCommand.Position = MTime.Zero;
        changeSpeedCommand.SetSequence(this.GetSequence());
        changeSpeedCommand.SetEditMode(this.EditMode);
        changeSpeedCommand.FrameLength = (MTime)this.FrameLength;
        changeSpeedCommand.IsSubcommand = false;

        retV.CanDo = this.ExecuteCommand(changeSpeedCommand, actionType == EditActionType.Simulate, testOnly);
      }
      else
      {
        if ((options.AlignOption & MarkInsertOptionsEnum.AlignIn) != 0)
        {
          // SourceInTrimSourceClip shortens the source to the timeline length from its in point.
          // Otherwise, the timeline out is moved to fit the full source span.
          if (options.SubOption == MarkInsertOptionsAlignSubOptionsEnum.SourceInTrimSourceClip)
          {
            para.SourceOut = para.SourceIn + (para.InsertOut - para.InsertIn);
          }
          else
          {
            para.InsertOut = para.InsertIn + para.SourceOut - para.SourceIn;
          }
          return MarkClipInsert_Equal(actionType, param, testOnly, para);
        }
        else if ((options.AlignOption & MarkInsertOptionsEnum.AlignOut) != 0)
        {
          if (options.SubOption == MarkInsertOptionsAlignSubOptionsEnum.SourceOutTrimSourceClip)
          {
            // SourceOutTrimSourceClip shortens the source from its out point, keeping SourceOut
            // fixed.
            para.SourceIn = para.SourceOut - (para.InsertOut - para.InsertIn);
          }
          // The timeline in is recomputed so that the clip ends at InsertOut.
          para.InsertIn = para.InsertOut - (para.SourceOut - para.SourceIn);
          return MarkClipInsert_Equal(actionType, param, testOnly, para);
        }
      }
      // Success is returned when the options select neither Increase nor an alignment, and no
      // command runs in that case.
      return retV;
    }

    #endregion
  }
}
