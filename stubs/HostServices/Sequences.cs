// Stand-in for the host media engine as the movie-editor part calls it: sequences, tracks,
// clips, their ids and the engine's commands. A plain stand-in that keeps what it is given and
// hands it back; it edits nothing by itself.
using System;
using System.Collections.Generic;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.PinnacleServices
{
    public enum SequenceEditMode
    {
        Normal, Overwrite, Ripple, Slide, Slip, SpeedAdjust, Trim, EditLine, NoSlipSlide, TIMELINE, TimelineClip,
        SequenceEditModeBackFill, SequenceEditModeBackFillFocus, SequenceEditModeFocus, SequenceEditModeFrontFill,
        SequenceEditModeFrontFillFocus, SequenceEditModeSmartTrim, SequenceEditModeSmartTrimFocus,
        SequenceEditModeStaticTrimFocus, SequenceEditModeTrim, SlipTailHead, NoSync, StaticTrim, Append, AppendTrim, Replace, Fit,
        EM_MultiTrackMovie, FORMATTER_INTERPOLATION_EDIT, Insert, SingleFrame, Track, eEmExecute, kTransition, SequenceEditReadOnly
    }

    public enum SelectionType { Single, Select, Replace, Add, Cursor, None, ClipClick, Normal, Extend, Toggle, ToggleStart, SelectionSetWholeItem }
    public enum TrimSelectType { Unknown, Default, Closest, InnerRight, AddPoint, Toggle, Lock }
    public enum SpeedMode { Normal, kConstant, kStretch }
    public enum FormatterScalerModes { Fit, Fill, REMOVE_PARAMETERS, TopModule, FormatterScalerModeAnamorphic }
    public enum FormatterAlphaModes { AlwaysKeep, NeverKeep, AutoGenerate, LEAVE_UNCHANGED }

    public enum ObjectType
    {
        Unknown, Any, Transition, MediaRef, MediaSubClip, Video, Audio, Group, Sequence, Image, Montage, BaseAvClip,
        Clip, VividTrack, Scorefitter, Title, Photo, MultiCamClip, MovieSource, Picture, LinearFreezeFrame, MotionStartFreezeFrame,
        MotionEndFreezeFrame, EffectMask, kVideoWithEffect, kNestedVideo, kNestedVideoWithEffect, kNestedAudioMixing,
        kStreaming, GT_Video, GT_MotionVideo, OpaqueClip, BufferedMovieClip
    }

    /// <summary>The engine's id of an object in a document.</summary>
    public class ID
    {
        static uint _lastNumber;

        public static readonly ID InvalidId = new ID(ObjectType.Unknown);

        public ID() : this(ObjectType.Unknown) { }

        public ID(ObjectType objectType)
        {
            ObjectType = objectType;
            Number = ++_lastNumber;
        }

        public ObjectType ObjectType { get; private set; }

        /// <summary>The number of the object in its document.</summary>
        public uint Number { get; private set; }

        public bool IsInvalid()
        {
            return this == InvalidId;
        }

        public static implicit operator uint(ID id)
        {
            return id == null ? 0 : id.Number;
        }
    }

    /// <summary>What the engine put on the clipboard (clips, effects, a transition).</summary>
    public interface IClipboardObject { }
    public enum TrackType { Normal, Audio, Effect, Mask }
    [Flags]
    public enum TrimType { TrimTypeNone = 0, TrimTypeTrim = 1, TrimTypeGap = 2, TrimTypeFade = 4, TrimTypeLeft = 8, TrimTypeRight = 16, TrimTypeRoll = 32, TrimTypeGripInOut = 64 }
    public enum TrackSelector { TS_AllVideo }
    public enum GroupState { NewGroup, removeGroup }

    /// <summary>Which time of a clip GetClipTime reads: its in or its out point on the timeline.</summary>
    public enum e_HILO_AB_TAG { TT_MARK_IN = 0, TT_MARK_OUT = 1 }

    public interface IObjectsInDocument
    {
        Braveren.NGStudio.Api.IDocument Document { get; }
        ID ObjectID { get; }
        ID[] AllObjects { get; }
    }
    public enum ObjectChangeType { Modified, MetaData, Attach }

    /// <summary>One changed object of a round of document changes.</summary>
    public class ObjectChangedInfo
    {
        public ObjectChangedInfo(ID objectId, ObjectChangeType changeType)
        {
            ObjectId = objectId;
            ChangeType = changeType;
            CustomChangeInfo = new List<object>();
        }

        public ID ObjectId { get; private set; }
        public ObjectChangeType ChangeType { get; private set; }
        public List<object> CustomChangeInfo { get; private set; }
    }

    public enum ListElementChangeType { Unmodified, Insert, Remove, Update, Move }

    /// <summary>How one element of a list (a track of a sequence, a clip of a track) changed.</summary>
    public class ListElementChangeInfo
    {
        public ListElementChangeType ChangeType { get; set; }
        public uint ElementId { get; set; }
        public uint OldIndex { get; set; }
        public uint NewIndex { get; set; }
        public ListElementChangeInfo[] ChildListChanges { get; set; }
    }

    /// <summary>The changes of a sequence's track list.</summary>
    public class SequenceChangeInfo
    {
        public ListElementChangeInfo[] Changes { get; set; }
    }

    /// <summary>A round of changes of a document.</summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        public DocumentChangedEventArgs(Braveren.NGStudio.Api.DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, bool isSimulating)
        {
            ChangeType = changeType;
            ChangedInfos = changedInfos;
            IsSimulating = isSimulating;
        }

        public Braveren.NGStudio.Api.DocumentChangeType ChangeType { get; private set; }
        public IList<ObjectChangedInfo> ChangedInfos { get; private set; }
        public bool IsSimulating { get; private set; }
    }
    public enum TimeInterpolation { Default, Constant, Linear, INSTANT, POSITIONAL_ACCEL, SMOOTH, CurrentFrame, Discrete, Clip }
    /// <summary>Which end of a clip a time is asked for.</summary>
    public enum TimeEdge { Start, Stop }
    public enum OperatorInterpolationActionType { Set, DeleteKeyframePoint, OperatorInterpolationActionType_DropInterpolation, AddNodeAction, EditNodeAction, ModifyAction, AddOrModifyKeyAndAnchorables, INVALID,
        kInterpolationTypeAnimateAll, kInterpolationTypeAnimateAllFromPoint }

    /// <summary>One change of an effect parameter's keyframes.</summary>
    public struct OperatorInterpolationAction
    {
        public OperatorInterpolationActionType type;
        public int ParameterID;
        public Keyframe key;
        public Keyframe ModifiedKey;
    }


    /// <summary>A video format; the edits align times to its frames.</summary>
    public class VideoFormat
    {
        public VideoFormat() { }

        public VideoFormat(MTime frameLength)
        {
            FrameLength = frameLength;
        }

        public MTime FrameLength { get; set; }
        public int? PixelX { get; set; }
        public int? PixelY { get; set; }
        public double? PixelAspect { get; set; }
        public InterlacedType InterlacedType { get; set; }
        public StereoscopicType? StereoscopicType { get; set; }
        public uint Bitrate { get; set; }
    }
}

