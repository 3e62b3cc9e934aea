/*
 * Keeps an editable rectangular mask on a drawing canvas in two linked forms: four corner points
 * in canvas coordinates, and normalized position, size, rotation and feather values plus a binary
 * corner path stored as keyframes on an operator property. Mouse edits through MoveHandleTo or
 * Move change the corners and the normalized values together, then AsynToProperty writes them all
 * to the operator and RefreshDrawing redraws. Loading runs the other way: GetParameterFromIOP
 * reads the keyframe values, ArrayToPath decodes the stored corners, and RefreshPoint rebuilds the
 * canvas corners from them, which a canvas resize also triggers through UpdateGraph. GetPathPoint
 * turns the canvas corners back into stored path points, for serialization and for the parameter
 * block that GetFeatherImage passes to native code to get a BGRA mask bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The corner list is filled with four points in the order top-left, top-right, bottom-right,
    /// bottom-left, and the methods here index 0 to 3 directly, so drawing, handles and
    /// serialization rely on that count and order.
    /// </summary>
    internal class MaskGraphRectangle : MaskGraphBase
    {
        #region constant

        private const double _minRectangleSize = 2; //Rectangle的最小宽高
        private const double _minRectangleSizeRatio = 0.01;//Rectangle的最小宽高比例 1% 当宽高小于 2 时，按照2处理

        #endregion

        #region 引入DLL
        /// <summary>
        /// Native routine used by GetFeatherImage: it receives the output size as rows and columns,
        /// a mode value, the packed parameter block, a caller-allocated output buffer, a fill flag,
        /// and input image dimensions and data that this class passes as zero, zero and null.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_SurroundFeather")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(int nRows, int nCols, int graphMode, byte[] pData, byte[] pFeatherData, bool isFilled, int nImageRows, int nImageCols, byte[] pInImageData);
        #endregion
        #region Property

        /// <summary>
        /// Rectangle width as a fraction of the preview content width, rounded to three decimals; 1
        /// means full width, and keyframes store it multiplied by 100.
        /// </summary>
        private double _sizeX = 1;

        private double _sizeY = 1;

        /// <summary>
        /// Corners after GetPointAfterRotation has applied the current rotation; these are the
        /// points that are drawn, hit-tested and offered as handles.
        /// </summary>
        private List<Point> _pointList = new List<Point>(); //4个点对应的坐标

        /// <summary>
        /// Fixed anchor for corner drags: MoveHandleTo uses it as the corner opposite the dragged
        /// one, so the caller must set it before a corner drag begins.
        /// </summary>
        private System.Windows.Point _mouseDownPoint = new System.Windows.Point();

        public Point MouseDownPoint
        {
            get { return _mouseDownPoint; }
            set
            {
                if (_mouseDownPoint != value)
                {
                    _mouseDownPoint = value;
                }
            }
        }

        /// <summary>
        /// Corners in the stored path form written by GetPathPoint and read back by ArrayToPath;
        /// RefreshPoint converts them to canvas corners, and PathToArray and GetFeatherImage
        /// serialize them as floats.
        /// </summary>
        private System.Windows.Point _topLeftPt; //相对于图像左上角
        private System.Windows.Point _topRightPt;
        private System.Windows.Point _bottomRightPt;
        private System.Windows.Point _bottomLeftPt;

        /// <summary>
        /// Center offset from the canvas center as a fraction of the preview content size; Y is
        /// negated when written to keyframes, so a center below the canvas center gives a negative
        /// parameter.
        /// </summary>
        private double _positionX;
        private double _positionY;
        /// <summary>
        /// Rotation in degrees; converted to radians wherever points are rotated, and truncated to
        /// an int when sent to native code.
        /// </summary>
        private double _rotate;
        /// <summary>
        /// Feather amount, read as an int parameter and written back through Convert.ToInt32.
        /// </summary>
        private double _feather;

        /// <summary>
        /// Aspect mode turned into a ratio by MaskGraphicsHelper.GetAspectRatio during corner drags
        /// to constrain the rectangle's proportions.
        /// </summary>
        private ShapeAspect _aspect;
        public ShapeAspect Aspect
        {
            get { return _aspect; }
            set
            {
                if (_aspect != value)
                {
                    _aspect = value;
                }
            }
        }

        public List<Point> PointList
        {
            get { return _pointList; }
        }

        #endregion

        #region Constructor
        //在建立图形矩形中使用

        public MaskGraphRectangle(DrawingCanvasBase parent, double left, double top,
                                 double right, double bottom, IOperatorProperty iop, MTime position, MTime duration)
            : base(parent)
        {
            //设置参数
            _iop = iop;
            // The duration is set on the operator before any keyframes are written, and it is also
            // kept as the effect duration.
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;

            // Corners are built from the given edges in TL, TR, BR, BL order; left 10, top 20,
            // right 110, bottom 70 gives (10,20), (110,20), (110,70), (10,70).
            _pointList.Add(new System.Windows.Point(left, top));
            _pointList.Add(new System.Windows.Point(right, top));
            _pointList.Add(new System.Windows.Point(right, bottom));
            _pointList.Add(new System.Windows.Point(left, bottom));

            // Position, size and rotation are still at their field defaults here (0, 1 and 0), so
            // the first keyframes record those values, while the Path keyframe is derived from the
            // corners added above.
            AsynToProperty();
        }

        #endregion

        #region Changed the property to move the graph
        /// <summary>
        /// Writes each mask parameter as a hold keyframe at _position, timed relative to the
        /// operator position. Values are scaled to percent (0.25 becomes 25) and Y is negated, the
        /// exact inverse of GetParameterFromIOP, so changing the scaling on one side without the
        /// other makes reloaded masks drift.
        /// </summary>
        protected void AsynToProperty()
        {
            IOperatorPropertyHelper iopHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> list = new List<OperatorInterpolationAction>();
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            Keyframe kf;
            // X
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                _positionX * 100), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);
            // Y
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                -_positionY * 100), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);
            // SizeX
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                _sizeX * 100), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);
            // SizeY
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                _sizeY * 100), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);
            // Rotate
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                _rotate), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);

            // Feather
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_FeatherID;
            // Convert.ToInt32 rounds to the nearest integer with halves going to the even
            // neighbour, so a feather of 2.5 is written as 2.
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                Convert.ToInt32(_feather)), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);
            // Path
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID;
            // PathToArray rebuilds the path from the current canvas corners and, as a side effect,
            // refreshes the stored path point fields.
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary,
                PathToArray()), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);

            // IsComplete
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                Convert.ToInt32(IsCompleteGraph)), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);

            // IsDisplayEffect
            action.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            action.ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
            kf = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                Convert.ToInt32(IsDisplayEffect)), new MTime((double)_position))
            {
                ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
            }, null, InterpolationTypes.eInterp_Hold, default(TimeInterpolation));
            action.key = kf;
            list.Add(action);

            // All eight parameters go in one ModifyOperator call at time zero; the keyframes
            // themselves carry _position as their time, and the operator it returns replaces _iop.
            _iop = iopHelper.ModifyOperator(IOP, list.ToArray(), MTime.Zero);
        }
        #endregion

        #region Override

        public override void Draw(DrawingContext drawingContext)
        {
            DrawRectangle(drawingContext);
        }

        private void DrawRectangle(DrawingContext drawingContext)
        {
            // Nothing is drawn unless the parent canvas is a MaskDrawingCanvas and the effect is
            // displayed, so a hidden mask also shows no handles.
            MaskDrawingCanvas parent = ParentDrawingCanvas as MaskDrawingCanvas;
            if (parent == null || !IsDisplayEffect)
            {
                return;
            }

            #region 绘制小方块

            // Handle numbers run from 1 to HandleCount: four corners plus the rotation knob, each
            // drawn as a filled circle of radius 3.
            for (int handleIndex = 1; handleIndex <= HandleCount; handleIndex++)
            {
                DrawTracker(drawingContext, GetHandle(handleIndex), _internalBrush);
            }

            #endregion
            // The outline is a dashed closed figure through the corners with no fill, so only the
            // edges are painted.
            Pen pen1 = new Pen(_internalBrush, 1);
            pen1.DashStyle = DashStyles.Dash;           
            //////////////////这一段是根据点连线的
            StreamGeometry PolyLineGeometry = new StreamGeometry();

            using (StreamGeometryContext sgc = PolyLineGeometry.Open())
            {
                // The figure starts at the first corner and is closed, so the edge from
                // bottom-left back to top-left needs no extra point.
                sgc.BeginFigure(_pointList[0], true, true);
                PointCollection polyPointCollection1 = new PointCollection();
                for(int i=1;i<_pointList.Count;i++)
                {                    
                    polyPointCollection1.Add(_pointList[i]);
                }
                sgc.PolyLineTo(polyPointCollection1, true, true);
            }
            drawingContext.DrawGeometry(null, pen1, PolyLineGeometry);
            
            /////////2.添加上面一条线的从中间引的一条小线
            System.Windows.Point centerPoint = new System.Windows.Point((_pointList[0].X + _pointList[1].X) / 2, (_pointList[0].Y + _pointList[1].Y) / 2);
            // Solid stem from the top-edge midpoint to the rotation handle, which GetHandle places
            // 10 units further out along the line from the center through that midpoint.
            drawingContext.DrawLine(new Pen(_internalBrush,1),centerPoint,GetHandle(5));
        }
        private void DrawTracker(DrawingContext drawingContext, Point center, SolidColorBrush handleBrush)
        {
            drawingContext.DrawEllipse(handleBrush, null, center, 3, 3);
        }

        /// <summary>
        /// Corner cursors are resize arrows whose angle follows the rotation: opposite corners
        /// share 45 or 135 degrees and the result is offset by -_rotate, so with _rotate 30 the
        /// top-left handle gets a 15 degree arrow. The rotation handle uses a cursor resource
        /// instead.
        /// </summary>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            double baseAngle = 0;
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    baseAngle = 45;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    baseAngle = 135;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    baseAngle = 45;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    baseAngle = 135;
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    // FindResource throws when the key is missing, and the as-cast yields null
                    // when the resource is not a CursorHelper.
                    CursorHelper cursor = Application.Current.FindResource(
                            "TitlePlayerRotateCursor") as CursorHelper;
                    return cursor.Cursor;
                default:
                    break;
            }

            // Unrecognized handle numbers fall through with a base angle of 0.
            return SequenceHelper.GetResizeCursor(-_rotate + baseAngle);
        }

        /// <summary>
        /// Stores four corners given before rotation, applying the current rotation before storing
        /// them. Unless isRotate is set, it first recomputes position and size from tl and br,
        /// relative to the canvas center, scaled by the content size and rounded to three decimals.
        /// Example: canvas 800x600, content 640x360, tl (240,200), br (560,350) give center
        /// (400,275), position (0, -0.069) and size (0.5, 0.417).
        /// </summary>
        public void SetPoint(System.Windows.Point tl, System.Windows.Point tr, System.Windows.Point br, System.Windows.Point bl, bool isRotate = false)
        {
            if (!isRotate)
            {
                Size size = this.GetPreviewContentSize();

                System.Windows.Point center = new System.Windows.Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
                System.Windows.Point imageCenter = new System.Windows.Point(MaskCanvas.ActualWidth / 2, MaskCanvas.ActualHeight / 2);
                _positionX = Math.Round((center.X - imageCenter.X) / size.Width, 3);
                _positionY = Math.Round((center.Y - imageCenter.Y) / size.Height, 3);
                _sizeX = Math.Round((br.X - tl.X) / size.Width, 3);
                _sizeY = Math.Round((br.Y - tl.Y) / size.Height, 3);
            }

            // tr and bl are only rotated and never used for position or size, so callers must pass
            // a consistent rectangle.
            GraphicsHelper.GetPointAfterRotation(_rotate, ref tl, ref tr, ref br, ref bl);

            _pointList[0] = tl;
            _pointList[1] = tr;
            _pointList[2] = br;
            _pointList[3] = bl;            
        }

        /// <summary>
        /// Handle None means the whole shape is dragged, and point is treated as a delta, not a
        /// position. For corner handles, the corners and mouse point are mapped through RotatePoint
        /// about the rectangle's center and the sides are treated as axis-aligned in that frame;
        /// the dragged corner follows the mouse, the opposite corner stays at _mouseDownPoint, and
        /// the other two are rebuilt from them. It returns null on every path.
        /// </summary>
        public override GraphBase MoveHandleTo(System.Windows.Point point, ref int handleNumber)
        {
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                Move(point.X, point.Y);
                return null;
            }

            double ratio = MaskGraphicsHelper.GetAspectRatio(_aspect);
            // Degrees to radians for the rotation helpers; 90 becomes π/2.
            double angle = _rotate / 180 * Math.PI;
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            Size size = this.GetPreviewContentSize();

            // Midpoint of the diagonal from corner 0 to corner 2, which is the rectangle's center;
            // every rotation below pivots on it.
            System.Windows.Point imageCenter = new System.Windows.Point((_pointList[0].X + _pointList[2].X) / 2, (_pointList[0].Y + _pointList[2].Y) / 2);

            System.Windows.Point p1 = GraphicsHelper.RotatePoint(_pointList[0], angle, imageCenter);
            System.Windows.Point p2 = GraphicsHelper.RotatePoint(_pointList[1], angle, imageCenter);
            System.Windows.Point p3 = GraphicsHelper.RotatePoint(_pointList[2], angle, imageCenter);
            System.Windows.Point p4 = GraphicsHelper.RotatePoint(_pointList[3], angle, imageCenter);
            System.Windows.Point mousePoint = GraphicsHelper.RotatePoint(point, angle, imageCenter);

            // The minimum side is 1% of the content size but never below 2: content width 1920
            // gives 19.2, while width 150 gives 1.5, which is raised to 2.
            double minRectangleWidth = _minRectangleSizeRatio * size.Width < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * size.Width;
            double minRectangleHeight = _minRectangleSizeRatio * size.Height < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * size.Height;
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    {
                        // Clamp the mouse so the dragged corner stays at least the minimum size
                        // from the neighbouring corners; with p2.X 300 and a minimum of 19.2, a
                        // mouse X of 295 becomes 280.8.
                        if (mousePoint.X > p2.X - minRectangleWidth)
                            mousePoint.X = p2.X - minRectangleWidth;
                        if (mousePoint.Y > p4.Y - minRectangleHeight)
                            mousePoint.Y = p4.Y - minRectangleHeight;

                        p1 = mousePoint;
                        p3 = _mouseDownPoint;
                        // With p1 and p3 fixed, each remaining corner takes one coordinate from
                        // each of them, which keeps the rectangle axis-aligned in this frame.
                        p2 = new System.Windows.Point(p3.X, p1.Y);
                        p4 = new System.Windows.Point(p1.X, p3.Y);

                        // The aspect helper receives the handle, ratio and angle and may adjust
                        // all four corners by reference before they are stored.
                        MaskGraphicsHelper.GetAspectPoint(handle, ratio, angle, ref p1, ref p2, ref p3, ref p4);

                        SetPoint(p1, p2, p3, p4);
                    }
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    {
                        if (mousePoint.X < p1.X + minRectangleWidth)
                            mousePoint.X = p1.X + minRectangleWidth;
                        if (mousePoint.Y > p3.Y - minRectangleHeight)
                            mousePoint.Y = p3.Y - minRectangleHeight;

                        p2 = mousePoint;
                        // Dragging top-right anchors bottom-left, so p4 comes from _mouseDownPoint
                        // and the other two corners are derived.
                        p4 = _mouseDownPoint;
                        p1 = new System.Windows.Point(p4.X, p2.Y);
                        p3 = new System.Windows.Point(p2.X, p4.Y);

                        MaskGraphicsHelper.GetAspectPoint(handle, ratio, angle, ref p1, ref p2, ref p3, ref p4);

                        SetPoint(p1, p2, p3, p4);
                    }
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    {
                        if (mousePoint.X < p4.X + minRectangleWidth)
                            mousePoint.X = p4.X + minRectangleWidth;
                        if (mousePoint.Y < p2.Y + minRectangleHeight)
                            mousePoint.Y = p2.Y + minRectangleHeight;

                        p3 = mousePoint;
                        // Dragging bottom-right anchors top-left, so the mouse becomes p3 and the
                        // anchor becomes p1.
                        p1 = _mouseDownPoint;
                        p2 = new System.Windows.Point(p3.X, p1.Y);
                        p4 = new System.Windows.Point(p1.X, p3.Y);

                        MaskGraphicsHelper.GetAspectPoint(handle, ratio, angle, ref p1, ref p2, ref p3, ref p4);

                        SetPoint(p1, p2, p3, p4);
                    }
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    {
                        if (mousePoint.X > p3.X - minRectangleWidth)
                            mousePoint.X = p3.X - minRectangleWidth;
                        if (mousePoint.Y < p1.Y + minRectangleHeight)
                            mousePoint.Y = p1.Y + minRectangleHeight;

                        p4 = mousePoint;
                        // Dragging bottom-left anchors top-right, so the mouse becomes p4 and the
                        // anchor becomes p2.
                        p2 = _mouseDownPoint;
                        p1 = new System.Windows.Point(p4.X, p2.Y);
                        p3 = new System.Windows.Point(p2.X, p4.Y);

                        MaskGraphicsHelper.GetAspectPoint(handle, ratio, angle, ref p1, ref p2, ref p3, ref p4);

                        SetPoint(p1, p2, p3, p4);
                    }
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    {
                        // Only the angle changes: the new rotation is derived from the mouse point
                        // around the center, and SetPoint with isRotate true rotates the mapped
                        // corners with it while keeping position and size.
                        _rotate = GraphicsHelper.GetGraphRotate(point, imageCenter, _rotate);
                        SetPoint(p1, p2, p3, p4, true);
                    }
                    break;
                default:
                    break;
            }

            // Every handle case, including unrecognized ones, ends by rewriting all keyframes and
            // redrawing.
            AsynToProperty();
            RefreshDrawing();

            return null;
        }

        #endregion

        #region Abstract

        /// <summary>
        /// Fixed at five, the four corners plus the rotation handle; Draw and MakeHitTest iterate
        /// from 1 to this value.
        /// </summary>
        public override Int32 HandleCount
        {
            get
            {
                int count = 5;//主体的4个端点+中间点
                return count;
            }
        }

        /// <summary>
        /// The body hit test works on the four rotated corners and is delegated to
        /// GraphicsHelper.Containsfunc.
        /// </summary>
        public override bool Contains(System.Windows.Point point)
        {
            return GraphicsHelper.Containsfunc(_pointList, point);
        }

        /// <summary>
        /// Handle positions are read straight from the stored rotated corners, so they follow
        /// rotation without extra math; unrecognized numbers give (0,0).
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            System.Windows.Point p1 = _pointList[0];
            System.Windows.Point p2 = _pointList[1];
            System.Windows.Point p3 = _pointList[2];
            System.Windows.Point p4 = _pointList[3];

            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    {
                        return p1;
                    }
                case GraphHandleNumber.Graph_TopRight:
                    {
                        return p2;
                    }
                case GraphHandleNumber.Graph_BottomRight:
                    {
                        return p3;
                    }
                case GraphHandleNumber.Graph_BottomLeft:
                    {
                        return p4;
                    }
                case GraphHandleNumber.Graph_Rotate:
                    {
                        // Rotation handle: extend the line from the center through the top-edge
                        // midpoint by 10 units. With TL (0,0), TR (100,0) and BR (100,50), the
                        // midpoint is (50,0), the center (50,25), the direction (0,-1), and the
                        // handle lands at (50,-10).
                        System.Windows.Point p12 = new System.Windows.Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                        System.Windows.Point p14 = new System.Windows.Point((p1.X + p3.X) / 2, (p1.Y + p3.Y) / 2);
                        System.Windows.Vector v = p12 - p14;
                        v.Normalize();
                        v.X = v.X * 10;
                        v.Y = v.Y * 10;
                        return p12 + v;
                    }
                default:
                    return new System.Windows.Point(0, 0);
            }
        }

        /// <summary>
        /// Handles are tested before the body and in number order, so a handle overlapping the
        /// shape wins and the lowest matching handle number is reported; each handle's hit area
        /// comes from GetHandleRectangle.
        /// </summary>
        public override BraverenDrawHitResultStruct MakeHitTest(System.Windows.Point point)
        {
            BraverenDrawHitResultStruct result = new BraverenDrawHitResultStruct();
            for (int handleIndex = 1; handleIndex <= HandleCount; handleIndex++)
            {
                if (GetHandleRectangle(handleIndex).Contains(point))
                {
                    result.Result = HitResult.Handle;
                    result.HitHandleNumber = handleIndex;
                    return result;
                }
            }
            if (Contains(point))
            {
                result.Result = HitResult.Shape;
                return result;
            }
            return new BraverenDrawHitResultStruct { Result = HitResult.Nothing };
        }

        /// <summary>
        /// Rebuilds the canvas corners from the stored path points: each point is converted to
        /// preview content coordinates and placed using the current position, size and content
        /// size, and then all four are rotated by _rotate. It must run after the path points and
        /// the position and size fields are set, as in GetParameterFromIOP.
        /// </summary>
        private void RefreshPoint()
        {
            Size size = this.GetPreviewContentSize();
            System.Windows.Point tl = ConvertCanvasToPreviewContent(true, _topLeftPt);
            System.Windows.Point tlPoint = GraphicsHelper.ConvertToAxisPoint(tl, _positionX, _positionY,
                _sizeX, _sizeY, size.Width, size.Height);
            System.Windows.Point tr = ConvertCanvasToPreviewContent(true, _topRightPt);
            System.Windows.Point trPoint = GraphicsHelper.ConvertToAxisPoint(tr, _positionX, _positionY,
                _sizeX, _sizeY, size.Width, size.Height);
            System.Windows.Point br = ConvertCanvasToPreviewContent(true, _bottomRightPt);
            System.Windows.Point brPoint = GraphicsHelper.ConvertToAxisPoint(br, _positionX, _positionY,
                _sizeX, _sizeY, size.Width, size.Height);
            System.Windows.Point bl = ConvertCanvasToPreviewContent(true, _bottomLeftPt);
            System.Windows.Point blPoint = GraphicsHelper.ConvertToAxisPoint(bl, _positionX, _positionY,
                _sizeX, _sizeY, size.Width, size.Height);

            GraphicsHelper.GetPointAfterRotation(_rotate, ref tlPoint, ref trPoint, ref brPoint, ref blPoint);

            _pointList[0] = tlPoint;
            _pointList[1] = trPoint;
            _pointList[2] = brPoint;
            _pointList[3] = blPoint;
        }

        /// <summary>
        /// Shifts all four corners by the delta in canvas units and moves the normalized position
        /// by the delta divided by the content size; with content width 640, deltaX 64 adds 0.1 to
        /// _positionX. Size and rotation stay as they are.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            Size size = this.GetPreviewContentSize();
            double width = size.Width;
            double height = size.Height;
            _positionX = Math.Round(_positionX + deltaX / width, 3);
            _positionY = Math.Round(_positionY + deltaY / height, 3);

            for (int i = 0; i < 4; i++)
            {
                _pointList[i] = new System.Windows.Point(_pointList[i].X + deltaX, _pointList[i].Y + deltaY);
            }

            AsynToProperty();
            RefreshDrawing();
        }

        private bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
        #endregion

        #region Implement
        /// <summary>
        /// A resize keeps the stored path and normalized values and recomputes the canvas corners
        /// from them, so the mask keeps its place relative to the content.
        /// </summary>
        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            UpdateGraph();
        }

        public override void UpdateGraph()
        {
            RefreshPoint();
            RefreshDrawing();
        }
        /// <summary>
        /// 从iop中获取参数
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            // Inverse of AsynToProperty: percent values are divided by 100 and Y is negated back.
            // A missing size defaults to 100, meaning full size, and IsDisplayEffect defaults to
            // true.
            _positionX = this.GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID) / 100;
            _positionY = -this.GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID) / 100;
            _sizeX = this.GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100) / 100;
            _sizeY = this.GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100) / 100;
            _rotate = this.GetValue<double>(EffectGuidParameterIDs.MaskParameterID_RotateID);
            _feather = this.GetValue<int>(EffectGuidParameterIDs.MaskParameterID_FeatherID);
            IsCompleteGraph = Convert.ToBoolean(this.GetValue<int>(EffectGuidParameterIDs.MaskParameterID_CompleteID));
            IsDisplayEffect = this.GetValue<bool>(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);

            // ArrayToPath must run before RefreshPoint, which builds the canvas corners from the
            // decoded points; a missing or wrongly sized path leaves the previous points in place.
            byte[] arr = this.GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID);
            ArrayToPath(arr);

            RefreshPoint();
        }

        /// <summary>
        /// Serializes the path as 44 bytes: content width and height truncated to ints, the corner
        /// count 4, then x and y floats for TL, TR, BR and BL. GetPathPoint runs first so the
        /// floats reflect the current canvas corners; BitConverter writes in the machine's byte
        /// order.
        /// </summary>
        private byte[] PathToArray()
        {
            GetPathPoint();

            Size size = this.GetPreviewContentSize();
            List<byte> list = new List<byte>();

            list.AddRange(BitConverter.GetBytes((int)size.Width));// 宽
            list.AddRange(BitConverter.GetBytes((int)size.Height));// 高
            list.AddRange(BitConverter.GetBytes(4));

            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.X));
            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.Y));

            list.AddRange(BitConverter.GetBytes((float)_topRightPt.X));
            list.AddRange(BitConverter.GetBytes((float)_topRightPt.Y));

            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.X));
            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.Y));

            list.AddRange(BitConverter.GetBytes((float)_bottomLeftPt.X));
            list.AddRange(BitConverter.GetBytes((float)_bottomLeftPt.Y));

            return list.ToArray();
        }

        /// <summary>
        /// Accepts only the exact 44-byte layout from PathToArray. It skips the 12-byte header
        /// (width, height, count) and reads four float pairs, 8 bytes each, at offsets 12, 20, 28
        /// and 36; the header values are not compared with the current content size.
        /// </summary>
        private void ArrayToPath(byte[] arr)
        {
            if (null == arr || arr.Length != 44)
            {
                return;
            }

            int position = 12;
            _topLeftPt = new System.Windows.Point(BitConverter.ToSingle(arr, position), BitConverter.ToSingle(arr, position + 4));
            position += 8;
            _topRightPt = new System.Windows.Point(BitConverter.ToSingle(arr, position), BitConverter.ToSingle(arr, position + 4));
            position += 8;
            _bottomRightPt = new System.Windows.Point(BitConverter.ToSingle(arr, position), BitConverter.ToSingle(arr, position + 4));
            position += 8;
            _bottomLeftPt = new System.Windows.Point(BitConverter.ToSingle(arr, position), BitConverter.ToSingle(arr, position + 4));
        }

        /// <summary>
        /// Returns null when the effect is hidden. Otherwise it packs a 68-byte block:
        /// percent-scaled position (Y negated) and size as floats, rotation and feather truncated
        /// to ints (30.7 becomes 30), content width and height, the corner count 4 and the eight
        /// corner floats. The native routine fills a buffer with 4 bytes per pixel, which is
        /// wrapped as a 96 dpi Bgra32 bitmap.
        /// </summary>
        public BitmapSource GetFeatherImage(bool isFilled = true)
        {
            if (!IsDisplayEffect)
            {
                return null;
            }

            Size size = this.GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;

            GetPathPoint();

            List<byte> list = new List<byte>();
            list.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            list.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            list.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            list.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            list.AddRange(BitConverter.GetBytes((Int32)_rotate));
            list.AddRange(BitConverter.GetBytes((Int32)_feather));
            list.AddRange(BitConverter.GetBytes(width));
            list.AddRange(BitConverter.GetBytes(height));
            list.AddRange(BitConverter.GetBytes(4));
            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.X));
            list.AddRange(BitConverter.GetBytes((float)_topLeftPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_topRightPt.X));
            list.AddRange(BitConverter.GetBytes((float)_topRightPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.X));
            list.AddRange(BitConverter.GetBytes((float)_bottomRightPt.Y));
            list.AddRange(BitConverter.GetBytes((float)_bottomLeftPt.X));
            list.AddRange(BitConverter.GetBytes((float)_bottomLeftPt.Y));

            // Buffer size and stride both use 4 bytes per pixel to match Bgra32; a 640x360 content
            // area needs 921,600 bytes with a stride of 2,560.
            byte[] outarr = new byte[width * height * 4];
            // Rows are passed as height and columns as width, with mode 0, and no input image is
            // passed (zero rows, zero columns, null data).
            GraphCalculate_MaskTools_SurroundFeather(height, width, 0, list.ToArray(), outarr, isFilled, 0, 0, null);

            int stride = width * 4;
            BitmapSource feather = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, outarr, stride);

            return feather;
        }

        /// <summary>
        /// Converts the canvas corners back into stored path points: each corner is mapped through
        /// RotatePoint about the center at the current angle, converted from canvas to preview
        /// content coordinates, and expressed relative to the current position and size by
        /// ConvertToPercentPoint. It writes the four path fields rather than returning them, so
        /// callers read those fields afterwards.
        /// </summary>
        private void GetPathPoint()
        {
            Size size = this.GetPreviewContentSize();
            double angle = _rotate / 180 * Math.PI;
            System.Windows.Point imageCenter = new System.Windows.Point((_pointList[0].X + _pointList[2].X) / 2, (_pointList[0].Y + _pointList[2].Y) / 2);

            System.Windows.Point topLeft = GraphicsHelper.RotatePoint(_pointList[0], angle, imageCenter);
            System.Windows.Point topRight = GraphicsHelper.RotatePoint(_pointList[1], angle, imageCenter);
            System.Windows.Point bottomRight = GraphicsHelper.RotatePoint(_pointList[2], angle, imageCenter);
            System.Windows.Point bottomLeft = GraphicsHelper.RotatePoint(_pointList[3], angle, imageCenter);

            topLeft = ConvertCanvasToPreviewContent(false, topLeft);
            _topLeftPt = GraphicsHelper.ConvertToPercentPoint(topLeft, _positionX, _positionY
                , _sizeX, _sizeY, size.Width, size.Height);
            topRight = ConvertCanvasToPreviewContent(false, topRight);
            _topRightPt = GraphicsHelper.ConvertToPercentPoint(topRight, _positionX, _positionY
                , _sizeX, _sizeY, size.Width, size.Height);
            bottomRight = ConvertCanvasToPreviewContent(false, bottomRight);
            _bottomRightPt = GraphicsHelper.ConvertToPercentPoint(bottomRight, _positionX, _positionY
                , _sizeX, _sizeY, size.Width, size.Height);
            bottomLeft = ConvertCanvasToPreviewContent(false, bottomLeft);
            _bottomLeftPt = GraphicsHelper.ConvertToPercentPoint(bottomLeft, _positionX, _positionY
                , _sizeX, _sizeY, size.Width, size.Height);
        }
        #endregion
    }
}
