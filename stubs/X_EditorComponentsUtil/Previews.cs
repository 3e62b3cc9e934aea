// Stand-in for the host application's editor-components utility assembly (X_EditorComponentsUtil):
// the controls and events the preview, pan-and-zoom and panorama parts of the movie editor name.
using System.Windows.Controls;
using Braveren.AppFramework.WPF.EventAggregator;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>The count-down shown before recording.</summary>
    public class CountdownControl : Control
    {
        public enum CountdownView { AllView, RED }

        public void CountdownStart(CountdownView view) { }

        /// <summary>Told when a panorama countdown has run out.</summary>
        public static event System.Action PanoramaCountdownCallBackEvent;

        /// <summary>Told when a pan-and-zoom countdown has run out.</summary>
        public static event System.Action PAZCountdownCallBackEvent;
    }

    public class EditorCanvasPanAndZoomItem : Control { }

}

namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs
{
    /// <summary>A player's display mode changed; the player is named by its job.</summary>
    public class OnPlayerModeChangedArgs
    {
        public OnPlayerModeChangedArgs(Braveren.PinnacleServices.PlaybackDisplayMode mode, uint jobId)
        {
            Mode = mode;
            JobID = jobId;
        }

        public Braveren.PinnacleServices.PlaybackDisplayMode Mode { get; private set; }
        public uint JobID { get; private set; }
    }
}

namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEvents
{
    public class OnPlayerModeChanged : CompositeEvent<AggregatorEventArgs.OnPlayerModeChangedArgs> { }
}

// Namespaces that the preview files import and take nothing from.
namespace Braveren.NGStudio.EditorComponents.Core { public class CorePlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.CoreEditorComponents.PixMisc { public class PixMiscPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.CoreEditorComponents.Common { public class CommonPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.DataTypes { public class DataTypesPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.EditorUtilsTools { public class EditorUtilsToolsPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.TimelineEditor { public class TimelineEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.TimelineUI { public class TimelineUIPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Util.FloatWindow { public class FloatWindowPlaceholder { } }
