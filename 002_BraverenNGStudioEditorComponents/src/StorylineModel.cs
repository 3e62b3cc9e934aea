/*
 * Presents the story track of a sequence as a flat list of story items (clips and gaps) and turns
 * user input on that list into sequence commands. Document change notifications lead to
 * RefreshSequenceProperties, which reloads the track, the story items, the protection and trim
 * flags and the focus. RefreshStoryItems compares old and new items by Id so the view learns which
 * indexes were added, removed or moved. Edit actions from drag and drop or from keyboard commands
 * go through OnEditAction or OnCanEditAction into ExecuteEditAction, which builds a command from
 * storyline indexes and runs it as a simulation, a test or for real. Drag state is kept in fields
 * across repeated DoDragDrop calls and is reset when a drop is done or cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using ID = Braveren.PinnacleServices.ID;
  using AssetDbFxRecord = Braveren.PinnacleServices.AssetDb.DbFxRecord;
  using DbSubRecord = Braveren.PinnacleServices.AssetDb.DbSubRecord;
  using IDbObject = Braveren.PinnacleServices.AssetDb.IDbObject;
  using PinnacleOperatorId = Braveren.PinnacleServices.OperatorId;
  using ICommand = System.Windows.Input.ICommand;

  /// <summary>
  /// Storyline indexes count every story item, gaps included, while clip indexes count only the
  /// clips of the track; most public members take storyline indexes and convert them through
  /// StoryItems before talking to the sequence or track.
  /// </summary>
  internal class StorylineModel : SequenceModel, IStorylineModelInternal
  {
    private readonly ModelCommand _deleteSelectionCommand;
    private readonly ModelCommand _clearSelectionCommand;
    private readonly ModelCommand _selectAllCommand;
    private readonly ModelCommand _navigateCommand;
    private readonly ModelCommand _toggleFocusedClipSelectionCommand;
    private IEditActions _editingHandler;
    private ITrack _track;
    /// <summary>
    /// Set at the start of a document change batch when the story track index moved or no structure
    /// exists, read while the batch is processed, and cleared at its end.
    /// </summary>
    private bool _isTrackStructureDirty;
    /// <summary>
    /// Items in timeline order as returned by the sequence; a gap item carries uint.MaxValue as its
    /// clip index.
    /// </summary>
    private IList<IStoryItem> _storyItems;
    
    private SmartButtonModes _smartEditingMode;
    
    /// <summary>
    /// Storyline index of the focused item, or uint.MaxValue when the sequence reports no focus on
    /// the story track.
    /// </summary>
    private uint _focusedIndex;
    private uint _visibleStartIndex;
    private uint _visibleCenterIndex;
    private uint _visibleEndIndex;
    private MTime _visibleStartTime;
    private MTime _visibleEndTime;
    private bool _isActive;
    private bool _isProtected;
    private bool _isMediaPresent;
    private bool _isAnimated;

    private bool _isDragDropAllowed;
    private bool _isLogicalDragMode;
    private bool _isDragDropMode;
    private bool _isInsertAllowed;
    private bool _isReplaceMode;
    /// <summary>
    /// Chosen when drag mode is entered and kept until a drop is done or cancelled;
    /// RefreshStoryItems also reads it to decide whether to ask for drop indication items.
    /// </summary>
    private StorylineDragDropAction _dragDropAction;
    /// <summary>
    /// Raw insert position; the public getter hides it as uint.MaxValue whenever drag mode is off.
    /// </summary>
    private uint _insertStorylineIndex;
    private StorylineChangeInfo _changeData;

    public event SelectionChangedHandler SelectionChanged;
    
    public event Action<uint> FocusChanged;
    public event GetMarkInMarkOutEventHandler GetMarkInMarkOut;

    /// <summary>
    /// Drop zone of the last executed action, used to skip repeated simulations while the pointer
    /// stays over the same zone.
    /// </summary>
    private StorylineDropZoneInfo _lastDropInfo = StorylineDropZoneInfo.Invalid;
    
    /// <summary>
    /// Drag and drop and animation start enabled; setting them through the properties also raises
    /// their change notifications.
    /// </summary>
    public StorylineModel()
    {
      IsDragDropAllowed = true;
      IsAnimated = true;
      // Each command gets a null second argument, so none of them has its own can-execute check
      // here; the execute methods check their own preconditions.
      _deleteSelectionCommand = new ModelCommand(ExecuteDeleteSelection, null);
      _clearSelectionCommand = new ModelCommand(ExecuteClearSelection, null);
      _selectAllCommand = new ModelCommand(ExecuteSelectAll, null);
      _navigateCommand = new ModelCommand(ExecuteNavigate, null);
      _toggleFocusedClipSelectionCommand = new ModelCommand(ExecuteToggleFocusedClipSelection, null);
    }

    /// <summary>
    /// Deactivating first unhooks document change notifications and deactivates the track structure
    /// before the base class shuts down, so no refresh runs during shutdown.
    /// </summary>
    public override bool Shutdown()
    {
      IsActive = false;
      base.Shutdown();
      MemDebug.ShouldCollect(this, GetType().Name, "Model");
      return true;
    }

    public override string Description
    {
      get
      {
        return "StorylineModel";
      }
    }

    /// <summary>
    /// True once both a document and a sequence are set; most refresh and edit paths do nothing or
    /// return an error until then.
    /// </summary>
    bool IsStorylineInitialized
    {
      get { return Document != null && Sequence != null; }
    }
    
    #region Drag and Drop support
    
    public StorylineChangeInfo ChangeData
    {
      get { return _changeData; }
    }
    
    /// <summary>
    /// Reloads StoryItems from the sequence and, when the track itself did not change and an older
    /// list exists, returns which storyline indexes were removed, added or moved. Both lists are
    /// copied with their original indexes and sorted by item Id, then walked together like a merge.
    /// For example, old Ids [5,2,9] and new Ids [2,9,7] sort to 2,5,9 and 2,7,9: Id 2 maps index 1
    /// to 0, Id 5 is removed at old index 0, Id 7 is added at new index 2, and Id 9 maps 2 to 1.
    /// </summary>
    StorylineChangeInfo RefreshStoryItems()
    {
      StorylineChangeInfo Result = new StorylineChangeInfo();
      
      // A changed track means the caller must treat everything as new, so no per-item difference
      // is calculated in that case.
      Result.IsTrackChanged = _isTrackStructureDirty;

      IList<IStoryItem> OldItems = StoryItems;
      // Change is Track or not enough data to compare then we need to refresh everything
      // When drag drop in progress we want to add to the Storyline items drop indication 
      StoryItems = Sequence.GetStorylineItems(IsDocumentSimulating && !_isReplaceMode && _dragDropAction != StorylineDragDropAction.None && _dragDropAction != StorylineDragDropAction.FilterInsert);
      // Track is not changed and we have some back up information then we need to calculate differences
      if (OldItems != null && !_isTrackStructureDirty)
      {
        // Sort Old information our selves to be able to work with startIndex
        int OldCount = OldItems.Count;
        // Each entry keeps the item's position in the unsorted list, since the sort by Id would
        // otherwise lose it.
        StoryItemInfo[] OldSortedInfos = new StoryItemInfo[OldCount];
        for (uint i = 0; i < OldCount; ++i)
        {
          OldSortedInfos[i] = new StoryItemInfo(i, OldItems[(int) i]);
        }
        Array.Sort(OldSortedInfos,
                   delegate(StoryItemInfo x, StoryItemInfo y)
                     {
                       return x.Item.Id > y.Item.Id ? 1 : (x.Item.Id < y.Item.Id ? -1 : 0);
                     });
        // Sort New information our selves to be able to work with startIndex
        int NewCount = StoryItems.Count;
        StoryItemInfo[] NewSortedInfos = new StoryItemInfo[NewCount];
        for (uint i = 0; i < NewCount; ++i)
        {
          NewSortedInfos[i] = new StoryItemInfo(i, StoryItems[(int) i]);
        }
        Array.Sort(NewSortedInfos,
                   delegate(StoryItemInfo x, StoryItemInfo y)
                     {
                       return x.Item.Id > y.Item.Id ? 1 : (x.Item.Id < y.Item.Id ? -1 : 0);
                     });

        int OldIndex = 0;
        int NewIndex = 0;
        // Each flag stays true while its list still has unread entries; an empty list starts the
        // flag as false.
        bool IsOldContinue = OldCount > 0;
        bool IsNewContinue = NewCount > 0;
        // Placeholder for a finished list; it is only read when the matching flag is false, and
        // each branch checks the flags before comparing Ids.
        StoryItemInfo DefaultInfo = new StoryItemInfo();
        while (IsOldContinue || IsNewContinue)
        {
          StoryItemInfo OldItem = (IsOldContinue) ? OldSortedInfos[OldIndex] : DefaultInfo;
          StoryItemInfo NewItem = (IsNewContinue) ? NewSortedInfos[NewIndex] : DefaultInfo;
          // If Old index are available and higher then new, then we have an removal!
          if (IsOldContinue && (!IsNewContinue || NewItem.Item.Id > OldItem.Item.Id))
          {
            ++OldIndex;
            IsOldContinue = OldIndex < OldCount;
            Result.RemovedIndexes.Add(OldItem.StorylineIndex);
          }
            // if New index are available and higher then Old index, then we have an additional!
          else if (IsNewContinue && (!IsOldContinue || NewItem.Item.Id < OldItem.Item.Id))
          {
            ++NewIndex;
            IsNewContinue = NewIndex < NewCount;
            Result.AddedIndexes.Add(NewItem.StorylineIndex);
          }
            // if both item data are equal we can compare it
          else if (OldItem.Item.Id == NewItem.Item.Id)
          {
            ++OldIndex;
            ++NewIndex;
            IsOldContinue = OldIndex < OldCount;
            IsNewContinue = NewIndex < NewCount;
            Result.IndexChanges.Add(new KeyValuePair<uint, uint>(OldItem.StorylineIndex, NewItem.StorylineIndex));
          }
        }
      }
      return Result;
    }

    /// <summary>
    /// The order matters: Track must be set before IsMediaPresent reads its clip count, and
    /// StoryItems must be refreshed before the focus is converted, because
    /// ClipIndexToStorylineIndex looks up items by time.
    /// </summary>
    void RefreshSequenceProperties()
    {
      uint StoryTrackId = Sequence.GetStoryTrackIndex();
      Track = Sequence.GetTrack(StoryTrackId);
      _changeData = RefreshStoryItems();
      IsMediaPresent = Track.GetClipCount() > 0;
      IsProtected = Sequence.IsTrackProtected(StoryTrackId);
      IsTrimMode = Sequence.IsTrimMode();

      uint tindex, cindex;
      // Focus counts only when the sequence reports it on the story track with a real clip index;
      // anything else clears it to uint.MaxValue.
      if (Sequence.GetFocus(out tindex, out cindex) && tindex == StoryTrackId && cindex != uint.MaxValue)
        FocusedIndex = ClipIndexToStorylineIndex(cindex);
      else
        FocusedIndex = uint.MaxValue;
    }

    /// <summary>
    /// Runs before changes are applied, so the story track index is compared with the index the
    /// current structure was built for.
    /// </summary>
    protected override void BeginDocumentChangesProcessingOverride(DocumentChangeType changeType,
                                                                   IList<ObjectChangedInfo> changedInfos)
    {
      // We need to refresh only if sequence track structure will be changed
      // The track structure is only changedIf StoryTrackIndex are changed
      _isTrackStructureDirty = TrackStructure == null || TrackStructure.TrackIndex != Sequence.GetStoryTrackIndex();
    }
    
    /// <summary>
    /// Dropping the structure makes the next structure update build one for the new sequence's
    /// story track.
    /// </summary>
    protected override void OnSetSequence()
    {
      base.OnSetSequence();
      
      // When sequence changed then we need to reinitialize tracks structure
      TrackStructure = null;
      UpdateGetVideoFormat();

      RefreshSequenceProperties();
    }

    /// <summary>
    /// An attach that changes the video format schedules a full view refresh after the change
    /// batch; properties are always reloaded, and the dirty flag is returned to the base class.
    /// </summary>
    protected override bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info)
    {
      ObjectChangeType ChangeType = info.ChangeType;
      if (ChangeType == ObjectChangeType.Attach && UpdateGetVideoFormat())
        PostDocumentChangedAction(RefreshView);

      // If Story track Index will be changed then it will force track refresh and we need mark structure as dirty
      // to inform clips about changes
      if (_isTrackStructureDirty && TrackStructure != null)
      {
        TrackStructure.IsActive = false;
      }

      RefreshSequenceProperties();

      return _isTrackStructureDirty;
    }

    /// <summary>
    /// The new structure takes the current active state so a hidden storyline does not start
    /// listening.
    /// </summary>
    protected override void OnTrackStructureUpdate()
    {
      // Story track are changed, we need to change track clips
      TrackStructure = new StorylineViewStructure(Sequence.GetStoryTrackIndex(), IsActive);
      OnPropertyChanged("TrackIndex");
    }

    protected override void EndDocumentChangesProcessingOverride(DocumentChangeType changeType,
                                                                 IList<ObjectChangedInfo> changedInfos,
                                                                 ref bool bForceRefresh)
    {
      // An undo that reports no changed objects gives nothing to compare, so everything is
      // reloaded and a forced refresh is requested.
      if (changeType == DocumentChangeType.Undo)
      {
        if (changedInfos == null || changedInfos.Count == 0)
        {
          RefreshSequenceProperties();

          bForceRefresh = true;
        }
      }

      // Cleared for the next batch, so a later change without a track move is handled as a
      // per-item difference.
      _isTrackStructureDirty = false;
    }
    #endregion
    
    #region Editing region

    public IEditActions EditingHandler
    {
      set
      {
        _editingHandler = value;
      }
    }

    /// <summary>
    /// Turning the storyline on or off hooks or unhooks document changes and then refreshes it;
    /// setting the same value does nothing.
    /// </summary>
    public bool IsActive
    {
      get
      {
        return _isActive;
      }
      set
      {
        if (_isActive != value)
        {
          _isActive = value;
          
          OnIsActiveChanged();

          OnPropertyChanged("IsActive");
        }
      }
    }

    /// <summary>
    /// Returns early before initialization, which also keeps TrackStructure from being touched
    /// before a sequence exists.
    /// </summary>
    void OnIsActiveChanged()
    {
      if (!IsStorylineInitialized)
        return;

      if (IsActive)
      {
        HookDocumentChanges(true);
      }
      else
      {
        UnhookDocumentChanges();
      }

      TrackStructure.IsActive = IsActive;
      
      Refresh();
    }

    /// <summary>
    /// Both guards are needed: an inactive storyline is not listening to changes, and an
    /// uninitialized one has no sequence to read.
    /// </summary>
    void Refresh()
    {
      if (!IsActive)
        return;

      if (!IsStorylineInitialized)
        return;


      RefreshSequenceProperties();

      RefreshView();
    }

    /// <summary>
    /// A document set while inactive must not leave change hooks or an active structure behind.
    /// </summary>
    protected override void OnSetDocument()
    {
      if (!IsStorylineInitialized)
        return;

      if (!IsActive)
      {
        UnhookDocumentChanges();
        if (TrackStructure != null)
          TrackStructure.IsActive = false;
      }
    }

    /// <summary>
    /// Set during a drag while an insert or filter drop is being simulated, and cleared on cancel,
    /// on failure or on a protected track; the view reads it to show the drop indication.
    /// </summary>
    public bool IsInsertAllowed
    {
      get
      {
        return _isInsertAllowed;
      }
      private set
      {
        if (_isInsertAllowed != value)
        {
          _isInsertAllowed = value;
          OnPropertyChanged("IsInsertAllowed");
        }
      }
    }

    public bool IsReplaceMode
    {
      get { return _isReplaceMode; }
      private set
      {
        if (_isReplaceMode != value)
        {
          _isReplaceMode = value;
          OnPropertyChanged("IsReplaceMode");
        }
      }
    }

    /// <summary>
    /// The setter also announces InsertScrubberTime because that value is derived from this index.
    /// </summary>
    public uint InsertStorylineIndex
    {
      get
      {
        if (!IsDragDropMode)
          return uint.MaxValue;
        return _insertStorylineIndex;
      }
      private set
      {
        if (_insertStorylineIndex != value)
        {
          _insertStorylineIndex = value;
          OnPropertyChanged("InsertStorylineIndex");
          OnPropertyChanged("InsertScrubberTime");
        }
      }
    }

    #endregion
    
    
    #region Scrubber support
    /// <summary>
    /// Start of the item at the insert position in seconds, or 0.0 when no drag is in progress.
    /// </summary>
    public double InsertScrubberTime
    {
      get
      {
        if(this.InsertStorylineIndex == uint.MaxValue)
        {
          return 0.0;
        }
        else
        {
          return this.GetStart(InsertStorylineIndex).Seconds;
        }
      }
    }
    #endregion

    #region Clips support
    
    public SmartButtonModes SmartEditingMode
    {
      get { return _smartEditingMode; }
      set
      {
        if (_smartEditingMode != value)
        {
          _smartEditingMode = value;
          OnPropertyChanged("SmartEditingMode");
        }
      }
    }

    
    public bool IsAnimated
    {
      get { return _isAnimated; }
      set
      {
        if (_isAnimated != value)
        {
          _isAnimated = value;
          OnPropertyChanged("IsAnimated");
        }
      }
    }
    #endregion

    #region Selection support
    
    public void OnExternalSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
    {
      UpdateOnSelectionChanged(selectionType, trackIndex, position);
    }
    
    /// <summary>
    /// Only a plain select on this storyline's own track scrolls the view, and it centers the
    /// selected position.
    /// </summary>
    private void UpdateOnSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
    {
      if (selectionType == SelectionType.Select && trackIndex == TrackIndex)
      {
        MoveView(position, true);
      }
    }
    
    public ITrack Track
    {
      get { return _track; }
      private set { _track = value; OnPropertyChanged("Track"); }
    }
    /// <summary>
    /// uint.MaxValue until a track structure exists.
    /// </summary>
    public uint TrackIndex
    {
      get
      {
        if (TrackStructure == null)
          return uint.MaxValue;
        return TrackStructure.TrackIndex;
      }
    }
    /// <summary>
    /// The setter announces ClipsCount because that value is derived from the list.
    /// </summary>
    private IList<IStoryItem> StoryItems
    {
      get { return _storyItems; }
      set
      {
        _storyItems = value;
        OnPropertyChanged("ClipsCount");
      }
    }
    
    /// <summary>
    /// Counts story items, gaps included, not only the clips of the track; 0 before the first
    /// refresh.
    /// </summary>
    public uint ClipsCount
    {
      get { return StoryItems == null ? 0 : (uint)StoryItems.Count; }
    }

    public bool IsMediaPresent
    {
      get { return _isMediaPresent; }
      private set
      {
        if (_isMediaPresent != value)
        {
          _isMediaPresent = value;
          OnPropertyChanged("IsMediaPresent");
        }
      }
    }
    public bool IsProtected
    {
      get { return _isProtected; }
      private set
      {
        if (_isProtected != value)
        {
          _isProtected = value;
          OnPropertyChanged("IsProtected");
        }
      }
    }
    
    /// <summary>
    /// Maps the smart button mode to an edit mode, with the trim state choosing between the two
    /// variants of each mode. Static trim means the sequence is in trim mode while the project does
    /// not use dynamic trim. For example AppendMode gives AppendTrim under static trim and Append
    /// otherwise, and ReplaceMode gives Replace or Fit. Without a sequence, document or project
    /// settings, Overwrite is used.
    /// </summary>
    public override SequenceEditMode EditMode
    {
      get
      {
        if (!IsStorylineInitialized || ProjectSettings == null)
          return SequenceEditMode.Overwrite;
        bool bIsStaticTrim = Sequence.IsTrimMode() && !ProjectSettings.IsDynamicTrimMode;
        switch (_smartEditingMode)
        {
          case SmartButtonModes.Smart:
            return bIsStaticTrim ? SequenceEditMode.StaticTrim : SequenceEditMode.Overwrite;
          case SmartButtonModes.AppendMode:
            return bIsStaticTrim ? SequenceEditMode.AppendTrim : SequenceEditMode.Append;
          case SmartButtonModes.ReplaceMode:
            return bIsStaticTrim ? SequenceEditMode.Replace : SequenceEditMode.Fit;
          default:
            return SequenceEditMode.Overwrite;
        }
      }
    }
    
    /// <summary>
    /// The setter announces FocusedClipIndex as well, since it is computed from this value.
    /// </summary>
    public uint FocusedIndex
    {
      get { return _focusedIndex; }
      private set
      {
        if (_focusedIndex != value)
        {
          _focusedIndex = value;
          OnPropertyChanged("FocusedIndex");
          OnPropertyChanged("FocusedClipIndex");
        }
      }
    }
    /// <summary>
    /// Any focused index at or past ClipsCount, including the uint.MaxValue sentinel, gives
    /// uint.MaxValue; a focused gap gives the gap's own uint.MaxValue clip index.
    /// </summary>
    public uint FocusedClipIndex
    {
      get { return (_focusedIndex >= ClipsCount) ? uint.MaxValue : StorylineIndexToClipIndex(_focusedIndex); }
    }
    #endregion

    #region Clips and Scrubber navigation support and zoom level
    
    public uint VisibleStartIndex
    {
      get { return _visibleStartIndex; }
      set
      {
        if (_visibleStartIndex != value)
        {
          _visibleStartIndex = value;
          OnPropertyChanged("VisibleStartIndex");
        }
      }
    }
    public uint VisibleCenterIndex
    {
      get { return _visibleCenterIndex; }
      set
      {
        if (_visibleCenterIndex != value)
        {
          _visibleCenterIndex = value;
          OnPropertyChanged("VisibleCenterIndex");
        }
      }
    }
    public uint VisibleEndIndex
    {
      get { return _visibleEndIndex; }
      set
      {
        if (_visibleEndIndex != value)
        {
          _visibleEndIndex = value;
          OnPropertyChanged("VisibleEndIndex");
        }
      }
    }
    /// <summary>
    /// Counts both ends, so start 3 and end 7 give 5; an end at or before the start gives 0. Used
    /// as the page step for keyboard navigation.
    /// </summary>
    private uint VisibleClipsCount
    {
      get
      {
        if (VisibleEndIndex <= VisibleStartIndex)
          return 0;
        return VisibleEndIndex - VisibleStartIndex + 1;
      }
    }
    
    public MTime VisibleStartTime
    {
      get { return _visibleStartTime; }
      set
      {
        if (_visibleStartTime != value)
        {
          _visibleStartTime = value;
          OnPropertyChanged("VisibleStartTime");
        }
      }
    }
    public MTime VisibleEndTime
    {
      get { return _visibleEndTime; }
      set
      {
        if (_visibleEndTime != value)
        {
          _visibleEndTime = value;
          OnPropertyChanged("VisibleEndTime");
        }
      }
    }
    
    /// <summary>
    /// True only when the whole item, from its start to its end, lies inside the visible time
    /// range.
    /// </summary>
    private bool IsInView(uint storylineIndex)
    {
      return VisibleStartTime <= GetStart(storylineIndex) && VisibleEndTime >= GetStart(storylineIndex) + GetDuration(storylineIndex);
    }
    
    public void MoveView(MTime position)
    {
      MoveView(position, false);
    }

    /// <summary>
    /// Scrolls just enough to show the item: moving forward pushes the visible end time to the
    /// item's end, and otherwise the visible start time moves to the item's start.
    /// </summary>
    protected void BringItemIntoView(uint storylineIndex, int direction)
    {
      if (!IsInView(storylineIndex))
      {
        if (direction > 0)
        {
          VisibleEndTime = GetStart(storylineIndex) + GetDuration(storylineIndex);
        }
        else 
        {
          VisibleStartTime = GetStart(storylineIndex);
        }
      }
    }

    /// <summary>
    /// Moves the view only when the position lies inside the timeline but outside the visible
    /// range, which runs from the start of the first visible item to the start of the last one. The
    /// closest item then becomes the visible start index or, when setToCenter is true, the center
    /// index. Infinite or unassigned positions and an empty storyline are ignored.
    /// </summary>
    protected void MoveView(MTime position, bool setToCenter)
    {
      if (ClipsCount == 0)
        return;
      
      if (position >= MTime.PInfinity || position <= MTime.MInfinity || !position.IsAssigned)
	      return;


      MTime StartTime = GetStart(VisibleStartIndex);
      MTime EndTime = GetStart(VisibleEndIndex);
      
      if ((position >= (MTime)TimelineStart && position < StartTime)
          || (position < (MTime)TimelineEnd && position > EndTime))
      {
        uint clipIndex = GetClosestStorylineIndex(position);
        if (setToCenter)
          VisibleCenterIndex = clipIndex;
        else
          VisibleStartIndex = clipIndex;
      }
    }
    #endregion

    #region Items Support
    
    /// <summary>
    /// The cast to int turns large unsigned values negative, so the uint.MaxValue sentinel becomes
    /// -1 and returns null like any other index out of range.
    /// </summary>
    private IStoryItem GetStoryItemData(uint storylineIndex)
    {
      int index = (int) storylineIndex;
      if (index < 0 || index >= StoryItems.Count)
        return null;
      
      return StoryItems[index];
    }

    /// <summary>
    /// A missing item and a gap with an infinite start both report the timeline start.
    /// </summary>
    public MTime GetStart(uint storylineIndex)
    {
      IStoryItem ItemData = GetStoryItemData(storylineIndex);
      
      if (ItemData == null)
      {
        return (MTime)TimelineStart;
      }
      
      if (ItemData.Start.IsInfinity)
      {
        // Gap case
        return (MTime)TimelineStart;
      }
      
      return ItemData.Start;
    }
    
    /// <summary>
    /// A missing item reports the timeline end, and a gap with an infinite duration reaches from
    /// its start to the timeline end.
    /// </summary>
    public MTime GetDuration(uint storylineIndex)
    {
      IStoryItem ItemData = GetStoryItemData(storylineIndex);
      if (ItemData == null)
        return (MTime)TimelineEnd;
      
      if (ItemData.Duration.IsInfinity)
      {
        // Gap case
        return (MTime)TimelineEnd - ItemData.Start;
      }
      
      return ItemData.Duration;
    }

    

    /// <summary>
    /// A gap is recognized only by the uint.MaxValue clip index; the index must be inside
    /// StoryItems.
    /// </summary>
    public bool IsGap(uint storylineIndex)
    {
      return StoryItems[(int) storylineIndex].ClipIndex == uint.MaxValue;
    }


    public bool IsSelectable(uint storylineIndex)
    {
      return !IsGap(storylineIndex);
    }

    /// <summary>
    /// Returns the neighbour in the given direction without checking it, and stays put at either
    /// end; for example, looking forward at the last index returns that same index.
    /// </summary>
    public uint GetClosestSelectableIndex(uint storylineIndex, bool forwardLookup)
    {
      if (forwardLookup)
      {
        return storylineIndex >= (ClipsCount - 1) ? storylineIndex : storylineIndex + 1;
      }
      
      return storylineIndex <= 0 ? storylineIndex : storylineIndex - 1;
    }

    /// <summary>
    /// Gaps are never selected; for clips the track's own selection is asked through the clip
    /// index.
    /// </summary>
    public bool IsSelected(uint storylineIndex)
    {
      if (!IsSelectable(storylineIndex))
        return false;
      
      uint clipIndex = StorylineIndexToClipIndex(storylineIndex);
      return Track.IsSelected(clipIndex);
    }

    /// <summary>
    /// Returns the first or last index when the time lies before the first start or at or after the
    /// last start. Otherwise the range halves until the time falls between the start of c and the
    /// start of c + 1. With starts [0,10,20,30] and time 25: c=1 moves a to 1, then c=2 returns 2.
    /// The loop runs at most Count + 1 times and then gives 0.
    /// </summary>
    public uint GetClosestStorylineIndex(MTime time)
    {
      // This is essentially a binary search for storyline index
      uint a = 0, b = ClipsCount - 1;
      if (time <= GetStart(a)) return a;
      if (GetStart(b) <= time) return b;

      for (int i = StoryItems.Count; i >= 0; i--)
      {
        uint c = (a + b) / 2;
        // These comparisons work on the assumption that the clips are gapless
        if (time < GetStart(c))
        {
          b = c;
        }
        else if (time > GetStart(c) && time >= GetStart(c + 1))
        {
          a = c;
        }
        else
        {
          return c;
        }
      }

      return 0;
    }

    /// <summary>
    /// Gaps map to uint.MaxValue; the index must be inside StoryItems.
    /// </summary>
    public uint StorylineIndexToClipIndex(uint storylineIndex)
    {
      return StoryItems[(int) storylineIndex].ClipIndex;
    }

    /// <summary>
    /// Finds the item by the clip's record-in time. If that lands on a gap, the next item is taken,
    /// or the previous one when the gap is last. Clip indexes past the track's clip count give
    /// uint.MaxValue, and a list of at most one item always gives 0.
    /// </summary>
    public uint ClipIndexToStorylineIndex(uint clipIndex)
    {
      if (clipIndex >= Track.GetClipCount())
        return uint.MaxValue;
      if (ClipsCount <= 1)
        return 0;

      uint result = GetClosestStorylineIndex(Track.GetRecIn(clipIndex));
      if (IsGap(result))
        result = (result < ClipsCount - 1) ? result + 1 : result - 1;
      return result;
    }
    #endregion

    #region Context Menu support
    /// <summary>
    /// The context menu is off on a protected track and in static trim mode.
    /// </summary>
    public virtual bool IsContextMenuDisabled
    {
      get { return IsProtected || IsStaticTrimMode; }
    }

    protected override bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, ID effectID, string hint)
    {
      return !IsProtected && base.OnCanOpenNestedEditor(trackIndex, clipIndex, effectID, hint);
    }

    /// <summary>
    /// The navigation model gets the same document and sequence before the active objects are set
    /// on it.
    /// </summary>
    protected override IModel GetContextNavigationModel(uint trackIndex, uint clipIndex)
    {
      IStorylineNavigationModel navigationModel = ClassTypeImplementingInterface.CreateInstance<IStorylineNavigationModel>();
      navigationModel.Document = Document;
      navigationModel.Sequence = Sequence;
      navigationModel.SetActiveObject(ObjectsToEdit);
      return navigationModel;
    }

    /// <summary>
    /// After a nested editor closes, the view centers on the first selected clip and listeners get
    /// a select notification and the focus change for that clip.
    /// </summary>
    protected override void OnMyNestedEditorClosed(IEditorModel editor, ModelShuttingDownEventArgs e)
    {
      base.OnMyNestedEditorClosed(editor, e);

      MoveView(GetFirstSelectedClipStart(TrackIndex), true);
      
      if (SelectionChanged != null)
        SelectionChanged(SelectionType.Select, TrackIndex, GetFirstSelectedClipStart(TrackIndex));
      if (FocusChanged != null)
        FocusChanged(GetFirstSelectedClipIndex(TrackIndex));
    }
    #endregion

    #region Drag and Drop support
    protected bool IsStorylineDragData(IDataObject dataObject)
    {
      return dataObject.GetDataPresent(DragDropFormats.Storyline);
    }

    public bool IsLogicalDragMode
    {
      get { return _isLogicalDragMode; }
      set
      {
        if (_isLogicalDragMode != value)
        {
          _isLogicalDragMode = value;
          OnPropertyChanged("IsLogicalDragMode");
        }
      }
    }

    public bool IsDragDropAllowed
    {
      get { return _isDragDropAllowed; }
      set
      {
        if (_isDragDropAllowed != value)
        {
          _isDragDropAllowed = value;
          OnPropertyChanged("IsDragDropAllowed");
        }
      }
    }

    /// <summary>
    /// Turning drag mode on is refused while drag and drop is not allowed; turning it off always
    /// works.
    /// </summary>
    public bool IsDragDropMode
    {
      get { return _isDragDropMode; }
      private set
      {
        if (IsDragDropAllowed == false && value)
          return;
        if (_isDragDropMode != value)
        {
          _isDragDropMode = value;
          OnPropertyChanged("IsDragDropMode");
        }
      }
    }

    /// <summary>
    /// Data can be dropped when drag and drop is allowed, it is not transition data, and it comes
    /// from the storyline or the browser. With bSwitchDragDropMode set, the mode follows that
    /// answer, and entering it picks the action for this data. Any answer is false while no action
    /// is chosen.
    /// </summary>
    public bool CanDoDrop(IDataObject dataObject, bool bSwitchDragDropMode, out StorylineDragDropAction action)
    {
      bool canDrop = IsDragDropAllowed && !IsTransitionDragData(dataObject) && (IsStorylineDragData(dataObject) || IsBrowserDragData(dataObject));
      action = _dragDropAction;
      if (bSwitchDragDropMode && IsDragDropMode != canDrop)
      {
        IsDragDropMode = canDrop;
        if (IsDragDropMode)
        {
          InitDragInsert(dataObject);
          action = _dragDropAction;
        }
      }
      if (action == StorylineDragDropAction.None)
        return false;
      return canDrop;
    }

    /// <summary>
    /// Dragging starts only from a clip, never from a gap, and not on a protected track.
    /// </summary>
    public bool CanDoDrag(StorylineDropZoneInfo dragInfo)
    {
      if (!dragInfo.IsOverClip)
        return false;
      return IsDragDropAllowed && !IsProtected && !IsGap(dragInfo.StorylineClipIndex);
    }

    public void DoDragDrop(IDataObject dataObject, EditActionType actionType, StorylineDropZoneInfo dropInfo)
    {
      // Clamps the drop index to the last item, e.g. index 9 with 4 items becomes 3, and uses 0
      // for an empty storyline.
      dropInfo.StorylineClipIndex = (uint) (ClipsCount > 0 ? Math.Min(dropInfo.StorylineClipIndex, ClipsCount - 1) : 0);

      DebugLog.Traceln(DL.StorylineUser, DL.StorylineModel, "DoDragDrop. DropZoneInfo: ActionType={0}, InsertIndex={1}, IsReplaceMode={2}", actionType, dropInfo.StorylineClipIndex, dropInfo.IsTryToReplace);

      EditActions action = EditActions.None;
      EditActionParameterBase parameter;
      bool isReplace = false;
      switch (_dragDropAction)
      {
        case StorylineDragDropAction.ClipMove:
          action = EditActions.StorylineSelectionMove;
          parameter = new EditActionStorylineSelectionMoveParameter(dropInfo.StorylineClipIndex);
          break;
        case StorylineDragDropAction.ClipInsert:
          action = EditActions.StorylineSourceInsert;
          // Holding Shift always asks for a replace; a replace that only the drop zone asked for
          // falls back to a plain insert when it cannot be done.
          isReplace = KeyboardModeShift || dropInfo.IsTryToReplace;
          parameter = new EditActionStorylineSourceInsertParameter(dropInfo.StorylineClipIndex, dataObject, isReplace, true);
          if (isReplace && !KeyboardModeShift && !CanDoEditAction(action, EditActionType.DoIt, parameter).CanDo)
          {
            isReplace = false;
            parameter = new EditActionStorylineSourceInsertParameter(dropInfo.StorylineClipIndex, dataObject, isReplace, true);
          }
          break;
        case StorylineDragDropAction.FilterInsert:
          action = EditActions.StorylineAddFilter;
          // A filter dropped between clips gets uint.MaxValue as its target instead of a clip
          // index.
          parameter = new EditActionStorylineAddFilterParameter(dropInfo.IsOverClip ? dropInfo.StorylineClipIndex : uint.MaxValue, dataObject);
          break;
        default:
          // Unknown action
          return;
      }
      // During a drag, simulations repeat while the pointer moves; one is skipped when the drop
      // zone equals the last one, while DoIt and Cancel always run.
      if (actionType != EditActionType.Simulate || !dropInfo.Equals(_lastDropInfo))
      {
        DoEditActionHandleErrors(action, actionType, parameter);
        IsReplaceMode = isReplace;
        DebugLog.Traceln(DL.StorylineUser, DL.StorylineModel, "DoDragDrop: ActionType={0}, InsertIndex={1}, IsReplaceMode={2}", actionType, InsertStorylineIndex, _isReplaceMode);

        _lastDropInfo = dropInfo;
      }
      // Finishing or cancelling the drop clears all drag state, so the next drag starts by
      // choosing its action again.
      switch (actionType)
      {
        case EditActionType.DoIt:
        case EditActionType.Cancel:
          IsDragDropMode = false;
          IsReplaceMode = false;
          _lastDropInfo = StorylineDropZoneInfo.Invalid;
          _dragDropAction = StorylineDragDropAction.None;
          break;
      }
    }
    
    /// <summary>
    /// Storyline data means a move of the selection; browser data means a filter or clip insert
    /// depending on its content. Other data leaves the action unchanged.
    /// </summary>
    private void InitDragDropActionType(IDataObject data)
    {
      if (IsStorylineDragData(data))
      {
        _dragDropAction = StorylineDragDropAction.ClipMove;
      }
      else if (IsBrowserDragData(data))
      {
        _dragDropAction = IsFilterDragData(data) ? StorylineDragDropAction.FilterInsert : StorylineDragDropAction.ClipInsert;
      }
    }

    private void InitDragInsert(IDataObject data)
    {
      InitDragDropActionType(data);
    }
    #endregion

    #region Editing processing

    /// <summary>
    /// Sends each storyline action to its handler, with testOnly choosing between checking and
    /// doing. Other actions go to the editing handler, if one is set, through its CanDo or Do
    /// method; without one they fail.
    /// </summary>
    private IEditActionResult ExecuteEditAction(EditActions action, EditActionType actionType,
                                                EditActionParameterBase parameter, bool testOnly)
    {
      switch (action)
      {
        case EditActions.StorylineSetFocus:
          return DoStorylineSetFocus(actionType, parameter, testOnly);
        case EditActions.StorylineAddFilter:
          return DoStorylineAddFilter(actionType, parameter, testOnly);
        case EditActions.StorylineSelectionSet:
          return DoStorylineSelectionSet(actionType, parameter, testOnly);
        case EditActions.StorylineSelectionMove:
          return DoStorylineSelectionMove(actionType, parameter, testOnly);
        case EditActions.StorylineSourceInsert:
          return DoStorylineSourceInsert(actionType, parameter, testOnly);
        case EditActions.StorylineClearSelection:
          return DoStorylineClearSelection(actionType, parameter, testOnly);
        case EditActions.StorylineCut:
          return DoStorylineCut(actionType, testOnly);
        case EditActions.StorylineCopy:
          return DoStorylineCopy(actionType, testOnly);
        case EditActions.StorylinePaste:
          return DoStorylinePaste(actionType, testOnly);
        default:
          //active object is sometimes storyline (when we are in storyline) and sometimes sequence (when switching trackheader to locksource mode)
          //  hense we might support trimming map and zoombar here, to keep the tester happy.
          DebugLog.Trace(DL.StorylineUser, DL.StorylineModel, "Storyline execute not supported action {0}", action);
          return _editingHandler == null ? EditActionResultBase.ErrorResult :
                 testOnly ? _editingHandler.CanDoEditAction(action, actionType, parameter) :
                 _editingHandler.DoEditAction(action, actionType, parameter);
      }
    }

    /// <summary>
    /// Both entry points fail while the storyline is inactive or has no sequence, so no command is
    /// built for a storyline that is hidden or empty.
    /// </summary>
    protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
    {
      if (!IsActive || !IsStorylineInitialized)
        return EditActionResultBase.ErrorResult;
      
      return ExecuteEditAction(action, actionType, parameter, false);
    }

    protected override IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
    {
      if (!IsActive || !IsStorylineInitialized)
        return EditActionResultBase.ErrorResult;
      
      return ExecuteEditAction(action, actionType, parameter, true);
    }

    /// <summary>
    /// Adds the dropped effects as filters at the insert position. Outside test mode the insert
    /// indication is turned on first and, at the end, stays on only after a successful simulation,
    /// so it shows while dragging and disappears after the real drop or a failure.
    /// </summary>
    private IEditActionResult DoStorylineAddFilter(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        if (!testOnly)
          IsInsertAllowed = false;
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;
      EditActionStorylineAddFilterParameter filterParameter = parameter as EditActionStorylineAddFilterParameter;
      if (!testOnly)
      {
        IsInsertAllowed = true;
        InsertStorylineIndex = filterParameter.InsertStorylineIndex;
      }
      
      // A protected track refuses the drop with a locked track error and hides the indication.
      if (IsProtected)
      {
        if (!testOnly)
          IsInsertAllowed = false;
        return new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.StorylineAddFilter);
      }

      if (testOnly || IsInsertAllowed)
      {
        IList<IDbObject> dbObjects = DataObjectHelper.GetData(filterParameter.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;
        if (dbObjects != null)
        {
          IStorylineAddFilterCommand addFilterCommand = CreateCommand<IStorylineAddFilterCommand>();
          addFilterCommand.SetSequence(GetSequence());
          addFilterCommand.SetEditMode(EditMode);
          addFilterCommand.InsertGridIndex = filterParameter.InsertStorylineIndex;
          foreach (IDbObject dbObject in dbObjects)
          {
            int subId = 0;
            // An effect record is used directly; a sub record counts when its super record is an
            // effect, and then the first entry of its sub Id path selects the sub effect.
            AssetDbFxRecord dbfx = dbObject.Record as AssetDbFxRecord;
            if (dbfx == null)
            {
              DbSubRecord dbsub = dbObject.Record as DbSubRecord;
              if (dbsub != null)
              {
                if (dbsub.SubIdPath.Length > 0)
                  subId = dbsub.SubIdPath[0];
                dbfx = dbsub.SuperRecord as AssetDbFxRecord;
              }
            }
            if (dbfx != null)
            {
              PinnacleOperatorId operatorId = new PinnacleOperatorId(dbfx.EngineGuid, dbfx.EffectGuid, dbfx.UIGuid);
              addFilterCommand.AddInsertInfo(operatorId, subId);
            }
            else if (dbObject.Record.AssetType == _effectCompositionAssetType)
            {
              addFilterCommand.AddInsertInfo(dbObject.Record.Guid);
            }
          }
          // Simulate previews the command, testOnly only checks it, and anything else executes it.
          result.CanDo = ExecuteCommand(addFilterCommand, actionType == EditActionType.Simulate, testOnly);
        }
      }
      if (!testOnly)
      {
        IsInsertAllowed = result.CanDo && actionType == EditActionType.Simulate;
      }
      return result;
    }
    
    /// <summary>
    /// Moves the focus to the given storyline item and, after a real successful DoIt, reports the
    /// matching clip index to FocusChanged listeners.
    /// </summary>
    private IEditActionResult DoStorylineSetFocus(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;
      EditActionParameterTrackClipIndex clipParameter = parameter as EditActionParameterTrackClipIndex;

      ISequenceSetFocusCommand setFocusCommand = CreateCommand<ISequenceSetFocusCommand>();
      setFocusCommand.SetSequence(Sequence.ObjectId);
      setFocusCommand.SetEditMode(EditMode);
      setFocusCommand.TrackIndex = clipParameter.TrackIndex;
      // The parameter carries a storyline index in its clip field, so it is converted to the
      // track's clip index first.
      setFocusCommand.ClipIndex = StorylineIndexToClipIndex(clipParameter.ClipIndex);
      result.CanDo = ExecuteCommand(setFocusCommand, actionType == EditActionType.Simulate, testOnly);

      if (result.CanDo && actionType == EditActionType.DoIt && !testOnly && FocusChanged != null)
        FocusChanged(StorylineIndexToClipIndex(clipParameter.ClipIndex));

      return result;
    }

    private IEditActionResult DoStorylineSelectionSet(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;
      EditActionStorylineSelectionSetParameter selectionParameter = parameter as EditActionStorylineSelectionSetParameter;
      // The focused index counts only when it is inside the storyline and inside the selected
      // range, or equals the start when the range has no end; for example start 2, end 5 and focus
      // 4 qualifies.
      bool bFocusIndex = selectionParameter.FocusedIndex < ClipsCount
                         && ((selectionParameter.StorylineEndIndex.HasValue
                          && selectionParameter.FocusedIndex >= selectionParameter.StorylineStartIndex
                          && selectionParameter.FocusedIndex <= selectionParameter.StorylineEndIndex.Value)
                         || (!selectionParameter.StorylineEndIndex.HasValue && selectionParameter.FocusedIndex == selectionParameter.StorylineStartIndex));
      if (bFocusIndex)
      {
        StorylineIndexToClipIndex(selectionParameter.FocusedIndex);
      }

      IStorylineSelectionSetCommand selectionSetCommand = CreateCommand<IStorylineSelectionSetCommand>();
      selectionSetCommand.SetSequence(Sequence.ObjectId);
      selectionSetCommand.SetEditMode(EditMode);
      selectionSetCommand.StartGridIndex = selectionParameter.StorylineStartIndex;
      if (selectionParameter.StorylineEndIndex.HasValue)
        selectionSetCommand.EndGridIndex = (uint) selectionParameter.StorylineEndIndex.Value;
      selectionSetCommand.SelectType = selectionParameter.SelectionType;
      result.CanDo = ExecuteCommand(selectionSetCommand, actionType == EditActionType.Simulate, testOnly);

      // Focus and selection listeners are told only after a real successful selection with a valid
      // focus.
      if (result.CanDo && actionType == EditActionType.DoIt && !testOnly && bFocusIndex)
      {
        if (FocusChanged != null)
          FocusChanged(StorylineIndexToClipIndex(selectionParameter.FocusedIndex));
        if (SelectionChanged != null)
          SelectionChanged(selectionParameter.SelectionType, TrackIndex, GetStart(selectionParameter.FocusedIndex));
      }
      return result;
    }
    
    /// <summary>
    /// Without a subscriber the marks come from a default struct.
    /// </summary>
    private void OnGetMarkInMarkOut(out MarkInMarkOutStruct param)
    {
      if (GetMarkInMarkOut != null)
        GetMarkInMarkOut(out param);
      else
      {
        param = new MarkInMarkOutStruct();
      }
    }

    /// <summary>
    /// Inserts browser or zoom bar sources at a storyline index, optionally replacing the clip
    /// there. The source may be a data object or a list of database objects or object Ids. Marks
    /// from the source view are used only when the hint asks for them. As with filters, the insert
    /// indication stays on afterwards only when a simulation succeeded.
    /// </summary>
    private IEditActionResult DoStorylineSourceInsert(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        if (!testOnly)
          IsInsertAllowed = false;
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;
      EditActionStorylineSourceInsertParameter insertParameter = parameter as EditActionStorylineSourceInsertParameter;

      IStorylineSourceInsertCommand insertCommand = CreateCommand<IStorylineSourceInsertCommand>();
      insertCommand.Is3DEnable = IsFeatureEnabled[PixieFeatureenum.Stereo.ToString()];
      insertCommand.SetSequence(Sequence.ObjectId);
      insertCommand.SetEditMode(EditMode);
      insertCommand.InsertGridIndex = insertParameter.InsertStorylineIndex;
      insertCommand.ReplaceExistingClip = insertParameter.Replace;
      insertCommand.DeduceFormatFromFirstClip = ProjectSettings.IsUseFirstClipSettings;

      // This flag also gates the execution below, so a test-only call sees whatever value earlier
      // calls left.
      if (!testOnly)
      {
        IsInsertAllowed = true;
        InsertStorylineIndex = insertParameter.InsertStorylineIndex;
      }

      if (IsProtected)
      {
        if (!testOnly)
          IsInsertAllowed = false;
        return new EditActionMessageError(EditActionErrorTypes.LockedTrackError, EditActions.StorylineSourceInsert);
      }

      // ZoomBar or Browser Clip insert
      string hint = "";
      IList<IDbObject> dbObjects = null;
      IList<ID> objectIds = null;
      // A data object may carry object Ids, database objects and a hint together; a bare list
      // carries only one kind.
      if (insertParameter.Data is IDataObject)
      {
        objectIds = DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.ObjectIdList) as IList<PinnacleServices.ID>;
        dbObjects = DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;
        hint = (string) DataObjectHelper.GetData(insertParameter.Data as IDataObject, DragDropFormats.InsertClipHint);
      }
      else if (insertParameter.Data is IList<IDbObject>)
      {
        dbObjects = insertParameter.Data as IList<IDbObject>;
      }
      else if (insertParameter.Data is IList<PinnacleServices.ID>)
      {
        objectIds = insertParameter.Data as IList<PinnacleServices.ID>;
      }
      if (dbObjects == null && objectIds == null)
        return EditActionResultBase.ErrorResult;

      MTime insertInMark = MTime.Unassigned;
      MTime insertOutMark = MTime.Unassigned;
      SourceCategories sourceCategories = SourceCategories.TimelineMarks;
      if (hint == "UseSourceMarkInMarkOut")
      {
        MarkInMarkOutStruct param;
        OnGetMarkInMarkOut(out param);
        insertInMark = param.MarkIn;
        insertOutMark = param.MarkOut;
        sourceCategories = param.SourceCategory;
      }
      insertCommand.Categories = sourceCategories;
      // Marks are dropped when either is unassigned or the range is empty or reversed, e.g. in 5s
      // and out 3s give -2s, so the whole source is inserted.
      if (insertInMark.IsUnassigned || insertOutMark.IsUnassigned || (insertOutMark - insertInMark <= (MTime)0.0))
      {
        insertInMark = MTime.Unassigned;
        insertOutMark = MTime.Unassigned;
      }
      if (dbObjects != null)
      {
        // Stills get the project's default still duration, or one second without project settings,
        // aligned to the video frame length.
        MTime stillDuration = ProjectSettings != null
                                ? new MTime(ProjectSettings.DefaultStillsDuration).Align((double) VideoFormat.FrameLength)
                                : new MTime(1.0).Align((double) VideoFormat.FrameLength);
        foreach (IDbObject dbObject in dbObjects)
        {
          RecordInsertInfo recordInsert = null;
          SceneInsertInfo sceneInsert = null;
          // A single audio or video object skips this block and keeps its marks; with several
          // objects or any other type, pictures and default-duration titles get the still
          // duration.
          if ((dbObjects.Count > 1
              || (dbObject.Record.AssetType != _audioAssetType && dbObject.Record.AssetType != _videoAssetType)))
          {
            if (dbObject.Record.AssetType == _pictureAssetType)
              recordInsert = new RecordInsertInfo(dbObject.Record.Guid, new MTime(0), stillDuration);
            else if (dbObject.Record.AssetType == _titleAssetType && hint == "UseDefaultDuration")
              recordInsert = new RecordInsertInfo(dbObject.Record.Guid, new MTime(0), stillDuration);
            else if (dbObject.Record.AssetType == _dvdProjectType || dbObject.Record.AssetType == _dvdMenuType
                     || dbObject.Record.AssetType == _movieBundleType || dbObject.Record.AssetType == _dvdBundleType
                     || dbObject.Record.AssetType == _transitionAssetType)
            {
              // Disc projects, menus, bundles and transitions cannot be inserted, and any one of
              // them fails the whole insert.
              if (!testOnly)
                IsInsertAllowed = false;
              return result;
            }
          }
          // A sub record flagged as such is inserted as a scene of its super record, identified by
          // its sub Id path and the marks.
          if (recordInsert == null
              && dbObject.Record is DbSubRecord
              && (dbObject.Record.StatusFlags & DbRecordStatusFlags.IsSubRecord) == DbRecordStatusFlags.IsSubRecord)
          {
            DbSubRecord dbSub = (DbSubRecord) dbObject.Record;

            uint[] subIds = new uint[dbSub.SubIdPath.Length];
            for (uint i = 0; i < dbSub.SubIdPath.Length; ++i)
              subIds[i] = (uint) dbSub.SubIdPath[i];
            
            sceneInsert = new SceneInsertInfo(dbSub.SuperRecordId, subIds, insertInMark, insertOutMark - insertInMark);
          }
          else if (recordInsert == null)
          {
            recordInsert = new RecordInsertInfo(dbObject.Record.Guid, insertInMark, insertOutMark - insertInMark);
          }

          if (recordInsert != null)
            insertCommand.AddInsertInfo(recordInsert);
          else
            insertCommand.AddInsertInfo(sceneInsert);
        }
      }
      // Object Ids are inserted with the same marks, after any database objects.
      if (objectIds != null)
      {
        foreach (ID id in objectIds)
        {
          insertCommand.AddInsertInfo(new IDInsertInfo(id, insertInMark, insertOutMark - insertInMark));
        }
      }
      result.CanDo = IsInsertAllowed ? ExecuteCommand(insertCommand, actionType == EditActionType.Simulate, testOnly) : false;

      if (!testOnly)
      {
        IsInsertAllowed = result.CanDo && actionType == EditActionType.Simulate;
      }

      return result;
    }

    /// <summary>
    /// Moves the selected items to the destination index, or copies them while Control is held; the
    /// insert indication follows the command's result.
    /// </summary>
    private IEditActionResult DoStorylineSelectionMove(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;
      EditActionStorylineSelectionMoveParameter retrimStorylineParam = parameter as EditActionStorylineSelectionMoveParameter;
      if (!testOnly)
        InsertStorylineIndex = retrimStorylineParam.DestinationStorylineIndex;

      // A protected track refuses the move and hides the indication.
      if (IsProtected)
      {
        if (!testOnly)
          IsInsertAllowed = false;
        result.CanDo = false;

        return result;
      }

      IStorylineSelectionMoveCommand selectionMoveCommand = CreateCommand<IStorylineSelectionMoveCommand>();
      selectionMoveCommand.SetSequence(Sequence.ObjectId);
      selectionMoveCommand.SetEditMode(EditMode);
      selectionMoveCommand.DestGridIndex = retrimStorylineParam.DestinationStorylineIndex;
      selectionMoveCommand.Copy = KeyboardModeControl;

      result.CanDo = ExecuteCommand(selectionMoveCommand, actionType == EditActionType.Simulate, testOnly);

      if (!testOnly)
      {
        IsInsertAllowed = result.CanDo;
      }

      return result;
    }

    private IEditActionResult DoStorylineClearSelection(EditActionType actionType, EditActionParameterBase parameter, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;

      ISequenceSelectionClearCommand clearSelectionCommand = CreateCommand<ISequenceSelectionClearCommand>();
      clearSelectionCommand.SetSequence(Sequence.ObjectId);
      clearSelectionCommand.SetEditMode(EditMode);
      result.CanDo = ExecuteCommand(clearSelectionCommand, actionType == EditActionType.Simulate, testOnly);
      return result;
    }

    /// <summary>
    /// Cut is a copy followed by a delete, and the delete runs only when the copy succeeded. Both
    /// run as DoIt whatever type was asked for, except Cancel. The delete is not a storyline
    /// action, so it reaches the editing handler.
    /// </summary>
    private IEditActionResult DoStorylineCut(EditActionType actionType, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = ExecuteEditAction(EditActions.StorylineCopy, EditActionType.DoIt, null, testOnly);
      if (!result.CanDo)
        return result;
      return ExecuteEditAction(EditActions.CLIP_DELETE, EditActionType.DoIt, null, testOnly);
    }
    
    /// <summary>
    /// The test reports whether the sequence has a storyline clipboard object; only a real run
    /// places it on the system clipboard.
    /// </summary>
    private IEditActionResult DoStorylineCopy(EditActionType actionType, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }

      IEditActionResult result = EditActionResultBase.ErrorResult;

      IClipboardObject clipboard = Sequence.StorylineClipboard;
      result.CanDo = clipboard != null;
      if (testOnly)
        return result;

      if (clipboard != null)
      {
        DataObject data = new DataObject();

        // The object is stored without serialization, so it can be read back only within this
        // application, as the paste does.
        DataObjectHelper.SetDataNonSerialized(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject, clipboard);

        ClipboardWrapper.SetDataObject(data);
      }
      return result;
    }
    
    /// <summary>
    /// Pastes a clipboard object placed there by the copy at the current scrubber time; an empty
    /// clipboard or other data fails.
    /// </summary>
    private IEditActionResult DoStorylinePaste(EditActionType actionType, bool testOnly)
    {
      if (actionType == EditActionType.Cancel)
      {
        return EditActionResultBase.SuccessResult;
      }
      IEditActionResult result = EditActionResultBase.ErrorResult;
      IDataObject data = ClipboardWrapper.GetDataObject();
      if (data == null)
        return result;
      IClipboardObject clipboardObject = DataObjectHelper.GetData(data, DragDropFormats.Braveren_PinnacleServices_IClipboardObject) as IClipboardObject;
      if (clipboardObject == null)
        return result;

      IPasteToStorylineCommand command = CreateCommand<IPasteToStorylineCommand>();
      command.SetSequence(GetSequence());
      command.SetEditMode(EditMode);
      command.Clipboard = clipboardObject;
      command.Position = (MTime)ScrubberTime;
      
      result.CanDo = ExecuteCommand(command, actionType == EditActionType.Simulate, testOnly);
      return result;
    }

    #endregion

    #region Commands
    
    public ICommand ClearSelectionCommand
    {
      get { return _clearSelectionCommand; }
    }
    
    private void ExecuteClearSelection(object parameter)
    {
      DoEditAction(EditActions.StorylineClearSelection, EditActionType.DoIt, null);
    }

    public ICommand SelectAllCommand
    {
      get { return _selectAllCommand; }
    }

    /// <summary>
    /// Selects every item from 0 to ClipsCount - 1; an empty storyline does nothing.
    /// </summary>
    private void ExecuteSelectAll(object parameter)
    {
      if (ClipsCount < 1)
        return;

      DoEditAction(EditActions.StorylineSelectionSet, EditActionType.DoIt,
                   new EditActionStorylineSelectionSetParameter(0, ClipsCount - 1, SelectionType.Select));
    }

    public ICommand DeleteSelectionCommand
    {
      get { return _deleteSelectionCommand; }
    }

    private void ExecuteDeleteSelection(object parameter)
    {
      // The delete is passed on without a storyline parameter, so it reaches the editing handler
      // through the default branch.
      DoEditAction(EditActions.CLIP_DELETE);
    }

    public ICommand NavigateCommand
    {
      get { return _navigateCommand; }
    }

    /// <summary>
    /// Moves focus or selection by a keyboard step from the focused item. First and Last use the
    /// distance to either end, e.g. with 10 items and focus 3, Last gives 6 and lands on 9. Pages
    /// step by the number of visible items. Storylines with at most one item are ignored.
    /// </summary>
    private void ExecuteNavigate(object parameter)
    {
      if (!(parameter is KeyboardNavigationPoint))
        return;
      KeyboardNavigationPoint point = (KeyboardNavigationPoint) parameter;

      if (ClipsCount <= 1)
        return;

      int correction;
      uint currentIndex = _focusedIndex;
      switch (point)
      {
        case KeyboardNavigationPoint.First:
          correction = -(int)(currentIndex);
          break;
        case KeyboardNavigationPoint.Last:
          correction = (int)(ClipsCount - currentIndex) - 1;
          break;
        case KeyboardNavigationPoint.Previous:
          correction = -1;
          break;
        case KeyboardNavigationPoint.Next:
          correction = 1;
          break;
        case KeyboardNavigationPoint.NextPage:
          correction = (int) VisibleClipsCount;
          break;
        case KeyboardNavigationPoint.PreviousPage:
          correction = -1 * (int) VisibleClipsCount;
          break;
        default:
          return;
      }

      // uint plus int adds as long, so a negative result is clamped to 0 before the upper clamp;
      // e.g. focus 2 with a step of -5 gives 0.
      uint storylineIndex = Math.Min(ClipsCount - 1, (uint) Math.Max(currentIndex + correction, 0));
      // A gap cannot be selected, so the neighbour in the direction of travel is used instead.
      if (!IsSelectable(storylineIndex))
      {
        storylineIndex = GetClosestSelectableIndex(storylineIndex, correction > 0);
      }

      BringItemIntoView(storylineIndex, correction);

      // Control moves only the focus; otherwise the target is selected alone, or with Shift
      // toggled as the start of a range.
      if (KeyboardModeControl)
      {
        DoEditAction(
          EditActions.StorylineSetFocus,
          EditActionType.DoIt,
          new EditActionParameterTrackClipIndex(storylineIndex, TrackIndex));
      }
      else
      {
        SelectionType selectType;
        uint startGridIndex;
        uint endGridIndex;
        if (KeyboardModeShift)
        {
          selectType = SelectionType.ToggleStart;
          startGridIndex = storylineIndex;
          endGridIndex = storylineIndex;
        }
        else
        {
          selectType = SelectionType.Select;
          startGridIndex = storylineIndex;
          endGridIndex = storylineIndex;
        }

        DebugLog.Trace(DL.StorylineUser, DL.StorylineNavigation, "selectStartIndex={0}, selectEndIndex={1}\n",
        startGridIndex, endGridIndex);

        DoEditAction(
          EditActions.StorylineSelectionSet,
          EditActionType.DoIt,
          new EditActionStorylineSelectionSetParameter(startGridIndex, endGridIndex, storylineIndex, selectType));
      }
    }

    public ICommand ToggleFocusedClipSelectionCommand
    {
      get { return _toggleFocusedClipSelectionCommand; }
    }

    /// <summary>
    /// Toggles the selection of the focused item only, keeping it as the focus.
    /// </summary>
    private void ExecuteToggleFocusedClipSelection(object parameter)
    {
      DoEditAction(
        EditActions.StorylineSelectionSet, EditActionType.DoIt,
        new EditActionStorylineSelectionSetParameter(_focusedIndex, _focusedIndex, FocusedIndex, SelectionType.Toggle));
    }
    
    #endregion

    /// <summary>
    /// Pairs an item with its position in the unsorted list, so sorting by Id keeps the original
    /// storyline index.
    /// </summary>
    private struct StoryItemInfo
    {
      public uint StorylineIndex;
      public IStoryItem Item;

      public StoryItemInfo(uint storylineIndex, IStoryItem item)
      {
        StorylineIndex = storylineIndex;
        Item = item;
      }
    }
  }
}
