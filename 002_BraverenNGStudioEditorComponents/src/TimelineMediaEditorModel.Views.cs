using System.Windows.Input;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// What the media editor's views read from the model besides its other pieces: whether a clip
    /// is open, its frame rate and id, and the commands the colour-grading preview forwards to.
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        /// <summary>Whether a clip is open in the editor.</summary>
        public bool IsSelectClip
        {
            get { return _source != null; }
        }

        /// <summary>The id of the clip open in the editor; null for none.</summary>
        public ID CurEditID
        {
            get { return _source == null ? null : _source.ObjectId; }
        }

        /// <summary>Frames per second of the timeline: 25 for frames of 0.04 s.</summary>
        public double FrameRate
        {
            get { return FrameLength > 0 ? 1.0 / FrameLength : 0; }
        }

        /// <summary>
        /// The seek and play of the colour-grading preview's transport, set by whoever plays the
        /// preview; the preview does nothing while they are unset.
        /// </summary>
        public ICommand ColorGradingSeekCommand { get; set; }

        public ICommand ColorGradingPlayCommand { get; set; }
    }
}
