// Stand-in for the host application's services as the mask editor and the voice over call them:
// the namespaces they import and take nothing from (each holds a marker type so that its using
// directive resolves), the voice recorder device, and the mask operators' engine types.
namespace Api.Client.RWAMT { public class RWAMTPlaceholder { } }
namespace Braveren.AssetDatabase { public class AssetDatabasePlaceholder { } }
namespace Braveren.EditUI.Core { public class CorePlaceholder { } }
namespace Braveren.EditUI.WPF { public class WPFPlaceholder { } }
namespace Braveren.EssentialCore.Types { public class TypesPlaceholder { } }
namespace Braveren.EssentialCore.Service { public class ServicePlaceholder { } }
namespace Braveren.NG.Ccmd.EditorComponentModel { public class EditorComponentModelPlaceholder { } }
namespace Braveren.NGStudio.Api.ApiView { public class ApiViewPlaceholder { } }
namespace Braveren.NGStudio.Asset { public class AssetPlaceholder { } }
namespace Braveren.NGStudio.JohanssonTools.Waveforms { public class WaveformsPlaceholder { } }
namespace Braveren.NGStudio.LocalizeResources { public class LocalizeResourcesPlaceholder { } }
namespace Braveren.NGStudio.MediaManager { public class MediaManagerPlaceholder { } }
namespace Braveren.NGStudio.PinnacleUI.ServicesWPF.Controls { public class ControlsPlaceholder { } }
namespace Braveren.NGStudio.PinnacleUI.ServicesWPF.Controls.VectorPathGeometryLib { public class VectorPathGeometryLibPlaceholder { } }
namespace Braveren.NGStudio.Player { public class PlayerPlaceholder { } }
namespace Braveren.NGStudio.Tools.Graphics { public class GraphicsPlaceholder { } }
namespace Braveren.NGStudio.Tools.Graphics.BasicShape { public class BasicShapePlaceholder { } }
namespace Braveren.NGStudio.Tools.Graphics.BasicShape.KeyFrames { public class KeyFramesPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.PinnacleNotifications { public class PinnacleNotificationsPlaceholder { } }
namespace Braveren.PinnacleServices.Data { public class DataPlaceholder { } }
namespace Braveren.PinnacleServices.Reps { public class RepsPlaceholder { } }
namespace Braveren.PinnacleServices.SafeDelete { public class SafeDeletePlaceholder { } }
namespace Braveren.PinnacleServices.Types { public class TypesPlaceholder { } }
namespace Braveren.ServicesProvider { public class ServicesProviderPlaceholder { } }

namespace Braveren.NGStudio.Api
{
    public interface IVoiceOverModel : Braveren.AppFramework.WPF.IModel { }

    /// <summary>The audio and video settings of the application.</summary>
    public interface IAudioVideoInspectorControlPanelModel
    {
        /// <summary>The audio input the voice over records from; null or empty when none is chosen.</summary>
        string VoiceOverInput { get; }
    }
}

namespace Braveren.PinnacleServices.Commands.Sequence
{
    using Braveren.PinnacleServices.Commands;

    public interface ISequenceInsertNarrationCommand : ICommand
    {
        MTime Position { get; set; }
        void AddInsertInfo(InsertInfo insertInfo);
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceAddNarratorTrackCommand : ICommand
    {
        string TrackName { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>The engine's recording device that writes the microphone to a wave file.</summary>
    public interface IVoiceRecorder
    {
        void Init(string fileName, int channels, int bitsPerSample, int samplesPerSecond);
        void StartRecord();
        void StopRecord();
        void Release();
        void StartAudioMeter();
        void StopAudioMeter();
        double GetAudioInputLevel();
        double GetVolumeLevel();
        void SetVolumeLevel(double level);
    }

    /// <summary>
    /// A plain recorder: it records nothing, keeps the file and format it is given, and tells
    /// whether it is recording or metering.
    /// </summary>
    public class VoiceRecorder : IVoiceRecorder
    {
        public string FileName { get; private set; }
        public bool IsRecording { get; private set; }
        public bool IsMetering { get; private set; }
        public bool IsReleased { get; private set; }
        public double VolumeLevel { get; private set; }

        public void Init(string fileName, int channels, int bitsPerSample, int samplesPerSecond)
        {
            FileName = fileName;
            IsReleased = false;
        }

        public void StartRecord() { IsRecording = true; }
        public void StopRecord() { IsRecording = false; }
        public void Release() { IsRecording = false; IsReleased = true; }
        public void StartAudioMeter() { IsMetering = true; }
        public void StopAudioMeter() { IsMetering = false; }
        public double GetAudioInputLevel() { return 0; }
        public double GetVolumeLevel() { return VolumeLevel; }
        public void SetVolumeLevel(double level) { VolumeLevel = level; }
    }
}

namespace Braveren.NGStudio.Api
{
    using Braveren.AppFramework.WPF;

    /// <summary>The model of a preview: a player with a transport.</summary>
    /// <summary>The control that holds the media editor's keyframe tracks.</summary>
    public interface IMediaEditorKeyframeParentControl
    {
        IMediaEditorKeyframeContentModel MediaEditorKeyframeContentModel { get; }
    }

    /// <summary>The media library (assets, effects) that views show as browsers.</summary>
    public interface ILowerLibraryView : IView
    {
    }

    public class BrowserItemTappedEventArgs : System.EventArgs
    {
    }

    public class BrowserItemExecuteEventArgs : System.EventArgs
    {
    }
}

namespace Braveren.NGStudio.JohanssonTools
{
    /// <summary>The model of an editor the host opens for some objects (objData): media editor, mask editor.</summary>
    public class EditorModel : Braveren.AppFramework.WPF.CommandEnabledModel, Braveren.NGStudio.Api.IEditorModel
    {
        public virtual object objData { get; set; }

        public virtual bool IsActive { get; set; }

        public bool IsShuttingDown { get; private set; }

        public string Name { get; set; }

        public override bool Shutdown()
        {
            IsShuttingDown = true;
            return base.Shutdown();
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.Common
{
    /// <summary>Adds, removes and orders the effects of a clip.</summary>
    public class EffectsOperationsHandler
    {
    }
}

namespace Braveren.PinnacleServices
{
    public enum TextAlign { Left, Center, Right }

    public enum TextFlow { LeftToRight, RightToLeft, TopToBottom }
}

namespace Braveren.NGStudio.JohanssonTools
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>The geometry helpers the editors' shapes are drawn with.</summary>
    public static class GraphicsHelper
    {
        /// <summary>The point turned by the angle in degrees about the center, as a RotateTransform turns it.</summary>
        public static Point RotatePoint(Point point, double angle, Point center)
        {
            Matrix matrix = Matrix.Identity;
            matrix.RotateAt(angle, center.X, center.Y);
            return matrix.Transform(point);
        }

        /// <summary>Makes the box hold the aspect (width over height): the width stays, the height follows.</summary>
        public static void GetAspectWidthHeight(double aspect, ref double width, ref double height)
        {
            height = width / aspect;
        }
    }
}
