// Stand-in for the host application's services as the timeline (TimelineModel.cs) calls them:
// the message bus between the editor's players and panels, the asset database client, global
// settings and helpers. Plain stand-ins: a message is handed to no subscriber and answered with
// null; the asset database holds nothing; settings keep what they are given.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using X_RTFxWrapperCSLib;

namespace UEIPCS
{
    /// <summary>Passes messages between the editor's players and panels.</summary>
    public class MessageDispatcher
    {
        readonly List<object> _subscribers = new List<object>();

        public IList<object> SubscriberList { get { return _subscribers; } }

        /// <summary>Sends the message to the subscribers and returns the answer; none answers here.</summary>
        public object SendMessageToSubs(object message)
        {
            return null;
        }

        public void PostMessage(object sender, object message) { }

        public bool IsKeyDown(Key key)
        {
            return false;
        }
    }

    public enum eMarkerType { Marker_Mark, Marker_RippleMark }
    public enum XlessInsertOption { NewAudioClip, AudioTrimSet, AudioTrim }
    public enum MediaType { Audio }

    public class MarkChangedForPlayerMessageArgs
    {
        public MarkChangedForPlayerMessageArgs(eMarkerType markerType, string time) { }
    }

    public class CatchPlaceHolderMessageArgs
    {
        public CatchPlaceHolderMessageArgs(ivid asset, bool isFollowingBin = false) { }
    }

    public class ContentImportMessageArgs
    {
        public ContentImportMessageArgs(ivid clip, double inPoint, double outPoint, double duration, bool locked, int position, MTime defaultThumbnailDuration) { }
    }

    public class ChangeMarkInOutChangedFlagMessageArgs
    {
        public ChangeMarkInOutChangedFlagMessageArgs(bool isOn) { }
    }

    public class ClipInsertionMessageArgs
    {
        public ClipInsertionMessageArgs(string guid, double? time, double gap, MediaType mediaType, XlessInsertOption insertOption, bool replace, int position = 0, object maskInsertMode = null) { }
    }

    public class ExternalMediaInsertCompletedMessageArgs
    {
        public GetFirstProjectBinHandler FirstProjHandler { get; set; }
        public bool IsNameHandled { get; set; }
    }

    public class CalculateResolutionMessageArgs
    {
        public CalculateResolutionMessageArgs(int width, int height) { }
    }

    public class TabIndexMessageArgs
    {
        public TabIndexMessageArgs(string tabIndex) { }
    }

    public class FindClipAssetMessageArgs
    {
        public FindClipAssetMessageArgs(string mediaType, int index) { }
    }

    public class FindClipMessageArgs
    {
        public FindClipMessageArgs(string mediaType, int index) { }
    }

    public class GetClipMessageArgs { }

    public class GetIdMessageArgs
    {
        public GetIdMessageArgs(iclip clip) { }
    }

    public class RefreshMessageArgs { }

    /// <summary>Asks the editor to insert an external media file.</summary>
    public class ExternalMediaInsertMessageArgs
    {
        public event Action<object, string> Success;

        public bool IsInsertClip { get; set; }
        public string Id { get; set; }
        public string AssetPath { get; set; }
        public ivid Asset { get; set; }
        public ivid Clip { get; set; }
        public int Position { get; set; }
        public bool IsDisplaySequenceSetting { get; set; }
        public IList<uint> TrackIDs { get; set; }
        public double? Time { get; set; }
        public double Gap { get; set; }
        public bool IsLock { get; set; }
        public bool Locked { get; set; }
        public GetFirstProjectBinHandler FirstProjHandler { get; set; }
        public bool IsCalledByXML { get; set; }
        public bool NeedName { get; set; }
        public string Name { get; set; }
        public double InPoint { get; set; }
        public double OutPoint { get; set; }
        public double Duration { get; set; }
        public XlessInsertOption InsertOption { get; set; }
        public object Sender { get; set; }
    }

    /// <summary>A panel that knows the first project bin.</summary>
    public interface IGetFirstProject
    {
        GetFirstProjectBinHandler firstProjectHandler { get; }
        object proj { get; }
    }

    public static class TimelineHitTest
    {
        public static class TrackIndex
        {
            public const int Invalid = -1;
        }
    }
}

namespace UEIPCS.Service
{
    public interface IKeyDownMessageArgs { }
    public interface ILKeyDownMessageArgs { }

    public class KeyDownMessageArgs : IKeyDownMessageArgs
    {
        public KeyDownMessageArgs(Key key) { }
    }

