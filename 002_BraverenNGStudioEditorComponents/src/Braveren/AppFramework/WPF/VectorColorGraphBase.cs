/*
 * Abstract graph base that keeps the drawing canvas passed to its constructor and exposes it
 * read-only to subclasses such as the brush graph.
 */
using System.Windows;



namespace Braveren.AppFramework.WPF
{
    abstract class VectorColorGraphBase : GraphBase
    {
   
        public VectorColorGraphBase(DrawingCanvasBase parent)
        {
            _parentDrawingCanvas = parent;
        }

        public DrawingCanvasBase ParentDrawingCanvas
        {
            get
            {
                return _parentDrawingCanvas;
            }
        }

        



        private DrawingCanvasBase _parentDrawingCanvas;
    }
}