namespace Braveren.PinnacleServices.AssetDb
{
    [Flags]
    public enum DbRecordStatusFlags { None = 0, IsSubRecord = 1, DBS_Scene = 2, OfflineSubclip = 4, Privileged = 8, Public = 16 }

    public class DbFileRecord : DbRecord
    {
        public string RelativeLocation { get; set; }
        public string FullLocation { get; set; }
        public string FreeformData { get; set; }
        public DbFile.FileTypes FileType { get; set; }
        public int Deleted { get; set; }
    }

    /// <summary>What a record search looks for.</summary>
    public class DbFileRecordKeyPattern
    {
        public DbFileRecordKeyPattern(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; private set; }
    }

    public interface IAssetDbQuery
    {
        event EventHandler<AssetDbChangedEventArgs> AssetDbChanged;
        DbFileRecord[] GetContainerContentsUnFiltered(string path);
        ContainerRecord GetProjectBinContainer(string path);
        DbFileRecord GetFileNoContainerExt(string mediaPath, string name, string type, string a, string b, string c);
        bool FindRecord(DbFileRecordKeyPattern pattern, out Guid guid);
        IDbObject GetDbObject(Guid guid);
        IDbObject GetDbObject(uint id);
    }

    public interface IAssetMessageTransceiver : System.ComponentModel.INotifyPropertyChanged
    {
        event EventHandler<AssetMessageActivityEventArgs> MessageActivity;
    }
}

