/*
 * Plain struct of public fields carrying record insert info, a track index or a new track name,
 * the mask type, a record-in time and a sub-command flag.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.PinnacleServices;
    using Braveren.PinnacleServices.Commands.Sequence;

    public struct MaskTrackInfo
    {
        public RecordInsertInfo RecordInfo;
        public string NewTrackName;
        public uint TrackIndex;
        public bool NewTrack;
        public MaskType MaskType;
        public MTime RecIn;
        public bool IsSubCommand;
    }
}
