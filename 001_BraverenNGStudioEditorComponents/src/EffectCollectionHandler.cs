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
