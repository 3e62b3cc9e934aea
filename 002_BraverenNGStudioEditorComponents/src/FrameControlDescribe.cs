/*
 * Holds the nine handle points of a frame control: four corners, four edge points and a rotation
 * handle 20 units above the top edge. All of them are built from left, right, top and bottom
 * values. The edge points take 0 for their other coordinate, so they are edge midpoints only when
 * the bounds are centred on the origin. OffSet and Rotate then move all nine points together.
 */
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class FrameControlDescribe
    {
        public FrameControlDescribe()
        {
        }

        /// <summary>
        /// Example: (-50, 50, -30, 30) gives TLPt (-50,-30), BRPt (50,30), TPt (0,-30), RPt (50,0)
        /// and RotatePt (0,-50).
        /// </summary>
        public FrameControlDescribe(double l, double r, double t, double b)
        {
            TLPt = new Point(l, t);
            TRPt = new Point(r, t);
            BLPt = new Point(l, b);
            BRPt = new Point(r, b);

            TPt = new Point(0, t);
            RPt = new Point(r, 0);
            BPt = new Point(0, b);
            LPt = new Point(l, 0);

            //Top
            RotatePt = new Point(0, t - 20);
        }

        /// <summary>
        /// Adds pt to each of the nine points; the private overload replaces each Point in place
        /// through its ref parameter.
        /// </summary>
        public void OffSet(Point pt)
        {
            OffSet(pt, ref RotatePt);
            OffSet(pt, ref TLPt);
            OffSet(pt, ref TRPt);
            OffSet(pt, ref BLPt);
            OffSet(pt, ref BRPt);
            OffSet(pt, ref TPt);
            OffSet(pt, ref LPt);
            OffSet(pt, ref RPt);
            OffSet(pt, ref BPt);
        }

        /// <summary>
        /// Every point, the rotation handle included, is passed through
        /// SequenceHelper.RotationPoint with the same angle.
        /// </summary>
        public void Rotate(double rotate)
        {
            TLPt = SequenceHelper.RotationPoint(TLPt, rotate);
            TRPt = SequenceHelper.RotationPoint(TRPt, rotate);
            BLPt = SequenceHelper.RotationPoint(BLPt, rotate);
            BRPt = SequenceHelper.RotationPoint(BRPt, rotate);

            TPt = SequenceHelper.RotationPoint(TPt, rotate);
            RPt = SequenceHelper.RotationPoint(RPt, rotate);
            BPt = SequenceHelper.RotationPoint(BPt, rotate);
            LPt = SequenceHelper.RotationPoint(LPt, rotate);
            RotatePt = SequenceHelper.RotationPoint(RotatePt, rotate);
        }

        /// <summary>
        /// Public fields rather than properties, which lets OffSet pass them by ref.
        /// </summary>
        public Point RotatePt;
        public Point TLPt;
        public Point TRPt;
        public Point BLPt;
        public Point BRPt;
        public Point TPt;
        public Point LPt;
        public Point RPt;
        public Point BPt;

        private void OffSet(Point pt, ref Point target)
        {
            target = new Point(target.X + pt.X, target.Y + pt.Y);
        }
    }
}
