using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The scenes the scenes track shows, each from its start to the next one's. The first and the
    /// last entry are the sentinels at minus and plus infinity. The owner rebuilds the list with
    /// UpdateScenes; edits made on the track go out through NewStartTime, NewHiddenScene and
    /// DeleteScene to the owner, so the list itself changes only when it is rebuilt.
    /// </summary>
    public class ScenesList : ObservableCollection<ScenesListItem>
    {
        private int _selectedScene = -1;

        public event EventHandler ScenesUpdated;

        /// <summary>
        /// PropertyChanged of the collection is protected, so the list's own properties tell
        /// their changes here.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged2;

        public event Action<int, MTime, bool> NewStartTime;
        public event Action<int, bool> NewHiddenScene;
        public event Action<int> DeleteScene;

        /// <summary>
        /// The source time shown at track time zero.
        /// </summary>
        public MTime Offset { get; set; }

        public ICommand SeekCommand { get; set; }

        public int SelectedScene
        {
            get { return _selectedScene; }
            set
            {
                _selectedScene = value;
                if (PropertyChanged2 != null)
                    PropertyChanged2(this, new PropertyChangedEventArgs("SelectedScene"));
            }
        }

        /// <summary>
        /// With bSub a source time becomes a track time, without it the other way round.
        /// </summary>
        public MTime ConvertPosition(MTime pos, bool bSub)
        {
            return bSub ? pos - Offset : pos + Offset;
        }

        public void UpdateScenes(List<ScenesListItem> scenes)
        {
            Clear();
            foreach (ScenesListItem scene in scenes)
                Add(scene);
            if (ScenesUpdated != null)
                ScenesUpdated(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the start of scene idx to a source time; uncommitted moves are previews.
        /// </summary>
        public void SetNewStartTime(int idx, MTime time, bool bCommit)
        {
            if (NewStartTime != null)
                NewStartTime(idx, time, bCommit);
        }

        public void SetNewHiddenScene(int idx, bool bHidden)
        {
            if (NewHiddenScene != null)
                NewHiddenScene(idx, bHidden);
        }

        /// <summary>
        /// Deletes every selected scene but the sentinels. The selection is read first and the
        /// scenes go from the last one back, so an owner that rebuilds the list after each
        /// deletion still gets the right indices.
        /// </summary>
        public void DeleteSelectedScenes()
        {
            List<int> selected = new List<int>();
            foreach (ScenesListItem scene in this)
            {
                if (scene.IsSceneSelected && !scene.OrigStartTime.IsInfinity)
                    selected.Insert(0, scene.Idx);
            }
            foreach (int idx in selected)
            {
                if (DeleteScene != null)
                    DeleteScene(idx);
            }
        }
    }

    /// <summary>
    /// One scene of a ScenesList: its start and end in source time, and in track time as the
    /// list converts them.
    /// </summary>
    public class ScenesListItem : INotifyPropertyChanged
    {
        private readonly ScenesList _parent;
        private bool _isSceneSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScenesListItem(ScenesList parent, int idx, MTime origStartTime, MTime origEndTime, bool isHidden)
        {
            _parent = parent;
            Idx = idx;
            OrigStartTime = origStartTime;
            OrigEndTime = origEndTime;
            IsHidden = isHidden;
        }

        public int Idx { get; private set; }
        public MTime OrigStartTime { get; private set; }
        public MTime OrigEndTime { get; private set; }
        public bool IsHidden { get; private set; }

        public double StartTime
        {
            get { return _parent.ConvertPosition(OrigStartTime, true).Seconds; }
        }

        public double EndTime
        {
            get { return _parent.ConvertPosition(OrigEndTime, true).Seconds; }
        }

        public double Duration
        {
            get { return EndTime - StartTime; }
        }

        public bool IsSceneSelected
        {
            get { return _isSceneSelected; }
            set
            {
                if (_isSceneSelected == value)
                    return;
                _isSceneSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSceneSelected"));
            }
        }

        public void SetNewIsHidden(bool bHidden)
        {
            _parent.SetNewHiddenScene(Idx, bHidden);
        }
    }
}
