// Stand-in for the host application's editor API: players, transports, documents and the asset
// type registry, as the editor components call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.PinnacleServices
{
    /// <summary>The engine's player of a loaded document or clip.</summary>
    public enum PlayerStates { PS_Stopped, PS_Paused, PS_Playing, Record, TimelinePlaying, Cue }

    public class PlayerOptions
    {
        public double FrameRate { get; set; }
    }

    public interface IPlayer : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>Opens the effect's own editor over the owner window; the property it ends with, null when cancelled.</summary>
        IOperatorProperty EditModal(ID effectId, OperatorId propertyId, IntPtr owner);
        UEIPCS.MessageDispatcher MessageDispatcher { get; }
        PlayerStates State { get; }
        PlayerOptions Options { get; }
        object FromJohanssonType(double frameRate);
        void OpenSequence(X_RTFxWrapperCSLib.ivid sequence);
        MTime Start { get; set; }
        MTime End { get; set; }
        MTime Position { get; set; }
        MTime FrameLength { get; }
        Size VideoSize { get; }
        bool HasVideo { get; }
        bool HasAudio { get; }
        bool IsPlaying { get; }
        bool Mute { get; set; }
        void Play();
        void Pause();
        void Seek(MTime position, bool exact = false);
        /// <summary>Renders the current frame again.</summary>
        void Refresh(bool force);
        IEnumerable<SliceInfo> GetSliceInfo(MTime start, MTime end);
        eSeekMonitor SeekMonitor { get; set; }
        eSimulateMode SimulateMode { get; set; }
        float[] Peaks { get; }
        uint JobID { get; }
        PlaybackDisplayMode Playback_DisplayMode { get; set; }
        /// <summary>Time shown beyond the ends of a trimmed clip (the trim monitors' overhang).</summary>
        MTime FakeOverhang { get; set; }
        /// <summary>Solos the objects from the first to the last id (InvalidId: none).</summary>
        void SetSolo(ID firstId, ID lastId, Braveren.NGStudio.Api.SoloContextMode context, bool refresh);
    }

    public interface ICategories { SourceCategories Categories { get; } }
    public interface IMediaObject { string TargetPath { get; } }
    public interface IMediaExtern
    {
        IMediaObject GetMediaObject(SourceCategories category);
        uint TrackIndex { get; }
        string TrackName { get; }
    }
    public interface ISource : IWavform
    {
        ID ObjectId { get; }
        double Volume { get; }
        T As<T>() where T : class;
        bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info);
        /// <summary>The audio format of the source at the position; false when it has no audio.</summary>
        bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info);
    }
}

namespace Braveren.PinnacleServices.AssetDb
{
    [Flags]
    public enum AssetTypeOptions { None = 0, AssetTypePlayable = 1, AssetTypeLoadable = 2 }

    public class DbRecord
    {
        public uint Id { get; set; }
        public DbRecordStatusFlags StatusFlags { get; set; }
        public MTime Duration { get; set; }
        public Guid Guid { get; set; }
        public int AssetType { get; set; }
        public string DisplayName { get; set; }
        public string PurchasedID { get; set; }
        public string Comment { get; set; }
        public DateTime ModificationTime { get; set; }
    }

    public class DbSubRecord : DbRecord
    {
        public DbRecord SuperRecord { get; set; }
        public Guid SuperRecordId { get; set; }
        public int[] SubIdPath { get; set; }
    }

    public class DbFxRecord : DbRecord
    {
        public Guid EngineGuid { get; set; }
        public Guid EffectGuid { get; set; }
        public Guid UIGuid { get; set; }
    }

    public interface IDbObject { DbRecord Record { get; } }
}

namespace Braveren.NGStudio.Api
{
    public interface IBasePlayerModel : IModel
    {
        /// <summary>Plays the whole clip, not only between its in and out points.</summary>
        bool IgnoreClipInOut { get; set; }
        IPlayer Player { get; }
        IBaseClip Clip { get; }
        MTime Position { get; set; }
        MTime StartPos { get; set; }
        MTime EndPos { get; set; }
        MTime FrameLength { get; }
        Size OriginalSize { get; }
        PlaybackDisplayMode PlaybackDisplayMode { get; set; }
        PlaybackQuality PlaybackQualityMode { get; set; }
        bool ForceCPUDisplay { get; set; }
        bool ForceRescaleForPreview { get; set; }
        bool IgnoreFirstMenu { get; set; }
        bool IsPlayable { get; set; }
        bool IsPlaying { get; }
        bool Mute { get; set; }
        bool IsAssetLoaded { get; }
        bool IsFullScreen { get; set; }
        bool IsVideo { get; }
        bool HasAudio { get; }
        bool VideoMode { get; set; }
        bool EnableDoubleClick { get; set; }
        IntPtr hWnd { get; }
        IntPtr SyncMasterHWnd { set; }
        void Play();
        void Suspend();
        void SuspendClose();
        void Resume();
        void Unload();
        void SetClip(IBaseClip clip);
        void SetClip(IBaseClip clip, MTime initialPosition);
        void SetClip(ITrack track, IBaseClip clip, bool entireTrack);
        void SetClip(ITrack track, IBaseClip clip, MTime initialPosition, bool entireTrack);
        void SetFile(string fileName);
        void SetDocument(IDocument document, object customPlayerInfo);
        void SetDocument(IDocument document, IBaseClip clip, MTime initialPosition, object customPlayerInfo);
        void SetEWPInput(IObjectSnapshot ewp, IBaseClip clip);
        void SetEWPInput(IObjectSnapshot ewp, IBaseClip clip, MTime initialPosition);
    }

