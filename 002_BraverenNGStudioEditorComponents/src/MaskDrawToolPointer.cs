/*
 * Pointer tool for a mask drawing canvas. On a left press it can first insert a vertex into a
 * selected multi-polygon when the press lands on one of its edges, and then hit-tests the canvas
 * to select a shape or handle. The result is stored in _handelNumber, and later pressed moves use
 * it to drag the selected graph by the incremental offset held in _lastPoint. Mouse up releases
 * the capture taken on press. Both edge tests use the same projection-and-distance check with a
 * 2.5 tolerance, and both reject points inside the 5x5 box around any vertex.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Documents;
using Braveren.AppFramework;
using Braveren.AppFramework.CorPropUtil;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Reps;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.MediaManager;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The tool for picking or using corners
    /// </summary>
    internal class MaskDrawToolPointer : DrawToolBase
    {
        /// <summary>
        /// Set on press and read by pressed moves: -1 means the press hit nothing, 0 means drag the
        /// whole shape, and a positive value is a handle number. It is passed by ref to
        /// MoveHandleTo, so the graph may change it during a drag.
        /// </summary>
        private int     _handelNumber;
        /// <summary>
        /// Last mouse position. Both the press and every pressed move update it, so each drag
        /// offset is measured from the previous event, not from the press.
        /// </summary>
        private Point   _lastPoint = new Point(0, 0);

        /// <summary>
        /// When the user presses the mouse button, hit-test to:
        /// 1. Determine which object to select
        /// 2. Determine if we are resizing or rotating. In that case we need to grab the mouse.
        /// </summary>
        /// <param name="DrawCanvas"></param>
        /// <param name="e"></param>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
                return;

            if (e.ChangedButton != MouseButton.Left)
                return;

            MaskDrawingCanvas canvas                = DrawCanvas as MaskDrawingCanvas;
            Point             mousePoint            = Mouse.GetPosition(DrawCanvas);
            // Recording the press position makes the first drag offset start at the press point.
            _lastPoint = mousePoint;
            GraphBase         aGraph                = canvas.GetSelectGraph();
            MaskGraphMultiPolygon tempMultiPolygon = aGraph as MaskGraphMultiPolygon;
            // Vertex insertion runs only in add-point mode (IsDrawRectOnPoint) on a selected
            // multi-polygon. It runs before the hit test, so the same press still goes on to
            // selection below.
            if (tempMultiPolygon != null && tempMultiPolygon.IsDrawRectOnPoint)
            {
                int point_index = -1;
                double proportion = 0;
                if (IsPointInLine(tempMultiPolygon, mousePoint, out point_index, out proportion))
                {
                    // proportion is the fraction along the edge from vertex point_index toward the
                    // next vertex; for example, 0.25 places the new point a quarter of the way
                    // along.
                    tempMultiPolygon.InsertPoint(proportion, point_index);
                }
            }
            BraverenDrawHitResultStruct curHitResult    = canvas.MakeCurShapeHitTest(mousePoint);

            // Check which hit region we have and perform the required action
            switch (curHitResult.Result)
            {
                case HitResult.Nothing:
                    // -1 makes OnMouseMove ignore dragging until the next press.
                    _handelNumber = -1;
                    break;

                case HitResult.Shape:
                    // 0 tells OnMouseMove to pass relative offsets rather than positions.
                    _handelNumber = 0;
                    DrawCanvas.SelectGraph(curHitResult.GraphIndex);
                    DrawCanvas.CaptureMouse();
                    break;

                case HitResult.Handle:
                    DrawCanvas.SelectGraph(curHitResult.GraphIndex);

                    int HandleID = curHitResult.HitHandleNumber;
                    // For a handle number of 0 or below, _handelNumber keeps its value from the
                    // previous press and the mouse is not captured.
                    if (HandleID > 0)
                    {
                        _handelNumber = HandleID;
                        // Handles need capturing as well so we can do object detail editing
                        DrawCanvas.CaptureMouse();
                    }
                    break;
            }
        }

        /// <summary>   
        /// As the mouse moves hit-test and change cursor. If the mouse button is down perform
        /// the actions
        /// </summary>
        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            Point mousePoint                = Mouse.GetPosition(DrawCanvas);
            GraphBase aGraph                = canvas.GetSelectGraph();
            MaskGraphMultiPolygon tempMultiPolygon = aGraph as MaskGraphMultiPolygon;
            // This return comes before the button checks. A pressed move over an edge in add-point
            // mode therefore neither moves the graph nor updates _lastPoint.
            if (tempMultiPolygon != null && tempMultiPolygon.IsDrawRectOnPoint && IsMoveToActualLine(tempMultiPolygon, mousePoint))
            {
                DrawCanvas.Cursor = (Cursor)Braveren.NGStudio.MediaManager.UtilityHelpers.FindResource("Skin_MaskVectorToolAddPoint_Cursor");
                return;
            }
            BraverenDrawHitResultStruct curHitResult    = canvas.MakeCurShapeHitTest(mousePoint);

            // With the button released, the move only updates cursor feedback.
            if(e.LeftButton == MouseButtonState.Released)
            {
                Cursor cursor = null;

                // Check if we'll be changing the cursor
                switch (curHitResult.Result)
                {
                    case HitResult.Nothing:
                        cursor = Cursors.Arrow;
                        break;

                    case HitResult.Shape:
                        cursor = Cursors.SizeAll;
                        break;

                    case HitResult.Handle:
                        // The hit graph supplies its own handle cursor. It may return null, which
                        // is replaced by the arrow below.
                        GraphBase graph = canvas.GetGraph(curHitResult.GraphIndex);
                        cursor = graph.GetHandleCursor(curHitResult.HitHandleNumber);

                        break;
                }
                if (cursor == null)
                {
                    cursor = Cursors.Arrow;
                }
                canvas.Cursor = cursor;
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                GraphBase g = canvas.GetSelectGraph();

                // Example: last (10,10), now (13,8) gives an offset of (3,-2). _lastPoint is
                // updated before the -1 check, so offsets stay incremental even while dragging is
                // blocked.
                double offsetX = mousePoint.X - _lastPoint.X;
                double offsetY = mousePoint.Y - _lastPoint.Y;
                _lastPoint = mousePoint;
                if (_handelNumber == -1) ////  block hit test triggle
                {
                    return;
                }
                if (_handelNumber == 0)
                { 
                    // For a body drag, MoveHandleTo receives a delta. For handles it receives the
                    // absolute canvas position.
                    mousePoint = new Point(offsetX, offsetY);
                }
                else if (_handelNumber >= 1 && _handelNumber <= 4)
                {
                    // Only handles 1 to 4 get the locked aspect ratio applied before moving.
                    SetAspectRatio(canvas, g);
                }
                if (g != null)
                {                    
                    g.MoveHandleTo(mousePoint, ref _handelNumber);
                }
            }
        }

        /// <summary>
        /// When we finish selecting, rotating or moving the shapes we need to
        /// release teh mouse capture which we got in the mouse down
        /// </summary>
        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // Capture is released on every mouse up, whether or not the press captured it.
            DrawCanvas.ReleaseMouseCapture();
        }

        /// <summary>   
        /// This will get called when the user switches to this tool.
        /// For the pointer tool we just want to show an arrow
        /// </summary>
        public override void SetCursor( DrawingCanvasBase DrawCanvas )
        {
            if (DrawCanvas != null)
            {
                DrawCanvas.Cursor    = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Set Maks's CorerView Aspect Radio
        /// </summary>
        private void SetAspectRatio(MaskDrawingCanvas canvas, GraphBase g)
        {
            // AspectRatio is reset to 0 first. It stays 0 unless a locked size property is found.
            MaskPreviewView view = canvas.DataContext as MaskPreviewView;
            if (view != null && view.MaskModel != null && (g as MaskGraphBase) != null)
            {
                MaskGraphBase graph = g as MaskGraphBase;
                graph.AspectRatio = 0;
                OperatorPropertyBag bag = (OperatorPropertyBag)view.MaskModel.GetCurShapePropertyBag();
                if (bag == null || bag.TheBag == null)
                    return;
                // The size X parameter is mapped to its property ID, then found by a recursive
                // search. The lock state is read from that property's parent.
                string sizeXID = bag.GetBagValueID(Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_SizeXID);
                ValuePropertyBase valProperty = GetBagProperty(bag.TheBag, sizeXID);
                ValuePropertyBase source = valProperty != null ? valProperty.Parent : null;
                // Example: a lockRatio of 1 with preview content 1920x1080 gives an AspectRatio of
                // about 1.778.
                if (source != null && source.PropertyLocking != null && source.PropertyLocking.IsLocked)
                {
                    // our weird scaling of controls means that this calc is correct
                    graph.AspectRatio = source.PropertyLocking.lockRatio * (canvas.PreviewView.PreviewContentWidth / canvas.PreviewView.PreviewContentHeight);
                }
            }
        }

        /// <summary>
        /// Depth-first search in which nested bags are searched before moving on. Only non-bag
        /// properties are compared by ID, the first match wins, and null is returned when none
        /// matches.
        /// </summary>
        private ValuePropertyBase GetBagProperty(ValuePropertyBag bag, string id)
        {
            foreach (ValuePropertyBase propertyBase in bag.ValuePropertyList)
            {
                if (propertyBase is ValuePropertyBag)
                {
                    ValuePropertyBase temp = GetBagProperty(propertyBase as ValuePropertyBag, id);
                    if (temp != null)
                        return temp;
                    continue;
                }


                if (propertyBase.ID == id)
                    return propertyBase;
            }
            return null;
        }

        /// <summary>
        /// 判断_MousePoint是否是能多边形时有添加点的手势
        /// </summary>
        /// <param name="MousePoint"></param>
        /// <returns></returns>
        private bool IsMoveToActualLine(MaskGraphMultiPolygon MultiPolygon, Point p)
        {
            // Same edge test as IsPointInLine, but it reports only whether the point qualifies. It
            // uses the rotated on-screen points, and a polygon with fewer than 3 points never
            // qualifies.
            List<Point> PointList = MultiPolygon.GetActualPointAfterRotate();

            if (PointList.Count < 3)
            {
                return false;
            }
            for (int i = 0; i < PointList.Count; i++)
            {
                double x1 = PointList[i].X;
                double y1 = PointList[i].Y;
                double x2;
                double y2;
                // The last vertex pairs with the first to close the polygon.
                if (i == PointList.Count - 1)
                {
                    x2 = PointList[0].X;
                    y2 = PointList[0].Y;
                }
                else
                {
                    x2 = PointList[i + 1].X;
                    y2 = PointList[i + 1].Y;
                }
                double x = p.X;
                double y = p.Y;

                // d is the projection of p onto the edge, 0 at vertex i and 1 at the next vertex.
                // Example: edge (0,0)-(10,0) and p (4,1) give cross 40, c2 100 and d 0.4. A
                // zero-length edge gives c2 0, so d is NaN or infinite and the range check skips
                // that edge.
                double cross = (x2 - x1) * (x - x1) + (y2 - y1) * (y - y1);
                double c2 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                double d = cross / c2;

                if (d >= 0 && d <= 1)
                {
                    double height = System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                    // Perpendicular distance is the cross product magnitude divided by the edge
                    // length; in the example above |10*1 - 0|/10 = 1, under 2.5.
                    double length = System.Math.Abs((x2 - x1) * (y - y1) - (y2 - y1) * (x - x1)) / height;
                    if (length < 2.5)
                    {
                        //再判断该线是否落在控制点的区域内，只有不落才是加点的位置
                        for (int j = 0; j < PointList.Count; j++)
                        {
                            // Any vertex within 2.5 in x and y rejects the whole test, not just
                            // this edge, so presses near vertices stay with the handles.
                            Point tempPoint = PointList[j];
                            Point posPoint = new Point(tempPoint.X, PointList[j].Y);
                            Rect tempRect = new Rect(posPoint.X - 2.5, posPoint.Y - 2.5, 5, 5);
                            if (tempRect.Contains(p))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断Point是否在边界直线上
        /// </summary>
        /// <param name="point_Index">返回点所在线段的前一个点的Index</param>
        /// <param name="proportion">交点却前起始点之间长度占整个线段长度的比例</param>
        /// <returns>在边界上：true</returns>
        private bool IsPointInLine(MaskGraphMultiPolygon MultiPolygon, Point p, out int point_Index, out double proportion)
        {
            List<Point> PointList = MultiPolygon.GetActualPointAfterRotate();

            // These defaults remain whenever the method returns false.
            point_Index = -1;
            proportion = 0;

            if (PointList.Count < 3)
            {
                return false;
            }
            for (int i = 0; i < PointList.Count; i++)
            {
                double x1 = PointList[i].X;
                double y1 = PointList[i].Y;
                double x2;
                double y2;
                if (i == PointList.Count - 1)
                {
                    x2 = PointList[0].X;
                    y2 = PointList[0].Y;
                }
                else
                {
                    x2 = PointList[i + 1].X;
                    y2 = PointList[i + 1].Y;
                }
                double x = p.X;
                double y = p.Y;

                double cross = (x2 - x1) * (x - x1) + (y2 - y1) * (y - y1);
                double c2 = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
                double d = cross / c2;

                if (d >= 0 && d <= 1)
                {
                    double height = System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
                    double length = System.Math.Abs((x2 - x1) * (y - y1) - (y2 - y1) * (x - x1)) / height;
                    if (length < 2.5)
                    {
                        //再判断该线是否落在控制点的区域内，只有不落才是加点的位置
                        for (int j = 0; j < PointList.Count; j++)
                        {
                            Point tempPoint = PointList[j];
                            Point posPoint = new Point(tempPoint.X, PointList[j].Y);
                            Rect tempRect = new Rect(posPoint.X - 2.5, posPoint.Y - 2.5, 5, 5);
                            if (tempRect.Contains(p))
                            {
                                return false;
                            }
                        }
                        // The first qualifying edge in vertex order wins. point_Index is its
                        // starting vertex and proportion is d.
                        point_Index = i;
                        proportion = d;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
