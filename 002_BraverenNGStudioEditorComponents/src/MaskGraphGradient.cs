/*
 * Edits a rectangular gradient mask on a drawing canvas and keeps it in sync with an effect
 * operator's keyframed parameters. Drawing starts as a start-to-end arrow, and DrawEnd turns it
 * into a canvas-sized rectangle whose corners, rotation and gradient direction can be edited
 * through five handles or moved as a whole. Each edit updates the pixel geometry, derives
 * canvas-relative position and size with CalcPosAndSize, writes every parameter as a keyframe
 * through AsynToProperty, then redraws. GetParameterFromIOP runs the reverse path, rebuilding
 * pixel points from stored values. GetGradientImage packs the same values into a byte buffer for a
 * native call that renders the gradient bitmap.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NG.Ccmd.EditorComponentModel;
using Braveren.NGStudio.EditorComponents.EffectEditor;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskGraphGradient : MaskGraphBase
    {
        /// <summary>
        /// Absolute floor, in canvas pixels, for the rectangle's width and height when a corner is
        /// dragged.
        /// </summary>
        private const double _minRectangleSize = 2;
        /// <summary>
        /// Fraction of the canvas size used as the preferred minimum; MoveHandleTo takes the larger
        /// of this and the 2-pixel floor.
        /// </summary>
        private const double _minRectangleSizeRatio = 0.01;

        /// <summary>
        /// Corner points in the percent space produced by GraphicsHelper.ConvertToPercentPoint.
        /// Only top-left and bottom-right are serialized, since the other two follow from them for
        /// an unrotated rectangle.
        /// </summary>
        private Point _topLeftPt;
        private Point _topRightPt;
        private Point _bottomRightPt;
        private Point _bottomLeftPt;

        /// <summary>
        /// Rectangle centre offset from the canvas centre, as a fraction of canvas width and
        /// height. It is stored in the operator multiplied by 100, with the Y sign flipped.
        /// </summary>
        private double _positionX;
        private double _positionY;
        /// <summary>
        /// Rectangle size as a fraction of the canvas. A value of 1 means full width or height,
        /// which is also what GetParameterFromIOP falls back to when no value is stored.
        /// </summary>
        private double _sizeX = 1;
        private double _sizeY = 1;
        /// <summary>
        /// Rotation in degrees. It is applied only when corners are projected by
        /// GetRectPointAfterRotate and is never stored into _pointList.
        /// </summary>
        private double _rotate;
        /// <summary>
        /// Unrotated corners in canvas pixels, ordered top-left, top-right, bottom-right,
        /// bottom-left. The list stays empty until DrawEnd or CalcActualPoint fills it, and the
        /// methods that index it expect all four entries.
        /// </summary>
        private List<Point> _pointList = new List<Point>();
        /// <summary>
        /// Gradient start and end in percent space, the form written into the path parameter.
        /// </summary>
        private Point _pathStartPt;
        private Point _pathEndPt;
        /// <summary>
        /// Gradient start and end in canvas pixels. Move shifts them and RefreshStartEndPoint
        /// rescales them, so the gradient follows the rectangle.
        /// </summary>
        private Point _startPt;
        private Point _endPt;

        /// <summary>
        /// Native renderer used by GetGradientImage, which passes a zero-filled BGRA buffer of rows
        /// times columns times 4 bytes as pFeatherData for the call to fill.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(
                                int nRows,    // 输出的行数
                                int nCols,    // 输出的列数
                                int graphMode,  //模板类型
                                byte[] pData,   // 算法参数
                                byte[] pFeatherData, //矩阵数据
                                bool isFilled,  //是否填充
                                int nImageRows,
                                int nImageCols,
                                byte[] pInImageData);
        /// <summary>
        /// The setters only store the new point. Nothing is redrawn or written to the operator, so
        /// a caller must follow up with a sync or redraw itself.
        /// </summary>
        public Point StartPt
        {
            get
            {
                return _startPt;
            }
            set
            {
                if (_startPt != value)
                {
                    _startPt = value;
                }
            }
        }
        public Point EndPt
        {
            get
            {
                return _endPt;
            }
            set
            {
                if (_endPt != value)
                {
                    _endPt = value;
                }
            }
        }
        /// <summary>
        /// Stores the operator and timing, then writes the default geometry at once, so the
        /// operator holds a full set of mask parameters from creation. At this point _pointList is
        /// empty, so the path parameter carries the path point fields' default zero points.
        /// </summary>
        public MaskGraphGradient(DrawingCanvasBase parent, IOperatorProperty iop, MTime position, MTime duration)
            : base(parent)
        {
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            AsynToProperty();
        }
        /// <summary>
        /// Builds one AddOrModifyKeyAndAnchorables action per parameter, all keyed at _position
        /// relative to the operator with linear interpolation. It applies them in a single
        /// ModifyOperator call whose result replaces _iop. Callers must run CalcPosAndSize first so
        /// the stored position and size match the current rectangle.
        /// </summary>
        protected void AsynToProperty()
        {
            IOperatorPropertyHelper iopHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> opis = new List<OperatorInterpolationAction>();
            OperatorInterpolationAction opi;
            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID;
            // Stored as a percentage, so a centre offset of 0.15 canvas widths is written as 15.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _positionX * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID;
            // The Y offset is negated here and negated again in GetParameterFromIOP. A shape above
            // the canvas centre, which has a negative pixel offset, is therefore stored as a
            // positive value.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, -_positionY * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID;
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeX * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID;
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeY * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID;
            // Rotation goes out in degrees with no scaling.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _rotate), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID;
            // The path is the 40-byte layout built by PathToArray, which also refreshes the
            // percent-space points from the current pixel geometry.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray()), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID;
            // Both flags are stored as Int32 values of 0 or 1.
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            opi = new OperatorInterpolationAction();
            opi.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            opi.ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
            opi.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Default);
            opis.Add(opi);

            _iop = iopHelper.ModifyOperator(IOP, opis.ToArray(), MTime.Zero);
        }
        public override void Draw(DrawingContext drawingContext)
        {
            DrawGradient(drawingContext);
        }
        /// <summary>
        /// Returns early when the parent is not a MaskDrawingCanvas or the effect is hidden. Before
        /// DrawEnd only the white start dot, direction line and arrowhead are shown. Afterwards the
        /// handles, dashed outline, rendered gradient and rotate-handle stem are drawn.
        /// </summary>
        private void DrawGradient(DrawingContext drawingContext)
        {
            MaskDrawingCanvas effectCanvas = this.ParentDrawingCanvas as MaskDrawingCanvas;
            if (null == effectCanvas)
                return;
            if (!IsDisplayEffect)
            {
                return;
            }
            if (!IsCompleteGraph)
            {
                drawingContext.DrawEllipse(new SolidColorBrush(Colors.White), null, _startPt, 4, 4);
                Pen pen = new Pen(new SolidColorBrush(Colors.White), 1);
                drawingContext.DrawLine(pen, _startPt, _endPt);
                // Each barb is 10 pixels long; see GetArrowPoint.
                List<Point> arrowPoints = GetArrowPoint(10);
                drawingContext.DrawLine(pen, _endPt, arrowPoints[0]);
                drawingContext.DrawLine(pen, _endPt, arrowPoints[1]);
            }
            else
            {
                // Corners are projected through the current rotation, so the outline matches what
                // Contains and the handles use.
                List<Point> ptList = GetRectPointAfterRotate();

                for (int i = 1; i <= HandleCount; i++)
                {
                    DrawTracker(drawingContext, GetHandle(i), _internalBrush);
                }

                Pen PenFocus = new Pen(_internalBrush, 1);
                PenFocus.DashStyle = System.Windows.Media.DashStyles.Dash;
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    // The figure is closed, so the outline returns from bottom-left to top-left
                    // without an extra segment.
                    ctx.BeginFigure(ptList[0], true, true);
                    PointCollection cptCollection = new PointCollection();
                    for (int i = 1; i < ptList.Count; i++)
                    {
                        cptCollection.Add(ptList[i]);
                    }
                    ctx.PolyLineTo(cptCollection, true, true);
                }
                drawingContext.DrawGeometry(null, PenFocus, geometry);

                // The bitmap has the canvas's pixel size and is drawn over the whole canvas.
                // Rendering it also rewrites the percent-space path fields through CalcPathPoint.
                BitmapSource gradientImage = GetGradientImage(true);
                drawingContext.DrawImage(gradientImage, new Rect(0, 0, this.ParentDrawingCanvas.ActualWidth, this.ParentDrawingCanvas.ActualHeight));

                // ptList[0] and ptList[1] are the rotated top-left and top-right corners, the same
                // pair GetHandle uses to place the rotate handle.
                Point midPt = new Point((ptList[0].X + ptList[1].X) / 2, (ptList[0].Y + ptList[1].Y) / 2);
                drawingContext.DrawLine(new Pen(_internalBrush, 1), midPt, GetHandle(5));
            }

        }
        private void DrawTracker(DrawingContext drawingContext, Point center, SolidColorBrush handleBrush)
        {
            drawingContext.DrawEllipse(handleBrush, null, center, 3.0, 3.0);
        }
        /// <summary>
        /// Handle 0 means a body drag, and point is treated as a delta passed straight to Move. For
        /// other handles the mouse point is rotated by +_rotate about the rectangle centre. This
        /// undoes the -_rotate that GetRectPointAfterRotate applies, so clamping and resizing
        /// happen in the unrotated frame. Non-zero handle numbers, including unknown ones, end with
        /// CalcPosAndSize, AsynToProperty and RefreshDrawing in that order, and null is always
        /// returned.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            if (0 == handleNumber)
            {
                this.Move(point.X, point.Y);
                return null;
            }
            double radian = _rotate / 180 * Math.PI;
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            MaskDrawingCanvas effectCanvas = this.ParentDrawingCanvas as MaskDrawingCanvas;

            // Centre of the unrotated rectangle from its top-left and bottom-right corners, the
            // same pivot GetRectPointAfterRotate uses.
            Point referPoint = new Point((_pointList[0].X + _pointList[2].X) / 2, (_pointList[0].Y + _pointList[2].Y) / 2);
            Point rotatePoint = GraphicsHelper.RotatePoint(point, radian, referPoint);
            Point pt1 = _pointList[0];
            Point pt2 = _pointList[1];
            Point pt3 = _pointList[2];
            Point pt4 = _pointList[3];
            // The minimum size is 1% of the canvas but never under 2 pixels. A 1920-pixel-wide
            // canvas gives 19.2, and a 150-pixel one gives 2.
            double minRectangleWidth = (_minRectangleSizeRatio * effectCanvas.Width) < _minRectangleSize ? _minRectangleSize : (_minRectangleSizeRatio * effectCanvas.Width);
            double minRectangleHeight = (_minRectangleSizeRatio * effectCanvas.Height) < _minRectangleSize ? _minRectangleSize : (_minRectangleSizeRatio * effectCanvas.Height);
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    // The dragged corner is clamped to stay at least the minimum width left of the
                    // right edge and the minimum height above the bottom edge. This keeps the
                    // rectangle from inverting or collapsing.
                    if (rotatePoint.X > pt2.X - minRectangleWidth)
                    {
                        rotatePoint.X = pt2.X - minRectangleWidth;
                    }
                    if (rotatePoint.Y > pt4.Y - minRectangleHeight)
                    {
                        rotatePoint.Y = pt4.Y - minRectangleHeight;
                    }
                    // Moving a corner also moves the two neighbours that share its X and its Y, so
                    // the four points remain an axis-aligned rectangle.
                    pt1.X = pt4.X = rotatePoint.X;
                    pt1.Y = pt2.Y = rotatePoint.Y;
                    ResizeGradient(handle, pt1, pt2, pt3, pt4);
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    if (rotatePoint.X < pt1.X + minRectangleWidth)
                    {
                        rotatePoint.X = pt1.X + minRectangleWidth;
                    }
                    if (rotatePoint.Y > pt3.Y - minRectangleHeight)
                    {
                        rotatePoint.Y = pt3.Y - minRectangleHeight;
                    }
                    pt2.X = pt3.X = rotatePoint.X;
                    pt2.Y = pt1.Y = rotatePoint.Y;
                    ResizeGradient(handle, pt1, pt2, pt3, pt4);
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    if (rotatePoint.X < pt4.X + minRectangleWidth)
                    {
                        rotatePoint.X = pt4.X + minRectangleWidth;
                    }
                    if (rotatePoint.Y < pt2.Y + minRectangleHeight)
                    {
                        rotatePoint.Y = pt2.Y + minRectangleHeight;
                    }
                    pt3.X = pt2.X = rotatePoint.X;
                    pt3.Y = pt4.Y = rotatePoint.Y;
                    ResizeGradient(handle, pt1, pt2, pt3, pt4);
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    if (rotatePoint.X > pt3.X - minRectangleWidth)
                    {
                        rotatePoint.X = pt3.X - minRectangleWidth;
                    }
                    if (rotatePoint.Y < pt1.Y + minRectangleHeight)
                    {
                        rotatePoint.Y = pt1.Y + minRectangleHeight;
                    }
                    pt4.X = pt1.X = rotatePoint.X;
                    pt4.Y = pt3.Y = rotatePoint.Y;
                    ResizeGradient(handle, pt1, pt2, pt3, pt4);
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    // Rotation only changes _rotate and leaves the corners in place. The new angle
                    // comes from GraphicsHelper.GetGraphRotate using the raw, unrotated mouse
                    // point.
                    _rotate = GraphicsHelper.GetGraphRotate(point, referPoint, _rotate);
                    break;
                default:
                    break;
            }
            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
            return null;
        }
        /// <summary>
        /// Replaces the corner list with the resized rectangle. It then rescales the gradient
        /// points using the old position of the dragged corner and the opposite corner, which a
        /// corner drag leaves in place.
        /// </summary>
        private void ResizeGradient(GraphHandleNumber handle, Point tl, Point tr, Point br, Point bl)
        {
            Point oldTL = _pointList[0];
            Point oldTR = _pointList[1];
            Point oldBR = _pointList[2];
            Point oldBL = _pointList[3];

            _pointList.Clear();
            _pointList.Add(tl);
            _pointList.Add(tr);
            _pointList.Add(br);
            _pointList.Add(bl);

            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    RefreshStartEndPoint(tl, oldTL, oldBR);
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    RefreshStartEndPoint(tr, oldTR, oldBL);
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    RefreshStartEndPoint(br, oldBR, oldTL);
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    RefreshStartEndPoint(bl, oldBL, oldTR);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Scales the gradient start and end about the fixed diagonal corner by the ratio of new to
        /// old distance on each axis. Example: diagonal (0,0), old corner (100,50) and new corner
        /// (200,50) give factors 2 and 1, so a start point at (10,10) becomes (20,10). The old
        /// corner must differ from the diagonal on both axes for the ratios to be defined.
        /// </summary>
        private void RefreshStartEndPoint(Point newP, Point oldP, Point diagonal)
        {
            double offsetX = (newP.X - diagonal.X) / (oldP.X - diagonal.X);
            double offsetY = (newP.Y - diagonal.Y) / (oldP.Y - diagonal.Y);
            _startPt = new Point((_startPt.X - diagonal.X) * offsetX + diagonal.X, (_startPt.Y - diagonal.Y) * offsetY + diagonal.Y);
            _endPt = new Point((_endPt.X - diagonal.X) * offsetX + diagonal.X, (_endPt.Y - diagonal.Y) * offsetY + diagonal.Y);
        }
        /// <summary>
        /// Shifts the corners and gradient points by the same delta, then recomputes and writes the
        /// parameters. Size and rotation stay the same and only the centre offset changes.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            for (int i = 0; i < _pointList.Count; i++)
            {
                _pointList[i] = new Point(_pointList[i].X + deltaX, _pointList[i].Y + deltaY);
            }
            _startPt.X += deltaX;
            _startPt.Y += deltaY;
            _endPt.X += deltaX;
            _endPt.Y += deltaY;

            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
        }
        /// <summary>
        /// Rebuilds the pixel geometry for the new canvas size from the stored percent-space points
        /// and fractions. The operator is not rewritten, because this method changes none of those
        /// values.
        /// </summary>
        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            CalcActualPoint();
            RefreshDrawing();
        }

        /// <summary>
        /// Corner handles return the rotated corners. The rotate handle sits 10 pixels beyond the
        /// top-edge midpoint, on the line from the rectangle centre, so it turns with the
        /// rectangle. Unknown numbers give (0,0).
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            List<Point> ptList = GetRectPointAfterRotate();
            Point topLeft = ptList[0];
            Point topRight = ptList[1];
            Point bottomRight = ptList[2];
            Point bottomLeft = ptList[3];
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;

            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    return topLeft;
                case GraphHandleNumber.Graph_TopRight:
                    return topRight;
                case GraphHandleNumber.Graph_BottomRight:
                    return bottomRight;
                case GraphHandleNumber.Graph_BottomLeft:
                    return bottomLeft;
                case GraphHandleNumber.Graph_Rotate:
                    Point point1 = new Point((topLeft.X + topRight.X) / 2, (topLeft.Y + topRight.Y) / 2);
                    // The midpoint of top-left and bottom-right is the rectangle centre.
                    Point point2 = new Point((topLeft.X + bottomRight.X) / 2, (topLeft.Y + bottomRight.Y) / 2);
                    Vector unitVector = point1 - point2;
                    unitVector.Normalize();
                    // Normalizing and then scaling by 10 gives an offset of exactly 10 pixels
                    // whatever the rectangle size.
                    unitVector.X *= 10;
                    unitVector.Y *= 10;
                    return (point1 + unitVector);
                default:
                    return new Point(0, 0);
            }
        }
        /// <summary>
        /// Corner cursors start from a base angle of 45 degrees for top-left and bottom-right and
        /// 135 for the other two, corrected by the rotation. With _rotate at 30, the top-left
        /// handle asks for a 15-degree resize cursor. Numbers above HandleCount fall back to the
        /// arrow.
        /// </summary>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            double standardAngle = 0;
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    standardAngle = 45;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    standardAngle = 135;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    standardAngle = 45;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    standardAngle = 135;
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
                default:
                    break;
            }
            if (handleNumber > HandleCount)
            {
                return Cursors.Arrow;
            }
            return SequenceHelper.GetResizeCursor(-_rotate + standardAngle);
        }
        /// <summary>
        /// Tests against the rotated polygon, so clicks inside the visible tilted outline count.
        /// </summary>
        public override bool Contains(Point point)
        {
            List<Point> ptList = GetRectPointAfterRotate();
            return GraphicsHelper.Containsfunc(ptList, point);
        }

        /// <summary>
        /// Bounds the handle loops in DrawGradient and MakeHitTest and the range check in
        /// GetHandleCursor.
        /// </summary>
        public override int HandleCount
        {
            get { return 5; }
        }
        /// <summary>
        /// Handles are tested before the body and in ascending order. A handle that overlaps the
        /// shape or another handle therefore wins, with the lowest number first.
        /// </summary>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            BraverenDrawHitResultStruct retHitResult = new BraverenDrawHitResultStruct();
            for (int i = 1; i <= HandleCount; i++)
            {
                if (this.GetHandleRectangle(i).Contains(point))
                {
                    retHitResult.Result = HitResult.Handle;
                    retHitResult.HitHandleNumber = i;
                    return retHitResult;
                }
            }

            if (this.Contains(point))
            {
                retHitResult.Result = HitResult.Shape;
                return retHitResult;
            }

            return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };

        }
        /// <summary>
        /// Reverses AsynToProperty: percentages are divided by 100 and the Y offset is negated
        /// back. Missing values default to a centred full-canvas rectangle with no rotation. The
        /// path is decoded before CalcActualPoint, which needs both the percent-space points and
        /// the fractions to rebuild pixel coordinates.
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            _positionX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0) / 100;
            _positionY = -GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0) / 100;
            _sizeX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100) / 100;
            _sizeY = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100) / 100;
            _rotate = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_RotateID, 0);
            IsCompleteGraph = Convert.ToBoolean(GetValue<int>(EffectGuidParameterIDs.MaskParameterID_CompleteID, 0));
            IsDisplayEffect = GetValue<bool>(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);
            byte[] b = GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID);
            ArrayToPath(b);

            CalcActualPoint();
        }
        #region Compute Path
        /// <summary>
        /// Accepts only the exact 40-byte layout written by PathToArray. Null or any other length
        /// leaves the current path fields unchanged. The leading 8 bytes hold the canvas width and
        /// height and are skipped.
        /// </summary>
        private void ArrayToPath(byte[] arr)
        {
            if (null == arr || arr.Length != 40)
            {
                return;
            }
            // Each point is two 4-byte floats, X then Y, so the pointer advances 8 bytes per
            // point: top-left at 8, bottom-right at 16, start at 24, end at 32.
            int pointer = 8;
            _topLeftPt = new Point(BitConverter.ToSingle(arr, pointer), BitConverter.ToSingle(arr, pointer + 4));
            pointer += 8;
            _bottomRightPt = new Point(BitConverter.ToSingle(arr, pointer), BitConverter.ToSingle(arr, pointer + 4));
            pointer += 8;
            _pathStartPt = new Point(BitConverter.ToSingle(arr, pointer), BitConverter.ToSingle(arr, pointer + 4));
            pointer += 8;
            _pathEndPt = new Point(BitConverter.ToSingle(arr, pointer), BitConverter.ToSingle(arr, pointer + 4));
            pointer += 8;
        }
        /// <summary>
        /// The layout is canvas width and height as Int32, then top-left, bottom-right, gradient
        /// start and gradient end as float X,Y pairs: 8 + 4 × 8 = 40 bytes in BitConverter's
        /// machine byte order. CalcPathPoint runs first so the floats reflect the current pixel
        /// geometry.
        /// </summary>
        private byte[] PathToArray()
        {
            List<byte> list = new List<byte>();
            CalcPathPoint();
            list.AddRange(BitConverter.GetBytes((int)ParentDrawingCanvas.ActualWidth));
            list.AddRange(BitConverter.GetBytes((int)ParentDrawingCanvas.ActualHeight));
            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.X));
            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.X));
            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_pathStartPt.X));
            list.AddRange(BitConverter.GetBytes((float)_pathStartPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_pathEndPt.X));
            list.AddRange(BitConverter.GetBytes((float)_pathEndPt.Y));
            return list.ToArray();
        }

        /// <summary>
        /// Completes the drawing. The gradient start and end drawn so far are kept in pixel space
        /// while a rectangle covering the whole canvas is created. Position and size are then
        /// derived and written before the redraw.
        /// </summary>
        public void DrawEnd()
        {
            IsCompleteGraph = true;
            CreateRectPoint();
            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
        }
        /// <summary>
        /// Corners are added in the order the rest of the class expects: top-left, top-right,
        /// bottom-right, bottom-left.
        /// </summary>
        private void CreateRectPoint()
        {
            _pointList.Clear();
            _pointList.Add(new Point(0, 0));
            _pointList.Add(new Point(ParentDrawingCanvas.ActualWidth, 0));
            _pointList.Add(new Point(ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight));
            _pointList.Add(new Point(0, ParentDrawingCanvas.ActualHeight));
        }
        /// <summary>
        /// Derives the fractions from the unrotated top-left and bottom-right corners, rounded to
        /// three decimals. Example: on a 1000×500 canvas with corners (100,50) and (600,300), the
        /// centre (350,175) lies 150 and 75 pixels left of and above the canvas centre. That gives
        /// position (-0.15, -0.15) and size (0.5, 0.5).
        /// </summary>
        private void CalcPosAndSize()
        {
            Point point1 = _pointList[0];
            Point point2 = new Point((point1.X + _pointList[2].X) / 2, (_pointList[0].Y + _pointList[2].Y) / 2);
            Point topLeft = _pointList[0];
            Point bottomright = _pointList[2];
            Point referPoint = new Point(ParentDrawingCanvas.ActualWidth / 2, ParentDrawingCanvas.ActualHeight / 2);
            _positionX = Math.Round((point2.X - referPoint.X) / ParentDrawingCanvas.ActualWidth, 3);
            _positionY = Math.Round((point2.Y - referPoint.Y) / ParentDrawingCanvas.ActualHeight, 3);
            _sizeX = Math.Round((bottomright.X - topLeft.X) / ParentDrawingCanvas.ActualWidth, 3);
            _sizeY = Math.Round((bottomright.Y - topLeft.Y) / ParentDrawingCanvas.ActualHeight, 3);
        }
        /// <summary>
        /// Rotates each corner by -_rotate about the rectangle centre and returns a new list in the
        /// same order. _pointList itself is never rotated.
        /// </summary>
        private List<Point> GetRectPointAfterRotate()
        {
            List<Point> ptList = new List<Point>();
            double angle1 = _rotate / 180.0 * Math.PI;
            Point point1 = _pointList[0];
            double center_X = (point1.X + _pointList[2].X) / 2;
            Point point2 = _pointList[0];
            double center_Y = (point2.Y + _pointList[2].Y) / 2;
            Point referP = new Point(center_X, center_Y);
            for (int i = 0; i < _pointList.Count; i++)
            {
                Point rotatePoint = GraphicsHelper.RotatePoint(_pointList[i], -angle1, referP);
                ptList.Add(rotatePoint);
            }
            return ptList;
        }
        /// <summary>
        /// Converts pixel points into percent space relative to the current position and size, so
        /// CalcPosAndSize must have run for the result to match. With no corners yet, the fields
        /// keep their values.
        /// </summary>
        private void CalcPathPoint()
        {
            if (_pointList.Count == 0)
                return;
            _pathStartPt = GraphicsHelper.ConvertToPercentPoint(_startPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _pathEndPt = GraphicsHelper.ConvertToPercentPoint(_endPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _topLeftPt = GraphicsHelper.ConvertToPercentPoint(_pointList[0], _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _topRightPt = GraphicsHelper.ConvertToPercentPoint(_pointList[1], _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _bottomRightPt = GraphicsHelper.ConvertToPercentPoint(_pointList[2], _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _bottomLeftPt = GraphicsHelper.ConvertToPercentPoint(_pointList[3], _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
        }
        /// <summary>
        /// Inverse of CalcPathPoint for the current canvas size. Only top-left and bottom-right are
        /// converted, and the other corners are built from their coordinates, which keeps the
        /// rectangle axis-aligned.
        /// </summary>
        private void CalcActualPoint()
        {
            _startPt = GraphicsHelper.ConvertToAxisPoint(_pathStartPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            _endPt = GraphicsHelper.ConvertToAxisPoint(_pathEndPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            Point topLeftPt_1 = GraphicsHelper.ConvertToAxisPoint(_topLeftPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            Point bottomRightPt_1 = GraphicsHelper.ConvertToAxisPoint(_bottomRightPt, _positionX, _positionY, _sizeX, _sizeY, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight);
            Point topRightPt_1 = new Point(bottomRightPt_1.X, topLeftPt_1.Y);
            Point bottomLeftPt_1 = new Point(topLeftPt_1.X, bottomRightPt_1.Y);
            _pointList.Clear();
            _pointList.Add(topLeftPt_1);
            _pointList.Add(topRightPt_1);
            _pointList.Add(bottomRightPt_1);
            _pointList.Add(bottomLeftPt_1);
        }
        #endregion

        #region Draw Arrow
        /// <summary>
        /// Returns the two arrowhead barb ends for barbs of length l. The point l pixels back from
        /// the end toward the start is rotated 45 degrees each way about the end. Example: start
        /// (0,0), end (100,0) and l = 10 give factor 0.1, a base point of (90,0), and barbs near
        /// (92.93, ±7.07).
        /// </summary>
        private List<Point> GetArrowPoint(double l)
        {
            double factor = l / (Math.Sqrt((_startPt.X - _endPt.X) * (_startPt.X - _endPt.X) + (_startPt.Y - _endPt.Y) * (_startPt.Y - _endPt.Y)));
            double XDistance, YDistance;
            // Both branches compute end minus factor times (end minus start); the split only
            // rearranges the signs.
            if (_endPt.X >= _startPt.X)
            {
                XDistance = (_endPt.X) - factor * (_endPt.X - _startPt.X);
            }
            else
            {
                XDistance = (_endPt.X) + factor * (_startPt.X - _endPt.X);
            }
            if (_endPt.Y >= _startPt.Y)
            {
                YDistance = (_endPt.Y) - factor * (_endPt.Y - _startPt.Y);
            }
            else
            {
                YDistance = (_endPt.Y) + factor * (_startPt.Y - _endPt.Y);
            }

            List<Point> retList = new List<Point>();
            Point startP = new Point(XDistance, YDistance);
            double angle = Math.PI / 4;
            Point arrowPoint1 = GraphicsHelper.RotatePoint(startP, -angle, EndPt);
            Point arrowPoint2 = GraphicsHelper.RotatePoint(startP, angle, EndPt);
            retList.Add(arrowPoint1);
            retList.Add(arrowPoint2);
            return retList;
        }
        #endregion

        #region Compute Draw for engine
        /// <summary>
        /// Returns null when the effect is hidden. Otherwise it refreshes the percent-space path
        /// and builds a 60-byte parameter block. The block holds position and size as percentages,
        /// rotation truncated to whole degrees, the canvas size and the four path points. The
        /// native call then fills a BGRA buffer that becomes a 96-DPI bitmap.
        /// </summary>
        public BitmapSource GetGradientImage(bool isFilled = true)
        {
            if (!IsDisplayEffect)
            {
                return null;
            }
            // The native call takes rows (height) first, then columns (width).
            int width = (int)ParentDrawingCanvas.ActualWidth;
            int height = (int)ParentDrawingCanvas.ActualHeight;
            CalcPathPoint();
            List<byte> iop = new List<byte>();
            iop.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            // The Y offset is negated as in AsynToProperty, so the native side receives the same
            // values as the stored parameters.
            iop.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            iop.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            iop.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            iop.AddRange(BitConverter.GetBytes((int)_rotate));
            iop.AddRange(BitConverter.GetBytes(width));
            iop.AddRange(BitConverter.GetBytes(height));
            iop.AddRange(BitConverter.GetBytes((float)_topLeftPt.X));
            iop.AddRange(BitConverter.GetBytes((float)_topLeftPt.Y));
            iop.AddRange(BitConverter.GetBytes((float)_bottomRightPt.X));
            iop.AddRange(BitConverter.GetBytes((float)_bottomRightPt.Y));
            iop.AddRange(BitConverter.GetBytes((float)_pathStartPt.X));
            iop.AddRange(BitConverter.GetBytes((float)_pathStartPt.Y));
            iop.AddRange(BitConverter.GetBytes((float)_pathEndPt.X));
            iop.AddRange(BitConverter.GetBytes((float)_pathEndPt.Y));

            byte[] pix = new byte[width * height * 4];
            // The graphMode argument is 3, and the last three arguments pass no input image.
            GraphCalculate_MaskTools_SurroundFeather(height, width, 3, iop.ToArray(), pix, isFilled, 0, 0, null);
            // Four bytes per pixel, with rows packed without padding.
            int stride = width * 4;
            BitmapSource image = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pix, stride);

            return image;
        }
        #endregion
    }
}
