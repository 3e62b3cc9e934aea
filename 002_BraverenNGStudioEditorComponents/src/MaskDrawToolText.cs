/*
 * Text mask tool that ignores pointer input and leaves the cursor unchanged. Text shapes are made
 * only through CreateText. It fetches the text operator property and passes it through
 * AsyncSubPropName with false. It then builds a MaskGraphText at the canvas's effect position and
 * duration, appends it and selects it.
 */
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// All four pointer and cursor overrides are empty, so selecting this tool does nothing until
    /// CreateText is called.
    /// </summary>
    class MaskDrawToolText : DrawToolBase
    {
        /// <summary>
        /// 鼠标按下事件
        /// </summary>
        public override void OnMouseDown(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        public override void OnMouseMove(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// 鼠标按键弹起事件
        /// </summary>
        public override void OnMouseUp(DrawingCanvasBase DrawCanvas, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// 设置鼠标指针样式
        /// </summary>
        public override void SetCursor(DrawingCanvasBase DrawCanvas)
        {

        }

        /// <summary>
        /// 创建文字图形
        /// </summary>
        public void CreateText(DrawingCanvasBase DrawCanvas)
        {
            // A null canvas returns before any shape is created.
            if (DrawCanvas == null)
                return;

            MaskDrawingCanvas drawCanvas = DrawCanvas as MaskDrawingCanvas;
            IOperatorPropertyHelper propHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            IOperatorProperty textProperty = propHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Text);
            textProperty = drawCanvas.AsyncSubPropName(textProperty, false);

            MaskGraphText graph = new MaskGraphText(drawCanvas, textProperty, drawCanvas.EffectPosition, drawCanvas.EffectDuraiont, true);
            drawCanvas.AddGraph(graph);
            // The new text graph is last in the list, so GraphCount - 1 selects it.
            drawCanvas.SelectGraph(drawCanvas.GraphCount - 1);
        }
    }
}
