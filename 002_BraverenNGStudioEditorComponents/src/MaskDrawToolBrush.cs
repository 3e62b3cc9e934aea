/*
 * Implements a brush tool for a mask drawing canvas. A left press either adds a new stroke to the
 * selected unfinished brush graph, or builds a new brush graph from the brush operator, adds it,
 * selects it and captures the mouse. While the left button stays down, each move appends a point
 * to that graph and redraws the canvas. Releasing the button refreshes the selected brush graph
 * and releases capture. The cursor is a white circle sized from BrushRadius, built once per radius
 * and kept for reuse.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// brush 绘笔
    /// </summary>
     
    internal class MaskDrawToolBrush :  DrawToolBase 
    {

        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null) return;
            // Only left-button presses start or extend a stroke.
            if (e.ChangedButton != MouseButton.Left) return;
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas ;
            Point MousePoint = Mouse.GetPosition(maskCanvas);
            GraphBase currGraph = maskCanvas.GetSelectGraph();
            if (currGraph is MaskGraphBrush)
            {
                MaskGraphBrush brush = currGraph as MaskGraphBrush;
                // A selected brush graph that is not complete keeps taking new strokes; a new
                // graph is made only when none is selected or the selected one is complete.
                if (!brush.IsCompleteGraph)
                {
                    // The current radius is recorded on both axis lists at each stroke start, so
                    // it is the radius in effect when the button was pressed.
                    brush.BrushAxisXList.Add(BrushRadius);
                    brush.BrushAxisYList.Add(BrushRadius);
                    // The true flag is passed only on a press; moves pass false.
                    brush.AddPoint(MousePoint, true);
                    maskCanvas.OnRefreshDrawing();
                    return;
                }
            }
            IOperatorPropertyHelper operHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            IOperatorProperty maskOper = operHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Brush);
            maskOper = maskCanvas.AsyncSubPropName(maskOper, false);
            MaskGraphBrush brushGraph = new MaskGraphBrush(maskCanvas, maskOper, maskCanvas.EffectPosition, maskCanvas.EffectDuraiont);
            brushGraph.BrushAxisXList.Add(BrushRadius);
            brushGraph.BrushAxisYList.Add(BrushRadius);
            brushGraph.AddPoint(MousePoint, true);
            maskCanvas.AddGraph(brushGraph);
            //Select new Graph 
            maskCanvas.SelectGraph(maskCanvas.GraphCount - 1);
            // Capture keeps move and up events coming to this canvas even when the pointer leaves
            // it; OnMouseUp releases it.
            maskCanvas.CaptureMouse();
            maskCanvas.SyncGraphCombination();
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            Point MousePoint = Mouse.GetPosition(DrawCanvas);
            GraphBase currGraph = maskCanvas.GetSelectGraph();
            // Hover moves with the button up add nothing.
            if (e.LeftButton == MouseButtonState.Pressed && currGraph != null &&
                currGraph is MaskGraphBrush && !(currGraph as MaskGraphBrush).IsCompleteGraph)
            {
                (currGraph as MaskGraphBrush).AddPoint(MousePoint, false);
                maskCanvas.OnRefreshDrawing();
            }

        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            GraphBase currGraph = maskCanvas.GetSelectGraph();
            if (currGraph != null && currGraph is MaskGraphBrush)
            {
                (currGraph as MaskGraphBrush).RefreshGraph();
            }  
            // Capture is released even when no brush graph is selected.
            DrawCanvas.ReleaseMouseCapture();
        }

        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            // A changed BrushRadius shows in the cursor only once SetCursor runs again.
            DrawCanvas.Cursor = GetBrushCursor();
        }

        #region 设置光标
        /// <summary>
        /// 保存指针
        /// </summary>
        private Dictionary<int, Cursor> _dic = new Dictionary<int, Cursor>();

        //Brush radius
        public int BrushRadius = 10;

        /// <summary>
        /// Cursors are cached by radius. For radius 10, the path is 22 by 22 and the circle is
        /// centred at (11, 11), which is also the hotspot. The extra pixel leaves room for half of
        /// the 2-pixel stroke outside the circle.
        /// </summary>
        private Cursor GetBrushCursor()
        {
            if (_dic.ContainsKey(BrushRadius))
            {
                return _dic[BrushRadius];
            }

            EllipseGeometry eg = new EllipseGeometry(new Point(BrushRadius + 1, BrushRadius + 1), BrushRadius, BrushRadius);
            Path path = new Path();
            path.Data = eg;
            path.Width = BrushRadius * 2 + 2;
            path.Height = BrushRadius * 2 + 2;
            path.Fill = new SolidColorBrush(Colors.Transparent);
            path.StrokeThickness = 2;
            path.Stroke = new SolidColorBrush(Colors.White);
            Cursor cs = CursorHelper.CreateCursor(path, BrushRadius + 1, BrushRadius + 1, true);
            _dic.Add(BrushRadius, cs);
            return cs;
        }


        #endregion
    }
}
