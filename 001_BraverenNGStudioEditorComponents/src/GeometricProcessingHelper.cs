/*
 * Chains the geometric image operators taken from an ImageOperations set. It precomputes the image
 * size before and after each step, along with the crop rectangle that survives all steps. Points,
 * relative points and rectangles can then be mapped forward from the source up to a chosen
 * operator, or backward from that operator to the source, with each step using the size it
 * received as input. Apply runs the active non-geometric RTFx operators and then one combined
 * geometric effect, built from the summed rotation and the final clipping, as a single
 * RTFx2Wrapper job. Static helpers cover corner sorting, line intersection, bounding rectangles
 * and splitting a combined rotation and crop back into separate operators.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Helper class for geometric image effects
    /// With this class it should be possible to apply geometric processings chained
    /// without having wo worry about other geometrical effects
    /// </summary>
    public class GeometricProcessingHelper
    {
        /// <summary>
        /// Crop rectangle left after every operator's ResultCropping has been applied. It starts as
        /// the whole source image.
        /// </summary>
        private Rect _rFinalClipping;

        //Extracted geometric image processing objects (optimized for caching)
        //transformations are applied beginning from 0 (the original object) by increasing index order
        ImageOperations _geooperations;

        // Variable to hold source and destination dimensions
        private Size[] _processedsizes;

        /// <summary>
        /// Fills _processedsizes so that entry i is operator i's input size and entry i+1 is its
        /// output size. When bFinalClipping is set, a FinalClipping operator is appended to the
        /// chain. In both cases the array ends up exactly one longer than _geooperations, which the
        /// index arithmetic in the mapping methods relies on.
        /// </summary>
        public GeometricProcessingHelper(ImageOperations operations, Size source, bool bFinalClipping)
        {
            //extracted operators
            _geooperations = operations.CreateExtractedGeoProcessing();
            if (!bFinalClipping)
            {
                _processedsizes = new Size[_geooperations.Count + 1];
            }
            else
            {
                // Count + 2 is used here because the FinalClipping appended below raises Count by
                // one.
                _processedsizes = new Size[_geooperations.Count + 2];
            }

            int iIndex = 0;
            _processedsizes[iIndex] = source;
            // Rect(Size) places the rectangle at origin 0,0, so the clipping starts as the full
            // source image.
            _rFinalClipping = new Rect(source);

            // Computing output image dimensions by starting with the input image size and apply one 
            // by one the transformations contained in the list the result of one step is the input of the
            // following one
            //Also Apply Cropping for Clipping Information
            Point tl, tr, bl, br;

            GetCorners(source, out tl, out tr, out bl, out br);
            foreach (IImageGeometryOperator geoOp in _geooperations)
            {
                // Each operator receives the size produced by the step before it, never the
                // original source size.
                _processedsizes[iIndex + 1] = geoOp.ResultDimensions(_processedsizes[iIndex]);
                // Cropping is refined in chain order, with each operator mapping the current
                // rectangle given its own input size.
                _rFinalClipping = geoOp.ResultCropping(_processedsizes[iIndex], _rFinalClipping);
                geoOp.TransformPoint(_processedsizes[iIndex], tl);
                iIndex++;
            }
            if (bFinalClipping)
            {
                // FinalClipping is built from the last output size and the accumulated crop, then
                // becomes one more operator in the chain, so the point mapping methods and Apply
                // include it.
                FinalClipping fc = new FinalClipping(_processedsizes[iIndex], _rFinalClipping);
                _geooperations.Add(fc);
                _processedsizes[iIndex + 1] = fc.ResultDimensions(_processedsizes[iIndex]);
            }
        }

        public Rect FinalClipping
        {
            get { return _rFinalClipping; }
        }

        public Size GetResultSize()
        {
            // The last entry is the output size of the whole chain, including FinalClipping when
            // it was added.
            return _processedsizes[_processedsizes.Length - 1];
        }

        /// <summary>
        /// Because the geometric processing is applied chained one after another it is possible to specify 
        /// a image operator at which the chain should be stopped
        /// </summary>
        /// <param name="SourcePoint">Point on source image which should be transformed to the resulting image</param>
        /// <param name="EndWith">Operator at which the chain should be stopped</param>
        /// <returns></returns>
        public Point GetResultPoint(Point SourcePoint, IImageOperator EndWith)
        {
            Point result = SourcePoint;
            int counter = 0;
            // Applies operators in list order, each with its own input size, and includes EndWith
            // before stopping. An EndWith that is null or not in the chain maps through every
            // operator. Example: with operators A, B, C and EndWith B, the point goes through A
            // using size 0 and B using size 1, and C is skipped.
            foreach (IImageGeometryOperator op in _geooperations)
            {
                result = op.TransformPoint(_processedsizes[counter], result);
                counter++;
                if (op == EndWith)
                    break;
            }
            return result;
        }

        public Point GetSourcePoint(Point ResultPoint, IImageOperator StartAt)
        {
            Point result = ResultPoint;
            // StartAt is included: inversion begins at its index and walks back to operator 0,
            // each step using that operator's input size. An unknown StartAt starts from the last
            // operator and so undoes the whole chain.
            int iIndex = _geooperations.IndexOf(StartAt);
            if (iIndex == -1)
                iIndex = _geooperations.Count-1;

            for (int i = iIndex; i >= 0; i--)
            {
                result = ((IImageGeometryOperator)_geooperations[i]).InvertTransformPoint(_processedsizes[i], result);
            }

            return result;
        }

        /// <summary>
        /// Because the geometric processing is applied chained one after another it is possible to specify 
        /// a image operator at which the chain should be stopped
        /// </summary>
        /// <param name="SourcePoint">Point on source image which should be transformed to the resulting image</param>
        /// <param name="EndWith">Operator at which the chain should be stopped</param>
        /// <returns></returns>
        public RelPoint GetResultRelPoint(RelPoint SourcePoint, IImageOperator EndWith)
        {
            // The relative point is made absolute against the source size before it is mapped
            // forward.
            Point result = SourcePoint.ToPoint(_processedsizes[0]);
            result = GetResultPoint(result, EndWith);

            // Repeats GetResultPoint's stopping rule so the result is made relative to the size
            // after EndWith. For example, EndWith at index 1 uses _processedsizes[2], and an
            // unknown EndWith uses the final size.
            int iIndex = _geooperations.IndexOf(EndWith);
            if (iIndex == -1)
                iIndex = _geooperations.Count-1;

            return new RelPoint(_processedsizes[iIndex+1], result);
        }

        public RelPoint GetSourceRelPoint(RelPoint ResultPoint, IImageOperator StartAt)
        {
            int iIndex = _geooperations.IndexOf(StartAt);
            if (iIndex == -1)
                iIndex = _geooperations.Count-1;

            // The point is made absolute against StartAt's output size, inverted back through the
            // chain, and returned relative to the source size _processedsizes[0].
            Point result = ResultPoint.ToPoint(_processedsizes[iIndex+1]);
            result = GetSourcePoint(result, StartAt);

            return new RelPoint(_processedsizes[0], result);
        }

        /// <summary>
        /// Apply geometric processing operations to a given image
        /// </summary>
        /// <param name="SourceImage"></param>
        /// <returns></returns>
        public BitmapSource Apply(BitmapSource SourceImage)
        {
            // result remains the input image when no effect joins the job, because RunJob is only
            // called once something has been added.
            BitmapSource result = SourceImage;
            RTFx2Wrapper wrapper = new RTFx2Wrapper();
            bool bDone = false;
            
            wrapper.InitJob();
            foreach (IImageOperator op in _geooperations)
            {
                // Only active RTFx operators that are not geometric are queued here, in chain
                // order. Geometric ones are folded into one combined effect below, and other
                // operator types contribute nothing.
                if (op is RTFxImageOperator && !(op is RTFxGeometricImageOperator) && op.IsActive)
                {
                    wrapper.AddEffectToJob((op as RTFxImageOperator).GetRTFxEffect());
                    bDone = true;
                }
            }
            {
                // The combined geometric effect is always queued after all non-geometric effects.
                RTFxGeometricImageOperator op = GetCombinedGeoEffect();
                if (op != null && op.IsActive)
                {
                    wrapper.AddEffectToJob(op.GetRTFxEffect());
                    bDone = true;
                }
                if (bDone)
                    wrapper.RunJob(SourceImage, ref result);
                // CleanJob runs whether or not the job ran, before the result is returned.
                wrapper.CleanJob();
                return result;
            }
        }

        public RTFxGeometricImageOperator GetCombinedGeoEffect()
        {
            //only one geometric image processing works with combined geometric operator
            RTFxGeometricImageOperator combinedgeo = null;
            // Rotations from ImageRotate and ImageStraighten are summed. For example, a Rotate of
            // 90 and a straighten Angle of 3.5 give 93.5 for the combined operator.
            double rotateangle = 0;
            Size source = Size.Empty;
            Rect cropping = Rect.Empty;
            foreach (IImageOperator op in _geooperations)
            {
                if (op is IImageGeometryOperator && op.IsActive)
                {
                    if (op is ImageRotate)
                    {
                        rotateangle = rotateangle + (op as ImageRotate).Rotate;
                    }
                    else if (op is ImageStraighten)
                    {
                        rotateangle = rotateangle + (op as ImageStraighten).Angle;
                    }
                    else if (op is FinalClipping)
                    {
                        // Source size and cropping come only from a FinalClipping operator, taken
                        // from the last active one if several exist. Without one they stay
                        // Size.Empty and Rect.Empty.
                        source = (op as FinalClipping).SourceDimensions(Size.Empty);
                        cropping = (op as FinalClipping).ResultCropping(Size.Empty, Rect.Empty);
                    }
                }
            }
            // A combined operator is created even when no geometric operator was active, with zero
            // rotation and empty size and crop.
            combinedgeo = new CombinedGeoProcessing(source, cropping, rotateangle);
            if (combinedgeo != null)
                combinedgeo.GetRTFxEffect();
            return combinedgeo;
        }

        /// <summary>
        /// Split an already combined geometry into separat rotate, straighten and crop geometries
        /// </summary>
        /// <param name="ImgSize"></param>
        /// <param name="iEP"></param>
        /// <param name="iic"></param>
        /// <param name="iir"></param>
        /// <param name="iist"></param>
        public static void SplitCombinedGeometry(Size ImgSize, IOperatorProperty iEP, ImageCrop iic, ImageRotate iir, ImageStraighten iist)
        {
            //sanity check
            if (iEP.ID != ImageOperator.Image2dID)
                return;
            //get the combined rotation from props
            double rotate = (iEP.GetParameter(6).InterpolatedValue(0) as TypedParameterValue<double>).Value;

            // Parameter 6 holds the combined angle, read at 0, and iir, iist and iic are each
            // optional. The whole part is the angle truncated toward zero to a multiple of 90,
            // moved up by 90 when more than 20 remains. For example, 115 gives 90 with 25 left, so
            // it becomes 180 with -65 remaining, while 95 gives 90 with 5 remaining.
            if (iir != null)
            {
                int i90 = ((int)(rotate / 90)) * 90;
                if (rotate - i90 > 20) i90 = i90 + 90;
                iir.Rotate = i90;
                rotate = rotate - i90;
            }
            if (iist != null)
            {
                // C# % keeps the sign of the dividend, so a remainder of -65 stays -65. Without a
                // rotate operator the full angle is reduced here instead, so 95 becomes 5.
                double r = rotate % 90;
                iist.ApplyAngle(r);
            }
            if (iic != null)
            {
                // The crop is expressed in a fixed 100 by 100 space. Each side's parameter is
                // divided by 100, and width and height are what remains after subtracting both
                // opposite sides. For example, left 500 and right 1000 give x 5 and width 85.
                Size imgsize = new Size(100,100);
                // Parameters 2, 0, 3 and 1 are read as left, top, right and bottom.
                double cropLeft = (iEP.GetParameter(2).InterpolatedValue(0) as TypedParameterValue<double>).Value * (1.0 / 100.0);
                double cropTop = (iEP.GetParameter(0).InterpolatedValue(0) as TypedParameterValue<double>).Value * (1.0 / 100.0);
                double cropRight = (iEP.GetParameter(3).InterpolatedValue(0) as TypedParameterValue<double>).Value * (1.0 / 100.0);
                double cropBottom = (iEP.GetParameter(1).InterpolatedValue(0) as TypedParameterValue<double>).Value * (1.0 / 100.0);
                Rect r = new Rect(cropLeft, cropTop, (100.0 - cropLeft - cropRight), (100.0 - cropTop - cropBottom));
                iic.SetTargetRect(imgsize, r, true);
            }
        }

        /// <summary>
        /// Conversion for lists containing geometric information (points, relpoints, rects) from the specified operator back to source
        /// </summary>
        /// <param name="geobjects">list containing points, relpoints, rects or FinalGeoDimensions</param>
        /// <param name="StartAt">Input for geometric information is at the specified operator</param>
        public void ObjectListToSource(object[] geobjects, IImageOperator StartAt)
        {
            // Elements are replaced in place, and each is tested against Point, RelPoint, Rect and
            // FinalGeoDimensions in turn. Null entries and other types are left unchanged.
            for (int i = 0; i < geobjects.Length; i++)
            {
                if (geobjects[i] is Point)
                {
                    geobjects[i] = GetSourcePoint((Point)geobjects[i], StartAt);
                }
                if (geobjects[i] is RelPoint)
                {
                    geobjects[i] =
                       GetSourceRelPoint((RelPoint)geobjects[i], StartAt);
                }
                // The four corners are mapped separately and replaced by their axis-aligned
                // bounding box, so a rotation in the chain yields a larger rectangle rather than a
                // rotated one.
                if (geobjects[i] is Rect)
                {
                    Rect r = (Rect)geobjects[i];
                    Point tl = GetSourcePoint(r.TopLeft, StartAt);
                    Point tr = GetSourcePoint(r.TopRight, StartAt);
                    Point bl = GetSourcePoint(r.BottomLeft, StartAt);
                    Point br = GetSourcePoint(r.BottomRight, StartAt);

                    geobjects[i] = BoundingRect(tl, tr, bl, br);
                }
                // FinalGeoDimensions is not mapped; it receives the precomputed final clipping
                // whatever StartAt is.
                if (geobjects[i] is FinalGeoDimensions)
                {
                    (geobjects[i] as FinalGeoDimensions).Rect = _rFinalClipping;
                }
            }
        }

        /// <summary>
        /// Conversion for lists containing geometric information (points, relpoints, rects) from source to the specified operator
        /// </summary>
        /// <param name="geobjects">list containing points, relpoints, rects or FinalGeoDimensions</param>
        /// <param name="EndWith">Output for geometric information should be at the specified operator</param>
        public void ObjectListToResult(object[] geobjects, IImageOperator EndWith)
        {
            // Forward counterpart of ObjectListToSource, where EndWith follows GetResultPoint's
            // inclusive stopping rule.
            for (int i = 0; i < geobjects.Length; i++)
            {
                if (geobjects[i] is Point)
                {
                    geobjects[i] = GetResultPoint((Point)geobjects[i], EndWith);
                }
                if (geobjects[i] is RelPoint)
                {
                    geobjects[i] =
                       GetResultRelPoint((RelPoint)geobjects[i], EndWith);
                }
                if (geobjects[i] is Rect)
                {
                    Rect r = (Rect)geobjects[i];
                    Point tl = GetResultPoint(r.TopLeft, EndWith);
                    Point tr = GetResultPoint(r.TopRight, EndWith);
                    Point bl = GetResultPoint(r.BottomLeft, EndWith);
                    Point br = GetResultPoint(r.BottomRight, EndWith);

                    geobjects[i] = BoundingRect(tl, tr, bl, br);
                }
                if (geobjects[i] is FinalGeoDimensions)
                {
                    (geobjects[i] as FinalGeoDimensions).Rect = _rFinalClipping;
                }
            }
        }

        //distance between points p1 and p2
        public static double Distance(Point p1, Point p2)
        {
            // Euclidean distance: (0,0) to (3,4) gives 5.
            return Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
        }
 
        //greater distance on isotope distance metrics for quadrangle
        public static  double GetGreaterD1Distance(Point p1, Point p2)
        {
            // Largest single-axis difference: (0,0) to (3,4) gives 4.
            return Math.Max(Math.Abs(p1.X - p2.X), Math.Abs(p1.Y - p2.Y));
        }

        private static void SwapPointCoords(ref Point p1, ref Point p2)
        {
            double tempX = p1.X;
            p1.X = p2.X;
            p2.X = tempX;
            double tempY = p1.Y;
            p1.Y = p2.Y;
            p2.Y = tempY;
        }

        public static void SortCorners(ref Point tl, ref Point tr, ref Point bl, ref Point br)
        {
            // Greedy selection against the corners of the bounding box. The point nearest its
            // top-left goes to tl, the nearest of the remaining three to its top-right goes to tr,
            // and the nearer of the last two to its bottom-left goes to bl. Strict comparisons
            // keep the current order on ties.
            Rect bRect = BoundingRect(tl, tr, bl, br);
            Point pTopLeft = bRect.TopLeft;

            // mindistancetl is updated after each swap, so later comparisons measure the point now
            // held in tl.
            double mindistancetl = Distance(pTopLeft, tl);
            if (mindistancetl > Distance(pTopLeft, tr))
            {
                mindistancetl = Distance(pTopLeft, tr);
                SwapPointCoords(ref tl, ref tr);
            }
            if (mindistancetl > Distance(pTopLeft, bl))
            {
                mindistancetl = Distance(pTopLeft, bl);
                SwapPointCoords(ref tl, ref bl);
            }
            if (mindistancetl > Distance(pTopLeft, br))
            {
                SwapPointCoords(ref tl, ref br);
            }

            Point pTopRight = bRect.TopRight;

            double mindistancetr = Distance(pTopRight, tr);
            if (mindistancetr > Distance(pTopRight, bl))
            {
                mindistancetr = Distance(pTopRight, bl);
                SwapPointCoords(ref tr, ref bl);
            }
            if (mindistancetr > Distance(pTopRight, br))
            {
                SwapPointCoords(ref tr, ref br);
            }

            Point pBottomLeft = bRect.BottomLeft;

            double mindistancebl = Distance(pBottomLeft, bl);
            if (mindistancebl > Distance(pBottomLeft, br))
            {
                SwapPointCoords(ref bl, ref br);
            }
        }

        public static Point GetCenter(Point tl, Point br)
        {
            // Midpoint of the two points: (0,0) and (10,4) give (5,2).
            return new Point(tl.X + (br.X - tl.X) / 2.0, tl.Y + (br.Y - tl.Y) / 2.0);
        }

        public static Point GetCenter(Size SourceDimensions)
        {
            // Centre of an image whose origin is 0,0.
            return new Point(SourceDimensions.Width / 2.0, SourceDimensions.Height / 2.0);
        }

        /// <summary>
        /// Intersects the infinite lines through f1,f2 and g1,g2 using slope and intercept, with a
        /// vertical line handled separately. Returns (0,0) when both lines are vertical or the
        /// slopes are equal, including identical lines. Example: (0,0)-(2,2) against (0,2)-(2,0)
        /// gives slopes 1 and -1 and intercepts 0 and 2, so x = 2/2 = 1 and y = 1.
        /// </summary>
        public static Point InterSection(Point f1, Point f2, Point g1, Point g2)
        {
            //vertical lines
            if ((f1.X == f2.X) && (g1.X == g2.X))
                return new Point(0,0);
            // f is vertical, so the result lies on g at x = f1.X. Coincident f1 and f2 also take
            // this branch.
            if (f1.X == f2.X)
            {
                double b = ((g2.Y - g1.Y) / (g2.X - g1.X));
                double constant = g2.Y - g2.X * b;
                return new Point(f1.X, b * f1.X + constant);
            }
            if (g1.X == g2.X)
            {
                double a = ((f2.Y - f1.Y) / (f2.X - f1.X));
                double constant = f2.Y - f2.X * a;
                return new Point(g1.X, a * g1.X + constant);
            }

            double a_ = ((f2.Y - f1.Y) / (f2.X - f1.X));
            double constanta_ = f2.Y - f2.X * a_;
            double b_ = ((g2.Y - g1.Y) / (g2.X - g1.X));
            double constantb_ = g2.Y - g2.X * b_;
            //parallel lines
            if (a_ == b_)
                return new Point(0, 0);

            //Intersection
            double x = (constantb_ - constanta_) / (a_ - b_);
            double y = x * a_ + constanta_;
            return new Point(x, y);
        }

        public static Point FindCloserIntersection(Point center, Point newegde, Point e1, Point e2, Point e3)
        {
            // Both candidates lie on the line through center and newegde. The one nearer center is
            // returned, and p2 wins a tie.
            Point p1 = InterSection(center, newegde, e1, e2);
            Point p2 = InterSection(center, newegde, e2, e3);
            Vector v1 = p1 - center;
            Vector v2 = p2 - center;
            if (v1.Length < v2.Length)
                return p1;
            return p2;
        }

        public static void GetBoundingRectCorners(ref Point rtl, ref Point rtr, ref Point rbl, ref Point rbr)
        {
            // The four ref points are overwritten with the corners of their axis-aligned bounding
            // box, built from the minima and maxima of all four.
            Point ltl = rtl;
            Point lbr = rtl;
            ltl.X = Math.Min(ltl.X, rtr.X);
            ltl.Y = Math.Min(ltl.Y, rtr.Y);
            ltl.X = Math.Min(ltl.X, rbl.X);
            ltl.Y = Math.Min(ltl.Y, rbl.Y);
            ltl.X = Math.Min(ltl.X, rbr.X);
            ltl.Y = Math.Min(ltl.Y, rbr.Y);
            lbr.X = Math.Max(lbr.X, rtr.X);
            lbr.Y = Math.Max(lbr.Y, rtr.Y);
            lbr.X = Math.Max(lbr.X, rbl.X);
            lbr.Y = Math.Max(lbr.Y, rbl.Y);
            lbr.X = Math.Max(lbr.X, rbr.X);
            lbr.Y = Math.Max(lbr.Y, rbr.Y);
            Rect res = new Rect(ltl, lbr);
            rtl = res.TopLeft;
            rtr = res.TopRight;
            rbl = res.BottomLeft;
            rbr = res.BottomRight;
        }

        public static Rect BoundingRect(Point tl, Point tr, Point bl, Point br)
        {
            // Uses the same min and max scan as GetBoundingRectCorners but returns a Rect, so the
            // order of the four inputs does not matter.
            Point ltl = new Point();
            ltl.X = tl.X;
            ltl.X = Math.Min(ltl.X, tr.X);
            ltl.X = Math.Min(ltl.X, bl.X);
            ltl.X = Math.Min(ltl.X, br.X);
            ltl.Y = tl.Y;
            ltl.Y = Math.Min(ltl.Y, tr.Y);
            ltl.Y = Math.Min(ltl.Y, bl.Y);
            ltl.Y = Math.Min(ltl.Y, br.Y);
            Point lbr = new Point();
            lbr.X = tl.X;
            lbr.X = Math.Max(lbr.X, tr.X);
            lbr.X = Math.Max(lbr.X, bl.X);
            lbr.X = Math.Max(lbr.X, br.X);
            lbr.Y = tl.Y;
            lbr.Y = Math.Max(lbr.Y, tr.Y);
            lbr.Y = Math.Max(lbr.Y, bl.Y);
            lbr.Y = Math.Max(lbr.Y, br.Y);
            return new Rect(ltl, lbr);
        }

        public static void GetCorners(Rect r, out Point tl, out Point tr, out Point bl, out Point br)
        {
            tl = r.TopLeft;
            tr = r.TopRight;
            bl = r.BottomLeft;
            br = r.BottomRight;
        }

        public static void GetCorners(Size s, out Point tl, out Point tr, out Point bl, out Point br)
        {
            // Rect(Size) puts the rectangle at 0,0, so the corners run from (0,0) to (Width,
            // Height).
            GetCorners(new Rect(s), out tl, out tr, out bl, out br);
        }

    }
}
