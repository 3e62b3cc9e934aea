/*
 * Read-only view of one clip inside a sequence: the owning sequence model and sequence, the track
 * and base clip, the clip's position by track and clip index, and whether it is selected. The
 * remaining flags report what is applied to the clip, such as pan and zoom, corrections, panorama,
 * effects, speed and color.
 */
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Common interface for timeline clips and storyline clips
    /// </summary>
    public interface ISequenceClipModel
    {
        SequenceModel SequenceModel
        {
            get;
        }
        ISequence Sequence
        {
            get;
        }
        ITrack Track
        {
            get;
        }
        IBaseClip BaseClip
        {
            get;
        }
        uint TrackIndex
        { 
            get; 
        }        
        uint ClipIndex
        { 
            get; 
        }
        bool IsSelected
        {
            get;
        }
        bool IsPanAndZoomAssigned
        { 
            get;
        }
        bool IsCorrectionsAssigned
        { 
            get; 
        }
        bool IsPanoramaAssigend 
        { 
            get; 
        }
        bool IsEffectAssigned
        { 
            get; 
        }
        bool IsEditEffectAssigned 
        { 
            get;
        }
        bool IsSpeedAssigned 
        { 
            get; 
        }
        /// <summary>
        /// Left and right transitions are reported separately, one flag per clip edge.
        /// </summary>
        bool IsLeftTransitionAssigned
        { 
            get; 
        }
        bool IsRightTransitionAssigned
        { 
            get; 
        }
        bool IsColorAssigned
        { 
            get; 
        }
    }
}
