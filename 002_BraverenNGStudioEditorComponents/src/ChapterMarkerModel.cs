namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Input;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.MovieEditor;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.Commands.Sequence;

    /// <summary>
    /// This class is the marker model for chapter.
    /// </summary>
    public class ChapterMarkerModel : CommandEnabledModel, IChapterMarkerModel
    {
        #region Fields

        private IBasePlayerModel _timelinePlayerModel;
        private ITimelineModel _timelineModel;

        private ISequence _sequence;
        private IDocument _document;
        private bool _isChapterUnderPlayhead;
        private Dispatcher _dispatcher;

        private ChapterMarkerCollection _chapterList = new ChapterMarkerCollection();
        private bool _isChapterListEmtpy = true;
        private DateTime? _lastShownError = null;
        private IChapterMarkerItem _selectItem;

        #region Commands

        /// <summary>
        /// The command for adding chapters.
        /// </summary>
        private ModelCommand _addChapterCommand;

        /// <summary>
        /// The command for deleting a chapter.
        /// </summary>
        private ModelCommand _deleteChapterCommand;

        /// <summary>
        /// The command for deleting selection chapters.
        /// </summary>
        private ModelCommand _deleteSelectedChaptersCommand;

        /// <summary>
        /// jump to previous chapter when click shortcut
        /// </summary>
        private ModelCommand _selectPreviousChapter;

        /// <summary>
        /// jump to next chapter when click shortcut
        /// </summary>
        private ModelCommand _selectNextChapter;

        /// <summary>
        /// The command for editing chapter name
        /// </summary>
        private ModelCommand _setChapterNameCommand;
        #endregion

        private SelectionModel<IChapterMarkerItem> _chapterSelectionModel;

        #endregion

        #region Properties

        public IBasePlayerModel TimelinePlayerModel
        {
            get
            {
                return _timelinePlayerModel;
            }

            set
            {
                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
                }

                _timelinePlayerModel = value;

                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged += OnTimelinePlayerModel_PropertyChanged;
                }
            }
        }

        private void OnTimelinePlayerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When playback stops, update the scrubber time.
            if (e.PropertyName == "IsPlaying" && _timelinePlayerModel != null && !_timelinePlayerModel.IsPlaying && _scrubberTimeNeedsUpdating)
            {
                this.UpdateScrubberTime();
            }
        }

        public ITimelineModel TimelineModel 
        { 
            get
            {
                return _timelineModel;
            }

            set
            {
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
                }

                _timelineModel = value;

                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged += OnTimelineModel_PropertyChanged;
                }
            }
        }

        private void OnTimelineModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_timelineModel == null)
            {
                return;
            }

            if (e.PropertyName == "ScrubberTime")
            {
                if (_timelineModel.IsScrubbing)
                {
                    // UpdateScrubberTime will be called when the IsScrubbing property ends.
                    return;
                }

                // During playback or a simulated command, the update is deferred. It runs when
                // playback stops or a real command starts.
                if (_isCmdExecSimMode || (_timelinePlayerModel != null && _timelinePlayerModel.IsPlaying))
                {
                    _scrubberTimeNeedsUpdating = true;
                }
                else
                {
                    this.UpdateScrubberTime();
                }
            }
            else if (e.PropertyName == "IsScrubbing")
            {
                if (!_timelineModel.IsScrubbing)
                {
                    // Update regardless of the CommandExec or playback state. There will be at most one unneeded update
                    // due to each scrub action, so it is not too expensive.
                    this.UpdateScrubberTime();
                }
            }
        }

        protected override void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
        {
            // A real command flushes any deferred scrubber update first, so the command-enabled
            // states match the current playhead.
            _isCmdExecSimMode = e.CustomCommandInfo.Simulate;
            if (!_isCmdExecSimMode && _scrubberTimeNeedsUpdating)
            {
                this.UpdateScrubberTime();
            }
            base.OnCommandExecuting(sender, e);
        }

        private double _prevScrubberTime;
        private bool _isCmdExecSimMode;
        private bool _scrubberTimeNeedsUpdating;

        /// <summary>
        /// Update the scrubber time if it has changed from the last time it was updated.
        /// </summary>
        /// <returns>True if the scrubber time is updated.</returns>
        private bool UpdateScrubberTime()
        {
            _scrubberTimeNeedsUpdating = false;

            if (_timelineModel == null)
            {
                return false;
            }

            double curScrubberTime = _timelineModel.ScrubberTime;
            // An unchanged scrubber time does nothing, and the caller gets false so it can force
            // the status refresh itself.
            if (_prevScrubberTime == curScrubberTime)
            {
                return false;
            }

            // Update the scrubber time
            _prevScrubberTime = curScrubberTime;
            this.UpdateChapterUnderPlayerHeadStatus();
            this.UpdateCanExecCmd();
            return true;
        }

        /// <summary>
        /// Update the IsChapterUnderPlayhead property. It is only updated when the playhead is moved or a document is set, instead of when document is refreshed.
        /// The update should only be triggered by three possible events:
        /// 1) add or delete a chapter. ChapterMarkerModel.DocumentUpdate()
        /// 2) document is set(once). ChapterMarkerModel.OnDocumentSet(), in the OnDocumentSet event, the document is updated for the first time. At that time, the playhead has not been moved, but it should update the 
        /// status. For other two cases, the command will be executed. In order to check the current status, the ChapterMarkerItems should be traversed, which is time consuming. As a result, the IsChapterUnderPlayhead should only
        /// be updated when needed.
        /// 3) playhead is moved. TimelineModel.OnTimelineModel_PropertyChanged()
        /// </summary>
        private void UpdateChapterUnderPlayerHeadStatus()
        {
            if (!this.GetChapterUidUnderPlayhead().HasValue)
            {
                IsChapterUnderPlayhead = false;
                return;
            }

            IsChapterUnderPlayhead = true;
        }

        /// <summary>
        /// Update the sequence
        /// </summary>
        private void UpdateSequence()
        {
            if (this.Document != null)
            {
                IObjectSnapshot snapshot = this.Document.GetObject(this.Document.RootObjectId);
                if (snapshot.Is<ISequence>())
                {
                    _sequence = snapshot.As<ISequence>();
                    return;
                }
            }

            _sequence = null;
        }

        /// <summary>
        /// Update the relative position of scroll area
        /// </summary>
        public void UpdateScrollArea(IChapterMarkerItem nextItem)
        {
            if (_timelineModel == null)
            {
                return;
            }

            // Keeps a margin of 10% of the visible span around the chapter. With a span of 100 and
            // a start of 0, a chapter at 95 shifts the view start to 5 (95 + 10 - 100).
            if (nextItem.StartTime + _timelineModel.VisibleTimespan * 0.1 > _timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan)
            {
                _timelineModel.VisibleStartTime = (double)(nextItem.StartTime + _timelineModel.VisibleTimespan * 0.1 - _timelineModel.VisibleTimespan);
            }
            else if (nextItem.StartTime - _timelineModel.VisibleTimespan * 0.1 < _timelineModel.VisibleStartTime)
            {
                // The view start is clamped to zero, so a chapter near the beginning never scrolls
                // the view to negative time.
                _timelineModel.VisibleStartTime = Math.Max(0, (double)(nextItem.StartTime - _timelineModel.VisibleTimespan * 0.1));
            }
        }

        /// <summary>
        /// This method deals with the update of the UICommands CanExecute status
        /// Once the ChapterUnderPlayerHead changed, this function will be invoked 
        /// </summary>
        private void UpdateCanExecCmd()
        {
            _addChapterCommand.OnCanExecuteChanged();
            _deleteChapterCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Chapter Marker Document event dealer.
        /// </summary>
        /// <param name="Simulation">Is Simulation version</param>
        private void ChapterMarker_Update(bool Simulation)
        {
            if(Sequence == null)
            {
                return;
            }

            // Every item is marked stale first. ReconcileItem marks the ones still in the
            // sequence, and whatever stays stale is removed below.
            foreach (IChapterMarkerItem item in ChapterList)
            {
                item.IsUpdated = false;
            }

            List<IChapterInfo> chapterInfoList = new List<IChapterInfo>();
            using (new GBMess(RD.User, RD.MovieeditorPerformance, "ChaptermarkerModel::ChapterMarker_Update--GetChapterList"))
            {
                Sequence.GetChapterList(ref chapterInfoList);
            }

            MTime selectedPos = MTime.Unassigned;
            for (int i = 0, count = chapterInfoList.Count; i < count; i++)
            {
                MTime time = chapterInfoList[i].Position;

                // Chapters at infinite positions are skipped. Their index is still consumed, so
                // labels can skip a number.
                if (Double.IsInfinity(time))        // Skip infinity time
                {
                    continue;
                }

                IChapterMarkerItem markItem = new ChapterMarkerItem(this);
                markItem.UID = chapterInfoList[i].ChapterUID;
                markItem.ChapterName = chapterInfoList[i].ChapterName;
                // Index and label follow the sequence order: the third entry gets Index 2 and
                // label "C3".
                markItem.Index = (uint)i;
                markItem.StartTime = time;
                markItem.IsSelected = chapterInfoList[i].IsSelected;
                markItem.ToolTip = _unlikedChapterMarker_translation;
                markItem.Label = "C" + (markItem.Index + 1);
                if (string.IsNullOrEmpty(markItem.ChapterName))
                {
                    markItem.ChapterName = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.ChapterMarkerModel.ChapterString") + " " + (markItem.Index + 1);
                }
                this.ReconcileItem(markItem);
                this.UpdateSelectedItemPosition(markItem, ref selectedPos);
            }

            // Selection edits made here mirror the sequence. The flag stops
            // OnChapterSelectionChanged from writing IsSelected back onto the items mid-sync.
            _ignoreSelectedChange = true;

            // remove the deleted items
            List<IChapterMarkerItem> deletedItems = new List<IChapterMarkerItem>();
            foreach (IChapterMarkerItem item in ChapterList)
            {
                if (!item.IsUpdated)    // Not updated, should be Removed
                {
                    deletedItems.Add(item);
                    // Only change selection when the item doesn't be newly selected.
                    if (!Simulation && ChapterSelectionModel.IsSelected(item))
                    {
                        ChapterSelectionModel.RemoveItem(item);
                    }
                }
                else if (!Simulation)
                {
                    // Synchronize the selected state from sequence to UI
                    if (item.IsSelected)       // Should be selected
                    {
                        if (!ChapterSelectionModel.IsSelected(item))
                        {
                            ChapterSelectionModel.AddItem(item);
                        }
                    }
                    else    // Should not be selected
                    {
                        if (ChapterSelectionModel.IsSelected(item))
                        {
                            ChapterSelectionModel.RemoveItem(item);
                        }
                    }
                }
            }

            _ignoreSelectedChange = false;

            // Removal is deferred until after the loop because ChapterList is being enumerated
            // above.
            foreach (IChapterMarkerItem item in deletedItems)
            {
                ChapterList.Remove(item);
            }

            ChapterList.Refresh();

            UpdateSelectChapterItem();

            if (!Simulation)
            {
                // Check for selected position update
                if (selectedPos.IsAssigned && _timelineModel != null && _chapterCommandExec)
                {
                    _chapterCommandExec = false;
                    _timelineModel.ScrubberTime = (double)selectedPos;
                }

                IsChapterListEmpty = ChapterList.Count == 0;
            }

            // More than 99 chapters produces a warning, at most once every 30 seconds. For 104
            // chapters the message reports 99 and 5 over.
            if (ChapterList.Count > 99 && !Simulation)
            {
                if (_lastShownError != null &&
                    _lastShownError + TimeSpan.FromSeconds(30) > DateTime.Now)
                {
                    return;
                }

                IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                if (errorHandler == null)
                {
                    throw new InvalidOperationException("IErrorHandler implementation is not found");
                }

                string title = StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.TooManyChapterMarkers.Title");
                string description = string.Format(StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.TooManyChapterMarkers.Msg"), 99, ChapterList.Count - 99);
                errorHandler.ReportWarning("MovieEditor", description, title);
                _lastShownError = DateTime.Now;
            }
        }

        /// <summary>
        /// Update the selected item time to the scrubber time
        /// use the first selected item
        /// </summary>
        /// <param name="item">the item to check</param>
        /// <param name="selectedPos">reference the selected position which needs to be updated</param>
        private void UpdateSelectedItemPosition(IChapterMarkerItem item, ref MTime selectedPos)
        {
            if (selectedPos.IsAssigned)
            {
                return;
            }

            if (item.IsSelected)
            {
                selectedPos = item.StartTime;
            }
        }

        /// <summary>
        /// Update SelectItem
        /// </summary>
        private void UpdateSelectChapterItem()
        {
            if (ChapterSelectionModel.SelectedItems.Count > 0)
            {
                SelectItem = ChapterSelectionModel.SelectedItems[0]; 
            }
            else if (ChapterList.Count > 0)
            {
                SelectItem = ChapterList[0]; 
            }
            else
            {
                SelectItem = null;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the sequence of the document.
        /// </summary>
        public ISequence Sequence
        {
            get
            {
                return _sequence;
            }
        }

        /// <summary>
        /// Gets and sets the Document object for ChapterMarker
        /// </summary>
        public IDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                if (_document != null)
                {
                    // The old document is unsubscribed first, so events from a replaced document
                    // can no longer rebuild the list.
                    _document.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
                }

                _document = value;

                // The sequence is re-resolved before subscribing. Setting null clears it, and a
                // root that is not a sequence leaves it null, which disables all commands.
                UpdateSequence();

                if (_document != null)
                {
                    _document.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
                    OnDocumentSet();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether there is a chapter under the playhead.
        /// </summary>
        public bool IsChapterUnderPlayhead
        {
            get 
            { 
                return _isChapterUnderPlayhead; 
            }

            private set
            {
                _isChapterUnderPlayhead = value;
                this.OnPropertyChanged("IsChapterUnderPlayhead");
            }
        }

        /// <summary>
        /// Get the dispatcher used when updating UI.
        /// </summary>
        protected Dispatcher Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                {
                    // This is captured lazily from the application on first use. OnDocumentChanged
                    // relies on it to marshal from the undo engine thread.
                    _dispatcher = Application.Current.Dispatcher;
                }

                return _dispatcher;
            }
        }

        /// <summary>
        /// Gets the name of the selected chapter.
        /// </summary>
        public string SelectedEditChapterName
        {
            get 
            {
                if (this.SelectItem == null)
                {
                    return StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.ChapterMarkerModel.NoChapterString");
                }
                return this.SelectItem.ChapterName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether there following chapter command can set the new name of chapter.
        /// </summary>
        public bool CanEditChapterName
        {
            get 
            {
                if (this.SelectItem != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the currently selected chapter
        /// </summary>
        public IChapterMarkerItem SelectItem
        {
            get
            {
                return _selectItem;
            }
            set
            {
                _selectItem = value;
                this.OnPropertyChanged("CanEditChapterName");
                this.OnPropertyChanged("SelectedEditChapterName");
            }
        }
        #endregion

        #region Event Dispatcher

        /// <summary>
        /// Method we use when changes to the document are made.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // this event will be raised in the undo engine thread.
            // For UI update, we need then invoke method in UI thread. Otherwise, we will get InvalidOperationException 
            if (this.Dispatcher != null && sender is IDocument)
            {
                // Send is the highest dispatcher priority, so the marker list catches up before
                // other queued UI work that may read it.
                Dispatcher.BeginInvoke(DispatcherPriority.Send, (OnDocumentChangedDelegate)OnDocumentChangedUIThread, (sender as IDocument), e);
            }
        }

        /// <summary>
        /// On document set, query thesequence and call method to update chapterMarker
        /// </summary>
        public void OnDocumentSet()
        {
            this.ChapterMarker_Update(false);
            // When the playhead did not move, UpdateScrubberTime skips the status refresh, so it
            // is done here for a newly set document.
            if (!this.UpdateScrubberTime())
            {
                // ChapterMarker_Update() assumes that UpdateScrubberTime() will call UpdateChapterUnderPlayerHeadStatus() and UpdateCanExecCmd() if the scrubber time changes,
                // so we have to do it here if the scrubber time didn't change.
                this.UpdateChapterUnderPlayerHeadStatus();
                this.UpdateCanExecCmd();
            }
        }

        /// <summary>
        /// Delegate to handle change document UI update on UI thread
        /// </summary>
        public delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);

        /// <summary>
        /// OnDocumentChangedUIThread event is invoked by ChapterMarkerModel Document change event 
        /// </summary>
        public void OnDocumentChangedUIThread(IDocument senderDocument, DocumentChangedEventArgs changedArgs)
        {
            // Pre-stage and pre-update changes come from simulated edits, such as dragging. They
            // refresh the items but not selection, the scrubber or the empty flag.
            Boolean sim = (changedArgs.ChangeType == DocumentChangeType.PreStageChange ||
                           changedArgs.ChangeType == DocumentChangeType.PreUpdate);

            this.DocumentUpdate(sim);
        }

        /// <summary>
        /// Document update event dealer
        /// </summary>
        /// <param name="sim">is simulation version</param>
        private void DocumentUpdate(bool sim)
        {
            if (this.Document == null)
            {
                return;
            }

            IList<ObjectChangedInfo> docChanges = this.Document.Refresh();
            if (docChanges != null)
            {
                foreach (ObjectChangedInfo changedInfo in docChanges)
                {
                    if (changedInfo.ChangeType == ObjectChangeType.Modified)
                    {
                        // Only a modified sequence object triggers a rebuild, and at most one
                        // rebuild per refresh because of the return.
                        IObjectSnapshot obj = this.Document.GetObject(changedInfo.ObjectId);
                        if (obj != null && obj.Is<ISequence>() == true)
                        {
                            ChapterMarker_Update(sim);
                            if (!sim)
                            {
                                using (new GBMess(RD.User, RD.MovieeditorPerformance, "Refresh Add Chapter Can Exec"))
                                {
                                    this.UpdateChapterUnderPlayerHeadStatus();
                                    this.UpdateCanExecCmd();
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }
        #endregion

        #region Add Chapter Command

        /// <summary>
        /// Gets the Add Chapter Command. This command will add a marker at the scrubber position.
        /// </summary>
        public ICommand AddChapterCommand
        {
            get
            {
                return _addChapterCommand;
            }
        }

        /// <summary>
        /// Add Chapter Command execution method
        /// </summary>
        /// <param name="parameter">command parameter</param>
        private void ExecuteAddChapter(object parameter)
        {
            AddChapterCommand_Do(false, parameter);
        }

        /// <summary>
        /// Check whether AddChapter Command can be executed
        /// </summary>
        /// <param name="parameter">command parameter</param>
        /// <returns>command can execute return true, others return false</returns>
        private bool AddChapterCommandCanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Do the AddChapter process
        /// </summary>
        /// <param name="CanDoTestOnly">can do test only or do it immediately</param>
        /// <param name="parameter">the command parameter</param>
        /// <returns>add chapter command status</returns>
        private bool AddChapterCommand_Do(bool CanDoTestOnly, object parameter = null)
        {
            if (Document == null || this.TimelineModel == null || Sequence == null)
            {
                return false;
            }

            Boolean auto = false;

            Double time;
            // Check user's input
            if(parameter != null)
            {
                Boolean result = false;
                // A parameter of "true" marks an automatic insert at zero, which skips the
                // position checks. Any other value is tried as a time in seconds, and otherwise
                // the scrubber time is used.
                if(Boolean.TryParse(parameter.ToString(), out result))             // Automotic inserted when play, need to skip the proximity detection
                {
                    auto = result;
                }
               
                if(auto)                                    // Automatic, insert at zero position
                {
                    time = 0.0;
                }
                else if (!Double.TryParse(parameter.ToString(), out time))          // Check the parameter for user input
                {
                    time = TimelineModel.ScrubberTime;              
                }
            }
            else
            {
                time = TimelineModel.ScrubberTime;     
            }

            // Auto insert skip the check
            if(!auto && !CheckChapterPostition(time, true))
            {
                return false;
            }

            IAddChapterMarkerCommand command = CreateCommand<IAddChapterMarkerCommand>();
            command.SetEditMode(SequenceEditMode.Overwrite);
            command.SetSequence(Sequence.ObjectId);
            // The default name numbers from the current count, so the new chapter becomes "N+1"
            // before the list is re-sorted. ReconcileItem renames non-customised chapters by index
            // later.
            command.ChapterName = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.ChapterMarkerModel.ChapterString") + " " + (ChapterList.Count + 1);
            command.Position = (MTime)time;

            if (CanDoTestOnly)
            {
                return command.CanDo();
            }
            else
            {
                // A lock timeout of 0 means the command is dropped at once, rather than waiting,
                // if another command holds the context.
                if (command.CanDo() && CommandSequence.TryLockContext(command, 0))
                {
                    CommandSequence.Execute(command);
                    // Setting this flag makes the next non-simulated ChapterMarker_Update move the
                    // scrubber to the first selected chapter, then clears the flag.
                    _chapterCommandExec = true;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Delete Chapter Method

        /// <summary>
        /// Gets the Delete Chapter Command. This command will delete the 
        /// marker at the scrubber position.
        /// </summary>
        public ICommand DeleteChapterCommand
        {
            get
            {
                return _deleteChapterCommand;
            }
        }

        /// <summary>
        /// This method performs the command that deletes a chapter.
        /// </summary>
        /// <param name="parameter">The parameter for the command.</param>
        /// <remarks>
        /// <para>
        /// This method will execute the delete chapter command. This command will find 
        /// the chapter that is under the scrubber, and will delete it.
        /// </para>
        /// <para>
        /// To use this command, you should check that the _document and the _timelineModel
        /// are not null. The delete command will use _timelineModel to find the current scrubber
        /// position, and use _document to access the document for the sequence. The logic of 
        /// this command is based heavily on the assumption that the sequence is ready and that
        /// _timelineModel is ready. If either is not ready, an exception will be thrown by
        /// the Braveren.PinnacleServices.Sequence functions.
        /// </para>
        /// </remarks>
        private void ExecuteDeleteChapter(object parameter)
        {
            IDeleteChapterMarkerCommand deleteCommand = CreateCommand<IDeleteChapterMarkerCommand>();
            deleteCommand.SetEditMode(SequenceEditMode.Overwrite);
            deleteCommand.SetSequence(Sequence.ObjectId);

            uint? chapterUID = GetChapterUidUnderPlayhead();

            // If there's no chapter under the playhead don't do anything!
            if (chapterUID == null)
            {
                return;
            }

            IList<uint> uidList = new List<uint>();
            uidList.Add(chapterUID.Value);
            deleteCommand.ChapterUIDs = uidList;

            if (deleteCommand.CanDo() && CommandSequence.TryLockContext(deleteCommand, 0))
            {
                CommandSequence.Execute(deleteCommand);
                _chapterCommandExec = true;
            }
        }

        /// <summary>
        /// Check whether ChapterMarkers can be executed
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        /// <returns>Delete Chapter Command execution status</returns>
        private bool DeleteChapterCanExecute(object parameter)
        {
            uint? chapterId = GetChapterUidUnderPlayhead();

            // If there's no chapter under the playhead don't do anything!
            if (chapterId == null)
            {
                return false;
            }

            foreach (IChapterMarkerItem chapter in this.ChapterList)
            {
                if (chapter.UID == chapterId && chapterId != null)
                {
                    // The chapter at zero cannot be deleted, so delete is disabled when the
                    // playhead sits on it.
                    if (chapter.StartTime == MTime.Zero)
                    {
                        return false;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return true;
        }
        #endregion

        #region Delete Selected Chapters Method

        /// <summary>
        /// Gets the Delete Selected Chapters Command.
        /// </summary>
        public ICommand DeleteSelectedChaptersCommand
        {
            get
            {
                return _deleteSelectedChaptersCommand;
            }
        }

        /// <summary>
        /// This method performs the command that deletes the selected chapters.
        /// </summary>
        /// <param name="parameter">The parameter for the command.</param>
        /// <remarks>
        /// <para>
        /// This method will execute the delete selected chapters command. 
        /// </para>
        /// </remarks>
        private void ExecuteDeleteSelectedChapters(object parameter)
        {
            IList<uint> uidList = new List<uint>();
            foreach (IChapterMarkerItem item in ChapterList)
            {
                if (item.IsSelected)
                {
                    uidList.Add(item.UID);
                }
            }

            IDeleteChapterMarkerCommand deleteCommand = CreateCommand<IDeleteChapterMarkerCommand>();
            deleteCommand.SetEditMode(SequenceEditMode.Overwrite);
            deleteCommand.SetSequence(Sequence.ObjectId);

            if (uidList.Count == 0)
            {
                return;
            }

            deleteCommand.ChapterUIDs = uidList;

            if (deleteCommand.CanDo() && CommandSequence.TryLockContext(deleteCommand, 0))
            {
                CommandSequence.Execute(deleteCommand);
                _chapterCommandExec = true;
            }
        }

        /// <summary>
        /// Check whether ChapterMarkers can be executed
        /// </summary>
        /// <param name="parameter">the command parameter</param>
        /// <returns>Delete Chapter Command execution status</returns>
        private bool DeleteSelectedChaptersCanExecute(object parameter)
        {
            var first = true;

            IList<uint> uidList = new List<uint>();
            foreach (IChapterMarkerItem item in ChapterList)
            {
                if (item.IsSelected)
                {
                    // If any selected chapter sits at zero the whole selection delete is disabled,
                    // not just that item.
                    if (item.StartTime == MTime.Zero)
                    {
                        first = false;
                    }
                    uidList.Add(item.UID);
                }
            }

            if (uidList.Count == 0)
            {
                return false;
            }
            else
            {
                return first;
            }

        }

        #endregion

        #region Move Chapters Method

        /// <summary>
        /// Called from the player (the outside world) when a scrub operation is cancelled.
        /// </summary>
        public void ChapterCommand_Cancel()
        {
            CommandSequence.CancelSimulation();
        }

        /// <summary>
        /// Check the Move Chapter command status
        /// </summary>
        /// <param name="Item">The chapter item</param>
        /// <param name="position">The new position for the chapter</param>
        /// <returns>True if the Move Chapter command can Execute.</returns>
        public bool MoveChapterCommand_CanDo(IChapterMarkerItem Item, MTime position)
        {
            return DoMoveChapterCommand(Item, position, false, true);
        }

        /// <summary>
        /// Do the real Move Chapter command
        /// </summary>
        /// <param name="Item">The chapter item</param>
        /// <param name="position">The new position for the chapter</param>
        public void MovechapterCommand_Do(IChapterMarkerItem Item, MTime position, bool bCommit)
        {
            DoMoveChapterCommand(Item, position, bCommit, false);
        }

        /// <summary>
        /// This method performs the command that moves a chapter.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This method will execute the move chpater command. 
        /// </para>
        /// <para>
        /// To use this command, you should check the move chapter command status first.
        /// </para>
        /// </remarks>
        private bool DoMoveChapterCommand(IChapterMarkerItem Item, MTime position, bool bCommit, bool CanDoCheckOnly)
        {
            // The chapter at time zero can never be moved. Every move target must also pass the
            // start and end limits.
            if (Item.StartTime == MTime.Zero || !CheckChapterPostition(position, false))
            {
                return false;
            }

            IMoveChapterMarkerCommand moveCommand = CreateCommand<IMoveChapterMarkerCommand>();
            moveCommand.SetEditMode(SequenceEditMode.Overwrite);
            moveCommand.SetSequence(Sequence.ObjectId);
            moveCommand.ChapterUID = Item.UID;
            // The target is aligned to the frame length of the timeline's video format, so the
            // stored position always falls on a frame boundary.
            moveCommand.Position = position.Align(TimelineModel.VideoFormat.FrameLength);
            moveCommand.SnapFrames = TimelineModel.MagneticFrames;
            // An uncommitted move runs as a simulation through ExecuteAsync. ChapterCommand_Cancel
            // discards it. A committed move runs synchronously.
            moveCommand.Simulate = !bCommit;

            if (CanDoCheckOnly)
            {
                return moveCommand.CanDo();
            }
            else
            {
                if (moveCommand.CanDo())
                {
                    if (CommandSequence.TryLockContext(moveCommand, 0))
                    {
                        if (bCommit)
                        {
                            CommandSequence.Execute(moveCommand);
                        }
                        else
                        {
                            CommandSequence.ExecuteAsync(moveCommand, null, null);
                        }
                        _chapterCommandExec = true;

                    }
                    // Returns true once CanDo passes, even if the context lock could not be taken
                    // and nothing ran.
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Jump To Chapter Navigation Command

        public ICommand SelectPreviousChapter
        {
            get
            {
                return _selectPreviousChapter;
            }
        }

        private void ExecuteSelectPreviousChapter(object parameter)
        {
            this.DoSelectNextChapter(false);
        }

        public ICommand SelectNextChapter
        {
            get
            {
                return _selectNextChapter;
            }
        }

        private void ExecuteSelectNextChapter(object parameter)
        {
            this.DoSelectNextChapter(true);
        }

        private void DoSelectNextChapter(Boolean next)
        {
            for (int i = 0; i < ChapterList.Count; i++)
            {
                // SelectItem must be non-null whenever the list is non-empty.
                // UpdateSelectChapterItem falls back to the first chapter to keep this so.
                if (SelectItem.UID == ChapterList[i].UID)
                {
                    int from = i;
                    if (next)
                    {
                        from ++;        //Next
                    }
                    else
                    {
                        from --;        // Previsou
                    }
                    // Wraps around: "next" from the last chapter goes to the first, and "previous"
                    // from the first goes to the last. For 4 chapters, (0 - 1 + 4) % 4 = 3.
                    from = (from + ChapterList.Count) % ChapterList.Count;
                    IList<uint> uidList = new List<uint>();
                    uidList.Add(ChapterList[from].UID);

                    ISelectChapterMarkerCommand selectCommand = CreateCommand<ISelectChapterMarkerCommand>();
                    selectCommand.SetEditMode(SequenceEditMode.Overwrite);
                    selectCommand.SetSequence(Sequence.ObjectId);
                    selectCommand.ChapterUIDs = uidList;

                    if (selectCommand.CanDo() && CommandSequence.TryLockContext(selectCommand, 0))
                    {
                        CommandSequence.Execute(selectCommand);
                        _chapterCommandExec = true;
                    }
                    break;
                }
            }
        }

        #endregion

        #region Chapter Edit Method

        /// <summary>
        /// Gets the Set Chapter Name Command.
        /// </summary>
        public ICommand SetChapterNameCommand
        {
            get
            {
                return _setChapterNameCommand;
            }
        }

        /// <summary>
        /// Check the Set Chapter Name command
        /// </summary>
        private bool CanExecuteSetChapterNameCommand(object parameter)
        {
            return SelectItem != null;
        }

        /// <summary>
        /// Set the chapter's Name and description.
        /// </summary>
        /// <param name="ChapterName">The name of the chapter.</param>
        /// <param name="ChapterDescription">The description of the chapter.</param>
        public void SetChapterNameDescription(string ChapterName, string ChapterDescription)
        {
            IChapterMarkerItem CurrentChapter = null;
            IMotifyChapterMarkerNameCommand SetChapterNameCommand = CreateCommand<IMotifyChapterMarkerNameCommand>();
            SetChapterNameCommand.SetEditMode(SequenceEditMode.Overwrite);
            SetChapterNameCommand.SetSequence(Sequence.ObjectId);
            foreach (IChapterMarkerItem item in ChapterList)
            {
                // The chapter is found by matching the new name; the description dialog writes the
                // name into its chapter before calling. If none matches, CurrentChapter stays null
                // and no command is executed.
                if (item.ChapterName == ChapterName)
                {
                    SetChapterNameCommand.ChapterUID = item.UID;
                    CurrentChapter = item;
                    break;
                }
            }
            SetChapterNameCommand.ChapterName = ChapterName;
            SetChapterNameCommand.ChapterDescription = ChapterDescription;
            SetChapterNameCommand.Simulate = false;
            if (CurrentChapter != null && SetChapterNameCommand.CanDo() && CommandSequence.TryLockContext(SetChapterNameCommand, 0))
            {
                CommandSequence.Execute(SetChapterNameCommand);
                CurrentChapter.IsCustomizeChapterName = true;
                _chapterCommandExec = true;
            }
        }

        /// <summary>
        /// The method that executes the command.
        /// </summary>
        /// <param name="parameter">The command parameter, the string.</param>
        private void ExecuteSetChapterNameCommand(object parameter)
        {
            if (parameter is string)
            {
                string newName = parameter as string;
                if (string.IsNullOrEmpty(newName))
                {
                    this.OnPropertyChanged("SelectedEditChapterName");
                    return;
                }

                IMotifyChapterMarkerNameCommand SetChapterNameCommand = CreateCommand<IMotifyChapterMarkerNameCommand>();
                SetChapterNameCommand.SetEditMode(SequenceEditMode.Overwrite);
                SetChapterNameCommand.SetSequence(Sequence.ObjectId);
                SetChapterNameCommand.ChapterUID = SelectItem.UID;
                SetChapterNameCommand.ChapterName = newName;
                SetChapterNameCommand.Simulate = false;
                if (SetChapterNameCommand.CanDo() && CommandSequence.TryLockContext(SetChapterNameCommand, 0))
                {
                    CommandSequence.Execute(SetChapterNameCommand);
                    SelectItem.IsCustomizeChapterName = true;
                    _chapterCommandExec = true;
                }
            }
        }

        #endregion

        #region Chapter Querying Methods

        /// <summary>
        /// Gets the chapters in the model.
        /// </summary>
        public ChapterMarkerCollection ChapterList
        {
            get 
            {
                return _chapterList;
            }
        }

        /// <summary>
        /// Is chapter list empty flag
        /// </summary>
        public bool IsChapterListEmpty
        {
            get
            {
                return _isChapterListEmtpy;
            }

            set
            {
                if (_isChapterListEmtpy != value)
                {
                    _isChapterListEmtpy = value;
                    this.OnPropertyChanged("IsChapterListEmpty");
                }
            }
        }

        /// <summary>
        ///  Get the count of chapters. The count includes those chapters that are added implicitly, that is, those chapters that do not add the user data.
        /// So this count may be different from (greater by one) the value in the Sequence user data.
        /// </summary>
        public int ChapterCount
        {
            get
            {
                return ChapterList.Count;
            }
        }

        #endregion  // Chapter Querying Methods

        #region Selection Methods
        public SelectionModel<IChapterMarkerItem> ChapterSelectionModel
        {
            get
            {
                return _chapterSelectionModel;
            }
            private set
            {
                _chapterSelectionModel = value;
            }
        }

        #endregion  // Selection Methods

        #region Helper Methods

        /// <summary>
        /// Private methods
        /// Handle the selection change, if it is a single selection.
        /// </summary>
        /// <param name="sender">The selection model of the chapter markers.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnSingleItemReselected(object sender, EventArgs e)
        {
            // if the item is selected, or ctrl click to deselected the last one.
            if (this.ChapterSelectionModel.SelectedItems.Count == 1 && _timelineModel != null)
            {
                // A reselect of a single chapter moves the playhead onto it. Multi-selection
                // leaves the playhead alone.
                _timelineModel.ScrubberTime = (double)this.ChapterSelectionModel.SelectedItems[0].StartTime;
            }
        }

        /// <summary>
        /// Handle the selection change.
        /// </summary>
        /// <param name="sender">The selection model of the chapter markers.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnChapterSelectionChanged(object sender, EventArgs e)
        {
            if (_ignoreSelectedChange)
            {
                return;
            }

            if (this.ChapterList != null)
            {
                foreach (IChapterMarkerItem item in ChapterList)
                {
                    if (this.ChapterSelectionModel.SelectedItems.Contains(item))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handle the selection change.
        /// </summary>
        /// <param name="sender">The selection model of the chapter markers.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnChapterSelectionChangeEnded(object sender, EventArgs e)
        {
            if (this.ChapterSelectionModel.SelectedItems.Count <= 0)
            {
                return;
            }

            _ignoreSelectedChange = true;
            var toDel = new List<IChapterMarkerItem>();
            foreach (IChapterMarkerItem item in this.ChapterSelectionModel.SelectedItems)
            {
                // Selected items no longer in the list are dropped before the select command is
                // built, so only live UIDs reach the sequence.
                if (ChapterList == null || !ChapterList.Contains(item))
                {
                    toDel.Add(item); 
                }
            }
            foreach (IChapterMarkerItem item in toDel)
            {
                this.ChapterSelectionModel.RemoveItem(item);
            }

            _ignoreSelectedChange = false;

            IList<uint> uidList = new List<uint>();
            foreach (IChapterMarkerItem item in this.ChapterSelectionModel.SelectedItems)
            {
                uidList.Add(item.UID);
            }

            // An empty selection sends no command, so clearing the selection in the UI does not
            // deselect chapters in the sequence.
            if (uidList.Count == 0)
            {
                return;
            }

            ISelectChapterMarkerCommand selectCommand = CreateCommand<ISelectChapterMarkerCommand>();
            selectCommand.SetEditMode(SequenceEditMode.Overwrite);
            selectCommand.SetSequence(Sequence.ObjectId);
            selectCommand.ChapterUIDs = uidList;

            if (selectCommand.CanDo() && CommandSequence.TryLockContext(selectCommand, 0))
            {
                CommandSequence.Execute(selectCommand);
                _chapterCommandExec = true;
            }
        }

        /// <summary>
        /// Gets the Uid of the chapter under playhead. 
        /// However, it can't guarantee the chapter under playhead or the chapter next to the playhead. It should be guaranteed by TimelineController
        /// when the scrubber time changes.
        /// </summary>
        /// <returns>The Uid of chapter under playhead, if there are no chapter under playhead, it returns null</returns>
        private uint? GetChapterUidUnderPlayhead()
        {
            // if we dont have a _timelineModel or a ChapterList, there's nothing to do!!!
            if (ChapterList == null || this.TimelineModel == null)
            {
                return null;
            }

            foreach (IChapterMarkerItem chapter in ChapterList)
            {
                // This is exact equality with the scrubber time, so a playhead even slightly off a
                // marker counts as "no chapter under playhead".
                if (chapter.StartTime == this.TimelineModel.ScrubberTime)
                {
                    return chapter.UID;
                }
            }

            return null;
        }

        /// <summary>
        /// Update one item to the ChapterList
        /// if it in ChapterList, update it as a changed item, if not add a new one 
        /// </summary>
        /// <param name="UpdatedItem">need to be updated</param>
        private void ReconcileItem(IChapterMarkerItem UpdatedItem)
        {
            foreach (IChapterMarkerItem fromList in ChapterList)
            {
                if (fromList.UID == UpdatedItem.UID)
                {
                    fromList.Index = UpdatedItem.Index;
                    // A customised name is taken from the sequence. A default name is regenerated
                    // from the new index, so default names renumber after inserts and deletes.
                    if (fromList.IsCustomizeChapterName)
                    {
                        fromList.ChapterName = UpdatedItem.ChapterName;
                    }
                    else
                    {
                        fromList.ChapterName = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.ChapterMarkerModel.ChapterString") + " " + (UpdatedItem.Index + 1);
                    }
                    fromList.StartTime = UpdatedItem.StartTime;
                    fromList.ToolTip = UpdatedItem.ToolTip;
                    fromList.IsSelected = UpdatedItem.IsSelected;
                    fromList.Color = UpdatedItem.Color;
                    fromList.SelectedColor = UpdatedItem.SelectedColor;
                    fromList.Label = UpdatedItem.Label;
                    fromList.IsUpdated = true;

                    return;
                }
            }

            // If not in the list, add as a new one
            UpdatedItem.IsUpdated = true;
            // New items start as non-customised, so they receive default renumbering until renamed
            // through this model.
            UpdatedItem.IsCustomizeChapterName = false;
            ChapterList.Add(UpdatedItem);
        }

        /// <summary>
        /// Check the chapter position
        /// </summary>
        /// <param name="toPosition">The checked positon</param>
        /// <param name="isAddChapter">Add chapters or others</param>
        /// <returns>Command execution status</returns>
        private bool CheckChapterPostition(double toPosition, bool isAddChapter)
        {
            if (Sequence == null)
            {
                return false;
            }

            uint trackCount = Sequence.GetTrackCount();
            MTime sequenceEnd = MTime.Zero;
            bool minmaxOK = false;
            for (int tr = 0; tr < trackCount; tr++)
            {
                ITrack track = Sequence.GetTrack((uint)tr);
                MTime start, end;

                // minmaxOK becomes true if any track reports a range. sequenceEnd keeps the
                // largest end seen across all tracks.
                minmaxOK |= track.GetMinMax(out start, out end);
                sequenceEnd = sequenceEnd > end ? sequenceEnd : end;
            }

            bool bCheckVal = false;
            bool bLastColse = false;
            bool bCheck = false;
            string message = "";

            // With the values below, adding at 3.0 is refused because it is under 5.0 from the
            // start. A sequence ending at 120.0 refuses anything after 105.0 (120 - 15).
            if (toPosition < MIN_TIME_PROXIMITY_FIRST)
            {
                bCheckVal = true;
                message = StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.CloseToStart");
            }
            else if (minmaxOK && toPosition > sequenceEnd - MIN_TIME_PROXIMITY_LAST)
            {
                bCheckVal = true;
                bLastColse = true;
                message = StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.CloseToEnd");
            }
            else if (isAddChapter)
            {
                foreach (IChapterMarkerItem item in ChapterList)
                {
                    // Markers at 10.0 and 10.5 are rejected (0.5 < 1.0). A gap of exactly 1.0 is
                    // allowed.
                    if (Math.Abs(item.StartTime - toPosition) < MIN_CHAPTER_DISTANCE)
                    {
                        bCheckVal = true;
                        bCheck = true;
                        message = StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.CloseToPoint");
                        break;
                    }
                }
            }

            if (bCheckVal)
            {
                if (isAddChapter)
                {
                    string title = StringTranslator.GetString("MovieEditorComponents.ChapterMarkerModel.TooManyChapterMarkers.Title");

                    // The dialog is shown only when adding; a move that fails the check is refused
                    // silently, since it can be called repeatedly while dragging.
                    BraverenMessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OK);
                }
            }
            // Returns true when the position passes every check. Only the first failing rule is
            // reported: start, then end, then spacing to other chapters.
            return !bCheckVal;
        }
        #endregion  // Helper Methods

        #region Private Fields
        
        private bool _ignoreSelectedChange;
        
        /// <summary>
        /// You can't put two chapters closer than this amount.
        /// </summary>
        private double MIN_CHAPTER_DISTANCE = 1.0;

        /// <summary>
        /// Chapter markers can't be put closer to the start than this amount.
        /// </summary>
        private double MIN_TIME_PROXIMITY_FIRST = 5.0;

        /// <summary>
        /// Chapter markers can't be put closer to the end than this amount.
        /// </summary>
        private double MIN_TIME_PROXIMITY_LAST = 15.0;

        /// <summary>
        /// The translation for unlinked chapter marker
        /// </summary>
        private String _unlikedChapterMarker_translation;  

        // This is used when a chapter user command is executed, so the scrubber time will be set to the new position of the new chapter. Without this, the 
        // scrubber time can't be synchronized with the new chapter, which result in multiple commands have to be executed rather than one.
        private Boolean _chapterCommandExec;
        #endregion // Private Fields

        #region Public Constructor
        public ChapterMarkerModel()
        {
            _unlikedChapterMarker_translation = StringTranslator.GetString("MovieEditorComponents.UnLinkedChapterMarker");

            // Init all UI command
            _addChapterCommand = new ModelCommand(ExecuteAddChapter, AddChapterCommandCanExecute);
            _deleteChapterCommand = new ModelCommand(ExecuteDeleteChapter, DeleteChapterCanExecute);
            _deleteSelectedChaptersCommand = new ModelCommand(ExecuteDeleteSelectedChapters, DeleteSelectedChaptersCanExecute);

            _setChapterNameCommand = new ModelCommand(ExecuteSetChapterNameCommand, CanExecuteSetChapterNameCommand);

            _selectPreviousChapter = new ModelCommand(ExecuteSelectPreviousChapter, null);
            _selectNextChapter = new ModelCommand(ExecuteSelectNextChapter, null);

            ChapterSelectionModel = new SelectionModel<IChapterMarkerItem>();
            AddNestedModel(ChapterSelectionModel);

            // Hook up the selection event handlers.
            ChapterSelectionModel.SelectionChanged += this.OnChapterSelectionChanged;
            ChapterSelectionModel.SelectionChangeEnded += this.OnChapterSelectionChangeEnded;
            ChapterSelectionModel.SingleItemReselected += OnSingleItemReselected;
        }
        #endregion

        #region IChapterMarkerModel Members

        /// <summary>
        /// Gets the description of the model
        /// </summary>
        public string Description
        {
            get
            {
                return "Chapter Marker Model";
            }
        }

        /// <summary>
        /// Called when the model is getting shutdown
        /// </summary>
        /// <returns>true if the shutdown is success</returns>
        public override bool Shutdown()
        {
            // This detaches from every event source subscribed to in the setters and constructor.
            // The document's Changed handler stays attached.
            if (_timelineModel != null)
            {
                _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
            }

            if (_timelinePlayerModel != null)
            {
                _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
            }

            if (ChapterSelectionModel != null)
            {
                ChapterSelectionModel.SingleItemReselected -= this.OnSingleItemReselected;
                ChapterSelectionModel.SelectionChanged -= this.OnChapterSelectionChanged;
                ChapterSelectionModel.SelectionChangeEnded -= this.OnChapterSelectionChangeEnded;
            }

            return base.Shutdown();
        }

        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);
        }
        #endregion
    }
}
