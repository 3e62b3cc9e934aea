/*
 * Handles a clip-insert edit action on the timeline. A Cancel action only clears the insert,
 * allowed and scrubbing flags. Any other action turns the parameter's data into insert infos on a
 * sequence stuff-insert command: the data can be a data object, a list of database objects, or a
 * list of IDs. It then configures that command from the parameter, the feature switches and the
 * project settings, and runs it as a simulation or as a real edit. Database objects are sorted by
 * asset type into record or scene insert infos. Some types reject the whole action, and
 * transitions are handed to DoEditAction_transitionInsert. A single montage-template drop also
 * gets document version protection and a split-screen format step.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.VideoEngine;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.EventSystem;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Main view model for a movie timeline.
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel, IModel, IEditActions, ICommandSequenceHolder, INestedObjectEditorHost, IStuffInsert, IVolumeOperator, INotifyPropertyChanged, IResolutionSettings
    {
        #region Private methods

        /// <summary>
        /// Calls the specified StuffInsert action.
        /// </summary>
        /// <param name="actionType">The action type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="testOnly">Whether the action is only tested.</param>
        /// <returns>The result of the operation.</returns>
        private IEditActionResult DoEditAction_stuffInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // Starts as the shared success result. A locked target track can replace it with an
            // error, and its CanDo is overwritten near the end.
            IEditActionResult retVal = EditActionResultBase.SuccessResult;
            // Cancel needs no insert parameter. A test-only cancel leaves all state untouched but
            // still reports success.
            if (actionType == EditActionType.Cancel)
            {
                if (!testOnly)
                {
                    this.IsInsertMode = false;

                    this.IsInsertAllowed = false;

                    this.IsScrubbing = false;
                }

                return retVal;
            }

            // Every other action type reads ToTime, Data and the insert flags from this
            // clip-insert parameter.
            EditActionParameterClipInsert insertParam = parameter as EditActionParameterClipInsert;

            double FrameLength = (double)this.VideoFormat.FrameLength;

            // The insert position is aligned to the video format's frame length, so a drop time
            // that falls between frames lands on a frame boundary.
            MTime mTime = new MTime(insertParam.ToTime).Align(FrameLength);

            ISequenceStuffInsertCommand command = CreateCommand<ISequenceStuffInsertCommand>();

            // An empty hint matches neither of the special hints compared below. Only the
            // data-object branch can set it.
            string InsertClipHint = "";

            IList<IDbObject> dbObjects = null;

            IList<Braveren.PinnacleServices.ID> fxIds = null;

            // A data object can carry IDs, database objects and a hint together. A plain list
            // supplies just one kind and no hint.
            if (insertParam.Data is IDataObject)
            {
                fxIds = DataObjectHelper.GetData(insertParam.Data as IDataObject, DragDropFormats.ObjectIdList) as IList<ID>;

                dbObjects = DataObjectHelper.GetData(insertParam.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;

                InsertClipHint = (string)DataObjectHelper.GetData(insertParam.Data as IDataObject, DragDropFormats.InsertClipHint);
            }
            else if (insertParam.Data is IList<IDbObject>)
            {
                dbObjects = insertParam.Data as IList<IDbObject>;
            }
            else if (insertParam.Data is IList<ID>)
            {
                fxIds = insertParam.Data as IList<ID>;
            }

            // The action fails before the command is configured if no shape matched, or if the
            // data object held neither list.
            if ((null == dbObjects) && (null == fxIds))
            {
                return EditActionResultBase.ErrorResult;
            }

            MTime MarkIn = MTime.Unassigned;

            MTime MarkOut = MTime.Unassigned;

            MTime Duration = MTime.Unassigned;

            SourceCategories src_category = SourceCategories.Both;

            // Source mark-in, mark-out and category are read only for this hint. Otherwise the
            // marks stay unassigned and the category stays Both.
            if (InsertClipHint == "UseSourceMarkInMarkOut")
            {
                MarkInMarkOutStruct source_mimo;

                OnGetMarkInMarkOut(out source_mimo);

                MarkIn = source_mimo.MarkIn;

                MarkOut = source_mimo.MarkOut;

                Duration = source_mimo.Duration;

                src_category = source_mimo.SourceCategory;
            }

            // containVideoOrFx limits new-track creation, putInMonTemp marks a single
            // montage-template drop, and sceneFromSatis marks a list whose first object is a
            // picture.
            bool containVideoOrFx = false;

            bool putInMonTemp = false;

            bool sceneFromSatis = false;

            if (dbObjects != null)
            {

                IAssetTypeRegistry registry = PublicInterface.Get<IAssetTypeRegistry>();

                // A drop counts as a montage template only when it holds exactly one object.
                if ((dbObjects != null) && (dbObjects.Count == 1) && (dbObjects[0].Record.AssetType == registry.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName)))
                {
                    putInMonTemp = true;
                }

                // Only the first object is checked, so a mixed list that begins with a picture
                // still sets this flag.
                if ((dbObjects.Count >= 1) && dbObjects[0].Record.AssetType == _pictureAssetType)
                {
                    sceneFromSatis = true;
                }

                // Read once. When this feature is off, project assets make the action fail below.
                bool musicPurchaseEnabled = IsFeatureEnabled[PixieFeatureenum.MusicPurchaseEnabled.ToString()];

                foreach (IDbObject dbObject in dbObjects)
                {
                    RecordInsertInfo ri = null;

                    SceneInsertInfo si = null;

                    // An item is skipped and adds no insert info when Create returns an item that
                    // reports no HTTP web connection.
                    PurchaseMusicItem purchaseItem = PurchaseMusicItem.Create(dbObject);

                    if ((purchaseItem == null || purchaseItem.IsHttpWebConnection()))
                    {
                        // Any asset that is not an effect makes a new track eligible.
                        if (!AssetDbHelper.AssetTypeRegistry.IsFxAsset(dbObject.Record.AssetType))
                        {
                            containVideoOrFx = true;
                        }

                        // Multi-object drops and single objects that are neither audio nor video
                        // get per-type defaults. A single audio or video object falls through to
                        // the mark-based branches below.
                        if (dbObjects.Count > 1 || (dbObject.Record.AssetType != _audioAssetType && dbObject.Record.AssetType != _videoAssetType))
                        {

                            if (dbObject.Record.AssetType == _pictureAssetType)
                            {
                                // A still starts at zero and lasts DefaultStillsDuration, or one
                                // unit without project settings, aligned to the frame length.
                                MTime stillDuration = ((null != ProjectSettings) ? new Braveren.PinnacleServices.MTime(ProjectSettings.DefaultStillsDuration) : new Braveren.PinnacleServices.MTime((double)1)).Align(FrameLength);

                                ri = new RecordInsertInfo(dbObject.Record.Guid, new MTime(0d), stillDuration);
                            }
                            else if ((dbObject.Record.AssetType == _titleAssetType) && (InsertClipHint == "UseDefaultDuration"))
                            {
                                // With the default-duration hint, a 3D title uses
                                // Default3DTitleDuration and every other title uses
                                // DefaultTitleDuration. Both are aligned to frames.
                                MTime default_duration = ((null != ProjectSettings) ?
                                    new Braveren.PinnacleServices.MTime(
                                        ((dbObject.Record as DbFxRecord).EffectGuid == BraverenStudio.Title3DID) ? ProjectSettings.Default3DTitleDuration : ProjectSettings.DefaultTitleDuration)
                                    :
                                    new Braveren.PinnacleServices.MTime((double)1)).Align(FrameLength);

                                ri = new RecordInsertInfo(dbObject.Record.Guid, new MTime(0d), default_duration);
                            }
                            else if ((dbObject.Record.AssetType == _dvdProjectType) || (dbObject.Record.AssetType == _dvdMenuType) || (dbObject.Record.AssetType == _movieBundleType) || (dbObject.Record.AssetType == _dvdBundleType)
                                || (!musicPurchaseEnabled && AssetDbHelper.AssetTypeRegistry.IsProjectAsset(dbObject.Record.AssetType)))
                            {
                                // These types abort the whole action even if earlier objects
                                // already added infos, so the command is never executed.
                                return EditActionResultBase.ErrorResult;
                            }
                            else if (dbObject.Record.AssetType == _transitionAssetType)
                            {
                                // A transition hands the entire action, with the same parameter,
                                // to the transition insert path. Any other objects in the list are
                                // ignored.
                                return DoEditAction_transitionInsert(actionType, insertParam, testOnly);
                            }
                            else if ((dbObject.Record is DbSubRecord) && (((dbObject.Record.StatusFlags & DbRecordStatusFlags.DBS_Scene) == DbRecordStatusFlags.DBS_Scene)))
                            {
                                // A scene sub-record is identified by its super record and a
                                // copied sub-ID path. Its range is left unassigned for the command
                                // to resolve.
                                DbSubRecord subRecord = ((DbSubRecord)dbObject.Record);
                                uint[] subIdPath = new uint[subRecord.SubIdPath.Length];
                                for (uint i = 0; i < subRecord.SubIdPath.Length; ++i)
                                {
                                    subIdPath[i] = (uint)subRecord.SubIdPath[i];
                                }
                                si = new SceneInsertInfo(subRecord.SuperRecordId, subIdPath, MTime.Unassigned, MTime.Unassigned);

                            }
                            else
                            {
                                // Remaining types insert with unassigned start and length.
                                ri = new RecordInsertInfo(dbObject.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                            }
                        }
                        else if ((dbObject.Record is DbSubRecord) && (((dbObject.Record.StatusFlags & DbRecordStatusFlags.DBS_Scene) == DbRecordStatusFlags.DBS_Scene)))
                        {
                            DbSubRecord subRecord = ((DbSubRecord)dbObject.Record);
                            uint[] subIdPath = new uint[subRecord.SubIdPath.Length];
                            for (uint i = 0; i < subRecord.SubIdPath.Length; ++i)
                            {
                                subIdPath[i] = (uint)subRecord.SubIdPath[i];
                            }
                            // The marks are used only when both are assigned and out lies after
                            // in. For example, in 2 and out 5 give start 2 and length 3, while
                            // equal marks fall back to unassigned.
                            if ((MarkIn.IsAssigned && MarkOut.IsAssigned) && ((MarkOut - MarkIn) > (MTime)0d))
                            {
                                si = new SceneInsertInfo(subRecord.SuperRecordId, subIdPath, MarkIn, MarkOut - MarkIn);
                            }
                            else
                            {
                                si = new SceneInsertInfo(subRecord.SuperRecordId, subIdPath, MTime.Unassigned, MTime.Unassigned);
                            }

                        }
                        else if ((MarkIn.IsAssigned && MarkOut.IsAssigned) && ((MarkOut - MarkIn) > (MTime)0d))
                        {
                            ri = new RecordInsertInfo(dbObject.Record.Guid, MarkIn, MarkOut - MarkIn);
                        }
                        else
                        {
                            ri = new RecordInsertInfo(dbObject.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                        }

                        // Each object sets at most one of ri and si. Skipped objects set neither.
                        if (ri != null)
                            command.AddInsertInfo(ri);
                        else if (si != null)
                            command.AddInsertInfo(si);
                    }
                }
            }

            if (fxIds != null)
            {
                // Each ID counts as video or effect content and follows the same mark rule as
                // single clips.
                foreach (ID id in fxIds)
                {
                    containVideoOrFx = true;

                    IDInsertInfo ii;

                    if (MarkIn.IsAssigned && MarkOut.IsAssigned && ((MarkOut - MarkIn) > (MTime)0d))
                    {
                        ii = new IDInsertInfo(id, MarkIn, MarkOut - MarkIn);
                    }
                    else
                    {
                        ii = new IDInsertInfo(id, MTime.Unassigned, MTime.Unassigned);
                    }
                    command.AddInsertInfo(ii);
                }
            }

            command.IsGraphStuff = insertParam.IsGraphStuff;

            command.SetSequence(this.GetSequence());

            command.Is3DEnable = IsFeatureEnabled[PixieFeatureenum.R_3D_Editing.ToString()];

            // The format is deduced from the first clip only when the project setting asks for it
            // and the drop is neither a montage template nor starts with a picture.
            if (!putInMonTemp)
            {
                if (!sceneFromSatis)
                {
                    command.DeduceFormatFromFirstClip = ProjectSettings.IsUseFirstClipSettings;
                }
                else
                {
                    command.DeduceFormatFromFirstClip = false;
                }
            }
            else
            {
                command.DeduceFormatFromFirstClip = false;
            }
            command.ReplaceExistingClip = insertParam.Replace;

            command.Position = mTime;

            // A new track is requested only when the parameter asks for one and the drop holds
            // non-effect assets or IDs.
            command.InsertNewTrack = insertParam.InsertTrack && containVideoOrFx;

            command.Categories = src_category;

            // The name is made for the next track index, so a sequence with 3 tracks asks for the
            // name of track 4.
            command.NewTrackName = GetNewTrackName((uint)this.Sequence.GetTrackCount() + 1);

            command.TrackIndex = insertParam.ToTrackIndex;

            // Zero snap frames turns snapping off for this insert when the parameter does not use
            // magnetic mode.
            command.SnapFrames = insertParam.UseMagnetic ? this.MagneticFrames : 0;

            //for snapping the first clip to the On position in TL.
            command.AutoSnapFirstClip = this.IsMagneticMode;

            command.SetEditMode(this.EditMode);

            // The explicit default format is given only when the project does not take its format
            // from the first clip.
            if (!ProjectSettings.IsUseFirstClipSettings)
            {
                command.DefaultFormat = ProjectSettings.DefaultVideoFormat;
            }

            // A real montage-template insert runs as a subcommand.
            if (putInMonTemp && actionType != EditActionType.Simulate)
            {
                command.IsSubcommand = true;
            }

            if (this.Sequence.As<IBaseClip>() != null)
            {
                this.Sequence.As<IBaseClip>().GetClipDbObject();
            }

            // A protected target track turns the result into a locked-track error, so the command
            // is not executed. Indices at or beyond the track count are not checked.
            if (insertParam.ToTrackIndex < this.Sequence.GetTrackCount())
            {
                if (this.Sequence.IsTrackProtected(insertParam.ToTrackIndex))
                {
                    retVal = new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.CLIP_INSERT);
                }
            }

            if (!testOnly)
            {
                // The scrubber follows the raw ToTime, not the frame-aligned insert position.
                this.InsertScrubberTime = insertParam.ToTime;

                // Insert mode stays on only while simulating, so a real or test action ends it.
                this.IsInsertMode = actionType == EditActionType.Simulate;

                if (insertParam.ForceScrubbing == true)
                {
                    this.IsScrubbing = true;
                }
            }

            if (putInMonTemp && actionType != EditActionType.Simulate)
            {
                // Records the document version at which the template insert begins and protects
                // that version.
                this.MontageTemplateBeginDocumentVersion = this.Document.DocumentVersion;

                this.Document.SetVersionProtection(this.MontageTemplateBeginDocumentVersion, true);
            }

            if (retVal.CanDo)
            {
                // The command runs as a simulation for Simulate actions, and testOnly is passed
                // through.
                retVal.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            }

            if (putInMonTemp && actionType != EditActionType.Simulate)
            {
                // For a real template drop, the split-screen step's result replaces CanDo, even
                // when the command itself reported failure.
                retVal.CanDo = AsyncSplitScreenVideoFormat(insertParam.ToTrackIndex, insertParam.ToTime, true);
            }

            if (!testOnly)
            {
                // During a simulation, IsInsertAllowed reflects the outcome. After a real action,
                // both flags are reset.
                this.IsInsertAllowed = retVal.CanDo;

                if (actionType != EditActionType.Simulate)
                {
                    this.IsInsertAllowed = false;

                    this.IsScrubbing = false;
                }
            }

            return retVal;
        }
        #endregion Private methods
    }
}
