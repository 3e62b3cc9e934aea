// Stand-in for the host application's editor API and services as the movie editor's previews,
// transports, trim and TFP editors, pan-and-zoom and panorama parts call them.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.Api
{
    /// <summary>A preview: a player and its transport, as the preview views show them.</summary>
    public interface IGenericPreviewModel : IPreviewMediaPlayerModel
    {
        IBasePlayerModel M_Player { get; }
        ITransportModel M_Transport { get; }
        bool IsAssetLoaded { get; }
        bool IsDualMode { get; set; }
        IPlayer Player { get; }
        IBaseClip Clip { get; }
        Guid ClipGuid { get; }
        string Name { get; set; }
        string SettingsSection { get; set; }
        VideoFormat VideoFormat { get; set; }
        SourceCategories SourceCategoryMode { get; set; }
        PlaybackQuality PlaybackQualityMode { get; set; }
        MTime Duration { get; }
        MTime StartPos { get; set; }
        MTime EndPos { get; set; }
        MTime MarkIn { get; }
        MTime MarkOut { get; }
        double WantSeekPosition { get; }
        float[] Peaks { get; }
        bool IsVideo { get; }
        bool HasAudio { get; }
        bool VideoMode { get; set; }
        bool IsPlaying { get; }
        bool IsPlayerAtStartPos { get; }
        bool IsPlayerAtEndPos { get; }
        bool IsScrubbing { get; set; }
        bool IsAudioScrubbing { get; set; }
        bool IsFullScreen { get; set; }
        bool IsClipDirty { get; set; }
        bool IsTrimMode { get; set; }
        bool IsFocusedTrimPoint { get; set; }
        bool ShowDuration { get; set; }
        bool EnableDoubleClick { get; set; }
        bool EnableMarkInOut { set; }
        bool IsJumpToStartAllowed { get; set; }
        ExecuteJumpDelegate OnExecuteJump { set; }
        event TransPortGetStartEndEventHandler GetStartEnd;
        void Play();
        void Stop();
        void Seek(MTime position, int seekId, bool firstSeek);
        void SetPlayerStart(MTime startPos);
        void SetPlayerEnd(MTime endPos);
        void SetSimulateMode(eSimulateMode simulateMode);
        void SetDocument(IDocument document, object customPlayerInfo, bool closeDocument, MTime initialPosition);
        void CloseDocument();
        void SuspendClose();
        void Resume();
        void Unload();
    }
    public interface IGenericPreviewView : IView { }

    /// <summary>A player's view, which can show another view's controls over the picture.</summary>
    public interface IBasePlayerView : IView
    {
        IView OverlayControlView { get; set; }
    }
    public interface ISourcePreviewView : IGenericPreviewView { }
    /// <summary>The source preview's transport, with its insert-to-timeline button.</summary>
    public interface ISourceTransportView : IView
    {
        System.Windows.Input.ICommand InsertToTimelineCommand { set; }
    }
    /// <summary>The view that shows a player's frames.</summary>
    public interface IInlayView : IView { }
    /// <summary>The ruler under a preview that shows and scrubs its position.</summary>
    public interface ITransportRulerView : IView { }
    /// <summary>A trim editor (trim or roll): previews on both sides of the edit and one transport.</summary>
    public interface ITrimEditorModel : IModel
    {
        ITransportModel M_Transport { get; }
        /// <summary>Asks the timeline to move the trim point the editor switches to.</summary>
        EventHandler<SetTrimPointEventArgs> OnSetTrimPoint { set; }
        /// <summary>Asks the timeline to trim by the amount the editor was dragged.</summary>
        EventHandler<DoTrimEventArgs> OnDoTrim { set; }
        /// <summary>Readies the previews for the sequence whose edit points they show, at the document's version.</summary>
        void Activate(ISequence sequence, uint referenceDocVersion);
        /// <summary>Loads the document into both previews.</summary>
        void SetDocument(IDocument document);
        void SetDocument(IDocument document, object customPlayerInfo);
        void SetDocument(IDocument document, bool bCloseDocument);
        void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument);
        void SetDocument(IDocument document, object customPlayerInfo, bool bCloseDocument, MTime initialPos);
        /// <summary>Opens the editor on a clip.</summary>
        void SetClip(IBaseClip clip, MTime InitialPosition);
    }
    public interface ITFPEditorModel : IModel { }
    public interface IPAZPreviewModel : IModel { }
    public interface IPAZPreviewView : IView { }
    public interface IPanoramaPreviewModel : IModel { }
    public interface IPanoramaPreviewView : IView { }
    public interface IPanoPreviewModel : IModel { }
    /// <summary>How a transport repeats its playback; the timeline transport starts with no loop.</summary>
    public enum LoopMode { None }
    /// <summary>How a player shows the soloed objects.</summary>
    public enum SoloContextMode { SOLO_CONTEXT_UNITY, SOLO_CONTEXT_FULL_PREVIEW, Composite, Canvas }
    public interface IPlaybackSwitcherModel { }
    /// <summary>Builds pan-and-zoom formatter properties for a source of the given size.</summary>
    public interface ICustomFormatterSupport
    {
        void Init(double sourceWidth, double sourceHeight, double pixelAspect, double displayWidth, double displayHeight, FormatterScalerModes scalerMode);
        /// <summary>The size of the visible frame at a zoom, and the zoom that gives a width.</summary>
        System.Windows.Size ZoomToSize(double zoom);
        double WidthToZoom(double width);
        /// <summary>The frame's shift from the centre for a position, and back.</summary>
        System.Windows.Vector XYToShift(double x, double y);
        void ShiftToXY(System.Windows.Vector shift, out double x, out double y);
        IOperatorProperty SetStartEndFrame(IOperatorProperty property, System.Windows.Rect start, System.Windows.Rect end, double startHold, double endHold, TimeInterpolation timeInterpolation);
        IOperatorProperty SetStartEndFrameOnTheFly(IOperatorProperty property, System.Windows.Rect start, System.Windows.Rect end, double startHold, double endHold, TimeInterpolation timeInterpolation);
        /// <summary>Gives the 360 effect's property the video format the other property asks for.</summary>
        void Update360EffectVideoFormat(IOperatorProperty property, IOperatorProperty format);
    }
    /// <summary>The panorama effect of the clip open in the movie editor, and its range.</summary>
    public interface IPanoramaSubModel
    {
        ID EffectId { get; }
        MTime StartPos { get; }
        MTime EndPos { get; }
    }

    public delegate void ExecuteJumpDelegate(object parameter);
    public delegate void TransPortGetStartEndEventHandler(object sender, EventArgs e);
    public delegate void ClipPropertyChangedEventHandler(uint trackIndex, uint clipIndex, OperatorInterpolationAction[] actions, bool commit);

    /// <summary>Asks the timeline to move a trim point to the given monitor position and track.</summary>
    public class SetTrimPointEventArgs : EventArgs
    {
        public SetTrimPointEventArgs(MTime position, uint trackIndex, bool isOverTrimPoint)
        {
            Position = position;
            TrackIndex = trackIndex;
            IsOverTrimPoint = isOverTrimPoint;
        }

        public MTime Position { get; private set; }
        public uint TrackIndex { get; private set; }
        public bool IsOverTrimPoint { get; private set; }
    }

    /// <summary>Asks the timeline to trim by an amount at a monitor position of a track.</summary>
    public class DoTrimEventArgs : EventArgs
    {
        public DoTrimEventArgs(MTime position, MTime amount, uint trackIndex, EditActionType actionType)
        {
            Position = position;
            Amount = amount;
            TrackIndex = trackIndex;
            ActionType = actionType;
        }

        public MTime Position { get; private set; }
        public MTime Amount { get; private set; }
        public uint TrackIndex { get; private set; }
        public EditActionType ActionType { get; private set; }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>The pan-and-zoom effect's parameters, by their index in the effect.</summary>
    public enum PZMembers { ZOOM, H_FLOAT, V_FLOAT, ROTATION }

    /// <summary>A pan-and-zoom view as the effect's parameters 0 to 3 hold it.</summary>
    public struct PZParameter
    {
        public double zoom;
        public double x;
        public double y;
        public double r;
    }

    public enum PanAndZoomEditMode { NONE, StayInTheArea, Animated, OnTheFly, Static }

    /// <summary>The pan-and-zoom keyframe helper the movie editor publishes for the host.</summary>
    public interface IPAZHelper
    {
        void CheckOperatorInterpolationActionsForSmooth(OperatorInterpolationAction[] InterpolationActions, TimeInterpolation ti);
        void ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode mode, MTime position, PZParameter pzp, IOperatorProperty iop, TimeInterpolation ti, MTime frameLength, ref OperatorInterpolationAction[] InterpolationActions);
        void ChangeOperatorInterpolationActionsForRemoveKeyframe(MTime position, IOperatorProperty iop, ref OperatorInterpolationAction[] InterpolationActions);
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>Sets the panorama effect's property, as the effect property command does.</summary>
    public interface IPanoramaPropertySetCommand : IEffectPropertySetCommand { }

    /// <summary>
    /// The engine's panorama renderer: the property and keyframes of the panorama effect being
    /// edited. The stand-in engine renders no panorama and keeps nothing.
    /// </summary>
    public static class PanoramaWrapper
    {
        public static void SetFrameLength(double frameLength) { }
        public static void SetPanoramaProperty(IOperatorProperty property) { }
        public static void EnableKeyframes(bool enable) { }
        public static void AddKeyframe(MTime position) { }
        public static void RemoveKeyframe(MTime position) { }
    }

    public enum eSeekMonitor { SEEK_MONITOR_UNMODIFIED, SEEK_MONITOR_LEFT_IN, SEEK_MONITOR_RIGHT_IN }
    public enum eSimulateMode { }
    public enum PlaybackQuality { Maximum, PlaybackHighQuality, PlaybackHighRes, HighCompressed }
    public enum TrimPosition { TrimPositionLeft, TrimPositionRight }
}


