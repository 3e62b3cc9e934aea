using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The markers the marker track shows. MarkersCommandsHandler.UpdateList rebuilds the list from
    /// the engine; edits made on the track go out through ModifyMarker and DeleteMarker to the owner,
    /// which runs the engine commands, so the list itself changes only when it is rebuilt. Going to
    /// the previous or next marker sets SeekToTime, which the owner follows.
    /// </summary>
    public class MarkerList : ObservableCollection<MarkersListItem>, IMarkerList
    {
        public delegate void ModifyMarkerDelegate<T1, T2, T3, T4, T5, T6, T7>(T1 Index, T2 title, T3 position, T4 duration, T5 comment, T6 color, T7 bCommit);

        public event ModifyMarkerDelegate<int, string, MTime, MTime, string, int, bool> ModifyMarker;
        public event Action<int> DeleteMarker;
        public event Action MarkersUpdated;

        // Marker of the change still being previewed; -1 once a change is committed.
        private int _modifyIdx = -1;
        // Held as a plain object, so that the list, a model, loads without the WPF presentation
        // assemblies.
        private object _parentPanel;
        private MTime _seekToTime;
        private MTime _playheadTime;

        public MarkerList()
        {
            Properties = new MarkerListProperties();
        }

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        public MarkerListProperties Properties { get; private set; }

        /// <summary>The command the marker rows seek with, given the time as a string.</summary>
        public System.Windows.Input.ICommand SeekCommand { get; set; }

        /// <summary>
        /// The frame rate of the sequence the markers belong to.
        /// </summary>
        public double FrameRate { get; set; }

        /// <summary>
        /// The number the next marker added gets in its default title.
        /// </summary>
        public int NextInsertMarkerIdx { get; set; }

        /// <summary>
        /// The time of the marker last gone to.
        /// </summary>
        public MTime SeekToTime
        {
            get { return _seekToTime; }
            private set
            {
                _seekToTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SeekToTime"));
            }
        }

        /// <summary>
        /// The playhead position, set by the view that shows it.
        /// </summary>
        public MTime PlayheadTime
        {
            get { return _playheadTime; }
            set
            {
                _playheadTime = value;
                UpdateIsMarkerUnderPlayhead();
            }
        }

        /// <summary>
        /// Normal markers unless the owner sets otherwise; only chapter lists can be dragged.
        /// </summary>
        public MarkerTypes MarkerType { get; set; }

        /// <summary>
        /// The panel that shows the list, set and cleared by the panel itself; the thumbs map the
        /// mouse to time through it.
        /// </summary>
        public MarkersTrackViewCustomPanel parent_panel
        {
            get { return (MarkersTrackViewCustomPanel)_parentPanel; }
            set { _parentPanel = value; }
        }

        /// <summary>
        /// Whether the thumb's change now under way is to be committed.
        /// </summary>
        public bool CommitPos { get; set; }

        /// <summary>
        /// Replaces the markers with the ones read from the engine. The old items and their
        /// selection are dropped.
        /// </summary>
        public void UpdateMarkers(List<MarkersListItem> items)
        {
            Clear();
            foreach (MarkersListItem item in items)
                Add(item);
            UpdateIsMarkerUnderPlayhead();
            if (MarkersUpdated != null)
                MarkersUpdated();
        }

        /// <summary>
        /// A marker can take a new start and duration if it exists and neither is negative.
        /// </summary>
        public bool CanModifyMarker(int Index, MTime position, MTime duration)
        {
            return Index >= 0 && Index < Count && position >= MTime.Zero && duration >= MTime.Zero;
        }

        /// <summary>
        /// Hands the change to the owner: uncommitted changes are previews, and the marker of the
        /// last preview is kept so that CancelModifyMarker can put it back.
        /// </summary>
        public void SetModifyMarker(int Index, string title, MTime position, MTime duration, string comment, int color, bool bCommit)
        {
            _modifyIdx = bCommit ? -1 : Index;
            if (ModifyMarker != null)
                ModifyMarker(Index, title, position, duration, comment, color, bCommit);
        }

        /// <summary>
        /// Previews the marker of the running change at the given start again, as it was before
        /// the change; nothing happens when no change is running.
        /// </summary>
        public void CancelModifyMarker(MTime startTime)
        {
            if (_modifyIdx < 0 || _modifyIdx >= Count)
                return;
            MarkersListItem item = this[_modifyIdx];
            SetModifyMarker(_modifyIdx, item.Title, startTime, item.Duration, item.Comment, item.MarkerColor, false);
        }

        public void DeleteSelectedMarker()
        {
            foreach (MarkersListItem item in this)
            {
                if (item.IsSelected)
                {
                    if (DeleteMarker != null)
                        DeleteMarker(item.ItemIndex);
                    return;
                }
            }
        }

        /// <summary>
        /// Asks the owner to delete the first marker that spans the playhead.
        /// </summary>
        public void DeleteMarkerUnderPlayhead()
        {
            int index = IndexUnderPlayhead();
            if (index >= 0 && DeleteMarker != null)
                DeleteMarker(index);
        }

        /// <summary>
        /// Goes to the last marker that starts before the playhead.
        /// </summary>
        public void GoToPrevious()
        {
            MarkersListItem found = null;
            foreach (MarkersListItem item in this)
            {
                if (item.StartTime < _playheadTime && (found == null || item.StartTime > found.StartTime))
                    found = item;
            }
            if (found != null)
                SeekToTime = found.StartTime;
        }

        /// <summary>
        /// Goes to the first marker that starts after the playhead.
        /// </summary>
        public void GoToNext()
        {
            MarkersListItem found = null;
            foreach (MarkersListItem item in this)
            {
                if (item.StartTime > _playheadTime && (found == null || item.StartTime < found.StartTime))
                    found = item;
            }
            if (found != null)
                SeekToTime = found.StartTime;
        }

        private int IndexUnderPlayhead()
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].StartTime <= _playheadTime && _playheadTime <= this[i].StartTime + this[i].Duration)
                    return i;
            }
            return -1;
        }

        private void UpdateIsMarkerUnderPlayhead()
        {
            Properties.IsMarkerUnderPlayhead = IndexUnderPlayhead() >= 0;
        }
    }

    /// <summary>
    /// Settings of a marker list that the views share.
    /// </summary>
    public class MarkerListProperties : INotifyPropertyChanged
    {
        private List<int> _filterColors = new List<int>();
        private bool _isListPanelActivated;
        private bool _isMarkerUnderPlayhead;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The colours whose markers the track hides.
        /// </summary>
        public List<int> FilterColors
        {
            get { return _filterColors; }
            set { _filterColors = value; OnPropertyChanged("FilterColors"); }
        }

        /// <summary>
        /// Whether the marker list panel, where markers are edited, is open.
        /// </summary>
        public bool IsListPanelActivated
        {
            get { return _isListPanelActivated; }
            set { _isListPanelActivated = value; OnPropertyChanged("IsListPanelActivated"); }
        }

        /// <summary>
        /// The colour new markers get.
        /// </summary>
        public int CurrentMarkerColorIdx { get; set; }

        /// <summary>
        /// Whether a marker spans the playhead.
        /// </summary>
        public bool IsMarkerUnderPlayhead
        {
            get { return _isMarkerUnderPlayhead; }
            set
            {
                if (_isMarkerUnderPlayhead != value)
                {
                    _isMarkerUnderPlayhead = value;
                    OnPropertyChanged("IsMarkerUnderPlayhead");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One marker of a MarkerList, as the engine gave it. Its index is its place in the list.
    /// </summary>
    public class MarkersListItem : IMarkersListItem, INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public MarkersListItem(MarkerList parent, string title, MTime startTime, MTime duration, string comment, int markerColor)
            : this(parent, title, startTime, duration, comment, markerColor, 0, 0, new List<MarkersListItem>())
        {
        }

        public MarkersListItem(MarkerList parent, string title, MTime startTime, MTime duration, string comment, int markerColor, int numberEndLinks, int numberBeginLinks, List<MarkersListItem> associatedMarkers)
        {
            this.parent = parent;
            Title = title;
            StartTime = startTime;
            Duration = duration;
            Comment = comment;
            MarkerColor = markerColor;
            NumberEndLinks = numberEndLinks;
            NumberBeginLinks = numberBeginLinks;
            AssociatedMarkers = associatedMarkers;
        }

        public MarkerList parent { get; private set; }
        public string Title { get; private set; }
        public MTime StartTime { get; private set; }
        public MTime Duration { get; private set; }
        public string Comment { get; private set; }
        public int MarkerColor { get; private set; }
        public int NumberEndLinks { get; private set; }
        public int NumberBeginLinks { get; private set; }

        /// <summary>
        /// The markers (anchors) linked with this one.
        /// </summary>
        public List<MarkersListItem> AssociatedMarkers { get; private set; }

        /// <summary>
        /// The place in the list; -1 for a copy that belongs to no list.
        /// </summary>
        public int ItemIndex
        {
            get { return parent != null ? parent.IndexOf(this) : -1; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// <summary>
        /// Makes this the only selected marker of the list.
        /// </summary>
        public void Select()
        {
            foreach (MarkersListItem item in parent)
                item.IsSelected = item == this;
        }

        /// <summary>
        /// Selects exactly the markers linked with this one.
        /// </summary>
        public void SelectAssociatedAnchors()
        {
            foreach (MarkersListItem item in parent)
                item.IsSelected = AssociatedMarkers.Contains(item);
        }

        /// <summary>
        /// Opens the marker list panel, where the selected marker is edited.
        /// </summary>
        public void DoEdit()
        {
            parent.Properties.IsListPanelActivated = true;
        }
    }
}
