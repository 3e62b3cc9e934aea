// Stand-in for the host application's services as the timeline views call them: the editor API's
// feature service and surround panel base, statistics, and the namespaces the views import and
// take nothing from (each holds a marker type so that its using directive resolves).
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.Api
{
    /// <summary>A panel model of items placed on a canvas (the surround panner's).</summary>
    public interface ICanvasItemPanelModel : IModel { }
}

namespace Braveren.PinnacleServices
{
    public enum FaderKeyType { None, FadeOut, Value }

    /// <summary>Which trim point of a track is set.</summary>
    public enum TrimCode { None, TrimIn, TrimOut, TrimInRight, TrimOutLeft }

    /// <summary>
    /// The track's call for a clip's incoming (outgoing) transition as the timeline controls make it,
    /// with ref arguments: its preroll (the fade's length), the room before and after it, and
    /// whether it is linked (the clip overlaps its neighbour there); false without one. (ITrack
    /// holds the call with out arguments that the media editor makes.)
    /// </summary>
    public static class TrackTransitionCalls
    {
        public static bool GetClipTransitionIn(this ITrack track, uint clipIndex, ref double preroll, ref double possiblePre, ref double possiblePost, ref bool link)
        {
            return GetTransition(track.GetFadeIn(clipIndex) as EngineTransition, track.GetOverlapIn(clipIndex), ref preroll, ref possiblePre, ref possiblePost, ref link);
        }

        public static bool GetClipTransitionOut(this ITrack track, uint clipIndex, ref double preroll, ref double possiblePre, ref double possiblePost, ref bool link)
        {
            return GetTransition(track.GetFadeOut(clipIndex) as EngineTransition, track.GetOverlapOut(clipIndex), ref preroll, ref possiblePre, ref possiblePost, ref link);
        }

        /// <summary>The stand-in's fades leave no room before or after them.</summary>
        static bool GetTransition(EngineTransition fade, MTime overlap, ref double preroll, ref double possiblePre, ref double possiblePost, ref bool link)
        {
            if (fade == null)
                return false;
            preroll = fade.Duration;
            possiblePre = possiblePost = 0;
            link = overlap != MTime.Zero;
            return true;
        }
    }

    /// <summary>A keyframe of a clip's volume (fader).</summary>
    public interface IKeyFrame
    {
        MTime Position { get; }
        string Property { get; }
    }

    /// <summary>The volume keyframes of a clip and the volume they give at each time.</summary>
    public interface IFaderKeyFrameList : IEnumerable<IKeyFrame>
    {
        /// <summary>What lies at the position, within snap; may move position onto the key found.</summary>
        FaderKeyType GetType(ref MTime position, MTime snap);
        double GetValue(MTime position);
    }

    /// <summary>A stretch of the sequence and how far the engine has rendered it.</summary>
    public class SliceInfo
    {
        public MTime Start { get; set; }
        public MTime End { get; set; }
        public bool RenderFailed { get; set; }
        public bool MissingMedia { get; set; }
        public bool InProcess { get; set; }
        public double Progress { get; set; }
        public bool Yellow { get; set; }
        public bool RedRendered { get; set; }
        public bool YellowRendered { get; set; }
    }

    /// <summary>A split-screen placeholder clip.</summary>
    public interface IPlaceholder
    {
        int GetSplitScreenAreaNumber();
    }
}

namespace Braveren.AppFramework
{
    /// <summary>The host's input statistics.</summary>
    public interface IStatistics
    {
        void GetMouseStatistics(out double distance, out int movesPerSecond);
    }
}

namespace Braveren.NGStudio.Api.MovieEditor { public class MovieEditorPlaceholder { } }
namespace Braveren.NGStudio.Api.Shell { public class ShellPlaceholder { } }
namespace Braveren.NGStudio.Interfaces { public class InterfacesPlaceholder { } }
namespace Braveren.NGStudio.CommandManagement { public class CommandManagementPlaceholder { } }
namespace Braveren.NGStudio.MediaManagementServices { public class MediaManagementServicesPlaceholder { } }
namespace Braveren.ServiceManagement { public class ServiceManagementPlaceholder { } }
namespace Johansson.WpfTools.VirtualPanel { public class VirtualPanelPlaceholder { } }
namespace Braveren.WPF.Controls { public class ControlsPlaceholder { } }