namespace Braveren.NGStudio.Api.MovieEditor
{
    /// <summary>A 360 video editor: its preview's pan and zoom place the eye frames.</summary>
    public interface IVideo360Model : IModel
    {
        IPanZoomModel M_PanZoomModel { get; }
    }
}

// Namespaces that the preview files import and take nothing from.
namespace Braveren.InfrastructureServices { public class InfrastructureServicesPlaceholder { } }
namespace Braveren.NGStudio.Api.AssetDB { public class AssetDBPlaceholder { } }
namespace Braveren.NGStudio.Api.AssetMediaEngine { public class AssetMediaEnginePlaceholder { } }
namespace Braveren.NGStudio.Api.MediaManager { public class MediaManagerPlaceholder { } }
namespace Braveren.NGStudio.Api.Player { public class PlayerPlaceholder { } }
namespace Braveren.NGStudio.Api.Player.Events { public class EventsPlaceholder { } }
namespace Braveren.NGStudio.Api.Settings { public class SettingsPlaceholder { } }
namespace Braveren.NGStudio.AppComponent { public class AppComponentPlaceholder { } }
namespace Braveren.NGStudio.AudioService.Services { public class ServicesPlaceholder { } }
namespace Braveren.NGStudio.BaseTools { public class BaseToolsPlaceholder { } }
namespace Braveren.NGStudio.BraverenServicesWrapper { public class BraverenServicesWrapperPlaceholder { } }
namespace Braveren.NGStudio.CoreServices { public class CoreServicesPlaceholder { } }
namespace Braveren.NGStudio.EditUIServices { public class EditUIServicesPlaceholder { } }
namespace Braveren.NGStudio.EditUIServices.EventArguments { public class EventArgumentsPlaceholder { } }
namespace Braveren.NGStudio.ElrenoTypes { public class ElrenoTypesPlaceholder { } }
namespace Braveren.NGStudio.IEditCommands { public class IEditCommandsPlaceholder { } }
namespace Braveren.NGStudio.IMediaManager { public class IMediaManagerPlaceholder { } }
namespace Braveren.NGStudio.MonitorEngine { public class MonitorEnginePlaceholder { } }
namespace Braveren.NGStudio.MonitorEngine.Api { public class ApiPlaceholder { } }
namespace Braveren.NGStudio.NetSrvCommLib { public class NetSrvCommLibPlaceholder { } }
namespace Braveren.NGStudio.NgsIPC { public class NgsIPCPlaceholder { } }
namespace Braveren.NGStudio.PersistentStorage { public class PersistentStoragePlaceholder { } }
namespace Braveren.NGStudio.Platform { public class PlatformPlaceholder { } }
namespace Braveren.NGStudio.PluginSDK { public class PluginSDKPlaceholder { } }
namespace Braveren.NGStudio.WPFTools { public class WPFToolsPlaceholder { } }
namespace Braveren.PinnacleServices.AssetDb.Roughs { public class RoughsPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Base { public class BasePlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Core { public class CorePlaceholder { } }
namespace Braveren.PinnacleServices.DataTypes { public class DataTypesPlaceholder { } }
namespace Braveren.PinnacleServices.Interfaces { public class InterfacesPlaceholder { } }
namespace Braveren.SSDFramework { public class SSDFrameworkPlaceholder { } }
namespace Braveren.SSDFramework.Wrappers { public class WrappersPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineEditorPreview { public class TimelineEditorPreviewPlaceholder { } }
namespace Braveren.AFFExtend.Utility { public class UtilityPlaceholder { } }

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// The engine's pan-and-zoom keyframe wrapper: the property and frame length it is given; the
    /// keyframes added, removed, moved and set on it go to the property's zoom, x, y and rotation
    /// (parameters 0 to 3, made on the property when it lacks them), where the pan-and-zoom player
    /// reads them. It tells Changed when asked to.
    /// </summary>
    public static class PAZWrapper
    {
        public static event EventHandler Changed;

