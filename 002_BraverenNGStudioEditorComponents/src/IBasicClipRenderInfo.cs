using System;
using System.Windows;
using System.Windows.Media;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for providing generic clip view rendering features.
    /// </summary>
    public interface IBasicClipRenderInfo
    {
        /// <summary>
        /// Calculates and returns (using logic specific to a TrimEditor, TimelineView, Simulation view, etc) the ViewDetail of the clip based on the width in pixels passed in as the argument.
        /// </summary>
        /// <param name="w">the width in pixels of the view detail we should calculate</param>
        /// <returns>return the viewDetail needed to show an information of width w</returns>
        ViewDetail GetViewDetail(Double w);

        /// <summary>
        /// Calculates and returns the ViewDetail of a clip that may be an overridden child of the clip represented in this control and track.
        /// </summary>
        /// <param name="w">the clip width in question</param>
        /// <param name="clipIndex">the clip index of the overridden clip</param>
        /// <param name="track">the track of the overridden clip</param>
        ViewDetail GetViewDetailOverride(Double w, uint clipIndex, ITrack track);

        /// <summary>
        /// Three render levels: a simple pass per clip, a block for an object type, and a full
        /// render by clip index.
        /// </summary>
        void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected);
        void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected);
        void RenderFull(DrawingContext dc, Rect rect, uint clipIndex);

        /// <summary>
        /// Must be assigned before rendering, since rendering depends on the sequence and track
        /// structure.
        /// </summary>
        SequenceModel SequenceModel
        {
            get;
            set;
        }
        ITrackViewStructure TrackStructure
        {
            get;
            set;
        }
    }
}
