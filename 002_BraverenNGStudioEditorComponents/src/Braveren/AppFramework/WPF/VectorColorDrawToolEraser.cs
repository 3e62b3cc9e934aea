/*
 * Eraser-style draw tool that feeds mouse positions into the selected brush graph of a vector
 * color canvas and shows a round cursor sized by BrushRadius. A left-button press or a move with
 * the left button held appends the point while the graph's list holds at most one point. After
 * that it slides the last two entries, so the list keeps only the previous and current positions.
 * Releasing the button only releases mouse capture. Cursors are built once per radius and cached.
 */
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;



namespace Braveren.AppFramework.WPF
{
    class VectorColorDrawToolEraser : DrawToolBase
    {


        #region Sequeue
        /// <summary>
        /// Cursors keyed by radius; once a radius has a cursor, the cached one is returned for
        /// every later request with that radius.
        /// </summary>
        System.Collections.Generic.Dictionary<int, System.Windows.Input.Cursor> _dic = new Dictionary<int, System.Windows.Input.Cursor>();
        /// <summary>
        /// Copied into the brush graph on each left press and used as the cursor cache key.
        /// </summary>
        public int BrushRadius = 10;
        #endregion 
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null)
            {
                return;
            }

            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            VectorColorDrawingCanvas theDrawCanvas = DrawCanvas as VectorColorDrawingCanvas;
            Point mousePosition = Mouse.GetPosition(theDrawCanvas);
            GraphBase theGraph = theDrawCanvas.GetSelectGraph();



            if (theGraph != null && theGraph is VectorColorGraphBrush)
            {
                VectorColorGraphBrush theBrushGraph = theGraph as VectorColorGraphBrush;

                // Shift instead of grow: with [A, B] and a new point C the list becomes [B, C].
                if (theBrushGraph.PointList.Count > 1)
                {
                    theBrushGraph.PointList[theBrushGraph.PointList.Count - 2] = theBrushGraph.PointList[theBrushGraph.PointList.Count - 1];
                    theBrushGraph.PointList[theBrushGraph.PointList.Count - 1] = mousePosition;
                }

                else
                {
                    theBrushGraph.AddPoint(mousePosition);
                }

                // The radius is pushed only on press, so a change made mid-drag takes effect on
                // the next press.
                theBrushGraph.BrushRadius = BrushRadius;
             
                

               

            }
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            VectorColorDrawingCanvas theDrawCanvas = DrawCanvas as VectorColorDrawingCanvas;
            Point mousePosition = Mouse.GetPosition(DrawCanvas);
            GraphBase theGraph = theDrawCanvas.GetSelectGraph();

            // Moves without the left button held change nothing.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (theGraph != null && theGraph is VectorColorGraphBrush)
                {
                    VectorColorGraphBrush theBrushGraph = theGraph as VectorColorGraphBrush;

                    if (theBrushGraph.PointList.Count > 1)
                    {
                        theBrushGraph.PointList[theBrushGraph.PointList.Count - 2] = theBrushGraph.PointList[theBrushGraph.PointList.Count - 1];
                        theBrushGraph.PointList[theBrushGraph.PointList.Count - 1] = mousePosition;
                    }

                    else
                    {
                        theBrushGraph.AddPoint(mousePosition);
                    }

               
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

        /// <summary>
        /// 生成brush的光标
        /// </summary>
        /// <returns></returns>
        private Cursor GetBrushCursor()
        {
            
            if (_dic.ContainsKey(this.BrushRadius))
            {
                return _dic[this.BrushRadius];
            }
            else
            {
                // Centre at (r+1, r+1) inside a (2r+2)-square box: for r = 10 the circle is
                // centred at (11, 11) in a 22×22 path, so the 2-pixel stroke, half outside the
                // radius, stays inside the box.
                EllipseGeometry ellipse = new EllipseGeometry(new Point(this.BrushRadius + 1, this.BrushRadius + 1), this.BrushRadius, this.BrushRadius);
                Path path = new Path();
                path.Data = ellipse;
                path.Width = this.BrushRadius * 2 + 2;
                path.Height = this.BrushRadius * 2 + 2;
                path.Fill = new SolidColorBrush(Colors.Transparent);
                path.StrokeThickness = 2;
                path.Stroke = new SolidColorBrush(Colors.White);

                // Hotspot at the circle centre, so the pointer sits in the middle of the brush
                // outline.
                Cursor tmpcursor = CursorHelper.CreateCursor(path, this.BrushRadius + 1, this.BrushRadius + 1, true);
                _dic.Add(this.BrushRadius,tmpcursor);
                return tmpcursor;
            }

        }


    }
}