    public interface ITransportModel : IModel
    {
        /// <summary>Seeks to the time it is given (seconds, as a string, int or double).</summary>
        System.Windows.Input.ICommand SeekCommand { get; }
        IPlayer Player { get; }
        MTime Position { get; set; }
        MTime FrameLength { get; }
        MTime MarkIn { get; set; }
        MTime MarkOut { get; set; }
        bool MarkInState { get; set; }
        bool MarkOutState { get; set; }
        MTime Range_Start { get; set; }
        MTime Range_End { get; set; }
        PlaybackDisplayMode PlaybackDisplayMode { get; }
        bool EnableMarkInOut { get; set; }
        bool IsPlayable { get; set; }
        bool IsAudioScrubbing { get; set; }
        bool IsScrubbing { get; set; }
        bool IsPlayerAtStartPos { get; }
        bool IsPlayerAtEndPos { get; }
        void SetPlayer(IPlayer player, bool playable);
        void SetPlayer(IPlayer player, bool playable, MTime initialPosition);
        void Seek(MTime position, int seekId, bool firstSeek);
        double JogShuttleSpeed { get; }
        bool IsTrimMode { get; set; }
        bool IsNeedMarkDuration { get; set; }
        int LoopState { get; set; }
        MTime WantSeekPosition { get; }
        VideoFormat VideoFormat { get; set; }
        ExecuteJumpDelegate OnExecuteJump { set; }
        event TransPortGetStartEndEventHandler GetStartEnd;
    }

    public interface IDocument
    {
        bool IsValid { get; }
        uint DocumentId { get; }
        ID RootObjectId { get; }

        /// <summary>The version of the document's content; each change counts it up.</summary>
        uint DocumentVersion { get; }

        /// <summary>One round of changes of the document.</summary>
        event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        IObjectSnapshot GetObject(ID objectId);
        IList<ObjectChangedInfo> Refresh();
        void SetVersionProtection(uint version, bool protect);
        void PurgeBetween(uint fromVersion, uint toVersion);
    }

    public interface IDocumentManager
    {
        IDocument GetDocument(uint documentId);
        IDocument OpenReadOnlyDocument(Guid recordId);
        IDocument OpenReadOnlyDocument(Guid superRecordId, int[] subIdPath);
        uint NewPlayableFXDocument(Guid engine, Guid effect, Guid ui, int track);
        uint NewPlayableFXCollectionDocument(Guid collection);
        void CloseDocument(uint documentId);
        bool IsDocumentEdited(string path);
        uint CreateDucumentBySelectedClips(ID sequenceId, uint documentId);
        void SaveDocument(uint documentId, string path, bool a, bool b, bool c);
    }

    public interface IAssetTypeRegistry
    {
        AssetTypeOptions GetAssetTypeOptions(int assetType);
        int GetTypeIdByName(string name);
        string GetTypeNameById(int assetType);
    }

    public enum PlayerType { Default, Logging }

    public class CustomPlayerInfo { public PlayerType PType { get; set; } }

    /// <summary>The engine's player factory: a player for a clip, document, file or snapshot.</summary>
    public interface IPlayerController
    {
        object GetDefaultCustomInfo(IDocument document);
        IPlayer CreatePlayer(object source, object customInfo, IPlayerNotificationDispatcher dispatcher);
    }

