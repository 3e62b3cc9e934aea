/*
 * Keeps the Movie Editor timeline's view state in step with the edited sequence. It handles
 * several concerns: edit-action dispatch (including a background check of dropped items for
 * purchasable music), rebuilding track views, track headers and mask headers when tracks change,
 * multi-camera virtual track lists, markers, and trim and mark in/out state. Document events drive
 * the refreshes. OnSetSequence, OnTrackStructureUpdate, OnSequenceChanged and
 * EndDocumentChangesProcessingOverride re-read the sequence and push results into notifying
 * properties. Shared state includes _markers, TrackStructure with the index-aligned
 * TrackHeaderModels list, and the static BraverenStudio virtual track lists. Shutdown must run
 * last to detach event handlers and shut down header models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipColoring;
using Braveren.NGStudio.EditorComponents.ClipPropertyModel;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.AssetWatcherService;
using Braveren.PinnacleServices.Commands.Clip;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Track;
using Braveren.PinnacleServices.Source;
using Braveren.PinnacleServices.VideoEngine.Operators;
using Braveren.PinnacleServices.VideoEngine;
using Braveren.PinnacleServices.Common;
using Res;
using MarkerGroup = Braveren.NGStudio.EditorComponents.ClipEditorComponents.MarkerGroup;
using Cyrofen.PinnacleServices.MultiCam;

using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices.RenderingJob;

using Braveren.NGStudio.Core.StudioSetting;
using Braveren.PinnacleServices.Capture.Defs;
using Braveren.PinnacleServices.TitleCad;

using S_RTFx2Wrapper;
using Braveren.DataModel;
using Braveren.PinnacleServices.Source.Gain;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;
using Braveren.PinnacleServices.Source.Lut;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
// The Timeline Model holds the state data for the track views, e.g. selection and indicators.
/*******************************************************************************/
/**                                                                            */                      
/** class TimelineModel. 
 *  
 * @brief 
 *         The Model class for the Movie Editor. 
 *
 * @details 
 *
 *******************************************************************************/
