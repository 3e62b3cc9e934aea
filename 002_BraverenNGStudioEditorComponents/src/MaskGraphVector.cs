/*
 * Edits a freehand polygon mask on a preview canvas. The vertices live in _actualVectorPointList
 * as unrotated canvas coordinates, an axis-aligned box around them lives in _rectPointList, and
 * _rotate turns both about the box centre only when they are drawn or hit-tested. Every edit
 * (adding, dragging or moving vertices, dragging corners, rotating) updates the vertices and box.
 * CalcPosAndSize then turns the box into position and size as fractions of the preview content,
 * and AsynToProperty writes those values and the path as keyframes to the operator. Loading runs
 * the other way: GetParameterFromIOP reads the keyframes, RefreshPoint rebuilds the box and
 * GetActualPoint maps the stored path back onto the canvas, while GetFeatherImage sends the same
 * data to a native routine that renders a BGRA mask image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

using Braveren.AppFramework;

using Braveren.PinnacleServices;

using Braveren.NGStudio.JohanssonTools;

using Braveren.AppFramework.WPF;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Polygon mask graph: handles 1 through Graph_VectorAdd are the box and rotate handles, and
    /// each number above that selects one vertex.
    /// </summary>
    internal class MaskGraphVector : MaskGraphBase
    {
        #region property
        /// <summary>
        /// Lower bound, in canvas units, on the box width and height while a corner is dragged.
        /// </summary>
        const double _minRectangleSize = 2.0;
        /// <summary>
        /// Share of the preview content size used as the minimum box size when it exceeds
        /// _minRectangleSize; e.g. 1% of 1920 is 19.2, while 1% of 100 is 1 and so falls back to 2.
        /// </summary>
        const double _minRectangleSizeRatio = 0.01;
        /// <summary>
        /// Native renderer that fills pFeatherData with the mask described by pData;
        /// GetFeatherImage calls it with graph mode 0 and no input image.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_SurroundFeather")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(int nRows, int nCols, int graphMode, byte[] pData, byte[] pFeatherData, bool isFilled, int nImageRows, int nImageCols, byte[] pInImageData);
        /// <summary>
        /// Offset of the box centre from the canvas centre, as a fraction of the preview content
        /// width; AsynToProperty stores it as a percent.
        /// </summary>
        double _positionX;
        /// <summary>
        /// Vertical counterpart of _positionX; its sign is flipped when stored and when read back.
        /// </summary>
        double _positionY;
        double _sizeX = 1;
        double _sizeY = 1;
        /// <summary>
        /// Rotation in degrees; display code turns points by its negative about the box centre.
        /// </summary>
        double _rotate;
        /// <summary>
        /// Feather amount; it is rounded to an int when keyframed and truncated when sent to the
        /// native renderer.
        /// </summary>
        double _feather;

        /// <summary>
        /// Box corners in the order top-left, top-right, bottom-right, bottom-left, unrotated; code
        /// reads index 0 and 2 as opposite corners.
        /// </summary>
        List<System.Windows.Point> _rectPointList = new List<Point>();
        /// <summary>
        /// Vertices relative to the box, as produced by GraphicsHelper.ConvertToPercentPoint; this
        /// is the form that is serialized and loaded.
        /// </summary>
        List<System.Windows.Point> _vectorPointList = new List<Point>();
        /// <summary>
        /// Vertices in unrotated canvas coordinates; the list must not be empty when GetPointList
        /// runs, because it reads element 0.
        /// </summary>
        List<System.Windows.Point> _actualVectorPointList = new List<Point>();
        /// <summary>
        /// Returns the live list rather than a copy, so changes made by callers alter the shape
        /// directly.
        /// </summary>
        public List<System.Windows.Point> ActualVectorPointList
        {
            get
            {
                return _actualVectorPointList;
            }
        }

        /// <summary>
        /// Current cursor position; while the polygon is open, DrawVector draws a rubber-band line
        /// from the last vertex to this point.
        /// </summary>
        Point _mousePoint;
        public Point MousePoint
        {
            get
            {
                return _mousePoint;
            }
            set
            {
                if (_mousePoint != value)
                {
                    _mousePoint = value;
                }
            }
        }
        #endregion

        #region (ctor)
        /// <summary>
        /// Starts a polygon from one clicked point and keyframes it at once, so the operator holds
        /// a valid path from the first vertex onward.
        /// </summary>
        public MaskGraphVector(DrawingCanvasBase parent, double pointX, double pointY, IOperatorProperty iop, MTime position, MTime duration)
            : base(parent)
        {
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            MousePoint = new Point(pointX, pointY);
            // Seeds the vertex list; GetPointList needs at least one vertex.
            _actualVectorPointList.Add(MousePoint);
            // With one vertex the box is only the 1-unit padding, e.g. a click at (10,20) gives
            // the box (9,19)-(11,21), so the size is never zero.
            GetPointList();
            CalcPosAndSize();
            AsynToProperty();
        }
        #endregion

        #region member method
        /// <summary>
        /// Builds one AddOrModifyKeyAndAnchorables action per mask parameter, each as a constant,
        /// non-interpolated key at _position relative to the operator, and applies them together.
        /// Path data comes from PathToArray, which reads _positionX/_sizeX, so callers run
        /// CalcPosAndSize first.
        /// </summary>
        protected void AsynToProperty()
        {
            IOperatorPropertyHelper iOPH = PublicInterface.Get<IOperatorPropertyHelper>();
            List<OperatorInterpolationAction> actions = new List<OperatorInterpolationAction>();

            OperatorInterpolationAction positionX = new OperatorInterpolationAction();
            positionX.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            positionX.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionXID;
            positionX.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    _positionX * 100), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(positionX);

            OperatorInterpolationAction positionY = new OperatorInterpolationAction();
            positionY.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            positionY.ParameterID = EffectGuidParameterIDs.MaskParameterID_PositionYID;
            // Y is negated here and again in GetParameterFromIOP, so a round trip restores the
            // same canvas direction.
            positionY.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    -_positionY * 100), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(positionY);

            OperatorInterpolationAction sizeX = new OperatorInterpolationAction();
            sizeX.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            sizeX.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeXID;
            sizeX.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    _sizeX * 100), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(sizeX);

            OperatorInterpolationAction sizeY = new OperatorInterpolationAction();
            sizeY.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            sizeY.ParameterID = EffectGuidParameterIDs.MaskParameterID_SizeYID;
            sizeY.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    _sizeY * 100), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(sizeY);

            OperatorInterpolationAction rotate = new OperatorInterpolationAction();
            rotate.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            rotate.ParameterID = EffectGuidParameterIDs.MaskParameterID_RotateID;
            rotate.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double,
                    _rotate), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(rotate);

            OperatorInterpolationAction feather = new OperatorInterpolationAction();
            feather.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            feather.ParameterID = EffectGuidParameterIDs.MaskParameterID_FeatherID;
            // Convert.ToInt32 rounds the feather to the nearest integer, with ties going to the
            // even number.
            feather.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                    Convert.ToInt32(_feather)), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(feather);

            // Binary path blob: content width, content height and vertex count as ints, followed
            // by one float X,Y pair per vertex.
            OperatorInterpolationAction path = new OperatorInterpolationAction();
            path.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            path.ParameterID = EffectGuidParameterIDs.MaskParameterID_PathID;
            path.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary,
                    PathToArray()), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(path);

            OperatorInterpolationAction complete = new OperatorInterpolationAction();
            complete.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            complete.ParameterID = EffectGuidParameterIDs.MaskParameterID_CompleteID;
            complete.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                    Convert.ToInt32(IsCompleteGraph)), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(complete);

            OperatorInterpolationAction isDisplayEffect = new OperatorInterpolationAction();
            isDisplayEffect.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            isDisplayEffect.ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
            isDisplayEffect.key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Int32,
                    Convert.ToInt32(IsDisplayEffect)), new MTime((double)_position))
                {
                    ParameterPointTimeType = ParameterPointTimeTypes.RelativeOperatorPosition
                },
                null, InterpolationTypes.eInterp_None, TimeInterpolation.Constant);
            actions.Add(isDisplayEffect);
            // ModifyOperator returns the updated operator, which replaces _iop for the next edit.
            _iop = iOPH.ModifyOperator(IOP, actions.ToArray(), MTime.Zero);
        }
        #endregion
        #region IGraph
        public override void Draw(DrawingContext drawingContext)
        {
            DrawVector(drawingContext);
        }
        /// <summary>
        /// Draws each vertex as a 5x5 square. While the polygon is open it also draws the edges
        /// between vertices and a line to the cursor. Once it is complete and selected, DrawTracker
        /// draws the closed outline and the handles.
        /// </summary>
        private void DrawVector(DrawingContext drawingContext)
        {
            // Draws nothing unless the parent is a MaskDrawingCanvas, whose brush the pens need,
            // and the effect is shown.
            if (ParentDrawingCanvas as MaskDrawingCanvas == null || !IsDisplayEffect)
                return;
            // This call also rebuilds _rectPointList from the current vertices.
            List<Point> actualPointList = GetActualPointAfterRotate();
            Pen MarqueePen = new Pen(((MaskDrawingCanvas)ParentDrawingCanvas).FeatherAreaBorderBrush, 1.0);
            MarqueePen.DashStyle = DashStyles.Dash;
            for(int i=0;i<actualPointList.Count;i++)
            {
                drawingContext.DrawRectangle(((MaskDrawingCanvas)ParentDrawingCanvas).FeatherAreaBorderBrush, MarqueePen,
                   new Rect(actualPointList[i].X - 2.5, actualPointList[i].Y - 2.5, 5, 5));
                if (i + 1 < actualPointList.Count && !IsCompleteGraph)
                {
                    drawingContext.DrawLine(MarqueePen, actualPointList[i], actualPointList[i+1]);
                }
            }
            // actualPointList and _actualVectorPointList have the same count, so this indexes the
            // last displayed vertex.
            if (actualPointList.Count != 0 && !IsCompleteGraph)
            {
                drawingContext.DrawLine(MarqueePen, actualPointList[_actualVectorPointList.Count - 1], _mousePoint);
            }
            if (IsCompleteGraph && IsSelected)
            {
                DrawTracker(drawingContext);
            }
        }
        /// <summary>
        /// Draws the handle dots, the rotated box in the internal brush, the closed polygon in the
        /// feather border brush, and a stem from the middle of the top edge to the rotate handle.
        /// </summary>
        private void DrawTracker(System.Windows.Media.DrawingContext drawingContext)
        {
            if (ParentDrawingCanvas as MaskDrawingCanvas == null)
                return;
            var actualPointList = GetActualPointAfterRotate();
            var rectPointList = GetRectPointAfterRotate();
            for (int i = 1; i <= (int)GraphHandleNumber.Graph_VectorAdd; i++)
            {
                DrawTracker(drawingContext, GetHandle(i), GraphBase._internalBrush);
            }
            Pen pen = new Pen(GraphBase._internalBrush, 1.0);
            pen.DashStyle = DashStyles.Dash;
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                // The figure is closed, so the last corner joins back to the first without
                // repeating it in the list.
                streamGeometryContext.BeginFigure(rectPointList[0], true, true);
                PointCollection points = new PointCollection();
                for(int i=1;i<rectPointList.Count;i++)
                    points.Add(rectPointList[i]);
                streamGeometryContext.PolyLineTo(points, true, true);
            }
            drawingContext.DrawGeometry(null, pen, streamGeometry);
            pen = new Pen(((MaskDrawingCanvas)ParentDrawingCanvas).FeatherAreaBorderBrush, 1.0);
            pen.DashStyle = DashStyles.Dash;
            streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(actualPointList[0], true, true);
                PointCollection points = new PointCollection();
                for (int i = 1; i < actualPointList.Count; i++)
                    points.Add(actualPointList[i]);
                streamGeometryContext.PolyLineTo(points, true, true);
            }
            drawingContext.DrawGeometry(null, pen, streamGeometry);

            // Middle of the rotated top edge (corners 0 and 1), which is where the stem to the
            // rotate handle starts.
            Point rotateMiddle = new Point((rectPointList[0].X + rectPointList[1].X) / 2, (rectPointList[0].Y + rectPointList[1].Y) / 2);
            drawingContext.DrawLine(new Pen(GraphBase._internalBrush, 1), rotateMiddle, GetHandle((int)GraphHandleNumber.Graph_Rotate));
        }
        /// <summary>
        /// Draws one handle as a filled circle of radius 3 centred on the handle point.
        /// </summary>
        private void DrawTracker(System.Windows.Media.DrawingContext drawingContext, Point center,
                                     SolidColorBrush handleBrush)
        {
            drawingContext.DrawEllipse(handleBrush, null, center, 3.0, 3.0);
        }
        /// <summary>
        /// Corner cursors are picked from a diagonal angle (45 for top-left and bottom-right, 135
        /// for the other two) offset by the rotation, so the arrows follow the rotated box. The
        /// rotate handle uses a resource cursor, and any other handle up to Graph_VectorAdd uses
        /// angle 0.
        /// </summary>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            GraphHandleNumber graphRectangleHandleNumber = (GraphHandleNumber)handleNumber;
            double controlPointAngle = 0.0;
            switch (graphRectangleHandleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    controlPointAngle = 45.0; break;
                case GraphHandleNumber.Graph_TopRight:
                    controlPointAngle = 135.0; break;
                case GraphHandleNumber.Graph_BottomRight:
                    controlPointAngle = 45.0; break;
                case GraphHandleNumber.Graph_BottomLeft:
                    controlPointAngle = 135.0; break;
                case GraphHandleNumber.Graph_Rotate:
                    return (Application.Current.FindResource("TitlePlayerRotateCursor") as CursorHelper).Cursor;
            }
            // Handles above Graph_VectorAdd are vertices, which move freely and so get a plain
            // arrow.
            if (handleNumber > (int)GraphHandleNumber.Graph_VectorAdd)
                return Cursors.Arrow;
            return SequenceHelper.GetResizeCursor(-_rotate + controlPointAngle);
        }
        #region other
        /// <summary>
        /// Scales every vertex about the corner opposite the dragged one, by the ratio of the new
        /// to the old distance from that corner. E.g. with br.X 200, a top-left moving from 100 to
        /// 50 gives ratioX (50-200)/(100-200) = 1.5, so a vertex at 150 goes to 125. The new
        /// corners then replace the box and position and size are recomputed.
        /// </summary>
        private void SetPoint(Point tl, Point tr, Point br, Point bl, GraphHandleNumber graphRectangleHandleNumber)
        {
            var tlP = _rectPointList[0];
            var trP = _rectPointList[1];
            var brP = _rectPointList[2];
            var blP = _rectPointList[3];
            switch (graphRectangleHandleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    {
                        // The old corner comes from _rectPointList; the opposite corner is
                        // unchanged, so a min-size clamp in MoveHandleTo keeps the denominator
                        // from being zero.
                        double ratioX = (tl.X - br.X) / (tlP.X - br.X);
                        double ratioY = (tl.Y - br.Y) / (tlP.Y - br.Y);
                        for (int i = 0; i < _actualVectorPointList.Count; i++)
                        {
                            _actualVectorPointList[i] = new Point((_actualVectorPointList[i].X - br.X) * ratioX + br.X, 
                                                            (_actualVectorPointList[i].Y - br.Y) * ratioY + br.Y);
                        }
                    }
                    break;
                case GraphHandleNumber.Graph_TopRight:
                    {
                        double ratioX = (tr.X - bl.X) / (trP.X - bl.X);
                        double ratioY = (tr.Y - bl.Y) / (trP.Y - bl.Y);
                        for (int i = 0; i < _actualVectorPointList.Count; i++)
                        {
                            _actualVectorPointList[i] = new Point((_actualVectorPointList[i].X - bl.X) * ratioX + bl.X,
                                                            (_actualVectorPointList[i].Y - bl.Y) * ratioY + bl.Y);
                        }
                    }
                    break;
                case GraphHandleNumber.Graph_BottomLeft:
                    {
                        double ratioX = (bl.X - tr.X) / (blP.X - tr.X);
                        double ratioY = (bl.Y - tr.Y) / (blP.Y - tr.Y);
                        for (int i = 0; i < _actualVectorPointList.Count; i++)
                        {
                            _actualVectorPointList[i] = new Point((_actualVectorPointList[i].X - tr.X) * ratioX + tr.X,
                                                            (_actualVectorPointList[i].Y - tr.Y) * ratioY + tr.Y);
                        }
                    }
                    break;
                case GraphHandleNumber.Graph_BottomRight:
                    {
                        double ratioX = (br.X - tl.X) / (brP.X - tl.X);
                        double ratioY = (br.Y - tl.Y) / (brP.Y - tl.Y);
                        for (int i = 0; i < _actualVectorPointList.Count; i++)
                        {
                            _actualVectorPointList[i] = new Point((_actualVectorPointList[i].X - tl.X) * ratioX + tl.X,
                                                            (_actualVectorPointList[i].Y - tl.Y) * ratioY + tl.Y);
                        }
                    }
                    break;
            }
            // The box is replaced only after scaling, because the loop above reads the old corner
            // from it.
            _rectPointList.Clear(); _rectPointList.Add(tl); _rectPointList.Add(tr); _rectPointList.Add(br); _rectPointList.Add(bl);
            CalcPosAndSize();
        }
        #endregion
        /// <summary>
        /// Applies a drag of the given handle. The point is first turned by +rotation about the box
        /// centre into the unrotated frame that vertices and box use. Each branch keyframes the
        /// result and redraws, and returns null.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            double radian = _rotate / 180 * Math.PI;
            GraphHandleNumber graphRectangleHandleNumber = (GraphHandleNumber)handleNumber;
            var contentSize = GetPreviewContentSize();
            // Centre of the box before the edit; it is the pivot for both the inverse rotation and
            // the rotate handle.
            Point rotateMiddle = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
            Point pointAfterRotate = GraphicsHelper.RotatePoint(point, radian, rotateMiddle);
            Point tl = _rectPointList[0], tr = _rectPointList[1], br = _rectPointList[2], bl = _rectPointList[3];
            
            // With no handle, the point is treated as a move delta, not as a position.
            if (handleNumber == (int)GraphHandleNumber.None)
            {
                Move(point.X, point.Y);
                return null;
            }
            else if (handleNumber > (int)GraphHandleNumber.Graph_VectorAdd)
            {
                // Handle numbers above Graph_VectorAdd map to vertex indexes from 0, e.g.
                // Graph_VectorAdd + 1 is vertex 0.
                _actualVectorPointList[handleNumber - (int)GraphHandleNumber.Graph_VectorAdd - 1] = pointAfterRotate;
                GetPointList();
                // The new rectangle centre changes the rotation pivot, so all vertices are shifted
                // to keep their displayed positions where they were.
                Point newMiddle = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
                // After the shift the box moves with the vertices, so its centre becomes newMiddle
                // turned about the old centre, and display rotation about it gives the same
                // picture as before for every unmoved vertex.
                Vector pivotShift = GraphicsHelper.RotatePoint(newMiddle, -radian, rotateMiddle) - newMiddle;
                for (int i = 0; i < _actualVectorPointList.Count; i++)
                    _actualVectorPointList[i] = _actualVectorPointList[i] + pivotShift;
                GetPointList();
                CalcPosAndSize();
                AsynToProperty();
                RefreshDrawing();
                return null;
            }
            else
            {
                // Minimum size is the larger of 2 units and 1% of the content size; the dragged
                // corner is clamped so the box never gets narrower or shorter than this.
                double minWidth = _minRectangleSizeRatio * contentSize.Width < _minRectangleSize ?
                               _minRectangleSize :
                               _minRectangleSizeRatio * contentSize.Width;
                double minHeight = _minRectangleSizeRatio * contentSize.Height < _minRectangleSize ?
                                   _minRectangleSize :
                                   _minRectangleSizeRatio * contentSize.Height;
                switch (graphRectangleHandleNumber)
                {
                    case GraphHandleNumber.Graph_TopLeft:
                        // Top-left may move no further right than the top-right corner minus
                        // minWidth, and no further down than the bottom-left corner minus
                        // minHeight.
                        if(pointAfterRotate.X > tr.X - minWidth){
                            pointAfterRotate.X = tr.X - minWidth;
                        }
                        if (pointAfterRotate.Y > bl.Y - minHeight)
                        {
                            pointAfterRotate.Y = bl.Y - minHeight;
                        }
                        // The dragged corner sets the X of its vertical edge and the Y of its
                        // horizontal edge; the opposite corner stays put.
                        tl.X = bl.X = pointAfterRotate.X;
                        tl.Y = pointAfterRotate.Y;
                        tr.Y = pointAfterRotate.Y;
                        SetPoint(tl, tr, br, bl, graphRectangleHandleNumber);
                        break;
                    case GraphHandleNumber.Graph_TopRight:
                        if (pointAfterRotate.X < tl.X + minWidth)
                        {
                            pointAfterRotate.X = tl.X + minWidth;
                        }
                        if (pointAfterRotate.Y > br.Y - minHeight)
                        {
                            pointAfterRotate.Y = br.Y - minHeight;
                        }
                        tr.X = br.X = pointAfterRotate.X;
                        tl.Y = pointAfterRotate.Y;
                        tr.Y = pointAfterRotate.Y;
                        SetPoint(tl, tr, br, bl, graphRectangleHandleNumber);
                        break;
                    case GraphHandleNumber.Graph_BottomRight:
                        {
                            if (pointAfterRotate.X < bl.X + minWidth)
                            {
                                pointAfterRotate.X = bl.X + minWidth;
                            }
                            if (pointAfterRotate.Y < tr.Y + minHeight)
                            {
                                pointAfterRotate.Y = tr.Y + minHeight;
                            }
                            tr.X = br.X = pointAfterRotate.X;
                            br.Y = pointAfterRotate.Y;
                            bl.Y = pointAfterRotate.Y;
                            SetPoint(tl, tr, br, bl, graphRectangleHandleNumber);
                            break;
                        }
                    case GraphHandleNumber.Graph_BottomLeft:
                        {
                            if (pointAfterRotate.X > br.X - minWidth)
                            {
                                pointAfterRotate.X = br.X - minWidth;
                            }
                            if (pointAfterRotate.Y < tl.Y + minHeight)
                            {
                                pointAfterRotate.Y = tl.Y + minHeight;
                            }
                            tl.X = bl.X = pointAfterRotate.X;
                            bl.Y = pointAfterRotate.Y;
                            br.Y = pointAfterRotate.Y;
                            SetPoint(tl, tr, br, bl, graphRectangleHandleNumber);
                            break;
                        }
                    case GraphHandleNumber.Graph_Rotate:
                        // Uses the raw pointer position, not pointAfterRotate, since the angle is
                        // measured in display space about the current centre.
                        _rotate = GraphicsHelper.GetGraphRotate(point, rotateMiddle, _rotate);
                        break;
                }
                // The rotate branch changes only _rotate, so position and size are not recomputed
                // before keyframing.
                AsynToProperty();
                RefreshDrawing();
                return null;
            }
        }

        /// <summary>
        /// Handle count is the fixed handles, up to Graph_VectorAdd, plus one per vertex.
        /// </summary>
        public override int HandleCount
        {
            get
            {
                return _actualVectorPointList.Count + (int)GraphHandleNumber.Graph_VectorAdd;
            }
        }

        /// <summary>
        /// Even-odd ray cast on the displayed, rotated polygon: each edge crossing the horizontal
        /// line through the point to the right of it toggles the result. E.g. for the square
        /// (0,0),(10,0),(10,10),(0,10) and point (5,5), only the right edge at x 10 toggles, so the
        /// point is inside.
        /// </summary>
        public override bool Contains(Point point)
        {
            double x = point.X, y = point.Y;
            bool rayIntersect = false;
            List<Point> actualPointList = GetActualPointAfterRotate();
            // e trails s by one and starts at the last vertex, so the closing edge from the last
            // vertex to the first is also tested.
            for (int s = 0, e = actualPointList.Count - 1; s < actualPointList.Count; e = s++)
            {
                double pointXs = actualPointList[s].X, pointYs = actualPointList[s].Y;
                double pointXe = actualPointList[e].X, pointYe = actualPointList[e].Y;
                // A point on a vertex counts as inside.
                if ((pointXs == x && pointYs == y) || (pointXe == x && pointYe == y))
                {
                    return true;
                }
                // Half-open test: an edge counts only when y lies in [min, max) of its end Ys. A
                // vertex shared by two edges is then counted once, and horizontal edges never
                // pass, so the division below cannot be by zero.
                if (((pointYs < y) && (pointYe >= y)) || ((pointYs >= y) && (pointYe < y)))
                {
                    // X where the edge meets the horizontal line through the point, by linear
                    // interpolation along the edge.
                    double xIntersect = pointXs + (y - pointYs) * (pointXe - pointXs) / (pointYe - pointYs);
                    if (xIntersect == x)
                    {
                        return true;
                    }
                    // Only crossings to the right of the point are counted, i.e. a ray cast toward
                    // +X.
                    if (xIntersect > x)
                    {
                        rayIntersect = !rayIntersect;
                    }
                }
            }
            return rayIntersect;
        }
        /// <summary>
        /// Handle positions are in displayed, rotated coordinates; the corners come from the
        /// rotated box.
        /// </summary>
        public override Point GetHandle(int handleNumber)
        {
            var rectPointList = GetRectPointAfterRotate();
            var tl = rectPointList[0];
            var tr = rectPointList[1];
            var br = rectPointList[2];
            var bl = rectPointList[3];
            GraphHandleNumber graphRectangleHandleNumber = (GraphHandleNumber)handleNumber;
            switch (graphRectangleHandleNumber)
            {
                case GraphHandleNumber.Graph_TopLeft:
                    return tl;
                case GraphHandleNumber.Graph_TopRight:
                    return tr;
                case GraphHandleNumber.Graph_BottomRight:
                    return br;
                case GraphHandleNumber.Graph_BottomLeft:
                    return bl;
                case GraphHandleNumber.Graph_Rotate:
                    // The rotate handle sits 10 units beyond the top-edge midpoint, on the line
                    // from the centre through it. E.g. with corners (0,0),(100,0),(100,50): top
                    // (50,0), centre (50,25), unit direction (0,-1), so the handle is at (50,-10).
                    Point top = new Point((tl.X + tr.X) / 2, (tl.Y + tr.Y) / 2);
                    Point middle = new Point((tl.X + br.X) / 2, (tl.Y + br.Y) / 2);
                    Vector trans = top - middle;
                    trans.Normalize(); trans.X *= 10; trans.Y *= 10;
                    return top + trans;
                default:
                    // Vertex handles use the same offset as MoveHandleTo: handle Graph_VectorAdd +
                    // 1 + i is vertex i.
                    var actualPointList = GetActualPointAfterRotate();
                    return actualPointList[handleNumber - (int)GraphHandleNumber.Graph_VectorAdd - 1];
            }
        }
        /// <summary>
        /// Handles are tested before the body, in ascending number, so a handle that lies over the
        /// filled area or another handle wins by order.
        /// </summary>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            BraverenDrawHitResultStruct drawHitResult = new BraverenDrawHitResultStruct();
            

            // test each handle
            for (int i = 1; i <= HandleCount; ++i)
            {
                if (GetHandleRectangle(i).Contains(point))
                {
                    drawHitResult.Result = HitResult.Handle;
                    drawHitResult.HitHandleNumber = i;
                    return drawHitResult;
                }
            }

            // test to see if we're inside
            if (Contains(point))
            {
                drawHitResult.Result = HitResult.Shape;
                return drawHitResult;
            }

            // if we get all the way here, we didn't hit anything
            return new BraverenDrawHitResultStruct { Result = HitResult.Nothing };
        }
        #region mousetool
        /// <summary>
        /// Translates vertices and box by the same delta. The centre moves with them, so the
        /// rotated display shifts by exactly the delta as well.
        /// </summary>
        public override void Move(double deltaX, double deltaY)
        {
            //Change point value(value after rotate)(add, subtract deltaX/deltaY)
            for (int i = 0; i < _actualVectorPointList.Count; i++)
            {
                _actualVectorPointList[i] = new Point(_actualVectorPointList[i].X + deltaX,
                    _actualVectorPointList[i].Y + deltaY);
            }
            // Moves the box directly instead of rebuilding it from the vertices, which keeps its
            // size as it was.
            for(int i=0;i<_rectPointList.Count;i++)
            _rectPointList[i] = new Point(_rectPointList[i].X + deltaX, _rectPointList[i].Y + deltaY);
            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
        }
        /// <summary>
        /// On resize, shape parameters stay fixed and the canvas points are recomputed, so the mask
        /// keeps its place relative to the content.
        /// </summary>
        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            UpdateGraph();
        }
        #endregion
        /// <summary>
        /// Rebuilds the box from the stored position and size, maps the stored relative path back
        /// onto the canvas, then redraws; no keyframes are written.
        /// </summary>
        public override void UpdateGraph()
        {
            RefreshPoint();
            GetActualPoint();
            RefreshDrawing();
        }
        /// <summary>
        /// Loads the keyframed state. Percent values are divided by 100, with defaults of 0 for
        /// position and 100 for size, i.e. a box as large as the content. The path is decoded and
        /// then mapped back onto the canvas.
        /// </summary>
        protected override void GetParameterFromIOP()
        {
            _positionX = GetValue(EffectGuidParameterIDs.MaskParameterID_PositionXID, 0.0) / 100;
            // Negated to undo the sign flip applied when writing.
            _positionY = -GetValue(EffectGuidParameterIDs.MaskParameterID_PositionYID, 0.0) / 100;
            _sizeX = GetValue(EffectGuidParameterIDs.MaskParameterID_SizeXID, 100.0) / 100;
            _sizeY = GetValue(EffectGuidParameterIDs.MaskParameterID_SizeYID, 100.0) / 100;
            _rotate = GetValue(EffectGuidParameterIDs.MaskParameterID_RotateID, 0.0);
            _feather = GetValue(EffectGuidParameterIDs.MaskParameterID_FeatherID, 0);
            IsCompleteGraph = Convert.ToBoolean(GetValue(EffectGuidParameterIDs.MaskParameterID_CompleteID, 0));
            IsDisplayEffect = GetValue(OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true);
            byte[] channel = GetValue<byte[]>(EffectGuidParameterIDs.MaskParameterID_PathID, null);
            // A null or too short blob leaves _vectorPointList as it was, so GetActualPoint then
            // rebuilds from the previous points.
            ArrayToPath(channel);
            RefreshPoint();
            GetActualPoint();
        }
        #endregion

        #region Mask2 add function
        /// <summary>
        /// Appends a vertex, refits the box around all vertices and keyframes the new path.
        /// </summary>
        public void AddPoint(Point point)
        {
            _actualVectorPointList.Add(point);
            GetPointList();
            CalcPosAndSize();
            AsynToProperty();
            RefreshDrawing();
        }
        /// <summary>
        /// Serializes as 12 header bytes plus 8 per vertex, e.g. 3 vertices give 36 bytes.
        /// Coordinates are relative to the box and narrowed to float, and the size fields are the
        /// content size truncated to int.
        /// </summary>
        private byte[] PathToArray()
        {
            List<byte> arr = new List<byte>();
            // Refreshes _vectorPointList from the canvas vertices using the current
            // _positionX/_sizeX, so the blob matches the values keyframed beside it.
            GetPathPoint();
            Size contentSize = GetPreviewContentSize();
            arr.AddRange(BitConverter.GetBytes((int)contentSize.Width));
            arr.AddRange(BitConverter.GetBytes((int)contentSize.Height));
            arr.AddRange(BitConverter.GetBytes(_vectorPointList.Count));
            for (int i = 0; i < _vectorPointList.Count; i++)
            {
                arr.AddRange(BitConverter.GetBytes((float)_vectorPointList[i].X));
                arr.AddRange(BitConverter.GetBytes((float)_vectorPointList[i].Y));
            }
            return arr.ToArray();
        }

        /// <summary>
        /// Decodes the layout written by PathToArray. The size and count fields are skipped, and
        /// the number of points follows from the array length.
        /// </summary>
        private void ArrayToPath(byte[] arr)
        {
            // At least 20 bytes are needed: the 12-byte header plus one X,Y pair.
            if (arr == null || arr.Length < 5 * 4)
                return;
            // Points start after the three 4-byte header ints.
            int index = 3 * 4;
            _vectorPointList.Clear();
            for (int i = index; i < arr.Length; i += sizeof(Single) * 2)
            {
                if (arr.Length <= i + 4)
                    break;
                _vectorPointList.Add(new Point(BitConverter.ToSingle(arr, i), BitConverter.ToSingle(arr, i + 4)));
            }
        }

        /// <summary>
        /// Renders the mask as a Bgra32 bitmap the size of the preview content at 96 DPI. Returns
        /// null when the effect is hidden.
        /// </summary>
        public BitmapSource GetFeatherImage(bool isFilled = true)
        {
            if (!IsDisplayEffect)
                return null;
            var contentSize = GetPreviewContentSize();
            int width = (int)contentSize.Width, height = (int)contentSize.Height;
            GetPathPoint();
            {
                List<byte> arr = new List<byte>();
                // Parameter block for the native routine: four floats (position and size in
                // percent, Y negated as in the keyframes), then ints for rotation, feather, width,
                // height and count, then float X,Y pairs.
                arr.AddRange(BitConverter.GetBytes((float)(_positionX * 100)));
                arr.AddRange(BitConverter.GetBytes((float)(-_positionY * 100)));
                arr.AddRange(BitConverter.GetBytes((float)(_sizeX * 100)));
                arr.AddRange(BitConverter.GetBytes((float)(_sizeY * 100)));
                // Rotation is truncated toward zero here, unlike the rounded feather keyframe.
                arr.AddRange(BitConverter.GetBytes((int)(_rotate)));
                arr.AddRange(BitConverter.GetBytes((int)_feather));
                arr.AddRange(BitConverter.GetBytes(width));
                arr.AddRange(BitConverter.GetBytes(height));
                arr.AddRange(BitConverter.GetBytes(_vectorPointList.Count));
                for (int i = 0; i < _vectorPointList.Count; i++)
                {
                    arr.AddRange(BitConverter.GetBytes((float)_vectorPointList[i].X));
                    arr.AddRange(BitConverter.GetBytes((float)_vectorPointList[i].Y));
                }
                // Four bytes per pixel, filled in place by the native call; rows are width * 4
                // bytes apart, matching the stride passed to BitmapSource.Create.
                var pixels = new byte[width * height * 4];
                // Rows go first and columns second, so height comes before width.
                GraphCalculate_MaskTools_SurroundFeather(height, width, 0, arr.ToArray(), pixels, isFilled, 0, 0, null);
                int stride = width * 4;

                return BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
            }
        }
        /// <summary>
        /// Rebuilds the unrotated box from the stored fractions and the current canvas and content
        /// sizes. E.g. canvas 800 wide, content 640, _positionX 0.1, _sizeX 0.5: centre X = 64 +
        /// 400 = 464, width 320, so the left edge is at 304 and the right edge at 624.
        /// </summary>
        private void RefreshPoint()
        {
            var contentSize = GetPreviewContentSize();
            // Despite their names, these locals hold the box width and height in canvas units.
            double positionX = _sizeX * contentSize.Width, positionY = _sizeY * contentSize.Height;
            Point canvasMiddle = new Point(MaskCanvas.ActualWidth / 2.0, MaskCanvas.ActualHeight / 2.0);
            // Position is an offset from the canvas centre, scaled by the content size rather than
            // by the canvas size.
            double graphMidX = _positionX * contentSize.Width + canvasMiddle.X, graphMidY = _positionY * contentSize.Height + canvasMiddle.Y;
            Point topLeft = new Point(graphMidX - positionX / 2.0, graphMidY - positionY / 2.0);
            Point topRight = new Point(graphMidX + positionX / 2.0, graphMidY - positionY / 2.0);
            Point bottomRight = new Point(graphMidX + positionX / 2.0, graphMidY + positionY / 2.0);
            Point bottomLeft = new Point(graphMidX - positionX / 2.0, graphMidY + positionY / 2.0);
            _rectPointList.Clear();
            _rectPointList.Add(topLeft); _rectPointList.Add(topRight); _rectPointList.Add(bottomRight); _rectPointList.Add(bottomLeft);
        }
        /// <summary>
        /// Sets the box to the vertices' axis-aligned bounds; requires at least one vertex.
        /// </summary>
        private void GetPointList()
        {
            double minX = _actualVectorPointList[0].X, minY = _actualVectorPointList[0].Y, maxX = _actualVectorPointList[0].X, maxY = _actualVectorPointList[0].Y;
            for (int i = 1; i < _actualVectorPointList.Count; i++)
            {
                if (_actualVectorPointList[i].X < minX)
                    minX = _actualVectorPointList[i].X;
                if (_actualVectorPointList[i].X > maxX)
                    maxX = _actualVectorPointList[i].X;
                if (_actualVectorPointList[i].Y < minY)
                    minY = _actualVectorPointList[i].Y;
                if (_actualVectorPointList[i].Y > maxY)
                    maxY = _actualVectorPointList[i].Y;
            }
            // The 1-unit padding on every side keeps width and height at least 2, so the size and
            // scale ratios are never zero.
            minX = minX - 1;
            minY = minY - 1;
            maxX = maxX + 1;
            maxY = maxY + 1;
            Point topLeft = new Point(minX, minY);
            Point topRight = new Point(maxX, minY);
            Point bottomRight = new Point(maxX, maxY);
            Point bottomLeft = new Point(minX, maxY);
            _rectPointList.Clear();
            _rectPointList.Add(topLeft); _rectPointList.Add(topRight); _rectPointList.Add(bottomRight); _rectPointList.Add(bottomLeft);
        }
        /// <summary>
        /// Inverse of RefreshPoint: centre offset and box size as fractions of the content size,
        /// rounded to 3 decimals. E.g. centre X 464 on an 800-wide canvas with content 640 gives
        /// (464 - 400) / 640 = 0.1.
        /// </summary>
        private void CalcPosAndSize()
        {  
            Point rotateMiddle = new Point((_rectPointList[0].X + _rectPointList[2].X) / 2, (_rectPointList[0].Y + _rectPointList[2].Y) / 2);
            var tl = _rectPointList[0];
            var br = _rectPointList[2];
            Point canvasMiddle = new Point(MaskCanvas.ActualWidth / 2.0, MaskCanvas.ActualHeight / 2.0);
            var contentSize = GetPreviewContentSize();
            _positionX = Math.Round(((rotateMiddle.X - canvasMiddle.X) / contentSize.Width), 3);
            _positionY = Math.Round(((rotateMiddle.Y - canvasMiddle.Y) / contentSize.Height), 3);
            _sizeX = Math.Round(((br.X - tl.X) / contentSize.Width), 3);
            _sizeY = Math.Round(((br.Y - tl.Y) / contentSize.Height), 3);
        }

        /// <summary>
        /// Calculate _vectorPointList via _actualVectorPointList in canvas
        /// </summary>
        private void GetPathPoint()
        {
            // Without a box, the stored relative points are left as they are.
            if (_rectPointList.Count == 0)
                return;
            _vectorPointList.Clear();
            for (int i = 0; i < _actualVectorPointList.Count; i++)
            {
                var contentSize = GetPreviewContentSize();
                // Canvas point to preview-content point first, then relative to the box described
                // by the current position and size.
                Point point = ConvertCanvasToPreviewContent(false, _actualVectorPointList[i]);
                Point percentPoint = GraphicsHelper.ConvertToPercentPoint(point, _positionX, _positionY, _sizeX, _sizeY, contentSize.Width, contentSize.Height);
                _vectorPointList.Add(percentPoint);
            }
        }
        /// <summary>
        /// Inverse of GetPathPoint: each relative point goes back to content coordinates and then
        /// to the canvas, replacing every canvas vertex.
        /// </summary>
        private void GetActualPoint()
        {
            _actualVectorPointList.Clear();
            for (int i = 0; i < _vectorPointList.Count; i++)
            {
                Size contentSize = GetPreviewContentSize();
                Point point = GraphicsHelper.ConvertToAxisPoint(_vectorPointList[i], _positionX, _positionY, _sizeX, _sizeY, contentSize.Width, contentSize.Height);
                point = ConvertCanvasToPreviewContent(true, point);
                _actualVectorPointList.Add(point);
            }
        }

        /// <summary>
        /// Returns display positions: each vertex turned by -_rotate about the centre of its
        /// bounding box.
        /// </summary>
        private List<Point> GetActualPointAfterRotate()
        {
            List<Point> resultList = new List<Point>();
            double rotateRadian = _rotate / 180 * Math.PI;
            // Side effect: _rectPointList is replaced by the padded bounds of the vertices, which
            // overrides any box set by RefreshPoint or SetPoint.
            GetPointList();
            double midPointX = (_rectPointList[0].X + _rectPointList[2].X) / 2;
            double midPointY = (_rectPointList[0].Y + _rectPointList[2].Y) / 2;
            Point pointMiddle = new Point(midPointX, midPointY);
            for (int i = 0; i < _actualVectorPointList.Count; i++)
            {
                Point rotatedPoint = GraphicsHelper.RotatePoint(_actualVectorPointList[i], -rotateRadian, pointMiddle);
                resultList.Add(rotatedPoint);
            }
            return resultList;
        }

        /// <summary>
        /// Same rotation as GetActualPointAfterRotate, applied to the box corners as they stand
        /// without rebuilding them; callers that also need rotated vertices call that method first.
        /// </summary>
        private List<Point> GetRectPointAfterRotate()
        {
            List<Point> resultList = new List<Point>();
            double rotateRadian = _rotate / 180 * Math.PI;
            double midPointX = (_rectPointList[0].X + _rectPointList[2].X) / 2;
            double midPointY = (_rectPointList[0].Y + _rectPointList[2].Y) / 2;
            Point pointMiddle = new Point(midPointX, midPointY);
            for (int i = 0; i < _rectPointList.Count; i++)
            {
                Point rotatedPoint = GraphicsHelper.RotatePoint(_rectPointList[i], -rotateRadian, pointMiddle);
                resultList.Add(rotatedPoint);
            }
            return resultList;
        }
        #endregion
    }
}
