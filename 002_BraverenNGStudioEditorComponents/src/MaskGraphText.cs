/*
 * Models a text mask shape on a mask editor canvas. It keeps an unrotated rectangle of four canvas
 * points plus a rotation angle, and renders the text as a BGRA bitmap produced by a native
 * routine. The normalized fields are the persistent state: center offset and size as fractions of
 * the preview area, and rotation in degrees. GetParameterFromIOP reads them from the operator
 * property, and AsynToProperty writes them back as hold keyframes after each edit. RefreshRectList
 * turns the normalized fields into corner points, and CalcPosAndSize turns edited corners back
 * into fields, so an edit changes the corners, recomputes the fields, writes them and redraws.
 * Text styling travels through the operator as UTF-16 XML and reaches the native renderer as a
 * packed binary block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Documents;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;

using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// HandleCount covers the four corners and the rotate knob. The corner list is kept in tl, tr,
    /// br, bl order, and indices 0 and 2 serve as opposite corners for finding the center.
    /// </summary>
    class MaskGraphText : MaskGraphBase
    {
        /// <summary>
        /// Lower bound, in canvas units, for the half-width and half-height a corner drag may
        /// leave; the larger of this and the ratio below times the preview size is used.
        /// </summary>
        private const double _minRectangleSize = 2.0;
        /// <summary>
        /// Fraction of the preview width or height used as the preferred minimum half-extent. A
        /// 640-wide preview gives 6.4; a 150-wide preview gives 1.5, which is below 2.0, so 2.0 is
        /// used.
        /// </summary>
        private const double _minRectangleSizeRatio = 0.01;
        /// <summary>
        /// Horizontal offset of the rectangle center from the canvas center, as a fraction of the
        /// preview width, rounded to three decimals when derived from corners.
        /// </summary>
        private double _positionX;
        /// <summary>
        /// Vertical offset in the same units, in canvas orientation: positive moves the center
        /// down. The operator value has the opposite sign, so both reads and writes negate it.
        /// </summary>
        private double _positionY;
        /// <summary>
        /// Width and, on the next line, height of the rectangle as fractions of the preview size;
        /// the defaults of 1 span the whole preview.
        /// </summary>
        private double _sizeX = 1;
        private double _sizeY = 1;
        /// <summary>
        /// Kept unscaled, unlike the fractions above: it goes to the operator as-is and to the
        /// native renderer as a float.
        /// </summary>
        private double _size = 100;
        /// <summary>
        /// Rotation in degrees, converted to radians wherever points are rotated.
        /// </summary>
        private double _rotate;
        /// <summary>
        /// The default text comes from the translation table until ArrayToPath replaces it with the
        /// stored value.
        /// </summary>
        string _text = StringTranslator.GetString("MaskEditor.MaskGraphText.TitleDefaultText");
        private bool _isBold;
        private bool _isItalic;
        private bool _isUnderline;
        /// <summary>
        /// Align and flow are written to the XML by enum name and to the native block by numeric
        /// value.
        /// </summary>
        private TextAlign _align = TextAlign.Center;
        private TextFlow _flow = TextFlow.LeftToRight;
        private string _fontStyle = "Times New Roman";
        private int _fontSize = 72;
        /// <summary>
        /// Unrotated corners in canvas coordinates; the drawn outline, the handles and the hit test
        /// all come from rotating these about their center.
        /// </summary>
        List<Point>  _rectPointList =  new List<Point>();
        /// <summary>
        /// Last bitmap rendered by DrawText; it is replaced on every draw.
        /// </summary>
        private BitmapSource _textImage;

        /// <summary>
        /// GetTextImage passes the packed parameter block as pData and a width*height*4 byte buffer
        /// as pFeatherData, then builds the bitmap from that buffer; the trailing image arguments
        /// are passed as 0, 0 and null.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_SurroundFeather")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(int nRows, int nCols, int graphMode, byte[] pData, byte[] pFeatherData, bool isFilled, int nImageRows, int nImageCols, byte[] pInImageData);
        #region 构造函数
        /// <summary>
        /// Order matters here. The default rectangle covering the preview is built and normalized
        /// before AsynToProperty, so the first write stores position 0, size 100 and the given
        /// completeness flag at this graph's position.
        /// </summary>
        public MaskGraphText(DrawingCanvasBase parent, IOperatorProperty iop, MTime position, MTime duration, bool isCompleteGraph)
            : base(parent)

        {

            this._iop = iop;
            this._iop.Duration = duration;
            this._position = position;
            this._effectDuration = duration;
            InitRectList();
            this.IsCompleteGraph = isCompleteGraph;
            AsynToProperty();
        }
        #endregion

        /// <summary>
        /// Drawing delegates to DrawText, which also draws the selection frame.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            DrawText(drawingContext);
        }

        /// <summary>
        /// Corner points are rebuilt from the normalized fields, so the shape keeps its place
        /// relative to the preview when the canvas resizes.
        /// </summary>
        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            UpdateGraph();
        }

        public override void UpdateGraph()
        {
            this.RefreshRectList();
            this.RefreshDrawing();
        }

        /// <summary>
        /// Reverses AsynToProperty: percent values are divided by 100 and Y is negated back to
        /// canvas orientation. Absent parameters default to a full-size rectangle at the center.
        /// Example: a stored PositionX of 10 and SizeX of 50 give 0.1 and 0.5.
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            this._positionX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0) / 100;
            this._positionY = -GetValue<double>(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0) / 100;
            this._sizeX = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100) / 100;
            this._sizeY = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100) / 100;
            this._size = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_SizeID, 100);
            this._rotate = GetValue<double>(EffectGuidParameterIDs.MaskParameterID_RotateID, 0);
            IsCompleteGraph = Convert.ToBoolean(GetValue<int>(EffectGuidParameterIDs.MaskParameterID_CompleteID, 0));
            this.IsDisplayEffect = this.GetValue<bool>(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);
            // parsing text
            byte[] pathArray = GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID, null);
            // An absent or empty path keeps the current text settings.
            this.ArrayToPath(pathArray);
            // Corners must be rebuilt after the fields change, otherwise hit tests and handles
            // would use the previous rectangle.
            RefreshRectList();
            
        }
        #region override method

        /// <summary>
        /// The test runs against the rotated corners, so clicks inside the tilted outline count
        /// even where the unrotated rectangle would not cover them.
        /// </summary>
        public override bool Contains(Point point)
        {
            List<Point> rectAfterRotateList = GetRectListAfterRotate();
            return GraphicsHelper.Containsfunc(rectAfterRotateList, point);
        }

        public override int HandleCount
        {
            // Four corner handles plus the rotate knob.
            get { return 5; }
        }

        /// <summary>
        /// Corner handles come from the rotated corner list in tl, tr, br, bl order; any number
        /// without a case yields (0,0).
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            List<Point> rectAfterRotateList = GetRectListAfterRotate();
            Point tl = rectAfterRotateList[0];
            Point tr = rectAfterRotateList[1];
            Point br = rectAfterRotateList[2];
            Point bl = rectAfterRotateList[3];
            GraphHandleNumber gnumber = (GraphHandleNumber)handleNumber;
            switch (gnumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    {
                        return tl;
                    }
                case GraphHandleNumber.Graph_TopRight:
                    {
                        return tr;
                    }
                case GraphHandleNumber.Graph_BottomRight:
                    {
                        return br;
                    }
                case GraphHandleNumber.Graph_BottomLeft:
                    {
                        return bl;
                    }
                case GraphHandleNumber.Graph_Rotate:
                    {
                        // The knob sits 10 units beyond the top-edge midpoint, along the direction
                        // from the center to that midpoint, so it turns with the shape. Example:
                        // tl (0,0), tr (100,0) and br (100,50) give top (50,0), center (50,25),
                        // unit vector (0,-1) and knob (50,-10).
                        Point top = new Point((tl.X + tr.X) / 2.0, (tl.Y + tr.Y) / 2.0);
                        Point center = new Point((tl.X + br.X) / 2.0, (tl.Y + br.Y) / 2.0);
                        Vector v = top - center;
                        v.Normalize();
                        v.X *= 10; v.Y *= 10;
                        return top + v;
                    }

            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Handles are tested first, in number order, so where handles overlap the lowest number
        /// wins. The body is tested only if no handle rectangle contains the point; otherwise a
        /// Nothing result is returned.
        /// </summary>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            BraverenDrawHitResultStruct hit = new BraverenDrawHitResultStruct();
            for (int handleNumber = 1; handleNumber <= this.HandleCount; handleNumber++)
            {
                if (this.GetHandleRectangle(handleNumber).Contains(point))
                {
                    hit.Result = HitResult.Handle;
                    hit.HitHandleNumber = handleNumber;
                    return hit;
                }
            }

            if (this.Contains(point))
            {
                hit.Result = HitResult.Shape;
                return hit;
            }

            return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };
        }

        //计算围绕矩形中心的缩放
        private void CalcPosAndSize()
        {
            // Inverse of RefreshRectList: offsets are measured from the canvas center and divided
            // by the preview size. Example: an 800-wide canvas, a 640-wide preview and corners at
            // x 304 and 624 give center 464, positionX (464-400)/640 = 0.1 and sizeX 320/640 =
            // 0.5. Rotation plays no part because the corners are kept unrotated.
            Point srcCenter = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
            Point tl = _rectPointList[0];
            Point br = _rectPointList[2];
            Size previewSize = GetPreviewContentSize();
            Point dstCenter = new Point(MaskCanvas.ActualWidth / 2, MaskCanvas.ActualHeight / 2);

            //x:-1:左 1:右
            _positionX = Math.Round((srcCenter.X - dstCenter.X) / previewSize.Width, 3);

            //y:1:上 -1：下
            _positionY = Math.Round((srcCenter.Y - dstCenter.Y) / previewSize.Height, 3);

            // Rounding to three decimals keeps the values to a tenth of a percent once they are
            // multiplied by 100 for the operator.
            _sizeX = Math.Round((br.X - tl.X) / previewSize.Width, 3);
            _sizeY = Math.Round((br.Y - tl.Y) / previewSize.Height, 3);

        }

        /// <summary>
        /// Translating the unrotated corners moves the rotation center by the same delta, so the
        /// rotated shape moves by exactly (deltaX, deltaY). The result is then normalized,
        /// persisted and redrawn.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            for (int i = 0; i < _rectPointList.Count; i++)
            {
                _rectPointList[i] = new Point(_rectPointList[i].X + deltaX, _rectPointList[i].Y + deltaY);
             
            }
            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
        }

        /// <summary>
        /// Corner drags resize symmetrically about the current center, and the rotate handle only
        /// changes the angle; both paths return null.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {

            // No handle (None) means the whole shape is being dragged. In that case point carries a
            // delta, not a position.
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                Move((point.X), (point.Y));
                return null;
            }

            // 因为图形是旋转过的，需要得到旋转角度。
            double rotate = this._rotate;
            double angle = rotate / 180 * Math.PI;

            GraphHandleNumber gnumber = (GraphHandleNumber)handleNumber;

            Size previewSize = this.GetPreviewContentSize();

            Point center = new Point((this._rectPointList[0].X + this._rectPointList[2].X) / 2, (this._rectPointList[0].Y + this._rectPointList[2].Y) / 2);
            Point tl = this._rectPointList[0];
            Point tr = this._rectPointList[1];
            Point br = this._rectPointList[2];
            Point bl = this._rectPointList[3];
            // Rotating the pointer by the positive angle undoes the negative rotation used for
            // display. This gives the pointer's position in the unrotated frame, where the corner
            // clamps apply.
            Point RotatedPoint = GraphicsHelper.RotatePoint(point, angle, center);
            // Minimum half-extent per axis: the larger of 2.0 and 1% of the preview size.
            Double minLengthX = _minRectangleSizeRatio * previewSize.Width < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * previewSize.Width;
            Double minLengthY = _minRectangleSizeRatio * previewSize.Height < _minRectangleSize ? _minRectangleSize : _minRectangleSizeRatio * previewSize.Height;

            switch (gnumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    {
                        // Clamping keeps the dragged corner on its own side of the center, so a
                        // drag across the center cannot flip or collapse the rectangle; the full
                        // size stays at least twice the minimum.
                        if (RotatedPoint.X > (center.X - minLengthX)) { RotatedPoint.X = center.X - minLengthX; }
                        if (RotatedPoint.Y > (center.Y - minLengthY)) { RotatedPoint.Y = center.Y - minLengthY; }
                        SetPoint(tl, tr, br, bl, RotatedPoint);
                        break;
                    }
                case GraphHandleNumber.Graph_TopRight:
                    {
                        if (RotatedPoint.X < (center.X + minLengthX)) { RotatedPoint.X = center.X + minLengthX; }
                        if (RotatedPoint.Y > (center.Y - minLengthY)) { RotatedPoint.Y = center.Y - minLengthY; }
                        SetPoint(tl, tr, br, bl, RotatedPoint);
                        break;
                    }
                case GraphHandleNumber.Graph_BottomRight:
                    {
                        if (RotatedPoint.X < (center.X + minLengthX)) { RotatedPoint.X = center.X + minLengthX; }
                        if (RotatedPoint.Y < (center.Y + minLengthY)) { RotatedPoint.Y = center.Y + minLengthY; }

                        SetPoint(tl, tr, br, bl, RotatedPoint);
                        break;
                    }
                case GraphHandleNumber.Graph_BottomLeft:
                    {
                        if (RotatedPoint.X > (center.X - minLengthX)) { RotatedPoint.X = center.X - minLengthX; }
                        if (RotatedPoint.Y < (center.Y + minLengthY)) { RotatedPoint.Y = center.Y + minLengthY; }

                        SetPoint(tl, tr, br, bl, RotatedPoint);
                        break;
                    }
                case GraphHandleNumber.Graph_Rotate:
                    {
                        // The raw pointer is passed here, not the unrotated one, together with the
                        // current angle.
                        this._rotate = GraphicsHelper.GetGraphRotate(point, center, this._rotate);
                        break;
                    }

            }
            // Every handle drag writes all parameters to the operator and then redraws.
            this.AsynToProperty();
            RefreshDrawing();

            return null;
        }

        /// <summary>
        /// Resize cursors follow the on-screen diagonal: 45 for top-left and bottom-right, 135 for
        /// the other two, minus the rotation. Example: at 30 degrees of rotation the top-left
        /// cursor uses 15. Numbers without a case use 0 minus the rotation.
        /// </summary>
        public override System.Windows.Input.Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber gnumber = (GraphHandleNumber)handleNumber;
            double cursorAngle = 0;
            switch (gnumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    cursorAngle = 45;
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    cursorAngle = 135;
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    cursorAngle = 45;
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    cursorAngle = 135;
                    break;
                case GraphHandleNumber.Graph_Rotate:
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
            }
            return SequenceHelper.GetResizeCursor(-this._rotate + cursorAngle);
        }
        #endregion


        #region internal method
        private void DrawText(DrawingContext drawingContext)
        {
            // Nothing is drawn, not even the selection frame, when the parent is not a mask canvas
            // or the effect is hidden.
            MaskDrawingCanvas dc = this.ParentDrawingCanvas as MaskDrawingCanvas;
            if (dc == null)
                return;
            if (!IsDisplayEffect)
                return;
            // The image is regenerated on every draw, with isFilled false.
            this._textImage = GetTextImage(false);
            if (null != dc)
            {
                double groupPosx = 0;
                double groupPosy = 0;
                GetSelectedGroupPosXY(ref groupPosx, ref groupPosy);
                Size noSkipPreviewSize = GetPreviewContentSize();
                // The bitmap covers the whole preview area centered in the canvas, shifted against
                // the selected group offset; the renderer places the text within it from the
                // rectangle values. Example: an 800 canvas, a 640 preview and a group offset of 0
                // give left 80.
                double textLeft = (MaskCanvas.ActualWidth - noSkipPreviewSize.Width) / 2 - groupPosx * noSkipPreviewSize.Width;
                double textTop = (MaskCanvas.ActualHeight - noSkipPreviewSize.Height) / 2 - groupPosy * noSkipPreviewSize.Height;
                drawingContext.DrawImage(this._textImage, new Rect(textLeft, textTop, noSkipPreviewSize.Width, noSkipPreviewSize.Height));
            }
            // The frame is drawn after the text so it sits on top.
            DrawRect(drawingContext);
        }
        /// <summary>
        /// 绘制旋转矩形
        /// </summary>
        /// <param name="drawingContext"></param>
        private void DrawRect(DrawingContext drawingContext)
        {
            // Handles, the dashed outline and the knob line appear only while the shape is
            // selected.
            if (!IsSelected)
                return;
            // Each handle is a dot of radius 3 at its rotated position.
            for (int i = (int)GraphHandleNumber.Graph_TopLeft; i <= (int)GraphHandleNumber.Graph_Rotate; i++)
            {
                drawingContext.DrawEllipse(GraphBase._internalBrush, null, this.GetHandle(i), 3, 3);
            }
            List<Point> rectAfterRotateList = GetRectListAfterRotate();

            Pen tempPen = new Pen(GraphBase._internalBrush, 1.0);
            tempPen.DashStyle = DashStyles.Dash;
            // Closed dashed outline through the four rotated corners, drawn with no fill brush.
            var segmentPath = new StreamGeometry();
            using (var streamContext = segmentPath.Open())
            {
                streamContext.BeginFigure(rectAfterRotateList[0], true /* is filled */, true /* is closed */);
                PointCollection pathPoints = new PointCollection();
                for (int i = 1; i < rectAfterRotateList.Count; i++)
                {
                    pathPoints.Add(rectAfterRotateList[i]);
                }
                streamContext.PolyLineTo(pathPoints, true, true);
            }
            drawingContext.DrawGeometry(null, tempPen, segmentPath);
            // Solid line from the top-edge midpoint out to the rotate knob.
            Point topPoint = rectAfterRotateList[0];
            Point topMiddlePoint = new Point((topPoint.X + rectAfterRotateList[1].X) / 2, (rectAfterRotateList[0].Y + rectAfterRotateList[1].Y) / 2);
            drawingContext.DrawLine(new Pen(GraphBase._internalBrush, 1.0), topMiddlePoint, GetHandle((int)GraphHandleNumber.Graph_Rotate));
        }

        /// <summary>
        /// Point is a value type, so the corner arguments are local copies; only the list rebuilt
        /// here changes the shape. The distances of p from the center become the half-width and
        /// half-height. Example: center (400,300) and p (450,260) give a 100 by 80 rectangle from
        /// (350,260) to (450,340).
        /// </summary>
        public void SetPoint(Point tl, Point tr, Point br, Point bl, Point p)
        {
            Point center = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
            Double latch = Math.Abs(center.X - p.X);
            Double height = Math.Abs(center.Y - p.Y);
            tl.X = center.X - latch; tl.Y = center.Y - height;
            tr.X = center.X + latch; tr.Y = center.Y - height;
            br.X = center.X + latch; br.Y = center.Y + height;
            bl.X = center.X - latch; bl.Y = center.Y + height;
            this._rectPointList.Clear();
            this._rectPointList.Add(tl);
            this._rectPointList.Add(tr);
            this._rectPointList.Add(br);
            this._rectPointList.Add(bl);
            // The normalized fields are updated here, but the caller still has to persist and
            // redraw.
            CalcPosAndSize();
        }

        /// <summary>
        /// 将当前图形参数写回iop
        /// </summary>
        protected void AsynToProperty()
        {
            // Each parameter becomes an add-or-modify hold keyframe at this graph's position
            // relative to the operator, so the value holds until the next key.
            Size previewSize = GetPreviewContentSize();
            IOperatorPropertyHelper iopHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> arrayAction = new List<OperatorInterpolationAction>();
            OperatorInterpolationAction actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID;
            // Fractions are stored as percentages; Y is negated, so the stored value grows upward.
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _positionX * 100), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);


            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, -_positionY * 100), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);


            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeX * 100), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _sizeY * 100), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeID;
            // The size value goes in unscaled.
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _size), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, _rotate), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID;
            // Text and style travel as UTF-16 XML bytes from PathToArray.
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray()), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_ViewWidthID;
            // The preview size is stored truncated to whole pixels alongside the shape.
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, (int)previewSize.Width), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_ViewHeightID;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, (int)previewSize.Height), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID;
            // Flags are stored as 0 or 1.
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph)), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);

            actionTemp = new OperatorInterpolationAction();
            actionTemp.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            actionTemp.ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
            actionTemp.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect)), new MTime(this._position)) { ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition }, null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            arrayAction.Add(actionTemp);
            // The operator returned by ModifyOperator replaces the held one, so later reads and
            // writes use the updated instance.
            this._iop = iopHelper.ModifyOperator(this.IOP, arrayAction.ToArray(), MTime.Zero);
        }
        /// <summary>
        /// Produces a NUL-terminated XML string as bytes, two per char in machine byte order;
        /// ArrayToPath reverses it. Example: the char 'A' becomes 0x41, 0x00 on a little-endian
        /// machine.
        /// </summary>
        private byte[] PathToArray()
        {
            /// store path property,include RowText,BOLD,etc property.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement rootNode = xmlDoc.CreateElement("Text");
            // The text goes in a CDATA section so markup characters in it need no escaping.
            XmlCDataSection cdata = xmlDoc.CreateCDataSection(_text);
            rootNode.AppendChild(cdata);
            XmlAttribute attrBold = xmlDoc.CreateAttribute("isBold");
            // Booleans are written as "True" or "False" and enums by name, which Convert.ToBoolean
            // and Enum.Parse read back.
            attrBold.Value = _isBold.ToString();
            rootNode.Attributes.Append(attrBold);
            XmlAttribute attrItalic = xmlDoc.CreateAttribute("isItalic");
            attrItalic.Value = _isItalic.ToString();
            rootNode.Attributes.Append(attrItalic);
            XmlAttribute attrUnderline = xmlDoc.CreateAttribute("isUnderline");
            attrUnderline.Value = _isUnderline.ToString();
            rootNode.Attributes.Append(attrUnderline);
            XmlAttribute attrAlign = xmlDoc.CreateAttribute("align");
            attrAlign.Value = _align.ToString();
            rootNode.Attributes.Append(attrAlign);
            XmlAttribute attrFlow = xmlDoc.CreateAttribute("flow");
            attrFlow.Value = _flow.ToString();
            rootNode.Attributes.Append(attrFlow);
            XmlAttribute attrFontStyle = xmlDoc.CreateAttribute("fontStyle");
            attrFontStyle.Value = _fontStyle.ToString();
            rootNode.Attributes.Append(attrFontStyle);
            XmlAttribute attrFontSize = xmlDoc.CreateAttribute("fontSize");
            attrFontSize.Value = _fontSize.ToString();
            rootNode.Attributes.Append(attrFontSize);

            // The trailing NUL is appended here and trimmed again by the reader.
            string innerXml = rootNode.OuterXml + "\0";
            List<byte> arr = new List<byte>();
            for (int i = 0; i < innerXml.Length; i++)
            {
                arr.AddRange(BitConverter.GetBytes(innerXml[i]));
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Expects the bytes from PathToArray: each pair becomes one char, trailing NULs are
        /// trimmed, and the first Text element is read.
        /// </summary>
        private void ArrayToPath(byte[] arr)
        {
            if (arr == null || arr.Length == 0)
                return;
            // Only XmlException is handled. Malformed XML fails in LoadXml before any assignment,
            // so every field stays unchanged.
            try
            {
                string text = string.Empty;
                for (int i = 0; i < arr.Length; i += 2)
                {
                    text = text + BitConverter.ToChar(arr, i);
                }
                text = text.TrimEnd('\0');
                XmlDocument xmlDoc = new XmlDocument();
                // External resources are not resolved while parsing.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(text);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("Text"); // get text rootNode
                if (xmlNodeList.Count > 0)
                {
                    XmlElement xmlElement = xmlNodeList[0] as XmlElement;
                    this._text = xmlElement.InnerText;
                    // When the CDATA text is empty, a text attribute is used instead.
                    if (string.IsNullOrEmpty(_text))
                    {
                        _text = xmlElement.GetAttribute("text");
                    }
                    this._isBold = Convert.ToBoolean(xmlElement.GetAttribute("isBold"));
                    this._isItalic = Convert.ToBoolean(xmlElement.GetAttribute("isItalic"));
                    this._isUnderline = Convert.ToBoolean(xmlElement.GetAttribute("isUnderline"));
                    this._align = (TextAlign)Enum.Parse(typeof(TextAlign), xmlElement.GetAttribute("align"));
                    this._flow = (TextFlow)Enum.Parse(typeof(TextFlow), xmlElement.GetAttribute("flow"));
                    this._fontStyle = xmlElement.GetAttribute("fontStyle");
                    this._fontSize = Convert.ToInt32(xmlElement.GetAttribute("fontSize"));
                    
                }
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>
        /// The default rectangle spans exactly the preview area centered in the canvas, which
        /// CalcPosAndSize turns into position 0,0 and size 1,1.
        /// </summary>
        private void InitRectList()
        {
            Size previewSize = GetPreviewContentSize();
            Point tl = new Point((MaskCanvas.ActualWidth - previewSize.Width) / 2, (MaskCanvas.ActualHeight - previewSize.Height) / 2);
            Point tr = new Point(tl.X + previewSize.Width, tl.Y);
            Point br = new Point(tr.X, tr.Y + previewSize.Height);
            Point bl = new Point(tl.X, br.Y);
            this._rectPointList.Clear();
            this._rectPointList.Add(tl);
            this._rectPointList.Add(tr);
            this._rectPointList.Add(br);
            this._rectPointList.Add(bl);
            CalcPosAndSize();

        }
        /// <summary>
        /// Rebuilds the corners from the normalized fields, without rotation. Example: a 640-wide
        /// preview on an 800 canvas with sizeX 0.5 and positionX 0.1 gives width 320, center 464,
        /// and x from 304 to 624.
        /// </summary>
        private void RefreshRectList()
        {
            Size previewSize = GetPreviewContentSize();
            double previewWidth = previewSize.Width;
            double previewHeight = previewSize.Height;
            double rectWdith = this._sizeX * previewWidth;  // 图形矩形宽度
            double rectHeight = this._sizeY * previewHeight; // 图形矩形高度

            Point centerPoint = new Point(MaskCanvas.ActualWidth / 2, MaskCanvas.ActualHeight / 2);
            double rectPosx = this._positionX * previewWidth + centerPoint.X;//中心位置
            double rectPosy = this._positionY * previewHeight + centerPoint.Y;//中心位置

            Point tl = new Point(rectPosx - rectWdith / 2, rectPosy - rectHeight / 2);
            Point tr = new Point(rectPosx + rectWdith / 2, rectPosy - rectHeight / 2);
            Point br = new Point(rectPosx + rectWdith / 2, rectPosy + rectHeight / 2);
            Point bl = new Point(rectPosx - rectWdith / 2, rectPosy + rectHeight / 2);
            this._rectPointList.Clear();
            this._rectPointList.Add(tl);
            this._rectPointList.Add(tr);
            this._rectPointList.Add(br);
            this._rectPointList.Add(bl);
        }

        /// <summary>
        /// 得到旋转后的顶点坐标。
        /// </summary>
        /// <returns>旋转后的顶点坐标列表</returns>
        private List<Point> GetRectListAfterRotate()
        {
            List<Point> rectAfterRotateList = new List<Point>();
            double rotate = this._rotate;

            // Rotation is about the rectangle center, by the negative angle. The returned list
            // keeps tl, tr, br, bl order, which GetHandle and DrawRect rely on.
            double angle = rotate / 180 * Math.PI;
            double tlx = (this._rectPointList[0].X + this._rectPointList[2].X) / 2;
            double tly = (this._rectPointList[0].Y + this._rectPointList[2].Y) / 2;
            Point center = new Point(tlx, tly);
            for (int i = 0; i < this._rectPointList.Count; i++)
            {
                Point newPoint = GraphicsHelper.RotatePoint(this._rectPointList[i], -angle, center);
                rectAfterRotateList.Add(newPoint);
            }
            return rectAfterRotateList;
        }
        /// <summary>
        /// 获取图形位图。
        /// </summary>
        /// <returns>图形的BitmapSource。mask图形跟随视频图像拉伸。</returns>
        public BitmapSource GetTextImage(bool isFilled = true)
        {
            // Returns null when the effect is hidden or when the preview size truncates to zero in
            // either dimension.
            if (!IsDisplayEffect)
                return null;
            Size previewSize = GetPreviewContentSize();
            int width = (int)(previewSize.Width);   // Integer width
            int height = (int)(previewSize.Height); // Integer height
            if (width == 0 || height == 0)
                return null;

            // Packed block layout, each field in machine byte order: floats for position X,
            // position Y (back in operator sign) and the two sizes, all times 100; int rotation
            // truncated toward zero; int width and height; floats for the group offset times 100;
            // int length then chars of the text; ints for bold, italic, underline, align and flow;
            // int length then chars of the font name; int font size; float size. Reordering
            // changes what the renderer reads.
            List<byte> pathArray = new List<byte>();
            pathArray.AddRange(BitConverter.GetBytes((float)(this._positionX * 100)));
            pathArray.AddRange(BitConverter.GetBytes((float)(-this._positionY * 100)));
            pathArray.AddRange(BitConverter.GetBytes((float)(this._sizeX * 100)));
            pathArray.AddRange(BitConverter.GetBytes((float)(this._sizeY * 100)));
            pathArray.AddRange(BitConverter.GetBytes((int)(this._rotate)));
            pathArray.AddRange(BitConverter.GetBytes(width));
            pathArray.AddRange(BitConverter.GetBytes(height));
            // for group 
            double groupPosx = 0;
            double groupPosy = 0;
            GetSelectedGroupPosXY(ref groupPosx, ref groupPosy);
            pathArray.AddRange(BitConverter.GetBytes((float)(groupPosx * 100)));
            pathArray.AddRange(BitConverter.GetBytes((float)(groupPosy * 100)));
            pathArray.AddRange(BitConverter.GetBytes(_text.Length));
            for (int i = 0; i < _text.Length; i++)
            {
                pathArray.AddRange(BitConverter.GetBytes(_text[i]));
            }
            pathArray.AddRange(BitConverter.GetBytes(_isBold ? 1 : 0));
            pathArray.AddRange(BitConverter.GetBytes(_isItalic ? 1 : 0));
            pathArray.AddRange(BitConverter.GetBytes(_isUnderline ? 1 : 0));
            pathArray.AddRange(BitConverter.GetBytes((int)_align));
            pathArray.AddRange(BitConverter.GetBytes((int)_flow));
            pathArray.AddRange(BitConverter.GetBytes(_fontStyle.Length));
            for (int i = 0; i < _fontStyle.Length; i++)
            {
                pathArray.AddRange(BitConverter.GetBytes(_fontStyle[i]));
            }
            pathArray.AddRange(BitConverter.GetBytes(_fontSize));
            pathArray.AddRange(BitConverter.GetBytes((float)_size));

            // Output buffer of four bytes per pixel; for example, a 640 by 360 preview needs
            // 921,600 bytes.
            byte[] pData = new byte[width * height * 4];
            GraphCalculate_MaskTools_SurroundFeather(height, width, 6, pathArray.ToArray(), pData, isFilled,0,0,null);       // mode 6-路径阴影
            int globalBytePerRow = width * 4;
            // The stride is width times four, to match Bgra32 at 96 dpi.
            BitmapSource bitmapSource = BitmapSource.Create(width, height, 96.0, 96.0, PixelFormats.Bgra32, null, pData, globalBytePerRow);
            return bitmapSource;
        }

        /// <summary>
        /// Copies the normalized fields out; positionY keeps canvas orientation, not the operator's
        /// sign.
        /// </summary>
        public void GetGraphProperty(ref double positionX, ref double positionY, ref double sizeX, ref double sizeY, ref double rotate)
        {
            positionX = this._positionX;
            positionY = this._positionY;
            sizeX = this._sizeX;
            sizeY = this._sizeY;
            rotate = this._rotate;
        }

        #endregion

    }
}
