// Stand-in for the host media engine's commands as the movie-editor part calls them: each is an
// interface with the members its callers set; the command registry stand-in makes objects that
// keep what is set on them (see Engine.cs).
using System;
using System.Collections.Generic;
using Braveren.PinnacleServices.Commands;

namespace Braveren.PinnacleServices.Commands.Sequence
{
    /// <summary>Moves an effect of a clip to another place among the clip's effects.</summary>
    public interface ISequenceMoveTrackEffectCommand : ICommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        ID EffectId { get; set; }
        int NewIndex { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    /// <summary>Gives a clip the brush mask that limits its vector colour grading.</summary>
    public interface ISequenceSetClipVectorColorBrushMaskCommand : ICommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        byte[] BrushMask { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface IAddTrackEffectCommand : ICommand
    {
        void AddClipIndex(uint clipIndex);
        void AddTrackIndex(uint trackIndex);
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
        bool EnablePosition { get; set; }
        MTime Position { get; set; }
        bool ToMaskBackground { get; set; }
    }

    public interface IAddTrackExternEffectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        void AddTrackIndex(uint trackIndex);
        void AddClipIndex(uint clipIndex);
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
    }

    public interface IApplyTrackTransparencyCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        double Transparency { get; set; }
    }

    public interface IClipSpeedApplyEffectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
        MTime AnchorPosition { get; set; }
        double Speed { get; set; }
        SpeedMode Mode { get; set; }
        bool HoldPitch { get; set; }
        bool Reverse { get; set; }
        bool Smooth { get; set; }
    }

    public interface IClipSpeedDeleteCommand : ICommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface IClipSpeedSetModeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
        SpeedMode Mode { get; set; }
    }

    public interface IClipSpeedSetOptionsCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
        bool HoldPitch { get; set; }
        bool Reverse { get; set; }
        bool Smooth { get; set; }
    }

    public interface IClipSpeedSetSpeedCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
        MTime AnchorPosition { get; set; }
        double Speed { get; set; }
    }

    public interface IDeleteTrackEffectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        MTime Position { get; set; }
        uint ClipIndex { get; set; }
    }

    public interface IDeleteTrackExternEffectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        MTime Position { get; set; }
        uint ClipIndex { get; set; }
        void AddTrackIndex(uint trackIndex);
        void AddClipIndex(uint clipIndex);
    }

    public interface IPanoramaAddEffect : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        OperatorId EffectOperatorId { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool Simulate { get; set; }
    }

    public interface IPanoramaDelectEffectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
    }

    public interface IPasteToMontageInputCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        IClipboardObject Clipboard { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        uint DropZoneIndex { get; set; }
    }

    public interface IPasteToSequenceCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        MTime Position { get; set; }
        IClipboardObject Clipboard { get; set; }
    }

    public interface IPasteToTrackPositionCommand : ICommand
    {
        MTime Position { get; set; }
        uint TrackIndex { get; set; }
        IClipboardObject Clipboard { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface IPasteTrackEffectsCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        IClipboardObject Clipboard { get; set; }
        uint TrackIndex { get; set; }
    }

    public interface IPropertyChangedCommand : ICommand
    {
        bool Simulate { get; set; }
        ID EffectId { get; set; }
        void SetAction(OperatorParameterAction action);
        void SetParameterIDs(int[] parameterIds);
        MTime EffectDuration { get; set; }
        void SetPosition(MTime position);
        Braveren.PinnacleServices.Commands.Sequence.PropertyType ChangeType { get; set; }
        void SetActions(OperatorInterpolationAction[] actions);
        MTime KeySnapTolerance { get; set; }
    }

    public interface IReSetNumberStateCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        bool IsSubCommand { get; set; }
    }

    public interface IResetSourceCorrectionsCommand : ICommand
    {
        ID SourceId { get; set; }
    }

    public interface IRoutingCommand : ICommand
    {
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
        SourceCategories Categories { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
    }

    public interface ISequenceAddEffectClipCommand : ICommand
    {
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        string NewTrackName { get; set; }
        uint TrackIndex { get; set; }
        bool NewTrack { get; set; }
        uint MaskType { get; set; }
        MTime RecIn { get; set; }
        bool IsDragAndCreate { get; set; }
        /// <summary>Whether the command is part of a sequence of commands that undoes as one.</summary>
        bool IsSubCommand { get; set; }
        MTime DragTime { get; set; }
    }

    public interface ISequenceAddEffectClipTrackCommand : ICommand
    {
        string NewTrackName { get; set; }
        uint TrackIndex { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceAdjustCommand : ICommand
    {
        MTime Position { get; set; }
        MTime Shift { get; set; }
        uint TrackIndex { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        int SnapFrames { get; set; }
        bool TrimBoth { get; set; }
    }

    public interface ISequenceAdjustFadeCommand : ICommand
    {
        MTime Position { get; set; }
        MTime Shift { get; set; }
        uint TrackIndex { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        int SnapFrames { get; set; }
        bool IsOverlap { get; set; }
        bool Simulate { get; set; }
    }

    public interface ISequenceAdjustTransitionCommand : ICommand
    {
        bool Simulate { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        MTime Shift { get; set; }
        bool UsePosition { get; set; }
        MTime TargetPosition { get; set; }
    }

    public interface ISequenceAudioDuckingCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        List<DuckingItem> DuckingItemList { get; set; }
    }

    public interface ISequenceCheckClipVolumeKeyExistCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
    }

    public interface ISequenceClearRangeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceClearTrimPointsCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceClipRollingCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        MTime Shift { get; set; }
        int RollingType { get; set; }
        bool IsSimulate { get; set; }
    }

    public interface ISequenceCloseAllGapsCommand : ICommand
    {
        uint uTrack { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
    }

    public interface ISequenceCloseGapsCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        List<CloseGapClipListInTrack> TrackList { get; set; }
    }

    public interface ISequenceDeleteRangeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceDeleteRangeGapsCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceDeleteSelectedCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceDeleteTimeFreezeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        bool Simulate { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
    }

    public interface ISequenceDeleteTracksCommand : ICommand
    {
        void AddTrackIndex(uint trackIndex);
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    /// <summary>Moves the audio of the selected clips to a clip of its own.</summary>
    public interface ISequenceDetachAudioCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceDisbandSelectedCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceInsertCommand : ICommand
    {
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
        void SetSequence(ID sequence);
        bool Is3DEnable { get; set; }
        bool DeduceFormatFromFirstClip { get; set; }
        bool ReplaceExistingClip { get; set; }
        MTime Position { get; set; }
        bool InsertNewTrack { get; set; }
        SourceCategories Categories { get; set; }
        string NewTrackName { get; set; }
        uint TrackIndex { get; set; }
        int SnapFrames { get; set; }
        bool AutoSnapFirstClip { get; set; }
        void SetEditMode(SequenceEditMode mode);
        VideoFormat DefaultFormat { get; set; }
        bool IsSubcommand { get; set; }
    }

    public interface ISequenceInsertGroupProjectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        Guid RecordGuid { get; set; }
    }

    public interface ISequenceInsertMorphingTransitionCommand : ICommand
    {
        void SetSequence(ID sequence);
        MTime Position { get; set; }
        Guid DbRecordGuid { get; set; }
        int PresetID { get; set; }
        uint TrackIndex { get; set; }
        bool CheckSelection { get; set; }
        int SnapFrames { get; set; }
        void SetEditMode(SequenceEditMode mode);
        MTime DefaultDuration { get; set; }
        bool SwitchInOut { get; set; }
        bool IsDynamic { get; set; }
        List<System.Windows.Point> StartFrameAdjustPointList { get; set; }
        List<System.Windows.Point> EndFrameAdjustPointList { get; set; }
    }

    public interface ISequenceInsertTrackCommand : ICommand
    {
        int Level { get; set; }
        string TrackName { get; set; }
        uint Index { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceInsertTransitionCommand : ICommand
    {
        void SetSequence(ID sequence);
        MTime Position { get; set; }
        Guid DbRecordGuid { get; set; }
        int PresetID { get; set; }
        uint TrackIndex { get; set; }
        bool CheckSelection { get; set; }
        int SnapFrames { get; set; }
        void SetEditMode(SequenceEditMode mode);
        MTime DefaultDuration { get; set; }
        bool SwitchInOut { get; set; }
        bool IsDynamic { get; set; }
        bool IsOverlap { get; set; }
    }

    public interface ISequenceModifyTrackCommand : ICommand
    {
        uint TrackIndex { get; set; }
        bool Expanded { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        string TrackName { get; set; }
        SourceCategories Categories { get; set; }
        bool Toggle { get; set; }
        bool Protect { get; set; }
        string Metadata { get; set; }
    }

    public interface ISequenceMoveCopyTracksCommand : ICommand
    {
        uint TargetIndex { get; set; }
        uint TrackIndex { get; set; }
        bool Copy { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceMoveRangeCommand : ICommand
    {
        bool Copy { get; set; }
        MTime TimeShift { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceMoveSelectedCommand : ICommand
    {
        MTime TimeShift { get; set; }
        int TrackShift { get; set; }
        bool Copy { get; set; }
        int SnapFrames { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        Braveren.NGStudio.Api.TimelineEditTools EditTool { get; set; }
        bool IsSimulate { get; set; }
    }

    public interface ISequenceNextMonitorPositionCommand : ICommand
    {
        int direction { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
    }

    public interface ISequencePanelSourceCommand_Add : ICommand
    {
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
        void SetFilterSourceID(ID sourceId);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        uint SourceIndex { get; set; }
        IOperatorProperty MaskShapeOp { get; set; }
        int PanelSourcePropertyID { get; set; }
    }

    public interface ISequencePanelSourceCommand_Replace : ICommand
    {
        void AddInsertInfo(InsertInfo insertInfo);
        void AddInsertInfo(OperatorId operatorId, int subIndex);
        void AddInsertInfo(Guid recordGuid);
        void SetFilterSourceID(ID sourceId);
        uint SourceIndex { get; set; }
    }

    public interface ISequenceRemoveTransitionCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceReplaceClipCommand : ICommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        MTime Position { get; set; }
        InsertInfo InsertInfo { get; set; }
        MTime TimeShift { get; set; }
        int SnapFrames { get; set; }
        uint SourceEffectTrackIndex { get; set; }
        uint SourceEffectClipIndex { get; set; }
        SourceCategories Categories { get; set; }
        uint VirtualTrackIndex { get; set; }
        MTime VirtualMediaBeginTime { get; set; }
        string VirtualTrackName { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceRippleTransitionCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        Braveren.PinnacleServices.Commands.Sequence.TransitionType Type { get; set; }
        bool IsOverlap { get; set; }
    }

    public interface ISequenceSelectCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        bool bSelectAfter { get; set; }
        void SetRegion(uint startTrack, uint endTrack, MTime start, MTime end, SelectionType selectionType, bool toggle);
    }

    public interface ISequenceSelectMediaCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        Guid MediaGuid { get; set; }
        MTime MediaStart { get; set; }
        MTime MediaEnd { get; set; }
    }

    public interface ISequenceSelectTransCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        bool Simulate { get; set; }
        uint TrackIndex { get; set; }
        MTime Position { get; set; }
    }

    public interface ISequenceSelectionClearCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceSelectionSetDurationCommand : ICommand
    {
        void SetDuration(MTime duration);
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
    }

    public interface ISequenceSetMainTrackCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
    }

    public interface ISequenceSetMaskCreateSignCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime RecIn { get; set; }
        MTime DragTime { get; set; }
        uint TrackIndex { get; set; }
    }

    public interface ISequenceSetRangeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime Start { get; set; }
        MTime End { get; set; }
        int SnapFrames { get; set; }
    }

    public interface ISequenceSetStoryTrackCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
    }

    public interface ISequenceSetTimelineMarkInOut : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime MarkIn { get; set; }
        MTime MarkOut { get; set; }
    }

    public interface ISequenceSetTrackVolumeCommand : ICommand
    {
        uint TrackIndex { get; set; }
        double Volume { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface ISequenceSetTransitionDurationCommand : ICommand
    {
        uint ObjectIndex { get; set; }
        uint TrackIndex { get; set; }
        Braveren.PinnacleServices.Commands.Sequence.TransitionType Type { get; set; }
        MTime Duration { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        bool Simulate { get; set; }
    }

    public interface ISequenceSetTrimPointCommand : ICommand
    {
        uint TrackIndex { get; set; }
        MTime Position { get; set; }
        bool Cycle { get; set; }
        bool bFade { get; set; }
        bool bBoth { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        TrimSelectType SelectType { get; set; }
    }

    public interface ISequenceSliceCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        void SetPosition(MTime position);
        bool IsNeedFilterkeyFrameTimeOffset { get; set; }
        bool DoRipple { get; set; }
        MTime Ripple { get; set; }
        bool IsSubcommand { get; set; }
        uint TrackIndex { get; set; }
    }

    public interface ISequenceSpeedCommand : ICommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        IList<SpeedSetCommandBase> CommandList { get; set; }
        bool Simulate { get; set; }
        MTime Duration { get; set; }
        MTime Position { get; set; }
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime FrameLength { get; set; }
        bool IsSubcommand { get; set; }
    }

    public interface ISequenceStuffInsertCommand : ICommand
    {
        void AddInsertInfo(InsertInfo insertInfo);
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        bool IsGraphStuff { get; set; }
        bool Is3DEnable { get; set; }
        bool DeduceFormatFromFirstClip { get; set; }
        bool ReplaceExistingClip { get; set; }
        MTime Position { get; set; }
        bool InsertNewTrack { get; set; }
        SourceCategories Categories { get; set; }
        string NewTrackName { get; set; }
        uint TrackIndex { get; set; }
        int SnapFrames { get; set; }
        bool AutoSnapFirstClip { get; set; }
        VideoFormat DefaultFormat { get; set; }
        bool IsSubcommand { get; set; }
    }

    public interface ISequenceTimeFreezeCommand : ICommand
    {
        void SetSequence(ID sequence);
        MTime Position { get; set; }
        MTime FrameLength { get; set; }
        MTime Duration { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        void SetEditMode(SequenceEditMode mode);
        bool Simulate { get; set; }
    }

    public interface ISequenceTrackKnobCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime Position { get; set; }
        uint TrackIndex { get; set; }
        uint ObjectIndex { get; set; }
        double Volume { get; set; }
        MTime SnapRange { get; set; }
        bool bAddKeyframe { get; set; }
    }

    public interface ISequenceTrackPanKnobCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime Position { get; set; }
        uint TrackIndex { get; set; }
        uint ObjectIndex { get; set; }
        MTime Focus { get; set; }
        MTime SnapRange { get; set; }
        double XPos { get; set; }
        double YPos { get; set; }
        double LFE { get; set; }
        bool bForceKeyframe { get; set; }
    }

    public interface ISequenceTrackPanningDeleteAllCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        uint TrackIndex { get; set; }
        uint ObjectIndex { get; set; }
    }

    public interface ISequenceTrackPanningDeleteCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime Position { get; set; }
        uint TrackIndex { get; set; }
        uint ObjectIndex { get; set; }
    }

    public interface ISequenceTrimCommand : ICommand
    {
        MTime TrimTime { get; set; }
        bool bFade { get; set; }
        MTime TrimFocus { get; set; }
        uint TrackIndex { get; set; }
        bool bAdjustTran { get; set; }
        void SetEditMode(SequenceEditMode mode);
        void SetSequence(ID sequence);
        int SnapFrames { get; set; }
    }

    public interface ISequenceVolumeKeyframeCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        MTime Position { get; set; }
        uint TrackIndex { get; set; }
        uint ObjectIndex { get; set; }
        double Volume { get; set; }
        MTime Shift { get; set; }
        bool SnapVolume { get; set; }
        SequenceVolumeKeyframeAction Action { get; set; }
    }

    public interface ISetFormatterModesCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
        FormatterAlphaModes AlphaMode { get; set; }
        FormatterScalerModes ScalerMode { get; set; }
        IList<uint> TrackIndices { get; set; }
        IList<uint> ClipIndices { get; set; }
        bool ResetParam { get; set; }
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
        bool Simulate { get; set; }
    }

    public interface ISetVideoFormatCommand : ICommand
    {
        VideoFormat VideoFormat { get; set; }
        void SetObject(ID objectId);
        bool IsSetApply { get; set; }
        uint ClipIndex { get; set; }
        uint TrackIndex { get; set; }
    }

    public interface ISourceSetVolumeCommand : ICommand
    {
        double Volume { get; set; }
        ID SourceId { get; set; }
    }
}
