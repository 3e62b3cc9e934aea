using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;


namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// 笔刷形Graph
    /// </summary>
    class VectorColorGraphBrush : VectorColorGraphBase
    {
        /// <summary>
        /// 区域周围边框
        /// </summary>
        public byte[] AreaBorder;
        /// <summary>
        /// 笔刷mask
        /// </summary>
        public byte[] VectorColorBrushMask;
        /// <summary>
        /// 点集
        /// </summary>
        public List<Point> PointList 
        {
            get
            {
                return _pointList;
            }
        }
            /// <summary>
        /// 被擦成全透区域
        /// </summary>
        public int[] IsAllErased = new int[1] ;

        public double BrushRadius
        {
            get
            {
                return _brushRadius;
            }
            set
            {
                if (_brushRadius != value)
                {
                    _brushRadius = value;
                }
            }
        }

        private double _brushRadius = 10;
        private List<Point> _pointList = new List<Point>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="parent"></param>
        public VectorColorGraphBrush(DrawingCanvasBase parent)
            : base(parent)
        {

        }

        /// <summary>
        /// 画图
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Draw(System.Windows.Media.DrawingContext drawingContext)
        {
            DrawBrush(drawingContext);
        }

        /// <summary>
        /// 画图
        /// </summary>
        /// <param name="drawingContext"></param>
        private void DrawBrush(System.Windows.Media.DrawingContext drawingContext)
        {
            VectorColorDrawingCanvas theParent = ParentDrawingCanvas as VectorColorDrawingCanvas;

            if (theParent == null)
            {
                return;
            }

            // AreaBorder is treated as raw Bgra32 pixels for the whole canvas, so it must hold at
            // least ActualWidth × ActualHeight × 4 bytes. The stride is 4 bytes per pixel, so a
            // 100-pixel-wide canvas has a stride of 400.
            if (AreaBorder != null)
            {
                int Width = (int)ParentDrawingCanvas.ActualWidth;
                int Height = (int)ParentDrawingCanvas.ActualHeight;
                int stride = Width * 4;
                System.Windows.Media.Imaging.BitmapSource BitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
                    Width,
                    Height,
                    96,
                    96,
                    System.Windows.Media.PixelFormats.Bgra32,
                    null,
                    AreaBorder,
                    stride);

                drawingContext.DrawImage(BitmapSource, new Rect(0, 0, ParentDrawingCanvas.ActualWidth, ParentDrawingCanvas.ActualHeight));
            }


        }

 

        /// <summary>
        /// 加点
        /// </summary>
        /// <param name="point"></param>
        public void AddPoint(Point point)
        {
            _pointList.Add(point);
        }

     
    
        #region Inherit
        /// <summary>
        /// The brush graph has no handles and never reports containing a point, so hit tests always
        /// return NotHit and it cannot be dragged or resized.
        /// </summary>
        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            return null;
        }

        /// <summary>
        /// Returns whether or not "point" intersects this draggable graph object or one of its handles.
        /// </summary>
        /// <param name="point">Coordinates of the point being tested</param>
        /// <returns>true if "point" intersects this draggable graph object or one of its handles, 
        /// otherwise false</returns>
        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            BraverenDrawHitResultStruct hitResult = new BraverenDrawHitResultStruct();

            // First check for a hit on the handles.
            for (int i = 1; i <= this.HandleCount; i++)
            {
                if (this.GetHandleRectangle(i).Contains(point))
                {
                    hitResult.Result = HitResult.Handle;
                    hitResult.HitHandleNumber = i;
                    return hitResult;
                }
            }

            // Next check if point hit the object itself.
            if (this.Contains(point))
            {
                hitResult.Result = HitResult.Shape;
                return hitResult;
            }

            // No hit, so return the default hit result structure.
            hitResult.Result = HitResult.Nothing;
            return hitResult;
        }

        public override bool Contains(Point point)
        {
            return false;
        }

        /// <summary>
        /// Returns the appropriate cursor for the handle 
        /// under consideration.
        /// </summary>
        /// <param name="handleNumber">Handle number</param>
        /// <returns></returns>
        public override Cursor GetHandleCursor(int handleNumber)
        {
            return null;
        }

        /// <summary>
        /// Returns the position of the specified handle.
        /// </summary>
        /// <param name="handleNumber">Handle number</param>
        /// <returns></returns>
        public override Point GetHandle(int handleNumber)
        {
            return new Point(0, 0);
        }


        /// <summary>
        /// Returns the number of handles.  
        /// This property supports AutomationPeer infrastructure 
        /// and is not intended to be used directly from your code.
        /// </summary>
        public override int HandleCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Moves the graph object by the specified offset.
        /// </summary>
        /// <param name="deltaX">Offset along x axis</param>
        /// <param name="deltaY">Offset along y axis</param>
        public override void Move(double deltaX, double deltaY)
        {
        }

        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            VectorColorDrawingCanvas theParent = ParentDrawingCanvas as VectorColorDrawingCanvas;
            // The vector color area is refreshed before redrawing so that it matches the new
            // canvas size.
            theParent.RefreshVectorColorArea();
            RefreshDrawing();
        }
        #endregion
    }
}