public partial class TimelineModel : SequenceModel,ITimelineModel,IEditActions,
    ICommandSequenceHolder, INestedObjectEditorHost, IStuffInsert, IVolumeOperator, IResolutionSettings
{
    #region EditAction

    /// <summary>
    /// Turns a clip-move parameter into a transition adjustment. The shift is ToTime minus FromTime
    /// on FromTrackIndex, anchored at FromTime. For example, moving from 10.0 to 12.0 gives Shift
    /// 2.0 and TargetPosition 10.0. Cancel succeeds without building a command.
    /// </summary>
    private IEditActionResult DoEditAction_moveTransition(EditActionType actionType, EditActionParameterBase parameter, bool testonly)
    {
        if( actionType == EditActionType.Cancel )
        {
            return EditActionResultBase.SuccessResult;
        }

        EditActionParameterClipMove param = parameter as EditActionParameterClipMove;
        // A parameter of any other type cannot describe a move, so the action fails.
        if( null == param )
        {
            return EditActionResultBase.ErrorResult;
        }

        ISequenceAdjustTransitionCommand command = CreateCommand<ISequenceAdjustTransitionCommand>();
        // Simulate actions run the command as a preview and DoIt runs it for real; testonly is
        // passed through so can-do queries do not change the document.
        command.Simulate = (actionType == EditActionType.Simulate ? true : false);
        command.SetSequence(GetSequence());
        command.SetEditMode(EditMode);
        command.TrackIndex = param.FromTrackIndex;
        command.Shift = (MTime) (param.ToTime - param.FromTime);
        command.UsePosition = true;
        command.TargetPosition = (MTime) param.FromTime;
        
        // The returned object is ErrorResult with only CanDo overwritten by the command outcome.
        IEditActionResult result = EditActionResultBase.ErrorResult;
        result.CanDo = ExecuteCommand(command, (actionType == EditActionType.Simulate ? true: false), testonly);

        return result;
    }

    /// <summary>
    /// Regard as Selecting Gain clip
    /// </summary>
    /// <param name="actionType"></param>
    /// <param name="testOnly"></param>
    private void SetIsGainCurClip(EditActionType actionType, bool testOnly)
    {
        // Only a real DoIt that is not a test call marks the gain clip as current; simulate and
        // can-do queries leave the flag unchanged.
        if (!testOnly && actionType == EditActionType.DoIt)
        {
            isGainCurClip = true;

            ResDebug.wPrintf(804u, 30u, "ExecuteEditAction\n");
            
        }
    }

    /// <summary>
    /// Purchase Music Project
    /// </summary>
    /// <param name="data"></param>
    private void CheckDargInsertData(object data)
    {
        // The drop payload is read as an IDataObject and only its DbObjectList format is used; any
        // other payload leaves dbObjectListData null and nothing happens.
        var dragDropData = data as IDataObject;
        var dbObjectListData = DataObjectHelper.GetData(dragDropData, DragDropFormats.DbObjectList) as IList<IDbObject>;
        if (dbObjectListData != null)
        {
            PurchaseMusicItem _Item = null;
            foreach (IDbObject dbObj in dbObjectListData)
            {
                // The PurchaseMusicItem comes from the first object for which Create returns
                // non-null, and that item then tests every later object in the list.
                if (_Item == null)
                {
                    _Item = PurchaseMusicItem.Create(dbObj);
                    
                }

                // Each object recognised as a purchase-music download preview is downloaded by its
                // record id. If no IPurchaseMusicManager is registered, it is skipped.
                if (_Item != null && _Item.IsPurchaseMusicDownLoadPreview(dbObj))
                {
                    IPurchaseMusicManager _Manger = PublicInterface.Get<IPurchaseMusicManager>();

                    if (_Manger != null)
                    {
                        _Manger.DownLoadMusic(dbObj.Record.Id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry point for performing an edit action. Without a document every action fails. Otherwise
    /// the action goes to ExecuteEditAction with testonly false, and then keyboard modes are
    /// adjusted for the action.
    /// </summary>
    protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
    {
        if (Document == null)
        {
            return EditActionResultBase.ErrorResult;
        }
        if (action == EditActions.CLIP_INSERT) 
        {
            // Only an insert with an EditActionParameterClipInsert parameter starts the purchase
            // check.
            EditActionParameterClipInsert insertParam = parameter as EditActionParameterClipInsert;
            if(insertParam != null)
            {
                // The drop data is checked on a separate STA thread, and the insert continues
                // without waiting for it. IsBackground means the thread does not keep the process
                // alive.
                Thread newThread = new Thread(new ParameterizedThreadStart(CheckDargInsertData));
                newThread.SetApartmentState(ApartmentState.STA);
                newThread.IsBackground = true;
                newThread.Start(insertParam.Data);
            }
        }
        else if (action == EditActions.ClipObjectEditingDrillDown)
        {
            // Drilling into a clip is refused for split-screen projects before ExecuteEditAction
            // is reached.
            if (SequenceHelper.IsEditSplitScreenProject(Sequence))
            {
                return EditActionResultBase.ErrorResult;
            }
        }

        IEditActionResult result = ExecuteEditAction(action, actionType, parameter, false);

        UpdateModeOnAction(action, actionType);

        return result;
    }

    /// <summary>
    /// Can-do query: it uses the same dispatch as OnEditAction but with testonly true, so nothing
    /// is executed. A missing document yields a message error result instead of ErrorResult.
    /// </summary>
    protected override IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
    {
        if ( Document == null )
        {
            return new EditActionMessageError();
        }
        return ExecuteEditAction(action, actionType, parameter, true);
    }

    /// <summary>
    /// When we set New sequence, we need remake track header item
    /// </summary>
    /// <param name="track"></param>
    /// <param name="trackIndex"></param>
    public override void OnTrackMetaDataRestore(ITrackViewStructure track, uint trackIndex)
    {
        // Builds the default property bag first, so values missing from saved metadata keep these
        // defaults. Mask tracks get TrackHeight arguments 30, 1000, 30 and all other tracks 40,
        // 1000, 80.
        var trackBag = new ValuePropertyBag("MetaData");
        var layoutBag = new ValuePropertyBag("TimelineViewGuid");
        ValuePropertyDouble vpTrackHeight;
        if (Sequence.GetTrack(trackIndex).GetTrackType() == TrackType.Mask)
        {
            vpTrackHeight = new ValuePropertyDouble("TrackHeight", "", 30, 1000, 30);
        }
        else
        {
            vpTrackHeight = new ValuePropertyDouble("TrackHeight", "", 40, 1000, 80);
        }

        layoutBag.Add(vpTrackHeight);
        ValuePropertyBool wfVisiable = new ValuePropertyBool("ShowWaveForm", "", true);
        layoutBag.Add(wfVisiable);

        trackBag.Add(layoutBag);

        // Saved XML under the "MetaData" key is merged over the defaults. When there is no
        // snapshot or no metadata, the defaults stand.
        IObjectSnapshot trackSnapshot = Document.GetObject(Sequence.GetTrackId(trackIndex));
        if (trackSnapshot != null)
        {
            string metadata = trackSnapshot.GetMetadata("MetaData");
            if (metadata != null)
            {
                //keep default values, and merge loaded sequence (override)
                trackBag.XMLMerge(metadata);
            }
        }
        // The freshly built bag replaces whatever bag the track view held before.
        track.PropertyBag = trackBag;
    }

    /// <summary>
    /// Returns the latest clip end time over all tracks, or 0 when there are no clips. For example,
    /// clips ending at 5.0 and 12.5 give 12.5. The track loop is bounded by the view's
    /// TrackStructure count, not the sequence's track count.
    /// </summary>
    public double GetLastClipTime()
    {
        double lastClipTime = 0;
        for (uint trackIdx = 0; trackIdx < TrackStructure.Count; trackIdx++)
        {
            ITrack track = Sequence.GetTrack(trackIdx);
            if (track != null)
            {
                uint numClips = track.GetTrackLength();
                for (uint clipIdx = 0; clipIdx < numClips; clipIdx++)
                {
                    double dClipEndTime = track.GetClipTime(clipIdx, 1);
                    if (dClipEndTime > lastClipTime)
                    {
                        lastClipTime = dClipEndTime;
                    }
                }
            }
        }
        return lastClipTime;
    }
    #endregion

    #region Insert Mode
    /// <summary>
    /// Reads true only when the private flag and IsInsertMode are both set. A change to
    /// IsInsertMode alone raises no notification for this property here.
    /// </summary>
    public bool IsTransitionInsertMode
    {
        get
        {
            // Combining with IsInsertMode keeps a stale transition flag from showing once insert
            // mode ends.
            return _isTransitionInsertMode && IsInsertMode;
        }
        private set
        {
            if (_isTransitionInsertMode != value)
            {
                _isTransitionInsertMode = value;
                OnPropertyChanged("IsTransitionInsertMode");
            }
        }
    }
    public bool IsInsertAllowed
    {
        get
        {
            return _isInsertAllowed;
        }

        set
        {
            if (_isInsertAllowed != value)
            {
                _isInsertAllowed = value;
                OnPropertyChanged("IsInsertAllowed");
            }
        }
    }

    public double InsertScrubberTime
    {
        get
        {
            return _insertScrubberTime;
        }

        set
        {
            // The incoming time is passed through OnRangeScrubberTime before it is stored. The
            // notification fires on every set, even when the value is unchanged.
            _insertScrubberTime = OnRangeScrubberTime(value);
            OnPropertyChanged("InsertScrubberTime");

            // The main scrubber is driven by the range-adjusted value, so both scrubbers show the
            // same time.
            ScrubberTime = _insertScrubberTime;
        }
    }
    #endregion

    #region Ruler Mode

    public bool IsRulerEnabled
    {
        get
        {
            return _isRulerEnabled;
        }

        set
        {
            if (_isRulerEnabled != value)
            {
                _isRulerEnabled = value;
                OnPropertyChanged("IsRulerEnabled");
            }
        }
    }

    public bool IsMarkInOutMode
    {
        get
        {
            return _isMarkInOutMode;
        }

        set
        {
            if (_isMarkInOutMode != value)
            {
                _isMarkInOutMode = value;
                // isMarkMode mirrors this property and is updated only when the value actually
                // changes.
                isMarkMode = _isMarkInOutMode;
                OnPropertyChanged("IsMarkInOutMode");
            }
        }
    }

    public bool IsAddTrackButtonVisible
    {
        get
        {
            // Hidden in multi-camera view. The property has no setter, and
            // RefreshIsTrimModeAllowed raises its notification when the timeline becomes empty.
            return !BraverenStudio.IsMultiCameraView;
        }
    }
    #endregion

    /*******************************************************************************/
    /**                                                                            */                      
    /**
     * @fn     OnTrackStructureUpdate
     * 
     * @brief Called when track is added or removed
     * 
     * @details
     */                                                                            
    /*******************************************************************************/
    protected override void OnTrackStructureUpdate()
    {
        // Reconciles the view-side track lists with the sequence's current track count. It reuses
        // entries by index, trims extras from the end and appends new ones.
        ResDebug.wPrintf(RD.User, RD.Refresh, "InitialTimelineUpdate \n");
        uint trackCount = Sequence.GetTrackCount();

        // Lazily creates the root structure and header collections on the first update.
        if (TrackStructure == null)
        {
           TrackStructure = new TrackViewStructure(true);
           TrackStructure.IsActive = true;
        }

        if (TrackHeaderModels == null)
        {
            TrackHeaderModels = new ObservableCollection<TrackHeaderModel>();
        }

        if (MaskTrackHeaderModels == null)
        {
            MaskTrackHeaderModels = new ObservableCollection<MaskTrackHeader>();
        }

        // deactivate all tracks
        for (int i = 0; i < TrackStructure.Count; i++)
        {
            // Every track view is inactive while the lists are reshaped and is reactivated in the
            // final loop.
            ITrackViewStructure trackstructure = TrackStructure[i];
            trackstructure.IsActive = false;
        }

        // get rid of excess tracks
        for (int i = TrackStructure.Count - 1; i >= trackCount; --i)
        {
            // Removal runs from the end down to trackCount, keeping TrackStructure and
            // TrackHeaderModels aligned index for index. For example, with 5 entries and 3 tracks,
            // indices 4 and 3 go. Each header is shut down before removal.
            TrackStructure.RemoveAt(i);
            TrackHeaderModels[i].Shutdown();
            TrackHeaderModels.RemoveAt(i);
        }

        // (re)activate tracks
        for (uint i = 0; i < trackCount; ++i)
        {
            ITrackViewStructure trackstruct;
            if (i < TrackStructure.Count)
            {
                // Existing structures are reused by position. Only indices beyond the current
                // count get a new structure plus a header bound to this model.
                trackstruct = TrackStructure[(int) i];
            }
            else
            {
                trackstruct = new TrackViewStructure(false);
                TrackStructure.Add(trackstruct);
                    
                TrackHeaderModel headModel = new TrackHeaderModel(trackstruct);
                
                headModel.SequenceModel = this;

                TrackHeaderModels.Add(headModel);
            }

            // Header visibility follows the sequence's collapsed state for every track on every
            // update, including reused ones.
            TrackHeaderModels[(int)i].IsTrackHeaderVisible = !(Sequence.IsTrackCollapsed(i));
                 
            // Metadata is restored for every track, so reused views also pick up the sequence's
            // saved heights and waveform flag.
            OnTrackMetaDataRestore(trackstruct, i);
        }

        for (int i = 0; i < TrackStructure.Count; i++)
        {
            ITrackViewStructure trackstructure = TrackStructure[i];
            trackstructure.IsActive = true;
        }

        RangeVisibleTimes();
       
        // The surround panel is closed when the track it pointed at no longer exists.
        if (SurroundPanelTrackIndex >= Sequence.GetTrackCount())
        {
            IsSurroundPanelActivated = false;
        }

        // Multi camera
        if (BraverenStudio.IsMultiCameraView)
        {
            // The multi-camera list depends on track order, so it is rebuilt after each structural
            // change in multi-camera view.
            CreateMultiCameraList();
        }
        //feature 17848:when add track for record voice,the ui of vk,gain tab may error
        if (_isTrackAdded && ViewKeyframesTrackStructure != null && _nTrackChangedIndex <= ViewKeyframesTrackStructure.TrackIndex)
        {
            // An added track at or above the keyframes track pushes it down one. For example, with
            // keyframes shown for track 3 and a track added at index 2, the view moves to track 4.
            ShowViewKeyframes(ViewKeyframesTrackStructure.TrackIndex + 1);
        }
        //this is when remove the track,update view keyframes tab,gain tab
        if (_isTrackRemoved && ViewKeyframesTrackStructure != null)
        {
            if (_nTrackChangedIndex < ViewKeyframesTrackStructure.TrackIndex)
            {
                // A track removed above the shown keyframes track moves the view up one index;
                // removing that very track hides the view.
                ShowViewKeyframes(ViewKeyframesTrackStructure.TrackIndex - 1);
            }
            else if (_nTrackChangedIndex == ViewKeyframesTrackStructure.TrackIndex)
            {
                HideViewkeyframes();
            }
        }
        // The add and remove flags are cleared so the next update does not shift the keyframes
        // index again.
        _isTrackAdded = false;
        _isTrackRemoved = false;
    }
    #region for control trackLable region"mask----show mask header"
    double GetTrackHeadHeight(int index)
    {
        // Returns 0 when there are no headers or the index is past the end. Heights below 50 are
        // reported as 50, so a 30-high track counts as 50 and an 80-high track as 80.
        if(null == TrackHeaderModels)
        {
            return 0;
        }
        if (TrackHeaderModels.Count <= index)
        {
            return 0;
        }
        double _height = TrackHeaderModels[index].Height;
        if (!(_height < 50))
        {
            return _height;
        }
        else
        {
            return 50;
        }
    }

    public double GetHeightByTrackIndex(int trackIndex)
    {
        // Returns the vertical centre of a track. It sums the heights of all tracks above it and
        // adds half of its own. For example, heights 80, 50 and 100 give 80 + 50 + 50 = 180 for
        // index 2.
        double height = 0;
        for (int i = 0; i < trackIndex; i++)
        {
            height += GetTrackHeadHeight(i);
        }
        height += GetTrackHeadHeight(trackIndex) / 2;
        return height;
    }
    
    /// <summary>
    /// update mask track header
    /// </summary>
    private void RefreshMaskTrackHeaderModels()
    {
        // Groups each run of consecutive mask tracks into one MaskTrackHeader. temp holds the
        // height accumulated since the end of the previous run, and maskHeight holds the current
        // run's height. The loop assumes TrackHeaderModels has one entry per sequence track.
        double temp = 0;
        double maskHeight = 0;
        uint vCenterIndex = Sequence.GetMainTrackIndex();
        int index = 0;
        for (int i = 0; i < TrackHeaderModels.Count; i++)
        {
            ITrack track = Sequence.GetTrack((uint)i);
            if (track.GetTrackType() == TrackType.Mask)
            {
                maskHeight += GetTrackHeadHeight(i);
                // The inner loop advances the shared index i through the run. After it, the outer
                // loop's increment moves past the first non-mask track, which has already been
                // added to temp.
                while(++i <TrackHeaderModels.Count)
                {
                    track = Sequence.GetTrack((uint)i);
                    if (track.GetTrackType() == TrackType.Mask)
                    {
                        maskHeight += GetTrackHeadHeight(i);
                    }
                    else
                    {
                        if (index >= MaskTrackHeaderModels.Count)
                        {
                            //Add new
                            MaskTrackHeader header = new MaskTrackHeader();
                            // Height minus 1 plus the bottom margin of 1 adds back to the run's
                            // full height. The top margin therefore measures only the gap since
                            // the previous run ended.
                            header.Height = maskHeight - 1;
                            header.Margin = new Thickness(0, temp, 0, 1);
                            // IsAboveMainTrack is set when the track right after the run is the
                            // main track.
                            header.IsAboveMainTrack = (i == vCenterIndex);
                            MaskTrackHeaderModels.Add(header);
                            index++;
                        }
                        else
                        {
                            MaskTrackHeaderModels[index].Height = maskHeight - 1;
                            MaskTrackHeaderModels[index].Margin = new Thickness(0, temp, 0, 1);
                            MaskTrackHeaderModels[index].IsAboveMainTrack = (i == vCenterIndex);
                            index++;
                        }
                        // Both counters restart, so the next header's margin counts only tracks
                        // after this run.
                        maskHeight = 0;
                        temp = 0;
                        break;
                    }
                }
                
                // When the run reached the last track, i equals the count here and
                // GetTrackHeadHeight adds 0.
                temp += GetTrackHeadHeight(i);//update y
            }
            else
            {
                temp += GetTrackHeadHeight(i);
            }
        } 
        
        // Mask tracks at the end of the list still get their own header.
        if (maskHeight != 0)
        {
            // A run that ends the track list is never followed by the main track, so its
            // IsAboveMainTrack is false.
            if (index >= MaskTrackHeaderModels.Count)
            {
                //Add new
                MaskTrackHeader header = new MaskTrackHeader();
                header.Height = maskHeight - 1;
                header.Margin = new Thickness(0, temp, 0, 1);
                header.IsAboveMainTrack = false;
                MaskTrackHeaderModels.Add(header);
                index++;
            }
            else
            {
                MaskTrackHeaderModels[index].Height = maskHeight - 1;
                MaskTrackHeaderModels[index].Margin = new Thickness(0, temp, 0, 1);
                MaskTrackHeaderModels[index].IsAboveMainTrack = false;
                index++;
            }
         }
        // Headers left over from an earlier layout with more runs are removed.
        while (MaskTrackHeaderModels.Count > index)
        {
            MaskTrackHeaderModels.RemoveAt(index);
        }
    }
    #endregion

#region Multi camera
    public void CreateMultiCameraList()
    {
        // With no sequence the static lists are left as they were. Otherwise they are cleared and
        // rebuilt from the tracks.
        if (Sequence == null)
        {
            return;
        }
        BraverenStudio.VirtualTrackList.Clear();
        BraverenStudio.VirtualTrackNum.Clear();
        AnalyseMultiCameraTrack();
        UpdateVirtualTrackNum();
    }

    private void AnalyseMultiCameraTrack()
    {
        if (Sequence == null)
        {
            return;
        }
        uint numTracks = Sequence.GetTrackCount();
        uint trackIdx = 0;
        for (; trackIdx < numTracks; trackIdx++)
        {
            // Skips ahead to the first MultiCam track.
            if (Sequence.GetTrackSourceCategories(trackIdx) == SourceCategories.MultiCam)
            {
                break;
            }
        }
        // Only the first contiguous run of MultiCam tracks is read. The method returns at the
        // first non-MultiCam track after it.
        for (; trackIdx < numTracks; trackIdx++)
        {
            if (Sequence.GetTrackSourceCategories(trackIdx) == SourceCategories.MultiCam)
            {
                string trackName = Sequence.GetTrackName(trackIdx);
                uint trackIndex;
                // masterClipID is kept across the clips of one track. A clip without a database
                // record reuses the previous clip's guid, or Guid.Empty if none came before it.
                Guid masterClipID = Guid.Empty;
                var iTrack = Sequence.GetTrack(trackIdx);
                if (iTrack != null)
                {
                    uint clipNum = iTrack.GetClipCount();
                    for (uint j = 0; j < clipNum; j++)
                    {
                        IBaseClip clip = iTrack.GetClip(j);
                        if (clip != null)
                        {
                            IDbObject dbobj = SequenceHelper.GetClipDbObject(clip);
                            if (dbobj != null && dbobj.Record != null)
                            {
                                masterClipID = dbobj.Record.Guid;
                            }
                            // Only clips exposing IMediaExtern produce an entry. Their own
                            // TrackIndex and TrackName override the sequence track's name.
                            IMediaExtern media = clip.As<IMediaExtern>();
                            if (media != null)
                            {
                                trackIndex = media.TrackIndex;
                                trackName = media.TrackName;
                                BraverenStudio.VirtualTrackInfo track = new BraverenStudio.VirtualTrackInfo(trackName, trackIndex, masterClipID);
                                BraverenStudio.VirtualTrackList.Add(track);
                            }
                        }
                    }
                }
            }
            else
                return;
        }
    }

    private void UpdateVirtualTrackNum()
    {
        // Fills VirtualTrackNum with each distinct trackIndex in ascending order. For example,
        // indices 2, 0, 2, 1 sort to 0, 1, 1... no: they sort to 0, 1, 2, 2 and yield 0, 1, 2.
        if (BraverenStudio.VirtualTrackList.Count == 0)
            return;
        BraverenStudio.VirtualTrackList.Sort(CompareByTrackIndex);

        uint j = BraverenStudio.VirtualTrackList[0].trackIndex;
        BraverenStudio.VirtualTrackNum.Add(j);
        for (int i = 1; i < BraverenStudio.VirtualTrackList.Count; i++)
        {
            // After sorting, duplicates are adjacent and equal to j, so only a strictly larger
            // index starts a new entry.
            if (j < BraverenStudio.VirtualTrackList[i].trackIndex)
            {
                j = BraverenStudio.VirtualTrackList[i].trackIndex;
                BraverenStudio.VirtualTrackNum.Add(j);
            }
        }
    }
    private int CompareByTrackIndex(BraverenStudio.VirtualTrackInfo x, BraverenStudio.VirtualTrackInfo y)
    {
        // Orders entries by ascending trackIndex.
        return x.trackIndex.CompareTo(y.trackIndex);

    }
#endregion
    /// <summary>
    /// Trim mode may be refreshing when a document change is done. 
    /// The only way to know is to override EndDocumentChangesProcessingOverride. 
    /// However, the trim mode must be calculated at the end of the normal code so that 
    /// document changes have been updates.
    /// Since the trim mode refresh also affect the mark in/mark out, the mark in/out refresh 
    /// is also done at the end.
    /// </summary>
    protected override void EndDocumentChangesProcessingOverride(
        DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, ref bool bForceRefresh)
    {
        // Trim allowance and add-track state are left alone while the document is only simulating
        // a change.
        if (! IsDocumentSimulating)
        {
            // While already in trim mode, IsTrimModeAllowed reads true regardless, so the probe is
            // skipped.
            if (! IsTrimMode)
            {
                RefreshIsTrimModeAllowed();
            }
            
            RefreshCanAddTrack();
        }

        // Mark in/out is refreshed after the trim refresh and on simulated changes too, because
        // the trim refresh may clear the marks.
        RefreshMarkInOut();
    }

    /// <summary>
    /// Someone has droped clip to timeline or has Insert clip ...
    /// </summary>
    /// <param name="snapshot"></param>
    /// <param name="info"></param>
    /// <returns></returns>
    protected override bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info)
    {
        // The base class handles the change first, and its return value is passed back unchanged.
        bool retVal = base.OnSequenceChanged(snapshot, info);

        ObjectChangeType changeType = info.ChangeType;
        if ( changeType == ObjectChangeType.MetaData )
        {
            // The marker list is re-read from the sequence only for metadata changes.
            Marker_Update();
        }

        UpdateVolume();

        ProcessInsertedClips();

        if (IsTrimMode)
        {
            // The trim point count is only announced while trim mode is on.
            OnPropertyChanged("TrimPointsCount");
        }
        OnPropertyChanged("IsMotionTrackEditEnable");
        OnPropertyChanged("IsMatchColorEditEnable");

        return retVal;
    }

    /*******************************************************************************/
    /**                                                                            */                      
    /**
     * @fn     OnSetSequence
     * 
     * @brief Called when a new document (a new sequence in the model only) is loaded into the model. 
     * 
     * @details
     */                                                                            
    /*******************************************************************************/
    protected override void OnSetSequence() 
    {
       // Trim mode is read from the sequence before RefreshIsTrimModeAllowed runs, because
       // IsTrimModeAllowed ORs in IsTrimMode.
       base.OnSetSequence(); 
       IsTrimMode = Sequence.IsTrimMode();
       // Pending inserted-clip tracking from the previous sequence is dropped.
       _insertedClips = null;
       RefreshIsTrimModeAllowed();
       RefreshCanAddTrack();
       UpdateVolume();
       RefreshMarkInOut();
    }

    // * * * * * * * * * * * * * * * * * * * * * * * * * *
    //   Markers
    // * * * * * * * * * * * * * * * * * * * * * * * * * *

    // Marker list
    /// <summary>
    /// The list of markers.
    /// </summary>
    public virtual IMarkerList Markers
    {
        get
        {
            // The list's frame rate is updated on every read, so it always uses the current
            // sequence's rate.
            _markers.FrameRate = FrameRate;
            return _markers;
        }
    }

    // Event handling
    private void Marker_Update()
    {
        // Every marker handler here does nothing unless the NLE feature is enabled.
        if (!IsFeatureEnabled[PixieFeatureenum.icmFeatureNLE.ToString()])
            return;

        IObjectSnapshot sequence = Sequence.As<IObjectSnapshot>();
        // Rebuilds _markers from the sequence's snapshot.
        MarkersCommandsHandler.UpdateList(sequence, _markers);
    }

    private void Marker_ModifyMarker(int Index, string title, MTime position, MTime duration, string comment, int color, bool bCommit)
    {
        if (!IsFeatureEnabled[PixieFeatureenum.icmFeatureNLE.ToString()])
            return;

        // If not committing, start mod
        DoEditAction(EditActions.ModifyMarkerBegin,
                     bCommit ? EditActionType.DoIt : EditActionType.Simulate);

        // Works around CP-29704
        MTime positionSafe = position.Align(VideoFormat.FrameLength);
        // Position and duration are aligned to the video frame length before the command is
        // issued.
        MTime durationSafe = duration.Align(VideoFormat.FrameLength);
        
        MarkersCommandsHandler.ModifyMarker(CommandSequence, Sequence, (IMarkersListItem)_markers[Index], title, positionSafe, durationSafe, comment, color, bCommit);
    }

    private void Marker_Add()
    {
        if (!IsFeatureEnabled[PixieFeatureenum.icmFeatureNLE.ToString()])
            return;        

        // The title is the translated prefix plus a counter. The post-increment advances the
        // counter for the next marker, whether or not the add succeeds.
        string title = StringTranslator.GetString("MECNS.MarkerTitle") + (_markers.NextInsertMarkerIdx++);
        // New markers sit at the scrubber with zero duration and use the currently selected marker
        // colour.
        MarkersCommandsHandler.AddMarker(CommandSequence, Sequence, title, (MTime) ScrubberTime, new MTime(0f), _markers.Properties.CurrentMarkerColorIdx);
    }

    private void Marker_Delete()
    {
        if (!IsFeatureEnabled[PixieFeatureenum.icmFeatureNLE.ToString()])
            return; 

        // The list finds the marker under the playhead itself. Its DeleteMarker event is routed to
        // Marker_DeleteMarker.
        _markers.DeleteMarkerUnderPlayhead();
    }

    private void Marker_DeleteMarker(int Index)
    {
        if (!IsFeatureEnabled[PixieFeatureenum.icmFeatureNLE.ToString()])
            return;

        MarkersCommandsHandler.DeleteMarker(CommandSequence, Sequence, Index);
    }

    private void OnMarkersPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only the list's SeekToTime change is acted on. It is ignored while the user is scrubbing
        // or the player is playing.
        if (e.PropertyName == "SeekToTime")
        {            
            if ( ! IsScrubbing )
            {
                if ( TimelinePlayer == null || TimelinePlayer.State != PlayerStates.PS_Playing )
                {
                    // Seek timeline to marker time
                    IsScrubbing = true;
                    // IsScrubbing is raised only for this single assignment and lowered straight
                    // after it.
                    ScrubberTime = (double) Markers.SeekToTime;
                    IsScrubbing = false;

                    // Only bother if we are seeking, for consistency with the above condition
                    MoveView((MTime) ScrubberTime);
                }
            }    
        }
    }

    /*******************************************************************************/
    /**                                                                            */                      
    /**
     * @fn     Shutdown
     * 
     * @brief Shutdown
     * 
     * @detail Dispose the object and clear all memory.
     */                                                                            
    /*******************************************************************************/
    public override bool Shutdown()
    {
        // Detaches every handler attached to the markers, the asset database query and the message
        // transceiver, then disposes the asset database client. Removing a freshly created
        // delegate works because delegates compare by target and method.
        _markers.ModifyMarker -= new MarkerList.ModifyMarkerDelegate<int, string, MTime, MTime, string, int, bool>(Marker_ModifyMarker);
        _markers.DeleteMarker -= new System.Action<int>(Marker_DeleteMarker);
        _markers.PropertyChanged -= new PropertyChangedEventHandler(OnMarkersPropertyChanged);
        _assetDbQuery.AssetDbChanged -= new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
        _messageTransceiver.MessageActivity -= new EventHandler<AssetMessageActivityEventArgs>(OnMessageReceiveActivity);
        _assetDbClient.Dispose();

        // Header models are shut down before the collection is cleared and before the base class
        // shuts down. The method always returns true.
        for (int i = TrackHeaderModels.Count, ix = 0; ix < i; ix++)
        {
            TrackHeaderModels[ix].Shutdown();
        }
        TrackHeaderModels.Clear();
        base.Shutdown();

        MemDebug.ShouldCollect(this, this.GetType().Name, "Model");
        return true;
    }

    /// <summary>
    /// some action may change once mode
    /// </summary>
    /// <param name="action"></param>
    /// <param name="actionType"></param>
    private void UpdateModeOnAction(EditActions action, EditActionType actionType)
    {
        // Ending a scrub clears the Control modifier state; all other actions leave the modes as
        // they are.
        if (action == EditActions.ScrubOff)
        {
            ControlMode = false;
        }
         
    }

    #region Modes
    /// <summary>
    /// Rename StandardSelectionMode to AltMode
    /// </summary>
    public bool AltMode
    {
        get { return _altMode; }
        set
        {
            // Alt mode can only turn on when the movie editor feature is enabled; otherwise any
            // request stores false.
            bool enableAltMode = value && _pixie.IsFeatureEnabled(PixieFeatureenum.icmFeatureMovieEditor);
            if (_altMode != enableAltMode)
            {
                _altMode = enableAltMode;
                OnPropertyChanged("AltMode");
            }
        }
    }

    public bool InsMode
    {
        get { return _insMode; }
        set { if (_insMode != value) { _insMode = value; OnPropertyChanged("InsMode"); } }
    }

    public bool ControlMode
    {
        get { return _controlMode; }
        set { if (_controlMode != value) { _controlMode = value; OnPropertyChanged("ControlMode"); } }
    }

    public bool ShiftMode
    {
        get { return _shiftMode; }
        set { if (_shiftMode != value) { _shiftMode = value; OnPropertyChanged("ShiftMode"); } }
    }

    protected override void OnKeyboardCtrlModeChanged()
    {
        // Each keyboard modifier change is copied into its notifying property, which notifies only
        // on a real change.
        ControlMode = KeyboardModeControl;
    }

    protected override void OnKeyboardShiftModeChanged()
    {
        ShiftMode = KeyboardModeShift;
    }

    protected override void OnKeyboardAltModeChanged()
    {
        AltMode = KeyboardModeAlt;
    }


    protected override void OnKeyboardInsModeChanged()
    {
        InsMode = KeyboardModeIns;
    }
    #endregion

    #region Trim
    /// <summary>
    /// Returns true if and only if trimming mode is allowed.
    /// </summary>
    public bool IsTrimModeAllowed
    {
        get
        {
            // Reads true while trim mode is active, even if the last probe said trimming was not
            // allowed.
            return _isTrimModeAllowed || IsTrimMode;
        }
        private set
        {
            if (_isTrimModeAllowed != value)
            {
                _isTrimModeAllowed = value;
                OnPropertyChanged("IsTrimModeAllowed");
            }
        }
    }

    /// <summary>
    /// Get the total number of clips in the sequence.
    /// </summary>
    /// <returns></returns>
    private uint FindClipNum()
    {
        // Counts clips over every track in the sequence and skips null tracks. For example, tracks
        // with 3, 0 and 2 clips give 5.
        uint totalClipNum = 0;
        for (uint trIndex = 0; trIndex < Sequence.GetTrackCount(); ++trIndex)
        {
            ITrack track = Sequence.GetTrack(trIndex);
            if (track != null)
            {
                totalClipNum += track.GetTrackLength();
            }
        }
        return totalClipNum;
    }

    private void RefreshIsTrimModeAllowed()
    {
        // Newer editor pattern. It suppresses viewmodel updates.
        if (SkipRefreshMarkInOut)
        {
            return;
        }

        // Allowance is probed by asking whether setting a trim point at TimelineStart could be
        // done, without executing it.
        IsTrimModeAllowed = CanDoEditAction(
            EditActions.TRIM_POINT_SET,
            EditActionType.DoIt,
            new EditActionParameterSetTrimPoint(TimelineStart, 0, false, false, TrimSelectType.Unknown)).CanDo;

        // After we load XML project, we want the mark in/out to be displayed.
        // Since at the beginning we don't have any clip on the timeline before we drag the clip and drop it on the timeline,
        // the mark in/out is false (no timeline MarkIn/MarkOut displayed).  
        // After we drop the clip, we want the mark in/out to be displayed again.
        if (FindClipNum() > 0)
        {
            // Any clip on the timeline enables mark in/out editing.
            IsMarkInOutEdit = true;
        }
        else
        {
            // An empty timeline resets marks to their unassigned forms (MarkIn 0, MarkOut NaN, as
            // RefreshMarkInOut uses). It turns all mark modes off and forces trim allowance false,
            // overriding the probe.
            MarkIn = 0;
            MarkOut = double.NaN;
            IsMarkInOutMode = false;
            isMarkInMode = isMarkOutMode = false;
            IsMarkInOutEdit = false;
            // Clear these properties too, otherwise the mark in/out area is not clean.
            IsTrimModeAllowed = false;
            OnPropertyChanged("IsAddTrackButtonVisible");
        }
    }

    private void RefreshCanAddTrack()
    {
        // Makes the insert-first-track command re-evaluate its CanExecute after a document change.
        _insertFirstTrackCommand.OnCanExecuteChanged();
    }

    private void RefreshMarkInOut()
    {
        // Newer editor pattern. It suppresses viewmodel updates.
        if (SkipRefreshMarkInOut)
        {
            return;
        }

        // An optional veto: a null delegate allows the refresh, and a delegate returning false
        // skips it.
        if(null !=  CanRefreshMarkEvent)
        {
            if (!CanRefreshMarkEvent())
            {
                return;
            }
        }

        MTime markIn, markOut;
        bool markinoutState = false;
        // Unassigned marks map to MarkIn 0 and MarkOut NaN with their states false. For example,
        // an assigned mark in of 3.0 and an unassigned mark out give MarkIn 3, MarkOut NaN and
        // IsMarkInOutMode true.
        Sequence.GetTimelineMarkInOut(out markIn, out markOut);
        if (markIn.IsUnassigned)
        {
            MarkIn = 0;
            isMarkInMode = false;
            MarkInState = false;
        }
        else
        {
            MarkIn = (double) markIn;
            isMarkInMode = true;
            MarkInState = true;
            markinoutState = true;
        }

        if (markOut.IsUnassigned)
        {
            MarkOut = double.NaN;
            isMarkOutMode = false;
            MarkOutState = false;
        }
        else
        {
            MarkOut = (double)markOut;
            isMarkOutMode = true;
            MarkOutState = true;
            markinoutState = true;
        }
        // Mark mode is on when either mark is assigned.
        IsMarkInOutMode = markinoutState;
    }

    // Using the already preset values in markin and markout update the project to match it. 
    // This uses a hack that allows us to revert to an unassigned mark in point by explicitly 
    // registering a false state. 
    private void SetMarkInOutToSequence(bool simulate)
    {
        ISequenceSetTimelineMarkInOut cmd = CreateCommand<ISequenceSetTimelineMarkInOut>();
        cmd.SetSequence(Sequence.ObjectId);
        cmd.SetEditMode(EditMode);
        // The state flags, not the stored times, decide assignment. A false MarkInState writes
        // Unassigned even though MarkIn holds 0, which is how a mark is cleared.
        cmd.MarkIn = MarkInState ? new MTime(MarkIn) : MTime.Unassigned;
        cmd.MarkOut = MarkOutState ? new MTime(MarkOut) : MTime.Unassigned;
        // simulate is passed through, while testonly is always false, so the command runs.
        ExecuteCommand(cmd, simulate, false);
    }

    public override bool IsStaticTrimMode
    {
        get
        {
            // Reports false while trim mode is being left, even if the base class still considers
            // static trim active.
            return !_isLeavingTrimMode && base.IsStaticTrimMode;
        }
    }

    #endregion

}//class
}//namespace
