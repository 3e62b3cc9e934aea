/*
 * Scroll state for a clip view: the visible window's start and timespan plus the scrubber time,
 * each a writable Double.
 */
using System;
using System.Windows;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IBasicClipScrollInfo
    {        
        Double VisibleStartTime
        {
            get;
            set;
        }
        Double VisibleTimespan
        {
            get;
            set;
        }
        Double ScrubberTime
        {
            get;
            set;
        }
    }
}
