/*
 * Sizes the inner grab rectangles of three frames from the distances between their screen-rect
 * centres, measured pairwise with GetGreaterD1Distance. When f1's centre lies within GrabBorder of
 * both other centres, only f1 is given a rect: its screen rect inset by GrabBorder. f2 and f3 are
 * then left unchanged. Otherwise each frame gets a square on its centre, sized from its gaps to
 * the others and clipped to its own screen rect.
 */
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal static class InnerGrabCalculator
    {
        internal static void CalculateInnerGrabRects(PAZViewFrame f1, PAZViewFrame f2, PAZViewFrame f3)
        {
            Rect r = f1.ScreenRect;
            Point p1 = r.TopLeft.GetCenter(r.BottomRight);

            r = f2.ScreenRect;
            Point p2 = r.TopLeft.GetCenter(r.BottomRight);

            r = f3.ScreenRect;
            Point p3 = r.TopLeft.GetCenter(r.BottomRight);

            // Centre gaps under GrabBorder count as zero, meaning the frames are treated as overlapping.
            var dist1D = p1.GetGreaterD1Distance(p2);
            if (dist1D < GrabBorder)
                dist1D = 0d;

            var dist2D = p1.GetGreaterD1Distance(p3);
            if (dist2D < GrabBorder)
                dist2D = 0d;

            var dist3D = p2.GetGreaterD1Distance(p3);
            if (dist3D < GrabBorder)
                dist3D = 0d;

            //normal case
            if (dist1D == 0d && dist2D == 0d)
            {
                f1.InnerGrabRect = SetMaxInnerRect(f1);
                return;
            }

            // f3 takes the smaller of its two gaps even when one is zero; dist2D 40 and dist3D 0
            // give width 0, a square with no area.
            var width = System.Math.Min(dist2D, dist3D);
            f3.InnerGrabRect = Rect.Intersect(f3.ScreenRect, new Rect(p3.X - width / 2, p3.Y - width / 2, width, width));

            // For f2 a zero gap to f3 is skipped, so dist1D 30 with dist3D 0 gives 30.
            width = dist3D > 0d ? System.Math.Min(dist1D, dist3D) : dist1D;
            f2.InnerGrabRect = Rect.Intersect(f2.ScreenRect, new Rect(p2.X - width / 2, p2.Y - width / 2, width, width));

            // For f1 zero gaps are skipped in turn: dist2D 0 gives dist1D; dist2D 50 with dist1D 0
            // gives 50; gaps 20 and 50 give 20.
            width = dist2D > 0d ? (dist1D > 0 ? System.Math.Min(dist1D, dist2D) : dist2D) : dist1D;
            f1.InnerGrabRect = Rect.Intersect(f1.ScreenRect, new Rect(p1.X - width / 2, p1.Y - width / 2, width, width));
        }

        /// <summary>
        /// Frames not wider than GrabBorder + 1 collapse to a 1-wide strip at their middle: width 5
        /// becomes X+2.5, width 1. Height is handled the same way.
        /// </summary>
        internal static Rect SetMaxInnerRect(PAZViewFrame f)
        {
            var r = f.ScreenRect;
            // Insets by GrabBorder in total, half per side: a 100-wide rect becomes X+3, width 94.
            if (r.Width > GrabBorder + 1)
            {
                r.X += GrabBorder / 2;
                r.Width -= GrabBorder;
            }
            else
            {
                r.X += r.Width/2;
                r.Width = 1;
            }

            if (r.Height > GrabBorder + 1)
            {
                r.Y += GrabBorder / 2;
                r.Height -= GrabBorder;
            }
            else
            {
                r.Y += r.Height/2;
                r.Height = 1;
            }

            return r;
        }

        /// <summary>
        /// Shared by both methods, both as the gap threshold and as the total inset.
        /// </summary>
        internal static double GrabBorder = 6;
    }
}
