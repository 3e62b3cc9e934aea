using System.Collections.Generic;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Finds the effect collections of a clip: its own effects and, for a mask clip, the effects
    /// of the mask area and of the background; and the effect storages of a source and the
    /// grouped (virtual) tracks, which the engine here does not expose: a source holds no
    /// corrections or overrides and no track is grouped.
    /// </summary>
    public static class EffectCollectionHandler
    {
        /// <summary>
        /// The effects of the mask area of a mask clip (the effects of its source), or the clip's
        /// own effects for any other clip; null for no clip.
        /// </summary>
        public static IEffectCollection GetCollection(ITrack track, IBaseClip clip)
        {
            if (track == null || clip == null)
                return null;
            IEffectSource source = clip.As<IEffectSource>();
            if (source != null)
                return source.Effects;
            for (uint clipIndex = 0; clipIndex < track.GetClipCount(); clipIndex++)
            {
                if (track.GetClip(clipIndex) == clip)
                    return track.GetClipEffects(clipIndex);
            }
            return null;
        }

        /// <summary>
        /// The effects of the background of a mask clip; null for a clip that is no mask.
        /// </summary>
        public static IEffectCollection GetCollection_MaskBackground(ITrack track, IBaseClip clip)
        {
            IEffectSource source = clip == null ? null : clip.As<IEffectSource>();
            return source == null ? null : source.MaskBackgroundEffects;
        }

        public static IEffectCollection GetCollection(ISource source, EffectUsage usage)
        {
            return null;
        }

        public static void SetEffectActive(ISource source, int index, bool active, EffectUsage usage, ICommandSequence sequence, bool commit)
        {
        }

        public static void RemoveAllEffect(ISource source, EffectUsage usage, ICommandSequence sequence)
        {
        }

        /// <summary>
        /// The position in the source's corrections of its correction with the operator in the
        /// category; -1 when it has none.
        /// </summary>
        public static int FindCorrectionPos(ISource source, OperatorId id, SourceCategories category)
        {
            return FindOperatorPos(GetCollection(source, EffectUsage.Correction), id, 0, category);
        }

        /// <summary>
        /// The position in the source's effects of the given usage of the effect with the operator
        /// that has index later effects with the same operator after it (0 for the last one); -1
        /// when there is none.
        /// </summary>
        public static int FindOperatorPos(ISource source, OperatorId id, int index, EffectUsage usage, SourceCategories category)
        {
            return FindOperatorPos(GetCollection(source, usage), id, index, category);
        }

        /// <summary>
        /// The same search in all the effects that apply to a clip on a track, those coming from
        /// outside the clip first.
        /// </summary>
        public static int FindOperatorPos(ITrack track, IBaseClip clip, OperatorId id, int index, SourceCategories category)
        {
            uint clipIndex;
            if (!FindClipIndex(track, clip, out clipIndex))
                return -1;
            return FindOperatorPos(track.GetClipAllEffects(clipIndex), id, index, category);
        }

        /// <summary>The number of the effects that apply to a clip from outside it (its track, a group).</summary>
        public static int GetExternEffectCount(ITrack track, IBaseClip clip)
        {
            uint clipIndex;
            if (!FindClipIndex(track, clip, out clipIndex))
                return 0;
            IEffectCollection effects = track.GetClipExternEffects(clipIndex);
            return effects == null ? 0 : effects.Count;
        }

        /// <summary>Switches a track-attached effect of a clip on or off; false when it cannot be reached.</summary>
        public static bool SetEffectActive(ISequence sequence, ITrack track, IBaseClip clip, int index, bool active, ICommandSequence commandSequence)
        {
            return false;
        }

        /// <summary>Switches an effect of a source on or off; false when it cannot be reached.</summary>
        public static bool SetEffectActive(ISource source, int index, bool active, EffectUsage usage, ICommandSequence commandSequence)
        {
            return false;
        }

        public static void RemoveEffect(ISource source, int index, EffectUsage usage, ICommandSequence commandSequence)
        {
        }

        public static void RemoveEffect(ISequence sequence, ITrack track, IBaseClip clip, int index, ICommandSequence commandSequence)
        {
        }

        public static void RemoveMotionTrack(ISequence sequence, ITrack track, IBaseClip clip, int index, ICommandSequence commandSequence)
        {
        }

        static int FindOperatorPos(IEffectCollection effects, OperatorId id, int index, SourceCategories category)
        {
            if (effects == null)
                return -1;
            // Counted from the end: the last effect with the operator has index 0.
            int count = 0;
            for (int i = effects.Count - 1; i >= 0; i--)
            {
                IOperatorProperty property = effects[i].GetProperty(category);
                if (property != null && property.ID == id)
                {
                    if (count == index)
                        return i;
                    count++;
                }
            }
            return -1;
        }

        static bool FindClipIndex(ITrack track, IBaseClip clip, out uint clipIndex)
        {
            clipIndex = 0;
            if (track == null || clip == null)
                return false;
            for (clipIndex = 0; clipIndex < track.GetClipCount(); clipIndex++)
            {
                if (track.GetClip(clipIndex) == clip)
                    return true;
            }
            return false;
        }

        public static bool IsTrackSourceCategoriesVirtual(ISequence sequence, uint trackIndex)
        {
            return false;
        }

        public static bool CreateVirtualTrackClipLists(ISequence sequence, uint trackIndex, uint clipIndex, out IList<uint> childTracks, out IList<uint> childClips)
        {
            childTracks = new List<uint>();
            childClips = new List<uint>();
            return false;
        }
    }
}
