/*
 * Scroll state for a control: an AutoScroll value plus the visible window's start and timespan,
 * each a writable Double.
 */
using System;
using System.Windows;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IBasicControlScrollInfo
    {
        Double AutoScroll
        {
            get;
            set;
        }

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
    }
}
