/*
 * Draws, edits and stores an elliptical mask shape on a mask drawing canvas, and writes its
 * geometry as keyframed parameters of an effect operator. The ellipse is held two ways: as four
 * rotated corner points in canvas coordinates, used for drawing, hit tests and handle drags, and
 * as a centre position and size given as fractions of the preview content size, plus a rotation in
 * degrees and a feather value. Each edit (a corner drag, a rotation or a move) first updates both
 * forms, then AsynToProperty pushes them to the operator, then RefreshDrawing repaints.
 * GetParameterFromIOP reads the stored values back and rebuilds the canvas points through
 * RefreshPoint. GetFeatherImage packs the same values for a native routine that renders the
 * feathered mask as a BGRA bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Microsoft.Win32;
using System.Windows.Threading;
using Braveren.NGStudio.MediaManager;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Editable ellipse mask whose corners are kept in _pointList in the fixed order top-left,
    /// top-right, bottom-right, bottom-left; every method indexes that list by position, so the
    /// order must not change.
    /// </summary>
    class MaskGraphCircle : MaskGraphBase
    {
        #region Variables
        /// <summary>
        /// Absolute floor, in canvas units, for the width and height a corner drag may shrink the
        /// box to.
        /// </summary>
        const double _minCircleSize = 2.0d;
        /// <summary>
        /// Relative floor as a fraction of the parent canvas size; MoveHandleTo uses the larger of
        /// this and _minCircleSize, e.g. width 800 gives 8, width 150 gives 1.5 so the floor of 2
        /// applies.
        /// </summary>
        const double _minCircleSizeRatio = 0.01;

        //圆形
        private Point _topLeftPt;
        /// <summary>
        /// These four corner fields hold the unrotated corners in the percent space produced by
        /// GetPathPoint or ArrayToPath; RefreshPoint, PathToArray and GetFeatherImage read them.
        /// </summary>
        private Point _topRightPt;
        private Point _bottomRightPt;
        private Point _bottomLeftPt;
        /// <summary>
        /// Width and height as fractions of the preview content size, rounded to three decimals; 1
        /// means the full content size and is written to the operator as 100.
        /// </summary>
        private double _sizeX = 1;
        private double _sizeY = 1;
        private Point _mouseDownPoint = new Point();
        /// <summary>
        /// Offset of the ellipse centre from the canvas centre as a fraction of the content size;
        /// the Y value is negated whenever it is written to or read from the operator.
        /// </summary>
        private double _positionX;
        private double _positionY;
        /// <summary>
        /// Rotation in degrees; methods that need radians convert it with _rotate / 180 * Math.PI.
        /// </summary>
        private double _rotate;
        /// <summary>
        /// Feather amount, stored and sent to native code as an Int32.
        /// </summary>
        private double _feather;
        private ShapeAspect _aspect;
        /// <summary>
        /// Canvas-space corners after rotation has been applied, always four entries once the
        /// constructor has run.
        /// </summary>
        List<Point> _pointList = new List<Point>();
        #endregion
        #region Properties
        /// <summary>
        /// Fixed corner opposite the dragged handle; MoveHandleTo uses it as the anchor, so the
        /// caller has to set it in the unrotated frame before a corner drag.
        /// </summary>
        public Point MouseDownPoint
        {
            get
            {
                return _mouseDownPoint;
            }
            set
            {
                if (_mouseDownPoint != value)
                {
                    _mouseDownPoint = value;
                }
            }
        }

        #region Mask parameter
        /// <summary>
        /// Shape aspect passed to MaskGraphicsHelper.GetAspectRatio, which constrains the corners
        /// during a corner drag.
        /// </summary>
        public ShapeAspect Aspect
        {
            get
            {
                return _aspect;
            }
            set
            {
                if (_aspect != value)
                {
                    _aspect = value;
                }
            }
        }
        #endregion
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the operator and timing, seeds the four corners from the given rectangle and
        /// pushes an initial set of keyframes to the operator.
        /// </summary>
        public MaskGraphCircle(DrawingCanvasBase parent, double left, double top, double right, double bottom, IOperatorProperty iop,
            MTime position, MTime duration)
            : base(parent)
        {
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            // Added in the order top-left, top-right, bottom-right, bottom-left to match the
            // indexes used throughout.
            _pointList.Add(new Point(left, top));
            _pointList.Add(new Point(right, top));
            _pointList.Add(new Point(right, bottom));
            _pointList.Add(new Point(left, bottom));
            // At this point position, size, rotation and feather still hold their field defaults,
            // so the keyframes written are position 0, size 100, rotation 0 and feather 0, with
            // the path taken from the new corners.
            AsynToProperty();
        }
        #endregion

        #region Synchronous parameter
        /// <summary>
        /// Builds nine AddOrModifyKeyAndAnchorables actions, each a keyframe at _position with
        /// relative operator timing and no interpolation, then applies them all in a single
        /// ModifyOperator call.
        /// </summary>
        protected void AsynToProperty()
        {
            IOperatorPropertyHelper opHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> acions = new List<OperatorInterpolationAction>();
            OperatorInterpolationAction action;
            // Fractional values are scaled by 100 for the operator, e.g. _positionX 0.1 is stored
            // as 10; GetParameterFromIOP divides by 100 to reverse this.
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _positionX * 100)
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            // The Y position is negated here, and GetParameterFromIOP negates it back, so the two
            // must change together.
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, -_positionY * 100)
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeX * 100)
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeY * 100)
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _rotate)
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            // Convert.ToInt32 rounds the double feather to the nearest integer, with halves going
            // to the even neighbour.
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_FeatherID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(_feather))
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            // PathToArray first refreshes the corner fields from _pointList, then packs them into
            // the 24-byte layout that ArrayToPath expects.
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray())
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            // Booleans are stored as Int32 0 or 1.
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph))
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            action = new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect))
                    , _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }
                    , null, InterpolationTypes.eInterp_None)
            };
            acions.Add(action);
            // ModifyOperator returns the modified operator, which replaces the stored one so later
            // reads see the new keyframes.
            _iop = opHelper.ModifyOperator(IOP, acions.ToArray(), MTime.Zero);
        }
        #endregion

        #region override
        /// <summary>
        /// All drawing is delegated to DrawCircle.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            DrawCircle(drawingContext);
        }
        #region Draw
        /// <summary>
        /// Draws the handle dots, the dashed bounding quadrilateral, the dashed ellipse outline and
        /// a line to the rotate handle, in that order.
        /// </summary>
        private void DrawCircle(DrawingContext drawingContext)
        {
            MaskDrawingCanvas parent = ParentDrawingCanvas as MaskDrawingCanvas;
            // Nothing is drawn when the parent is not a MaskDrawingCanvas or the effect display is
            // off.
            if (parent == null || IsDisplayEffect == false)
                return;
            SolidColorBrush handleBrush = GraphBase._internalBrush;
            // Handles are numbered from 1 through HandleCount and cast to GraphHandleNumber inside
            // GetHandle.
            for (int handleNumber = 1; handleNumber <= HandleCount; handleNumber++)
            {
                DrawTracker(drawingContext, GetHandle(handleNumber), handleBrush);
            }
            Pen pen = new Pen(GraphBase._internalBrush, 1);
            pen.DashStyle = DashStyles.Dash;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                // The figure is marked closed, so PolyLineTo over the remaining three corners ends
                // back at the first corner.
                geometryContext.BeginFigure(_pointList[0], true, true);
                PointCollection points = new PointCollection();
                for (int i = 1; i < _pointList.Count; i++)
                {
                    points.Add(_pointList[i]);

                }
                geometryContext.PolyLineTo(points, true, true);
            }
            // A null brush draws the outline only and leaves the inside unfilled.
            drawingContext.DrawGeometry(null, pen, geometry);

            //绘制Feather区域边框
            pen = new Pen(parent.FeatherAreaBorderBrush, 1);
            pen.DashStyle = DashStyles.Dash;
            // The ellipse is drawn as the 36-point polygon from GetCirclePointList, using the
            // parent's feather-area border brush.
            List<Point> pointsInFeather = GetCirclePointList();
            geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(pointsInFeather[0], true, true);
                PointCollection points = new PointCollection();
                for (int i = 1; i < pointsInFeather.Count; i++)
                {
                    points.Add(pointsInFeather[i]);

                }
                geometryContext.PolyLineTo(points, true, true);
            }
            drawingContext.DrawGeometry(null, pen, geometry);

            //绘制旋转提示线段
            drawingContext.DrawLine(new Pen(GraphBase._internalBrush, 1), new Point((_pointList[0].X + _pointList[1].X) / 2.0, (_pointList[0].Y + _pointList[1].Y) / 2.0), GetHandle((int)GraphHandleNumber.Graph_Rotate));
        }
        private void DrawTracker(DrawingContext drawingContext, Point center, SolidColorBrush handleBrush)
        {
            drawingContext.DrawEllipse(handleBrush, null, center, 3, 3);
        }
        #endregion
        /// <summary>
        /// Chooses a resize cursor whose angle follows the shape's rotation; the rotate handle gets
        /// a dedicated cursor from application resources.
        /// </summary>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber graphHandleNumber = (GraphHandleNumber)handleNumber;
            // Stays 0 for any handle not listed below.
            double angle = 0;
            switch (graphHandleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    angle = 45;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    angle = 135;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    angle = 45;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    angle = 135;
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    // This cast needs the resource to be a CursorHelper.
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
                default:
                    break;
            }
            // Subtracting the rotation tilts the cursor with the shape, e.g. top-left at _rotate
            // 30 gives 45 - 30 = 15.
            return SequenceHelper.GetResizeCursor(-_rotate + angle);
        }
        /// <summary>
        /// 以控件canvas的中心点，旋转图形
        /// </summary>
        /// <param name="tl"></param>
        /// <param name="tr"></param>
        /// <param name="br"></param>
        /// <param name="bl"></param>
        public void SetPoint(Point tl, Point tr, Point br, Point bl, bool isRotate = false)
        {
            // When isRotate is false, position and size are recomputed from the unrotated tl and
            // br; for a rotation only, they are kept and only the corners are re-rotated.
            if (isRotate == false)
            {
                #region 更新位置
                Size size = GetPreviewContentSize();

                //更新锚点位置
                Point pos = new Point((tl.X + br.X) / 2.0, (tl.Y + br.Y) / 2.0);
                // Example: content 1000x500 on a 1200x600 canvas with tl (500,250) and br
                // (900,450) gives centre (700,350), so position becomes 0.1 and 0.1.
                Point center = new Point(MaskCanvas.ActualWidth / 2.0, MaskCanvas.ActualHeight / 2.0);
                _positionX = Math.Round((pos.X - center.X) / size.Width,3);
                _positionY = Math.Round((pos.Y - center.Y) / size.Height, 3);

                // Same example: width 400 / 1000 and height 200 / 500 give sizes of 0.4 and 0.4.
                _sizeX = Math.Round((br.X - tl.X) / size.Width, 3);
                _sizeY = Math.Round((br.Y - tl.Y) / size.Height, 3);
                #endregion
            }

            // The unrotated corners are turned by _rotate before being stored, so _pointList
            // always holds rotated canvas points.
            GraphicsHelper.GetPointAfterRotation(_rotate, ref tl, ref tr, ref br, ref bl);

            _pointList[0] = tl;
            _pointList[1] = tr;
            _pointList[2] = br;
            _pointList[3] = bl;
       }


        /// <summary>
        /// Handles a drag. Handle None moves the whole shape; a corner resizes against the fixed
        /// MouseDownPoint; the rotate handle changes _rotate. It always returns null.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                // Here the point is treated as a delta, not an absolute position.
                Move(point.X, point.Y);
                return null;
            }
            // Reading parent.Width and parent.Height below means the parent must be a
            // MaskDrawingCanvas.
            double aspectRatio = MaskGraphicsHelper.GetAspectRatio(_aspect);
            //获取旋转弧度
            double rotate = _rotate / 180 * Math.PI;
            GraphHandleNumber h = (GraphHandleNumber)handleNumber;
            MaskDrawingCanvas parent = ParentDrawingCanvas as MaskDrawingCanvas;

            //拉伸处理
            Point centerPt, tl, tr, br, bl, curPt;
            double minCircleSizeX, minCircleSizeY;
            // The centre is the midpoint of the diagonal from corner 0 to corner 2, which rotation
            // leaves unchanged.
            centerPt = new Point((_pointList[0].X + _pointList[2].X) / 2.0, (_pointList[0].Y + _pointList[2].Y) / 2.0);
            // Corners and the mouse point are brought into the unrotated frame around the centre,
            // so the clamps below can compare plain X and Y values.
            tl = GraphicsHelper.RotatePoint(_pointList[0], rotate, centerPt);
            tr = GraphicsHelper.RotatePoint(_pointList[1], rotate, centerPt);
            br = GraphicsHelper.RotatePoint(_pointList[2], rotate, centerPt);
            bl = GraphicsHelper.RotatePoint(_pointList[3], rotate, centerPt);
            curPt = GraphicsHelper.RotatePoint(point, rotate, centerPt);
            // Takes whichever is larger, the 1% ratio or the absolute minimum, separately for each
            // axis.
            minCircleSizeX = _minCircleSizeRatio * parent.Width < _minCircleSize ? _minCircleSize : _minCircleSizeRatio * parent.Width;
            minCircleSizeY = _minCircleSizeRatio * parent.Height < _minCircleSize ? _minCircleSize : _minCircleSizeRatio * parent.Height;
            switch (h)
            {
                //左上角
                case GraphHandleNumber.Graph_TopLeft:
                    // Keeps the dragged corner at least the minimum size away from the current
                    // opposite edges, so the box cannot collapse or flip.
                    if (curPt.X > tr.X - minCircleSizeX)
                    {
                        curPt.X = tr.X - minCircleSizeX;
                    }
                    if (curPt.Y > bl.Y - minCircleSizeY)
                    {
                        curPt.Y = bl.Y - minCircleSizeY;
                    }
                    tl = curPt;
                    // The opposite corner comes from MouseDownPoint, and the other two corners are
                    // rebuilt from the two diagonal corners so the box stays axis-aligned before
                    // rotation.
                    br = _mouseDownPoint;
                    tr = new Point(br.X, tl.Y);
                    bl = new Point(tl.X, br.Y);
                    // Adjusts the corners to the aspect ratio of _aspect before SetPoint
                    // recomputes position and size.
                    MaskGraphicsHelper.GetAspectPoint(h, aspectRatio, rotate, ref tl, ref tr, ref br, ref bl);
                    SetPoint(tl, tr, br, bl);
                    break;
                //右上角
                case GraphHandleNumber.Graph_TopRight:
                    // The other three corners repeat the same clamp, mirrored to their own
                    // opposite edges and anchor.
                    if (curPt.X < tl.X + minCircleSizeX)
                    {
                        curPt.X = tl.X + minCircleSizeX;
                    }
                    if (curPt.Y > br.Y - minCircleSizeY)
                    {
                        curPt.Y = br.Y - minCircleSizeY;
                    }
                    tr = curPt;
                    bl = _mouseDownPoint;
                    tl = new Point(bl.X, tr.Y);
                    br = new Point(tr.X, bl.Y);
                    MaskGraphicsHelper.GetAspectPoint(h, aspectRatio, rotate, ref tl, ref tr, ref br, ref bl);
                    SetPoint(tl, tr, br, bl);
                    break;
                //右下角
                case GraphHandleNumber.Graph_BottomRight:
                    if (curPt.X < bl.X + minCircleSizeX)
                    {
                        curPt.X = bl.X + minCircleSizeX;
                    }
                    if (curPt.Y < tr.Y + minCircleSizeY)
                    {
                        curPt.Y = tr.Y + minCircleSizeY;
                    }
                    br = curPt;
                    tl = _mouseDownPoint;
                    tr = new Point(br.X, tl.Y);
                    bl = new Point(tl.X, br.Y);
                    MaskGraphicsHelper.GetAspectPoint(h, aspectRatio, rotate, ref tl, ref tr, ref br, ref bl);
                    SetPoint(tl, tr, br, bl);
                    break;
                //左下角
                case GraphHandleNumber.Graph_BottomLeft:
                    if (curPt.X > br.X - minCircleSizeX)
                    {
                        curPt.X = br.X - minCircleSizeX;
                    }
                    if (curPt.Y < tl.Y + minCircleSizeY)
                    {
                        curPt.Y = tl.Y + minCircleSizeY;
                    }
                    bl = curPt;
                    tr = _mouseDownPoint;
                    tl = new Point(bl.X, tr.Y);
                    br = new Point(tr.X, bl.Y);
                    MaskGraphicsHelper.GetAspectPoint(h, aspectRatio, rotate, ref tl, ref tr, ref br, ref bl);
                    SetPoint(tl, tr, br, bl);
                    break;
                //角度
                case GraphHandleNumber.Graph_Rotate:
                    // The new angle is worked out from the mouse point, the centre and the old
                    // angle; SetPoint is then called with isRotate true, so it only re-rotates the
                    // unrotated corners and position and size stay as they were.
                    _rotate = GraphicsHelper.GetGraphRotate(point, centerPt, _rotate);
                    SetPoint(tl, tr, br, bl, true);
                    break;
            }
            // Every handle drag writes the new values to the operator and repaints.
            AsynToProperty();
            RefreshDrawing();
            return null;
        }

        /// <summary>
        /// Four corners plus the rotate handle.
        /// </summary>
        public override int HandleCount
        {
            get { return 5; }
        }

        /// <summary>
        /// Tests whether a point lies inside the rotated ellipse with the standard equation x²/a² +
        /// y²/b² ≤ 1.
        /// </summary>
        public override bool Contains(Point point)
        {
            //获取旋转弧度
            double rotate = _rotate / 180 * Math.PI;

            // The point is made relative to this centre before the inverse rotation.
            Point centerPt = new Point((_pointList[0].X + _pointList[2].X) / 2.0, (_pointList[0].Y + _pointList[2].Y) / 2.0);
            // Half-widths come from the diagonal corners after TransPoint with the negative angle.
            Point tl = GraphicsHelper.TransPoint(_pointList[0],-rotate);
            Point br = GraphicsHelper.TransPoint(_pointList[2], -rotate);
            double circleSizeX = Math.Abs(tl.X - br.X) / 2.0;
            double circleSizeY = Math.Abs(tl.Y - br.Y) / 2.0;
            point.X = point.X - centerPt.X;
            point.Y = point.Y - centerPt.Y;
            point = GraphicsHelper.TransPoint(point, -rotate);
            // Example: semi-axes 100 and 50 with point (60,30) give 0.36 + 0.36 = 0.72, so the
            // point is inside.
            if (Math.Pow(point.X, 2) / Math.Pow(circleSizeX, 2) + Math.Pow(point.Y, 2) / Math.Pow(circleSizeY, 2) <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps a handle number to its canvas position from the rotated corners; unknown numbers
        /// return (0,0).
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            Point tl = _pointList[0];
            Point tr = _pointList[1];
            Point br = _pointList[2];
            Point bl = _pointList[3];
            Point pt = new Point();
            GraphHandleNumber graphHandleNumber = (GraphHandleNumber)handleNumber;
            switch (graphHandleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    pt = tl;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    pt = tr;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    pt = br;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    pt = bl;
                    break;
                // The rotate handle sits 10 units beyond the midpoint of the top edge, pointing
                // away from the centre, so it follows the rotation.
                case GraphHandleNumber.Graph_Rotate:
                    Point mp = new Point((tl.X + tr.X) / 2.0, (tl.Y + tr.Y) / 2.0);
                    Point cp = new Point((tl.X + br.X) / 2.0, (tl.Y + br.Y) / 2.0);
                    // Example: tl (0,0), tr (100,0), br (100,50) give midpoint (50,0) and centre
                    // (50,25); the unit vector (0,-1) times 10 puts the handle at (50,-10).
                    Vector vec = mp - cp;
                    vec.Normalize();
                    vec.X *= 10;
                    vec.Y *= 10;
                    pt = mp + vec;
                    break;
                default:
                    pt = new Point(0, 0);
                    break;
            }
            return pt;
        }

        /// <summary>
        /// Handles take priority over the body; the first handle whose rectangle contains the point
        /// wins, in order 1 to HandleCount.
        /// </summary>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            BraverenDrawHitResultStruct struc = new BraverenDrawHitResultStruct();
            for (int i = 1; i <= HandleCount; i++)
            {
                if (GetHandleRectangle(i).Contains(point))
                {
                    struc.Result = HitResult.Handle;
                    struc.HitHandleNumber = i;
                    return struc;
                }
            }
            // Only a point that misses every handle is tested against the ellipse itself.
            if (Contains(point))
            {
                struc.Result = HitResult.Shape;
                return struc;
            }
            else
                return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Rebuilds _pointList from the stored percent-space corners and the current position, size
        /// and rotation; this is what makes the shape follow canvas and content size changes.
        /// </summary>
        private void RefreshPoint()
        {
            //获取缩放系数(无黑边)
            //修改坐标点
            Size size = GetPreviewContentSize();
            //转换左上角坐标点
            Point pt = ConvertCanvasToPreviewContent(true, _topLeftPt);
            // Each corner goes through the same two steps: from canvas to preview content, then to
            // axis coordinates scaled by the current position and size.
            Point tl = GraphicsHelper.ConvertToAxisPoint(pt, _positionX, _positionY, _sizeX, _sizeY,size.Width, size.Height);
            //转换右上角坐标点
            pt = ConvertCanvasToPreviewContent(true, _topRightPt);
            Point tr = GraphicsHelper.ConvertToAxisPoint(pt, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
            //转换右下角坐标点
            pt = ConvertCanvasToPreviewContent(true, _bottomRightPt);
            Point br = GraphicsHelper.ConvertToAxisPoint(pt, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
            //转换左下角坐标点
            pt = ConvertCanvasToPreviewContent(true, _bottomLeftPt);
            Point bl = GraphicsHelper.ConvertToAxisPoint(pt, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);

            //旋转
            GraphicsHelper.GetPointAfterRotation(_rotate, ref tl, ref tr, ref br, ref bl);
            _pointList[0] = tl;
            _pointList[1] = tr;
            _pointList[2] = br;
            _pointList[3] = bl;
        }
        #endregion

        #region Move
        /// <summary>
        /// Shifts the shape by a canvas delta, keeping the fractional position and the canvas
        /// corners in step.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            //更改控制点坐标
           Size size = GetPreviewContentSize();
            // Example: content width 1280 and deltaX 64 add 0.05 to _positionX; the result is
            // rounded to three decimals, like SetPoint.
            double maxSizeX = size.Width;
            double maxSizeY = size.Height;
            _positionX = Math.Round(_positionX + deltaX / maxSizeX,3);
            _positionY = Math.Round(_positionY + deltaY / maxSizeY,3);
            // A translation needs no rotation handling, so every corner simply gets the same
            // offset.
            for (int i = 0; i < 4; i++)
            {
                _pointList[i] = new Point(_pointList[i].X + deltaX, _pointList[i].Y + deltaY);
            }
            // Writes the new position to the operator and repaints.
            AsynToProperty();
            RefreshDrawing();
        }
        #endregion

        #region IsShiftKeyDown
        /// <summary>
        /// True while either Shift key is held.
        /// </summary>
        private bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
        #endregion

        #region Sizing
        /// <summary>
        /// A canvas resize only needs the canvas points rebuilt from the stored fractions.
        /// </summary>
        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            UpdateGraph();
        }

        /// <summary>
        /// Recomputes the canvas points before repainting, so the drawing reflects the current
        /// content size.
        /// </summary>
        public override void UpdateGraph()
        {
            RefreshPoint();
            RefreshDrawing();
        }
        #endregion

        #region Effect parameter operation
        /// <summary>
        /// Reads position, size, rotation, feather, flags and path from the operator, reversing the
        /// scaling and Y negation used in AsynToProperty, then rebuilds the canvas points.
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            _positionX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0) / 100.0;
            _positionY = -GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0) / 100.0;
            // Size defaults to 100, i.e. 1.0 or the full content, when no value is stored.
            _sizeX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100) / 100.0;
            _sizeY = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100) / 100.0;
            _rotate = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_RotateID, 0);
            _feather = GetValue<int>(EffectGuidParameterIDs.MaskParameterID_FeatherID, 0);
            IsCompleteGraph = Convert.ToBoolean(GetValue<int>(EffectGuidParameterIDs.MaskParameterID_CompleteID, 0));
            IsDisplayEffect = GetValue<bool>(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);
            // A missing or wrongly sized path leaves the corner fields unchanged, and RefreshPoint
            // then works from their previous values.
            byte[] arr = GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID, null);
            ArrayToPath(arr);
            RefreshPoint();
        }
        /// <summary>
        /// Packs 24 bytes: content width and height as Int32, then centre X and Y and the two
        /// semi-axes as float, in machine byte order.
        /// </summary>
        private byte[] PathToArray()
        {
            // Must run first so that the corner fields reflect the current _pointList.
            GetPathPoint();
            Size size = GetPreviewContentSize();
            Point center = new Point((_topLeftPt.X + _bottomRightPt.X) / 2.0, (_topLeftPt.Y + _bottomRightPt.Y) / 2.0);
            double circleSizeX = Math.Abs(_topLeftPt.X - _bottomRightPt.X) / 2.0;
            double circleSizeY = Math.Abs(_topLeftPt.Y - _bottomRightPt.Y) / 2.0;
            List<byte> byteList = new List<byte>();
            // Width and height are truncated to whole numbers by the cast.
            byteList.AddRange(BitConverter.GetBytes((Int32)size.Width));
            byteList.AddRange(BitConverter.GetBytes((Int32)size.Height));
            byteList.AddRange(BitConverter.GetBytes((float)center.X));
            byteList.AddRange(BitConverter.GetBytes((float)center.Y));
            byteList.AddRange(BitConverter.GetBytes((float)circleSizeX));
            byteList.AddRange(BitConverter.GetBytes((float)circleSizeY));
            return byteList.ToArray();
        }
        /// <summary>
        /// Reverses PathToArray, but rebuilds only the four corner fields from centre and
        /// semi-axes; the stored width and height are skipped.
        /// </summary>
        private void ArrayToPath(byte[] arr)
        {
            // Only exactly 24 bytes is accepted; anything else leaves the corners untouched.
            if (arr == null || arr.Length != 24)
                return;
            // Starts at offset 8 to skip the two Int32 size fields.
            int index = 8;
            Point center = new Point(BitConverter.ToSingle(arr, index), BitConverter.ToSingle(arr, index + 4));
            index = index + 8;
            double circleSizeX = BitConverter.ToSingle(arr, index);
            index += 4;
            double circleSizeY = BitConverter.ToSingle(arr, index);
            // Corners are rebuilt as centre plus or minus the semi-axes, so the result is always
            // axis-aligned.
            _topLeftPt = new Point(center.X - circleSizeX, center.Y - circleSizeY);
            _topRightPt = new Point(center.X + circleSizeX, center.Y - circleSizeY);
            _bottomRightPt = new Point(center.X + circleSizeX, center.Y + circleSizeY);
            _bottomLeftPt = new Point(center.X - circleSizeX, center.Y + circleSizeY);
        }
        /// <summary>
        /// Native routine called by GetFeatherImage to render the feathered mask into a
        /// caller-supplied buffer.
        /// </summary>
        [DllImport(@"GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_SurroundFeather")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(int nRows, int nCols, int graphMode, [In]Byte[] pData, [In]Byte[] pFeatherData,
        bool isFilled, int nImageRows, int nImageCols, [In]Byte[] pInImageData);
        /// <summary>
        /// Renders the feathered ellipse at preview content size as a 96-dpi Bgra32 bitmap, or
        /// returns null when the effect display is off.
        /// </summary>
        public BitmapSource GetFeatherImage(bool isFilled = true)
        {
            // When it does not return null, it refreshes the corner fields first, as PathToArray
            // does.
            if (IsDisplayEffect == false)
                return null;
            GetPathPoint();//获取当前坐标
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            Point center = new Point((_topLeftPt.X + _bottomRightPt.X) / 2.0, (_topLeftPt.Y + _bottomRightPt.Y) / 2.0);
            double circleSizeX = Math.Abs(_topLeftPt.X - _bottomRightPt.X) / 2.0;
            double circleSizeY = Math.Abs(_topLeftPt.Y - _bottomRightPt.Y) / 2.0;
            List<byte> byteList = new List<byte>();
            // Builds a 48-byte block: position and size scaled by 100 as float, rotation and
            // feather as Int32, content width and height, then the same centre and semi-axes that
            // PathToArray writes.
            byteList.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            byteList.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            byteList.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            byteList.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            byteList.AddRange(BitConverter.GetBytes((Int32)_rotate));
            byteList.AddRange(BitConverter.GetBytes((Int32)_feather));
            byteList.AddRange(BitConverter.GetBytes(width));
            byteList.AddRange(BitConverter.GetBytes(height));
            byteList.AddRange(BitConverter.GetBytes((float)center.X));
            byteList.AddRange(BitConverter.GetBytes((float)center.Y));
            byteList.AddRange(BitConverter.GetBytes((float)circleSizeX));
            byteList.AddRange(BitConverter.GetBytes((float)circleSizeY));
            // Four bytes per pixel, e.g. 640x360 gives 921,600 bytes.
            byte[] outData = new byte[width * height * 4];
            // The native helper takes rows (height) first, then columns (width); keep this order
            // matched with the bitmap created below. Zero for the image size and null for the input
            // image mean no source picture is passed in.
            GraphCalculate_MaskTools_SurroundFeather(height, width, (int)MaskGraphService.MaskGraphType.Ellipse, byteList.ToArray(), outData,isFilled,0, 0,null);
            // Rows are tightly packed, so each row is width * 4 bytes, which matches the buffer
            // size above.
            int stride = width * 4;
            BitmapSource bitmapImage = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, outData, stride);
            return bitmapImage;
        }
        /// <summary>
        /// Turns the canvas corners back into the unrotated percent-space corner fields, running
        /// RefreshPoint's steps in reverse order.
        /// </summary>
        private void GetPathPoint()
        {
            Size size = GetPreviewContentSize();
            // The corners are rotated around the diagonal midpoint into the unrotated frame before
            // any conversion.
            double rotate = _rotate / 180 * Math.PI;
            Point centerPt = new Point((_pointList[0].X + _pointList[2].X) / 2.0, (_pointList[0].Y + _pointList[2].Y) / 2.0);
            Point tl = GraphicsHelper.RotatePoint(_pointList[0], rotate, centerPt);
            Point tr = GraphicsHelper.RotatePoint(_pointList[1], rotate, centerPt);
            Point br = GraphicsHelper.RotatePoint(_pointList[2], rotate, centerPt);
            Point bl = GraphicsHelper.RotatePoint(_pointList[3], rotate, centerPt);
            // Passes false where RefreshPoint passes true, and uses ConvertToPercentPoint where
            // RefreshPoint uses ConvertToAxisPoint.
            tl = ConvertCanvasToPreviewContent(false, tl);
            _topLeftPt = GraphicsHelper.ConvertToPercentPoint(tl, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
            tr = ConvertCanvasToPreviewContent(false, tr);
            _topRightPt = GraphicsHelper.ConvertToPercentPoint(tr, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
            br = ConvertCanvasToPreviewContent(false, br);
            _bottomRightPt = GraphicsHelper.ConvertToPercentPoint(br, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
            bl = ConvertCanvasToPreviewContent(false, bl);
            _bottomLeftPt = GraphicsHelper.ConvertToPercentPoint(bl, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
        }
        /// <summary>
        /// Samples the rotated ellipse as a closed outline of 36 canvas points.
        /// </summary>
        public List<Point> GetCirclePointList()
        {
            // Returns null for an empty corner list, so callers that index the result need corners
            // to exist.
            if (_pointList.Count == 0)
                return null;
            List<Point> pointList = new List<Point>();
            // The centre and half-widths are taken in the unrotated frame, so the semi-axes are
            // not skewed by the rotation.
            Point center = new Point((_pointList[2].X + _pointList[0].X) / 2.0, (_pointList[2].Y + _pointList[0].Y) / 2.0);
            double rotate = _rotate / 180 * Math.PI;
            Point unrotatedTl = GraphicsHelper.RotatePoint(_pointList[0], rotate, center);
            Point unrotatedBr = GraphicsHelper.RotatePoint(_pointList[2], rotate, center);
            double circleSizeX = Math.Abs(unrotatedTl.X - unrotatedBr.X) / 2.0;
            double circleSizeY = Math.Abs(unrotatedTl.Y - unrotatedBr.Y) / 2.0;
            int pieceCount, i;
            double angle, x, y;
            // 36 pieces give one point every 10 degrees.
            pieceCount = 36;
            for (i = 0; i < pieceCount; i++)
            {
                angle = (360.0 / pieceCount) * i;
                // Example: at 90 degrees the unrotated point is directly below the centre, at
                // (center.X, center.Y + circleSizeY).
                x = circleSizeX * Math.Cos(angle / 180 * Math.PI) + center.X;
                y = circleSizeY * Math.Sin(angle / 180 * Math.PI) + center.Y;
                // Each sample is turned back by the negative angle around the centre, so the
                // outline lines up with the rotated corners in _pointList.
                pointList.Add(GraphicsHelper.RotatePoint(new Point(x, y), -rotate, center));
            }
            return pointList;
        }
        #endregion
    }
}
