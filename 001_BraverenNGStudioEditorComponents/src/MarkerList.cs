using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The markers of a sequence. MarkersCommandsHandler.UpdateList rebuilds the list from the
    /// engine; deleting goes out through DeleteMarker to the owner, which runs the engine's
    /// command. Going to the previous or next marker sets SeekToTime, which the owner follows.
    /// </summary>
    public class MarkerList : ObservableCollection<MarkersListItem>, IMarkerList
    {
        public delegate void ModifyMarkerDelegate<T1, T2, T3, T4, T5, T6, T7>(T1 Index, T2 title, T3 position, T4 duration, T5 comment, T6 color, T7 bCommit);

        public event ModifyMarkerDelegate<int, string, MTime, MTime, string, int, bool> ModifyMarker;
        public event Action<int> DeleteMarker;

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
        /// Replaces the markers with the ones read from the engine.
        /// </summary>
        public void UpdateMarkers(List<MarkersListItem> items)
        {
            Clear();
            foreach (MarkersListItem item in items)
                Add(item);
            UpdateIsMarkerUnderPlayhead();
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
        private bool _isListPanelActivated;
        private bool _isMarkerUnderPlayhead;

        public event PropertyChangedEventHandler PropertyChanged;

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
    public class MarkersListItem : IMarkersListItem
    {
        public MarkersListItem(MarkerList parent, string title, MTime startTime, MTime duration, string comment, int markerColor)
        {
            this.parent = parent;
            Title = title;
            StartTime = startTime;
            Duration = duration;
            Comment = comment;
            MarkerColor = markerColor;
        }

        public MarkerList parent { get; private set; }
        public string Title { get; private set; }
        public MTime StartTime { get; private set; }
        public MTime Duration { get; private set; }
        public string Comment { get; private set; }
        public int MarkerColor { get; private set; }

        /// <summary>
        /// The place in the list; -1 for a marker that belongs to no list.
        /// </summary>
        public int ItemIndex
        {
            get { return parent != null ? parent.IndexOf(this) : -1; }
        }
    }
}
