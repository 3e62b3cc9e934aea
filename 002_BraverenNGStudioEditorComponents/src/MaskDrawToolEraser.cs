/*
 * Erases parts of the selected dropper or brush mask on a MaskDrawingCanvas. A left press stores
 * the current EraserRadius in the shape's X and Y radius lists and starts an eraser stroke. Each
 * pressed move adds another point. Every step redraws the canvas. Release calls RefreshGraph on
 * the shape and releases mouse capture. The cursor is a white ring the size of the eraser, built
 * once for each radius and cached. A selected shape that is neither a dropper nor a brush is left
 * alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Braveren.AppFramework.WPF;
using System.Windows.Media;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolEraser : DrawToolBase
    {
        /// <summary>
        ///  橡皮擦尺寸
        /// </summary>
        public int EraserRadius = 10;

        /// <summary>
        /// Cache of ring cursors keyed by radius, so each size is built once per tool instance.
        /// </summary>
        private Dictionary<int, Cursor> _dic = new Dictionary<int, Cursor>();

        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
                return;
            if (e.ChangedButton != MouseButton.Left)
                return;

            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            Point point = Mouse.GetPosition(drawCanvas);

            GraphBase graph = drawCanvas.GetSelectGraph();

            if (graph is MaskGraphDropper)
            {
                MaskGraphDropper g = graph as MaskGraphDropper;
                // Adds one radius entry to each list per press, before the first point of that
                // stroke, with X and Y always equal.
                g.EraserAxisXList.Add((double)EraserRadius);
                g.EraserAxisYList.Add((double)EraserRadius);
                // The flag is true only for the press point; drag points pass false.
                g.AddEraserPoint(point, true);
                drawCanvas.OnRefreshDrawing();
            }
            else if (graph is MaskGraphBrush)
            {
                MaskGraphBrush tmpG = graph as MaskGraphBrush;
                tmpG.EraserAxisXList.Add((double)EraserRadius);
                tmpG.EraserAxisYList.Add((double)EraserRadius);
                tmpG.AddEraserPoint(point, true);
                drawCanvas.OnRefreshDrawing();
            }
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseEventArgs e)
        {
            if (DrawCanvas == null)
                return;

            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            Point position = Mouse.GetPosition(DrawCanvas);

            GraphBase graph = drawCanvas.GetSelectGraph();

            // Eraser points are added only while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (graph is MaskGraphDropper)
                {
                    (graph as MaskGraphDropper).AddEraserPoint(position, false);
                    drawCanvas.OnRefreshDrawing();
                }
                else if (graph is MaskGraphBrush)
                {
                    MaskGraphBrush tmpG = graph as MaskGraphBrush;
                    tmpG.AddEraserPoint(position, false);
                    drawCanvas.OnRefreshDrawing();
                }
            }
        }

        /// <summary>
        /// 鼠标按键弹起事件
        /// </summary>
        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {
            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            GraphBase graph = drawCanvas.GetSelectGraph();
            // RefreshGraph runs once per stroke, after all its points are in.
            if (graph is MaskGraphDropper)
            {
                (graph as MaskGraphDropper).RefreshGraph();
            }
            else if (graph is MaskGraphBrush)
            {
                (graph as MaskGraphBrush).RefreshGraph();
            }

            DrawCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// 设置鼠标指针样式 
        /// </summary>
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            DrawCanvas.Cursor = GetBrushCursor();
        }

        private Cursor GetBrushCursor()
        {
            // On a cache hit no new cursor is built.
            if (_dic.ContainsKey(EraserRadius))
                return _dic[EraserRadius];

            // The centre sits at (r+1, r+1) inside a (2r+2)-square box, leaving room for the
            // 2-unit stroke, e.g. radius 10 gives a 22×22 box centred at (11, 11).
            EllipseGeometry ellipseGeo = new EllipseGeometry(new Point(EraserRadius + 1, EraserRadius + 1), (double)EraserRadius, (double)EraserRadius);
            Path ellipseShape = new Path();
            ellipseShape.Data = ellipseGeo;
            ellipseShape.Width = EraserRadius * 2 + 2;
            ellipseShape.Height = EraserRadius * 2 + 2;
            ellipseShape.StrokeThickness = 2;
            ellipseShape.Stroke = new SolidColorBrush(Colors.White);
            // The hotspot at (r+1, r+1) puts the ring's centre under the pointer.
            Cursor cursor = CursorHelper.CreateCursor(ellipseShape, EraserRadius + 1, EraserRadius + 1, true);
            _dic.Add(EraserRadius, cursor);
            
            return cursor;
        }
    }
}
