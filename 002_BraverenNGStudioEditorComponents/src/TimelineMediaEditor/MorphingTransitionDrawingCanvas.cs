/*
 * Lets the user drag the handles of a multi-line shape and delete inner handles from a right-click
 * menu. After each left mouse-up or deletion, the handle positions go to the model as fractions of
 * the canvas size. A right-click stores a point index, which DeletePointCommandExec later removes.
 */
using System.Windows;
using Braveren.NGStudio.EditorComponents.Util.DrawCanvas;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
	public class MorphingTransitionDrawingCanvas : DrawingCanvas
	{
		public ModelCommand DeletePointCommand { get; set; }

		public MorphingTransitionDrawingCanvas()
		{
			DeletePointCommand = new ModelCommand(DeletePointCommandExec, null);
			Loaded += OnLoaded;
		}

		protected override void DrawingCanvas_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (tools[(int)Tool] == null)
				return;

			if (e.ChangedButton == MouseButton.Left)
			{
				tools[(int)Tool].OnMouseUp(this, e);

				NotifyPropertyValueChange();
			}
			else if (e.ChangedButton == MouseButton.Right)
			{
				var index = GraphicsObject.MakeHitTest(e.GetPosition(this));
				// The loop in NotifyPropertyValueChange reads handles as 1..HandleCount. This
				// check therefore skips the first and last handle and only offers deletion when
				// more than five exist. For example, with 6 handles, a hit on handle 3 stores
				// point index 2.
				if (index > 1 && index < GraphicsObject.HandleCount && GraphicsObject.HandleCount > 5)
				{
					m_deletePointIndex = index - 1;

					ContextMenu.IsOpen = true;
				}
			}

			e.Handled = true;
		}
		private void NotifyPropertyValueChange()
		{
			var mtModel = DataContext as IMorphingTransitionEditorModel;
			if (mtModel != null
					&& GraphicsObject != null)
			{
				List<Point> pointList = new List<Point>();
				if (GraphicsObject is GraphicsMultiLine)
				{
					for (int i = 1; i <= GraphicsObject.HandleCount; i++)
					{
						// Dividing by Width and Height stores each handle as a fraction of the
						// canvas. For example, (120, 45) on a 240×90 canvas becomes (0.5, 0.5).
						pointList.Add(new Point(GraphicsObject.GetHandle(i).X / Width,GraphicsObject.GetHandle(i).Y / Height));
					}
					// Name is passed so the model can tell which canvas the list came from.
					mtModel.OnAdjustPointListChanged(pointList, Name);
				}
			}
		}

		private int m_deletePointIndex;

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The menu is rebuilt each time Loaded fires, and FindResource throws if either
			// resource key is not found.
			ContextMenu = new ContextMenu();
			ContextMenu.Style = (Style)FindResource("Skin02_ContextMenu_Style");

			MenuItem deletePointMenuItem = new MenuItem();
			deletePointMenuItem.Header = FindResource("MorphingTransitionEditorControl.DeletePoint");
			deletePointMenuItem.Command = DeletePointCommand;
			ContextMenu.Items.Add(deletePointMenuItem);
		}
		public void DeletePointCommandExec(object parameter)
		{
			// The index was stored when the menu opened, so it is checked against the current
			// point count before removal.
			if (m_deletePointIndex > 0
					&& GraphicsObject is GraphicsMultiLine)
			{
				GraphicsMultiLine line = GraphicsObject as GraphicsMultiLine;
				if (m_deletePointIndex < line.PointList.Count)
				{
					line.PointList.RemoveAt(m_deletePointIndex);

					NotifyPropertyValueChange();
				}
			}
		}
	}
}
