/*
 * Builds a tree of track view nodes that are also observable lists of their children, and passes
 * change notices up to the root. Inserting a child stamps it with the list's ParentTrack. A change
 * goes through OnChange, which raises ChangeEvent, forwards the original sender to the parent and
 * raises PropertyChanged, but only while the node is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TrackViewStructureList : ObservableCollection<ITrackViewStructure>
    {
        public ITrackViewStructure ParentTrack { get; set; }

        /// <summary>
        /// The child gets its parent before base.InsertItem raises CollectionChanged, so observers
        /// already see it linked.
        /// </summary>
        protected override void InsertItem(int index, ITrackViewStructure item)
        {
            item.ParentTrack = ParentTrack;
            base.InsertItem(index, item);
        }
    }

    public class TrackViewStructure : TrackViewStructureList, ITrackViewStructure
    {
        public TrackViewStructure(bool isNode)
        {
            _isNode = isNode;
            // ParentTrack is both this node's own parent and the value stamped on its children;
            // inserting this node into another list overwrites it.
            ParentTrack = this;
        }

        #region ITrackViewStructure Members

        public event TrackViewStructureChangeEventHandler ChangeEvent;

        protected void OnChange(string propertyName)
        {
            OnChange(this, propertyName);
        }

        /// <summary>
        /// Forwarding stops at a node whose ParentTrack is itself, and each ancestor checks its own
        /// IsActive, so an inactive ancestor ends the chain.
        /// </summary>
        public virtual void OnChange(ITrackViewStructure sender, string propertyName)
        {
            if (!this.IsActive)
                return;

            if (ChangeEvent != null)
                ChangeEvent(sender, propertyName);
            if (ParentTrack != null && ParentTrack != this)
                ParentTrack.OnChange(sender, propertyName);
            this.OnPropertyChanged(propertyName);
        }

        public virtual uint TrackIndex
        {
            // If this node is not in the parent's list, as at a root whose parent is itself,
            // IndexOf gives -1, which becomes 4294967295 in an unchecked context.
            get { return (uint)((IList<ITrackViewStructure>)ParentTrack).IndexOf(this); }
        }

        private bool _isActive = false;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    // The field is set first, so turning a node off sends no notice because
                    // OnChange sees it inactive; turning it on does notify.
                    OnChange("IsActive");
                }
            }
        }

        private bool _isNode = false;
        public bool IsNode
        {
            get { return _isNode; }
        }

        private ValuePropertyBag _propertyBag;
        public ValuePropertyBag PropertyBag
        {
            get
            {
                // Bag changes only raise PropertyChanged through OnBagChanged, with no
                // ChangeEvent, forwarding or IsActive check.
                if (this._propertyBag == null)
                    _propertyBag = new ValuePropertyBag("MetaData", OnBagChanged);
                return _propertyBag;
            }
            set
            {
                if ((this._propertyBag != null) && (this._propertyBag.Equals(value)))
                    return;

                // The value is merged into the existing bag, which the getter creates if needed,
                // rather than replacing it.
                PropertyBag.Merge(value, true);
                OnChange("PropertyBag");
            }
        }

        #endregion

        protected void OnPropertyChanged(string name)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        private void OnBagChanged(ValuePropertyBase sender, string propertyName)
        {
            this.OnPropertyChanged("PropertyBag");
        }

        /// <summary>
        /// Starts at -1.0; the setter notifies only when the value differs.
        /// </summary>
        private PinnacleServices.MTime m_MaskCreateStartTime = (PinnacleServices.MTime)(-1.0);
        public PinnacleServices.MTime MaskCreateStartTime
        {
            get { return m_MaskCreateStartTime; }
            set
            {
                if (m_MaskCreateStartTime != value)
                {
                    m_MaskCreateStartTime = value;
                    OnChange("MaskCreateStartTime");
                }
            }
        }

        private PinnacleServices.MTime m_MaskCreateEndTime = (PinnacleServices.MTime)(-1.0);
        public PinnacleServices.MTime MaskCreateEndTime
        {
            get { return m_MaskCreateEndTime; }
            set
            {
                if (m_MaskCreateEndTime != value)
                {
                    m_MaskCreateEndTime = value;
                    OnChange("MaskCreateEndTime");
                }
            }
        }
    }

    public class StorylineViewStructure : TrackViewStructure
    {
        private uint _trackIndex;

        public StorylineViewStructure(uint trackIndex, bool isActive)
            : base(false)
        {
            _trackIndex = trackIndex;
            // Setting true notifies, but during construction the parent is still itself.
            this.IsActive = isActive;
        }

        /// <summary>
        /// Fixed at construction, whatever the node's position in its parent.
        /// </summary>
        public override uint TrackIndex
        {
            get { return _trackIndex; }
        }
    }
}
