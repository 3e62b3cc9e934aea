/*
 * A WPF user control that loads its XAML layout and exposes a settings panel and an inlay grid.
 * When the media canvas is resized, it passes the new size to the pan-and-zoom calculator of the
 * model behind its data context. It then has the 360-degree frame controls beside the canvas
 * redraw.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.NGStudio.BraverenServicesWrapper;
using Braveren.NGStudio.BaseTools;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditUIServices;
using Braveren.NGStudio.EditUIServices.EventArguments;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.NetSrvCommLib;
using Braveren.NGStudio.NgsIPC;
using Braveren.NGStudio.Platform;
using Braveren.NGStudio.WPFTools;
using Braveren.NGStudio.WPFLayoutToolkit;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public partial class FishEyeEditControl : System.Windows.Controls.UserControl
	{
		public FishEyeEditControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Looked up by name on each read; null when no element has that name or it is not a
		/// UIElement.
		/// </summary>
		public UIElement SettingsPanel { get { return FindName("SettingsPanel") as UIElement; } }
		/// <summary>
		/// Read from the control's resources, not the visual tree, so it is null unless that key
		/// holds a Grid.
		/// </summary>
		public Grid InlayGrid { get { return Resources["InlayGrid"] as Grid; } }

		/// <summary>
		/// Hands the canvas size to the pan-zoom calculator, whose content rectangle places the
		/// fish-eye frames, and has the frames placed again.
		/// </summary>
		private void MediaCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			FishEyeEditView view = DataContext as FishEyeEditView;
			// Both casts use as, so a missing or different data context or model leaves model null
			// and the resize is ignored.
			FishEyeEditModel model = view == null ? null : view.Model as FishEyeEditModel;
			if (model != null && model.M_PanZoomModel.PnZCal is PanAndZoomCalculator)
			{
				(model.M_PanZoomModel.PnZCal as PanAndZoomCalculator).CanvasSize = e.NewSize;
				// Walks the canvas's siblings in its parent, and the cast throws if that parent is
				// not a Panel.
				foreach (UIElement frame in ((Panel)MediaCanvas.Parent).Children)
					if (frame is Video360FrameControl)
						frame.InvalidateVisual();
			}
		}

		void OnSliderDragStarted(object sender, DragStartedEventArgs e)
		{
		}
		void OnSliderDragCompleted(object sender, DragCompletedEventArgs e)
		{
		}
	}
}