    public class LKeyDownMessageArgsClass : ILKeyDownMessageArgs
    {
        public LKeyDownMessageArgsClass(int keyCode, IntPtr window) { }
    }
}

namespace EpicEditorComponents
{
    /// <summary>A panel that handles key presses for the whole editor.</summary>
    public class EpicGlobalKeyDownEvent
    {
        public bool KeyDown(object keyDownArgs)
        {
            return false;
        }
    }
}

namespace X_RTFxWrapperCSLib
{
    public interface iclip
    {
        string GetName();
    }

    /// <summary>A time of the wrapper library; it converts to the engine's time.</summary>
    public class MTimeClass
    {
        public static implicit operator MTime(MTimeClass time)
        {
            return MTime.Zero;
        }
    }
}

namespace Braveren.PinnacleServices.Timeline
{
    /// <summary>A track of the timeline the user works on.</summary>
    public class UserTrack
    {
        public uint TrackIndex { get; set; }
        public bool Solo { get; set; }
    }

    public interface IVividTrack
    {
        TrackType TrackType { get; }
        DbFileRecord AssetDBRecord { get; }
    }

    public interface IProject
    {
        ID GetIDByIndex(int index);
        object GetTrack(ID trackId);
    }

    public interface IMediaTypes
    {
        ID ID { get; }
    }

    public static class TimelineInsertCommandHelper
    {
        /// <summary>The clip of the timeline with the id; the stand-in timeline holds none.</summary>
        public static IMediaTypes GetClipModel(ID clipId)
        {
            return null;
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.Common
{
    public static class GlobalConstants
    {
        public const char SEPARATOR_CHAR = '\\';
        public const string SEPARATOR_STRING = "\\";
    }

    public static class GlobalFunction
    {
        public static string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }
    }

    public enum ClipNameSetting { FollowFile, FollowBin }

    public static class MagneticTimeline
    {
        public const string KEY = "MagneticTimeline";
        public const int Vista = 0;
    }

    public struct VideoResolution
    {
        public int Width;
        public int Height;
    }

    /// <summary>The application's settings; they keep what they are given.</summary>
    public static class GlobalSettings
    {
        static readonly Dictionary<string, object> _settings = new Dictionary<string, object>();

        public static ClipNameSetting ClipNameSetting { get; set; }
        public static VideoResolution OutputVideoResolution { get; set; }

        public static void Register(string key, object defaultValue)
        {
            if (!_settings.ContainsKey(key))
                _settings[key] = defaultValue;
        }
    }

    /// <summary>The insert options the user chose last.</summary>
    public class MarkInsertOption
    {
        static readonly MarkInsertOption _instance = new MarkInsertOption();

        public static MarkInsertOption Instance { get { return _instance; } }

        public int InsertOption { get; set; }
    }

    public static class Utility
    {
        public static string ReadRegistryString(string key)
        {
            return null;
        }

        public static string GetFirstMasterBinProjPath()
        {
            return string.Empty;
        }

        public static string ConvertIdToAssetPath(string id)
        {
            return id;
        }
    }

    public static class PathExtensions
    {
        /// <summary>The path with a trailing separator.</summary>
        public static string PadAndEscapePath(this string path)
        {
            return path.EndsWith(GlobalConstants.SEPARATOR_STRING) ? path : path + GlobalConstants.SEPARATOR_STRING;
        }
    }
}

namespace Braveren.PinnacleServices.AssetDb
{
    public static class DbFile
    {
        [Flags]
        public enum FileTypes { None = 0, IsContainer = 1, HasAudio = 2, HasVideo = 4 }
    }

    public class AssetDbChangedEventArgs : EventArgs { }
    public class AssetMessageActivityEventArgs : EventArgs { }

    public class ContainerRecord
    {
        public string mediaPath { get; set; }
    }

    /// <summary>The client of the asset database; the stand-in database is empty.</summary>
    public class AssetDbClientLibMoveNextMethod : IDisposable
    {
        public AssetDbClientLibMoveNextMethod()
        {
            Channel = new EmptyAssetDbQuery();
        }

        public IAssetDbQuery Channel { get; private set; }

        public void Dispose() { }
    }

    /// <summary>Tells the changes of the asset database; the stand-in tells none.</summary>
    public class AssetDbClientLibMessagePropertyChanged : IAssetMessageTransceiver
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<AssetMessageActivityEventArgs> MessageActivity;
    }

