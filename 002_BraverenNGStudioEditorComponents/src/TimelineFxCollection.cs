/*
 * Holds an observable list of timeline effect items and relays effect-edit requests and
 * picture-in-picture mode changes to whoever subscribes. Callers find items by object ID or
 * position. GetEffectIDIdx derives an operator ID plus an occurrence count, and IsMotionTrack
 * decides which direction that count runs, so the flag must be set before indices are computed.
 * Other helpers expand one item or return the model of the item currently being edited.
 */
using System;
using System.Collections.ObjectModel;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// TimelineFxItem collection
    /// </summary>
    public class TimelineFxCollection : ObservableCollection<TimelineFxItem>
    {
        public delegate void PipEditModeChangedEventHandler(Braveren.NGStudio.Api.PipEditMode mode);
        /// <summary>
        /// These are public delegate fields, not events, so any holder can replace or invoke them
        /// directly. NotifyPipEditModeChanged invokes this one.
        /// </summary>
        public PipEditModeChangedEventHandler PipEditModeChanged;
        public EventHandler IsActiveChangedEvent;

        public event Action<int> EditEffect;
        /// <summary>
        /// Passes the index to EditEffect subscribers and does nothing when there are none.
        /// </summary>
        public void OnEditEffect(int iEffectItemIdx)
        {
            if (EditEffect != null)
                EditEffect(iEffectItemIdx);
        }

        /// <summary>
        /// Get OperatorId and idx for an item
        /// the idx is the number of other effects with the same OperatorId counted for the item
        /// </summary>
        public bool GetEffectIDIdx(int iIndex, 
                                                            out OperatorId id, 
                                                            out int idx, 
                                                            out EffectUsage usage, 
                                                            out SourceCategories cat)
        {
            // Every out parameter gets a default first, because the out-of-range path returns
            // false before any real value is read.
            id = OperatorId.Empty;
            idx = -1;
            usage = EffectUsage.Unknown;
            cat = SourceCategories.Media;

            if (iIndex >= Count || iIndex < 0) 
                return false;

            id = this[iIndex].EffectId;
            usage = this[iIndex].Usage;
            cat = this[iIndex].Category;

            // Without motion tracking, only later items with the same EffectId are counted, which
            // gives a 0-based count from the end. For ids [A,B,A,A] and iIndex 0, i runs 3,2,1 and
            // idx becomes 2. Usage and category end up from item 2, the nearest later match.
            if (!_isMotionTrack)
            {
                idx = 0;
                // count from the timeline's end to the effect item
                for (int i = Count - 1; i > iIndex; i--)
                {
                    if (id == this[i].EffectId)
                    {
                        usage = this[i].Usage;
                        cat = this[i].Category;
                        idx++; // count from effect's end to beginning
                    }
                }
            }
            else
            {
                // count from the timeline's beginning to the effect item
                for (int i = 0; i <= iIndex; i++)
                {
                    if (id == this[i].EffectId)
                    {
                        usage = this[i].Usage;
                        cat = this[i].Category;
                        idx++;
                    }
                }
            }
            return true;
        }
        public bool GetEffectIDIdx(TimelineFxItem item, 
                                             out OperatorId id, 
                                             out int idx, 
                                             out EffectUsage usage, 
                                             out SourceCategories cat)
        {
            // IndexOf gives -1 for an item not in the list, so this returns false.
            return GetEffectIDIdx(IndexOf(item), out id, out idx, out usage, out cat);
        }

        /// <summary>
        /// Get effect item's index by a specific id
        /// </summary>
        public int GetEffectIndex(ID objectID)
        {
            int index = -1;
            // The first matching ObjectID wins, and -1 means no match.
            for (int i = 0; i < Count; ++i)
            {
                if (this[i].ObjectID == objectID)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Notify all TimelineFxItem Pip Edit Mode Changed
        /// </summary>
        public void NotifyPipEditModeChanged(Braveren.NGStudio.Api.PipEditMode mode)
        {
            if (PipEditModeChanged != null)
                PipEditModeChanged(mode);
        }

        /// <summary>
        /// Expands all properties for an effect
        /// </summary>
        /// <param name="nIndex">Effect index</param>
        public void ExpandAllForCurEffect(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Count) 
                return;

            TimelineFxItem item = this[nIndex];
            if(item == null) 
                return;

            // Only collapsed items are expanded; the command receives a null parameter.
            if (!item.IsExpanded)
                item.ExpandAllCommandExec(null);
        }

        public EffectModel FindEffectModel()
        {
            // Returns the first item with IsEditingEffect set. The result is null if no item is
            // editing or if its editor is not an EffectModel.
            foreach (TimelineFxItem item in this)
            {
                if (item.IsEditingEffect)
                    return item.EffectEditor as EffectModel;
            }
            return null;
        }

        public bool IsMotionTrack
        {
            get { return _isMotionTrack; }
            set { _isMotionTrack = value; }
        }
        private bool _isMotionTrack;
    }
}