        public static IOperatorProperty Property { get; private set; }
        public static double FrameLength { get; private set; }

        public static void SetProperty(IOperatorProperty property) { Property = property; }
        public static void SetFrameLenth(double frameLength) { FrameLength = frameLength; }

        /// <summary>The property's zoom, x, y and rotation, keyframed; none without a property.</summary>
        static IList<IParameter> Parameters()
        {
            List<IParameter> parameters = new List<IParameter>();
            for (int id = 0; Property != null && id < 4; id++)
            {
                IParameter parameter = Property.GetParameter(id);
                if (parameter == null)
                    Property.Parameters.Add(parameter = new Braveren.PinnacleServices.EngineParameter(id, ParameterType.eParmType_Double));
                if (parameter is Braveren.PinnacleServices.EngineParameter)
                    ((Braveren.PinnacleServices.EngineParameter)parameter).KeyframesEnabled = true;
                parameters.Add(parameter);
            }
            return parameters;
        }

        /// <summary>Puts the key in the parameter's keys by its time, in place of a key at that time.</summary>
        static void Put(IParameter parameter, Keyframe key)
        {
            Keyframe kept = parameter.Keyframes.FirstOrDefault(k => k.key.Time == key.key.Time);
            if (kept.key != null)
                parameter.Keyframes.Remove(kept);
            parameter.Keyframes.Insert(parameter.Keyframes.TakeWhile(k => k.key.Time < key.key.Time).Count(), key);
        }

