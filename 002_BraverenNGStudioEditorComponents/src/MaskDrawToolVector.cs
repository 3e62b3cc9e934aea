/*
 * Lets the user draw a polygon mask by clicking vertices on a MaskDrawingCanvas. OnMouseMove
 * stores the pointer in the selected vector's MousePoint, snapped to horizontal or vertical while
 * Shift is held, and picks the cursor. OnMouseDown then adds that stored point, not the raw click,
 * as a vertex, and rejects a vertex whose new edge would cross an existing edge. Clicking the
 * first vertex of a vector with at least three points replaces the vector with a
 * MaskGraphMultiPolygon built from its points. When no incomplete vector is selected, a click
 * starts a new one.
 */
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Types;
using System.Collections.Generic;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolVector : DrawToolBase
    {
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
                return;

            if (e.ChangedButton != MouseButton.Left)
                return;

            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            Point drawPoint = Mouse.GetPosition(canvas);
            IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();

            // Only an incomplete selected vector receives new points; a completed vector or any
            // other graph falls through and starts a fresh vector.
            GraphBase drawGraph = canvas.GetSelectGraph();
            if (drawGraph != null && drawGraph is MaskGraphVector)
            {
                MaskGraphVector vector = drawGraph as MaskGraphVector;
                if (!vector.IsCompleteGraph)
                {
                    bool isMoveToFirstPoint = false;
                    // A click on any existing vertex never adds a point; it only closes the shape
                    // when that vertex is the first one and at least three points exist.
                    if (IsMoveToExistingPoint(vector, vector.MousePoint, ref isMoveToFirstPoint))
                    {
                        if (isMoveToFirstPoint && vector.ActualVectorPointList.Count > 2)
                        {
                            var multipolygonParam = helper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon);
                            multipolygonParam = canvas.AsyncSubPropName(multipolygonParam, true);

                            MaskGraphMultiPolygon multiPolygon = new MaskGraphMultiPolygon(
                                canvas,
                                multipolygonParam,
                                canvas.EffectPosition,
                                canvas.EffectDuraiont);

                            multiPolygon.IsDrawRectOnPoint = true;
                            multiPolygon.AddGraphics(vector.ActualVectorPointList);

                            // The open vector is removed before the multipolygon is added, and the
                            // new graph is selected at GraphCount - 1 as the last one added.
                            canvas.RemoveGraphics(vector);

                            canvas.AddGraph(multiPolygon);
                            canvas.SelectGraph(canvas.GraphCount - 1);

                            canvas.Cursor = ((CursorHelper)(Application.Current.Resources["Skin_MaskVectorTool_Cursor"])).Cursor;
                        }
                        return;
                    }
                    else
                    {
                        // MousePoint was set by the last OnMouseMove, so a Shift-snapped position
                        // is what gets added.
                        if (CanPointBeAdded(vector.MousePoint, vector))
                        {
                            Point point = vector.MousePoint;
                            drawPoint = new Point(point.X, vector.MousePoint.Y);

                            vector.AddPoint(drawPoint);
                        }
                    }
                    return;
                }
            }
            // Reached on the first click or after a shape is complete: a new vector starts at the
            // click position and becomes the selected graph.
            MaskGraphVector linggraph = new MaskGraphVector(canvas, drawPoint.X, drawPoint.Y,
                 helper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Vector),
                 canvas.EffectPosition,
                 canvas.EffectDuraiont);
            canvas.AddGraph(linggraph);
            canvas.SelectGraph(canvas.GraphCount - 1);
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            Point drawPoint = Mouse.GetPosition(DrawCanvas);

            GraphBase drawGraph = canvas.GetSelectGraph();
            if (drawGraph != null && drawGraph is MaskGraphVector)
            {
                MaskGraphVector vector = drawGraph as MaskGraphVector;
                bool isMoveToFirstPoint = false;
                // The hit test uses the MousePoint stored by the previous move, because MousePoint
                // is only updated further down.
                if (IsMoveToExistingPoint(vector, vector.MousePoint, ref isMoveToFirstPoint))
                {
                    if (isMoveToFirstPoint && vector.ActualVectorPointList.Count > 2 && !vector.IsCompleteGraph)
                    {
                        DrawCanvas.Cursor = ((CursorHelper)(Application.Current.Resources["Skin_MaskVectorToolCloseShape_Cursor"])).Cursor;
                    }
                    else
                    {
                        DrawCanvas.Cursor = ((CursorHelper)(Application.Current.Resources["Skin_MaskVectorTool_Cursor"])).Cursor;
                    }
                }
                else
                {
                    DrawCanvas.Cursor = ((CursorHelper)(Application.Current.Resources["Skin_MaskVectorTool_Cursor"])).Cursor;
                }

                if (IsShiftKeyDown())
                {
                    // Snapping measures the angle from the last vertex, so the vector must already
                    // hold at least one point. From (0,0), pointer (10,30) gives about 71.6
                    // degrees and snaps to (0,30); pointer (30,10) gives about 18.4 degrees and
                    // snaps to (30,0); exactly 45 or 135 degrees snaps horizontally.
                    var lastPoint = vector.ActualVectorPointList[vector.ActualVectorPointList.Count - 1];
                    double tanValue = System.Math.Atan2(drawPoint.Y - lastPoint.Y, drawPoint.X - lastPoint.X);
                    double angleValue = tanValue * 180.0 / System.Math.PI;
                    if ((angleValue > 45 && angleValue < 135) || (angleValue > -135 && angleValue < -45))
                    {
                        vector.MousePoint = new Point(lastPoint.X, drawPoint.Y);
                    }
                    else
                    {
                        vector.MousePoint = new Point(drawPoint.X, lastPoint.Y);
                    }
                }
                else
                {
                    vector.MousePoint = drawPoint;
                }
                vector.RefreshDrawing();
            }
        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {

        }

        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            DrawCanvas.Cursor = ((CursorHelper)(Application.Current.Resources["Skin_MaskVectorTool_Cursor"])).Cursor;
        }

        #region private

        private bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) ||
                   Keyboard.IsKeyDown(Key.RightShift);
        }

        /// <summary>
        /// Tests the proposed edge from the last vertex to point against each earlier edge (i, i+1)
        /// with the parametric segment intersection formula. uA is the position along the earlier
        /// edge and uB the position along the new one, and both falling inside [0,1], ends
        /// included, counts as a crossing. With fewer than two points there are no edges, so any
        /// point is allowed.
        /// </summary>
        private bool CanPointBeAdded(Point point, MaskGraphVector vector)
        {
            bool crossesEarlierEdge = false;
            List<Point> pointList = vector.ActualVectorPointList;
            for (int i = 0; i < pointList.Count; i++)
            {
                if (i + 1 < pointList.Count)
                {
                    double x1 = pointList[i].X;
                    double x2 = pointList[i + 1].X;
                    double x3 = pointList[pointList.Count - 1].X;
                    double px = point.X;

                    double y1 = pointList[i].Y;
                    double y2 = pointList[i + 1].Y;
                    double y3 = pointList[pointList.Count - 1].Y;
                    double ppy = point.Y;

                    // The edge ending at the last vertex shares an endpoint with the new edge and
                    // would always register as touching it, so it gets no intersection test and
                    // never blocks the point.
                    if (pointList[i + 1] == pointList[pointList.Count - 1])
                    {
                        if ((y1 - y2) / (x1 - x2) != (ppy - y3) / (px - x3))
                        {
                            crossesEarlierEdge = false;
                        }
                    }
                    else
                    {
                        double denominator = (x2 - x1) * (ppy - y3) - (y2 - y1) * (px - x3);
                        // A zero denominator means the segments are parallel or collinear, and
                        // such segments are counted as not crossing.
                        if (denominator != 0)
                        {
                            double uA = ((y1 - y3) * (px - x3) - (x1 - x3) * (ppy - y3)) / denominator;
                            double uB = ((y1 - y3) * (x2 - x1) - (x1 - x3) * (y2 - y1)) / denominator;
                            // Example: with vertices (0,0), (10,0), (10,10) and candidate (5,-5),
                            // the edge (0,0)-(10,0) gives denominator -150 and uA = uB = 2/3,
                            // meeting at (6.67,0), so the point is rejected.
                            if ((uA >= 0 && uA <= 1) && (uB >= 0 && uB <= 1))
                            {
                                crossesEarlierEdge = true;
                                break;
                            }
                        }
                    }
                }
            }
            return crossesEarlierEdge == false;
        }

        /// <summary>
        /// Hit-tests p against a 5-by-5 box centered on each vertex and stops at the first hit;
        /// isMoveToFirstPoint is only ever set to true, so callers start it at false.
        /// </summary>
        private bool IsMoveToExistingPoint(MaskGraphVector vector, Point p, ref bool isMoveToFirstPoint)
        {
            for (int i = 0; i < vector.ActualVectorPointList.Count; i++)
            {
                Point point = new Point(vector.ActualVectorPointList[i].X, vector.ActualVectorPointList[i].Y);

                Rect pointRect = new Rect(point.X - 2.5, point.Y - 2.5, 5, 5);
                if (pointRect.Contains(p))
                {
                    if (i == 0)
                    {
                        isMoveToFirstPoint = true;
                    }
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