    /// <summary>An asset database that holds nothing (the media import's holds what it imports).</summary>
    public class EmptyAssetDbQuery : IAssetDbQuery
    {
        public event EventHandler<AssetDbChangedEventArgs> AssetDbChanged;

        public DbFileRecord[] GetContainerContentsUnFiltered(string path)
        {
            return new DbFileRecord[0];
        }

        public ContainerRecord GetProjectBinContainer(string path)
        {
            return null;
        }

        public DbFileRecord GetFileNoContainerExt(string mediaPath, string name, string type, string a, string b, string c)
        {
            return null;
        }

        public bool FindRecord(DbFileRecordKeyPattern pattern, out Guid guid)
        {
            guid = Guid.Empty;
            return false;
        }

        public virtual IDbObject GetDbObject(Guid guid)
        {
            return null;
        }

        public IDbObject GetDbObject(uint id)
        {
            return null;
        }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>The engine's runtime: rendering in the background and recompiling the sequence.</summary>
    public interface IRuntime
    {
        void PauseBR(bool pause);
        void Recompile();
        /// <summary>Above 0 when the engine reports the slices that still need rendering.</summary>
        int RenderYellow { get; }
        bool FloatingPreviewThumbnail { get; }
    }

    /// <summary>A source whose effects make a mask.</summary>
    public interface IEffectSource
    {
        Braveren.NGStudio.MaskType MaskType { get; }
        IEffect GetSourceEffect();
        IMaskPanelSource GetMaskPanel(uint index);
        IEffectCollection Effects { get; }
        IEffectCollection MaskBackgroundEffects { get; }
        /// <summary>0: the mask takes a function, 1: a filter (the same for the matte with MatFunctionType).</summary>
        uint FunctionType { get; }
        uint MatFunctionType { get; }
        IEffect GetMaskFunction();
        IEffect GetMaskFilter();
        IEffect GetMaskMatFunction();
        IEffect GetBgMaskFilter();
    }

    public interface IMaskPanelSource
    {
        ID ObjectId { get; }
        /// <summary>The clip the panel plays: its record and its marks.</summary>
        IBaseClip GetClip();
    }

    public interface IQueryInterface
    {
        T As<T>() where T : class;
    }

    public interface ICorrections
    {
        IClipboardObject CorrectionsClipboard { get; }
        bool IsAssigned { get; }
    }

    public interface IColors
    {
        IClipboardObject ColorsClipboard { get; }
        bool IsAssigned { get; }
        bool IsDefault { get; }
    }

    /// <summary>A frozen stretch of a clip.</summary>
    public struct TimeFreezeItem
    {
        public double Start;
        public double Duration;
    }

    [Flags]
    public enum ThumbnailRequestOptions { None = 0, WaitForMediaRecorder = 1, TileNumbering = 2, Scaled = 4, Display = 8, Full = 16, IgnoreCache = 32, WaveDiskClear = 64, LowLatency = 128 }

    /// <summary>How a grabbed frame fills the size asked for.</summary>
    public enum GrabOptions { Fit, Fill }

    /// <summary>What frame of a sequence to render.</summary>
    public class ImageParameters
    {
        public uint TrackIndex { get; set; }
        public uint ClipIndex { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public GrabOptions GrabOptions { get; set; }
        public bool DontKeepAspect { get; set; }
        public MTime Position { get; set; }
        public bool IgnoreTrackEffect { get; set; }
    }
}

namespace Braveren.AppFramework
{
    public enum CacheRequestState { Pending, Loaded, Failed }

    /// <summary>A request for an image; the stand-in renders none, so no request is loaded.</summary>
    public interface ICacheRequest
    {
        CacheRequestState State { get; }
    }

    /// <summary>A thumbnail filled once its image is rendered.</summary>
    public class DelayLoadedMrThumbnail
    {
        public System.Windows.Media.Imaging.BitmapSource BitmapSource { get; set; }
    }

    /// <summary>A frame grabbed at full size; filled once the image is rendered.</summary>
    public class GrabImage : DelayLoadedMrThumbnail
    {
        public System.Windows.Media.Imaging.BitmapSource _bitmapSource;
    }

    /// <summary>Reports errors to the user.</summary>
    public interface IErrorHandler
    {
        void ReportModalError(System.Windows.Window owner, string context, string text, string caption);
        void ReportWarning(string context, string text, string caption);
    }

