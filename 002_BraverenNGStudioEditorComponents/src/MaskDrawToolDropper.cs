/*
 * Drives a dropper-style mask tool on a mask drawing canvas. A left press inside the drawable area
 * either edits the selected, unfinished MaskGraphDropper or creates, selects and captures the
 * mouse for a new one, with Ctrl and Shift choosing between adding and removing points.
 * OnMouseDown records in _isEffectivePoint whether the press was accepted, and OnMouseUp pushes
 * the dropper to its property only when it was. SetCursor repeats the same area test and modifier
 * priority, so the cursor shape matches what a click would do.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// 吸管工具
    /// </summary>
    class MaskDrawToolDropper : DrawToolBase
    {
        /// <summary>
        /// Passed unchanged to every AddPoint and RemovePoint call and to the constructor of each
        /// new dropper, so changing it affects points added afterwards.
        /// </summary>
        public int DropTolerance = 10;
        //cursor
        Cursor _dropNormalCur;
        Cursor _dropAddCur;
        Cursor _dropSubCur;
        
        /// <summary>
        /// Shared between OnMouseDown and OnMouseUp: it is reset at the start of every press and
        /// set only after the hit test passes.
        /// </summary>
        bool _isEffectivePoint = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public MaskDrawToolDropper()
        {
            // Each cursor file is read from the assembly's resources through a pack URI once,
            // here, and the three Cursor objects are reused on every SetCursor call.
            Uri u = new Uri(@"pack://application:,,,/X_MovieEditorComponents;component/MaskEditor/Shape/DrawingCanvas/MagicWandNormal.cur", UriKind.Absolute);
            System.Windows.Resources.StreamResourceInfo sri = Application.GetResourceStream(u);
            _dropNormalCur = new Cursor(sri.Stream);

            u = new Uri(@"pack://application:,,,/X_MovieEditorComponents;component/MaskEditor/Shape/DrawingCanvas/MagicWandAdd.cur", UriKind.Absolute);
            sri = Application.GetResourceStream(u);
            _dropAddCur = new Cursor(sri.Stream);

            u = new Uri(@"pack://application:,,,/X_MovieEditorComponents;component/MaskEditor/Shape/DrawingCanvas/MagicWandSub.cur", UriKind.Absolute);
            sri = Application.GetResourceStream(u);
            _dropSubCur = new Cursor(sri.Stream);
        }

        #region DrawToolBase
        /// <summary>
        /// OnMouseDown
        /// </summary>
        /// <param name="DrawCanvas"></param>
        /// <param name="e"></param>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // Cleared before the early returns, so a null canvas, a non-left button or a miss
            // leaves it false and the following mouse up commits nothing.
            _isEffectivePoint = false;
            if (DrawCanvas == null)
            {
                return;
            }
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            MaskDrawingCanvas currentCanvas = DrawCanvas as MaskDrawingCanvas;
            Point mousePoint = Mouse.GetPosition(currentCanvas);

            bool acceptDropPoint = true;

            MaskPreviewView maskView = currentCanvas.PreviewView as MaskPreviewView;
            // When the mask object has content and object preview is on, the press must fall in
            // the object rectangle; otherwise it must fall in the preview rectangle.
            if (maskView != null && maskView.MaskModel.IsMaskObjectSetContent && maskView.MaskModel.IsObjectPreviewEnable)
            {
                acceptDropPoint = currentCanvas.MouseInMaskObjectRect(mousePoint);
            }
            else
            {
                acceptDropPoint = currentCanvas.MouseInMaskPreviewRect(mousePoint);
            }
            if (!acceptDropPoint)
            {
                return;
            }

            _isEffectivePoint = true;

            // An incomplete dropper that is already selected absorbs the click. The branch returns
            // after the redraw, so no new graph is created in that case.
            GraphBase currentGraph = currentCanvas.GetSelectGraph();
            if (currentGraph is MaskGraphDropper)
            {
                MaskGraphDropper graphDropper = currentGraph as MaskGraphDropper;
                if (!graphDropper.IsCompleteGraph)
                {
                    // Ctrl is tested before Shift, so holding both adds a point with the false
                    // flag rather than removing one.
                    if (_isCtrlKeyDown)
                    {
                        graphDropper.AddPoint(mousePoint, false, DropTolerance);
                    }
                    else if(_isShiftKeyDown)
                    {
                        graphDropper.RemovePoint(mousePoint, DropTolerance);
                    }
                    else
                    {
                        graphDropper.AddPoint(mousePoint, true, DropTolerance);
                    }
                    currentCanvas.OnRefreshDrawing();
                    return;
                }
            }

            // Reached when no dropper is selected or the selected one is complete. A Shift press
            // creates nothing here, while a plain or Ctrl press starts a new dropper whose first
            // point uses the true flag.
            if (!_isShiftKeyDown)
            {
                IOperatorPropertyHelper opHelper = PublicInterface.Get<IOperatorPropertyHelper>();
                IOperatorProperty propOP = opHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Dropper);
                propOP = currentCanvas.AsyncSubPropName(propOP, false);

                // Built from the canvas effect position and duration, two zero arguments, an empty
                // byte array and the current tolerance.
                MaskGraphDropper graphDropper = new MaskGraphDropper(currentCanvas, propOP, currentCanvas.EffectPosition, currentCanvas.EffectDuraiont, 0, 0, new byte[0], DropTolerance);
                graphDropper.AddPoint(mousePoint, true, DropTolerance);
                currentCanvas.AddGraph(graphDropper);
                // AddGraph appends, so index GraphCount - 1 is the dropper just added; for
                // example, with three graphs before the add, index 3 is selected.
                currentCanvas.SelectGraph(currentCanvas.GraphCount - 1);
                // Capture lets the matching mouse up reach this tool even if the pointer leaves
                // the canvas; OnMouseUp releases it.
                currentCanvas.CaptureMouse();
                currentCanvas.SyncGraphCombination();
            }
        }

        /// <summary>
        /// OnMouseMove
        /// </summary>
        /// <param name="DrawCanvas"></param>
        /// <param name="e"></param>
        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, MouseEventArgs e)
        {
            MaskDrawingCanvas currentCanvas = DrawCanvas as MaskDrawingCanvas;

            // Hover highlighting runs only while Shift is held and a dropper is selected,
            // previewing what a Shift press would remove.
            if (_isShiftKeyDown)
            {
                Point mousePoint = Mouse.GetPosition(currentCanvas);
                GraphBase currentGraph = currentCanvas.GetSelectGraph();
                if (currentGraph is MaskGraphDropper)
                {
                    MaskGraphDropper graphDropper = currentGraph as MaskGraphDropper;
                    graphDropper.HighLightDrop(mousePoint, _isShiftKeyDown);
                }

            }

        }

        /// <summary>
        /// OnMouseUp
        /// </summary>
        /// <param name="DrawCanvas"></param>
        /// <param name="e"></param>
        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e)
        {
            // Released on every mouse up, whether or not this tool captured the mouse on the
            // press.
            DrawCanvas.ReleaseMouseCapture();
            MaskDrawingCanvas currentCanvas = DrawCanvas as MaskDrawingCanvas;

            GraphBase currentGraph = currentCanvas.GetSelectGraph();
            // Only a press that passed the area test is written back, so a rejected or non-left
            // press leaves the property untouched.
            if (currentGraph != null && currentGraph is MaskGraphDropper && _isEffectivePoint)
            {
                (currentGraph as MaskGraphDropper).AsynToProperty();
            }
        }

        public bool IsEffectivePoint
        {
            get
            {
                return _isEffectivePoint;
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// setCursor
        /// </summary>
        /// <param name="DrawCanvas"></param>
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {
            MaskDrawingCanvas currentCanvas = DrawCanvas as MaskDrawingCanvas;

            MaskPreviewView maskView = currentCanvas.PreviewView as MaskPreviewView;

            Point mousePoint = Mouse.GetPosition(currentCanvas);
            bool mouseInDrawableRect = true;
            if (maskView != null && maskView.MaskModel.IsMaskObjectSetContent && maskView.MaskModel.IsObjectPreviewEnable)
            {
                mouseInDrawableRect = currentCanvas.MouseInMaskObjectRect(mousePoint);
            }
            else
            {
                mouseInDrawableRect = currentCanvas.MouseInMaskPreviewRect(mousePoint);
            }

            if (mouseInDrawableRect)
            {
                // Same priority as OnMouseDown: Ctrl shows the add cursor even when Shift is also
                // held.
                if (_isCtrlKeyDown) //Add color
                {
                    DrawCanvas.Cursor = _dropAddCur;
                }
                else if (_isShiftKeyDown) //Remove color
                {
                    DrawCanvas.Cursor = _dropSubCur;
                }
                else
                {
                    DrawCanvas.Cursor = _dropNormalCur;
                }
            }
            else
            {
                // Outside the drawable area the arrow cursor signals that a press would be
                // ignored.
                DrawCanvas.Cursor = Cursors.Arrow;
            }


        }


        /// <summary>
        /// Queries the live keyboard state on each read rather than the event arguments, so the
        /// result reflects the keys held at the moment of the call.
        /// </summary>
        bool _isCtrlKeyDown
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        bool _isShiftKeyDown
        {
            get
            {
                return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            }
        }
        #endregion


    }
}
