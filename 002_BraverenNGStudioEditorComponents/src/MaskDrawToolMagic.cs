/*
 * Implements a drawing tool for the canvas that overrides every mouse handler and the cursor
 * setter with empty bodies, so while it is active, mouse input makes no change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskDrawToolMagic : DrawToolBase
    {
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // do nothing
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            // do nothing
        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // do nothing
        }

        /// <summary>
        /// Neither sets a cursor nor calls the base method, so the canvas keeps whatever cursor it
        /// already shows.
        /// </summary>
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            // do nothing
        }
    }
}
