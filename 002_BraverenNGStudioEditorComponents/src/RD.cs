/*
 * Holds twelve public static uint fields that other files import under the alias RD. One is
 * written in hexadecimal, and the other eleven run from 0 to 10 in order. Because they are static
 * fields rather than constants, they can be reassigned at run time.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class RD
    {
        public static uint User             = 0x325; // = 805
        public static uint Error            = 0;
        public static uint EditAction       = 1;
        public static uint GenericPanels    = 2;
        public static uint Controls         = 3;
        public static uint Refresh          = 4;
        public static uint BasicTimelineControl  = 5;
        public static uint Timer            = 6;
        public static uint MouseMove        = 7;
        public static uint MovieeditorPerformance = 8;
        public static uint ThumbnailRefresh = 9;
        public static uint MouseStats       = 10;
    }
}
