/*
 * Holds five public static uint fields. Other files import the class under the alias DL. The
 * fields are mutable, not constants.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class DL
    {
        public static uint StorylineUser             = 806;
        public static uint StorylineModel            = 1;
        public static uint StorylineNavigation       = 2;
        public static uint StorylinePanelLayout      = 3;
        public static uint StorylineDZDetection      = 4;
    }
}
