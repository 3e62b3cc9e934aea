/*
 * Lets the user drag out a circular mask on a MaskDrawingCanvas and turns it into a multi-polygon
 * shape when the button is released. A left press creates a MaskGraphCircle at the pointer, adds
 * and selects it, and captures the mouse. Dragging with the left button held moves one handle of
 * whatever graph is selected, picked from the press point and the current point. Release swaps the
 * selected circle for a MaskGraphMultiPolygon built from its point list. OnMouseMove and OnMouseUp
 * act on the canvas's selected graph, so they rely on OnMouseDown having created and selected the
 * circle first.
 */
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolCircle : DrawToolBase
    {
        /// <summary>
        /// Pointer position from the press or the last drag step; each pressed move overwrites it.
        /// </summary>
        private Point _lastPoint = new Point(0, 0);

        /// <summary>
        /// Anchor of the current drag, fixed at press time and paired with every later pointer
        /// position to choose the handle.
        /// </summary>
        private Point _mouseDownPt;

        /// <summary>
        /// Copied onto each new circle's Aspect at press time, so changing it affects only circles
        /// drawn afterwards.
        /// </summary>
        public ShapeAspect CircleAspect;

        /// <summary>
        /// 鼠标按下事件 
        /// </summary>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
                return;
            if (e.ChangedButton != MouseButton.Left)
                return;

            // 获取鼠标位置的原点
            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            Point point = Mouse.GetPosition(drawCanvas);
            _lastPoint = point;

            _mouseDownPt = point;

            // 创建蒙版椭圆 
            IOperatorPropertyHelper propHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            IOperatorProperty circleProperty = propHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Circle);
            // The starting box runs from the press point to one unit past it, e.g. a press at (10,
            // 20) gives (10, 20)-(11, 21), so the circle never starts with zero size.
            MaskGraphCircle graph = new MaskGraphCircle(drawCanvas, point.X, point.Y, point.X + 1, point.Y + 1, circleProperty, drawCanvas.EffectPosition, drawCanvas.EffectDuraiont);
            graph.MouseDownPoint = _mouseDownPt;
            graph.Aspect = CircleAspect;
            drawCanvas.AddGraph(graph);

            // 选中绘图对象 
            drawCanvas.SelectGraph(drawCanvas.GraphCount - 1);

            // 鼠标捕获 
            drawCanvas.CaptureMouse();
        }
        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseEventArgs e)
        {
            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            Point newPoint = Mouse.GetPosition(DrawCanvas);
            GraphBase graph = drawCanvas.GetSelectGraph();

            // Moves without the left button held change nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //确定原点
                double deltaX = newPoint.X - _lastPoint.X;
                double deltaY = newPoint.Y - _lastPoint.Y;

                _lastPoint = newPoint;

                if (graph is MaskGraphCircle)
                {
                    // The handle index is recomputed from the anchor and the current point on
                    // every move, so dragging past the anchor in any direction picks the matching
                    // handle.
                    int HandleIndex = GraphicsHelper.GetDrawingHandleNumber(_mouseDownPt, newPoint);
                    graph.MoveHandleTo(newPoint, ref HandleIndex);
                }
            }
        }
        /// <summary>
        /// 鼠标按键弹起事件
        /// </summary>
        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
            DrawCanvas.ReleaseMouseCapture();

            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            GraphBase graph = drawCanvas.GetSelectGraph();
            // If the selection is not a circle, release only drops the capture.
            if (graph is MaskGraphCircle)
            {
                MaskGraphCircle maskGraphCircle = graph as MaskGraphCircle;
                IOperatorPropertyHelper propHelper = PublicInterface.Get<IOperatorPropertyHelper>();
                IOperatorProperty prop = propHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon);
                // Passing true here, while the text tool passes false, is the only difference in
                // how the two tools prepare their property.
                prop = drawCanvas.AsyncSubPropName(prop, true);
                MaskGraphMultiPolygon multiPolygon = new MaskGraphMultiPolygon(drawCanvas, prop, drawCanvas.EffectPosition, drawCanvas.EffectDuraiont);
                multiPolygon.AddGraphics(maskGraphCircle.GetCirclePointList());
                // The circle is removed and the polygon is appended and selected, so the canvas
                // ends up with the polygon at the end of its list where the circle used to be.
                drawCanvas.RemoveGraphics(maskGraphCircle);
                drawCanvas.AddGraph(multiPolygon);
                drawCanvas.SelectGraph(drawCanvas.GraphCount - 1);
            }

        }
        ///
        /// 设置鼠标指针样式
        /// 
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            DrawCanvas.Cursor = Cursors.Cross;
        }
    }
}
