/*
 * A mask drawing tool whose three mouse handlers are empty, so pressing, dragging or releasing
 * draws nothing; its only visible effect is the standard arrow cursor on the canvas.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolImport : DrawToolBase
    {
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {

        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {

        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {

        }

        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            DrawCanvas.Cursor = Cursors.Arrow;
        }
    }
}
