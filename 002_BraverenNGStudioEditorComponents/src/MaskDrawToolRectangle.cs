/*
 * A press-drag-release tool that draws a rectangular mask on a MaskDrawingCanvas and then turns it
 * into a multi-polygon graph. A left press adds a one-pixel MaskGraphRectangle, selects it and
 * captures the mouse. Each move with the left button down drags one of its corners, chosen from
 * the press point and the cursor. Release swaps the rectangle for a MaskGraphMultiPolygon built
 * from its points. The moves depend on _mouseDownPt, which only the press sets.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System.Windows;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolRectangle : DrawToolBase
    {
        // Methods
        public MaskDrawToolRectangle()
        {
        }

        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
            {
                return;
            }
            // Only the left button starts a shape; right or middle presses leave the canvas
            // unchanged.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            Point point = Mouse.GetPosition(canvas);
            _lastPoint = point;
            _mouseDownPt = point;
            IOperatorPropertyHelper operatorPropertyHelper = PublicInterface.Get<IOperatorPropertyHelper>();

            // The rectangle starts one pixel wide and high at the press point (press at 10,20
            // gives 10,20 to 11,21), so it has nonzero size before the first move.
            MaskGraphRectangle rect = new MaskGraphRectangle(canvas, point.X, point.Y, point.X + 1, point.Y + 1,
                operatorPropertyHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Rectangle),
                canvas.EffectPosition, canvas.EffectDuraiont);
            rect.MouseDownPoint = _mouseDownPt;
            rect.Aspect = this.RectangleAspect;

            canvas.AddGraph(rect);
            // The new graph was appended last, so index GraphCount - 1 selects it; OnMouseMove and
            // OnMouseUp then find it through GetSelectGraph.
            canvas.SelectGraph(canvas.GraphCount - 1);
            // With the mouse captured, WPF keeps sending moves and the release to this canvas even
            // when the cursor leaves it.
            canvas.CaptureMouse();
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            Point currPoint = Mouse.GetPosition(DrawCanvas);
            GraphBase selectGraph = canvas.GetSelectGraph();

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _lastPoint = currPoint;

                if (selectGraph is MaskGraphRectangle)
                {
                    // The handle number is worked out from where the drag started and where the
                    // cursor is now, so dragging left or up from the press point moves a different
                    // corner rather than making a negative-size rectangle.
                    int nHandle = GraphicsHelper.GetDrawingHandleNumber(_mouseDownPt, currPoint);

                    selectGraph.MoveHandleTo(currPoint, ref nHandle);
                }
            }
        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            DrawCanvas.ReleaseMouseCapture();
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            GraphBase selectGraph = canvas.GetSelectGraph();
            if(selectGraph is MaskGraphRectangle)
            {
                var createMaskGraph = selectGraph as MaskGraphRectangle;
                IOperatorPropertyHelper operatorPropertyHelper = PublicInterface.Get<IOperatorPropertyHelper>();
                // The finished rectangle is stored as a multi-polygon: a new graph on the
                // multi-polygon operator receives the rectangle's PointList and takes its place as
                // the selected last graph.
                IOperatorProperty maskProperty = operatorPropertyHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon);
                maskProperty = canvas.AsyncSubPropName(maskProperty, true);
                MaskGraphMultiPolygon newGraph = new MaskGraphMultiPolygon(canvas, maskProperty, canvas.EffectPosition, canvas.EffectDuraiont);
                newGraph.AddGraphics(createMaskGraph.PointList);
                canvas.RemoveGraphics(createMaskGraph);
                canvas.AddGraph(newGraph);
                canvas.SelectGraph(canvas.GraphCount - 1);
            }
        }

        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            DrawCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        }


        //Attributes
        private Point _mouseDownPt;   //Draw start point
        private Point _lastPoint = new Point(0, 0);
        /// <summary>
        /// Copied onto each new rectangle's Aspect when the press creates it.
        /// </summary>
        public ShapeAspect RectangleAspect;
    }
}
