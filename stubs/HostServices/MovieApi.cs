// Stand-in for the host application's editor API (Braveren.NGStudio.Api) as the movie-editor
// part calls it: the edit-action vocabulary, the timeline's interfaces, its enums and events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>How an edit action is run: as a preview while dragging, for real, or cancelled.</summary>
    public enum EditActionType { Simulate, DoIt, Cancel }

    public enum EditActions
    {
        ADD_ROTATION, ADD_ROTATION_EXTERN, CLEAR_CLIP_SELECTION, CLIP_APPLY_SPEED_EFFECT, CLIP_DELETE, CLIP_DISBAND,
        CLIP_FADE_ADJUST, CLIP_GAIN_ADJUST, CLIP_INSERT, CLIP_MASK_INSERT, CLIP_MOVE, CLIP_REPLACE, CLIP_ROLLING,
        CLIP_ROUTING, CLIP_SELECT, CLIP_SET_DURATION, CLIP_SET_FORMATTER, CLIP_SET_SPEED, CLIP_SET_SPEED_MODE,
        CLIP_SET_SPEED_OPTIONS, CLIP_SPEED_DELETE, CLIP_STRETCH, CLIP_TRANSITION_DURATION, CLIP_TRANSITION_INSERT,
        CLIP_TRIM, COPY_ALL_CORRECTIONS, COPY_ALL_EFFECTS, COPY_COLOR, COPY_PANORAMA, COPY_TRANSITION, CUT_ALL_EFFECTS,
        DELETE_ALL_CORRECTIONS, DELETE_ALL_EFFECTS, EFFECT_ADD, EFFECT_APPLY_PRESET, EFFECT_DELETE,
        EFFECT_DELETE_KEYFRAMES, EFFECT_ENABLE_KEYFRAMES, EFFECT_REFRESH, EFFECT_REPLACE, FIND_MEDIA, GAP_CLOSE,
        GROUP_AS_PROJECT, IS_CUSTOM, IS_GROUP, IS_UNGROUP, MARK_CLIP_INSERT, MOTION_TRACK_EDITOR_ENABLED,
        MOVE_TRANSITION, PAN_KEYFRAME, PASTE_INPUT_TO_MONTAGE, PROPERTY_PARAMETER_CHANGE, RANGE_ANONYMOUS_RENDER,
        RANGE_CLEAR, RANGE_COPY, RANGE_DELETE, RANGE_DELETE_GAPS, RANGE_MOVE, RANGE_SET, REMOVE_TRANSITION,
        REMOVE_VOLUME, REPLACE_RANGE, RIPPLE_TRANSITION, SELECTION_CLOSE_GAPS, SELECTION_COPY, SELECTION_CUT,
        SELECTION_GROUP, SELECTION_PASTE, SELECTION_PASTE_TO_MOVIE, SELECTION_PASTE_TO_TRACK,
        SELECTION_SELECT_ALL_CLIPS, SELECTION_UNGROUP, SELECT_TRANSITION, SET_MAIN_TRACK, SET_MASK_CREATE_SIGN,
        SET_MASTER_VOLUME, SET_STORY_TRACK, SET_VIDEO_FORMAT, SLICE, STUFF_INSERT, TIME_FREEZE, TIME_FREEZE_DELETE,
        TIME_FREEZE_INSERT, TRACK_DELETE, TRACK_EDIT_NAME, TRACK_EFFECTS_PASTE, TRACK_INSERT,
        TRACK_IS_EXPANDED_TOGGLE, TRACK_IS_PROTECTED_TOGGLE, TRACK_LEVEL, TRACK_METADATA_STORE, TRACK_MOVE,
        TRACK_PROTECT_ALL, TRACK_SOURCE_SET, TRANSPARENCY_KEYFRAMES, TRANSPARENCY_TRACK, TRIM_NEXT_MONITOR_POSITION,
        TRIM_POINT_CLEAR, TRIM_POINT_SET, VOLUME_KEYFRAME, VOLUME_KEYFRAME_ADJUST,
        ClipObjectEditingDrillDown, ModifyMarkerBegin, ScrubOff, DetachAudio, AddPanoramaEffect, DeletePanoramaEffect, None, StorylineSetFocus, StorylineAddFilter,
        StorylineSelectionSet, StorylineSelectionMove, StorylineSourceInsert, StorylineClearSelection, StorylineCut,
        StorylineCopy, StorylinePaste,
        /// <summary>The media editor's name of SET_VIDEO_FORMAT.</summary>
        ActionSetVideoFormat = SET_VIDEO_FORMAT
    }

    public interface IEditActionErrorProcessor { void ProcessError(); }

    public interface IEditActionResult
    {
        bool CanDo { get; set; }
        IEditActionErrorProcessor GetProcessor();
    }

    /// <summary>Base of the parameters an edit action carries.</summary>
    public class EditActionParameterBase { }

    /// <summary>Does and tests the edit actions of a model.</summary>
    public interface IEditActions
    {
        IEditActionResult DoEditAction(EditActions action);
        IEditActionResult DoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);
        IEditActionResult CanDoEditAction(EditActions action);
        IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter);
    }
    public interface IStuffInsert { }
    public interface INestedObjectEditorHost { }
    public interface ICommandSequenceHolder { }

    public delegate void TrackViewStructureChangeEventHandler(ITrackViewStructure sender, string propertyName);

    /// <summary>One track row of a timeline view and its view settings.</summary>
    public interface ITrackViewStructure : INotifyPropertyChanged
    {
        event TrackViewStructureChangeEventHandler ChangeEvent;
        ITrackViewStructure ParentTrack { get; set; }
        uint TrackIndex { get; }
        bool IsActive { get; set; }
        bool IsNode { get; }
        /// <summary>The child tracks of this one.</summary>
        ITrackViewStructure this[int index] { get; }
        int Count { get; }
        /// <summary>The span of a mask being drawn on the track; unassigned while none is.</summary>
        MTime MaskCreateStartTime { get; set; }
        MTime MaskCreateEndTime { get; set; }
        ValuePropertyBag PropertyBag { get; set; }
        void OnChange(ITrackViewStructure sender, string propertyName);
    }

    public enum MarkType { Off, Point, Range }
    public enum PipEditMode { PMM_NONE, PMM_SCALE, PMM_CROP, Edl }
    public enum SmartButtonModes { Undefined, FocusMode, FrontFillMode, BackFillMode, ThreeOrFourPointsMode, TrimMode, Smart, SmartLargest, AppendMode, ReplaceMode }

    public enum TimelineEditModes
    {
        None, Normal, AdjustingFade, BrowserDrag, DoingEditAction, DrapTimeLine, SelectingClip,
        SelectingRippleInTrimPoint, Trimming, Segment, Roll
    }

    [Flags]
    public enum ViewChangeStates : long
    {
        None = 0, Visible = 1, Begin = 2, End = 4, Horizontal = 8, Zoom = 16, Time = 32, Manual = 64,
        TRACK_STRUCTURE = 128, DetectAutomaticChanges = 256, HappyNow = 512, UpdateAnyway = 1024, Pending = 2048,
        Dragging = 4096, Modified = 8192, Inserted = 16384, Removed = 32768, Replaced = 65536,
        LineLevelUp = 131072, LineLevelDown = 262144, PageLevelUp = 524288, PageLevelDown = 1048576,
        TopLevel = 2097152, BottomLevel = 4194304, Width = 1L << 23, Height = 1L << 24,
        ItemsOnly = 1L << 25, ItemsSize = 1L << 26, ItemsIndex = 1L << 27, ItemsForceUpdate = 1L << 28, Invalid = 1L << 29,
        MouseStartNavRangeScroll = 1L << 30, MouseScrollNavRange = 1L << 31, MouseEndNavRangeScroll = 1L << 32,
        MouseStartNavEqualScroll = 1L << 33, MouseEqualNavScroll = 1L << 34, MouseEndNavEqualScroll = 1L << 35,
        ALL_VISUAL = Visible | Begin | End | Horizontal | Zoom | Time
    }

    /// <summary>
    /// What a keyframe panel asks of its keyframe list, in the vocabulary of the sequence's volume
    /// keyframe command; a click's answer from AskForFaderKeyType is the action the click takes
    /// (Move: only dragging is allowed there).
    /// </summary>
    public enum ViewKeyFrameListAction
    {
        Add, Adjust, Copy, Fade, InsertKeyFrame, Move, Paste, Ramp, Remove, RemoveSingleKeyFrame, SetFocus,
        SlipKeyFrame, ToggleKeyFrame, Trim, TrimTo
    }

    public enum DocumentChangeType { Update, Undo, PropertyChange, MarkPointChange, PreStageChange, PreUpdate, Undone, Unknown, DetailsChanged, ReplaceDoc, Save }

    /// <summary>A clip, by track and clip index, chosen for picture-in-picture editing.</summary>
    public class PipInfo
    {
        public PipInfo(uint trackIndex, uint clipIndex)
        {
            TrackIndex = trackIndex;
            ClipIndex = clipIndex;
        }

        public uint TrackIndex { get; private set; }
        public uint ClipIndex { get; private set; }
        /// <summary>The time shown, in clip time.</summary>
        public double Position { get; set; }
        public PipEditMode Mode { get; set; }
        public bool IsInSplitScreenProject { get; set; }
    }

    public enum TimelineEditTools { Scrub, Overwrite, SlipOverwrite, RippleTool, RollTool, SlipSlideTool, Slip, Slide, Stretch }

    public interface IDVDButtonInfo { }
    public interface ISurroundTrackData : INotifyPropertyChanged
    {
        uint TrackIndex { get; }
    }
    public interface IMarkerList { MTime SeekToTime { get; } }
    public interface IProjectCommands { }
    public interface ICompositionCommands { }
    public interface IMultiCompositionCommands { }

    public struct MarkInMarkOutStruct
    {
        public MarkType MarkInType;
        public MarkType MarkOutType;
        public MTime MarkIn;
        public MTime MarkOut;
        public MTime Duration;
        public SourceCategories SourceCategory;
    }

    public delegate void GetMarkInMarkOutEventHandler(out MarkInMarkOutStruct param);
    public delegate void TimelineInsertMenuItemHandler(IDbObject obj);
    public delegate void OnMultiCamStartWindowButtonClick();
    public delegate bool GetFirstProjectBinHandler(ref string projectBin);
    public delegate void SelectionChangedHandler(SelectionType selectionType, uint trackIndex, MTime position);
    public delegate bool OpenSubProjectHandler(IObjectsInDocument objects);
    public delegate void QuerySaveProjectPathHandler();
    public delegate void MaskClipSelectedHandler(SelectionType selectionType, uint trackIndex, MTime time);

    public class SelectionChangedEventArgs : EventArgs { }
    public class VolumeChangedEventArgs : EventArgs { }

    public class ClipInsertedEventArgs : EventArgs
    {
        public ClipInsertedEventArgs(int count) { }

        public ClipInsertedEventArgs(bool isSimulating, bool isInsertionStart, ID id, uint trackIndex, uint clipIndex)
        {
            IsSimulating = isSimulating;
            IsInsertionStart = isInsertionStart;
            TrackIndex = trackIndex;
            ClipIndex = clipIndex;
        }

        public bool IsSimulating { get; private set; }
        public bool IsInsertionStart { get; private set; }
        public uint TrackIndex { get; private set; }
        public uint ClipIndex { get; private set; }
        public bool Handled { get; set; }
    }

    [Flags]
    public enum TimelineFeatures { None = 0, DisableTrackHeaders = 1, AllowInfoPalette = 2 }
}

