using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Scroll info class dedicated to the Storyline Panel, that handles the visible
    /// area with a ClipSize granularity
    /// </summary>
    internal class StorylineSoftScrollInfo : SoftScrollInfo
    {
        #region Dependency property
        /// <summary>
        /// Defines the Storyline panel associated with the scroll info
        /// </summary>
        public static readonly DependencyProperty StorylinePanelProperty =
        DependencyProperty.Register("StorylinePanel", typeof(IStorylinePanel),
        typeof(StorylineSoftScrollInfo));

        /// <summary>
        /// When unset, the line-scroll commands do nothing.
        /// </summary>
        public IStorylinePanel StorylinePanel
        {
            get { return (IStorylinePanel)GetValue(StorylinePanelProperty); }
            set { SetValue(StorylinePanelProperty, value); }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// LeftLine moves the scroll by one ClipSize instead of a constant value
        /// </summary>
        public override void LineLeft()
        {
            if (StorylinePanel != null)
            {
                // One step equals one clip width, so a click scrolls by a whole clip and not by a
                // fixed pixel amount.
                double targetPosition = HorizontalOffset - StorylinePanel.ClipSize.Width;
                SetHorizontalOffset(targetPosition);
            }
        }
        /// <summary>
        /// RightLine moves the scroll by one ClipSize instead of a constant value
        /// </summary>
        public override void LineRight()
        {
            if (StorylinePanel != null)
            {
                double targetPosition = HorizontalOffset + StorylinePanel.ClipSize.Width;
                SetHorizontalOffset(targetPosition);
            }
        }
        #endregion
    }
}
