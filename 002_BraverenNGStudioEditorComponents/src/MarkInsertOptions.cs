/*
 * Two enums for mark insert options, each member being a single bit with its shift written in hex.
 */
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum MarkInsertOptionsEnum
    {
        None = 0x0,
        AlignIn = 1 << 0x0,
        /// <summary>
        /// 1 &lt;&lt; 0x4 is 16, so the main options use bits 0, 4, 8 and 12.
        /// </summary>
        AlignOut = 1 << 0x4,
        Slow = 1 << 0x8,
        Increase = 1 << 0xC,
    }

    public enum MarkInsertOptionsAlignSubOptionsEnum
    {
        None = 0x0,
        SourceInTrimSourceClip = 1 << 0x0,
        IgnoreSourceOut = 1 << 0x4,
        SourceInOverwriteTimeline = 1 << 0x8,
        SourceOutTrimSourceClip = 1 << 0xC,
        /// <summary>
        /// 1 &lt;&lt; 0x10 is bit 16 (65536), and the next member is bit 20.
        /// </summary>
        IgnoreSourceIn = 1 << 0x10,
        SourceOutOverwriteTimeline = 1 << 0x14,
    }
}
