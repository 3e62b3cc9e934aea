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
namespace Braveren.NGStudio.MediaManager
{
    /// <summary>The media manager's helpers: its skin's resources and the mask shapes it renders.</summary>
    public static class UtilityHelpers
    {
        /// <summary>The application's resource of the key; null when there is none.</summary>
        public static object FindResource(object key)
        {
            return System.Windows.Application.Current == null ? null : System.Windows.Application.Current.TryFindResource(key);
        }
    }

    public static class MaskGraphService
    {
        /// <summary>The kind of shape the native feather draws.</summary>
        public enum MaskGraphType { Ellipse = 1 }
    }
}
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

    /// <summary>The application's audio and video settings: the recording device's stand-in has one input, chosen for the voice over.</summary>
    public class HostAudioVideoSettings : IAudioVideoInspectorControlPanelModel
    {
        /// <summary>The recording device's one input.</summary>
        public string VoiceOverInput { get { return "Microphone"; } }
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

    /// <summary>Stores data a mask shape keeps outside its parameters (hex text), under the id, with the clip.</summary>
    public interface ISequenceAddStaticSource : ICommand
    {
        System.Guid ID { get; set; }
        string Data { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool SubCommand { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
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

    /// <summary>The control that holds the media editor's keyframe tracks.</summary>
    public interface IMediaEditorKeyframeParentControl
    {
        IMediaEditorKeyframeContentModel MediaEditorKeyframeContentModel { get; }
    }

    /// <summary>The media library (assets, effects) that views show as browsers.</summary>
    public interface ILowerLibraryView : IView
    {
    }

    /// <summary>A media library shown as a horizontal strip.</summary>
    public interface IHorizontalNavigatorView : IView
    {
        bool IsCenteringSelectedItem { get; set; }
        bool SupportDragAndDrop { get; set; }
    }

    /// <summary>What the media library shows above its items.</summary>
    public enum MediaEditor_TopControlType { ShowRecentLibabryControl }

    /// <summary>A media library shown as the editors' vertical asset list.</summary>
    public interface IMediaEditorView : IView
    {
        MediaEditor_TopControlType TopControlType { get; set; }
    }

    public class BrowserItemTappedEventArgs : System.EventArgs
    {
        public Braveren.PinnacleServices.AssetDb.IDbObject TappedDbObject { get; set; }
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
        /// <summary>The point turned by the angle in radians about the center, as a RotateTransform turns it.</summary>
        public static Point RotatePoint(Point point, double angle, Point center)
        {
            Matrix matrix = Matrix.Identity;
            matrix.RotateAt(angle * 180 / System.Math.PI, center.X, center.Y);
            return matrix.Transform(point);
        }

        /// <summary>The point turned by the angle in radians about the origin.</summary>
        public static Point TransPoint(Point point, double angle)
        {
            return RotatePoint(point, angle, new Point());
        }

        /// <summary>The four corners of a shape rotated by the degrees about their center, as the shapes show them.</summary>
        public static void GetPointAfterRotation(double rotate, ref Point tl, ref Point tr, ref Point br, ref Point bl)
        {
            Point center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
            double radian = -rotate / 180 * System.Math.PI;
            tl = RotatePoint(tl, radian, center);
            tr = RotatePoint(tr, radian, center);
            br = RotatePoint(br, radian, center);
            bl = RotatePoint(bl, radian, center);
        }

        /// <summary>
        /// The rotation in degrees that turns a shape's rotate handle (above its center) toward the
        /// point; the shape shows its rotation turned back, so a point left of the center is 90.
        /// </summary>
        public static double GetGraphRotate(Point point, Point center, double rotate)
        {
            Vector v = point - center;
            if (v.Length == 0)
                return rotate;
            return System.Math.Atan2(-v.X, -v.Y) * 180 / System.Math.PI;
        }

        /// <summary>The handle (as a GraphHandleNumber) that a drag from the start toward the point moves.</summary>
        public static int GetDrawingHandleNumber(Point start, Point point)
        {
            if (point.X >= start.X)
                return point.Y >= start.Y ? 3 : 2;
            return point.Y >= start.Y ? 4 : 1;
        }

        /// <summary>Whether the point lies in the polygon (even-odd rule).</summary>
        public static bool Containsfunc(System.Collections.Generic.IList<Point> polygon, Point point)
        {
            bool inside = false;
            for (int s = 0, e = polygon.Count - 1; s < polygon.Count; e = s++)
            {
                if ((polygon[s].Y > point.Y) != (polygon[e].Y > point.Y) &&
                    point.X < polygon[s].X + (point.Y - polygon[s].Y) * (polygon[e].X - polygon[s].X) / (polygon[e].Y - polygon[s].Y))
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// The point as percent of a shape's box (0 to 100 across it). The box stands in content of
        /// width by height, centered posX and posY of the content from its middle, sizeX and sizeY
        /// of it in size.
        /// </summary>
        public static Point ConvertToPercentPoint(Point point, double posX, double posY, double sizeX, double sizeY, double width, double height)
        {
            double left = width * (0.5 + posX - sizeX / 2), top = height * (0.5 + posY - sizeY / 2);
            return new Point((point.X - left) / (sizeX * width) * 100, (point.Y - top) / (sizeY * height) * 100);
        }

        /// <summary>The point of the content that a percent point of the shape's box stands for.</summary>
        public static Point ConvertToAxisPoint(Point percent, double posX, double posY, double sizeX, double sizeY, double width, double height)
        {
            double left = width * (0.5 + posX - sizeX / 2), top = height * (0.5 + posY - sizeY / 2);
            return new Point(left + percent.X / 100 * sizeX * width, top + percent.Y / 100 * sizeY * height);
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
        public const int Mask3DParameterID_RotateX = 31;
        public const int Mask3DParameterID_RotateY = 32;
        public const int Mask3DParameterID_RotateZ = 33;
        public const int Mask3DParameterID_X = 34;
        public const int Mask3DParameterID_Y = 35;
        public const int Mask3DParameterID_Z = 36;
        public const int Mask3DParameterID_PivotX = 37;
        public const int Mask3DParameterID_PivotY = 38;
        public const int Mask3DParameterID_PivotZ = 39;
        /// <summary>The 3D tool's move and turn buttons (their on states).</summary>
        public const int Mask3DParameterID_PositionButton = 40;
        public const int Mask3DParameterID_OrientationButton = 41;

        // Parameters every mask shape has besides its place (EffectGuidParameterIDs).
        public const int MaskGraphCommonID_IsDisplayEffect = 50;
        public const int MaskGraphCommonID_MixType = 51;
        public const int MaskGraphCommonID_EraserPath = 52;
        public const int MaskGraphCommonID_DropperGroupX = 53;
        public const int MaskGraphCommonID_DropperGroupY = 54;
        public const int MaskGraphCommonID_ImageGroupX = 55;
        public const int MaskGraphCommonID_ImageGroupY = 56;

        // The properties effect (position, pivot) and the colour effect, as the media editor's previews set them.
        public const int PropertyID_PositionX = 1;
        public const int PropertyID_PositionY = 2;
        public const int PropertyID_PivotX = 20;
        public const int PropertyID_PivotY = 21;
        public const int PropertyID_PivotZ = 22;
        public const int ColorID_Clarity = 40;
        public const int ColorID_Haze = 41;

        public static readonly OperatorId MaskShapeGroupOperatorID = new OperatorId(new System.Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0002"), System.Guid.Empty, System.Guid.Empty);

        public static readonly OperatorId Mask3DPropertyOperatorID = new OperatorId(new System.Guid("6d0a4b1e-7c1f-4e8e-9a52-3d3f0e1a0001"), System.Guid.Empty, System.Guid.Empty);
    }

    /// <summary>The operators of the mask shapes, one for each kind.</summary>
    public static class MaskShapeGuid
    {
        public static readonly OperatorId MaskShapeOperatorID_Rectangle = Shape(1);
        public static readonly OperatorId MaskShapeOperatorID_Circle = Shape(2);
        public static readonly OperatorId MaskShapeOperatorID_Vector = Shape(3);
        public static readonly OperatorId MaskShapeOperatorID_Gradient = Shape(4);
        public static readonly OperatorId MaskShapeOperatorID_Brush = Shape(5);
        public static readonly OperatorId MaskShapeOperatorID_Dropper = Shape(6);
        public static readonly OperatorId MaskShapeOperatorID_MultiPolygon = Shape(7);
        public static readonly OperatorId MaskShapeOperatorID_Text = Shape(8);

        static OperatorId Shape(int kind)
        {
            return new OperatorId(new System.Guid(kind, 0x7c1f, 0x4e8e, 0x9a, 0x52, 0x3d, 0x3f, 0x0e, 0x1a, 0x01, 0x00), System.Guid.Empty, System.Guid.Empty);
        }
    }

    /// <summary>The order the native 3D calls turn about the axes in.</summary>
    public enum RotateOrder { TDROTATEORDER_XYZ }

    /// <summary>The data a mask shape keeps outside its parameters (a dropper's picked area), by id.</summary>
    public interface IStaticSourceHelper
    {
        byte[] GetStaticSource(System.Guid id);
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
