/*
 * Handlers behind the timeline's commands: clip selection, main-track lock and source toggles,
 * mark in/out setting and resetting, insertion of outside data through IStuffInsert, markers,
 * tool-mode toggles, audio ducking, zoom and trim mode. Most handlers either flip a boolean
 * property or pass an EditActions value, often with a parameter object, to DoEditAction or
 * OnEditAction. The mark handlers share MarkIn, MarkOut, MarkInState, MarkOutState, isMarkInMode,
 * isMarkOutMode and IsMarkInOutMode. Each mark handler that changes them ends by calling
 * SetMarkInOutToSequence(false). Several CanExecute methods raise a feature-changed notification
 * before reading the same feature flag from IsFeatureEnabled.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Drawing;
using System.ComponentModel;

using Braveren.NGStudio.Api.Resources;


using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.AppFramework;
using AFWPFTools = Braveren.AppFramework.WPF;
using AFWPFToolsNS = Braveren.AppFramework.WPF.NotificationService;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.AssetBrowser;
using Braveren.NGStudio.EditorComponents.AssetCaps;
using Braveren.NGStudio.EditorComponents.WorkspaceComponents;
using Braveren.NGStudio.JohanssonTools;
using ICommand = System.Windows.Input.ICommand;
using DataObject = System.Windows.DataObject;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, AFWPFTools.IModel, IStuffInsert
    {
        #region Private methods

        /// <summary>
        /// Rebuilds the clip selection on a single track from a range of clip indexes; only
        /// StartTrackIndex is used as the track. Returns false before touching anything when there
        /// is no sequence or the start track is out of range. If GetTrack then returns null, it
        /// still returns false, but the selection has already been cleared. Otherwise the result is
        /// whatever ExecuteCommand returns for the built select command.
        /// </summary>
        private bool ExecuteSelectCommand(EditActionParameterSlectClipRange range)
        {
            if (null == Sequence || range.StartTrackIndex >= Sequence.GetTrackCount())
            {
                return false;
            }
            // The old selection is cleared first, so the regions added below make up the whole new
            // selection.
            DoEditAction_clearClipSelection(EditActionType.DoIt, false);

            ISequenceSelectCommand seqSelCmd = CreateCommand<ISequenceSelectCommand>();
            seqSelCmd.SetSequence(GetSequence());
            seqSelCmd.SetEditMode(EditMode);
            seqSelCmd.bSelectAfter = false;
            // Set Region for each clip selecting
            uint trackIndex = range.StartTrackIndex;
            ITrack tk = Sequence.GetTrack(trackIndex);
            if (tk == null)
            {
                return false;
            }

            string myStr = "ExecuteSelectCommand: " + range.StartClipIndex.ToString() + ", " + range.EndClipIndex.ToString() + "\n";
            ResDebug.wPrintf(804, 30, myStr);
            // The loop is inclusive at both ends. For example, Start 2 and End 4 add three
            // regions, for clips 2, 3 and 4. When End is below Start, no region is added and the
            // command runs empty.
            for (uint i = range.StartClipIndex; i <= range.EndClipIndex; i++)
            {
                MTime startTime = new MTime(this.GetClickClipTime(tk, i));
                // Each region lies on one track and runs from the clip's click time to that time's
                // VariedUp value. The clip is therefore picked by a point at its start rather than
                // by its full length.
                seqSelCmd.SetRegion(trackIndex, trackIndex, startTime, 
                    startTime.VariedUp(), SelectionType.Select, false);
            }
            // The edit mode is switched to BrowserDrag before the command executes, not after.
            this.TimelineEditModes = Api.TimelineEditModes.BrowserDrag;
            return ExecuteCommand(seqSelCmd);
        }
        #endregion

        #region public Only for IMovieEditor.xaml

        /// <summary>
        /// This dummy property is for MovieEditorStyle.xaml(there is no lint
        /// to SequenceHeadInfo Dialog. In addtion, 
        /// this prpperty will be always true.
        /// it is dummy for BAF XAML
        /// </summary>
        public bool IsEditorTabVis
        {
            get
            {
                return true;
            }
            // Assigned values are discarded, so a two-way binding cannot change what the getter
            // reports.
            set { }
        }

        private void ExecuteScrubComplete(object parameter)
        {
            // The parameter is ignored; the tool always returns to Scrub.
            TimelineEditTool = TimelineEditTools.Scrub;
        }
        public ICommand LockTrackCommand
        {
            get
            {
                return _lockTrack;
            }
        }

        private void ExecuteLockTrack(object parameter)
        {
            // Toggles protection on the main track only, never on other tracks.
            DoEditAction(EditActions.TRACK_IS_PROTECTED_TOGGLE, EditActionType.DoIt,
                new EditActionParameterTrackIndex(Sequence.GetMainTrackIndex()));
        }

        private bool CanExecuteLockTrack(object parameter)
        {
            // The feature-changed notification is raised on every CanExecute query, just before
            // the same feature flag is read and returned.
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PixieFeatureLockTrack.ToString());
            return IsFeatureEnabled[PixieFeatureenum.PixieFeatureLockTrack.ToString()];
        }
        public ICommand ToggleVideoCommand
        {
            get
            {
                return _toggleVideo;
            }
        }

        private void ExecuteToggleVideo(object parameter)
        {
            // Flips only the video part of the main track's source categories and keeps the audio
            // part. Both becomes Audio, Video becomes None, and Audio becomes Both. Any other
            // value, such as None, becomes Video.
            uint mainTrackIndex = Sequence.GetMainTrackIndex();
            SourceCategories sourceCategories = Sequence.GetTrackSourceCategories(mainTrackIndex);

            if (sourceCategories == SourceCategories.Both)
            {
            	sourceCategories = SourceCategories.Audio;
            }
            else if (sourceCategories == SourceCategories.Video)
            {
            	sourceCategories = SourceCategories.None;
            }
            else if (sourceCategories == SourceCategories.Audio)
            {
            	sourceCategories = SourceCategories.Both;
            }
            else
            {
            	sourceCategories = SourceCategories.Video;
            }

            DoEditAction(EditActions.TRACK_SOURCE_SET, EditActionType.DoIt,
                new EditActionParameterTrackSourceSet(sourceCategories, mainTrackIndex));
        }
        public ICommand ToggleAudioCommand
        {
            get
            {
                return _toggleAudio;
            }
        }

        private void ExecuteToggleAudio(object parameter)
        {
            // Mirror of ExecuteToggleVideo that flips only the audio part. Both becomes Video,
            // Audio becomes None, and Video becomes Both. Any other value becomes Audio.
            uint mainTrackIndex = Sequence.GetMainTrackIndex();
            SourceCategories sourceCategories = Sequence.GetTrackSourceCategories(mainTrackIndex);

            if (sourceCategories == SourceCategories.Both)
            {
            	sourceCategories = SourceCategories.Video;
            }
            else if (sourceCategories == SourceCategories.Audio)
            {
            	sourceCategories = SourceCategories.None;
            }
            else if (sourceCategories == SourceCategories.Video)
            {
            	sourceCategories = SourceCategories.Both;
            }
            else
            {
            	sourceCategories = SourceCategories.Audio;
            }

            DoEditAction(EditActions.TRACK_SOURCE_SET, EditActionType.DoIt,
                new EditActionParameterTrackSourceSet(sourceCategories, mainTrackIndex));
        }

        private void ExecuteSelectAll(object parameter)
        {
            // This and the next few handlers ignore the parameter and pass only an action to
            // OnEditAction, with no parameter object.
            OnEditAction(EditActions.SELECTION_SELECT_ALL_CLIPS, EditActionType.DoIt);
        }

        private void ExecuteClearSelection(object parameter)
        {
            OnEditAction(EditActions.CLEAR_CLIP_SELECTION, EditActionType.DoIt);
        }

        private void ExecuteSlice(object parameter)
        {
            OnEditAction(EditActions.SLICE, EditActionType.DoIt);
        }

        private void ExecuteNudgeClipOneFrameLeft(object parameter)
        {
            // true asks NudgeClipOneFrame for the left direction; the right-nudge handler below
            // passes false.
            NudgeClipOneFrame(true);
        }

        private void ExecuteNudgeClipOneFrameRight(object parameter)
        {
            NudgeClipOneFrame(false);
        }

        private void ExecuteDeleteSelectedClips(object parameter)
        {
            OnEditAction(EditActions.CLIP_DELETE, EditActionType.DoIt);
        }

        private void ExecuteDisband(object parameter)
        {
            OnEditAction(EditActions.CLIP_DISBAND, EditActionType.DoIt);
        }

        private void ExecuteResolution(object parameter)
        {
            // Toggles resolution edit mode without any feature check.
            ResolutionEditMode = !ResolutionEditMode;
        }

        private void ExecuteResetMarkInOutCommand(object parameter)
        {             
            // A full reset puts MarkIn back at 0 and MarkOut at NaN. NaN is the "no mark out"
            // value that ExecuteSetMarkInCommand checks for.
            MarkIn = 0;
            MarkOut = double.NaN;

            IsMarkInOutMode = false;

            isMarkInMode = isMarkOutMode = false;
            MarkInState = false;
            MarkOutState = false;

            SetMarkInOutToSequence(false);
        }

        /// <summary>
        /// Resets only the mark in and leaves MarkOut as it is. Mark in/out mode ends only if no
        /// mark out is set either.
        /// </summary>
        private void ExecuteResetMarkInCommand(object parameter)
        {
            MarkIn = (double)0;
            MarkInState = false;
            isMarkInMode = false;

            if (!MarkInState && !MarkOutState)
                IsMarkInOutMode = false;

            SetMarkInOutToSequence(false);
        }

        private void ExecuteResetMarkOutCommand(object parameter)
        {
            // The mark out goes back to the end of the last clip, or to NaN (unset) when
            // GetLastClipTime returns 0.
            double time = GetLastClipTime();

            if (time == 0)
            {
                MarkOut = double.NaN;
            }
            else
            {
                MarkOut = time;
            }

            // Make sure MarkOut is not less than MarkIn !
            if (MarkOut < MarkIn)
                MarkOut = MarkIn;

            isMarkOutMode = false;
            MarkOutState = false;   

            if (!MarkInState && !MarkOutState)
                IsMarkInOutMode = false;

            SetMarkInOutToSequence(false);
        }

        private void ExecuteSetMarkInCommand(object parameter)
        {
            // Does nothing unless mark in/out editing is allowed.
            if (!IsMarkInOutEdit)
            {
                return;
            }

            if ((parameter != null) && (parameter is double))
            {
                // A double parameter is used as given, with no check against MarkOut.
                MarkIn = (double)parameter;
            }
            else if ((Double.IsNaN(MarkOut)) || (ScrubberTime < MarkOut))
            {
                // With no mark out set, or with the scrubber before it, the mark in goes to the
                // scrubber. For example, if MarkOut is 5 and the scrubber is at 7, both marks move
                // to 7.
                MarkIn = ScrubberTime;
            }
            else
            {
                // Make MarkOut equal to MarkIn
                MarkIn = MarkOut = ScrubberTime;
            }

            // The mark in is flagged as set and becomes the active mark. The overall mode is
            // switched on before the marks are pushed to the sequence.
            MarkInState = true;

            isMarkInMode = true;
            isMarkOutMode = false;
            IsMarkInOutMode = true;

            SetMarkInOutToSequence(false);
        }

        private void ExecuteSetMarkOutCommand(object parameter)
        {
            // Mirror of ExecuteSetMarkInCommand for the mark out, with the same IsMarkInOutEdit
            // guard.
            if (!IsMarkInOutEdit)
            {
                return;
            }

            if ((parameter != null) && (parameter is double))
            {
                MarkOut = (double)parameter;
            }
            else if (ScrubberTime > MarkIn)
            {
                // A scrubber strictly after MarkIn becomes the mark out. Otherwise both marks move
                // to the scrubber. For example, MarkIn 5 with the scrubber at 3 gives MarkIn and
                // MarkOut both 3, so setting the out point before the in point pulls the in point
                // back.
                MarkOut = ScrubberTime;
            }
            else
            {
                // Make MarkIn equal to MarkOut.
                MarkIn = ScrubberTime;
                MarkOut = ScrubberTime;
            }

            MarkOutState = true;

            isMarkInMode = false;
            isMarkOutMode = true;
            IsMarkInOutMode = true;

            SetMarkInOutToSequence(false);

        }

        private void ExecuteSetMarkInByDialogCommand(object parameter)
        {
            // Sets the mark in through a modal dialog. The dialog is seeded with a reference start
            // time, the current marks, the scrubber, TimelineEnd and FrameRate.
            if (!IsMarkInOutEdit)
            {
                return;
            }

            // The start begins at positive infinity so the loop can keep the smallest clip start
            // found. A set mark in is used directly instead.
            MTime timelineStart = MTime.PInfinity;

            if (MarkInState)
            {
                timelineStart = (MTime)MarkIn;
            }
            else
            {
                // Check the start time of the first clip in each track
                for (uint i = 0; i < this.Sequence.GetTrackCount(); ++i)
                {
                    ITrack tk = this.Sequence.GetTrack(i);
                    if (tk.GetClipCount() > 0)
                    {
                        MTime t = (MTime)tk.GetClipTime(0, 0);
                        timelineStart = (timelineStart > t ? t : timelineStart);
                    }
                }
            }

            // No track had a clip, so the start falls back to time 0.
            if (timelineStart == MTime.PInfinity)
            {
                timelineStart = new MTime(0);    // For safety.
            }

            // The leading true opens the dialog for the mark in. The mark-out handler passes
            // false.
            MarkInOutControlDialog dialog = new MarkInOutControlDialog(true, MarkInState, MarkOutState
                                                                        , timelineStart
                                                                        ,(MTime)ScrubberTime
                                                                        ,(MTime)MarkIn, (MTime)MarkOut
                                                                        ,(MTime)TimelineEnd, FrameRate);

            bool? dialogResult = dialog.ShowDialog();

            // Only an explicit OK (true) applies the chosen time. Cancel or a null result leaves
            // every mark and flag unchanged.
            if (dialogResult == true)
            {
                MTime markTime = dialog.GetMarkTime();
                MarkIn = (double)markTime;
                MarkInState = true;

                isMarkInMode = true;
                isMarkOutMode = false;
                IsMarkInOutMode = true;

                SetMarkInOutToSequence(false);
            }
        }

        private void ExecuteSetMarkOutByDialogCommand(object parameter)
        {         
            // Mirror of the mark-in dialog handler. It seeds the dialog with the current mark out,
            // or else with the latest clip end over all tracks.
            if (!IsMarkInOutEdit)
            {
                return;
            }

            // The end begins at negative infinity so the loop keeps the largest clip end found.
            MTime timelineEnd = MTime.MInfinity;
            
            if (MarkOutState)
            {
                timelineEnd = (MTime)MarkOut;
            }
            else
            {
                // Check the end time of the last clip in each track
                for (uint i = 0; i < this.Sequence.GetTrackCount(); ++i)
                {
                    ITrack tk = this.Sequence.GetTrack(i);
                    if (tk.GetClipCount() > 0)
                    {
                        // Get the out point of the last clip in the track
                        MTime t = (MTime)tk.GetClipTime(tk.GetClipCount() - 1, 1);
                        timelineEnd = (timelineEnd < t ? t : timelineEnd);
                    }
                }       
            }
            
            // No track had a clip, so the end falls back to time 0.
            if (timelineEnd == MTime.MInfinity)
            {
                timelineEnd = new MTime(0);    // For safety.
            }

            MarkInOutControlDialog dialog = new MarkInOutControlDialog(false, MarkInState, MarkOutState
                                                                        ,timelineEnd
                                                                        ,(MTime)ScrubberTime
                                                                        ,(MTime)MarkIn, (MTime)MarkOut
                                                                        ,(MTime)TimelineEnd, FrameRate);

            bool? dialogResult = dialog.ShowDialog();

            if (dialogResult == true)
            {
                MTime markTime = dialog.GetMarkTime();
                MarkOut = (double)markTime;
                MarkOutState = true;

                isMarkInMode = false;
                isMarkOutMode = true;
                IsMarkInOutMode = true;

                SetMarkInOutToSequence(false);
            }            
        }


		#endregion public Only for IMovieEditor.xaml

		#region IStuffInsert Members

		public string HostName
		{
			// Always returns the fixed name "Timeline".
			get { return "Timeline"; }
		}

		public bool DoFocusOnTimeline
		{
			// The assigned value is ignored. Setting the property only raises its change
			// notification, so listeners react to the event rather than to a stored value.
			set { OnPropertyChanged("DoFocusOnTimeline"); }
		}

		public bool OpenObjectEditor( object objData, string hint )
		{
			// Opens an editor only for an IObjectsInDocument that belongs to this same document,
			// has a non-null ObjectID, and has that ID found in the sequence. Any other input
			// returns false. Short-circuit order means GetTrackAndIndex runs only after the other
			// checks pass, and its out values are used only when it returns true.
			IObjectsInDocument iod = objData as IObjectsInDocument;
			UInt32 trackIndex, clipIndex;
			if (iod != null && iod.Document.DocumentId == this.Document.DocumentId && 
				iod.ObjectID != null && 
				Sequence.GetTrackAndIndex( iod.ObjectID, out trackIndex, out clipIndex ))
			{
				OpenEditor( trackIndex, clipIndex, null, hint );
				return true;
			}
			return false;
		}
	
		public MTime GetSuggestedDuration()
		{
            MTime selStartTime, selEndTime;

            // Returns the selection length when a range is selected and positive. For example, a
            // selection from 2 to 5 gives 3. A zero-length or missing selection gives
            // MTime.Unassigned.
            if (Sequence.GetSelectedRange(out selStartTime, out selEndTime))
            {
                MTime duration = selEndTime - selStartTime;

                if (duration > MTime.Zero)
                {
                    return duration;
                }
            }

            return MTime.Unassigned;   
		}

        public bool InsertNewObject_GraphStuff(object objData)
        {
            // All three wrappers use CLIP_INSERT. Only the graph variant sets IsGraphStuff to
            // true.
            return InsertNewObject(objData, EditActions.CLIP_INSERT, true);
        }

        public bool InsertNewObject_AudioStuff(object objData)
        {
            return InsertNewObject(objData, EditActions.CLIP_INSERT, false);
        }

        public bool InsertNewObject(object objData)
        {
            return InsertNewObject(objData, EditActions.CLIP_INSERT, false);
        }

        public bool InsertNewObject(object objData, EditActions action, bool IsGraphStuff)
        {
            // Accepts three shapes of objData: a DataObject, used as given, or an IList of
            // IDbObject or of ID, each wrapped into a new DataObject. The insertion always targets
            // the main track at the scrubber time. Returns false for a null sequence or an
            // unrecognized type. Otherwise it returns CanDo from the error-handling edit action.
            ISequence seq = Sequence;
            if (seq != null)
            {
                DataObject theDataObject = objData as DataObject;
                EditActionParameterClipInsert insertParam = null;
                if (theDataObject != null)
                {
                    insertParam = new EditActionParameterClipInsert(seq.GetMainTrackIndex(), theDataObject, ScrubberTime);
                }

                IList<IDbObject> theAssetDbList = objData as IList<IDbObject>;
                if (theAssetDbList != null)
                {
                    // Asset lists carry the "UseSourceMarkInMarkOut" hint, while ID lists below
                    // get an empty hint.
                    DataObject theAssetObject = new DataObject();
                    theAssetObject.SetData(DragDropFormats.DbObjectList, theAssetDbList);
                    theAssetObject.SetData(DragDropFormats.InsertClipHint, "UseSourceMarkInMarkOut");
                    insertParam = new EditActionParameterClipInsert(seq.GetMainTrackIndex(), theAssetObject, ScrubberTime);
                }

                // Each check replaces insertParam, so an object that matches more than one shape
                // uses the last match.
                IList<ID> theIDList = objData as IList<ID>;
                if (theIDList != null)
                {
                    DataObject theIDObject = new DataObject();
                    theIDObject.SetData(DragDropFormats.ObjectIdList, theIDList);
                    theIDObject.SetData(DragDropFormats.InsertClipHint, string.Empty);
                    insertParam = new EditActionParameterClipInsert(seq.GetMainTrackIndex(), theIDObject, ScrubberTime);
                }

                if (insertParam != null)
                {
                    insertParam.IsGraphStuff = IsGraphStuff;
                    return DoEditActionHandleErrors(action, EditActionType.DoIt, insertParam).CanDo;
                }
            }

            return false;
        }

        #endregion

        #region Toggle Marker

        private void ExecuteToggleMarker(object parameter)
        {
            // Deletes the marker under the playhead if there is one; otherwise it adds one.
            ToggleMarkers();
        }

        private void ExecutePrevMarker(object parameter)
        {
			_markers.GoToPrevious();
        }

        private void ExecuteNextMarker(object parameter)
        {
			_markers.GoToNext();
        }

        private void ExecuteToggleMarkerPanel(object parameter)
        {
            // The list panel toggles only when the marker list feature is enabled. No
            // feature-changed notification is raised here.
            if (IsFeatureEnabled[PixieFeatureenum.PixieFeatureMarkerList.ToString()])
                _markers.Properties.IsListPanelActivated = !_markers.Properties.IsListPanelActivated;

        }
        private void ToggleMarkers()
        {
            if (_markers.Properties.IsMarkerUnderPlayhead)
            {
                Marker_Delete();
            }
            else
            {
                Marker_Add();
            }
        }
		#endregion


        #region Timeline Toggles
        
        //---------------------------------------------------------------------------Toggle Volume keyFrame

        private void ExecuteToggleVolumeKeyFrameMode(object parameter)
        {
			// Flips volume keyframe mode. ExecuteToggleTrackExpander also saves and overrides this
			// value.
			IsVolumeKeyFrameMode = !IsVolumeKeyFrameMode;
        }

        private bool CanExecuteToggleVolumeKeyFrameMode(object parameter)
        {
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PixieFeatureVolumeKeyframeTool.ToString());
            return IsFeatureEnabled[PixieFeatureenum.PixieFeatureVolumeKeyframeTool.ToString()];
        }

		/// <summary>
		/// Raised by ExecuteToggleMultiCam.
		/// </summary>
		public event OnMultiCamStartWindowButtonClick onMultiCamStartWindowButtonClick;
        //--------------------------------------------------------------------
        private void ExecuteToggleMultiCam(object parameter)
        {
            // The event is raised only when it has subscribers. The StopPlayer property change is
            // raised either way.
            if (onMultiCamStartWindowButtonClick != null)
            {
                onMultiCamStartWindowButtonClick();
            }
            OnPropertyChanged("StopPlayer");
        }

        //--------------------------------------------------------------------
        private void ExecuteToggleTransparency(object parameter)
        {
            // Flips the transparency panel's expanded state.
            IsTransparencyExpanded = !IsTransparencyExpanded;
        }

        //--------------------------------------------------------------------
        private void ExecuteToggleMotionTrack(object parameter)
        {
            List<PipInfo> theList = this.SelectedClipList;
            // Indexes the first selected clip, so the selection must not be empty.
            // CanExecuteToggleMotionTrack returns false for an empty selection when called without
            // a parameter.
            OpenEditor(theList[0].TrackIndex, theList[0].ClipIndex, ID.InvalidId, "MotionTrack");
        }

        private void ExecuteToggleMatchColor(object parameter)
        {
            // Hands the whole selection to the match color editor. CanExecuteToggleMatchColor
            // limits it to 2 to 6 suitable clips.
            OpenMatchColorEditor(SelectedClipList);
        }

        //--------------------------------------------------------------------
        private void ExecuteToggleEditTool(object parameter)
        {
            // The parameter must be a string naming a TimelineEditTools member. For example,
            // "Scrub" selects TimelineEditTools.Scrub. The match is exact and case-sensitive.
            // Unknown names and non-string parameters leave the tool unchanged.
            if (!(parameter is string))
            {
                return;
            }

            Array enumValues = Enum.GetValues(typeof(TimelineEditTools));
            foreach (object o in enumValues)
            {
                if (o.ToString() == parameter as string)
                {
                    TimelineEditTool = (TimelineEditTools)o;
                    break;
                }
            }
        }


        //--------------------------------------------------------------------
        public bool IsMotionTrackEditEnable
        {
            get
            {
                // Evaluates the check without a parameter, so it depends only on the current
                // selection.
                return CanExecuteToggleMotionTrack(null);
            }
        }

        private bool CanExecuteToggleMotionTrack(object parameter)
        {
            List<PipInfo> theList = this.SelectedClipList;
            // Two or more selected clips always disable the command. No selection disables it only
            // when no parameter names a clip.
            if (theList.Count >= 2 ||
                (theList.Count == 0 && parameter == null))
            {
                return false;
            }

            IBaseClip theClip = null;

            ITrack theTrack = null;
            if (parameter != null)
            {
                // A parameter supplies the track and clip index; without one, the first selected
                // clip is used.
                EditActionParameterSelectIndex inParam = parameter as EditActionParameterSelectIndex;
                theTrack = Sequence.GetTrack(inParam.TrackIndex);
                theClip = (theTrack == null) ? null : theTrack.GetClip(inParam.ClipIndex);
            }
            else
            {
                theTrack = Sequence.GetTrack(theList[0].TrackIndex);
                theClip = (theTrack == null) ? null : theTrack.GetClip(theList[0].ClipIndex);
            }

            if (theClip == null)
                return false;

            // Only MediaRef and MediaSubClip clips qualify; a missing track or clip gives false.
            return (theClip.ObjectType == ObjectType.MediaRef || theClip.ObjectType == ObjectType.MediaSubClip);
        }


        //--------------------------------------------------------------------
        public bool IsMatchColorEditEnable
        {
            get
            {
                return CanExecuteToggleMatchColor();
            }
        }

        private bool CanExecuteToggleMatchColor()
        {
            List<PipInfo> theList = this.SelectedClipList;
            // Allows 2 to 6 selected clips, inclusive. Each must exist and be a MediaRef,
            // MediaSubClip or Sequence. For example, three clips where one is an Image give false.
            if (theList.Count < 2 || theList.Count > 6)
            {
                return false;
            }

            foreach (PipInfo item in theList)
            {
                ITrack theTrack = Sequence.GetTrack(item.TrackIndex);
                IBaseClip theClip = (theTrack == null) ? null : theTrack.GetClip(item.ClipIndex);
                if (theClip == null || 
                    (theClip.ObjectType != ObjectType.MediaRef 
                    && theClip.ObjectType != ObjectType.MediaSubClip 
                    && theClip.ObjectType != ObjectType.Sequence))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
		/// Lets the user pick a file and creates a multi-camera clip from it.
		/// </summary>
		private void ExecuteToggleParseXMLToMultiCam(object parameter)
		{
			// Cancelling the file dialog does nothing. On OK, the chosen file path goes straight
			// to CreateMultiCamera.
			System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
			if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				MultiCameraConversion mc = new MultiCameraConversion();
				mc.CreateMultiCamera(ofd.FileName, true, "");
			}
		}
        #endregion

        #region Timeline Toggles
        public ICommand ToggleAudioDuckingModeCommand
        {
            get
            {
                return _toggleAudioDuckingCommand;
            }
        }

        private void ExecuteToggleAudioDucking(object parameter)
        {
          
             // Opens the audio ducking dialog at a master track chosen in one of two ways. One
             // uses the remembered position in _AudioDuckingLastMasterTrack (-1 means none). The
             // other searches for the first non-audio-only track that holds a visual clip.
             ISequence seq = Sequence;
            uint numOfTracks = seq.GetTrackCount();

            uint FirstTrackOfJAM = 0;
            uint ClipCount;
            bool isFirstJAMFound = false;

            if (_AudioDuckingLastMasterTrack != -1)
            {
                // The remembered value is clamped to the last track before it is used.
                if (_AudioDuckingLastMasterTrack >= (int)numOfTracks)
                    _AudioDuckingLastMasterTrack = (int)(numOfTracks - 1);

                // The remembered value counts only tracks that are not audio-only, and this loop
                // turns it into a real track index. For example, take tracks Video, Audio, Both
                // and a remembered value of 1. Track 0 raises the count to 1, track 1 is skipped,
                // and track 2 matches, so the dialog opens at track 2.
                int virtualTrackIndex = 0;
                for (uint i = 0; i < numOfTracks; ++i)
                {
                    if (seq.GetTrackSourceCategories(i) != SourceCategories.Audio)
                    {
                        if (virtualTrackIndex == _AudioDuckingLastMasterTrack)
                        {
                            virtualTrackIndex = (int)i;
                            break;
                        }
                        else
                            virtualTrackIndex++;
                    }                    
                }

                // Goto the last selected master track
                AudioDuckingDialog.RunDialog(seq, (uint)virtualTrackIndex, 0);
            }
            else
            {   // Find the first legal Source track 
                // The search looks for the first track that is not audio-only and holds a
                // MediaRef, Image, MediaSubClip or Montage clip. When none is found,
                // FirstTrackOfJAM stays 0.
                for (uint i = 0; i < numOfTracks; i++)
                {
                    // find first non-audio track
                    if (seq.GetTrackSourceCategories(i) != SourceCategories.Audio)
                    {
                        ClipCount = seq.GetTrack(i).GetClipCount();
                        if (ClipCount != 0)
                        {
                            // Look for the first clip
                            for (uint j = 0; j < ClipCount; ++j)
                            {
                                IBaseClip theClip = seq.GetTrack(i).GetClip(j);

                                switch (theClip.ObjectType)
                                {
                                    case ObjectType.MediaRef:
                                    case ObjectType.Image:
                                    case ObjectType.MediaSubClip:
                                    case ObjectType.Montage:
                                        FirstTrackOfJAM = i;
                                        isFirstJAMFound = true;
                                        break;

                                    default:
                                        break;
                                }
                                // The break inside the switch leaves only the switch. The flag is
                                // what ends the clip loop and then the track loop.
                                if (isFirstJAMFound == true)
                                    break;
                            }

                            if (isFirstJAMFound == true)
                                break;
                        }
                    }
                }

               AudioDuckingDialog.RunDialog(seq, FirstTrackOfJAM, 0);

            }
        }
        public ICommand ToggleMagneticModeCommand
        {
            get
            {
                return _toggleMagneticCommand;
            }
        }

        private void ExecuteToggleMagnetic(object parameter)
        {
			// Flips magnetic tool mode without any feature check.
			IsMagneticToolMode = !IsMagneticToolMode;
        }
        public ICommand ToggleDynamicTransitionModeCommand
        {
            get
            {
                return _toggleDynamicTransitionCommand;
            }
        }

        private void ExecuteDynamicTransition(object parameter)
        {
			// Flips dynamic transition mode. Its CanExecute below gates it on the matching feature
			// flag.
			IsDynamicTransitionToolMode = !IsDynamicTransitionToolMode;
        }

        private bool CanExecuteDynamicTransition(object parameter)
        {
            IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PixieFeatureDynamicTransitionTool.ToString());
            return IsFeatureEnabled[PixieFeatureenum.PixieFeatureDynamicTransitionTool.ToString()];
        }

        private void ExecuteToggleTrackExpander(object parameter)
        {
            // Opening the mixer saves the current volume keyframe mode and then forces it on.
            // Closing restores the saved value and turns off the surround panel. The save must
            // come before the forced true, or the restored value would always be true.
            IsAudioMixerExpanded = !IsAudioMixerExpanded;
            if (IsAudioMixerExpanded)
            {
                _prevIsVolumeKeyFrameMode = IsVolumeKeyFrameMode;
                IsVolumeKeyFrameMode = true;
            }
            else
            {
                IsVolumeKeyFrameMode = _prevIsVolumeKeyFrameMode;
                IsSurroundPanelActivated = false;
            }
        }
        #endregion
        #region Timeline Toggles

        private void ExecuteFitSequencetoWindow(object parameter)
        {
            // The scroll flags are set first. Then the view starts at TimelineStart and spans up
            // to SequenceEnd when that is positive. For example, start 0 and end 120 give a span
            // of 120. Otherwise the span is TimelineEnd itself rather than a difference.
            ScrollState = ViewChangeStates.Visible 
                    | ViewChangeStates.Begin | ViewChangeStates.End;
          
            VisibleStartTime = TimelineStart;
            if(SequenceEnd > 0)
            {
                VisibleTimespan = SequenceEnd - TimelineStart;
            }
            else
            {
                VisibleTimespan = TimelineEnd;
            }
        }
        private void ExecuteShowEveryFrame(object parameter)
        {
            // Passes the reciprocal of the current span. For example, a span of 120 calls
            // Zoom(1/120).
            Zoom(1.0 / VisibleTimespan);
        }

        private void ExecuteToggleTrimModeCommand(object parameter)
        {
            //------------------------------------------------------
            // Check whether the user want to enter Trim mode
            //---------------------------------------------------------
            if (IsTrimMode == false)
            {
                //------------------------------------------------------
                // Check whether the "Shift" key is pressed
                //---------------------------------------------------------
                bool isShiftKeyPressed = (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                // Holding either Shift key picks InnerRight; otherwise the closest trim point is
                // selected at the scrubber time.
                TrimSelectType trimSelectType = isShiftKeyPressed ? (TrimSelectType.InnerRight) : (TrimSelectType.Closest);

                DoEditAction(EditActions.TRIM_POINT_SET, EditActionType.DoIt,
                    new EditActionParameterSetTrimPoint(ScrubberTime, uint.MaxValue, false, false, trimSelectType));
            }
            else
            {
                // _isLeavingTrimMode is true only while TRIM_POINT_CLEAR runs. Code reached during
                // that call can then tell a trim-mode exit from other clears.
                _isLeavingTrimMode = true;
                DoEditAction(EditActions.TRIM_POINT_CLEAR, EditActionType.DoIt);
                _isLeavingTrimMode = false;
            }
        }

        #endregion
    }
}
