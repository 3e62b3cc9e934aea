// Stand-in for the host application's services as the timeline media editor, the movie-editor
// tab and the morphing-transition and match-colour editors call them: the editor model and view
// bases, the pan-and-zoom and bottom-bar models, video source information. Plain stand-ins with
// only the members these callers use.
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.JohanssonTools
{
    using Braveren.AppFramework.WPF;

    /// <summary>The view of an editor model.</summary>
    public abstract class EditorView : View
    {
        public MVCInfo MVCInfo { get; private set; }

        public override void Initialize(MVCInfo info)
        {
            MVCInfo = info;
            base.Initialize(info);
        }
    }

    /// <summary>Conversions of the values that effect properties save.</summary>
    public static class ConvertHelper
    {
        /// <summary>The bytes as upper-case hex digits, two to a byte.</summary>
        public static string ByteArrayToHexString(byte[] bytes)
        {
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}

namespace Braveren.NGStudio.Api
{
    /// <summary>The host's media library beside the movie editor, and its view.</summary>
    public interface IRichLibraryModel : Braveren.AppFramework.WPF.IModel { }

    public interface IRichLibraryView : Braveren.AppFramework.WPF.IView { }

    public enum PanZoomStates { VideoFitToFrame }

    /// <summary>The viewers of the player bar: the effect preview (iop) and the video scopes (sy).</summary>
    [Flags]
    public enum PlayerBarViewModes { None = 0, iopView = 1, syView = 2 }

    /// <summary>Pan and zoom of a preview.</summary>
    public interface IPanZoomModel : Braveren.AppFramework.WPF.IModel
    {
        PanZoomStates PanZoomState { get; set; }
        IPanAndZoomCalculator PnZCal { get; }
        Size OriginalContentSize { get; set; }
    }

    /// <summary>Fits the content of a preview into its canvas.</summary>
    public interface IPanAndZoomCalculator
    {
        Thickness FitMargin { get; set; }
        ZoomModes ZoomMode { get; set; }
    }

    [Flags]
    public enum EditorBottomBarElements { None = 0, PanZoomTB = 1, PanZoomSlider = 2 }

    /// <summary>The bar under an editor's preview.</summary>
    public interface IEditorBottomBarModel : Braveren.AppFramework.WPF.IModel
    {
        IPanZoomModel PanZoomModel { get; set; }
        EditorBottomBarElements Elements { get; set; }
        void Initialize(Braveren.AppFramework.WPF.IModel editorModel);
    }

    /// <summary>The host's bottom bar: the pan-and-zoom model and elements it is given, and the editor it serves.</summary>
    public class EditorBottomBarModel : Braveren.AppFramework.WPF.Model, IEditorBottomBarModel
    {
        public IPanZoomModel PanZoomModel { get; set; }
        public EditorBottomBarElements Elements { get; set; }

        /// <summary>The editor model the bar was initialized for.</summary>
        public Braveren.AppFramework.WPF.IModel EditorModel { get; private set; }

        public void Initialize(Braveren.AppFramework.WPF.IModel editorModel)
        {
            EditorModel = editorModel;
        }
    }

    /// <summary>Builds the host's view of a bottom bar, an empty strip, for any hint.</summary>
    public class EditorBottomBarViewFactory : Braveren.AppFramework.WPF.IViewFactory
    {
        public Braveren.AppFramework.WPF.IView Create(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            return new EditorBottomBarView();
        }

        public Braveren.AppFramework.WPF.MvRanking GetRanking(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            return model is IEditorBottomBarModel ? Braveren.AppFramework.WPF.MvRanking.Normal : Braveren.AppFramework.WPF.MvRanking.None;
        }

        /// <summary>The bottom bar's view: an empty strip (the host's skin stand-in shows nothing).</summary>
        class EditorBottomBarView : Braveren.AppFramework.WPF.View
        {
            readonly FrameworkElement _element = new System.Windows.Controls.Border();

            public override string ViewName { get { return "EditorBottomBarView"; } }

            public override FrameworkElement UIElement { get { return _element; } }
        }
    }

    /// <summary>The host's rich library, the movie editor tab's library pane: it keeps nothing of its own.</summary>
    public class RichLibraryModel : Braveren.AppFramework.WPF.Model, IRichLibraryModel { }

    /// <summary>Builds the host's view of the rich library, an empty pane that floats and docks, for any hint.</summary>
    public class RichLibraryViewFactory : Braveren.AppFramework.WPF.IViewFactory
    {
        public Braveren.AppFramework.WPF.IView Create(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            return new RichLibraryView();
        }

        public Braveren.AppFramework.WPF.MvRanking GetRanking(Braveren.AppFramework.WPF.IModel model, Braveren.AppFramework.WPF.MvViewHint hint)
        {
            return model is IRichLibraryModel ? Braveren.AppFramework.WPF.MvRanking.Normal : Braveren.AppFramework.WPF.MvRanking.None;
        }

        /// <summary>The library's view: an empty pane (the host's skin stand-in shows nothing).</summary>
        class RichLibraryView : Braveren.AppFramework.WPF.View, IRichLibraryView
        {
            readonly FrameworkElement _element = new System.Windows.Controls.Border();

            public override string ViewName { get { return "RichLibraryView"; } }

            public override FrameworkElement UIElement { get { return _element; } }
        }
    }

    /// <summary>A keyframe of another track's parameter, as a keyframe strip marks it.</summary>
    public class MediaEditorKeyframeParameter
    {
        public IOperatorProperty IEP { get; set; }
        public uint TrackIndex { get; set; }
        public MTime Duration { get; set; }
        public MTime RecIn { get; set; }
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

    /// <summary>The morphing-transition editor as its point canvases reach it.</summary>
    public interface IMorphingTransitionEditorModel : Braveren.AppFramework.WPF.IModel
    {
        void OnAdjustPointListChanged(List<Point> adjustPointList, string canvasName);
    }

}

namespace Braveren.PinnacleServices
{
    public enum InterlacedType { Progressive }

}

namespace Braveren.AppFramework
{
    /// <summary>Times a block of work for the debug log; the stand-in measures nothing.</summary>
    public class GBMess : IDisposable
    {
        public GBMess(string user, string text) { }

        public GBMess(uint user, uint area, string text) { }

        public void Dispose() { }
    }
}

namespace Braveren.AppFramework.Utilities { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.WPF.Commands { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.WPF.Native { public class MediaEditorPlaceholder { } }
namespace AppFramework.WPF.Windows.Layout { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.Components.Utilities { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Metadata { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents.DynamicFxWindows { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.EventManagement { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.Layout { public class MediaEditorPlaceholder { } }
namespace Braveren.X_ClipEditorComponents { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Msg.Common { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Msg.AssetWatcher { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Client { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Assets { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.ProjectServices { public class MediaEditorPlaceholder { } }

namespace Braveren.PinnacleServices
{
    public static class ObjectSnapshotExtensions
    {
        /// <summary>The snapshot seen as T; null when it is no T.</summary>
        public static T As<T>(this IObjectSnapshot snapshot) where T : class
        {
            return snapshot as T;
        }
    }
}

namespace Braveren.NGStudio.Editor.EditorControls { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.MessageInfo { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.PinnacleServicesUtil { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.PinnacleServicesUtil.ThreadingTool { public class MediaEditorPlaceholder { } }

namespace Braveren.AppFramework.Errors { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.ApplicationServices { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.TimelineComponents.TimelineNoteEditor { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.UndoRedoCommand { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.ErrorManager { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Extensions { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Log { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.General.Util { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.UxpPlatform.Interface { public class MediaEditorPlaceholder { } }

namespace Braveren.PinnacleServices.Commands.Systems { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.Commands { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.CommandSupport { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.CommandSupport.Commands { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.PersistentSettings { public class MediaEditorPlaceholder { } }
namespace BraverenDNA.Interop.Util { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.WindowsUtilities { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.JohanssonTools.AssetDb { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.EditorV2 { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.EditorV2.Commands { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Source { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.PinnacleClassFactories { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.AssetDb.UEIPCS { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.MediaEditorUtils { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Objects { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.AppCommon { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.Packages.Language { public class MediaEditorPlaceholder { } }
namespace UserInterfaceLayout { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.Tools.Impl { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.Windows { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.Api.UMD { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.Api.LocTool { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.ClipFunctions { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.CommandHelpers { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Format { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Frame { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Markers { public class MediaEditorPlaceholder { } }
namespace Braveren.PinnacleServices.Commands.Utility { public class MediaEditorPlaceholder { } }
namespace Braveren.PluginManager { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.UserControls { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.UserControls.Behaviors { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.JohanssonTools.ControlTools { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.EditorComponents.Util.KeyFunction { public class MediaEditorPlaceholder { } }
namespace Braveren.AppFramework.WPF.MVVM { public class MediaEditorPlaceholder { } }

namespace Braveren.PinnacleServices
{
    using System.Collections.Generic;
    using System.Windows;
    using Braveren.PinnacleServices.Commands;

    /// <summary>The conditions an effect's editor description is read under.</summary>
    public class ConditionEnvironment
    {
        public StereoscopicType Stereoscopic { get; set; }
    }

    /// <summary>A keyframe of a clip's variable speed: its timeline position and the speed there.</summary>
    public interface ISpeedKeyframe
    {
        double TLPos { get; set; }
        double Speed { get; set; }
    }

    /// <summary>A preset of an operator.</summary>
    public interface IOperatorPreset
    {
        int PresetID { get; }
        string PresetName { get; }
        /// <summary>The preset's value of a parameter, as stored.</summary>
        string GetParameterValue(int parameterId);
    }

    /// <summary>The effect categories of a source, as masks of SourceCategories.</summary>
    public static class Categories
    {
        public const SourceCategories VideoType = SourceCategories.Video;
    }

    public enum SequenceLockFlags { None }

    /// <summary>A rectangle by its four edges.</summary>
    public struct MRect
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    /// <summary>The effect service's descriptions of operator types.</summary>
    public interface IOperatorBaseManager
    {
        IOperatorTypeDescription GetOperatorTypeDescription(OperatorId id);
    }

    /// <summary>What an operator type is: its name, description and help topic.</summary>
    public interface IOperatorTypeDescription
    {
        string name { get; }
        string description { get; }
        string ExternalHelp { get; }
    }

    /// <summary>The default properties (formatter, corrections) the engine gives new clips.</summary>
    public interface IEffectPropertyHelper
    {
        IOperatorProperty GetDefaultFormat();
        List<IOperatorProperty> GetDefaultCorrections(int assetType);
    }

    public interface IDeveloperTools
    {
        bool Developermode { get; }
    }

    /// <summary>Changes the keyframes of a clip's pan-and-zoom formatter.</summary>
    public interface IFormatterInterpolationCommand : ICommand
    {
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool Simulate { get; set; }
        MTime EffectDuration { get; set; }
        void SetActions(OperatorInterpolationAction[] actions);
    }

    /// <summary>Replaces a clip's pan-and-zoom formatter property.</summary>
    public interface IFormatterPropertySetCommand : ICommand
    {
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool Simulate { get; set; }
        MTime EffectDuration { get; set; }
        void SetNewProp(IOperatorProperty property);
    }

    /// <summary>Applies a preset to a clip's pan-and-zoom formatter.</summary>
    public interface IFormatterPropertyPresetCommand : ICommand
    {
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool Simulate { get; set; }
        MTime EffectDuration { get; set; }
        void SetPresetName(string presetName);
    }

    /// <summary>Applies a preset to a source's adjustments (property override).</summary>
    public interface IAdjustmentsEffectPropertyPresetCommand : IEffectPropertyPresetCommand
    {
        ID SourceId { get; set; }
    }
}

namespace Braveren.PinnacleServices.Commands.Sequence
{
    using Braveren.PinnacleServices.Commands;

    /// <summary>Sets a transition at a clip's start or end.</summary>
    public interface ISequenceSetTransitionCommand : ICommand
    {
        Guid EngGuid { get; set; }
        Guid FxGuid { get; set; }
        Guid UiGuid { get; set; }
        int PresetID { get; set; }
        uint ObjectIndex { get; set; }
        uint TrackIndex { get; set; }
        TransitionType Type { get; set; }
        MTime DefaultDuration { get; set; }
        bool Simulate { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
    }

    public enum KeyframeSetAction { Add, Modify, Remove }

    /// <summary>Adds, changes or removes a speed keyframe.</summary>
    public class SpeedSetCommandKeyframeSet : SpeedSetCommandBase
    {
        public KeyframeSetAction action;
        public ISpeedKeyframe Key;
        public ISpeedKeyframe ModifyKey;
    }

    /// <summary>Brings the speed keyframes back to one at the clip's start, at normal speed.</summary>
    public class SpeedSetCommandSpeedResetKeyframe : SpeedSetCommandBase { }

    /// <summary>Sets the clip back to its normal speed.</summary>
    public class SpeedSetCommandSpeedReset : SpeedSetCommandBase { }

    public class SpeedSetCommandSpeedOptionsSet : SpeedSetCommandBase
    {
        public SpeedOption value;
    }

    public enum SpeedBoolSetType { Reverse }

    public class SpeedSetCommandBoolSet : SpeedSetCommandBase
    {
        public SpeedBoolSetType Type;
        public bool value;
    }
}

namespace Braveren.PinnacleServices.AssetDb
{
    /// <summary>The kinds of effect an effect record is, as flags.</summary>
    [Flags]
    public enum DbEffectTypeFlags { None = 0, eVideoEffect = 1, eVideoAndAudioEffect = 2, eMasterEffect = 4, eSourceEffect = 8, Allowed = 16 }
}

namespace Braveren.AppFramework
{
    public enum CacheItemCreationHints { kNoHint }

    /// <summary>Receives what a cache request has read.</summary>
    public interface ICacheDataTarget
    {
        CacheItemCreationHints CreationHints { get; }
        bool NotifyNewRequest(ICacheRequest request);
        bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc);
        bool Create(ICacheRequest request, byte[] buffer, object bufferDesc);
    }
}

namespace Braveren.AppFramework.WPF
{
    using System.Collections.Generic;
    using Braveren.PinnacleServices;

    public delegate void PropertyCreatedHandler(object sender, PropertyCreatedArgs e);
    public delegate void PropertySettedHandler(object sender, PropertySettedArgs e);
    public delegate void PropertyQueriedHander(object sender, PropertyQueriedArgs e);

    /// <summary>A value property is being created for a control of an effect's editor description.</summary>
    public class PropertyCreatedArgs : EventArgs
    {
        public bool Handled { get; set; }
        public IOperatorEditorControlDescription ControlDescription { get; set; }
        public int ControlID { get; set; }
        public IOperatorProperty OperatorProperties { get; set; }
        /// <summary>The value property made for the control; the bag makes its own when none is set.</summary>
        public Braveren.AppFramework.ValuePropertyBase ValueProperty { get; set; }
    }

    /// <summary>A value property is being filled from the operator property.</summary>
    public class PropertySettedArgs : EventArgs
    {
        public bool Handled { get; set; }
        public IOperatorEditorControlDescription ControlDescription { get; set; }
        public IOperatorProperty OperatorProperties { get; set; }
        public MTime Position { get; set; }
        public Braveren.AppFramework.ValuePropertyBase ValueProperty { get; set; }
    }

    /// <summary>The parameter values of a value property are asked for.</summary>
    public class PropertyQueriedArgs : EventArgs
    {
        public bool Handled { get; set; }
        public Braveren.AppFramework.ValuePropertyBase ValueProperty { get; set; }
        public List<ParameterValue> ValuesList { get; set; }
    }
}
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.Commands { public class MediaEditorPlaceholder { } }

namespace Braveren.AppFramework
{
    /// <summary>The samples a waveform request read.</summary>
    public class WavCacheResult
    {
        public WavSamples _ws = new WavSamples();
        /// <summary>The first sample asked for.</summary>
        public int _FirstRequested;
    }

    /// <summary>Samples of each channel from sample First on, 8-bit centred on 128.</summary>
    public class WavSamples
    {
        readonly System.Collections.Generic.List<byte[]> _samples = new System.Collections.Generic.List<byte[]>();

        public byte Channels { get { return (byte)_samples.Count; } }
        public int First { get; set; }
        public int Count { get; set; }

        public byte[] GetSamples(int channel)
        {
            return _samples[channel];
        }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>A wave file read as a stream.</summary>
    public class WaveStream : System.IO.FileStream
    {
        public WaveStream(string path) : base(path, System.IO.FileMode.Open, System.IO.FileAccess.Read) { }
    }

    /// <summary>The wave data of a stream, at the given number of points a second.</summary>
    public class WaveData : IWaveData
    {
        public WaveData(WaveStream stream, int pointsPerSecond) { }
    }
}

namespace Braveren.NGStudio.EditorComponents.Common
{
    using System.Collections.Generic;
    using Braveren.PinnacleServices;

    /// <summary>
    /// The effect lists of the clip an editor works on (set through the four fields) and the edits
    /// on them. The stand-in finds the clip's own effects on its track, and its corrections,
    /// property overrides and colour effects on the engine stand-in's clip; an add that is
    /// committed puts a new effect of the operator there and tells the sequence's document, an
    /// uncommitted one (a preview) keeps nothing.
    /// </summary>
    public partial class EffectsOperationsHandler
    {
        public ISequence _ParentSequence;
        public ITrack _ParentTrack;
        public ISource _Source;
        public IBaseClip _iClip;

        /// <summary>Whether the clip's effects are switched on.</summary>
        public bool EffectsActive { get; set; }

        /// <summary>The clip's own effects; null while no clip is set.</summary>
        public IEffectCollection Effects
        {
            get
            {
                if (_ParentTrack == null || _iClip == null)
                    return null;
                for (uint clipIndex = 0; clipIndex < _ParentTrack.GetClipCount(); clipIndex++)
                {
                    if (_ParentTrack.GetClip(clipIndex) == _iClip)
                        return _ParentTrack.GetClipEffects(clipIndex);
                }
                return null;
            }
        }

        /// <summary>The engine's clip the editor edits: the clip set, else the source's (the mask editor sets no clip).</summary>
        EngineClip Clip
        {
            get { return (_iClip ?? (_Source == null ? null : _Source.As<IBaseClip>())) as EngineClip; }
        }

        public IEffectCollection Corrections { get { return Clip == null ? null : Clip.Corrections; } }
        public IEffectCollection PropertyOverrides { get { return Clip == null ? null : Clip.PropertyOverrides; } }
        public IEffectCollection Colors { get { return Clip == null ? null : Clip.Colors; } }

        public int GetIndex_Correction(SourceCategories category, OperatorId id)
        {
            return GetIndex(Corrections, category, id);
        }

        public int GetIndex_PropertyOverrides(SourceCategories category, OperatorId id)
        {
            return GetIndex(PropertyOverrides, category, id);
        }

        public int GetIndex_Colors(SourceCategories category, OperatorId id)
        {
            return GetIndex(Colors, category, id);
        }

        /// <summary>
        /// Adds an effect of the operator last to the clip's own effects. The preset is not
        /// applied: a new effect holds its operator's defaults, which the one preset the engine
        /// stand-in describes ("Default") holds too.
        /// </summary>
        public void Add_Effect(OperatorId id, int presetId, bool commit)
        {
            EngineTrack track = _ParentTrack as EngineTrack;
            Add(Clip == null ? null : Clip.Effects, int.MaxValue, id, track == null ? SourceCategories.Video : track.SourceCategories, commit, null);
        }

        /// <summary>Adds an effect of the operator last to the clip's own effects, as a source effect.</summary>
        public void Add_SourceEffect(OperatorId id, int presetId, bool commit)
        {
            Add(Clip == null ? null : Clip.Effects, int.MaxValue, id, SourceCategories.Source, commit, null);
        }

        /// <summary>Adds the effects of the effect list stored under the record: none, as the stand-in database stores no effect lists.</summary>
        public void Add_EffectList(Guid effectListGuid, bool commit) { }

        /// <summary>Adds a correction of the operator at the index, with the actions applied to it.</summary>
        public void Add_Correction(OperatorId id, int index, int presetId, bool commit, OperatorInterpolationAction[] actions)
        {
            Add(Clip == null ? null : Clip.Corrections, index, id, SourceCategories.Video, commit, actions);
        }

        /// <summary>Adds a property override of the operator at the index.</summary>
        public void Add_PropertyOverrides(OperatorId id, int index, int presetId)
        {
            Add(Clip == null ? null : Clip.PropertyOverrides, index, id, SourceCategories.Video, true, null);
        }

        /// <summary>Adds a colour effect of the operator at the index, with the actions applied to it.</summary>
        public void Add_Color(OperatorId id, int index, int presetId, bool commit, OperatorInterpolationAction[] actions)
        {
            Add(Clip == null ? null : Clip.Colors, index, id, SourceCategories.Video, commit, actions);
        }

        /// <summary>Switches the engine's effect on or off; a change is told to the sequence's document when asked to.</summary>
        public void Activate_AnyEffect(SourceCategories category, IEffect effect, bool activate, bool notifyChange)
        {
            EngineEffect switched = effect as EngineEffect;
            if (switched == null || switched.IsActive == activate)
                return;
            switched.IsActive = activate;
            if (notifyChange)
                TellChange();
        }

        /// <summary>
        /// A committed add: a new effect of the operator, with the actions applied, goes to the
        /// list at the index (last past its end), and the sequence's document tells the change.
        /// </summary>
        void Add(EngineEffectCollection effects, int index, OperatorId id, SourceCategories categories, bool commit, OperatorInterpolationAction[] actions)
        {
            if (!commit || effects == null)
                return;
            EngineEffect effect = EngineEffectManager.NewEffect(id, categories);
            if (actions != null && actions.Length > 0)
                effect.Take(new EngineOperatorPropertyHelper().ModifyOperator(effect, actions, MTime.Zero));
            effects.Insert(Math.Max(0, Math.Min(index, effects.Count)), effect);
            TellChange();
        }

        /// <summary>Tells the sequence's document that the clip changed.</summary>
        void TellChange()
        {
            EngineSequence sequence = _ParentSequence as EngineSequence;
            if (sequence != null && sequence.Document != null)
                sequence.Document.RaiseSequenceChanged(ObjectChangeType.Modified, false);
        }

        /// <summary>The position of the first effect with the operator in the category; -1 for none.</summary>
        static int GetIndex(IEffectCollection effects, SourceCategories category, OperatorId id)
        {
            if (effects == null)
                return -1;
            for (int i = 0; i < effects.Count; i++)
            {
                IOperatorProperty property = effects[i].GetProperty(category);
                if (property != null && property.ID == id)
                    return i;
            }
            return -1;
        }
    }
}
namespace Braveren.AppFramework.WPF.Animation { public class MediaEditorPlaceholder { } }
namespace Braveren.NGStudio.BiosHost { public class MediaEditorPlaceholder { } }

namespace Braveren.NGStudio.Api
{
    /// <summary>A clip editor's work area that takes a clip's property changes from a picture-in-picture frame.</summary>
    public interface IClipEditorAVModel
    {
        void OnClipPropertyChanged(uint trackIndex, uint clipIndex, Braveren.PinnacleServices.OperatorInterpolationAction[] actions, bool commit);
    }
}
