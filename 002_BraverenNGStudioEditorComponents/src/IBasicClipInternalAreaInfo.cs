using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interface for providing infomation on when the cursor is over a clip frame and other features.
    /// </summary>
    public interface IBasicClipInternalAreaInfo
    {
        /// <summary>
        /// Each test takes the current mouse event, so results follow the pointer position at that
        /// event.
        /// </summary>
        bool IsMouseInAdjustFadeRegion(MouseEventArgs e);
        bool IsMouseInFadeTrimPointSelectionArea(MouseEventArgs e);
        bool IsMouseOverTransitionArea(MouseEventArgs e);
        /// <summary>
        /// The ref clipIndex and rollingType carry extra detail about the hit back to the caller.
        /// </summary>
        bool IsMouseOverRollingArea(MouseEventArgs e, ref uint clipIndex, ref int rollingType);
        /// <summary>
        /// The ref clipIndex and stretchType carry extra detail about the hit back to the caller.
        /// </summary>
        bool IsMouseOverStretchLine(MouseEventArgs e, ref uint clipIndex, ref int stretchType);
        /// <summary>
        /// These properties report state from the most recent hit test instead of taking an event.
        /// </summary>
        bool IsOverLeftTransitionDragArea { get;}
        bool IsOverRightTransitionDragArea { get;}
        bool IsOverTransition { get;}
        bool IsOverLeftTransition { get;}
        bool IsOverRightTransition { get;}
        bool IsMaskClip{get;}
    }
}
