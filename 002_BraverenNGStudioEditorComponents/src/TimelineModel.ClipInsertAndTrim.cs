/*
 * Turns timeline edit actions into sequence commands and runs them: inserting dropped clips,
 * picking trim points, trimming, and stepping to the next monitor position. Each handler returns
 * early on Cancel and casts the generic parameter to its own type. It then creates a command with
 * CreateCommand, configures it and passes it to ExecuteCommand, with a flag for whether the action
 * is a Simulate and the testOnly flag. Only when testOnly is false do the handlers change shared
 * UI state such as IsInsertAllowed, IsScrubbing, InsertScrubberTime, IsInsertMode and
 * TimelineEditModes. A real, non-simulated insert clears the insert and scrubbing flags once it
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Components;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.MediaFacility;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Applications.LocalService;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using static Braveren.NGStudio.EditorComponents.ClipEditorComponents.PreviewMediaPlayerModel;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Util.Logging;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel
    {
        #region Timeline
        /// <summary>
        /// Handles dropping or inserting library items onto a track. Items on an effect track go
        /// into an effect clip's mask panel; on other tracks they build one ISequenceInsertCommand
        /// that holds an insert entry per item. Simulate gives live drop feedback, while any other
        /// non-Cancel type performs the insert.
        /// </summary>
        private IEditActionResult DoEditAction_clipInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // Starts as the shared success result; later steps overwrite CanDo or replace the
            // result with an error.
            IEditActionResult result = EditActionResultBase.SuccessResult;

            // Cancel only resets the drop feedback flags, and leaves them untouched on a test-only
            // call.
            if (actionType == EditActionType.Cancel)
            {
                if (testOnly == false)
                {
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
                return result;
            }

            // The parameter must be an EditActionParameterClipInsert, because p is used below
            // without a null check.
            EditActionParameterClipInsert p = parameter as EditActionParameterClipInsert;
            // The drop position is aligned with the frame length before it becomes the command's
            // Position; the raw ToTime is still used for the scrubber.
            MTime dpos = new MTime(p.ToTime).Align((double)VideoFormat.FrameLength);
            ISequenceInsertCommand cmd = this.CreateCommand<ISequenceInsertCommand>();

            // Stays empty unless a drag data object carries an insert hint, so the hint
            // comparisons below only match for drag-and-drop.
            string inserthint = "";
            IList<IDbObject> bin = null;
            IList<ID> idbin = null;
            // A data object can supply both an ID list and a DbObject list at once, and both are
            // processed; a raw list fills only one of them.
            if (p.Data is IDataObject)
            {
                idbin = DataObjectHelper.GetData(p.Data as IDataObject, DragDropFormats.ObjectIdList) as IList<ID>;
                bin = DataObjectHelper.GetData(p.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;
                inserthint = (string)DataObjectHelper.GetData(p.Data as IDataObject, DragDropFormats.InsertClipHint);
            }
            else if (p.Data is IList<IDbObject>)
                bin = p.Data as IList<IDbObject>;
            else if (p.Data is IList<ID>)
                idbin = p.Data as IList<ID>;
            // Without any usable list there is nothing to insert.
            if (bin == null && idbin == null)
                return EditActionResultBase.ErrorResult;

            // Unassigned in and out points mean the whole clip is inserted; the categories default
            // to audio plus video unless source marks override them.
            MTime inpos = MTime.Unassigned;
            MTime outpos = MTime.Unassigned;
            MTime duration = MTime.Unassigned;
            SourceCategories cat = SourceCategories.Audio | SourceCategories.Video;
            // With this hint the marks and source category come from the source monitor through
            // OnGetMarkInMarkOut.
            if (inserthint == "UseSourceMarkInMarkOut")
            {
                MarkInMarkOutStruct markInOut;
                this.OnGetMarkInMarkOut(out markInOut);
                inpos = markInOut.MarkIn;
                outpos = markInOut.MarkOut;
                duration = markInOut.Duration;
                cat = markInOut.SourceCategory;
            }

            ISettings setting = PublicInterface.Get<ISettings>();

            // Starts empty so that the per-item ContainsKey lookups in the loop below work even
            // when no history is read.
            Dictionary<Guid, PreviewClipSettingsInfo> clipHistory = new Dictionary<Guid, PreviewClipSettingsInfo>();
            if (inserthint == "UseLibraryMarkInMarkOut")
            {
                // Loads saved preview mark points keyed by record Guid, with an empty dictionary
                // as the fallback.
                clipHistory = setting.ReadObjectBin<Dictionary<Guid, PreviewClipSettingsInfo>>("MediaEditor", "PreviewClipHistoryD", new Dictionary<Guid, PreviewClipSettingsInfo>());
                // For a single item, an infinite mark in becomes 0 and an infinite mark out
                // becomes the clip's duration. For example, MInfinity and 5s give in 0 and out 5s,
                // and a span of 5s.
                if (bin.Count == 1 && clipHistory.ContainsKey(bin[0].Record.Guid))
                {
                    inpos = clipHistory[bin[0].Record.Guid].MarkIn == MTime.MInfinity ? (MTime)0d : clipHistory[bin[0].Record.Guid].MarkIn;
                    outpos = clipHistory[bin[0].Record.Guid].MarkOut == MTime.PInfinity ? bin[0].Record.Duration : clipHistory[bin[0].Record.Guid].MarkOut;
                }
            }
            // Effect-track branch: the dropped media goes into the object mask panel of the effect
            // clip under the drop time, not into the track itself.
            ITrack track = Sequence.GetTrack(p.ToTrackIndex);
            if (track != null && track.GetTrackType() == TrackType.Effect)
            {
                uint startclip;
                uint endclip;
                MTime pos = new MTime(p.ToTime);
                MTime epos = new MTime(p.ToTime);
                // With equal start and end times, the returned range covers the clip at that
                // point; a range of zero (endclip equal to startclip) means there is no clip
                // there.
                Sequence.GetRange(p.ToTrackIndex, pos, epos, out startclip, out endclip);

                if (testOnly == false)
                    InsertScrubberTime = (double)pos;

                // For example, startclip 3 and endclip 4 give a non-zero difference, so clip 3 is
                // the target.
                result.CanDo = endclip - startclip != 0;

                RecordInsertInfo newInfo = null;
                if (bin != null)
                {
                    // An effect track accepts at most one dropped item.
                    if (bin.Count > 1)
                        return EditActionResultBase.ErrorResult;

                    IDbObject clip = bin[0];
                    if (clip != null)
                    {
                        // Only video and picture assets can fill a mask panel; newInfo stays null
                        // for ID-list drops or a null item.
                        if (clip.Record.AssetType == AssetDbHelper.GetTypeId("Video") || clip.Record.AssetType == AssetDbHelper.GetTypeId("Picture"))
                            newInfo = new RecordInsertInfo(clip.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                        else
                            return EditActionResultBase.ErrorResult;
                    }
                }

                if (result.CanDo)
                {
                    // The target clip must be an effect source with an Object mask type, otherwise
                    // the drop is refused.
                    IBaseClip bClip = track.GetClip(startclip);
                    ISource source = bClip.As<ISource>();
                    IEffectSource effectsource = source == null ? null : source.As<IEffectSource>();
                    if (effectsource == null || effectsource.MaskType != MaskType.Object)
                        return EditActionResultBase.ErrorResult;
                    IEffect effect = effectsource.GetSourceEffect();

                    // An empty panel slot at PanelAssetIndex selects the add command; an occupied
                    // slot selects replace.
                    IMaskPanelSource panelsource = effectsource.GetMaskPanel(MaskEditorModel.PanelAssetIndex);

                    if (testOnly == false)
                    {
                        InsertScrubberTime = p.ToTime;
                        IsInsertMode = (actionType == EditActionType.Simulate);
                        if (p.ForceScrubbing)
                            IsScrubbing = true;
                    }

                    if (panelsource == null)
                    {   // use add logic
                        // The add path needs the effect's operator property for its categories to
                        // act as the mask shape operator.
                        IOperatorProperty opproperty = effect == null ? null : effect.GetProperty(effect.Categories);
                        if (opproperty == null)
                            return EditActionResultBase.ErrorResult;

                        ISequencePanelSourceCommand_Add acmd = this.CreateCommand<ISequencePanelSourceCommand_Add>();
                        acmd.AddInsertInfo(newInfo);
                        acmd.SetFilterSourceID(source.ObjectId);
                        acmd.TrackIndex = p.ToTrackIndex;
                        acmd.ClipIndex = startclip;
                        acmd.SourceIndex = MaskEditorModel.PanelAssetIndex;
                        acmd.MaskShapeOp = opproperty;
                        acmd.PanelSourcePropertyID = EffectGuidParameterIDs.MaskPanelPropertyID;
                        result.CanDo = this.ExecuteCommand(acmd, actionType == EditActionType.Simulate, testOnly);
                    }
                    else
                    {   // use replace logic
                        ISequencePanelSourceCommand_Replace rcmd = this.CreateCommand<ISequencePanelSourceCommand_Replace>();
                        rcmd.AddInsertInfo(newInfo);
                        rcmd.SetFilterSourceID(source.ObjectId);
                        rcmd.SourceIndex = MaskEditorModel.PanelAssetIndex;
                        result.CanDo = this.ExecuteCommand(rcmd, actionType == EditActionType.Simulate, testOnly);
                    }
                }

                // During Simulate the insert indicator follows CanDo; a real action clears it and
                // stops scrubbing whatever the outcome.
                if (testOnly == false)
                {
                    IsInsertAllowed = result.CanDo;
                    if (actionType != EditActionType.Simulate)
                    {
                        IsInsertAllowed = false;
                        IsScrubbing = false;
                    }
                }
                return result;
            }

            // Flags gathered over the dropped items: isaudiovideo gates new-track creation, while
            // isProjectMontageTemplate and isPicture steer format deduction and subcommand
            // handling.
            bool isaudiovideo = false;
            bool isProjectMontageTemplate = false;
            bool isPicture = false;
            if (bin != null)
            {
                IAssetTypeRegistry atr = PublicInterface.Get<IAssetTypeRegistry>();
                if (bin != null && bin.Count == 1 && bin[0].Record.AssetType == atr.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName))
                    isProjectMontageTemplate = true;

                // Only the first item decides isPicture, even when several are dropped.
                if (bin.Count >= 1 && bin[0].Record.AssetType == _pictureAssetType)
                    isPicture = true;

                // When the 3D feature is off, project assets are refused in the loop.
                bool is3Denable = IsFeatureEnabled[PixieFeatureenum.HeroThreeD.ToString()];
                foreach (IDbObject obj in bin)
                {
                    RecordInsertInfo info = null;
                    SceneInsertInfo info2 = null;
                    // Items for which PurchaseMusicItem.Create returns an object whose
                    // IsHttpWebConnection is false are skipped and add nothing.
                    PurchaseMusicItem pItem = PurchaseMusicItem.Create(obj);
                    if (pItem != null && !pItem.IsHttpWebConnection())
                    {
                        continue;
                    }

                    // Any item that is not an Fx asset counts as audio/video for the new-track
                    // decision.
                    if (!Braveren.NGStudio.JohanssonTools.AssetDbHelper.AssetTypeRegistry.IsFxAsset(obj.Record.AssetType))
                        isaudiovideo = true;

                    // A single audio or video item may use the marks set earlier, from the source
                    // monitor or the library history.
                    if (bin.Count == 1 && (obj.Record.AssetType == _audioAssetType || obj.Record.AssetType == _videoAssetType))
                    {  // checking for clip use markin/markout.
                        // A sub-record is inserted as a scene of its super record, addressed by
                        // its SubIdPath converted to uint.
                        if (obj.Record is DbSubRecord && (obj.Record.StatusFlags & DbRecordStatusFlags.IsSubRecord) == DbRecordStatusFlags.IsSubRecord)
                        {
                            DbSubRecord sobj = (DbSubRecord)obj.Record;
                            uint[] ids = new uint[sobj.SubIdPath.Length];
                            for (uint i = 0; i < sobj.SubIdPath.Length; i++)
                            {
                                ids[i] = (uint)sobj.SubIdPath[i];
                            }
                            // Marks are used only for a positive span. For example, in 2s and out
                            // 5s start at 2s with length 3s, and an out point at or before the in
                            // point falls back to the whole scene.
                            if (inpos.IsAssigned && outpos.IsAssigned && outpos - inpos > MTime.Zero)
                                info2 = new SceneInsertInfo(sobj.SuperRecordId, ids, inpos, outpos - inpos);
                            else
                                info2 = new SceneInsertInfo(sobj.SuperRecordId, ids, MTime.Unassigned, MTime.Unassigned);
                        }
                        else if (inpos.IsAssigned && outpos.IsAssigned && outpos - inpos > MTime.Zero)
                        {
                            info = new RecordInsertInfo(obj.Record.Guid, inpos, outpos - inpos);
                        }
                        else
                        {
                            info = new RecordInsertInfo(obj.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                        }
                    }
                    else if (obj.Record.AssetType == _pictureAssetType)
                    {
                        // Stills start at 0 and last the project's default stills duration, or 1
                        // without project settings, aligned with the frame length.
                        MTime dur;
                        if (ProjectSettings != null)
                            dur = new MTime((double)ProjectSettings.DefaultStillsDuration).Align((double)VideoFormat.FrameLength);
                        else
                            dur = new MTime((double)1).Align((double)VideoFormat.FrameLength);
                        info = new RecordInsertInfo(obj.Record.Guid, new MTime((double)0), dur);
                    }
                    else if (obj.Record.AssetType == _titleAssetType &&
                             inserthint == "UseDefaultDuration")
                    {
                        // Titles use a default length only under the UseDefaultDuration hint; the
                        // 3D title effect gets its own default. Without that hint a title falls to
                        // a later branch.
                        MTime dur;
                        if (ProjectSettings != null)
                        {
                            // The title record is expected to be a DbFxRecord; the result of the
                            // as cast is used without a null check.
                            DbFxRecord record = obj.Record as DbFxRecord;
                            if (record.EffectGuid == BraverenStudio.Title3DID)
                            {
                                dur = new MTime((double)ProjectSettings.Default3DTitleDuration).Align((double)VideoFormat.FrameLength);
                            }
                            else
                            {
                                dur = new MTime((double)ProjectSettings.DefaultTitleDuration).Align((double)VideoFormat.FrameLength);
                            }
                        }
                        else
                            dur = new MTime((double)1).Align((double)VideoFormat.FrameLength);
                        info = new RecordInsertInfo(obj.Record.Guid, new MTime((double)0), dur);
                    }
                    else if (obj.Record.AssetType == _dvdProjectType ||
                             obj.Record.AssetType == _dvdMenuType ||
                             obj.Record.AssetType == _movieBundleType ||
                             obj.Record.AssetType == _dvdBundleType ||
                            (is3Denable == false && AssetDbHelper.AssetTypeRegistry.IsProjectAsset(obj.Record.AssetType)))
                    {   // cannot drag in table
                        // Returning here refuses the whole drop, including items already added to
                        // cmd, so nothing is executed.
                        return EditActionResultBase.ErrorResult;
                    }
                    else if (obj.Record.AssetType == _transitionAssetType)
                    {
                       // A transition hands the entire action to the transition handler and
                       // returns its result, ignoring the other items.
                       return DoEditAction_transitionInsert(actionType, p, testOnly);
                    }
                    else if (obj.Record is DbSubRecord && (obj.Record.StatusFlags & DbRecordStatusFlags.IsSubRecord) == DbRecordStatusFlags.IsSubRecord)
                    {
                        DbSubRecord sobj = (DbSubRecord)obj.Record;
                        uint[] ids = new uint[sobj.SubIdPath.Length];
                        for (uint i = 0; i < sobj.SubIdPath.Length;i++ )
                        {
                            ids[i] = (uint)sobj.SubIdPath[i];
                        }
                        info2 = new SceneInsertInfo(sobj.SuperRecordId, ids, MTime.Unassigned, MTime.Unassigned);
                    }
                    else if (inserthint == "UseLibraryMarkInMarkOut")
                    {
                        if (setting != null)
                        {
                            inpos = MTime.Unassigned;
                            outpos = MTime.Unassigned;
                            if (clipHistory.ContainsKey(obj.Record.Guid))
                            {
                                inpos = clipHistory[obj.Record.Guid].MarkIn == MTime.MInfinity ? (MTime)0d : clipHistory[obj.Record.Guid].MarkIn;
                                outpos = clipHistory[obj.Record.Guid].MarkOut == MTime.PInfinity ? obj.Record.Duration : clipHistory[obj.Record.Guid].MarkOut;
                            }
                            if (inpos.IsAssigned && outpos.IsAssigned && outpos - inpos > MTime.Zero)
                            {
                                info = new RecordInsertInfo(obj.Record.Guid, inpos, outpos - inpos);
                            }
                            else if (inpos.IsAssigned && outpos.IsUnassigned)
                            {
                                info = new RecordInsertInfo(obj.Record.Guid, inpos, MTime.Unassigned);
                            }
                            else
                            {
                                info = new RecordInsertInfo(obj.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                            }
                        }
                    }
                    else
                    {
                       info = new RecordInsertInfo(obj.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                    }
                    
                   

                    // At most one of the two infos is set per item, and an item with neither is
                    // skipped.
                    if (info != null)
                        cmd.AddInsertInfo(info);
                    else if (info2 != null)
                        cmd.AddInsertInfo(info2);

                }
            }
            // ID-list items always count as audio/video and all share the in and out points left
            // from the steps above.
            if (idbin != null)
            {
                foreach (ID guid in idbin)
                {
                    isaudiovideo = true;
                    IDInsertInfo info = null;
                    if (inpos.IsAssigned && outpos.IsAssigned && outpos - inpos > MTime.Zero)
                    {
                        info = new IDInsertInfo(guid, inpos, outpos - inpos);
                    }
                    else
                    {
                        info = new IDInsertInfo(guid, MTime.Unassigned, MTime.Unassigned);
                    }
                    
                    cmd.AddInsertInfo(info);
                }
            }
            cmd.SetSequence(GetSequence());
            cmd.Is3DEnable = IsFeatureEnabled[PixieFeatureenum.HeroThreeD.ToString()];
            // Pictures never deduce the format from the first clip. A montage template deduces it
            // only when first-clip settings are on and the sequence has no applied timeline
            // setting.
            if (isProjectMontageTemplate == false)
            {
                if (isPicture)
                    cmd.DeduceFormatFromFirstClip = false;
                else
                    cmd.DeduceFormatFromFirstClip = this.ProjectSettings.IsUseFirstClipSettings;
            }
            else
            {
                if (ProjectSettings.IsUseFirstClipSettings)
                {
                    if (Sequence.IsTimelineSettingApply)
                    {
                        cmd.DeduceFormatFromFirstClip = false;
                    }
                    else
                    {
                        cmd.DeduceFormatFromFirstClip = this.ProjectSettings.IsUseFirstClipSettings;
                    }
                }
                else
                {
                    cmd.DeduceFormatFromFirstClip = false;
                }

            }
            cmd.ReplaceExistingClip = p.Replace;
            cmd.Position = dpos;
            // A new track is created only if it was requested and at least one audio/video item
            // was dropped.
            cmd.InsertNewTrack = p.InsertTrack && isaudiovideo;
            cmd.Categories = cat;
            // A simulation names the track from the count plus one; for example, with 3 tracks the
            // simulation asks for name 4 and the real insert asks for name 3.
            cmd.NewTrackName = this.GetNewTrackName(actionType == EditActionType.Simulate ? Sequence.GetTrackCount() + 1 : Sequence.GetTrackCount());
            cmd.TrackIndex = p.ToTrackIndex;
            // Snapping uses MagneticFrames only when the drop asks for magnetism; a value of 0
            // disables it.
            cmd.SnapFrames = p.UseMagnetic ? MagneticFrames : 0;
            cmd.AutoSnapFirstClip = IsMagneticMode;
            cmd.SetEditMode(EditMode);
            // An explicit default format is set only when the format is not taken from the first
            // clip.
            if (this.ProjectSettings.IsUseFirstClipSettings == false)
            {
                cmd.DefaultFormat = this.ProjectSettings.DefaultVideoFormat;
            }
            // A real drop of a montage template runs as a subcommand; the same applies below when
            // the sequence itself is a montage template clip.
            if (isProjectMontageTemplate == true && actionType != EditActionType.Simulate)
            {
                cmd.IsSubcommand = true;
            }
            // Looks up the sequence's own database record to detect whether it is a montage
            // template.
            IBaseClip bc = Sequence.As<IBaseClip>();
            IDbObject dbc = null;
            if (bc != null)
                dbc = SequenceHelper.GetClipDbObject(bc);
            IAssetTypeRegistry atr1 = PublicInterface.Get<IAssetTypeRegistry>();
            bool isProjMontage = false;
            if(dbc != null && dbc.Record.AssetType == atr1.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName))
            {
                isProjMontage = true;
            }
            if (isProjMontage == true && actionType != EditActionType.Simulate)
            {
                cmd.IsSubcommand = true;
            }
            // The index check skips the protection test for a drop aimed past the last track, for
            // example a new track.
            if (p.ToTrackIndex < Sequence.GetTrackCount())
            {
                // A locked target track replaces the result with a locked-track error.
                if (Sequence.IsTrackProtected(p.ToTrackIndex) == true)
                    result = new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.CLIP_INSERT);
            }
            if (testOnly == false)
            {
                InsertScrubberTime = p.ToTime;
                IsInsertMode = (actionType == EditActionType.Simulate);
                if (p.ForceScrubbing)
                    IsScrubbing = true;
            }

            // The command runs only if the result still allows it.
            if (result.CanDo)
                result.CanDo = this.ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);

            if (testOnly == false)
            {
                IsInsertAllowed = result.CanDo;
                if (actionType != EditActionType.Simulate)
                {
                    IsInsertAllowed = false;
                    IsScrubbing = false;
                }
            }

            // After a real insert into a montage template sequence, a reset-number-state command
            // is run for real in overwrite mode, and its outcome replaces CanDo.
            if (isProjMontage == true && actionType != EditActionType.Simulate)
            {
                     IReSetNumberStateCommand inSetResetCommand = this.CreateCommand<IReSetNumberStateCommand>();
                     inSetResetCommand.SetSequence(this.GetSequence());
                     inSetResetCommand.SetEditMode(SequenceEditMode.Overwrite);
                    if (isProjectMontageTemplate == true)
                    {
                        inSetResetCommand.IsSubCommand = true;
                    }

                result.CanDo = this.ExecuteCommand(inSetResetCommand, false, false);

            }
            if (isProjectMontageTemplate == true && actionType != EditActionType.Simulate)
            {
                // A real drop of a montage template also runs the split-screen format step at the
                // drop position, and its return value becomes CanDo.
                result.CanDo = AsyncSplitScreenVideoFormat(p.ToTrackIndex, p.ToTime, false);

            }

            // Seek notification is raised only for real actions that request it.
            if (actionType != EditActionType.Simulate && p.RequireSeek == true)
                OnPropertyChanged("RequireSeek");

            return result;
        }

        /// <summary>
        /// Selects a trim point on a track. Effect tracks accept the action without doing anything.
        /// The selection type comes from the parameter first, then from the modifier keys: Ctrl
        /// gives AddPoint, Ctrl with Shift gives Toggle, and Shift alone gives Lock.
        /// </summary>
        private IEditActionResult DoEditAction_setTrimPoint(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }


            // Starts from the error result; CanDo is overwritten by the command outcome below.
            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterSetTrimPoint p = parameter as EditActionParameterSetTrimPoint;
            // The bounds check keeps GetTrack from being called with an index past the end.
            if (p.TrackIndex < Sequence.GetTrackCount())
            {
                ITrack track = Sequence.GetTrack(p.TrackIndex);
                if (track != null && track.GetTrackType() == TrackType.Effect)
                    return EditActionResultBase.SuccessResult;
            }
            ISequenceSetTrimPointCommand dcmd = this.CreateCommand<ISequenceSetTrimPointCommand>();
            dcmd.TrackIndex = p.TrackIndex;
            dcmd.Position = new MTime(p.Time);
            dcmd.Cycle = false;
            dcmd.bFade = p.FadeArea;
            dcmd.bBoth = p.Both;
            dcmd.SetEditMode(this.EditMode);
            dcmd.SetSequence(this.GetSequence());
            TrimSelectType trimType = TrimSelectType.Default;
            if (p.SelectType != null)
            {
                trimType = (TrimSelectType)p.SelectType;
            }
            else if(this.KeyboardModeControl == true)
            {
                trimType = this.KeyboardModeShift == false ? TrimSelectType.AddPoint : TrimSelectType.Toggle;
            }
            else if (this.KeyboardModeShift == true)
            {
                trimType = TrimSelectType.Lock;
            }
            dcmd.SelectType = trimType;

            if (testOnly == false)
            {
                TimelineEditModes = TimelineEditModes.SelectingRippleInTrimPoint;
            }
            bool is3Dtrimenabled = IsFeatureEnabled[PixieFeatureenum.TrimTool3D.ToString()];
            // Without the 3D trim tool, a track that already has a trim point forces Default, so
            // modifier keys cannot add or toggle further points.
            if (is3Dtrimenabled == false)
            {
                // Unlike the check above, this track lookup is not bounded by the track count.
                ITrack trimmerTrack = Sequence.GetTrack(p.TrackIndex);
                IList<KeyValuePair<double, bool>> trimeList = GetTrimPoints(trimmerTrack);
                if (trimeList.Count >= 1)
                {
                    dcmd.SelectType = TrimSelectType.Default;
                }
            }
            result.CanDo = this.ExecuteCommand(dcmd, actionType == EditActionType.Simulate, testOnly);
            return result;
        }

        /// <summary>
        /// Moves the current trim to a new time. Optional parameter fields override the command
        /// only when present, and magnetism is on unless MagneticOff is set.
        /// </summary>
        private IEditActionResult DoEditAction_clipTrim(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }


            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterTrim p = parameter as EditActionParameterTrim;
            ISequenceTrimCommand dcmd = this.CreateCommand<ISequenceTrimCommand>();
            // The trim time is aligned with the frame length.
            MTime newTime = new MTime(p.Time).Align((double)VideoFormat.FrameLength);
            if (testOnly == false)
            {
                // The Trimming mode is set even for a Simulate, but never on a test-only call.
                TimelineEditModes = TimelineEditModes.Trimming;
            }
            dcmd.TrimTime = newTime;
            if (p.FadeArea != null)
                dcmd.bFade = (bool)p.FadeArea;
            if (p.FocusTime != null)
                dcmd.TrimFocus = new MTime((double)p.FocusTime);
            if (p.TrackIndex != null)
                dcmd.TrackIndex = (uint)p.TrackIndex;
            dcmd.bAdjustTran = p.AdjustTran;
            dcmd.SetEditMode(this.EditMode);
            dcmd.SetSequence(this.GetSequence());
            dcmd.SnapFrames = p.MagneticOff ? 0 : MagneticFrames;
            result.CanDo = this.ExecuteCommand(dcmd, actionType == EditActionType.Simulate, testOnly);
            return result;
        }

        /// <summary>
        /// Steps the trim to the next monitor position: true moves forward (+1) and false moves
        /// backward (-1).
        /// </summary>
        private IEditActionResult DoEditAction_clipTrimNextMonitorPosition(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            if (actionType == EditActionType.Cancel)
            {
                return EditActionResultBase.SuccessResult;
            }


            IEditActionResult result = EditActionResultBase.ErrorResult;
            EditActionParameterBool p = parameter as EditActionParameterBool;
            ISequenceNextMonitorPositionCommand cmd = this.CreateCommand<ISequenceNextMonitorPositionCommand>();
            cmd.direction = p.Value ? 1 : -1;
            cmd.SetEditMode(EditMode);
            cmd.SetSequence(GetSequence());
            result.CanDo = this.ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return result;
        }

        #endregion
    }
}