namespace Braveren.NGStudio
{
    /// <summary>The edition's features that a licence may enable.</summary>
    public enum PixieFeatureenum
    {
        icmFeatureNLE, icmFeatureMovieEditor, Stereo, PixieFeatureLockTrack, PixieFeatureMarkerList,
        PixieFeatureVolumeKeyframeTool, PixieFeatureDynamicTransitionTool, PixieFeature_Enable_Disband_Selected,
        InstantRouter, R_3D_Editing, HeroThreeD, BIN_MUTI_SELECT_CLIP, TrimMode, MusicPurchaseEnabled, TrimTool3D,
        FEATURE_RANGE, kFeature_AnimKey, AudioDucking, Video360, EFFECT_CUT, ActiveRollList, EFFECT_COMPOSITION_EXPORT,
        KEYFRAME, G3D, ACES_COLOR, FX_MotionTracking, FX_Motion3D, EnableGroupAsProject, EffectPresets, EFFECT_COPY_PASTE,
        EFFECT_COMPOSITION_SAVE, ASYMMETRICAL_RESOLUTION, TIMELINE_TRIM_MODE, FulfillerDualViews, PixieFeature_DualViewMode, ePixMatchColorEditFeatureEnum,
        AVX_9220101, AVX_9220301, NORMALIZE, cColorManager, cFeature_MSPZASM_EditorTimeline, cPanorama, ePixTriggerDualModeiAmFeatureEnum, pfeature_DualVideoMonitors,
        TrackDuplicate, TrackReorder, MultiCamEditor, SQ_LOCAL_4ZONE_PREVIEW
    }