    /// <summary>The application's main window and desktop services.</summary>
    public interface IDesktop
    {
        /// <summary>Keeps the user from the application while a modal tool runs.</summary>
        void DisableStudio();
        void EnableStudio();
    }

    public interface IFolderSettingsInspectorControlPanelModel
    {
        string DefaultDocumentsFolder { get; }
    }

    public enum SystemTagsClass { ProjectBin }

    public class MediaImportJobSummary
    {
        public int TotalFileCount { get; set; }
        public bool KeepLatestImportCollection { get; set; }
        public bool AddToLatestImportCollection { get; set; }
        public bool NewLatestImportCollection { get; set; }
        public SystemTagsClass SystemTagsClassType { get; set; }
    }

    public class MediaImportFileMetaData
    {
        public long FileSize { get; set; }
    }

    public class MediaImportFilePostMetaData
    {
        public IList<string> Tags { get; } = new List<string>();
        public IList<string> Collections { get; set; }
        public SystemTagsClass SystemTagsClassType { get; set; }
    }

    public class MediaImportException : Exception { }

    /// <summary>Imports media files into the asset database.</summary>
    public interface IMediaImportAccess
    {
        void BeginJob(MediaImportJobSummary summary);
        void PrepareFileImport(string path, object options);
        void ReportProgress(long progress);
        DbFileRecord ImportFile(MediaImportFilePostMetaData metaData);
        void EndJob(bool cancelled, object result, bool showSummary);
    }

    /// <summary>Turns a multi-camera recording into a multi-camera project.</summary>
    public class MultiCameraConversion
    {
        public void CreateMultiCamera(string fileName, bool open, string name) { }
    }
}

namespace Braveren.NGStudio
{
    public enum MaskType { Object, None, Shape, Panel }
}

namespace Braveren.NGStudio.JohanssonTools
{
    /// <summary>Reads the asset type registry.</summary>
    public static class AssetDbHelper
    {
        public static IAssetTypeRegistryInfo AssetTypeRegistry
        {
            get { return new AssetTypeRegistryInfo(); }
        }

        /// <summary>The id of the asset type with the name; 0 without a registry.</summary>
        public static uint GetTypeId(string name)
        {
            IAssetTypeRegistry registry = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            return registry == null ? 0 : (uint)registry.GetTypeIdByName(name);
        }

        /// <summary>The ids of the dissolve transitions the menus offer first; the stand-in has none.</summary>
        public static IList<uint> GetStandardDissolveTransitions()
        {
            return new List<uint>();
        }

        /// <summary>The ids of the best-rated transitions; the stand-in has none.</summary>
        public static IList<uint> GetTopRatedTransitions()
        {
            return new List<uint>();
        }
    }

    public interface IAssetTypeRegistryInfo
    {
        bool IsFxAsset(int assetType);
        bool IsProjectAsset(int assetType);
    }

    /// <summary>Tells the kinds of asset types by their names in the registry.</summary>
    public class AssetTypeRegistryInfo : IAssetTypeRegistryInfo
    {
        public bool IsFxAsset(int assetType)
        {
            return NameOf(assetType).EndsWith("Fx", StringComparison.Ordinal);
        }

        public bool IsProjectAsset(int assetType)
        {
            return NameOf(assetType).EndsWith("Project", StringComparison.Ordinal);
        }

        static string NameOf(int assetType)
        {
            IAssetTypeRegistry registry = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            return (registry == null ? null : registry.GetTypeNameById(assetType)) ?? string.Empty;
        }
    }

    public static class EffectGuidParameterIDs
    {
        public const int MaskPanelPropertyID = 1;
        public const int MaskParameterID_NameID = 2;

        // A mask shape's place (percent of the preview, Y up), its edge and its drawing.
        public const int MaskParameterID_PositionXID = 10;
        public const int MaskParameterID_PositionYID = 11;
        public const int MaskParameterID_SizeXID = 12;
        public const int MaskParameterID_SizeYID = 13;
        public const int MaskParameterID_RotateID = 14;
        public const int MaskParameterID_FeatherID = 15;
        public const int MaskParameterID_PathID = 16;
        public const int MaskParameterID_CompleteID = 17;
        public const int MaskParameterID_ToleranceID = 18;
        public const int MaskParameterID_SizeID = 19;
        public const int MaskParameterID_ViewWidthID = 20;
        public const int MaskParameterID_ViewHeightID = 21;
        public const int MaskParameterID_IsInvertMaskEnableID = 22;
    }
}