        /// <summary>A keyframe at the time, holding each value there (0 without one), unless one is there already.</summary>
        public static void AddKeyframe(double time)
        {
            foreach (IParameter parameter in Parameters().Where(p => !p.Keyframes.Any(k => k.key.Time == time)))
                Put(parameter, new Keyframe(new ParameterPoint(parameter.InterpolatedValue(time) ?? new TypedParameterValue<double>(ParameterType.eParmType_Double, 0), time)));
        }

        public static void RemoveKeyframe(double time)
        {
            foreach (IParameter parameter in Parameters())
                parameter.Keyframes.Remove(parameter.Keyframes.FirstOrDefault(k => k.key.Time == time));
        }

        /// <summary>Moves the keyframe at the time by the offset; a simulated (uncommitted) move is not kept.</summary>
        public static void MoveKeyframe(MTime time, MTime offset, bool simulate)
        {
            foreach (IParameter parameter in simulate ? new IParameter[0] : Parameters())
            {
                Keyframe key = parameter.Keyframes.FirstOrDefault(k => k.key.Time == time);
                if (key.key == null)
                    continue;
                parameter.Keyframes.Remove(key);
                Put(parameter, new Keyframe(new ParameterPoint(key.key.Value, time + offset), key.AnchorPoints, key.Interpolation, key.TimeInterpolation));
            }
        }

        public static void BeginSetValue() { }

        /// <summary>Sets one value (0 zoom, 1 x, 2 y, 3 rotation) of the keyframe at the time, adding the keyframe when there is none.</summary>
        public static void SetDoubleValue(double time, int index, double value)
        {
            AddKeyframe(time);
            Put(Parameters()[index], new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), time)));
        }

        public static void EndSetValue() { }