    /// <summary>
    /// The edition's licence check by feature name. The stand-in enables no feature unless a
    /// test's own call does.
    /// </summary>
    public interface IPixieHelper
    {
        bool this[string feature] { get; }
        void RaiseFeaturePropertyChanged(string feature);
    }

    /// <summary>The edition's licence check by feature.</summary>
    public interface IPixieHandler
    {
        bool IsFeatureEnabled(PixieFeatureenum feature);
        /// <summary>The edition (SKU) the licence is for.</summary>
        PixieSKUCode SKU { get; }
        /// <summary>Buys (unlocks) the creative element of the operator; false when it stays locked.</summary>
        bool UnlockCreativeElement(Guid engine, Guid effect, Guid ui);
    }

    public enum PixieSKUCode { None, A, B, C }

    /// <summary>Answers both licence checks from one set of enabled features, empty at first.</summary>
    public class PixieFeatures : IPixieHelper, IPixieHandler
    {
        readonly HashSet<string> _enabled = new HashSet<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool this[string feature] { get { return _enabled.Contains(feature); } }

        public bool IsFeatureEnabled(PixieFeatureenum feature)
        {
            return _enabled.Contains(feature.ToString());
        }

        /// <summary>No edition until a test's own call sets one.</summary>
        public PixieSKUCode SKU { get; set; }

        /// <summary>Nothing is bought: the element stays locked.</summary>
        public bool UnlockCreativeElement(Guid engine, Guid effect, Guid ui)
        {
            return false;
        }

        public void Enable(PixieFeatureenum feature)
        {
            _enabled.Add(feature.ToString());
        }

        public void RaiseFeaturePropertyChanged(string feature)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(feature));
        }
    }
}

namespace Braveren.NGStudio.Api
{
    /// <summary>The settings of a sequence as a project.</summary>
    public interface ISequenceProperties
    {
        bool IsNew { get; }
    }
}
