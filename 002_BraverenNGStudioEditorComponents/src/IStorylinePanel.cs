/*
 * Layout contract for the panel that places storyline items. It takes its ScrollViewer and
 * placeholder insertions, reports the clip size, maps a point to a storyline index and a time to a
 * coordinate, finds children and rectangles by index, and relays out on request.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal interface IStorylinePanel
    {
        ScrollViewer ScrollOwner
        {
            set;
        }
        IEnumerable<FakeInsertionInfo> FakeInsertions
        {
            set;
        }
        Size ClipSize
        {
            get;
        }
    
        uint TranslatePoint(Point p);
        double TranslateTime(MTime time, UIElement relativeTo);
        UIElement GetChildFromIndex(uint storylineIndex);
        Rect GetRectByIndex(uint storylineIndex);

        void InvalidateLayout();
    }
}
