/*
 * Tracks mouse drag offsets for the mask editor's 3D rotate or move mode and does not change any
 * shape itself. Mouse down records the start point. Each move with the left button held stores the
 * offset since the last point in DX and DY, then advances the last point. Mouse up stores the
 * final offset and releases capture. Property3DDrawTools reads DX and DY to turn them into
 * rotation or position changes. IsRotateOrTrans picks which of the two resource cursors is shown.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Braveren.AppFramework.WPF;

using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class MaskDrawToolRotatePointer : DrawToolBase
    {
        Cursor _RotateCursor = null;
        Cursor _TransCursor = null;
        public MaskDrawToolRotatePointer()
        {

            // Each tool instance loads both cursors once from .cur resources in the component
            // assembly.
            Uri uri = new Uri("pack://application:,,,/X_MovieEditorComponents;component/MaskEditor/3DProperty/RotateCursor.cur", UriKind.Absolute);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
            _RotateCursor = new Cursor(info.Stream);

            uri = new Uri("pack://application:,,,/X_MovieEditorComponents;component/MaskEditor/3DProperty/MoveCursor.cur", UriKind.Absolute);
            info = Application.GetResourceStream(uri);
            _TransCursor = new Cursor(info.Stream);            
        }

        Point _lastPoint = new Point(0, 0);
      
        public bool IsRotateOrTrans { get; set; }   //旋转(true)或移动(false)

        /// <summary>
        /// 当鼠标在图纸上按下时发生
        /// </summary>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            if (DrawCanvas == null) return;
            if (e.ChangedButton != MouseButton.Left) return;

            Point point = Mouse.GetPosition(DrawCanvas);

            _lastPoint = point;
        }

        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;

            // The cursor is updated on every move, even with no button pressed, so a mode switch
            // shows as soon as the pointer moves.
            canvas.Cursor = IsRotateOrTrans ?  _RotateCursor  : _TransCursor;

            if (e.LeftButton != MouseButtonState.Pressed) return;
            
            Point point = Mouse.GetPosition(DrawCanvas);
            // The offsets are per event, not measured from mouse down. For example, moving from
            // (100,50) to (103,48) gives DX 3 and DY -2, and the next move is measured from
            // (103,48).
            this.DX = point.X - _lastPoint.X;
            this.DY = point.Y - _lastPoint.Y;

            _lastPoint = point;
        }

        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // Recomputes the offset from the last recorded point. It is zero when the pointer has
            // not moved since the last move event.
            Point point = Mouse.GetPosition(DrawCanvas);
            this.DX = point.X - _lastPoint.X;
            this.DY = point.Y - _lastPoint.Y;

            DrawCanvas.ReleaseMouseCapture();
        }

        public double DX = 0;
        public double DY = 0;

        /// <summary>
        /// //指定该工具的鼠标样式 如铅笔状
        /// </summary>
        /// <param name="DrawCanvas"></param>
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            // Always shows the rotate cursor, whatever IsRotateOrTrans is. The move cursor appears
            // only through OnMouseMove.
            DrawCanvas.Cursor = _RotateCursor;
        }

    }

}
