/*
 * Static checks over lists of ObjectChangedInfo that decide whether a sequence, track or clip was
 * touched by a change notification. Helpers also pull clip-level changes for a single track. Track
 * and clip matches look at the object's own ID and also inside SequenceChangeInfo items in
 * CustomChangeInfo. Those hold ListElementChangeInfo trees with element IDs, change types and
 * nested child lists. A null change list counts as no change for the sequence and clip-modified
 * checks, but as a change for the track and clip-in checks.
 */
using System;
using System.Collections.Generic;

using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class RefreshDetection
    {
        /// <summary>
        /// True when any entry names the sequence's own object ID. Changes reported under other IDs
        /// do not match.
        /// </summary>
        public static bool IsSequenceInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos)
        {
            if (changeInfos == null)
                return false;

            foreach (ObjectChangedInfo changeInfo in changeInfos)
            {
                if (changeInfo.ObjectId == sequence.ObjectId)
                    return true;
            }

            return false;
        }

        public static bool IsTrackInChangedInfos( ISequence sequence, IList<ObjectChangedInfo> changeInfos,
                                                  ITrackViewStructure trackStuckture,
                                                  bool listenToChildElements )
        {
            // An inactive track structure is never reported as changed, even when the change list
            // is null.
            if (!trackStuckture.IsActive) return false;

            UInt32 trackIndex = trackStuckture.TrackIndex;

            return IsTrackInChangedInfos( sequence, changeInfos, trackIndex, listenToChildElements );
        }

        public static bool IsTrackInChangedInfos( ISequence sequence, IList<ObjectChangedInfo> changeInfos,
                                                  UInt32 trackIndex,
                                                  bool listenToChildElements )
        {
            if (changeInfos == null)
                return true;

            // The track matches in two ways: by its object ID, or by its entry ID among the
            // sequence's list element changes.
            UInt32 trackEntryId = sequence.GetTrackEntryId(trackIndex);
            ID trackId = sequence.GetTrackId(trackIndex);

            foreach (ObjectChangedInfo changeInfo in changeInfos)
            {
                if (changeInfo.ObjectId == trackId) return true;

                if (changeInfo.CustomChangeInfo == null)
                    continue;

                foreach (Object obj in changeInfo.CustomChangeInfo)
                {
                    SequenceChangeInfo custChangeInfo = obj as SequenceChangeInfo;
                    if (custChangeInfo == null) continue;
                    if (custChangeInfo.Changes == null) continue;
                    foreach (ListElementChangeInfo elementInfo in custChangeInfo.Changes)
                    {
                        // An Unmodified element counts only when it carries child changes and
                        // listenToChildElements is true. For example, an Unmodified track entry
                        // with clip changes matches only when listening to children. Any other
                        // change type matches on the entry ID alone.
                        if (elementInfo.ChangeType == ListElementChangeType.Unmodified &&
                            (elementInfo.ChildListChanges == null || !listenToChildElements))
                            continue;
                        if (trackEntryId == elementInfo.ElementId) return true;
                    }
                }
            }
            return false;
        }

        public static void EnumerateTrackClipChanges(ObjectChangedInfo sequenceChangeInfo, UInt32 trackEntryId,
                                                     Action<ListElementChangeInfo> callback)
        {
            // Calls back once for each child change of every element whose ID equals trackEntryId,
            // across all SequenceChangeInfo items.
            if (sequenceChangeInfo == null || callback == null)
                return;

            foreach (Object obj in sequenceChangeInfo.CustomChangeInfo)
            {
                SequenceChangeInfo custChangeInfo = obj as SequenceChangeInfo;
                if (custChangeInfo == null || custChangeInfo.Changes == null) continue;
                foreach (ListElementChangeInfo elementInfo in custChangeInfo.Changes)
                {
                    if (elementInfo.ChildListChanges == null || elementInfo.ElementId != trackEntryId)
                        continue;
                    foreach (ListElementChangeInfo childChange in elementInfo.ChildListChanges)
                    {
                        callback(childChange);
                    }
                }
            }
        }

        /// <summary>
        /// Collects (OldIndex, NewIndex) pairs from the track's child changes that are neither
        /// Insert nor Remove. Returns an empty list, never null, when nothing matches.
        /// </summary>
        public static List<KeyValuePair<uint, uint>> GetTrackClipIndexChanges(ObjectChangedInfo sequenceChangeInfo,
                                                                              uint trackEntryId)
        {
            List<KeyValuePair<uint, uint>> clipIndexInfos = new List<KeyValuePair<uint, uint>>();

            if (sequenceChangeInfo == null)
                return clipIndexInfos;


            foreach (Object obj in sequenceChangeInfo.CustomChangeInfo)
            {
                SequenceChangeInfo custChangeInfo = obj as SequenceChangeInfo;
                if (custChangeInfo == null || custChangeInfo.Changes == null) continue;
                foreach (ListElementChangeInfo elementInfo in custChangeInfo.Changes)
                {
                    if (elementInfo.ChangeType == ListElementChangeType.Unmodified &&
                        elementInfo.ChildListChanges == null)
                        continue;

                    if (elementInfo.ElementId != trackEntryId) continue;

                    if (elementInfo.ChildListChanges == null) continue;

                    foreach (ListElementChangeInfo childChange in elementInfo.ChildListChanges)
                    {
                        // For example, a kept child with OldIndex 2 and NewIndex 4 adds the pair
                        // (2, 4).
                        if (childChange.ChangeType != ListElementChangeType.Insert &&
                            childChange.ChangeType != ListElementChangeType.Remove)
                        {
                            clipIndexInfos.Add(new KeyValuePair<uint, uint>(childChange.OldIndex, childChange.NewIndex));
                        }
                    }
                }
            }
            return clipIndexInfos;
        }

        /// <summary>
        /// Resolves the track's entry ID from its index. It then gathers pairs from every entry for
        /// this sequence that has custom change info. A null list gives an empty result.
        /// </summary>
        public static List<KeyValuePair<uint, uint>> GetTrackClipIndexChanges(ISequence sequence,
                                                                              IList<ObjectChangedInfo> changeInfos,
                                                                              UInt32 trackIndex)
        {
            List<KeyValuePair<uint, uint>> clipIndexInfos = new List<KeyValuePair<uint, uint>>();

            if (changeInfos == null)
                return clipIndexInfos;


            foreach (ObjectChangedInfo changeInfo in changeInfos)
            {
                if ( changeInfo.CustomChangeInfo == null 
                    || changeInfo.ObjectId != sequence.ObjectId)
                    continue;

                clipIndexInfos.AddRange(GetTrackClipIndexChanges(changeInfo, sequence.GetTrackEntryId(trackIndex)));
            }
            return clipIndexInfos;
        }

        /// <summary>
        /// Matches only entries of change type Modified for the clip's object ID. Any other change
        /// type for the same ID returns false.
        /// </summary>
        public static bool IsClipModified(IEnumerable<ObjectChangedInfo> changeInfos, ID clipObjectID)
        {
            if (changeInfos == null) return false;

            foreach (ObjectChangedInfo objectChangedInfo in changeInfos)
            {
                if (objectChangedInfo.ChangeType == ObjectChangeType.Modified && objectChangedInfo.ObjectId == clipObjectID)
                    return true;
            }

            return false;

        }

        /// <summary>
        /// Searches nested child lists depth first for the clip's entry ID. A match at any depth
        /// counts, whatever its change type.
        /// </summary>
        public static bool IsClipInListElementChangeInfos(ListElementChangeInfo[] changeInfos, uint clipEntryID)
        {
            foreach (ListElementChangeInfo info in changeInfos)
            {
                if (info.ElementId == clipEntryID)
                    return true;

                if (info.ChildListChanges == null)
                    continue;

                if (IsClipInListElementChangeInfos(info.ChildListChanges, clipEntryID))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Items that are not SequenceChangeInfo, or that have no changes, are skipped.
        /// </summary>
        public static bool IsClipInCustomChangeInfos(List<object> changeInfos, uint clipEntryID)
        {
            foreach (Object obj in changeInfos)
            {
                SequenceChangeInfo changeInfo = obj as SequenceChangeInfo;
                if (changeInfo == null || changeInfo.Changes == null)
                    continue;

                if (IsClipInListElementChangeInfos(changeInfo.Changes, clipEntryID))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A clip counts as changed when an entry names its object ID or its entry ID appears
        /// anywhere in the custom change trees. Unlike IsClipModified, the change type is not
        /// checked.
        /// </summary>
        public static bool IsClipInChangedInfos(IList<ObjectChangedInfo> changeInfos, ID clipObjectID, uint clipEntryID)
        {
            if (changeInfos == null)
                return true;

            foreach (ObjectChangedInfo changeInfo in changeInfos)
            {
                if (changeInfo.ObjectId == clipObjectID)
                    return true;

                if (changeInfo.CustomChangeInfo == null)
                    continue;

                if (IsClipInCustomChangeInfos(changeInfo.CustomChangeInfo,clipEntryID))
                    return true;
            }
          
            return false;
        }
    }
}
