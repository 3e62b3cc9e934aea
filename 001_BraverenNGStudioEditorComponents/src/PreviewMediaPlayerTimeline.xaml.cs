/*
 * Code-behind for the timeline control. It exposes the owning IView as a dependency property and
 * turns user input into changes on the PreviewMediaPlayerModel set as ViewModelContext's
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {
	/// <summary>
	/// Interaction logic for PreviewMediaPlayerTimeline.xaml
	/// </summary>
	public partial class PreviewMediaPlayerTimelineControl : UserControl {
    /// <summary>
    /// The default value is null, and no metadata options are set, so changing it does not trigger
    /// a layout or render pass.
    /// </summary>
    public static readonly DependencyProperty ViewProperty
              = DependencyProperty.Register("View",
                  typeof(IView), typeof(PreviewMediaPlayerTimelineControl),
                  new FrameworkPropertyMetadata((IView)null, FrameworkPropertyMetadataOptions.None));

    public PreviewMediaPlayerTimelineControl() {
      InitializeComponent();
    }

    public IView View {
      get {
        return (IView)GetValue(ViewProperty);
      }
      set {
        SetValue(ViewProperty, value);
      }
    }

    /// <summary>
    /// Each mouse-down flips ShowDuration on the model. If the data context is null or not a
    /// PreviewMediaPlayerModel, the click is ignored.
    /// </summary>
    private void RT_DR_Switch_MouseDown(object sender, MouseButtonEventArgs e) {
      PreviewMediaPlayerModel model = this.ViewModelContext.DataContext as PreviewMediaPlayerModel;
      if(model != null) {
        model.ShowDuration = !model.ShowDuration;
      }
    }

    /// <summary>
    /// Forwards the mark-in and mark-out values and the simulation flag unchanged to the model. It
    /// does nothing unless the data context is a PreviewMediaPlayerModel.
    /// </summary>
    void MarkInOut_SetMarkInOut(double markIn, double markOut, bool simulation) {
      if(ViewModelContext.DataContext != null && ViewModelContext.DataContext is PreviewMediaPlayerModel) {
        (ViewModelContext.DataContext as PreviewMediaPlayerModel).SetMarkInOut(markIn, markOut, simulation);
      }
    }

    public IModel _Model { get; set; }
	}
}
