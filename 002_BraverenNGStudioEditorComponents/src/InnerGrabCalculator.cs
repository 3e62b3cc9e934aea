using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Sizes grab areas around frame centres so overlapping frames do not steal each other's drags.
    /// </summary>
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

            // Centre gaps under br count as zero, meaning the frames are treated as overlapping.
            var dist1D = p1.GetGreaterD1Distance(p2);
            if (dist1D < br)
                dist1D = 0d;

            var dist2D = p1.GetGreaterD1Distance(p3);
            if (dist2D < br)
                dist2D = 0d;

            var dist3D = p2.GetGreaterD1Distance(p3);
            if (dist3D < br)
                dist3D = 0d;

            //normal case
            if (dist1D == 0d && dist2D == 0d)
            {
                f1.InnerGrabRect = SetMaxInnerRect(f1);
                return;
            }

            // Each square is as wide as the smallest nonzero gap to a neighbour, e.g. gaps 40 and
            // 30 give a 30-wide square, clipped to the frame.
            var width = System.Math.Min(dist2D, dist3D);
            f3.InnerGrabRect = Rect.Intersect(f3.ScreenRect, new Rect(p3.X - width / 2, p3.Y - width / 2, width, width));

            width = dist3D > 0d ? System.Math.Min(dist1D, dist3D) : dist1D;
            f2.InnerGrabRect = Rect.Intersect(f2.ScreenRect, new Rect(p2.X - width / 2, p2.Y - width / 2, width, width));

            width = dist2D > 0d ? (dist1D > 0 ? System.Math.Min(dist1D, dist2D) : dist2D) : dist1D;
            f1.InnerGrabRect = Rect.Intersect(f1.ScreenRect, new Rect(p1.X - width / 2, p1.Y - width / 2, width, width));
        }

        internal static Rect SetMaxInnerRect(PAZViewFrame f)
        {
            var r = f.ScreenRect;
            // Insets by br in total, half per side: a 100-wide rect becomes X+3, width 94.
            if (r.Width > br + 1)
            {
                r.X += br / 2;
                r.Width -= br;
            }
            else
            {
                r.X += r.Width/2;
                r.Width = 1;
            }

            if (r.Height > br + 1)
            {
                r.Y += br / 2;
                r.Height -= br;
            }
            else
            {
                r.Y += r.Height/2;
                r.Height = 1;
            }

            return r;
        }

        internal static double br = 6;
    }
}
