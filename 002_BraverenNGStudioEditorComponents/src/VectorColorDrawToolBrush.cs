/*
 * Paints with a round brush on a vector-color canvas. A left press adds and selects a brush shape
 * if the canvas has none; otherwise it moves the selected brush shape's points, and dragging keeps
 * moving them until mouse-up releases the capture. The tool only appends points while a shape has
 * fewer than two; after that it slides the previous and current mouse positions forward. The
 * cursor is a white ring sized by BrushRadius, built once per radius and cached.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Shapes;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class VectorColorDrawToolBrush : DrawToolBase
    {
		Dictionary<int, Cursor> _dic = new Dictionary<int, Cursor>();

		//画笔半径
		public int BrushRadius = 10;

		#region Override
		public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
		{
			if (DrawCanvas == null)
			{
				return;
			}
			if (e.ChangedButton != MouseButton.Left)
				return;
			var vectorColorCanvas = DrawCanvas as VectorColorDrawingCanvas;
			Point mousedownPoint = Mouse.GetPosition(vectorColorCanvas);
            if (!vectorColorCanvas.IsCanvasContainBrushGraph())
            {
                VectorColorGraphBrush brushGraph = new VectorColorGraphBrush(vectorColorCanvas);
                brushGraph.BrushRadius = BrushRadius;
                brushGraph.AddPoint(mousedownPoint);
                vectorColorCanvas.AddGraph(brushGraph);

                // The new shape is the last one added, so GraphCount - 1 selects it. Only this
                // branch captures the mouse.
                vectorColorCanvas.SelectGraph(vectorColorCanvas.GraphCount - 1);
                
                vectorColorCanvas.CaptureMouse();
            }
            else
            {
                GraphBase graph = vectorColorCanvas.GetSelectGraph();
                if (graph != null && graph is VectorColorGraphBrush)
                {
                    VectorColorGraphBrush graphBursh = graph as VectorColorGraphBrush;
                    if (graphBursh.PointList.Count > 1)
                    {
                        // Shifts the two-point window forward: with points [A, B] and a press at
                        // C, the list becomes [B, C].
                        graphBursh.PointList[graphBursh.PointList.Count - 2] = graphBursh.PointList[graphBursh.PointList.Count - 1];
                        graphBursh.PointList[graphBursh.PointList.Count - 1] = mousedownPoint;
                    }
                    else
                    {
                        graphBursh.AddPoint(mousedownPoint);
                    }
                    // Copies the tool's current radius, so a radius change applies on the next
                    // press.
                    graphBursh.BrushRadius = BrushRadius;
                }
            }
		}

		public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
		{
			var vectorColorCanvas = DrawCanvas as VectorColorDrawingCanvas;
			Point position = Mouse.GetPosition(DrawCanvas);
            GraphBase graph = vectorColorCanvas.GetSelectGraph();

			if (e.LeftButton == MouseButtonState.Pressed && graph != null && graph is VectorColorGraphBrush)
			{
                VectorColorGraphBrush graphBrush = graph as VectorColorGraphBrush;
				if (graphBrush.PointList.Count > 1)
				{
					// Same sliding step as on mouse-down, repeated for each move while the left
					// button is held.
					graphBrush.PointList[graphBrush.PointList.Count - 2] = graphBrush.PointList[graphBrush.PointList.Count - 1];
					graphBrush.PointList[graphBrush.PointList.Count - 1] = position;
				}
				else
				{
					graphBrush.AddPoint(position);
				}
			}

		}

		public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
		{
			DrawCanvas.ReleaseMouseCapture();
		}

		public override void SetCursor(DrawingCanvasBase DrawCanvas)
		{
			DrawCanvas.Cursor = GetBrushCursor();
		}
		#endregion




		/// <summary>
		/// 创建画笔Cursor
		/// </summary>
		/// <returns>画笔Cursor</returns>
		private Cursor GetBrushCursor()
		{
			// Cursors are cached by radius in _dic, so each radius builds its cursor once.
			if (_dic.ContainsKey(BrushRadius))
			{
				return _dic[BrushRadius];
			}

			// The circle is centred at (r + 1, r + 1) in a path 2r + 2 wide and high, so its
			// 2-pixel stroke fits inside. With r = 10, that is centre (11, 11) in a 22×22 path.
			var dot = new System.Windows.Media.EllipseGeometry(new Point(BrushRadius + 1, BrushRadius + 1), BrushRadius, BrushRadius);
			Path path = new Path();
			path.Data = dot;
			path.Width = BrushRadius * 2 + 2;
			path.Height = BrushRadius * 2 + 2;
			path.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
			path.StrokeThickness = 2;
			path.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

			// The hot spot is the circle's centre, so the brush point sits in the middle of the
			// cursor.
			Cursor cursor = CursorHelper.CreateCursor(path, BrushRadius + 1, BrushRadius + 1, true);
			_dic.Add(BrushRadius, cursor);
			return cursor;
		}
	}
}