    public interface ITimelineModel : IModel
    {
        bool IsThreeOrFourPointsMode { get; }
        bool IsTrimMode { get; }
        TimelineEditModes TimelineEditModes { get; }
        bool DoFocusOnTimeline { set; }
        IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType, EditActionParameterBase parameter);
        event Action<uint, uint> FocusChanged;
        event DocumentChangedHandler DocumentChanged;
        IDocument Document { get; }
        ISequence Sequence { get; }
        VideoFormat VideoFormat { get; }
        System.Windows.Threading.Dispatcher UIDispatcher { get; }
        IObjectsInDocument ObjectsToEdit { get; set; }
        double TimelineStart { get; }
        double TimelineEnd { get; }
        double TimelineLength { get; }
        double SequenceEnd { get; }
        double VisibleStartTime { get; set; }
        double VisibleTimespan { get; set; }
        double NavigatorVisibleStartTime { get; set; }
        double NavigatorVisibleDuration { get; set; }
        double ScrubberTime { get; set; }
        bool IsScrubbing { get; }
        int MagneticFrames { get; }
        void Zoom(double fact, MTime anchorPosition, bool bForceKeepAnchor);
        void RefreshView();
    }

    public interface IMovieEditorModel : IModel
    {
        ISequence Sequence { get; }
        /// <summary>The viewers the player bar shows now, and the ones to show.</summary>
        ICollection<PlayerBarViewModes> ActiveViewers { get; }
        PlayerBarViewModes ViewerMode { get; set; }
        ITimelineModel TimelineModel { get; }
        IModel TFPEditorModel { get; }
        bool IsDualMode { get; set; }
        IPanoramaSubModel PanoramaSubModel { get; }
        ICommandSequence CommandSequence { get; }
    }

    public enum EditorModelRanking { NotApplicable, ERank_NoSpecific, ERank_Editor, OpenFromServerWithMultipleMedia, MatchColorStandardEditor }

    /// <summary>The model of an editor opened for some objects.</summary>
    public interface IEditorModel : IModel
    {
        bool IsActive { get; set; }
        bool IsShuttingDown { get; }
    }

    /// <summary>Makes editors for the objects it can edit.</summary>
    public interface IEditorModelFactory
    {
        IEditorModel Create(object objData, string hint, ICommandSequence parentCommandSequence);
        string DataName { get; }
        bool CanOpenFromContextMenu(object objData, string hint);

        /// <summary>How well the factory's editor suits the objects; the manager opens the best.</summary>
        EditorModelRanking GetRanking(object objData, string hint);
    }

    /// <summary>Keeps the editor factories and opens editors.</summary>
    public interface IEditorModelManager
    {
        IList<IEditorModelFactory> GetMatchingEditors(object objData, string hint);
        void OpenEditor(IEditorModel editor);
        void RegisterEditorModel(IEditorModelFactory factory);
    }

    /// <summary>
    /// The host's editor manager: keeps the factories registered with it, answers those that can
    /// edit the objects, best ranked first, and keeps the editor it is asked to open.
    /// </summary>
    public class EditorModelManager : IEditorModelManager
    {
        readonly List<IEditorModelFactory> _factories = new List<IEditorModelFactory>();

        /// <summary>The editor opened last; null before any.</summary>
        public IEditorModel OpenedEditor { get; private set; }

        public IList<IEditorModelFactory> GetMatchingEditors(object objData, string hint)
        {
            return _factories.Select(f => new { Factory = f, Ranking = f.GetRanking(objData, hint) })
                .Where(m => m.Ranking != EditorModelRanking.NotApplicable)
                .OrderByDescending(m => m.Ranking).Select(m => m.Factory).ToList();
        }

        public void OpenEditor(IEditorModel editor)
        {
            OpenedEditor = editor;
        }

        public void RegisterEditorModel(IEditorModelFactory factory)
        {
            if (factory != null && !_factories.Contains(factory))
                _factories.Add(factory);
        }
    }

    /// <summary>Objects of a document, the first being the one to edit.</summary>
    public class ObjectsInDocument : IObjectsInDocument
    {
        public ObjectsInDocument(IDocument document, ID[] objects)
        {
            Document = document;
            AllObjects = objects;
        }

        public IDocument Document { get; private set; }
        public ID[] AllObjects { get; private set; }
        public ID ObjectID { get { return AllObjects == null || AllObjects.Length == 0 ? null : AllObjects[0]; } }
    }

    /// <summary>The formats of drag-and-drop and clipboard data.</summary>
    public static class DragDropFormats
    {
        public const string DbObjectList = "Braveren.PinnacleServices.AssetDb.DbObjectList";
        public const string ObjectIdList = "Braveren.PinnacleServices.ObjectIdList";
        public const string InsertClipHint = "Braveren.NGStudio.InsertClipHint";
        public const string Braveren_PinnacleServices_IClipboardObject = "Braveren.PinnacleServices.IClipboardObject";
        public const string DVDMarker = "Braveren.DVDMarker";
        public const string DVDButton = "Braveren.DVDButton";
        public const string Storyline = "Braveren.NGStudio.Storyline";
    }

    public static class ProjectFileTypes
    {
        public const string ProjectMontageTemplateAssetName = "ProjectMontageTemplate";
    }

    public enum PanoramaViewEffectParameter { Pan = 1, Tilt = 2, Fov = 3 }

    public interface IPurchaseMusicManager
    {
        void TrackUserAction(string action, List<string> itemIds, int value, string info);
        void DownLoadMusic(uint recordId);
    }

    /// <summary>An asset of the music store. The store is not here: no asset is one of its items.</summary>
    public class PurchaseMusicItem
    {
        PurchaseMusicItem() { }

        public static PurchaseMusicItem Create(IDbObject dbObject)
        {
            return null;
        }

        public bool IsHttpWebConnection()
        {
            return false;
        }

        public bool IsPurchaseMusicDownLoadPreview(IDbObject dbObject)
        {
            return false;
        }
    }
}