namespace Braveren.PinnacleServices.Commands.Sequence
{
    public enum TransitionType { None, FadeIn, FadeOut, Key }

    /// <summary>What an insert command inserts.</summary>
    public abstract class InsertInfo { }

    /// <summary>An asset of the database from an in point for a duration.</summary>
    public class RecordInsertInfo : InsertInfo
    {
        public RecordInsertInfo(Guid recordGuid) : this(recordGuid, MTime.Unassigned, MTime.Unassigned) { }

        public RecordInsertInfo(Guid recordGuid, MTime markIn, MTime duration)
        {
            RecordGuid = recordGuid;
            MarkIn = markIn;
            Duration = duration;
        }

        public Guid RecordGuid { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>A scene of an asset, by its asset and its path of sub records.</summary>
    public class SceneInsertInfo : InsertInfo
    {
        public SceneInsertInfo(Guid superRecordGuid, uint[] subIdPath, MTime markIn, MTime duration)
        {
            SuperRecordGuid = superRecordGuid;
            SubIdPath = subIdPath;
            MarkIn = markIn;
            Duration = duration;
        }

        public Guid SuperRecordGuid { get; private set; }
        public uint[] SubIdPath { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>An object of a document, by its id.</summary>
    public class IDInsertInfo : InsertInfo
    {
        public IDInsertInfo(ID id, MTime markIn, MTime duration)
        {
            Id = id;
            MarkIn = markIn;
            Duration = duration;
        }

        public ID Id { get; private set; }
        public MTime MarkIn { get; private set; }
        public MTime Duration { get; private set; }
    }

    /// <summary>The clips of one track a gap-closing command works on.</summary>
    public struct CloseGapClipListInTrack
    {
        public uint uTrackIndex;
        public List<uint> ClipIndexList;
    }

    public struct DuckingTimeAndValue
    {
        public double position;
        public double volume;
    }

    /// <summary>The volume points audio ducking sets on one clip.</summary>
    public class DuckingItem
    {
        public uint uTrackIndex;
        public uint uClipIndex;
        public List<DuckingTimeAndValue> TimeValueList;
    }

    public enum SequenceVolumeKeyframeAction { Add, Copy, Fade, Move, Paste, Ramp, Remove, RemoveSingleKeyFrame, Set, Trim, TrimTo }

    public enum SpeedTypes { SlowMotion, LeftHandle, Keyframe, Stretch, Uniform }
    public enum SpeedDoubleSetType { SourceOutRelative, LeftHandleOffsetEdited, RightHandleOffsetEdited, Anchor, Speed }

    /// <summary>One setting a speed command applies to a clip.</summary>
    public abstract class SpeedSetCommandBase { }

    public class SpeedSetCommandSpeedTypesSet : SpeedSetCommandBase
    {
        public SpeedTypes value;
    }

    public class SpeedSetCommandDoubleSet : SpeedSetCommandBase
    {
        public SpeedDoubleSetType Type;
        public double value;
    }

    public class SpeedSetCommandOrigionMarkSet : SpeedSetCommandBase
    {
        public double MarkIn;
        public double MarkOut;
    }
    public enum PropertyType { Effect, Transparency, Area, Rect }
    public interface ISequenceInsertCommandInfo : ICommandInfo
    {
        ID[] InsertedClips { get; }
    }
}

namespace Braveren.NGStudio
{
    /// <summary>The studio application's shared state and well-known ids.</summary>
    public static class BraverenStudio
    {
        public class VirtualTrackInfo
        {
            public VirtualTrackInfo(string trackName, uint trackIndex, Guid masterClipID)
            {
                this.trackName = trackName;
                this.trackIndex = trackIndex;
                this.masterClipID = masterClipID;
            }

            public string trackName;
            public uint trackIndex;
            public Guid masterClipID;
        }

        public static bool IsMultiCameraView;
        /// <summary>The side of the last trim entered (true: left) and the frames trimmed on each side.</summary>
        public static bool leftOrRight;
        public static int trimLeftIndex;
        public static int trimRightIndex;
        public static readonly List<VirtualTrackInfo> VirtualTrackList = new List<VirtualTrackInfo>();
        public static readonly List<uint> VirtualTrackNum = new List<uint>();
        public static readonly Guid InsertAs360ID = new Guid("2c1d9a51-7c8e-4b0f-9f3e-0d3a6c1e3601");
        public static readonly Guid MorphingTransitionEffectGUID = new Guid("2c1d9a51-7c8e-4b0f-9f3e-0d3a6c1e3602");
        public static readonly Guid PanoramaViewGuid = new Guid("2c1d9a51-7c8e-4b0f-9f3e-0d3a6c1e3603");
        public static readonly Guid Title3DID = new Guid("2c1d9a51-7c8e-4b0f-9f3e-0d3a6c1e3604");
        /// <summary>The name shown in a multi-camera track's header.</summary>
        public static string GetMultiCameraTrackHeaderName(string trackName)
        {
            return trackName;
        }

        /// <summary>The operator of the property (transparency) effect, as the components name it.</summary>
        public static readonly Guid TransparencyPropertyEffectGUID = new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D");
        /// <summary>The operator id of the property (transparency) effect every clip carries, as the effect items name it.</summary>
        public static readonly Braveren.PinnacleServices.OperatorId PropertyEffectID = new Braveren.PinnacleServices.OperatorId(new Guid("DE43A45F-212E-41fe-8FFB-0F0203D79579"), TransparencyPropertyEffectGUID, new Guid("EF33C5A0-EA2E-4D29-8243-63B1EFB4DA8C"));
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>The format of audio samples.</summary>
    public struct WaveFormat
    {
        public ushort nChannels;
        public uint nSamplesPerSec;
        public ushort wBitsPerSample;
    }
}

namespace Braveren.PinnacleServices.Timeline
{
    /// <summary>A group of tracks a selection can start from.</summary>
    public class TrackGroup { }

    public class Template { }

    public class TrackIDListPair
    {
        public IList<uint> TrackIndices { get; set; }
    }

    public class SelectedClip
    {
        public ID ID { get; set; }
    }

    public class TrackSelection
    {
        public TrackGroup TrackGroup { get; set; }
        public IList<SelectedClip> SelectedClips { get; set; }
    }

    /// <summary>Keeps the tracks and clips selected in a timeline.</summary>
    public class SelectionController
    {
        readonly List<TrackSelection> _trackSelection = new List<TrackSelection>();

        public IList<TrackSelection> TrackSelection { get { return _trackSelection; } }

        public TrackSelection SelectedTrack { get; set; }

        public void ClearSelection()
        {
            _trackSelection.Clear();
        }

        public void AddTrackSelection(TrackGroup group)
        {
            _trackSelection.Add(new TrackSelection { TrackGroup = group });
        }

        public void Refresh() { }
    }
}

namespace Braveren.AppFramework
{
    /// <summary>Creates the engine's commands by their interface.</summary>
    public interface ICommandRegistry
    {
        T CreateCommand<T>() where T : class, Braveren.PinnacleServices.Commands.ICommand;
    }
}

namespace X_RTFxWrapperCSLib
{
    public interface ivid { void put_Name(string name); }
    public interface ivideo : ivid { }
    public interface itracks
    {
        int GetTrackCount();
        void GetTrackByIndex(int index, out int trackId);
    }
    public interface ividFactory { ivid CreateInstance(Guid clsid); }
    /// <summary>Makes the library's objects; the stand-in library makes none.</summary>
    public class ividFactoryClass : ividFactory
    {
        public ivid CreateInstance(Guid clsid)
        {
            return null;
        }
    }
    public interface iless
    {
        object InsertDropTarget(ivid asset, Action action);
        void CreateTrimDropTarget(ivid asset, Action action);
    }
    /// <summary>The library's drop targets; the stand-in library makes none.</summary>
    public class ilessClass : iless
    {
        public object InsertDropTarget(ivid asset, Action action)
        {
            return null;
        }

        public void CreateTrimDropTarget(ivid asset, Action action) { }
    }
    public static class FactoryClsid
    {
        public static readonly Guid CLSID_QuartzPlaceHolder = new Guid("2c1d9a51-7c8e-4b0f-9f3e-0d3a6c1e3606");
    }
}
