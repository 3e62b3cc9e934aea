/*
 * View model for one timeline track header. It binds a track view structure (TrackStructure) and a
 * SequenceModel, and subscribes to the structure's ChangeEvent, the model's PropertyChanged and
 * its ViewRefreshEvent. From these it republishes track name, collapse state, height, mask-track
 * status and menu labels as notified properties. User actions arrive as ModelCommands that become
 * edit actions sent through SequenceModel.DoEditAction, so the sequence model must be set before
 * those commands run. Refresh work is skipped while the header is scrolled out of view and redone
 * when it becomes visible again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;

using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TrackHeaderModel : Model
    {
        #region Constructor
        /// <summary>
        /// Only the remove command gets a can-execute predicate; the others stay enabled.
        /// SequenceModel is not set here, so name and flags are first filled when it is assigned.
        /// </summary>
        public TrackHeaderModel(ITrackViewStructure track)
        {
            _editTrackNameCommand = new ModelCommand(new ModelCommandExecute(ExecuteEditTrackName), null);
            _enterEditTrackNameModeCommand = new ModelCommand(new ModelCommandExecute(ExecuteEnterEditTrackNameMode), null);
            _insertTrackAboveCommand = new ModelCommand(new ModelCommandExecute(ExecuteInsertTrackAbove), null);
            _insertTrackBelowCommand = new ModelCommand(new ModelCommandExecute(ExecuteInsertTrackBelow), null);
            _removeTrackCommand = new ModelCommand(new ModelCommandExecute(ExecuteRemoveTrack), new ModelCommandCanExecute(CanExecuteRemoveTrack));
            _storeTrackMetadataCommand = new ModelCommand(new ModelCommandExecute(ExecuteStoreTrackMetadata), null);
            _setTrackSizeCommand = new ModelCommand(new ModelCommandExecute(ExecuteSetTrackSize), null);
            _addMaskTrackCommand = new ModelCommand(new ModelCommandExecute(ExecuteAddMaskTrack), null); // MaskTrack

            // Goes through the setter, which subscribes to the structure's ChangeEvent.
            TrackStructure = track;
        }

        /// <summary>
        /// Nulling through the setters unhooks the PropertyChanged, ViewRefreshEvent and
        /// ChangeEvent handlers before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            SequenceModel = null;
            TrackStructure = null;
            return base.Shutdown();
        }
        #endregion

        #region Properties

        #region Sequence and SequenceModel
        private Braveren.PinnacleServices.ISequence _sequence;
        public Braveren.PinnacleServices.ISequence Sequence
        {
            get
            {
                // An explicitly set sequence wins; only while none is set does the getter fall
                // back to the model's sequence, so setting null restores the fallback.
                if (SequenceModel != null && _sequence == null)
                {
                    return SequenceModel.Sequence;
                }
                else
                {
                    return _sequence;
                }
            }

            set
            {
                _sequence = value;
                OnPropertyChanged("Sequence");
            }
        }
        private SequenceModel _sequenceModel = null;
        public SequenceModel SequenceModel
        {
            get 
            {
                return _sequenceModel;
            }
            set 
            {
                // Order: detach from the old model, assign, notify, refresh state, then attach to
                // the new one, so the refresh runs before any ViewRefreshEvent can reach this
                // header.
                if (_sequenceModel != value)
                {
                    if (_sequenceModel != null)
                    {
                        // detach from the old SequenceModel
                        _sequenceModel.PropertyChanged -= OnSequenceModelPropertyChanged;
                        DetachRefreshHandler(_sequenceModel);
                    }

                    _sequenceModel = value;
                    OnPropertyChanged("SequenceModel");
                    OnSequenceModelChanged();

                    if (_sequenceModel != null)
                    {
                        // attach to the new SequenceModel
                        _sequenceModel.PropertyChanged += OnSequenceModelPropertyChanged;
                        AttachRefreshHandler(_sequenceModel);
                    }
                }
            }
        }

        /// <summary>
        /// Called when the sequence gets changed and the GUI needs to be
        /// updated.
        /// </summary>
        private void OnSequenceModelChanged()
        {
            if (this.SequenceModel != null)
            {
                RefreshFeatures();
            }

            // Runs even when the new model is null; IsDataValid is then false, which clears the
            // name and hides the header (when visible).
            RefreshTrackProperties();
            RefreshSequenceProperties();
        }

        /// <summary>
        /// Called when the GUI should updated its model because the
        /// SequenceModel has changed one of its properties.
        /// </summary>
        /// <param name="sender">The SequenceModel object.</param>
        /// <param name="e">The event data.</param>
        protected virtual void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void RefreshFeatures()
        {
        }

        #endregion

        private bool _isVisibleInScrollViewer = true;
        public bool IsVisibleInScrollViewer
        {
            get
            {
                return _isVisibleInScrollViewer;
            }

            set
            {
                // The refresh methods do nothing while hidden, so becoming visible replays both
                // refreshes to catch up on missed changes.
                if (_isVisibleInScrollViewer != value)
                {
                    _isVisibleInScrollViewer = value;
                    if (_isVisibleInScrollViewer)
                    {
                        RefreshTrackProperties();
                        RefreshSequenceProperties();
                    }
                    OnPropertyChanged("IsVisibleInScrollViewer");
                }
            }
        }

        /// <summary>
        /// Updates properties of this track. You can override this in a subclass
        /// and add additional behaviors.
        /// </summary>
        protected virtual void RefreshTrackProperties()
        {
            if (IsVisibleInScrollViewer)
            {
                UpdateCanAddTrack();
                // IsDataValid guards the index: for an out-of-range track the name becomes "" and
                // the header is hidden. The header is visible exactly when the track is not
                // collapsed.
                TrackName = IsDataValid ? this.Sequence.GetTrackName(TrackStructure.TrackIndex) : "";
                IsTrackHeaderVisible = IsDataValid ? !this.Sequence.IsTrackCollapsed(TrackStructure.TrackIndex) : false;

                // IsMainTrack is computed on read, so only a notification is needed.
                OnPropertyChanged("IsMainTrack");
            }
        }

        /// <summary>
        /// Updates the "global" properties of the sequence. This is called
        /// when a change to these properties have been detected and the
        /// properties needs to be updated. This is needed since some of these
        /// properties affects all TrackHeaderModels
        /// </summary>
        protected virtual void RefreshSequenceProperties()
        {
            if (IsVisibleInScrollViewer)
            {
                // Track count may have changed, so the remove command re-queries
                // CanExecuteRemoveTrack (false at one track).
                _removeTrackCommand.OnCanExecuteChanged();
                UpdateCanAddTrack();

                OnPropertyChanged("IsMainTrack");
                // Height is raised because its value depends on IsMaskTrack, which is derived from
                // the sequence.
                OnPropertyChanged("Height");
            }
        }

        #region Refresh
        protected void AttachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                // Remove-then-add keeps at most one subscription even if attach is called twice
                // for the same model.
                model.ViewRefreshEvent -= Refresh;
                model.ViewRefreshEvent += Refresh;
            }
        }

        protected void DetachRefreshHandler(SequenceModel model)
        {
            if (model != null)
            {
                model.ViewRefreshEvent -= Refresh;
            }
        }

        protected void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Inactive or scrolled-out tracks ignore view refreshes entirely.
            if (Sequence != null && TrackStructure != null &&
                IsVisibleInScrollViewer && TrackStructure.IsActive)
            {
                if (RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, false))
                {
                    RefreshTrackName();
                }

                // The track name above is updated even while the document is simulating; the full
                // property refresh waits until simulation ends.
                if (!SequenceModel.IsDocumentSimulating && RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure, false))
                {
                    // Refresh track properties
                    RefreshTrackProperties();
                }

                if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
                {
                    // Refresh sequence properties
                    RefreshSequenceProperties();
                }
            }
        }
        #endregion
        #region track menu特殊化
        /// <summary>
        /// The labels depend on IsMaskTrack, so callers invoke this after a track type change to
        /// make bound menus re-read them.
        /// </summary>
        public void RefreshMenuItemHeader() //track menu
        {
            this.OnPropertyChanged("DeleteTrackMenuItemName");
            this.OnPropertyChanged("EditTrackNameMenuItemName");
            OnPropertyChanged("TrackSizeMenuItemName");
        }
        #endregion
        #region TrackStructure
        protected ITrackViewStructure _trackStructure = null;
        public virtual ITrackViewStructure TrackStructure
        {
            get
            {
                return _trackStructure;
            }
            // No equality check: assigning the same instance unsubscribes and resubscribes once,
            // so the handler is never doubled, and still raises the notification.
            set
            {
                // remove the previous ChangeEvent handler
                if (_trackStructure != null)
                {
                    _trackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
                }
                _trackStructure = value;
                // add the new ChangeEvent handler
                if (_trackStructure != null)
                {
                    _trackStructure.ChangeEvent += OnTrackStructurePropertyChanged;
                }
                // notify that TrackStructure has been replaced or removed
                OnPropertyChanged("TrackStructure");
            }
        }
        /// <summary>
        /// Called by the change event handler of a track view structure.
        /// </summary>
        /// <param name="sender">The track view structure.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        private void OnTrackStructurePropertyChanged(ITrackViewStructure sender, string propertyName)
        {
            // PropertyBag is a property of ITrackViewStructure so ITrackViewStructure.PropertyChanged 
            // will be fired when the height is changed. The Height directly uses PropertyBag
            // so we need to notify the change of this property as well.
            switch (propertyName)
            {
                case ("PropertyBag"):
                    // Height is read from the property bag, so any bag change may change it.
                    OnPropertyChanged("Height");
                    break;
                case ("IsActive"):
                    // Height is raised only on activation, not on deactivation.
                    if (_trackStructure.IsActive)
                    {
                        OnPropertyChanged("Height");
                    }
                    break;
            }
        }
        #endregion 

        #region Enable Commands
        private bool _canAddTrack;
        public bool CanAddTrack
        {
            get
            {
                return _canAddTrack;
            }
            private set
            {
                if (_canAddTrack != value)
                {
                    _canAddTrack = value;
                    OnPropertyChanged("CanAddTrack");
                }
            }
        }
        private bool _canAddMaskTrack;
        public bool CanAddMaskTrack
        {
            get
            {
                return _canAddMaskTrack;
            }
            private set
            {
                if (_canAddMaskTrack != value)
                {
                    _canAddMaskTrack = value;
                    OnPropertyChanged("CanAddMaskTrack");
                }
            }
        }

        /// <summary>
        /// False only for split-screen projects; this is separate from the remove command's
        /// CanExecute, which checks the track count.
        /// </summary>
        public bool CanDeleteTrack
        {
            get
            {
                if (SequenceHelper.IsEditSplitScreenProject(this.Sequence))
                {
                    return false;
                }

                return true;

            }
        } 

        private void UpdateCanAddTrack()
        {
            // Needs both model and sequence; with MaxAllowedTracks 8, eight tracks give false and
            // seven give true.
            CanAddTrack = SequenceModel != null && Sequence != null ? Sequence.GetTrackCount() < SequenceModel.MaxAllowedTracks : false;

            {
                TimelineModel timelineModel = this.SequenceModel as TimelineModel;
                // Mask tracks follow CanAddTrack only when the model is a TimelineModel with the
                // mask feature on; otherwise they are always disabled.
                if (timelineModel != null && timelineModel.IsMaskFeatureEnable)
                {
                    CanAddMaskTrack = CanAddTrack;
                }
                else
                {
                    CanAddMaskTrack = false;
                }
            }
        }

        #endregion

        #region UI State
        private bool _isTrackNameEditMode;
        public bool IsTrackNameEditMode
        {
            get
            {
                return _isTrackNameEditMode;
            }

            set
            {
                // No equality check, so every set raises a notification even when the value is
                // unchanged.
                _isTrackNameEditMode = value;
                OnPropertyChanged("IsTrackNameEditMode");
            }
        }
        #endregion

        #region TrackName
        private string _trackName;
        public string TrackName
        {
            get
            {
                return _trackName;
            }
            set
            {
                // Always notifies, even when the refresh writes the same name.
                _trackName = value;
                OnPropertyChanged("TrackName");
            }
        }
        #endregion

        #region IsTrackHeaderVisible
        private bool _isTrackHeaderVisible = true;
        public bool IsTrackHeaderVisible
        {
            get
            {
                return _isTrackHeaderVisible;
            }
            set
            {
                if (_isTrackHeaderVisible != value)
                {
                    _isTrackHeaderVisible = value;
                    OnPropertyChanged("IsTrackHeaderVisible");
                }
            }
        }
        #endregion

        #region Height
        // the heightConverter is used for converting the PropertyBag track height
        // string to the track height.
        private ValuePropertyBagToDoubleConverter heightConverter = new ValuePropertyBagToDoubleConverter() { ViewGuid = "TimelineViewGuid" };
        /// <summary>
        /// Written by the setter, but the getter always recomputes from the property bag instead.
        /// </summary>
        private double _height = 0;
        public double Height
        {
            get
            {
                double height;
                // Mask and normal tracks use different converter parameters; the getter and setter
                // use the same string for each kind so a stored height reads back through the same
                // rule. TrackStructure must be non-null here.
                if (IsMaskTrack)
                {
                    height = (double)heightConverter.Convert(
                        this.TrackStructure.PropertyBag,
                        typeof(double),
                        "TrackHeight;30;30;500",
                        null);
                }
                else
                {
                    height = (double)heightConverter.Convert(
                        this.TrackStructure.PropertyBag,
                        typeof(double),
                        "TrackHeight;45;40;500",
                        null);
                }

                return height;
            }
            set
            {
                // Update the track height and send that value to the
                // track view structure. This will trigger an event and
                // update controls. We don't use _height here because
                // the setter of Height can be called even if value didn't
                // change (e.g. if track is resized while application is
                // running).
                if (IsMaskTrack)
                {
                    // Builds a new property bag from the value and assigns it to the structure,
                    // which then carries the height into its XML tree.
                    TrackStructure.PropertyBag = (ValuePropertyBag)heightConverter.ConvertBack(
                        value,
                        typeof(double),
                        "TrackHeight;30;30;500",
                        null);
                }
                else
                {
                    TrackStructure.PropertyBag = (ValuePropertyBag)heightConverter.ConvertBack(
                        value,
                        typeof(double),
                        "TrackHeight;45;40;500",
                        null);
                }

                // Update private variable.
                _height = value;

                // Notify UI.
                OnPropertyChanged("Height");
            }
        }
        #endregion

        #region for context menu
        #region IsMainTrack
        public bool IsMainTrack
        {
            get
            {
                // Computed on every read; false while the structure or sequence is missing.
                return TrackStructure != null &&
                    Sequence != null &&
                    TrackStructure.TrackIndex == Sequence.GetMainTrackIndex();
            }
        }
        #endregion
        #region IsStoryTrack
        public bool IsStoryTrack
        {
            get
            {
                return TrackStructure != null &&
                       Sequence != null &&
                       TrackStructure.TrackIndex == Sequence.GetStoryTrackIndex();
            }
        }
        #endregion
       
        #region  MaskTrack
        public bool IsMaskTrack
        {

            get
            {
                // A TrackIndex past the last track gives no track, which is not a mask track.
                if (TrackStructure != null && Sequence != null)
                {
                    ITrack track = Sequence.GetTrack(TrackStructure.TrackIndex);
                    return track != null && track.GetTrackType() == TrackType.Mask;
                }
                return false;
            }

        }
        #endregion

        #region DeleteTrackMenuItemName
        public string DeleteTrackMenuItemName
        {
            get
            {
                // Menu labels switch text by track kind; RefreshMenuItemHeader re-raises them.
                if (IsMaskTrack)
                {
                    return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.DeleteMaskTrack");
                }
                return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.DeleteTrack");
            }
        }
        #endregion

        #region EditTrackNameMenuItemName
        public string EditTrackNameMenuItemName
        {
            get
            {
                if (IsMaskTrack)
                {
                    return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.EditMaskTrackName");
                }
                return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.EditTrackName");
            }
        }
        #endregion

        #region TrackSizeMenuItemName
        public string TrackSizeMenuItemName
        {
            get
            {
                if (IsMaskTrack)
                {
                    return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.MaskTrackSize");
                }
                return StringTranslator.GetString("TimelineView.BasicTrackHeaderControl.TrackSize");
            }

        }
        #endregion 
        #endregion
        #region Methods for References

        #region Helper Methods

        private bool IsDataValid
        {
            get
            {
                // The index must be below the track count: with 5 tracks, index 4 is valid and
                // index 5 is not.
                return this.SequenceModel != null && TrackStructure != null && this.Sequence != null &&
                       TrackStructure.TrackIndex < this.Sequence.GetTrackCount();
            }
        }
        private void RefreshTrackName()
        {
            // Same visibility rule as the other refreshes; a hidden header keeps its old name.
            if (IsVisibleInScrollViewer)
            {
                TrackName = IsDataValid ? this.Sequence.GetTrackName(TrackStructure.TrackIndex) : "";
            }
        }
        #endregion

        #region Commands
        private ModelCommand _editTrackNameCommand;
        public ICommand EditTrackNameCommand
        {
            get
            {
                return _editTrackNameCommand;
            }
        }
        private void ExecuteEditTrackName(Object parameter)
        {
            // the real button behavior
            if (parameter == null)
            {
                // A null parameter cancels without any edit; any other object is turned into text.
                return;
            }

            string newTrackName = parameter.ToString();

            // No action when the name is unchanged; an empty new name while the current name is
            // already empty is therefore ignored. TrackStructure is assumed non-null.
            if (Sequence != null && this.SequenceModel != null && this.Sequence.GetTrackName(TrackStructure.TrackIndex) != newTrackName)
            {
                // Provide a default track name if the given is empty.
                if (string.IsNullOrEmpty(newTrackName))
                {
                    if (IsMaskTrack)
                    {
                        newTrackName = StringTranslator.GetString("MECNS.NewMaskTrackName");
                    }
                    else
                    {
                        newTrackName = StringTranslator.GetString("MECNS.NewTrackName");
                    }
                }

                // The substituted default is not compared with the current name again, so it is
                // always sent as an edit.
                this.SequenceModel.DoEditAction(EditActions.TRACK_EDIT_NAME, EditActionType.DoIt, new EditActionParameterName(newTrackName, TrackStructure.TrackIndex));
            }
        }

        private ModelCommand _enterEditTrackNameModeCommand;
        public ICommand EnterEditTrackNameModeCommand
        {
            get
            {
                return _enterEditTrackNameModeCommand;
            }
        }
        private void ExecuteEnterEditTrackNameMode(Object parameter)
        {
            // Only enters the mode; leaving it is left to whoever sets IsTrackNameEditMode back.
            IsTrackNameEditMode = true;
        }

        // Convenience method, set track height and send an edit action.
        private void SetHeight(double value, EditActionType actionType)
        {
            // Height must be set first: the setter rewrites the property bag, whose XML tree is
            // then stored by the metadata edit action.
            Height = value;

            SequenceModel.DoEditAction(
               EditActions.TRACK_METADATA_STORE,
               actionType,
               new EditActionParameterTrackMetadataStore(
               TrackStructure.TrackIndex,
               TrackStructure.PropertyBag.XMLValueTree));
        }
        private ModelCommand _setTrackSizeCommand;
        public ICommand SetTrackSizeCommand
        {
            get
            {
                return _setTrackSizeCommand;
            }
        }
        private void ExecuteSetTrackSize(Object parameter)
        {
            double newValue;
            // A non-string parameter becomes null and fails parsing, so nothing happens. Parsing
            // uses the current culture.
            if (double.TryParse(parameter as string, out newValue))
            {
                SetHeight(newValue, EditActionType.DoIt);
            }
        }
        private void InsertTrackCore(uint trackIndex)
        {
            this.SequenceModel.DoEditAction(EditActions.TRACK_INSERT, EditActionType.DoIt,
                                           new EditActionParameterTrackIndex(trackIndex));
        }

        private ModelCommand _insertTrackAboveCommand;
        public ICommand InsertTrackAboveCommand
        {
            get
            {
                return this._insertTrackAboveCommand;
            }
        }
        private void ExecuteInsertTrackAbove(Object parameter)
        {
            ITrack track = Sequence.GetTrack(TrackStructure.TrackIndex);
            int trackIndex = (int)TrackStructure.TrackIndex - 1;
            // Walks upward from the track just before this one to the nearest Normal track.
            // Example: current index 2, index 1 is a mask track, index 0 is normal: the loop stops
            // at 0 and the track is inserted at 1.
            for (; trackIndex >= 0; --trackIndex)
            {
                track = Sequence.GetTrack((uint)trackIndex);
                if (track.GetTrackType() == TrackType.Normal) break;
            }

            // No normal track above (including when this is track 0) inserts at the top.
            if (trackIndex == -1)
            {
                trackIndex = 0;
            }
            else
            {
                ++trackIndex;
            }

            InsertTrackCore((uint)trackIndex);
        }

        private ModelCommand _insertTrackBelowCommand;
        public ICommand InsertTrackBelowCommand
        {
            get
            {
                return this._insertTrackBelowCommand;
            }
        }
        private void ExecuteInsertTrackBelow(Object parameter)
        {

            // Inserts directly after this track's index.
            InsertTrackCore((uint)TrackStructure.TrackIndex + 1);
        }

        //  MaskTrack 
        private ModelCommand _addMaskTrackCommand;
        public ICommand AddMaskTrackCommand
        {
            get
            {
                return this._addMaskTrackCommand;
            }
        }
        private void ExecuteAddMaskTrack(Object paramter)
        {
            // Inserts at this track's own index, flagged as an effect track, unlike
            // InsertTrackCore's plain insert.
            this.SequenceModel.DoEditAction(EditActions.TRACK_INSERT, EditActionType.DoIt,
                                           new EditActionParameterTrackIndex((uint)TrackStructure.TrackIndex, false) { IsEffectTrack = true });
        }

        private ModelCommand _removeTrackCommand;
        public ICommand RemoveTrackCommand
        {
            get
            {
                return this._removeTrackCommand;
            }
        }
        private void ExecuteRemoveTrack(Object parameter)
        {
            // Removes this header's track; whether that is allowed is decided by
            // CanExecuteRemoveTrack.
            this.SequenceModel.DoEditAction(EditActions.TRACK_DELETE, EditActionType.DoIt,
                                                new EditActionParameterTrackIndex(TrackStructure.TrackIndex));
        }
        private bool CanExecuteRemoveTrack(Object parameter)
        {
            // Without a sequence the command stays disabled.
            if (Sequence == null)
            {
                return false;
            }

            // Do not delete the last track.
            return Sequence.GetTrackCount() > 1;

        }
        private ModelCommand _storeTrackMetadataCommand;
        /// <summary>
        /// Stores the track metadata in xmp.
        /// This is intended for updating track metadata in xmp when loading
        /// old projects or switching views.
        /// There is no user interaction associated directly with this command.
        /// </summary>
        public ICommand StoreTrackMetadataCommand
        {
            get
            {
                return this._storeTrackMetadataCommand;
            }
        }
        private void ExecuteStoreTrackMetadata(Object parameter)
        {
            // Sends the current property bag's XML tree as it stands, without changing the height
            // first.
            this.SequenceModel.DoEditAction(EditActions.TRACK_METADATA_STORE, EditActionType.DoIt,
                                               new EditActionParameterTrackMetadataStore(
                                               TrackStructure.TrackIndex,
                                               TrackStructure.PropertyBag.XMLValueTree));
        }
        #endregion

        #endregion

        #endregion
    }
}
