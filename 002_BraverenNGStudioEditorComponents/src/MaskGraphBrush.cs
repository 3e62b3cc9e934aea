/*
 * Keeps a freehand mask made of brush strokes and eraser strokes, lets the user draw, move, resize
 * and rotate it on the preview canvas, and stores it as keyframes on an operator property. Each
 * stroke is held twice: as canvas-space points for editing and as points normalised to the mask's
 * position and size for storage. After edits, AsynToProperty converts canvas points to normalised
 * ones through PathToArray and writes them. GetParameterFromIOP and UpdateGraph go the other way.
 * For display, the strokes are packed into byte buffers that the native GraphCalculate functions
 * turn into a BGRA mask bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    //
    // Summary:
    //     Handle picture draw, every graph has many picture like rectangle, ellipse, path
    internal class MaskGraphBrush : MaskGraphBase
    {
        //三个遮罩必须同时做修改，否则一定会使效果与图形编辑中图形的跟随发生错乱！
       
        //handle the draw

        const Double  _minRectangleSize = 2;//矩形框变小时的最小边长
        /// <summary>
        /// MoveHandleTo takes the larger of this ratio times the preview size and
        /// _minRectangleSize. For example, a 1280 px wide preview gives 12.8 px, while a 100 px
        /// preview gives 1, so the 2 px floor is used.
        /// </summary>
        const Double  _minRectangleSizeRatio = 0.01;//矩形框变小时的最小边长与编辑区宽高的比值
        /// <summary>
        /// Position is held as a fraction of the preview content size, measured from the canvas
        /// centre (see CalcPosAndSize). It is written to the operator property times 100, and the Y
        /// sign is flipped on both read and write. For example, a stored PositionY of 25 reads back
        /// as -0.25.
        /// </summary>
        private Double _positionX = 0.0f;
        private Double _positionY = 0.0f;
        /// <summary>
        /// Mask box size as a fraction of the preview content size, so 1 is the full width or
        /// height. Stroke radii are stored relative to the box, so changing these rescales every
        /// brush and eraser radius.
        /// </summary>
        private Double _sizeX = 1;
        private Double _sizeY = 1;
        /// <summary>
        /// Degrees. It is turned into radians as _rotate / 180 * PI wherever a rotation is
        /// computed.
        /// </summary>
        private Double _rotate = 0.0f;
        /// <summary>
        /// Read and written as an Int32 parameter and packed as an int for the native call, so any
        /// fractional part is dropped.
        /// </summary>
        private Double _feather = 0.0f;
        /// <summary>
        /// Goes into the invert slot of the combined brush buffer in GetFeatherImage and
        /// RefreshRectFrame. Eraser buffers pass 0 in that slot instead.
        /// </summary>
        private int _isInvertEnable = 1;	// 是否反转遮罩
       
        //编辑区中心
        private double _groupX = 0;//跟随选中组的X坐标
        /// <summary>
        /// Group position as a fraction, read from a parameter stored times 100. The constructor
        /// fills it from the selected group, and GetFeatherImage passes it as the brush buffer's
        /// stored group offset.
        /// </summary>
        private double _groupY = 0;

        //画笔路径列表（以笔缘为方向，列表中心点为原点，相对于编辑区中心距离）
        private List<Double> _brushAxisXList = new List<Double>();
        /// <summary>
        /// Pixel radii, one per brush stroke, on the X and Y axes. PathToArray and GetPData index
        /// them by stroke, so each list needs an entry for every stroke. AddPoint adds none, so
        /// entries must come in through BrushAxisXList and BrushAxisYList.
        /// </summary>
        private List<Double> _brushAxisYList = new List<Double>();

        //存储笔缘和编辑区百分比的列表
        private List<Double> _brushAxisXPercentList = new List<Double>();
        /// <summary>
        /// Radius divided by the mask box size in pixels. For example, with a radius of 20 px, a
        /// preview 800 px wide and _sizeX 0.5, this holds 20 / 400 = 0.05. CalcRadiusActualList
        /// multiplies it back by the current box width.
        /// </summary>
        private List<Double> _brushAxisYPercentList = new List<Double>();
        //橡皮擦路径列表（以笔缘为方向，列表中心点为原点，相对于编辑区中心距离）
        private List<Double> _eraserAxisXList = new List<Double>();
        /// <summary>
        /// Eraser pixel radii, one per eraser stroke, kept alongside _actualEraserPointList,
        /// _eraserGroupXList and _eraserGroupYList.
        /// </summary>
        private List<Double> _eraserAxisYList = new List<Double>();
        //存储橡皮擦半径尺寸与编辑区宽高的百分比
        private List<Double> _eraserAxisXPercentList = new List<Double>();
        /// <summary>
        /// Eraser radii as fractions of the mask box size, converted the same way as the brush
        /// lists.
        /// </summary>
        private List<Double> _eraserAxisYPercentList = new List<Double>();
        //画笔椭圆形最小外接矩形的四个顶点
        private List<Point> _rectPointList = new List<Point>();

        //画笔和橡皮擦真实坐标数组（列表中心点为原点，相对于编辑区中心距离）
        private List<List<Point>> _actualPointList = new List<List<Point>>();
        /// <summary>
        /// _actualPointList holds canvas points, which Move, ResizeBrush and AddPoint change. This
        /// list holds the same strokes after GetPathPoint has normalised them to the mask position
        /// and size; that is the form packed into the stored path and the native buffers.
        /// </summary>
        private List<List<Point>> _pathPointList = new List<List<Point>>();
        /// <summary>
        /// Canvas-space eraser points. AddEraserPoint stores them already rotated about the box
        /// centre.
        /// </summary>
        private List<List<Point>> _actualEraserPointList = new List<List<Point>>();
        /// <summary>
        /// Normalised eraser points. They are refreshed only by GetFeatherImage, not by
        /// PathToArray.
        /// </summary>
        private List<List<Point>> _pathEraserPointList = new List<List<Point>>();
        //存储画笔线段是否反转
        private List<int> _isBrushMaskInvert = new List<int>();
        //存储选中跟随轨迹的组xy坐标，用于计算遮罩
        private List<Double> _eraserGroupXList = new List<Double>();
        /// <summary>
        /// One selected-group position for each eraser stroke, captured when the stroke starts.
        /// GetEraserData passes each as that stroke's group offset.
        /// </summary>
        private List<Double> _eraserGroupYList = new List<Double>();
        /// <summary>
        /// 预览编辑区得到的画笔图像
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource BrushImg;

        /// <summary>
        /// Every call here passes graphMode 2, isFilled true and an empty input image (0, 0, null).
        /// pFeatherData receives width * height * 4 BGRA bytes. RefreshRectFrame also reads a
        /// 16-byte result buffer from the last argument.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_SurroundFeather")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(int nRows, int nCols, int graphMode, byte[] pData, byte[] pFeatherData, bool isFilled, int nImageRows, int nImageCols, byte[] pInImageData, byte[] pOutData);

        /// <summary>
        /// Called with unionType 1 to combine the brush image with the eraser image, and with
        /// unionType 0 to add one eraser stroke into the running eraser image. Input and output may
        /// be the same array.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_UnionPreview")]
        public static extern bool GraphCalculate_MaskTools_UnionPreview(int nRows, int nCols, int unionType, byte[] prevRegion, byte[] currRegion, byte[] unionRegion);

        /// <summary>
        /// GetFeatherImage passes the same buffer as input and output, so the boundary replaces the
        /// filled region in place.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_Getboundary")]
        public static extern bool GraphCalculate_MaskTools_Getboundary(int nRows, int nCols, byte[] inIMG, byte[] outIMG, byte[] highLightIMG = null);

        /// <summary>
        /// Returns the live list, not a copy. CalcRadiusActualList clears and refills this same
        /// object, so a caller's reference stays valid but its contents change after every resize,
        /// load or redraw.
        /// </summary>
        public List<Double> BrushAxisXList
        {
            get
            {
                return _brushAxisXList;
            }
        }

        public List<Double> BrushAxisYList
        {
            get
            {
                return _brushAxisYList;
            }
        }

        /// <summary>
        /// Live eraser radius list with the same sharing as BrushAxisXList. It needs one entry per
        /// eraser stroke before GetEraserData or PathToArray runs.
        /// </summary>
        public List<Double> EraserAxisXList
        {
            get
            {
                return _eraserAxisXList;
            }
        }

        public List<Double> EraserAxisYList
        {
            get
            {
                return _eraserAxisYList;
            }
        }

        #region 封装注册算子数值功能
        /// <summary>
        /// 画笔学征
        /// </summary>
        /// <param name="parent">context</param>
        /// <param name="iop">算子属性</param>
        /// <param name="position">当前帧</param>
        /// <param name="duration">效果时长</param>
        public MaskGraphBrush(DrawingCanvasBase parent, IOperatorProperty iop, MTime position, MTime duration)
            : base(parent)
        {
            // Assigned before Duration is set because the duration is set on the property object
            // itself.
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            // The mask starts at the negative of the selected group's position. For example, a
            // group at (0.1, -0.2) gives a position of (-0.1, 0.2).
            GetSelectedGroupPosXY(ref _groupX,ref _groupY);
            _positionX = -_groupX;
            _positionY = -_groupY;
            // Writes the initial keyframes straight away. The stroke lists are still empty here,
            // so the stored paths contain only the width, height and a zero count.
            AsynToProperty();
        }
        /// <summary>
        /// 绘图函数
        /// </summary>
        /// <param name="drawingContext">context</param>
        public override void Draw(DrawingContext drawingContext)
        {
            DrawBrush(drawingContext);
        }

        /// <summary>
        /// Draws the five handle dots, the dashed rotated box and a line from the top edge's
        /// midpoint to the rotation handle. It needs _rectPointList to hold four corners.
        /// </summary>
        private void DrawTracker(DrawingContext drawingContext)
        {
            List<Point> rectPointList = GetRectPointAfterRotate();
            for (int i = 1; i <= HandleCount; i++)
            {
                DrawTracker(drawingContext, GetHandle(i), GraphBase._internalBrush);
            }
            Pen pen = new Pen(GraphBase._internalBrush, 1.0);
            pen.DashStyle = DashStyles.Dash;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                // The figure is closed, so the dashed outline returns to the first corner. The
                // fill brush is null, so only the outline shows.
                ctx.BeginFigure(rectPointList[0], true, true);
                PointCollection points = new PointCollection();
                for (int i = 1; i < rectPointList.Count; i++)
                {
                    points.Add(rectPointList[i]);
                }
                ctx.PolyLineTo(points, true, true);
            }
            drawingContext.DrawGeometry(null, pen, geometry);
            // The midpoint of the rotated top edge, corners 0 and 1, which is the base of the line
            // to the rotation handle.
            Point midPoint = new Point((rectPointList[0].X + rectPointList[1].X) / 2, (rectPointList[0].Y + rectPointList[1].Y) / 2);
            drawingContext.DrawLine(new Pen(GraphBase._internalBrush, 1.0), midPoint, GetHandle(5));
        }

        /// <summary>
        /// Skips drawing when there is no canvas, when display is off, or before any brush stroke
        /// exists. Otherwise it draws the outline-only mask image and, for a finished and selected
        /// graph, the tracker.
        /// </summary>
        private void DrawBrush(DrawingContext drawingContext)
        {
            if (MaskCanvas == null || !IsDisplayEffect)
            {
                return;
            }
            if (_actualPointList.Count == 0)//起初没点不绘制
            {
                return;
            }

            // With false, GetFeatherImage skips rebuilding canvas points and reduces the mask to
            // its boundary.
            BitmapSource img = GetFeatherImage(false);
            Double groupX = 0;
            Double groupY = 0;
            GetSelectedGroupPosXY(ref groupX, ref groupY);
            Size videoContentSize = GetPreviewContentSize();

            // The image is as large as the preview content, centred in the canvas and shifted
            // against the current group position. For example, a 1000x600 canvas with 800x450
            // content and a group at (0.1, 0) gives x = 100 - 80 = 20 and y = 75.
            Double imgPositionX = (MaskCanvas.ActualWidth - videoContentSize.Width) / 2 - groupX * videoContentSize.Width;
            Double imgPositionY = (MaskCanvas.ActualHeight - videoContentSize.Height) / 2 - groupY * videoContentSize.Height;
            drawingContext.DrawImage(img, new Rect(imgPositionX, imgPositionY, videoContentSize.Width, videoContentSize.Height));
            if (IsCompleteGraph && IsSelected)
            {
                DrawTracker(drawingContext);
            }
        }

        //移动控制杆
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            //移动
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                // With no handle, the point is a delta, not a location: Move adds its X and Y to
                // every stored point.
                Move(point.X, point.Y);
                return null;
            }

            Double radian = _rotate / 180 * Math.PI;
            GraphHandleNumber grapHandle = (GraphHandleNumber)handleNumber;
            Size size = GetPreviewContentSize();
            // The centre comes from the unrotated corners 0 and 2. Rotating about this centre
            // leaves it in place, so it also serves as the centre of the rotated box.
            Point center = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
            // Corner handles are dragged in rotated screen space, so they start from the rotated
            // corners.
            List<Point> pointList = GetRectPointAfterRotate();
            Point topLeft = pointList[0];
            Point topRight = pointList[1];
            Point bottomRight = pointList[2];
            Point bottomLeft = pointList[3];
            // The ratio is compared with the floor on each axis separately, which keeps a minimum
            // even when the preview size is still zero during project load.
            Double minSizeX = _minRectangleSizeRatio * size.Width < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * size.Width;//避免加载工程时无size
            Double minSizeY = _minRectangleSizeRatio * size.Height < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * size.Height;
            //画笔大小改变后，矩形框能缩小的最小极限为：max{画笔直径，_minRectangleSize}
            minSizeX += GetMaxBrushRadius() * 2;//避免矩形框过小，不断从复制出的橡皮图形外侧缩小，此时patchlist中的坐标无相应变化，预览无变化但是key会变化，导致编辑区来回闪烁。
            // The largest brush radius on either axis, doubled, is added to both axes; eraser
            // radii do not count. For example, a 1280x720 preview with a largest radius of 15
            // gives minimums of 42.8 and 37.2.
            minSizeY += GetMaxBrushRadius() * 2;

            // Stays true for corner drags and becomes false after rotation. It is passed to
            // CalcPosAndSize as needCalcSize, so rotating leaves _sizeX and _sizeY unchanged.
            bool isRotate = true;
            switch (grapHandle)
            {
                // Each corner case follows the same steps: move the dragged corner, clamp it
                // against the opposite corner, rebuild the other corners, apply AspectRatio, then
                // rescale the strokes. ResizeBrush must come last because it reads the old corners
                // before replacing them.
                case GraphHandleNumber.Graph_TopLeft:
                    topLeft = point;
                    MaskGraphicsHelper.GetLimitPoint(ref topLeft, bottomRight, center, radian, minSizeX, minSizeY, grapHandle);
                    MaskGraphicsHelper.GetResizeRectFrame(grapHandle, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    MaskGraphicsHelper.GetAspectPoint(grapHandle, AspectRatio, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    ResizeBrush(grapHandle, topLeft, topRight, bottomRight, bottomLeft);
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    topRight = point;
                    MaskGraphicsHelper.GetLimitPoint(ref topRight, bottomLeft, center, radian, minSizeX, minSizeY, grapHandle);
                    MaskGraphicsHelper.GetResizeRectFrame(grapHandle, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    MaskGraphicsHelper.GetAspectPoint(grapHandle, AspectRatio, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    ResizeBrush(grapHandle, topLeft, topRight, bottomRight, bottomLeft);
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    bottomRight = point;
                    MaskGraphicsHelper.GetLimitPoint(ref bottomRight, topLeft, center, radian, minSizeX, minSizeY, grapHandle);
                    MaskGraphicsHelper.GetResizeRectFrame(grapHandle, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    MaskGraphicsHelper.GetAspectPoint(grapHandle, AspectRatio, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    ResizeBrush(grapHandle, topLeft, topRight, bottomRight, bottomLeft);
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    bottomLeft = point;
                    MaskGraphicsHelper.GetLimitPoint(ref bottomLeft, topRight, center, radian, minSizeX, minSizeY, grapHandle);
                    MaskGraphicsHelper.GetResizeRectFrame(grapHandle, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    MaskGraphicsHelper.GetAspectPoint(grapHandle, AspectRatio, radian, ref topLeft, ref topRight, ref bottomRight, ref bottomLeft);
                    ResizeBrush(grapHandle, topLeft, topRight, bottomRight, bottomLeft);
                    break;
                // Only the angle changes. The corners and stroke points stay put, because rotation
                // is applied at draw time through GetRectPointAfterRotate and reaches the raster
                // through the truncated rotate field in GetPData.
                case GraphHandleNumber.Graph_Rotate:
                    _rotate = GraphicsHelper.GetGraphRotate(point, center, _rotate);
                    isRotate = false;
                    break;
            }

            // The position, and the size when resizing, are recomputed first, so the pixel radii
            // are rebuilt from the unchanged fractions against the new box. For example, a
            // fraction of 0.05 with a preview 800 px wide grows from 20 to 30 px when _sizeX goes
            // from 0.5 to 0.75.
            CalcPosAndSize(isRotate);
            CalcRadiusActualList(ref _brushAxisXList, ref _brushAxisYList, _brushAxisXPercentList, _brushAxisYPercentList);
            CalcRadiusActualList(ref _eraserAxisXList, ref _eraserAxisYList, _eraserAxisXPercentList, _eraserAxisYPercentList);

            // Stores the new values and redraws. The method returns null on every path.
            AsynToProperty();
            RefreshDrawing();
            return null;
        }

        // 判断鼠标的点击是否切到图像的点击范围。
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            // Handles take priority over the body. They are tested in order 1 to 5, and the first
            // whose rectangle contains the point wins.
            BraverenDrawHitResultStruct result = new BraverenDrawHitResultStruct();
            for (int i = 1; i <= HandleCount; i++)
            {
                if (GetHandleRectangle(i).Contains(point))
                {
                    result.Result = HitResult.Handle;
                    result.HitHandleNumber = i;
                    return result;
                }
            }

            // The body test uses the rotated bounding box, not the painted stroke pixels, so
            // clicks inside the box but outside any stroke still hit the shape.
            if (Contains(point))
            {
                result.Result = HitResult.Shape;
                return result;
            }

            result.Result = HitResult.Nothing;
            return result;
        }

        public override bool Contains(Point point)
        {
            List<Point> rectPointList = GetRectPointAfterRotate();//包含点和旋转控制点
            return GraphicsHelper.Containsfunc(rectPointList, point);
        }

        /// <summary>
        /// A filled dot of radius 3 px with no outline, centred on the handle.
        /// </summary>
        private void DrawTracker(DrawingContext drawingContext, Point center, SolidColorBrush handleBrush)
        {
            drawingContext.DrawEllipse(handleBrush, null, center, 3, 3);
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber graphHandle = (GraphHandleNumber)handleNumber;
            // The angle is the arrow direction for an unrotated box. Subtracting _rotate below
            // makes the arrow follow the box; for example, top-left at 30 degrees gives 15.
            Double resizeAngle = 0; //箭头方向角度，为矩形框未旋转前0时刻箭头方向
            switch (graphHandle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    resizeAngle = 45;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    resizeAngle = 135;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    resizeAngle = 45;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    resizeAngle = 135;
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    // The rotation handle uses a cursor taken from the application resources
                    // instead of the computed resize arrow.
                    CursorHelper helper = Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper;
                    return helper.Cursor;
            }

            // Handle numbers above the rotation handle get the plain arrow cursor.
            if (handleNumber > (int)GraphHandleNumber.Graph_Rotate)
            {
                return Cursors.Arrow;
            }

            return SequenceHelper.GetResizeCursor(-_rotate + resizeAngle);
        }

        // 计算control point坐标
        public override Point GetHandle(int handleNumber)
        {
            // Corners come from the rotated box in the order top-left, top-right, bottom-right,
            // bottom-left, which is how GetRectPointAfterRotate keeps them.
            List<Point> rectPointList = GetRectPointAfterRotate();
            Point topLeft = rectPointList[0];
            Point topRight = rectPointList[1];
            Point bottomRight = rectPointList[2];
            Point bottomLeft = rectPointList[3];
            GraphHandleNumber graphHandleNumber = (GraphHandleNumber)handleNumber;

            switch (graphHandleNumber)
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
                    //矩形中上方中点与中心连线，延长10个像素
                    Point midPoint = new Point((topLeft.X + topRight.X) / 2, (topLeft.Y + topRight.Y) / 2);
                    Point centerPoint = new Point((topLeft.X + bottomRight.X) / 2, (topLeft.Y + bottomRight.Y) / 2);
                    // The rotation handle sits 10 px past the top edge midpoint, along the
                    // direction from the centre to that midpoint. For example, a centre at
                    // (100,100) and a midpoint at (100,60) give a unit vector of (0,-1), so the
                    // handle is at (100,50).
                    Vector extLine = midPoint - centerPoint;
                    extLine.Normalize();
                    extLine.X *= 10;
                    extLine.Y *= 10;
                    return midPoint + extLine;
                // Unknown handle numbers return the origin.
                default:
                    return new Point(0, 0);
            }
        }

        //control point个数
        public override int HandleCount
        {
            get
            {
                // Four corner handles plus the rotation handle.
                return 5;
            }
        }

        //移动位置 包括画笔或橡皮擦
        public override void Move(double deltaX, double deltaY)
        {
            //画笔路径移动
            for (int i = 0; i < _actualPointList.Count; i++)
            {
                // Shifts the canvas points in place. The normalised path lists are untouched here:
                // the brush path is refreshed by PathToArray during AsynToProperty, which then
                // uses the new position.
                for (int j = 0; j < _actualPointList[i].Count; j++)
                {
                    _actualPointList[i][j] = new Point(_actualPointList[i][j].X + deltaX, _actualPointList[i][j].Y + deltaY);
                }
            }
            //橡皮擦路径移动
            for (int i = 0; i < _actualEraserPointList.Count; i++)
            {
                for (int j = 0; j < _actualEraserPointList[i].Count; j++)
                {
                    _actualEraserPointList[i][j] = new Point(_actualEraserPointList[i][j].X + deltaX, _actualEraserPointList[i][j].Y + deltaY);
                }
            }
            //矩形框移动
            for (int i = 0; i < _rectPointList.Count; i++)
            {
                // The unrotated corners move by the same delta, which keeps the box around the
                // strokes.
                _rectPointList[i] = new Point(_rectPointList[i].X + deltaX, _rectPointList[i].Y + deltaY);
            }

            // Only the position is recomputed, since a move keeps the size.
            CalcPosAndSize(false);//total算子节点增加宽高百分比，不再需要缩放
            AsynToProperty();
            RefreshDrawing();
        }

        /// <summary>
        /// Parameters are read in dependency order. Position and size come first because both the
        /// pixel radii and the canvas points are derived from them. Percentages are divided by 100,
        /// and Y is negated to match AsynToProperty.
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            _positionX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0, null) / 100;
            _positionY = -GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0, null) / 100;
            _sizeX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100, null) / 100;
            _sizeY = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100, null) / 100;
            _rotate = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_RotateID, 0, null);
            // Feather is read as an int, so it stays a whole number.
            _feather = GetValue<int>(EffectGuidParameterIDs.MaskParameterID_FeatherID, 0, null);
            IsCompleteGraph = Convert.ToBoolean(GetValue<int>(EffectGuidParameterIDs.MaskParameterID_CompleteID, 0, null));
            IsDisplayEffect = GetValue<bool>(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true, null);
            // The stored group offset, divided by 100 like the other percentage parameters.
            _groupX = GetValue<double>(OperatorIDs.MaskGraphCommonID_DropperGroupX, 0, null) / 100;
            _groupY = GetValue<double>(OperatorIDs.MaskGraphCommonID_DropperGroupY, 0, null) / 100;
            // Fills the normalised brush path, the radius fractions and the invert flags. A null
            // or empty array returns early and leaves the previous lists in place.
            byte[] array = GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID, null, null);
            ArrayToPath(array, ref _pathPointList, ref _brushAxisXPercentList, ref _brushAxisYPercentList, ref _isBrushMaskInvert);
            // The radius fractions become pixels against the current box, and the path becomes
            // canvas points.
            CalcRadiusActualList(ref _brushAxisXList, ref _brushAxisYList, _brushAxisXPercentList, _brushAxisYPercentList);
            GetActualPoint(ref _actualPointList, _pathPointList);

            // The eraser path carries a group position per stroke and no invert flag, so it uses
            // its own parser.
            byte[] eraserArray = GetValue<byte[]>(OperatorIDs.MaskGraphCommonID_EraserPath, null, null);
            EraserArrayToPath(eraserArray, ref _pathEraserPointList, ref _eraserAxisXPercentList, ref _eraserAxisYPercentList, ref _eraserGroupXList, ref _eraserGroupYList);
            CalcRadiusActualList(ref _eraserAxisXList, ref _eraserAxisYList, _eraserAxisXPercentList, _eraserAxisYPercentList);
            GetActualPoint(ref _actualEraserPointList, _pathEraserPointList);
            // The box is only rebuilt from the native result once drawing has been finished.
            if (IsCompleteGraph)
            {
                RefreshRectFrame();
            }
        }

        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            // A new canvas size changes pixel coordinates, so everything is rebuilt from the
            // normalised form.
            UpdateGraph();
        }

        public override void UpdateGraph()
        {
            // Pixel radii and canvas points are rebuilt from the stored fractions, so the strokes
            // keep their relative place and size on the new canvas.
            CalcRadiusActualList(ref _brushAxisXList, ref _brushAxisYList, _brushAxisXPercentList, _brushAxisYPercentList);
            CalcRadiusActualList(ref _eraserAxisXList, ref _eraserAxisYList, _eraserAxisXPercentList, _eraserAxisYPercentList);
            GetActualPoint(ref _actualPointList, _pathPointList);
            GetActualPoint(ref _actualEraserPointList, _pathEraserPointList);
            if (IsCompleteGraph)
            {
                RefreshRectFrame();
            }
            // Calls the base class redraw directly.
            base.RefreshDrawing();
        }

        /// <summary>
        /// The old corners are captured before _rectPointList is overwritten, because
        /// CalcPathPointList needs both the old and the new position of the dragged corner and its
        /// diagonal.
        /// </summary>
        private void ResizeBrush(GraphHandleNumber handle, Point tl, Point tr, Point br, Point bl)
        {
            Point oldTopLeft = _rectPointList[0];
            Point oldTopRight = _rectPointList[1];
            Point oldBottomRight = _rectPointList[2];
            Point oldBottomLeft = _rectPointList[3];

            _rectPointList.Clear();
            _rectPointList.Add(tl);
            _rectPointList.Add(tr);
            _rectPointList.Add(br);
            _rectPointList.Add(bl);

            // The dragged corner is paired with its diagonal opposite, which is the fixed point of
            // the scaling. The rotation handle does not reach this method.
            switch (handle)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    CalcPathPointList(tl, oldTopLeft, br, oldBottomRight);
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    CalcPathPointList(tr, oldTopRight, bl, oldBottomLeft);
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    CalcPathPointList(br, oldBottomRight, tl, oldTopLeft);
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    CalcPathPointList(bl, oldBottomLeft, tr, oldTopRight);
                    break;
            }
        }

        /// <summary>
        /// Scales every brush and eraser point on each axis about the fixed diagonal corner. The
        /// old span must be non-zero on both axes.
        /// </summary>
        private void CalcPathPointList(Point newP, Point oldP, Point diagonal, Point oldDiagonal)//计算笔迹
        {
            // Each scale is the new span divided by the old span. For example, an old corner at
            // (200,100) against (100,50) moved to (300,100) gives scaleX 2 and scaleY 1, so a
            // point at (150,80) goes to (200,80).
            double scaleX = (newP.X - diagonal.X) / (oldP.X - oldDiagonal.X);
            double scaleY = (newP.Y - diagonal.Y) / (oldP.Y - oldDiagonal.Y);
            //绘制轨迹区域
            for (int i = 0; i < _actualPointList.Count; i++)
            {
                for (int j = 0; j < _actualPointList[i].Count; j++)
                {
                    _actualPointList[i][j] = new Point((_actualPointList[i][j].X - oldDiagonal.X) * scaleX + diagonal.X, (_actualPointList[i][j].Y - oldDiagonal.Y) * scaleY + diagonal.Y);
                }
            }

            for (int i = 0; i < _actualEraserPointList.Count; i++)
            {
                for (int j = 0; j < _actualEraserPointList[i].Count; j++)
                {
                    _actualEraserPointList[i][j] = new Point((_actualEraserPointList[i][j].X - oldDiagonal.X) * scaleX + diagonal.X, (_actualEraserPointList[i][j].Y - oldDiagonal.Y) * scaleY + diagonal.Y);
                }
            }
        }

        /// <summary>
        /// Asks the native code for the stroke bounding box and stores it as four axis-aligned
        /// canvas corners in the order top-left, top-right, bottom-right, bottom-left. When the
        /// preview size is zero the box is left as it was.
        /// </summary>
        private void RefreshRectFrame()
        {
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            if (width == 0 || height == 0 )
            {
                return;
            }
            // The buffer layout matches GetPData: position, size, rotation, feather, width,
            // height, stored group, current group, invert flag, stroke count, then each stroke's
            // radii, points and invert flag.
            List<byte> dataList = new List<byte>();
            dataList.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            // The rotation slot is 0 here, so the returned box is for unrotated strokes. That
            // matches _rectPointList, which keeps unrotated corners.
            dataList.AddRange(BitConverter.GetBytes(0));
            dataList.AddRange(BitConverter.GetBytes((int)_feather));
            dataList.AddRange(BitConverter.GetBytes(width));
            dataList.AddRange(BitConverter.GetBytes(height));
            dataList.AddRange(BitConverter.GetBytes((float)(_groupX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(_groupY * 100)));
            Double groupX = 0;
            Double groupY = 0;
            GetSelectedGroupPosXY(ref groupX, ref groupY);
            dataList.AddRange(BitConverter.GetBytes((float)(groupX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(groupY * 100)));
            dataList.AddRange(BitConverter.GetBytes(_isInvertEnable));
            dataList.AddRange(BitConverter.GetBytes(_pathPointList.Count));
            for (int i = 0; i < _pathPointList.Count; i++)
            {
                dataList.AddRange(BitConverter.GetBytes((float)_brushAxisXPercentList[i]));
                dataList.AddRange(BitConverter.GetBytes((float)_brushAxisYPercentList[i]));
                dataList.AddRange(BitConverter.GetBytes(_pathPointList[i].Count));
                for (int j = 0; j < _pathPointList[i].Count; j++)
                {
                    dataList.AddRange(BitConverter.GetBytes((float)_pathPointList[i][j].X));
                    dataList.AddRange(BitConverter.GetBytes((float)_pathPointList[i][j].Y));
                }
                dataList.AddRange(BitConverter.GetBytes(_isBrushMaskInvert[i]));
            }
            // The mask pixels go into outRegion, but only the results buffer is read afterwards.
            byte[] outRegion = new byte[width * height * 4];
            byte[] results = new byte[16];
            GraphCalculate_MaskTools_SurroundFeather(height, width, 2, dataList.ToArray(), outRegion, true,0,0,null,results);

            int Loc = 0;
            // The result holds two float pairs, top-left at bytes 0 and 4 and bottom-right at
            // bytes 8 and 12, as fractions of the preview size. For example, (0.25, 0.5) on an
            // 800x450 preview becomes (200, 225).
            Point topLeft = new Point(BitConverter.ToSingle(results, Loc), BitConverter.ToSingle(results, Loc + 4));
            Loc += 8;
            Point bottomRight = new Point(BitConverter.ToSingle(results, Loc), BitConverter.ToSingle(results, Loc + 4));

            _rectPointList.Clear();
            topLeft.X = topLeft.X * size.Width;
            topLeft.Y = topLeft.Y * size.Height;
            bottomRight.X = bottomRight.X * size.Width;
            bottomRight.Y = bottomRight.Y * size.Height;

            // The same conversion GetActualPoint applies after ConvertToAxisPoint, turning content
            // pixels into canvas coordinates.
            topLeft = ConvertCanvasToPreviewContent(true, topLeft);
            bottomRight = ConvertCanvasToPreviewContent(true, bottomRight);
            _rectPointList.Add(new Point(topLeft.X, topLeft.Y));
            _rectPointList.Add(new Point(bottomRight.X, topLeft.Y));
            _rectPointList.Add(new Point(bottomRight.X, bottomRight.Y));
            _rectPointList.Add(new Point(topLeft.X, bottomRight.Y));
        }

        /// <summary>
        /// 将参数写入IOP中
        /// </summary>
        protected void AsynToProperty()
        {
            // Builds one add-or-modify keyframe action per parameter at the current position,
            // relative to the operator. All actions go in a single ModifyOperator call, and the
            // returned property replaces _iop.
            IOperatorPropertyHelper opHelp = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();

            // Percent values are multiplied by 100 and Y is negated, the inverse of the division
            // and negation in GetParameterFromIOP.
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _positionX * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, -_positionY * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeX * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeY * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _rotate), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_FeatherID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(_feather)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_IsInvertMaskEnableID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(_isInvertEnable)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            // PathToArray also refreshes _pathPointList and the brush radius fractions from the
            // canvas points before packing them.
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray(_pathPointList, _brushAxisXPercentList, _brushAxisYPercentList, true)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });

            //把属性参数和编辑区相关属性分开
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            // The eraser path is packed from _pathEraserPointList as last computed, for example by
            // GetFeatherImage.
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = OperatorIDs.MaskGraphCommonID_EraserPath,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray(_pathEraserPointList, _eraserAxisXPercentList, _eraserAxisYPercentList, false)), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.Default) });
            // The group offsets use linear interpolation, while every other parameter here uses
            // the default.
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = OperatorIDs.MaskGraphCommonID_DropperGroupX,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _groupX * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.eInterp_Linear) });
            actions.Add(new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = OperatorIDs.MaskGraphCommonID_DropperGroupY,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _groupY * 100), _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                null, InterpolationTypes.eInterp_Linear) });
            _iop = opHelp.ModifyOperator(IOP, actions.ToArray(),MTime.Zero);
        }

        /// <summary>
        /// Packs strokes as the preview width and height, the stroke count, then per stroke: the
        /// eraser group X and Y (eraser only), radius X and Y fractions, point count, points, and
        /// the invert flag (brush only). The packed data is tagged with command type 1.
        /// </summary>
        private byte[] PathToArray(List<List<Point>> pointList, List<Double> axisXList, List<Double> axisYList, bool isBrush)
        {
            //以下参数都与底层C接口对应，在GraphCalculate.h中有示例要求
            int cmdType = 1;//命令字
            List<byte> dataList = new List<byte>();

            //无论绘制还是橡皮擦碰到画笔都需要用到的参数
            //由于加载工程，需要预览画布初始比例，所以添加宽高
            GetPathPoint(_actualPointList, ref _pathPointList);
            CalcRadiusPercentList(_brushAxisXList, _brushAxisYList, ref _brushAxisXPercentList, ref _brushAxisYPercentList);

            Size size = GetPreviewContentSize();
            // Width and height are truncated to ints. ArrayToPath skips these 8 bytes and starts
            // reading at the stroke count.
            dataList.AddRange(BitConverter.GetBytes((int)size.Width));
            dataList.AddRange(BitConverter.GetBytes((int)size.Height));
            if (isBrush)
            {
                dataList.AddRange(BitConverter.GetBytes(pointList.Count));
                for (int i = 0; i < pointList.Count; i++)
                {
                    dataList.AddRange(BitConverter.GetBytes((float)axisXList[i]));
                    dataList.AddRange(BitConverter.GetBytes((float)axisYList[i]));
                    dataList.AddRange(BitConverter.GetBytes(pointList[i].Count));
                    for (int j = 0; j < pointList[i].Count; j++)
                    {
                        dataList.AddRange(BitConverter.GetBytes((float)pointList[i][j].X));
                        dataList.AddRange(BitConverter.GetBytes((float)pointList[i][j].Y));
                    }
                    dataList.AddRange(BitConverter.GetBytes(_isBrushMaskInvert[i]));
                }
            }
            else
            {
                dataList.AddRange(BitConverter.GetBytes(pointList.Count));
                for (int i = 0; i < pointList.Count; i++)
                {
                    dataList.AddRange(BitConverter.GetBytes((float)_eraserGroupXList[i]));
                    dataList.AddRange(BitConverter.GetBytes((float)_eraserGroupYList[i]));
                    dataList.AddRange(BitConverter.GetBytes((float)axisXList[i]));
                    dataList.AddRange(BitConverter.GetBytes((float)axisYList[i]));
                    dataList.AddRange(BitConverter.GetBytes(pointList[i].Count));
                    for (int j = 0; j < pointList[i].Count; j++)
                    {
                        dataList.AddRange(BitConverter.GetBytes((float)pointList[i][j].X));
                        dataList.AddRange(BitConverter.GetBytes((float)pointList[i][j].Y));
                    }
                }
            }
            return MaskBinaryParsing.Pack(dataList.ToArray(), cmdType); 
          
        }
        /// <summary>
        /// Parses the brush path that PathToArray produced. When Unpack returns null, the raw array
        /// is parsed. A command type of 1 or more means separate X and Y radii; otherwise one
        /// radius is read and used for both axes. A buffer shorter than its counts claim makes
        /// BitConverter throw.
        /// </summary>
        private void ArrayToPath(byte[] array, ref List<List<Point>> pointList, ref List<Double> AxisXList, ref List<Double> AxisYList, ref List<int> invertList)
        {
            if (array == null || array.Length == 0)
            {
                return;
            }
            int cmdType = -1;
            byte[] data = MaskBinaryParsing.Unpack(array, ref cmdType);
            data = data ?? array;
            pointList.Clear();
            AxisXList.Clear();
            AxisYList.Clear();
            invertList.Clear();
            // For example, one stroke with two points gives the count at byte 8, the radii at 12
            // and 16, the point count at 20, the points at 24 to 39 and the invert flag at 40.
            int Loc = 8;
            int listCount = BitConverter.ToInt32(data, Loc);
            Loc += 4;
            for (int i = 0; i < listCount; i++)
            {
                float axisX = BitConverter.ToSingle(data, Loc);
                Loc += 4;
                if (cmdType >= 1)
                {
                    AxisXList.Add(axisX);
                    float axisY = BitConverter.ToSingle(data, Loc);
                    Loc += 4;
                    AxisYList.Add(axisY);
                }
                else
                {
                    AxisXList.Add(axisX);
                    AxisYList.Add(axisX);
                }
                int pointCount = BitConverter.ToInt32(data, Loc);
                Loc += 4;
                List<Point> points = new List<Point>();
                for (int j = 0; j < pointCount; j++)
                {
                    points.Add(new Point(BitConverter.ToSingle(data, Loc), BitConverter.ToSingle(data, Loc + 4)));
                    Loc += 8;
                }
                pointList.Add(points);
                // The invert flag follows each stroke's points and keeps _isBrushMaskInvert
                // aligned with the strokes.
                invertList.Add(BitConverter.ToInt32(data, Loc));
                Loc += 4;
            }
        }
        /// <summary>
        /// Same layout as ArrayToPath, except that each stroke starts with its group X and Y and
        /// has no invert flag.
        /// </summary>
        private void EraserArrayToPath(byte[] array, ref List<List<Point>> pointList, ref List<Double> axisXList, ref List<Double> axisYList, ref List<Double> groupXList, ref List<Double> groupYList)
        {
            if (array == null || array.Length == 0)
            {
                return;
            }
            int cmdType = -1;
            byte[] data = MaskBinaryParsing.Unpack(array, ref cmdType);
            data = data ?? array;
            pointList.Clear();
            axisXList.Clear();
            axisYList.Clear();
            groupXList.Clear();
            groupYList.Clear();
            int Loc = 8;
            int listCount = BitConverter.ToInt32(data, Loc);
            Loc += 4;
            for (int i = 0; i < listCount; i++)
            {
                // Group values are kept as stored, in percent units, because GetPData multiplies
                // them by 100 again when they are passed through as the group offset.
                float groupX = BitConverter.ToSingle(data, Loc);
                Loc += 4;
                groupXList.Add(groupX);
                float groupY = BitConverter.ToSingle(data, Loc);
                Loc += 4;
                groupYList.Add(groupY);
                float axisX = BitConverter.ToSingle(data, Loc);
                Loc += 4;
                if (cmdType >= 1)
                {
                    axisXList.Add(axisX);
                    float axisY = BitConverter.ToSingle(data, Loc);
                    Loc += 4;
                    axisYList.Add(axisY);
                }
                else
                {
                    axisXList.Add(axisX);
                    axisYList.Add(axisX);
                }
                int pointCount = BitConverter.ToInt32(data, Loc);
                Loc += 4;
                List<Point> points = new List<Point>();
                for (int j = 0; j < pointCount; j++)
                {
                    points.Add(new Point(BitConverter.ToSingle(data, Loc), BitConverter.ToSingle(data, Loc + 4)));
                    Loc += 8;
                }
                pointList.Add(points);
            }
        }

        /// <summary>
        /// A new stroke gets a single point and an invert flag of 0. Otherwise the point is
        /// appended to the last stroke, and a non-new point with no stroke yet is dropped. Nothing
        /// is stored until DrawEnd or RefreshGraph.
        /// </summary>
        public void AddPoint(Point point, bool isNew)
        {
            if (isNew)
            {
                List<Point> points = new List<Point>();
                points.Add(point);
                _actualPointList.Add(points);
                _isBrushMaskInvert.Add(0);
            }
            else
            {
                if (_actualPointList.Count > 0)
                {
                    _actualPointList[_actualPointList.Count - 1].Add(point);
                }
            }
            RefreshDrawing();
        }

        /// <summary>
        /// Eraser input is ignored until a bounding box exists, which happens after DrawEnd or a
        /// load of a finished graph.
        /// </summary>
        public void AddEraserPoint(Point point, bool isNew)
        {
            if (_rectPointList.Count <= 0)
            {
                return;
            }
            Double radian = _rotate / 180 * Math.PI;
            Point center = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);

            // The point is rotated by +_rotate about the box centre, the opposite of the angle
            // GetRectPointAfterRotate uses. This puts eraser points in the same unrotated frame as
            // the brush strokes.
            Point erasePoint = GraphicsHelper.RotatePoint(point, radian, center);

            if (isNew)
            {
                List<Point> points = new List<Point>();
                points.Add(erasePoint);
                _actualEraserPointList.Add(points);
                Double groupX = 0;
                Double groupY = 0;
                // Each eraser stroke records the group position at its start, and GetEraserData
                // later uses it for that stroke alone.
                GetSelectedGroupPosXY(ref groupX, ref groupY);
                _eraserGroupXList.Add(groupX);
                _eraserGroupYList.Add(groupY);
            }
            else
            {
                if (_actualEraserPointList.Count > 0)
                {
                    _actualEraserPointList[_actualEraserPointList.Count - 1].Add(erasePoint);
                }
            }
            RefreshDrawing();
        }

        /// <summary>
        /// Runs only the first time. The box must be rebuilt before CalcPosAndSize, because the
        /// latter reads _rectPointList.
        /// </summary>
        public void DrawEnd()
        {
            if (!IsCompleteGraph)
            {
                IsCompleteGraph = true;
                RefreshRectFrame();
                CalcPosAndSize();
                AsynToProperty();
                RefreshDrawing();
            }
        }

        public void RefreshGraph()
        {
            // Stores the current state without redrawing.
            AsynToProperty();//需求改变，编辑区放开后只刷新顶部遮罩选择框中的列表，遮罩预览维持画笔绘制结束后的状态
        }

        /// <summary>
        /// Returns the mask as a Bgra32 bitmap at 96 dpi, or null when display is off or the
        /// preview size is zero. An 800x450 preview needs 1,440,000 bytes.
        /// </summary>
        public BitmapSource GetFeatherImage(bool isFilled = true)
        {
            if (!IsDisplayEffect)//无法显示遮罩预览需求具体开放时，可去掉显示预览的操作
            {
                return null;
            }
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            if (width == 0 || height == 0)
            {
                return null;
            }
            // A filled request first rebuilds the canvas points from the stored fractions. Both
            // kinds of request then recompute the fractions from the canvas points, so the two
            // forms agree before packing.
            if (isFilled)
            {
                CalcRadiusActualList(ref _brushAxisXList, ref _brushAxisYList, _brushAxisXPercentList, _brushAxisYPercentList);
                GetActualPoint(ref _actualPointList, _pathPointList);
                CalcRadiusActualList(ref _eraserAxisXList, ref _eraserAxisYList, _eraserAxisXPercentList, _eraserAxisYPercentList);
                GetActualPoint(ref _actualEraserPointList, _pathEraserPointList);
            }
            GetPathPoint(_actualPointList, ref _pathPointList);
            CalcRadiusPercentList(_brushAxisXList, _brushAxisYList, ref _brushAxisXPercentList, ref _brushAxisYPercentList);
            GetPathPoint(_actualEraserPointList, ref _pathEraserPointList);
            CalcRadiusPercentList(_eraserAxisXList, _eraserAxisYList, ref _eraserAxisXPercentList, ref _eraserAxisYPercentList);

            // The brush buffer uses the stored group offset and the per-stroke invert flags.
            byte[] pData = GetPData(_pathPointList, _brushAxisXPercentList, _brushAxisYPercentList, _isBrushMaskInvert, _isInvertEnable,_groupX,_groupY);//画笔数据

            byte[] outData = new byte[width * height * 4];

            //画笔反向后，遮罩框边界羽化效果消失，重制画笔区域
            GraphCalculate_MaskTools_SurroundFeather(height, width, 2, pData.ToArray(), outData, true, 0, 0, null, null);

            // Every eraser stroke rasterised and merged into one image, the same size as the brush
            // image.
            byte[] eraserData = GetEraserData();
            byte[] unionData = new byte[width * height * 4];
            GraphCalculate_MaskTools_UnionPreview(height, width, 1, outData, eraserData, unionData);
            // DrawBrush passes false and so receives only the region boundary, drawn over the
            // video as an outline.
            if (!isFilled)
            {
                GraphCalculate_MaskTools_Getboundary(height, width, unionData, unionData);//遮罩区域边界提取（对前许边界模糊效果处理
            }
            int stride = width * 4;
            BitmapSource img = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, unionData, stride);
            return img;
        }
        /// <summary>
        /// 获取橡皮擦所对应的alpha区域
        /// </summary>
        /// <returns></returns>
        private byte[] GetEraserData()
        {
            // Rasterises each eraser stroke separately, with its own group position, and merges
            // them into allBrushData. With no eraser strokes, the returned buffer is all zero
            // bytes.
            List<List<Point>> pathList = new List<List<Point>>();
            List<Double> brushAxisXList = new List<Double>();
            List<Double> brushAxisYList = new List<Double>();
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            byte[] allBrushData = new byte[width * height * 4];//橡皮擦擦除过的区域
            byte[] brushData = new byte[width * height * 4];

            byte[] pData;
            {
                //画笔和橡皮擦数据，每次计算单独的一个橡皮擦数据和画笔数据，再相并。 打包二次合并，避免出错
                bool isDone = false;
                for (int i = 0; i < _pathEraserPointList.Count; i++)
                {
                    // pathList and the two radius lists always hold one element, which is
                    // overwritten for each stroke. GetPData therefore packs a single stroke per
                    // call.
                    if (pathList.Count == 0)
                    {
                        pathList.Add(_pathEraserPointList[i]);
                    }
                    else
                    {
                        pathList[0] = _pathEraserPointList[i];
                    }
                    if (brushAxisXList.Count == 0)
                    {
                        brushAxisXList.Add(_eraserAxisXPercentList[i]);
                    }
                    else
                    {
                        brushAxisXList[0] = _eraserAxisXPercentList[i];
                    }
                    if (brushAxisYList.Count == 0)
                    {
                        brushAxisYList.Add(_eraserAxisYPercentList[i]);
                    }
                    else
                    {
                        brushAxisYList[0] = _eraserAxisYPercentList[i];
                    }



                    // The first stroke is rendered straight into allBrushData. Each later stroke
                    // is rendered into brushData and merged in place with unionType 0.
                    if (!isDone)//第一次计算取出橡皮擦的alpha图像
                    {
                        isDone = true;
                        // Passing null for the invert list omits the per-stroke flag, which is the
                        // eraser layout, and the invert switch is 0.
                        pData = GetPData(pathList, brushAxisXList, brushAxisYList, null, 0, _eraserGroupXList[i], _eraserGroupYList[i]);//橡皮槽数据
                        GraphCalculate_MaskTools_SurroundFeather(height, width, 2, pData, allBrushData, true, 0, 0, null, null);
                    }
                    else   //从第二次开始，提取出画笔正向的区域，使用并集功能，得到所有橡皮擦绘制出的与画笔交集图像区域
                    {
                        //与画笔计算并集，得到橡皮区域正向绘制画笔，橡皮区域的并集
                        pData = GetPData(pathList, brushAxisXList, brushAxisYList, null, 0, _eraserGroupXList[i], _eraserGroupYList[i]);//橡皮槽数据
                        GraphCalculate_MaskTools_SurroundFeather(height, width, 2, pData, brushData, true, 0, 0, null, null);
                        //合并图像 
                        GraphCalculate_MaskTools_UnionPreview(height, width, 0, allBrushData, brushData, allBrushData);//合并图像
                    }
                }
            }

            return allBrushData;
        }
        /// <summary>
        /// Packs the header and strokes for SurroundFeather. The layout is the one RefreshRectFrame
        /// builds, except that the rotation is the real angle.
        /// </summary>
        private byte[] GetPData(List<List<Point>> pathList, List<Double> axisXList, List<Double> axisYList, List<int> invertList, int isInvertEnable,double groupX,double groupY)//传入笔画交线数据
        {
            //以下参数都与底层C接口对应，在GraphCalculate.h中有示例要求         
            List<byte> dataList = new List<byte>();
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            dataList.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            // The angle is truncated to whole degrees, so 30.7 is sent as 30.
            dataList.AddRange(BitConverter.GetBytes((int)_rotate));
            dataList.AddRange(BitConverter.GetBytes((int)_feather));
            dataList.AddRange(BitConverter.GetBytes(width));
            dataList.AddRange(BitConverter.GetBytes(height));
            // The caller's group offset goes in the stored-group slot, followed by the currently
            // selected group.
            dataList.AddRange(BitConverter.GetBytes((float)(groupX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(groupY * 100)));
            Double groupSelectedX = 0;
            Double groupSelectedY = 0;
            GetSelectedGroupPosXY(ref groupSelectedX, ref groupSelectedY);
            dataList.AddRange(BitConverter.GetBytes((float)(groupSelectedX * 100)));
            dataList.AddRange(BitConverter.GetBytes((float)(groupSelectedY * 100)));
            dataList.AddRange(BitConverter.GetBytes(isInvertEnable));
            dataList.AddRange(BitConverter.GetBytes(pathList.Count));
            for (int i = 0; i < pathList.Count; i++)
            {
                dataList.AddRange(BitConverter.GetBytes((float)axisXList[i]));
                dataList.AddRange(BitConverter.GetBytes((float)axisYList[i]));
                dataList.AddRange(BitConverter.GetBytes(pathList[i].Count));
                for (int j = 0; j < pathList[i].Count; j++)
                {
                    dataList.AddRange(BitConverter.GetBytes((float)pathList[i][j].X));
                    dataList.AddRange(BitConverter.GetBytes((float)pathList[i][j].Y));
                }
                // A null invert list drops the trailing flag from each stroke.
                if (invertList != null)
                {
                    dataList.AddRange(BitConverter.GetBytes(invertList[i]));
                }
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// Turns the unrotated box into position and size fractions rounded to three decimals. It
        /// needs four corners and a non-null MaskCanvas.
        /// </summary>
        private void CalcPosAndSize(bool needCalcSize = true)//根据包围框的坐标得到orepant数值
        {
            Point topLeft = _rectPointList[0];
            Point center = new Point((topLeft.X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);

            Point topLeftCorner = _rectPointList[0];
            Point bottomRightCorner = _rectPointList[2];

            Size size = GetPreviewContentSize();
            Point centerRef = new Point(MaskCanvas.ActualWidth / 2, MaskCanvas.ActualHeight / 2);//中心点为场幕中心

            // For example, a 1000x600 canvas with 800x450 content and a box centred at (600,300)
            // gives a position of (100 / 800, 0), which is (0.125, 0). Y grows downward here and
            // is negated only when stored.
            _positionX = Math.Round((center.X - centerRef.X) / size.Width, 3);
            _positionY = Math.Round((center.Y - centerRef.Y) / size.Height, 3);
            if (needCalcSize)
            {
                // A box 400 px wide on 800 px content gives _sizeX 0.5.
                _sizeX = Math.Round((bottomRightCorner.X - topLeftCorner.X) / size.Width, 3);
                _sizeY = Math.Round((bottomRightCorner.Y - topLeftCorner.Y) / size.Height, 3);
            }
        }

        /// <summary>
        /// 计算相对于参考中心的路径
        /// </summary>
        /// <param name="pointList"></param>
        /// <param name="pathList"></param>
        private void GetPathPoint(List<List<Point>> pointList, ref List<List<Point>> pathList)
        {
            // Rebuilds pathList in place from canvas points. Each point becomes content
            // coordinates and then a fraction relative to the current position and size, the
            // reverse of GetActualPoint's steps.
            pathList.Clear();
            for (int i = 0; i < pointList.Count; i++)
            {
                List<Point> points = new List<Point>();
                for (int j = 0; j < pointList[i].Count; j++)
                {
                    Size size = GetPreviewContentSize();
                    Point tmpPoint = ConvertCanvasToPreviewContent(false, pointList[i][j]);
                    Point pathPoint = GraphicsHelper.ConvertToPercentPoint(tmpPoint, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
                    points.Add(pathPoint);
                }
                pathList.Add(points);
            }
        }

        /// <summary>
        /// 由参考中心坐标转换成画布坐标
        /// </summary>
        private void GetActualPoint(ref List<List<Point>> pointList, List<List<Point>> pathList)
        {
            // Rebuilds the canvas points in place from the normalised path, using the current
            // position, size and preview size.
            pointList.Clear();
            for (int i = 0; i < pathList.Count; i++)
            {
                List<Point> points = new List<Point>();
                for (int j = 0; j < pathList[i].Count; j++)
                {
                    Size size = GetPreviewContentSize();
                    Point actualPoint = GraphicsHelper.ConvertToAxisPoint(pathList[i][j], _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height);
                    actualPoint = ConvertCanvasToPreviewContent(true, actualPoint);
                    points.Add(actualPoint);
                }
                pointList.Add(points);
            }
        }

        /// <summary>
        /// Returns the four stored corners rotated by -_rotate degrees about the box centre, in the
        /// same order. It needs four corners.
        /// </summary>
        private List<Point> GetRectPointAfterRotate()
        {
            List<Point> pointList = new List<Point>();
            Double radian = (-_rotate) / 180 * Math.PI;
            Point center = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
            for (int i = 0; i < _rectPointList.Count; i++)
            {
                Point point = GraphicsHelper.RotatePoint(_rectPointList[i], radian, center);
                pointList.Add(point);
            }
            return pointList;
        }

        //求画笔轨迹最大半径
        private Double GetMaxBrushRadius()
        {
            // Returns 0 when there are no radii. Otherwise it returns the largest value on either
            // axis across all strokes; for example, radii (5,8) and (12,3) give 12.
            if (_brushAxisXList.Count == 0)
            {
                return 0;
            }
            Double maxValue = Math.Max(_brushAxisXList[0], _brushAxisYList[0]);
            for (int i = 1; i < _brushAxisXList.Count; i++)
            {
                maxValue = Math.Max(maxValue, Math.Max(_brushAxisXList[i], _brushAxisYList[i]));
            }
            return maxValue;
        }
        /// <summary>
        /// Divides each pixel radius by the mask box size in pixels, so the fractions follow later
        /// box resizes.
        /// </summary>
        private void CalcRadiusPercentList(List<Double> axisXList, List<Double> axisYList, ref List<Double> percentXList, ref List<Double> percentYList)
        {
            Size size = GetPreviewContentSize();
            Double width = size.Width * _sizeX;
            Double height = size.Height * _sizeY;
            percentXList.Clear();
            percentYList.Clear();
            for (int i = 0; i < axisXList.Count; i++)
            {
                percentXList.Add(axisXList[i] / width);
                percentYList.Add(axisYList[i] / height);
            }
        }

        /// <summary>
        /// Multiplies each fraction by the current box size in pixels, the inverse of
        /// CalcRadiusPercentList.
        /// </summary>
        private void CalcRadiusActualList(ref List<Double> axisXList, ref List<Double> axisYList, List<Double> percentXList, List<Double> percentYList)
        {
            Size size = GetPreviewContentSize();
            Double width = size.Width * _sizeX;
            Double height = size.Height * _sizeY;
            axisXList.Clear();
            axisYList.Clear();
            for (int i = 0; i < percentXList.Count; i++)
            {
                axisXList.Add(percentXList[i] * width);
                axisYList.Add(percentYList[i] * height);
            }
        }

        /// <summary>
        /// Toggles only the most recent stroke between 0 and 1, does nothing when there are no
        /// strokes, and stores the change without redrawing.
        /// </summary>
        public void InvertBrushMask()
        {
            if (_isBrushMaskInvert.Count <= 0)
            {
                return;
            }
            int lastIndex = _isBrushMaskInvert.Count-1;
            _isBrushMaskInvert[lastIndex] = 1 - _isBrushMaskInvert[lastIndex];//翻转内外
            AsynToProperty();//需求改变，编辑区放开后只刷新顶部遮罩选择框中的列表，遮罩预览维持画笔绘制结束后的状态
        }

        /// <summary>
        /// 获取外部显示Graph属性信息,发送绘画完成事件时用
        /// </summary>
        /// <param name="positionX">X轴位置</param>
        /// <param name="positionY">Y轴位置</param>
        /// <param name="sizeX">X轴宽度</param>
        /// <param name="sizeY">Y轴宽度</param>
        /// <param name="rotate">旋转角度</param>
        public void GetGraphProperty(ref Double positionX, ref Double positionY, ref Double sizeX, ref Double sizeY, ref Double rotate)
        {
            // Values are returned as held internally: fractions with Y growing downward, not the
            // negated percent form that is stored.
            positionX = _positionX;
            positionY = _positionY;
            sizeX = _sizeX;
            sizeY = _sizeY;
            rotate = _rotate;
        }


        /// <summary>
        /// Returns true when every pixel of BrushImg has zero alpha, and false when BrushImg is
        /// null. The buffer is sized from the preview content while the stride comes from the
        /// bitmap, so both must have the same dimensions.
        /// </summary>
        public Boolean IsErasedWholeImage()
        {
            if (BrushImg == null)
            {
                return false;
            }
            Size size = GetPreviewContentSize();
            int width = (int)size.Width;
            int height = (int)size.Height;
            int stride = BrushImg.PixelWidth * BrushImg.Format.BitsPerPixel / 8;
            byte[] unionData = new byte[width * height * 4];
            BrushImg.CopyPixels(unionData, stride, 0);
            for (int i = 0; i < height; i++)
            {
                int HeightPos = i * width;
                for (int j = 0; j < width; j++)
                {
                    // Byte 3 of each four-byte Bgra32 pixel is alpha. For example, with a width of
                    // 4, row 1, column 2 is at index (4 + 2) * 4 + 3 = 27.
                    if (unionData[(HeightPos + j) * 4 + 3] > 0)//alpha分量最低位置
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion
    }
}
