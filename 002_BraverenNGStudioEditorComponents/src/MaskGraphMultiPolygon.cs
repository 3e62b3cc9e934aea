using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A closed polygon mask, the finished form of a rectangle, an ellipse or a vector drawn point
    /// by point. Its box stands at a position and size that are fractions of the preview content,
    /// centred on the canvas middle, turned by a rotation in degrees; its points are percent points
    /// of that box (0 to 100 across it), so resizing the box scales the points with it. Points
    /// drawn from a vector (IsDrawRectOnPoint) can be moved one by one, and a click on an edge adds
    /// one.
    /// </summary>
    internal class MaskGraphMultiPolygon : MaskGraphBase
    {
        const double _minRectangleSize = 2.0;
        const double _minRectangleSizeRatio = 0.01;

        double _positionX;
        double _positionY;
        double _sizeX = 1;
        double _sizeY = 1;
        double _rotate;
        double _feather;
        List<Point> _percentPointList = new List<Point>();

        /// <summary>
        /// A polygon made from a stored operator shows what the operator holds; one made by a tool
        /// gets its points from AddGraphics.
        /// </summary>
        public MaskGraphMultiPolygon(DrawingCanvasBase parent, IOperatorProperty iop, MTime position, MTime duration)
            : base(parent)
        {
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            IsCompleteGraph = true;
            GetParameterFromIOP();
        }

        #region Points

        /// <summary>Takes over the points (unturned, on the canvas), boxed by their bounds.</summary>
        public void AddGraphics(List<Point> points)
        {
            SetActualPoints(points);
            AsynToProperty();
            RefreshDrawing();
        }

        /// <summary>Adds a point on the edge that starts at the point of the index, at the proportion of the edge's length.</summary>
        public void InsertPoint(double proportion, int index)
        {
            _percentPointList = MaskGraphicsHelper.InsertPointOnEdge(_percentPointList, proportion, index);
            AsynToProperty();
            RefreshDrawing();
        }

        /// <summary>The points on the canvas, before the box is turned.</summary>
        private List<Point> GetActualPoints()
        {
            Size size = GetPreviewContentSize();
            return _percentPointList.Select(p => ConvertCanvasToPreviewContent(true,
                GraphicsHelper.ConvertToAxisPoint(p, _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height))).ToList();
        }

        private void SetActualPoints(IList<Point> points)
        {
            Size size = GetPreviewContentSize();
            Rect box = MaskGraphicsHelper.GetBounds(points, GetMinSize());
            SetBox(box.TopLeft, box.TopRight, box.BottomRight);
            _percentPointList = points.Select(p => GraphicsHelper.ConvertToPercentPoint(ConvertCanvasToPreviewContent(false, p),
                _positionX, _positionY, _sizeX, _sizeY, size.Width, size.Height)).ToList();
        }

        /// <summary>The points as the canvas shows them, turned with the box about its centre.</summary>
        public List<Point> GetActualPointAfterRotate()
        {
            Point center = GetCenter();
            double radian = -_rotate / 180 * Math.PI;
            return GetActualPoints().Select(p => GraphicsHelper.RotatePoint(p, radian, center)).ToList();
        }

        #endregion

        #region Box

        private Size GetMinSize()
        {
            Size size = GetPreviewContentSize();
            return new Size(Math.Max(_minRectangleSizeRatio * size.Width, _minRectangleSize),
                            Math.Max(_minRectangleSizeRatio * size.Height, _minRectangleSize));
        }

        private Point GetCenter()
        {
            Size size = GetPreviewContentSize();
            return new Point(MaskCanvas.ActualWidth / 2 + _positionX * size.Width, MaskCanvas.ActualHeight / 2 + _positionY * size.Height);
        }

        /// <summary>The box's corners, top-left first and clockwise, turned as the canvas shows them.</summary>
        private List<Point> GetRectPointAfterRotate()
        {
            Size size = GetPreviewContentSize();
            Point center = GetCenter();
            double halfWidth = _sizeX * size.Width / 2, halfHeight = _sizeY * size.Height / 2;
            double radian = -_rotate / 180 * Math.PI;
            return new[]
            {
                new Point(center.X - halfWidth, center.Y - halfHeight), new Point(center.X + halfWidth, center.Y - halfHeight),
                new Point(center.X + halfWidth, center.Y + halfHeight), new Point(center.X - halfWidth, center.Y + halfHeight)
            }.Select(p => GraphicsHelper.RotatePoint(p, radian, center)).ToList();
        }

        /// <summary>Places the box at the corners as shown (turned or not); its rotation stays.</summary>
        private void SetBox(Point topLeft, Point topRight, Point bottomRight)
        {
            Size size = GetPreviewContentSize();
            Point center = new Point((topLeft.X + bottomRight.X) / 2, (topLeft.Y + bottomRight.Y) / 2);
            _positionX = (center.X - MaskCanvas.ActualWidth / 2) / size.Width;
            _positionY = (center.Y - MaskCanvas.ActualHeight / 2) / size.Height;
            _sizeX = (topRight - topLeft).Length / size.Width;
            _sizeY = (bottomRight - topRight).Length / size.Height;
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Writes the polygon as keys at the position: place and size as percent of the preview
        /// (Y up), rotation, feather, points, and that it is complete and shown.
        /// </summary>
        protected void AsynToProperty()
        {
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
            var values = new List<Tuple<int, ParameterValue>>
            {
                Value(EffectGuidParameterIDs.MaskParameterID_PositionXID, _positionX * 100),
                Value(EffectGuidParameterIDs.MaskParameterID_PositionYID, -_positionY * 100),
                Value(EffectGuidParameterIDs.MaskParameterID_SizeXID, _sizeX * 100),
                Value(EffectGuidParameterIDs.MaskParameterID_SizeYID, _sizeY * 100),
                Value(EffectGuidParameterIDs.MaskParameterID_RotateID, _rotate),
                Tuple.Create(EffectGuidParameterIDs.MaskParameterID_FeatherID, (ParameterValue)new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(_feather))),
                Tuple.Create(EffectGuidParameterIDs.MaskParameterID_PathID, (ParameterValue)new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray())),
                Tuple.Create(EffectGuidParameterIDs.MaskParameterID_CompleteID, (ParameterValue)new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph))),
                Tuple.Create(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, (ParameterValue)new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect))),
            };
            var actions = values.Select(v => new OperatorInterpolationAction
            {
                type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables,
                ParameterID = v.Item1,
                key = new Keyframe(new ParameterPoint(v.Item2, _position) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition },
                                   null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant)
            }).ToArray();
            _iop = helper.ModifyOperator(IOP, actions, MTime.Zero);
        }

        private static Tuple<int, ParameterValue> Value(int parameterId, double value)
        {
            return Tuple.Create(parameterId, (ParameterValue)new TypedParameterValue<double>(ParameterType.eParmType_Double, value));
        }

        protected override void GetParameterFromIOP()
        {
            _positionX = GetValue(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0.0) / 100;
            _positionY = -GetValue(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0.0) / 100;
            _sizeX = GetValue(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100.0) / 100;
            _sizeY = GetValue(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100.0) / 100;
            _rotate = GetValue(EffectGuidParameterIDs.MaskParameterID_RotateID, 0.0);
            _feather = GetValue(EffectGuidParameterIDs.MaskParameterID_FeatherID, 0);
            IsDisplayEffect = GetValue(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);
            _percentPointList = ArrayToPath(GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID, null));
        }

        /// <summary>
        /// The points as the engine keeps them: the content's width and height and the number of
        /// points (ints), then each point's X and Y (floats).
        /// </summary>
        private byte[] PathToArray()
        {
            Size size = GetPreviewContentSize();
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes((int)size.Width));
            bytes.AddRange(BitConverter.GetBytes((int)size.Height));
            bytes.AddRange(BitConverter.GetBytes(_percentPointList.Count));
            foreach (Point point in _percentPointList)
            {
                bytes.AddRange(BitConverter.GetBytes((float)point.X));
                bytes.AddRange(BitConverter.GetBytes((float)point.Y));
            }
            return bytes.ToArray();
        }

        /// <summary>The points of PathToArray's bytes; none for a header without points.</summary>
        internal static List<Point> ArrayToPath(byte[] bytes)
        {
            List<Point> points = new List<Point>();
            for (int i = 3 * 4; bytes != null && i + 8 <= bytes.Length; i += 8)
                points.Add(new Point(BitConverter.ToSingle(bytes, i), BitConverter.ToSingle(bytes, i + 4)));
            return points;
        }

        public void GetGraphProperty(ref double positionX, ref double positionY, ref double sizeX, ref double sizeY, ref double rotate)
        {
            positionX = _positionX;
            positionY = _positionY;
            sizeX = _sizeX;
            sizeY = _sizeY;
            rotate = _rotate;
        }

        /// <summary>
        /// The feathered mask as a BGRA picture of the content's size; null while the shape is
        /// hidden. The native call takes the place (percent, Y up), rotation, feather, the size
        /// and the points.
        /// </summary>
        public BitmapSource GetFeatherImage(bool isFilled = true)
        {
            if (!IsDisplayEffect)
                return null;
            Size size = GetPreviewContentSize();
            int width = (int)size.Width, height = (int)size.Height;
            List<byte> bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
            bytes.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
            bytes.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
            bytes.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
            bytes.AddRange(BitConverter.GetBytes((int)_rotate));
            bytes.AddRange(BitConverter.GetBytes((int)_feather));
            bytes.AddRange(PathToArray());
            var pixels = new byte[width * height * 4];
            MaskGraphVector.GraphCalculate_MaskTools_SurroundFeather(height, width, 0, bytes.ToArray(), pixels, isFilled, 0, 0, null);
            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, width * 4);
        }

        #endregion

        #region Drawing and handles

        public override void Draw(DrawingContext drawingContext)
        {
            MaskDrawingCanvas canvas = MaskCanvas;
            if (canvas == null || !IsDisplayEffect || _percentPointList.Count == 0)
                return;
            Pen pen = new Pen(canvas.FeatherAreaBorderBrush, 1.0) { DashStyle = DashStyles.Dash };
            List<Point> points = GetActualPointAfterRotate();
            drawingContext.DrawGeometry(null, pen, GetPolygon(points));
            if (IsDrawRectOnPoint)
            {
                foreach (Point point in points)
                    drawingContext.DrawRectangle(canvas.FeatherAreaBorderBrush, pen, new Rect(point.X - 2.5, point.Y - 2.5, 5, 5));
            }
            if (IsSelected)
            {
                List<Point> box = GetRectPointAfterRotate();
                Pen boxPen = new Pen(GraphBase._internalBrush, 1.0) { DashStyle = DashStyles.Dash };
                drawingContext.DrawGeometry(null, boxPen, GetPolygon(box));
                for (int i = 1; i <= (int)GraphHandleNumber.Graph_VectorAdd; i++)
                    drawingContext.DrawEllipse(GraphBase._internalBrush, null, GetHandle(i), 3.0, 3.0);
                drawingContext.DrawLine(boxPen, new Point((box[0].X + box[1].X) / 2, (box[0].Y + box[1].Y) / 2), GetHandle((int)GraphHandleNumber.Graph_Rotate));
            }
        }

        private static StreamGeometry GetPolygon(List<Point> points)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], true, true);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }
            return geometry;
        }

        /// <summary>The box's corners and rotation come first, then, when they can be moved, the points.</summary>
        public override int HandleCount
        {
            get { return (int)GraphHandleNumber.Graph_VectorAdd + (IsDrawRectOnPoint ? _percentPointList.Count : 0); }
        }

        public override Point GetHandle(int handleNumber)
        {
            List<Point> box = GetRectPointAfterRotate();
            switch ((GraphHandleNumber)handleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                case GraphHandleNumber.Graph_TopRight:
                case GraphHandleNumber.Graph_BottomRight:
                case GraphHandleNumber.Graph_BottomLeft:
                    return box[handleNumber - 1];
                case GraphHandleNumber.Graph_Rotate:
                    // 10 pixels beyond the top edge's middle, away from the centre.
                    Point top = new Point((box[0].X + box[1].X) / 2, (box[0].Y + box[1].Y) / 2);
                    Vector away = top - new Point((box[0].X + box[2].X) / 2, (box[0].Y + box[2].Y) / 2);
                    away.Normalize();
                    return top + away * 10;
                default:
                    return GetActualPointAfterRotate()[handleNumber - (int)GraphHandleNumber.Graph_VectorAdd - 1];
            }
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            switch ((GraphHandleNumber)handleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                case GraphHandleNumber.Graph_BottomRight:
                    return SequenceHelper.GetResizeCursor(-_rotate + 45);
                case GraphHandleNumber.Graph_TopRight:
                case GraphHandleNumber.Graph_BottomLeft:
                    return SequenceHelper.GetResizeCursor(-_rotate + 135);
                case GraphHandleNumber.Graph_Rotate:
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
                default:
                    return Cursors.Arrow;
            }
        }

        public override bool Contains(Point point)
        {
            return GraphicsHelper.Containsfunc(GetActualPointAfterRotate(), point);
        }

        /// <summary>Handles are tested before the inside, so a handle within the polygon wins.</summary>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            for (int i = 1; i <= HandleCount; i++)
            {
                if (GetHandleRectangle(i).Contains(point))
                    return new BraverenDrawHitResultStruct { Result = HitResult.Handle, HitHandleNumber = i };
            }
            return new BraverenDrawHitResultStruct { Result = Contains(point) ? HitResult.Shape : HitResult.Nothing };
        }

        /// <summary>
        /// Handle 0 moves the whole shape by the point taken as a delta; a corner resizes the box
        /// against the opposite one (keeping AspectRatio when set); the rotate handle turns it; a
        /// point handle moves that point, and the box is made to bound the points again.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                Move(point.X, point.Y);
                return null;
            }
            double radian = _rotate / 180 * Math.PI;
            Point center = GetCenter();
            GraphHandleNumber handle = (GraphHandleNumber)handleNumber;
            if (handle >= GraphHandleNumber.Graph_TopLeft && handle <= GraphHandleNumber.Graph_BottomLeft)
            {
                // The corner is held the minimum size away from the opposite one.
                List<Point> box = GetRectPointAfterRotate();
                int corner = handleNumber - 1;
                Point dragged = point;
                Size minSize = GetMinSize();
                MaskGraphicsHelper.GetLimitPoint(ref dragged, box[(corner + 2) % 4], center, radian, minSize.Width, minSize.Height, handle);
                box[corner] = dragged;
                Point tl = box[0], tr = box[1], br = box[2], bl = box[3];
                MaskGraphicsHelper.GetResizeRectFrame(handle, radian, ref tl, ref tr, ref br, ref bl);
                MaskGraphicsHelper.GetAspectPoint(handle, AspectRatio, radian, ref tl, ref tr, ref br, ref bl);
                SetBox(tl, tr, br);
            }
            else if (handle == GraphHandleNumber.Graph_Rotate)
            {
                _rotate = GraphicsHelper.GetGraphRotate(point, center, _rotate);
            }
            else
            {
                List<Point> points = GetActualPoints();
                points[handleNumber - (int)GraphHandleNumber.Graph_VectorAdd - 1] = GraphicsHelper.RotatePoint(point, radian, center);
                SetActualPoints(points);
                // The new box centre changes the rotation pivot, so the shape is shifted to keep
                // its points where they were shown.
                Point newCenter = GetCenter();
                Vector pivotShift = GraphicsHelper.RotatePoint(newCenter, -radian, center) - newCenter;
                Size size = GetPreviewContentSize();
                _positionX += pivotShift.X / size.Width;
                _positionY += pivotShift.Y / size.Height;
            }
            AsynToProperty();
            RefreshDrawing();
            return null;
        }

        public override void Move(double deltaX, double deltaY)
        {
            Size size = GetPreviewContentSize();
            _positionX += deltaX / size.Width;
            _positionY += deltaY / size.Height;
            AsynToProperty();
            RefreshDrawing();
        }

        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            RefreshDrawing();
        }

        #endregion
    }
}
