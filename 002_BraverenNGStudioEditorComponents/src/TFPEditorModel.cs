using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The TFP editor: a roll edit of one edit point, shown with the frames left and right of it.
    /// The timeline's arrow keys roll the edit point it holds.
    /// </summary>
    public class TFPEditorModel : Model
    {
        /// <summary>The track of the edit point being rolled.</summary>
        public uint CurRollingTrackIndex { get; set; }

        /// <summary>The clip of the edit point being rolled.</summary>
        public uint CurRollingClipIndex { get; set; }

        /// <summary>Which side of the edit point the roll moves (0 the left handle).</summary>
        public int CurRollingType { get; set; }
    }
}
