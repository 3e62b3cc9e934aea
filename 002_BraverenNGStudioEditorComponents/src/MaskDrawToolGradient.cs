/*
 * Draws a gradient mask shape on a mask canvas by dragging the mouse. A left press creates a
 * gradient graph from the gradient operator property, with its start and end at the click point.
 * It then adds the graph to the canvas, selects it as the last graph and captures the mouse. While
 * the left button is held, moves drag the end point of the selected gradient graph. Mouse up
 * releases capture and finishes that graph.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
internal class MaskDrawToolGradient : Braveren.AppFramework.WPF.DrawToolBase
{
	public override void OnMouseDown ( DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e )
	{
		if ( DrawCanvas == null) return;
		if (e.ChangedButton != MouseButton.Left ) return;

		MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
		Point point = Mouse.GetPosition( canvas );

        IOperatorPropertyHelper helper = PublicInterface.Get<IOperatorPropertyHelper>();
        IOperatorProperty prop = helper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_Gradient);

        prop = canvas.AsyncSubPropName(prop, false);

        MaskGraphGradient graph = new MaskGraphGradient(canvas, prop, canvas.EffectPosition, canvas.EffectDuraiont);
		graph.StartPt = point;
		graph.EndPt = point;

		graph.RefreshDrawing();
		canvas.AddGraph(graph);
		// Selects the graph just added, which is last in the list. The move and up handlers find
		// it again through GetSelectGraph.
		canvas.SelectGraph(canvas.GraphCount-1);
		canvas.CaptureMouse();
	}

	public override void OnMouseMove ( DrawingCanvasBase DrawCanvas, MouseEventArgs e )
	{
		MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
		Point point = Mouse.GetPosition( DrawCanvas );

		GraphBase graph = canvas.GetSelectGraph();
		// Only a selected gradient graph is moved. Any other kind of selected graph is ignored.
		if( e.LeftButton == MouseButtonState.Pressed && graph != null && graph is MaskGraphGradient)
		{
			MaskGraphGradient polyGraph = graph as MaskGraphGradient;

			if(IsShiftKeyDown())
			{
				Point startPt = polyGraph.StartPt;
				double r = System.Math.Atan2(point.Y - startPt.Y, point.X - startPt.X);
				double angle = r * (180.0 / System.Math.PI);
				// With Shift held, the end point snaps to a vertical or horizontal line through
				// the start. Angles strictly between 45 and 135 degrees, or between -135 and -45,
				// keep the start's X. For example, a drag of (10, 30) gives about 71.6 degrees and
				// a vertical line. Exactly 45 degrees falls to horizontal.
				if( (angle > 45 && angle < 135) || (angle > -135 && angle < -45) )
				{
					polyGraph.EndPt = new Point(startPt.X, point.Y);
				}
				else
				{
					polyGraph.EndPt = new Point(point.X, startPt.Y);
				}
			}
			else
			{
				polyGraph.EndPt = point;
			}
			polyGraph.RefreshDrawing();
		}
	}

	public override void OnMouseUp ( DrawingCanvasBase DrawCanvas, MouseButtonEventArgs e )
	{
		DrawCanvas.ReleaseMouseCapture();
		MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
		GraphBase graph = canvas.GetSelectGraph();
		// Only a gradient graph receives DrawEnd. Capture is released in every case.
		if( graph != null && graph is MaskGraphGradient )
		{
			MaskGraphGradient polyGraph = graph as MaskGraphGradient;
			polyGraph.DrawEnd();
		}
	}

	public override void SetCursor ( DrawingCanvasBase DrawCanvas )
	{
		DrawCanvas.Cursor = Cursors.Arrow;
	}

	private bool IsShiftKeyDown()
	{
		return Keyboard.IsKeyDown( Key.LeftShift ) || Keyboard.IsKeyDown( Key.RightShift );
	}
}

}
