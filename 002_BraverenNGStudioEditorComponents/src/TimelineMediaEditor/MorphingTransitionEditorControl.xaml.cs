/*
 * Shows start-frame and end-frame canvases whose editable multi-line shapes mirror the model's
 * adjust point lists, and turns timeline drag events into transition updates. The model keeps
 * points as fractions of the frame size. resizeAdjustPointCanvas sizes each canvas to its frame,
 * and resetAdjustPointCanvas then scales the fractions back to pixels, so the two always run in
 * that order. For duration drags, the model's duration and TlCT are read once per gesture into
 * shared fields and reused while SimulateOn stays true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util.DrawCanvas;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
	/// <summary>
	/// Interaction logic for MorphingTransitionEditorControl.xaml
	/// </summary>
	public partial class MorphingTransitionEditorControl : UserControl
	{
		public MorphingTransitionEditorControl()
		{
			InitializeComponent();

			Loaded += OnLoaded;

			// These handlers read DataContext on each event and return early while it is not a
			// MorphingTransitionEditorModel.
			TimelinePanel.DurationChangedEvent += TimelinePanelDurationChanged;
			TimelinePanel.StartAndDurationChangedEvent += TimelinePanelOnStartAndDurationChanged;
		}

		public static readonly DependencyProperty ViewProperty =
			DependencyProperty.Register("View", typeof(IView), typeof(MorphingTransitionEditorControl), new FrameworkPropertyMetadata(null));

		public IView View
		{
			get { return (IView)GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}

		public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of the adjust point lists rebuilds the canvases; other model
			// properties are ignored.
			if (e.PropertyName == "AdjustPointList")
			{
				resetAdjustPointCanvas();
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			resizeAdjustPointCanvas();
			resetAdjustPointCanvas();
		}

		private void resetAdjustPointCanvas()
		{
			// model is dereferenced without a check, so DataContext must be a
			// MorphingTransitionEditorModel here. Both canvases are cleared first, so a null list
			// leaves that canvas empty.
			MorphingTransitionEditorModel model = DataContext as MorphingTransitionEditorModel;
			startFrameAdjustPointCanvas.Clear();
			endFrameAdjustPointCanvas.Clear();
			if (model.StartFrameAdjustPointList != null)
			{
				startFrameAdjustPointCanvas.Tool = ShapeToolType.SelectGraph;

				List<Point> pointList = new List<Point>();
				foreach (var pt in model.StartFrameAdjustPointList)
				{
					// Each stored fraction is scaled by the canvas size. For example, (0.25, 0.5)
					// on a 400×300 canvas becomes (100, 150).
					pointList.Add(new Point(pt.X * startFrameAdjustPointCanvas.Width, pt.Y * startFrameAdjustPointCanvas.Height));
				}
				startFrameAdjustPointCanvas.GraphicsObject = new GraphicsMultiLine(pointList, startFrameAdjustPointCanvas.Width, startFrameAdjustPointCanvas.Height,
										startFrameAdjustPointCanvas.LineWidth, startFrameAdjustPointCanvas.ObjectColor,
										startFrameAdjustPointCanvas.ActualScale);

				startFrameAdjustPointCanvas.GraphicsObject.IsSelected = true;
				startFrameAdjustPointCanvas.GraphicsObject.RefreshDrawing();
			}

			if (model.EndFrameAdjustPointList != null)
			{
				endFrameAdjustPointCanvas.Tool = ShapeToolType.SelectGraph;

				List<Point> pointList = new List<Point>();
				foreach (var pt in model.EndFrameAdjustPointList)
				{
					pointList.Add(new Point(pt.X * endFrameAdjustPointCanvas.Width, pt.Y * endFrameAdjustPointCanvas.Height));
				}
				endFrameAdjustPointCanvas.GraphicsObject = new GraphicsMultiLine(pointList, endFrameAdjustPointCanvas.Width, endFrameAdjustPointCanvas.Height,
										endFrameAdjustPointCanvas.LineWidth, endFrameAdjustPointCanvas.ObjectColor,
										endFrameAdjustPointCanvas.ActualScale);

				endFrameAdjustPointCanvas.GraphicsObject.IsSelected = true;
				endFrameAdjustPointCanvas.GraphicsObject.RefreshDrawing();
			}
		}

		private void resizeAdjustPointCanvas()
		{
			// ActualWidth and ActualHeight are rendered sizes, so this only gives useful sizes
			// after layout, which is why it runs from Loaded and SizeChanged.
			startFrameAdjustPointCanvas.Width = startFrame.ActualWidth;
			startFrameAdjustPointCanvas.Height = startFrame.ActualHeight;
			startFrameAdjustPointGrid.Width = startFrame.ActualWidth;
			startFrameAdjustPointGrid.Height = startFrame.ActualHeight;

			endFrameAdjustPointCanvas.Width = endFrame.ActualWidth;
			endFrameAdjustPointCanvas.Height = endFrame.ActualHeight;
			endFrameAdjustPointGrid.Width = endFrame.ActualWidth;
			endFrameAdjustPointGrid.Height = endFrame.ActualHeight;
		}

		private void MediaCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Passes the new media canvas size to the pan-and-zoom calculator only when the model,
			// its PanZoomModel and a PanAndZoomCalculator are all present. It then forces
			// InlayGrid to lay out again.
			if (DataContext is MorphingTransitionEditorModel && (DataContext as MorphingTransitionEditorModel).PanZoomModel != null && (DataContext as MorphingTransitionEditorModel).PanZoomModel.PnZCal is PanAndZoomCalculator)
			{
				(((DataContext as MorphingTransitionEditorModel).PanZoomModel.PnZCal) as PanAndZoomCalculator).CanvasSize = e.NewSize;
				InlayGrid.UpdateLayout();
			}
		}

		private void AdjustPointCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The shapes are rebuilt from the model's fractions at the new size, so points keep
			// their relative positions.
			resizeAdjustPointCanvas();
			if (DataContext is MorphingTransitionEditorModel)
				resetAdjustPointCanvas();
		}

		/// <summary>
		/// Set by the first drag event of a gesture and cleared by the first call with SimulateOn
		/// false. While it is set, _dur and _ct keep the values read at the gesture's start.
		/// </summary>
		bool _changging = false;
		double _dur = 0;
		double _ct = 0;// receive CT value
		private void TimelinePanelDurationChanged(TimelineItem Element, double TimeChange, double NewDuration, bool SimulateOn)
		{
			MorphingTransitionEditorModel editorModel = DataContext as MorphingTransitionEditorModel;
			if (editorModel == null)
				return;
			if (!_changging)
			{
				_changging = true;
				_dur = (double)editorModel.TlDur;
				_ct = (double)editorModel.TlCT;// receive CT value

			}
			// Only TlRecOut is reread on each event. For example, TlRecOut 100, _ct 10, _dur 8 and
			// FrameLength 1 give 100 + 10 - 4 - 1 = 105, and a TimeChange of 2 sends (105, 107).
			double newRecOut_original = (double)(editorModel.TlRecOut + (MTime)_ct - (MTime)(_dur / 2) - editorModel.VideoFormat.FrameLength);
			editorModel.UpdateTransition((MTime)newRecOut_original, (MTime)(newRecOut_original + TimeChange), SimulateOn);
			if (!SimulateOn)
			{
				_changging = false;
			}
		}
		private void TimelinePanelOnStartAndDurationChanged(TimelineItem Element, double TimeChange, double NewStart, double NewDuration, bool SimulateOn)
		{
			MorphingTransitionEditorModel editorModel = DataContext as MorphingTransitionEditorModel;
			if (editorModel == null)
				return;
			if (!_changging)
			{
				_changging = true;
				_dur = (double)editorModel.TlDur;
				_ct = (double)editorModel.TlCT;

			}
			// Uses TlRecIn and adds the half duration and frame length instead of subtracting
			// them. For example, TlRecIn 50, _ct 10, _dur 8 and FrameLength 1 give 65, and a
			// TimeChange of -3 sends (65, 62).
			double newRecOut = (double)(editorModel.TlRecIn + (MTime)_ct + (MTime)(_dur / 2) + editorModel.VideoFormat.FrameLength);
			editorModel.UpdateTransition((MTime)newRecOut, (MTime)(newRecOut + TimeChange), SimulateOn);
			if (!SimulateOn)
			{
				_changging = false;
			}
		}
	}
}
