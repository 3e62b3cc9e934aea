/*
 * Routes each timeline edit request to the matching handler and holds several of those handlers:
 * detaching audio, nesting the selected clips as a saved project, inserting mask clips and
 * selecting transitions. Every handler follows the same pattern: it returns early on Cancel,
 * checks that the parameter has the expected subclass, configures a sequence command for the
 * current sequence and edit mode, and reports through the result's CanDo what ExecuteCommand
 * returned. The Simulate flag and testOnly are passed through to ExecuteCommand, so the same code
 * path answers both "could this run" queries and real edits. Mask insertion relies on a cached
 * placeholder image record found in the asset database beside the running assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Sequence;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using System.Windows.Markup.Localizer;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Default implementation of the timeline model that delegates most of the functionality to the sequence model
    /// since most of it is the same.
    /// </summary>
    public partial class TimelineModel : SequenceModel, ITimelineModel
    {
        /// <summary>
        /// Single entry point for timeline edit actions; the action selects the handler, while
        /// actionType (Cancel, Simulate or a real run) and testOnly are forwarded so each handler
        /// decides whether to do the work or only report whether it could.
        /// </summary>
        protected IEditActionResult ExecuteEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
        {
            // Applies to all commands so do it outside the switch

            //ME Gain mode
            SetIsGainCurClip(actionType, testOnly);


            // Unmatched actions reach the final return and count as success, so adding a new
            // EditActions value without a case here makes it a silent no-op rather than an error.
            switch (action)
            {
                case EditActions.TIME_FREEZE_DELETE:
                    return DoEditAction_DeleteTimeFreeze(actionType, parameter, testOnly);

                case EditActions.TIME_FREEZE:
                    return DoEditAction_TimeFreeze(actionType, parameter, testOnly);

                case EditActions.TIME_FREEZE_INSERT:
                    return DoEditAction_insertTimeFreezeFrame(actionType, parameter, testOnly);

                case EditActions.SET_VIDEO_FORMAT:
                    return DoEditAction_SetVideoFormat(actionType, parameter, testOnly);

                case EditActions.CLIP_DELETE:
                    return DoEditAction_clipDelete(actionType, testOnly);

                case EditActions.MARK_CLIP_INSERT:
                    return DoEditAction_newMarkClipInsert(actionType, parameter, testOnly);

                case EditActions.CLIP_INSERT:
                    return DoEditAction_clipInsert(actionType, parameter, testOnly);

                case EditActions.CLIP_TRANSITION_INSERT:
                    return DoEditAction_transitionInsert(actionType, parameter, testOnly);

                case EditActions.CLIP_SELECT:
                    return DoEditAction_clipSelect(actionType, parameter, testOnly);
                case EditActions.CLIP_SET_FORMATTER:
                    return DoEditAction_clipSetFormatter(actionType, parameter, testOnly);

                case EditActions.TRACK_EFFECTS_PASTE:
                    return DoEditAction_trackEffectsPaste(actionType, parameter, testOnly);

                case EditActions.TRACK_MOVE:
                    return DoEditAction_trackMove(actionType, parameter, testOnly);

                case EditActions.TRACK_INSERT:
                    return DoEditAction_trackInsert(actionType, parameter, testOnly);

                case EditActions.TRACK_DELETE:
                    return DoEditAction_trackDelete(actionType, parameter, testOnly);

                case EditActions.TRACK_EDIT_NAME:
                    return DoEditAction_trackEditName(actionType, parameter, testOnly);

                case EditActions.TRACK_SOURCE_SET:
                    return DoEditAction_trackSourceSet(actionType, parameter, testOnly);

                case EditActions.TRACK_LEVEL:
                    return DoEditAction_trackLevel(actionType, parameter, testOnly);

                case EditActions.TRACK_IS_PROTECTED_TOGGLE:
                    return DoEditAction_trackIsProtectedToggle(actionType, parameter, testOnly);

                case EditActions.TRACK_PROTECT_ALL:
                    return DoEditAction_trackProtectedAll(actionType, parameter, testOnly);

                case EditActions.SET_MAIN_TRACK:
                    return DoEditAction_setMainTrack(actionType, parameter, testOnly);

                case EditActions.SET_STORY_TRACK:
                    return DoEditAction_setStoryTrack(actionType, parameter, testOnly);

                case EditActions.TRACK_METADATA_STORE:
                    return DoEditAction_trackMetadataStore(actionType, parameter, testOnly);

                case EditActions.CLIP_MOVE:
                    return DoEditAction_clipMove(actionType, parameter, testOnly);

                case EditActions.CLIP_TRIM:
                    return DoEditAction_clipTrim(actionType, parameter, testOnly);

                case EditActions.TRIM_POINT_SET:
                    return DoEditAction_setTrimPoint(actionType, parameter, testOnly);

                case EditActions.TRIM_POINT_CLEAR:
                    return DoEditAction_clearTrimPoints(actionType, testOnly);

                case EditActions.TRIM_NEXT_MONITOR_POSITION:
                    return DoEditAction_clipTrimNextMonitorPosition(actionType, parameter, testOnly);

                case EditActions.SLICE:
                    return DoEditAction_slice(actionType, testOnly);

                case EditActions.SELECTION_GROUP:
                    return DoEditAction_selectionGroup(actionType, parameter, testOnly);
                
                case EditActions.SELECTION_UNGROUP:
                    return DoEditAction_selectionUngroup(actionType, parameter, testOnly);
                
                case EditActions.SELECTION_SELECT_ALL_CLIPS:
                    return DoEditAction_selectAllClips(actionType, testOnly);

                case EditActions.SELECTION_PASTE_TO_MOVIE:
                    return DoEditAction_SelectionPasteToMovie(actionType, parameter, testOnly);

                case EditActions.SELECTION_PASTE_TO_TRACK:
                    return DoEditAction_SelectionPasteToTrack(actionType, parameter, testOnly);
                    
                case EditActions.SELECTION_PASTE:
                    return DoEditAction_SelectionPaste(actionType, parameter, testOnly);

                case EditActions.SELECTION_COPY:
                    return DoEditAction_SelectionCopy(actionType, testOnly);

                case EditActions.SELECTION_CUT:
                    return DoEditAction_SelectionCut(actionType, testOnly);

                case EditActions.CLEAR_CLIP_SELECTION:
                    return DoEditAction_clearClipSelection(actionType, testOnly);

                case EditActions.EFFECT_ADD:
                    return DoEditAction_effectAdd(actionType, parameter, testOnly);

                case EditActions.CLIP_SPEED_DELETE:
                    return DoEditAction_clipSpeedDelete(actionType, parameter, testOnly);

                case EditActions.EFFECT_DELETE:
                    return DoEditAction_effectDelete(actionType, parameter, testOnly);

                case EditActions.CLIP_DISBAND:
                    return DoEditAction_disband(actionType, testOnly);

                case EditActions.CLIP_GAIN_ADJUST:
                    return DoEditAction_clipAdjust(actionType, parameter, testOnly);

                case EditActions.CLIP_FADE_ADJUST:
                    return DoEditAction_clipAdjustFade(actionType, parameter, testOnly);

                case EditActions.CLIP_TRANSITION_DURATION:
                    return DoEditAction_clipTransitionDuration(actionType, parameter, testOnly);

                case EditActions.RANGE_SET:
                    return DoEditAction_rangeSet(actionType, parameter, testOnly);

                case EditActions.RANGE_CLEAR:
                    return DoEditAction_rangeClear(actionType, testOnly);

                case EditActions.RANGE_DELETE:
                    return DoEditAction_rangeDelete(actionType, testOnly);

                case EditActions.RANGE_DELETE_GAPS:
                    return DoEditAction_rangeDeleteGaps(actionType, testOnly);

                // Move and copy of a range share one handler; the boolean picks copy (true) or
                // move (false).
                case EditActions.RANGE_MOVE:
                    return DoEditAction_rangeMoveCopy(actionType, false, testOnly);

                case EditActions.RANGE_COPY:
                    return DoEditAction_rangeMoveCopy(actionType, true, testOnly);

                case EditActions.VOLUME_KEYFRAME:
                    return DoEditAction_volumeKeyFrame(actionType, parameter, testOnly);

                case EditActions.VOLUME_KEYFRAME_ADJUST:
                    return DoEditAction_volumeKeyFrameAdjust(actionType, parameter, testOnly);

                case EditActions.PAN_KEYFRAME:
                    return DoEditAction_panKeyFrame(actionType, parameter, testOnly);

                case EditActions.CLIP_SET_DURATION:
                    return DoEditAction_clipSetDuration(actionType, parameter, testOnly);

                case EditActions.CLIP_APPLY_SPEED_EFFECT:
                    return DoEditAction_clipApplySpeedEffect(actionType, parameter, testOnly);

                case EditActions.CLIP_SET_SPEED:
                    return DoEditAction_clipSetSpeed(actionType, parameter, testOnly);

                case EditActions.CLIP_SET_SPEED_MODE:
                    return DoEditAction_clipSetSpeedMode(actionType, parameter, testOnly);

                case EditActions.CLIP_SET_SPEED_OPTIONS:
                    return DoEditAction_clipSetSpeedOptions(actionType, parameter, testOnly);

                case EditActions.COPY_TRANSITION:
                    return DoEditAction_copyTransition(actionType, parameter, testOnly);

                case EditActions.RIPPLE_TRANSITION:
                    return DoEditAction_rippleTransition(actionType, parameter, testOnly);

                case EditActions.REMOVE_TRANSITION:
                    return DoEditAction_removeTransition(actionType, testOnly);

                case EditActions.COPY_ALL_EFFECTS:
                    return DoEditAction_copyAllEffects(actionType, parameter, testOnly);

                case EditActions.CUT_ALL_EFFECTS:
                    return DoEditAction_cutAllEffects(actionType, parameter, testOnly);

                case EditActions.DELETE_ALL_EFFECTS:
                    return DoEditAction_deleteAllEffects(actionType, parameter, testOnly);

                case EditActions.DELETE_ALL_CORRECTIONS:
                    return DoEditAction_deleteAllCorrections(actionType, parameter, testOnly);

                case EditActions.FIND_MEDIA:
                    return DoEditAction_findMedia(actionType, parameter, testOnly);

                case EditActions.CLIP_ROUTING:
                    return DoEditAction_clipRouting(actionType, parameter, testOnly);

                case EditActions.PASTE_INPUT_TO_MONTAGE:
                    return DoEditAction_PasteInputToMontage(actionType, parameter, testOnly);

                case EditActions.SET_MASTER_VOLUME:
                    return DoEditAction_SetMasterVolume(actionType, parameter, testOnly);
                // Accepted without doing any work here, so callers always see success for this
                // action.
                case EditActions.RANGE_ANONYMOUS_RENDER:
                    return EditActionResultBase.SuccessResult;

                case EditActions.GAP_CLOSE:
                    return DoEditAction_gapClose(actionType, parameter, testOnly);

                // Visibilities
                case EditActions.IS_GROUP:
                    // These visibility entries answer whether a menu entry should be shown,
                    // through the same result object the edit actions use.
                    return DoEditAction_IsGroupVisible(actionType, parameter, testOnly);
                case EditActions.IS_UNGROUP:
                    return DoEditAction_IsUnGroupVisible(actionType, parameter, testOnly);

                case EditActions.SELECTION_CLOSE_GAPS:
                    return DoEditAction_selectionCloseGaps(actionType, parameter, testOnly);

                case EditActions.ADD_ROTATION:
                    return DoEditAction_AddRotationEffect(actionType, parameter, testOnly);

                case EditActions.IS_CUSTOM:
                    return DoEditAction_IsCustomVisible(actionType, parameter, testOnly);

                case EditActions.EFFECT_REFRESH:
                    return DoEditAction_EffectRefresh(actionType, parameter, testOnly);
                case EditActions.TRACK_IS_EXPANDED_TOGGLE:
                    return DoEditAction_TrackIsExpandedToggle(actionType, parameter, testOnly);
                case EditActions.CLIP_REPLACE:
                    return DoEditAction_clipReplace(actionType, parameter, testOnly);

                case EditActions.ADD_ROTATION_EXTERN:
                    return DoEditAction_AddRotationExternEffect(actionType, parameter, testOnly);
                case EditActions.EFFECT_ENABLE_KEYFRAMES:
                    return DoEditAction_EnableEffectKeyframes(actionType, parameter, testOnly);
                case EditActions.EFFECT_DELETE_KEYFRAMES:
                    return DoEditAction_DeleteEffectKeyframes(actionType, parameter, testOnly);
                case EditActions.REMOVE_VOLUME:
                    return DoEditAction_RemoveVolume(actionType, parameter, testOnly);
                case EditActions.EFFECT_APPLY_PRESET:
                    return DoEditAction_EffectApplyPreset(actionType, parameter, testOnly);
                case EditActions.TRANSPARENCY_KEYFRAMES:
                    return DoEditAction_TransparencyKeyframs(actionType, parameter, testOnly);
                case EditActions.TRANSPARENCY_TRACK:
                    return DoEditAction_TransparencyTrack(actionType, parameter, testOnly);

                case EditActions.PROPERTY_PARAMETER_CHANGE:
                    return DoEditAction_PropertyParameterChange(actionType, parameter, testOnly);

                case EditActions.MOTION_TRACK_EDITOR_ENABLED:
                    return DoEditAction_MotionTrackEditorEnabled(actionType, parameter, testOnly);
                case EditActions.COPY_ALL_CORRECTIONS:
                    return DoEditAction_copyAllCorrection(actionType, parameter, testOnly);

                case EditActions.COPY_COLOR:
                    return DoEditAction_copyColor(actionType, parameter, testOnly);
                case EditActions.COPY_PANORAMA:
                    return DoEditAction_copyPanorama(actionType, parameter, testOnly);

                case EditActions.CLIP_ROLLING:
                    return DoEditAction_clipRolling(actionType, parameter, testOnly);
                case EditActions.CLIP_STRETCH:
                    return DoEditAction_clipStretch(actionType, parameter, testOnly);
                case EditActions.STUFF_INSERT:
                    return DoEditAction_stuffInsert(actionType, parameter, testOnly);
                case EditActions.MOVE_TRANSITION:
                    return DoEditAction_moveTransition(actionType, parameter, testOnly);
                case EditActions.SELECT_TRANSITION:
                    return DoEditAction_selectTransition(actionType, parameter, testOnly);
                case EditActions.CLIP_MASK_INSERT:
                    return DoEditAction_maskClipInsert(actionType, parameter, testOnly);
                case EditActions.SET_MASK_CREATE_SIGN:
                    return DoEditAction_maskSetCreateSign(actionType, parameter, testOnly);
                case EditActions.GROUP_AS_PROJECT:
                    return DoEditAction_GroupAsProject(actionType, parameter, testOnly);

                // The 360-degree effects take the panorama commands, as the effect add and delete
                // do for a panorama parameter.
                case EditActions.AddPanoramaEffect:
                    // Panorama add and delete go to their own handlers rather than the generic
                    // effect add and delete cases above.
                    return DoEditAction_panoramaEffectAdd(actionType, parameter, testOnly);
                case EditActions.DeletePanoramaEffect:
                    return DoEditAction_panoramaEffectDelect(actionType, parameter, testOnly);
                case EditActions.DetachAudio:
                    return DoEditAction_detachAudio(actionType, testOnly);
            }


            // Reached only for actions with no case above; see the note on the switch.
            return EditActionResultBase.SuccessResult;
        }

        /// <summary>
        /// Moves the audio of the selected clips to a clip of its own, as the engine's command
        /// does for the selection.
        /// </summary>
        IEditActionResult DoEditAction_detachAudio(EditActionType actionType, bool testOnly)
        {
            // Cancel has nothing to undo here because nothing is staged before the command
            // executes.
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;
            IEditActionResult res = EditActionResultBase.ErrorResult;
            // The command acts on the current sequence in the current edit mode; no clip list is
            // passed, so it works from the state the sequence itself holds.
            ISequenceDetachAudioCommand cmd = this.CreateCommand<ISequenceDetachAudioCommand>();
            cmd.SetSequence(GetSequence());
            cmd.SetEditMode(EditMode);
            // The Simulate action type and testOnly both reach ExecuteCommand, and its boolean
            // becomes CanDo on the returned result.
            res.CanDo = ExecuteCommand(cmd, actionType == EditActionType.Simulate, testOnly);
            return res;
        }

        /// <summary>
        /// Raised by DoEditAction_GroupAsProject to find the target project bin: the handler writes
        /// the bin identifier through the ref argument and returns whether such a bin exists. With
        /// no subscriber the group-as-project action fails after the project file has already been
        /// written.
        /// </summary>
        public event GetFirstProjectBinHandler GetFirstProjectBinEvent;

        /// <summary>
        /// Saves the selected clips as a new project file, imports that file into the media library
        /// (into the first project bin when one exists), and then inserts the imported project back
        /// into the timeline as a single item.
        /// </summary>
        private IEditActionResult DoEditAction_GroupAsProject(EditActionType actionType,
             EditActionParameterBase parameter, bool testOnly)
        {
            // Cancel returns before any dialog or file work starts.
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;
            List<PipInfo> SelectedClipsInfo = SelectedClipList;
            // Both a non-empty selection and QuerySaveProjectPath are required; the query path
            // does not depend on testOnly, so enablement checks and real runs fail alike when
            // either is missing.
            if ((SelectedClipsInfo == null) || (SelectedClipsInfo.Count == 0) || (QuerySaveProjectPath == null))
                return EditActionResultBase.ErrorResult;
            // Test-only calls stop here, so asking whether the action is available never opens the
            // dialog or touches disk.
            if (testOnly)
                return EditActionResultBase.SuccessResult;

            string strFullPathSaveProject = string.Empty;
            IFolderSettingsInspectorControlPanelModel folderModel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            string initialFolder = folderModel.DefaultDocumentsFolder;
            // The suggested name is the localized new-movie name placed in the default documents
            // folder and passed through FileUtil.AutonameFile; only its bare file name, without
            // extension, is shown in the dialog.
            string newMovieFileName = Path.Combine(initialFolder, StringTranslator.GetString("Desktop.NewMovieName"));
            newMovieFileName = FileUtil.AutonameFile(newMovieFileName);
            string fileName = Path.GetFileNameWithoutExtension(newMovieFileName);

            // The dialog binds to this model through DataContext and is modal, centred on the main
            // window.
            NewGroupWindow dlg = new NewGroupWindow() { FileName = fileName };
            dlg.Title = StringTranslator.GetString("Desktop.ProjectSettings.NewMovie");
            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.DataContext = this;
            // ShowDialog returns a nullable bool; anything other than true, including a closed
            // window that gives null, ends the action with an error.
            var ret = dlg.ShowDialog();
            if (ret == false || ret != true)
                return EditActionResultBase.ErrorResult;

            // The user's entry replaces the suggestion, so it is validated again before use.
            fileName = dlg.FileName;
            char[] invalidChars = Path.GetInvalidFileNameChars();

            // An empty name or one holding any character from Path.GetInvalidFileNameChars shows a
            // localized message and aborts before any document is created.
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(invalidChars) != -1)
            {
                string message = StringTranslator.GetString("TagNameWindow.invalidNameString");
                string caption = StringTranslator.GetString("Desktop.RuntimeSettings.Header");
                BraverenMessageBox.Show(message, caption, MessageBoxButton.OK);
                return EditActionResultBase.ErrorResult;
            }

            // Every name is normalized to end in ".Movie.AXP", matching case-insensitively:
            // "Trip.movie" loses its last 6 characters and becomes "Trip.Movie.AXP",
            // "Trip.MOVIE.axp" and "Trip.axp" also become "Trip.Movie.AXP", and "Trip" gets the
            // suffix appended.
            if (fileName.ToLower().EndsWith(".movie"))
            {
                fileName = fileName.Substring(0, fileName.Length - 6) + ".Movie.AXP";
            }
            else if (fileName.ToLower().EndsWith(".movie.axp"))
            {
                // The ".movie.axp" test must come before the plain ".axp" test, since such a name
                // also ends in ".axp" and would otherwise become "Trip.movie.Movie.AXP".
                fileName = fileName.Substring(0, fileName.Length - ".movie.axp".Length) + ".Movie.AXP";
            }
            else if (fileName.ToLower().EndsWith(".axp"))
            {
                fileName = fileName.Substring(0, fileName.Length - 4) + ".Movie.AXP";
            }
            else
            {
                fileName = fileName + ".Movie.AXP";
            }

            // The project is always saved in the default documents folder, whatever folder the
            // dialog might imply, and the full path goes through FileUtil.AutonameFile once more.
            strFullPathSaveProject = Path.Combine(initialFolder, fileName);
            strFullPathSaveProject = FileUtil.AutonameFile(strFullPathSaveProject);

            var doc = PublicInterface.Get<IDocumentManager>();
            // When the document manager reports that the target path is being edited, a localized
            // warning is shown and nothing is created.
            if (doc.IsDocumentEdited(strFullPathSaveProject))
            {
                string message = StringTranslator.GetString("MNS.NestedProject.WarnSaveError");
                string caption = StringTranslator.GetString("Desktop.RuntimeSettings.Header");
                BraverenMessageBox.Show(message, caption, MessageBoxButton.OK);
                return EditActionResultBase.ErrorResult;
            }

            // The new document is built from the clips selected in this sequence of the current
            // document; an id of 0 or uint.MaxValue is treated as a failed creation.
            uint documentId = doc.CreateDucumentBySelectedClips(Sequence.ObjectId, Document.DocumentId);
            if (documentId == uint.MaxValue || documentId == 0)
            {
                return EditActionResultBase.ErrorResult;
            }

            // The new document is saved to the chosen path and closed at once; the action then
            // checks the disk, so a save that left no file ends in an error.
            doc.SaveDocument(documentId, strFullPathSaveProject, false, false, false);
            doc.CloseDocument(documentId);

            if (!File.Exists(strFullPathSaveProject))
                return EditActionResultBase.ErrorResult;

            // The file is already on disk at this point, so failing here leaves the saved project
            // in place without importing or inserting it.
            if (GetFirstProjectBinEvent == null)
            {
                return EditActionResultBase.ErrorResult;
            }

            IMediaImportAccess mediaImport = PublicInterface.Get<IMediaImportAccess>();
            bool flagExist = false;
            string guidProjectBin = string.Empty;
            // The handler fills guidProjectBin only when it returns true; otherwise the string
            // stays empty and is not used.
            flagExist = GetFirstProjectBinEvent(ref guidProjectBin);

            MediaImportJobSummary jobSummary = new MediaImportJobSummary();
            // Without a project bin the file is imported as a plain single-file job that is added
            // to the latest import collection.
            if (!flagExist)
            {
                jobSummary.TotalFileCount = 1;
                jobSummary.KeepLatestImportCollection = true;
                jobSummary.AddToLatestImportCollection = true;
                jobSummary.NewLatestImportCollection = false;

                mediaImport.BeginJob(jobSummary);
                mediaImport.PrepareFileImport(strFullPathSaveProject, null);
                // A MediaImportException from the import is swallowed; the job is still ended
                // below and the later database lookup decides whether the action succeeds.
                try
                {
                    mediaImport.ImportFile(null);
                }
                catch (MediaImportException)
                {
                }
            }
            else
            {
                jobSummary.TotalFileCount = 1;
                jobSummary.KeepLatestImportCollection = true;
                jobSummary.AddToLatestImportCollection = true;
                jobSummary.NewLatestImportCollection = false;
                // With a bin, both the job and the file's post-import metadata are tagged as
                // project-bin items, and the bin identifier is the only collection the record is
                // placed in.
                jobSummary.SystemTagsClassType = SystemTagsClass.ProjectBin;

                mediaImport.BeginJob(jobSummary);
                mediaImport.PrepareFileImport(strFullPathSaveProject, null);

                try
                {
                    var filePostMetadata = new MediaImportFilePostMetaData();
                    var list = new List<string>();
                    list.Add(guidProjectBin);
                    filePostMetadata.Collections = list;
                    filePostMetadata.SystemTagsClassType = SystemTagsClass.ProjectBin;

                    mediaImport.ImportFile(filePostMetadata);
                }
                catch (MediaImportException)
                {
                }
            }
            // EndJob runs after either branch, including when ImportFile threw, so the import job
            // is always closed.
            mediaImport.EndJob(false, null, false);

            // The imported project is located again by its full file path; if no asset record was
            // created, the action ends with an error.
            DbFileRecordKeyPattern pattern = new DbFileRecordKeyPattern(strFullPathSaveProject);
            IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            Guid DbFileRecordGuid;
            if (assetDbQuery.FindRecord(pattern, out DbFileRecordGuid))
            {
                IDbObject dbObject = assetDbQuery.GetDbObject(DbFileRecordGuid);
                
                // The timeline insertion refers to the imported asset record by its Guid rather
                // than by the file path.
                ISequenceInsertGroupProjectCommand command = CreateCommand<ISequenceInsertGroupProjectCommand>();

                if (command == null)
                {
                    return EditActionResultBase.ErrorResult;
                }

                command.SetSequence(Sequence.ObjectId);
                // The edit mode is fixed to TIMELINE here instead of using the model's EditMode as
                // the other handlers do.
                command.SetEditMode(SequenceEditMode.TIMELINE);
                command.RecordGuid = DbFileRecordGuid;

                var result = EditActionResultBase.ErrorResult;
                // CanDo carries the outcome of inserting the nested project; the earlier save and
                // import steps are not undone when this fails.
                result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
                return result;
            }

            // Reached when the asset database has no record for the saved project path.
            return EditActionResultBase.ErrorResult;
        }
        /// <summary>
        /// Looks up and caches the asset database record of the placeholder image that mask clips
        /// are created from.
        /// </summary>
        public void GetPlaceHolderImgInfo()
        {
            // Once found, the record is cached and later calls return at once; while it is still
            // null each call searches again.
            if (_placeHolderRecord != null)
                return;
            var queryDb = PublicInterface.Get<IAssetDbQuery>();
            if (queryDb != null)
            {
                // CodeBase is a file URI, so it is turned into a path through UriBuilder and then
                // unescaped, turning escapes such as "%20" back into spaces before the directory
                // is taken.
                string strPath = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(strPath);
                string assemblyPath = Uri.UnescapeDataString(uri.Path);

                string assemblyDirectory = Path.GetDirectoryName(assemblyPath);
                // The placeholder is expected in a resource subfolder next to the running
                // assembly.
                string fullpathPlaceHolder = Path.Combine(assemblyDirectory, "resource\\PlaceHolderBlack.jpg");

                DbFileRecordKeyPattern pattern = new DbFileRecordKeyPattern(fullpathPlaceHolder);
                Guid imgGuid = Guid.Empty;
                // The cache is filled only when the database already holds a record for that file;
                // no import is attempted here, and the cached value stays null if the object's
                // record is not a DbFileRecord.
                if (queryDb.FindRecord(pattern, out imgGuid))
                {
                    var placeHolder = queryDb.GetDbObject(imgGuid);
                    _placeHolderRecord = placeHolder.Record as DbFileRecord;
                }
            }

        }

        /// <summary>
        /// Finds where a new mask track belongs by scanning downward from the track just below
        /// TrackIndex and returning the index right above the first track that is not a mask track.
        /// </summary>
        public uint GetInsertMaskTrackIndex(uint TrackIndex)
        {
            uint PreviewMaskTrackSelectedIndex = 0;
            // With tracks 0 video, 1 mask and 2 mask and TrackIndex 3, the scan checks 2 and 1
            // (masks) and stops at 0, giving 1; with TrackIndex 0 the loop never runs and the
            // result is 0.
            for (int i = (int)TrackIndex - 1; i >= 0; i--)
            {
                var track = Sequence.GetTrack((uint)i);
                if (track.GetTrackType() != Braveren.PinnacleServices.TrackType.Mask)
                {
                    // The +1 places the insertion directly above the non-mask track found.
                    PreviewMaskTrackSelectedIndex = (uint)i + 1;
                    break;
                }
            }

            // Also 0 when every track below TrackIndex is a mask track, because the initial value
            // is never replaced.
            return PreviewMaskTrackSelectedIndex;
        }
        /// <summary>
        /// Sends a mask-creation marker command over the dragged span on the given track.
        /// </summary>
        private IEditActionResult DoEditAction_maskSetCreateSign(EditActionType actionType,
             EditActionParameterBase parameter, bool testOnly)
        {
            // The same parameter type as mask clip insertion carries the track and the drag start
            // and end times.
            var param = parameter as EditActionParameterMaskClipInsert;
            if (param == null)
                return EditActionResultBase.ErrorResult;

            // The command comes straight from the command registry rather than through the model's
            // CreateCommand helper.
            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            ISequenceSetMaskCreateSignCommand command = commandRegistry.CreateCommand<ISequenceSetMaskCreateSignCommand>();
            MTime endTime = (MTime)param.EndTime;
            MTime startTime = (MTime)param.StartTime;

            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            // Both ends are aligned to FrameLength so the marker starts and ends on frame
            // boundaries; RecIn is the drag start and DragTime the drag end.
            command.RecIn = startTime.Align(FrameLength);
            command.DragTime = endTime.Align(FrameLength);
            command.TrackIndex = param.TrackIndex;

            // The returned result reports through CanDo what ExecuteCommand returned for this
            // command.
            var result = EditActionResultBase.ErrorResult;
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            return result;

        }

        /// <summary>
        /// Creates a mask clip by adding the placeholder image as an effect clip on an existing
        /// track, covering the span the user dragged.
        /// </summary>
        private IEditActionResult DoEditAction_maskClipInsert(EditActionType actionType,
            EditActionParameterBase parameter, bool testOnly)
        {
            var param = parameter as EditActionParameterMaskClipInsert;
            if (param == null)
                return EditActionResultBase.ErrorResult;

            // Without the placeholder record there is no source for the mask clip, so the action
            // fails before any command is built.
            GetPlaceHolderImgInfo();
            if (_placeHolderRecord == null)
                return EditActionResultBase.ErrorResult;

            // Raises change notification for SelectedEffectTrack before the insert, letting bound
            // views refresh that property.
            OnPropertyChanged("SelectedEffectTrack");
            // The mask track count for the given track feeds the name given to a track the command
            // may create.
            uint MaskTrackCnt = GetMaskTrackCnt(param.TrackIndex);

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            ISequenceAddEffectClipCommand command = commandRegistry.CreateCommand<ISequenceAddEffectClipCommand>();
            MTime endTime = (MTime)param.EndTime;
            MTime startTime = (MTime)param.StartTime;

            // The placeholder is used from source time 0 with an unassigned out point, so the clip
            // length comes from the drag span instead.
            command.AddInsertInfo(new RecordInsertInfo(_placeHolderRecord.Guid, new MTime(0.0), MTime.Unassigned));

            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            // The name is based on count + 1, so with 2 mask tracks already counted the name is
            // built from 3.
            command.NewTrackName = GetNewMaskTrackName(MaskTrackCnt + 1);
            command.TrackIndex = param.TrackIndex;
            // NewTrack false with the given TrackIndex places the clip on that existing track.
            command.NewTrack = false;
            command.MaskType = 0;
            command.RecIn = startTime.Align(FrameLength);
            command.IsDragAndCreate = true;
            // IsDragAndCreate with RecIn and DragTime, both frame-aligned, describes the span from
            // drag start to drag end.
            command.DragTime = endTime.Align(FrameLength);

            var result = EditActionResultBase.ErrorResult;
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            return result;
        }
        /// <summary>
        /// Selects the transition found at the given track and time.
        /// </summary>
        private IEditActionResult DoEditAction_selectTransition(EditActionType actionType,
            EditActionParameterBase parameter, bool testOnly)
        {
            // Cancel ends at once because selection stages nothing that would need undoing.
            if (actionType == EditActionType.Cancel)
                return EditActionResultBase.SuccessResult;
       
            // Only the start track and start time of the select parameter are used; a different
            // parameter type is an error.
            var parameterSelect = parameter as EditActionParameterSelect;
            if (parameterSelect == null)
                return EditActionResultBase.ErrorResult;

            var command = CreateCommand<ISequenceSelectTransCommand>();
            command.SetSequence(GetSequence());
            command.SetEditMode(EditMode);
            // The simulate flag is set on the command itself as well as passed to ExecuteCommand,
            // so the command can also tell a simulated selection from a real one.
            command.Simulate = (actionType == EditActionType.Simulate);
            command.TrackIndex = parameterSelect.StartTrack;
            command.Position = (MTime)parameterSelect.StartTime;

            var result = EditActionResultBase.ErrorResult;
            // CanDo reports the result of ExecuteCommand for the selection.
            result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
            return result;
        }
    }
}
