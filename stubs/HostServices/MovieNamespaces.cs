// Stand-in for the host application's services: namespaces that the movie-editor part imports
// and takes nothing from; each holds a marker type so that its using directive resolves.
namespace Braveren.DataModel { public class DataModelPlaceholder { } }
namespace Braveren.Localization.Languages.X_MovieEditorComponents { public static class Strings { } }
namespace Braveren.LocalizationTools { public class LocalizationToolsPlaceholder { } }
namespace Braveren.NGStudio.Api.Resources { public class ResourcesPlaceholder { } }
namespace Braveren.NGStudio.Api.Rule { public class RulePlaceholder { } }
namespace Braveren.NGStudio.Api.Rule.L3TimelineSticky { public class L3TimelineStickyPlaceholder { } }
namespace Braveren.NGStudio.Applications.LocalService { public class LocalServicePlaceholder { } }
namespace Braveren.NGStudio.EditCommands { public class EditCommandsPlaceholder { } }
namespace Braveren.NGStudio.Core.StudioSetting { public class StudioSettingPlaceholder { } }

namespace Braveren.NGStudio.Mb { public class MbPlaceholder { } }
namespace Braveren.NGStudio.Util.Logging { public class LoggingPlaceholder { } }
namespace Braveren.PinnacleServices.AudioSuite { public class AudioSuitePlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Edits { public class EditsPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Effect { public class EffectPlaceholder { } }
namespace Braveren.PinnacleServices.Utils { public class UtilsPlaceholder { } }
namespace Braveren.PinnacleServices.Capture.Defs { public class DefsPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Asset { public class AssetPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Clip { public class ClipPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Media { public class MediaPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.MediaManager { public class MediaManagerPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Nodes { public class NodesPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Output { public class OutputPlaceholder { } }

namespace Braveren.PinnacleServices.Commands.Sequence.Import { public class ImportPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Track { public class TrackPlaceholder { } }
namespace Braveren.PinnacleServices.Common { public class CommonPlaceholder { } }
namespace Braveren.PinnacleServices.Components { public class ComponentsPlaceholder { } }
namespace Braveren.PinnacleServices.Facility { public class FacilityPlaceholder { } }
namespace Braveren.PinnacleServices.MediaFacility { public class MediaFacilityPlaceholder { } }
namespace Braveren.PinnacleServices.Parameters { public class ParametersPlaceholder { } }
namespace Braveren.PinnacleServices.RenderingJob { public class RenderingJobPlaceholder { } }
namespace Braveren.PinnacleServices.Sequence { public class SequencePlaceholder { } }
namespace Braveren.PinnacleServices.Serialization { public class SerializationPlaceholder { } }
namespace Braveren.PinnacleServices.Source { public class SourcePlaceholder { } }
namespace Braveren.PinnacleServices.Source.Gain { public class GainPlaceholder { } }
namespace Braveren.PinnacleServices.Source.Lut { public class LutPlaceholder { } }
namespace Braveren.PinnacleServices.StaticLayer { public class StaticLayerPlaceholder { } }
namespace Braveren.PinnacleServices.StaticLayer.DMTranscoder { public class DMTranscoderPlaceholder { } }
namespace Braveren.PinnacleServices.Storage { public class StoragePlaceholder { } }
namespace Braveren.PinnacleServices.Storage.BasicAsset { public class BasicAssetPlaceholder { } }
namespace Braveren.PinnacleServices.Synthesis { public class SynthesisPlaceholder { } }
namespace Braveren.PinnacleServices.Timing { public class TimingPlaceholder { } }
namespace Braveren.PinnacleServices.TitleCad { public class TitleCadPlaceholder { } }
namespace Braveren.PinnacleServices.Utility { public class UtilityPlaceholder { } }
namespace Braveren.PinnacleServices.VideoEngine { public class VideoEnginePlaceholder { } }
namespace Braveren.PinnacleServices.VideoEngine.Operators { public class OperatorsPlaceholder { } }
namespace Braveren.Sharp.Graphics { public class GraphicsPlaceholder { } }
namespace Ceps.GraphicsArchitecture.Impl { public class ImplPlaceholder { } }
namespace Ceps.Services.Framework.Attributes { public class AttributesPlaceholder { } }
namespace Cyrofen.PinnacleServices.MultiCam { public class MultiCamPlaceholder { } }
namespace PR06172_InstantAudioMix { public class InstantAudioMixPlaceholder { } }
namespace Res { public class ResPlaceholder { } }
namespace S_RTFx2Wrapper { public class RTFx2WrapperPlaceholder { } }
namespace TRC.ApplicationServices.Logging
{
    public static class Log { }
    public enum LogType { }
    public enum LogLevel { }
}
namespace UEIPCS { public class UEIPCSPlaceholder { } }
namespace UEIPCS.Service { public class ServicePlaceholder { } }
