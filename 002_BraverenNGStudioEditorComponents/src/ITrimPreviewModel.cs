/*
 * Adds trim state to a generic preview: track index, monitor position, trim type, target object
 * id, and the trimmed amount as settable time and read-only frames.
 */
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface ITrimPreviewModel : IGenericPreviewModel
  {
    bool IsOverTrimPoint { get; }
    uint TrackIndex { get; set; }
    MTime TrimMonitorPosition { get; set; }
    TrimType TrimType { get; set; }
    ID TrimObjectId { get; set; }

    MTime TrimmedTime { get; set; }

    int TrimmedFrames { get; }
  }
}
