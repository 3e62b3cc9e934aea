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

    /// <summary>Sets the mask type of a mask clip's source (MaskType as a number; None removes the mask).</summary>
    public interface ISequencePanelSourceCommand_SetType : ICommand
    {
        void SetFilterSourceID(ID sourceId);
        uint MaskType { get; set; }
    }

    /// <summary>Sets the marks of a mask clip's panel source: the part of its picture or video it plays.</summary>
    public interface ISequencePanelSourceCommand_SetMarkInOut : ICommand
    {
        void SetFilterSourceID(ID sourceId);
        uint SourceIndex { get; set; }
        MTime MarkIn { get; set; }
        MTime MarkOut { get; set; }
    }

    /// <summary>Sets whether the mask (or, IsToMat, the matte) takes a function or a filter.</summary>
    public interface ISequencePanelSourceCommand_SetFunctionType : ICommand
    {
        void SetFilterSourceID(ID sourceId);
        int FunctionType { get; set; }
        bool IsToMat { get; set; }
    }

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

    /// <summary>A keyframe of another track's parameter, as a keyframe strip marks it.</summary>
    public class MediaEditorKeyframeParameter
    {
        public Braveren.PinnacleServices.IOperatorProperty IEP { get; set; }
        public uint TrackIndex { get; set; }
        public Braveren.PinnacleServices.MTime Duration { get; set; }
        public Braveren.PinnacleServices.MTime RecIn { get; set; }
        public int PID { get; set; }
        public bool IsEffect { get; set; }
    }

    /// <summary>
    /// The media editor's clip as its keyframe strips see it: the clip's place on the timeline and
    /// the keyframe drags that span several strips.
    /// </summary>
    public interface IMediaEditorKeyframeContentModel
    {
        uint TrackIndex { get; }
        double RecIn { get; }
        double Duration { get; }
        double FrameLength { get; }
        bool IsKeyFrameLocked();
        MediaEditorKeyframeParameter[] GetKeyframes(object property);
        object GetSelectProperties();
        object GetDragParameter(double keyframeTime, double panelTime, object panel);
        void Thumb_DragDelta(object panel, double delta, System.Windows.Point point, double newTime);
        void SyncDisplayKeyframe(double shift, object dragParameter, double lockTimeShift);
        void ClearKeyframeSelect();
    }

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
        public System.Collections.Generic.IList<Braveren.PinnacleServices.AssetDb.IDbObject> ExecutedDbObjects { get; set; }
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
    using Braveren.PinnacleServices;

    /// <summary>Adds, removes and orders the effects of a clip; the stand-in keeps the clip it is given.</summary>
    public class EffectsOperationsHandler
    {
        public ISequence _ParentSequence;
        public ITrack _ParentTrack;
        public ISource _Source;

        /// <summary>Adds the effect with the preset to the clip; bCommit false only previews it.</summary>
        public void Add_Effect(OperatorId effectId, int presetId, bool bCommit) { }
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

namespace Braveren.PinnacleServices
{
    using System.Collections.Generic;

    /// <summary>What a keyframe point's time is measured from.</summary>
    public enum ParameterPointTimeTypes
    {
        /// <summary>From the start of the operator (the effect).</summary>
        RelativeOperatorPosition,
        /// <summary>The bag's current position: values are shown and set at CurrentPos.</summary>
        ParameterPointTimeType_Current
    }

    /// <summary>
    /// The parameter ids of the mask effect, its shape groups, its shapes and its 3D property. The
    /// shape's size, position and rotation ids (ShapeSizeX..ShapeRotate) lie in the same order and
    /// spacing as the asset's (SizeX..Rotate).
    /// </summary>
    public static class OperatorIDs
    {
        public const int MaskParameterID_Shapes = 1;
        public const int MaskParameterID_3DProperty = 2;
        public const int MaskShapeGroupID_Shapes = 3;

        public const int Mask3DParameterID_SizeX = 10;
        public const int Mask3DParameterID_sizeY = 11;
        public const int Mask3DParameterID_PositionX = 12;
        public const int Mask3DParameterID_PositionY = 13;
        public const int Mask3DParameterID_Rotate = 14;
        public const int Mask3DParameterID_ShapeSizeX = 20;
        public const int Mask3DParameterID_ShapeRotate = 24;
        /// <summary>How the asset follows the shapes (the index of the link list).</summary>
        public const int Mask3DParameterID_LinkAssetMode = 30;

        public const int MaskGraphCommonID_SizeX = 40;
        public const int MaskGraphCommonID_SizeY = 41;

        public static readonly OperatorId MaskShapeGroupOperatorID = new OperatorId(new System.Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0002"), System.Guid.Empty, System.Guid.Empty);

        public static readonly OperatorId Mask3DPropertyOperatorID = new OperatorId(new System.Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0001"), System.Guid.Empty, System.Guid.Empty);
    }

    /// <summary>The name and description of an effect type.</summary>
    public class OperatorTypeDescription
    {
        public string name;
        public string description;
    }

    /// <summary>What the mask editor asks the effect manager and an operator property.</summary>
    public static class MaskEngineCalls
    {
        /// <summary>The description of the effect type; the stand-in knows none.</summary>
        public static OperatorTypeDescription GetOperatorTypeDescription(this Braveren.NGStudio.Api.IEffectManager manager, OperatorId id)
        {
            return null;
        }

        /// <summary>The parameter's value at the position, or the default when it has none of type T.</summary>
        public static T InterpolatePositions<T>(this IOperatorProperty property, int parameterId, MTime position, T defaultValue)
        {
            IParameter parameter = property == null ? null : property.GetParameter(parameterId);
            TypedParameterValue<T> value = parameter == null ? null : parameter.InterpolatedValue(position) as TypedParameterValue<T>;
            return value == null ? defaultValue : value.Value;
        }
    }

    /// <summary>The engine's operations on operator properties: a fresh operator of an id, and edits of its keyframes.</summary>
    public interface IOperatorPropertyHelper
    {
        IOperatorProperty GetOperatorByID(OperatorId id);
        IOperatorProperty ModifyOperator(IOperatorProperty property, OperatorInterpolationAction[] actions, MTime position);
        IOperatorProperty ModifyOperator(IOperatorProperty property, OperatorParameterAction action, int[] parameterIds, MTime position, ParameterPointTimeTypes timeType);
    }
}