        public static void NotifyChanged()
        {
            if (Changed != null)
                Changed(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The host's pan-and-zoom formatter maths over the display size Init gives: a zoom of -100 to
    /// 100 frames the display scaled by 100 / (100 - zoom * 0.91), or 100 / (100 - zoom * 1.1)
    /// below 0 (as the view finder draws it), and x, y are a shift in percent of the display.
    /// </summary>
    public class CustomFormatterSupport : ICustomFormatterSupport
    {
        double _displayWidth;
        double _displayHeight;

        public void Init(double sourceWidth, double sourceHeight, double pixelAspect, double displayWidth, double displayHeight, FormatterScalerModes scalerMode)
        {
            _displayWidth = displayWidth;
            _displayHeight = displayHeight;
        }

        public System.Windows.Size ZoomToSize(double zoom)
        {
            double scale = zoom >= 0 ? 100 / (100 - zoom * 0.91) : 100 / (100 - zoom * 1.1);
            return new System.Windows.Size(_displayWidth / scale, _displayHeight / scale);
        }

        public double WidthToZoom(double width)
        {
            double scale = _displayWidth / width;
            return (100 - 100 / scale) / (scale >= 1 ? 0.91 : 1.1);
        }

        public System.Windows.Vector XYToShift(double x, double y)
        {
            return new System.Windows.Vector(x * _displayWidth / 100, y * _displayHeight / 100);
        }

        public void ShiftToXY(System.Windows.Vector shift, out double x, out double y)
        {
            x = shift.X * 100 / _displayWidth;
            y = shift.Y * 100 / _displayHeight;
        }

        /// <summary>
        /// A copy of the formatter that pans from the start frame to the end frame: zoom, x, y
        /// and rotation (parameters 0 to 3) keyed with the start frame's at startHold and the end
        /// frame's at 1 - endHold of the formatter's length (1 s while it has none). The keys move
        /// with the copy's length, so that once it is given the clip's, the pan ends at the
        /// clip's end.
        /// </summary>
        public IOperatorProperty SetStartEndFrame(IOperatorProperty property, System.Windows.Rect start, System.Windows.Rect end, double startHold, double endHold, TimeInterpolation timeInterpolation)
        {
            double length = property.Duration > MTime.Zero ? property.Duration : 1;
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();
            foreach (var frame in new[] { new { Rect = start, Time = startHold * length }, new { Rect = end, Time = (1 - endHold) * length } })
            {
                // The frame comes as fractions of the picture: its zoom from its width on the
                // display, its x and y from its centre's shift off the display's, x counted
                // leftward as the preview's CalcRect places it.
                double x, y;
                ShiftToXY(new System.Windows.Vector((0.5 - frame.Rect.X - frame.Rect.Width / 2) * _displayWidth, (frame.Rect.Y + frame.Rect.Height / 2 - 0.5) * _displayHeight), out x, out y);
                double[] values = { WidthToZoom(frame.Rect.Width * _displayWidth), x, y, 0 };
                for (int id = 0; id < 4; id++)
                    actions.Add(new OperatorInterpolationAction
                    {
                        type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                        ParameterID = id,
                        key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, values[id]), frame.Time), null, InterpolationTypes.Default, timeInterpolation)
                    });
            }
            Braveren.PinnacleServices.EngineOperatorPropertyHelper helper = new Braveren.PinnacleServices.EngineOperatorPropertyHelper();
            Braveren.PinnacleServices.EngineEffect pan = (Braveren.PinnacleServices.EngineEffect)helper.ModifyOperator(helper.ModifyOperator(property, actions.ToArray(), MTime.Zero), OperatorParameterAction.eUserPropActn_Enable_Keyframe, new[] { 0, 1, 2, 3 }, MTime.Zero, ParameterPointTimeTypes.RelativeOperatorPosition);
            pan.Duration = length;
            pan.KeysFollowDuration = true;
            return pan;
        }

        /// <summary>The same pan from the start frame to the end frame, as SetStartEndFrame makes it.</summary>
        public IOperatorProperty SetStartEndFrameOnTheFly(IOperatorProperty property, System.Windows.Rect start, System.Windows.Rect end, double startHold, double endHold, TimeInterpolation timeInterpolation)
        {
            return SetStartEndFrame(property, start, end, startHold, endHold, timeInterpolation);
        }

        /// <summary>Nothing to give: the engine stand-in's properties hold no video format.</summary>
        public void Update360EffectVideoFormat(IOperatorProperty property, IOperatorProperty format) { }
    }
}
