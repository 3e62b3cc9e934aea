/*
 * Draws and handles the overlay that marks hidden scenes on a ScenesViewCustomPanel. When hiding
 * is on, OnRender walks the panel's items in order and adds up the widths of hidden scenes. It
 * draws a bar dProximityUnits wide, centred on the shifted start of each visible scene that
 * follows a hidden one, matching the panel's arrange. A double click on a scene calls
 * SetNewHiddenScene with false for whichever hidden neighbour's boundary lies nearer the click.
 * Every press on the adorner is marked handled, whether or not it was a double click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Braveren.PinnacleServices;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class ScenesViewCustomPanelAdorner : Adorner
    {
        public ScenesViewCustomPanelAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if(e.ClickCount > 1)
            {
                ScenesViewCustomPanel sv = AdornedElement as ScenesViewCustomPanel;
                int idx = sv.GetClickedItemSceneIdx(e);
                if (idx >= 0 && sv.Scenes != null)
                {
                    // The time uses the adorner's own width, which matches the panel it overlays.
                    double dTimeClick = sv.GetTimeFromX(e.GetPosition(this).X, this.ActualWidth);
                    double diffBack = double.MaxValue;
                    double diffFwrd = double.MaxValue; 
                    if(idx > 0 && sv.Scenes[idx-1].IsHidden)
                    {
                        diffBack = dTimeClick - sv.Scenes[idx-1].EndTime;
                    }
                    if(idx < sv.Scenes.Count - 1 && sv.Scenes[idx+1].IsHidden)
                    {
                        diffFwrd = sv.Scenes[idx + 1].StartTime - dTimeClick;
                    }
                    // Example: with a click at 10, a previous hidden scene ending at 8 and a next
                    // one starting at 13, diffBack is 2 and diffFwrd is 3, so idx - 1 is chosen;
                    // ties go forward.
                    if (diffBack != double.MaxValue || diffFwrd != double.MaxValue)
                        sv.Scenes.SetNewHiddenScene(diffBack < diffFwrd ? idx - 1 : idx + 1, false);
                }
            }
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            ScenesViewCustomPanel sv = AdornedElement as ScenesViewCustomPanel;
            if(sv.IsHidingScenes)
            {
                bool bPrevSceneIsHidden = false;
                double dXShift = 0;
                foreach (ContentControl uie in sv.GetInternalChildren())
                {
                    if (uie.Content is ScenesListItem)
                    {
                        ScenesListItem item = uie.Content as ScenesListItem;
                        // Items at an infinite start are not drawn, but they still set
                        // bPrevSceneIsHidden below.
                        if (!item.OrigStartTime.IsInfinity)
                        {
                            if (!item.IsHidden)
                            {
                                if (bPrevSceneIsHidden)
                                {
                                    double dXPosCalced = sv.GetXFromTime(item.StartTime, this.ActualWidth) - dXShift;
                                    dc.DrawRectangle(sv.HiddenScenesHandleBrush, null, new Rect(new Point(dXPosCalced - sv.dProximityUnits / 2, 0), new Size(sv.dProximityUnits, this.ActualHeight)));
                                }
                            }
                            if (item.IsHidden)
                            {
                                double dWidth = sv.GetWidthFromTimelength(item.Duration, this.ActualWidth);
                                // Hidden widths accumulate here so each later handle is shifted
                                // left, just as ArrangeOverride shifts the items.
                                dXShift += dWidth;
                            }
                        }
                        bPrevSceneIsHidden = item.IsHidden;
                    }
                }
            }
        }
    }
}
