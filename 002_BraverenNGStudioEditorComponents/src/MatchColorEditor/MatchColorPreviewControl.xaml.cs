/*
 * Hosts a preview built from the MatchColorPreviewModel in DataContext: on Loaded the model's
 * inlay element goes into InlayGrid and its transport view, limited to play buttons and
 * jump-to-cuts, into ButtonsHolder. When MediaCanvas changes size, the new size is given to the
 * pan-and-zoom calculator.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
  using System.Windows;
  using System.Windows.Controls;
  using Braveren.NGStudio.EditorComponents.Util;
  using Braveren.NGStudio.Api;


  /// <summary>
  /// Interaction logic for MatchColorPreviewControl.xaml
  /// </summary>
  public partial class MatchColorPreviewControl : UserControl
  {
    public MatchColorPreviewControl()
    {
      InitializeComponent();
      this.Loaded += OnLoaded;
    }
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (this.DataContext is MatchColorPreviewModel)
      {
        MatchColorPreviewModel model = this.DataContext as MatchColorPreviewModel;
        // The Contains check stops a second add when Loaded runs again; DataContext is read only
        // here, so a model set after loading is not picked up.
        if (null != model.Inlay && !InlayGrid.Children.Contains(model.Inlay.UIElement))
          InlayGrid.Children.Add(model.Inlay.UIElement);
        if (null != model.TransportButtonsView && model.TransportButtonsView is ITransportView)
        {
          ITransportView button = model.TransportButtonsView as ITransportView;
          button.Elements = TransportElements.PlayButtons | TransportElements.JumpToCuts;
          ButtonsHolder.Child = button.UIElement;
        }
      }

    }
    private void MediaCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      if (this.DataContext is MatchColorPreviewModel && (this.DataContext as MatchColorPreviewModel).PanZoomModel != null
        && (this.DataContext as MatchColorPreviewModel).PanZoomModel.PnZCal is PanAndZoomCalculator)
      {
        ((this.DataContext as MatchColorPreviewModel).PanZoomModel.PnZCal as PanAndZoomCalculator).CanvasSize = e.NewSize;
        // UpdateLayout makes the grid lay out at once against the new canvas size.
        InlayGrid.UpdateLayout();
      }
    }
  }
}
