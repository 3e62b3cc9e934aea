/*
 * Wraps PreviewMediaPlayerTimelineControl as a framework view. Setting Model pushes the model into
 * the control's data context. Initialize can nest a transport view, found by hint for the model's
 * M_Transport, in the control's ButtonsHolder, and it gives the control a back-reference to this
 * view. Shutdown clears that reference and the project settings. Inject lets callers add elements
 * to the front of the transport button area.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
  public class PreviewMediaPlayerTimelineView : View, IPreviewMediaPlayerTimelineView
  {
    private PreviewMediaPlayerTimelineControl _UserControl = null;
    private IProjectSettingsInspectorControlPanelModel _projectsettings = null;
    private string _transportviewHint;

    public IProjectSettingsInspectorControlPanelModel ProjectSettings
    {
      get { return _projectsettings; }
    }

    public string Description
    {
      get { return "Preview Media Player Timeline View"; }
    }

    public override string ViewName
    {
      get
      {
        return "PreviewMediaPlayerTimeline";
      }
    }

    /// <summary>
    /// Only the setter is overridden; reads use the base getter. The base is assigned first, so
    /// this.Model already returns the new value when it is copied into the control's data context.
    /// </summary>
    public override IModel Model
    {
      set
      {
        base.Model = value;
        _UserControl.ViewModelContext.DataContext = this.Model;
      }
    }

    public override void Shutdown()
    {
      _projectsettings = null;
      _UserControl.View = null;
      base.Shutdown();
    }

    public override System.Windows.FrameworkElement UIElement
    {
      get { return _UserControl; }
    }

    /// <summary>
    /// Always returns null, so no element of this view can be looked up by name.
    /// </summary>
    public override System.Windows.FrameworkElement GetElementByName(string name)
    {
      return null;
    }

    public override void Initialize(MVCInfo info)
    {
      base.Initialize(info);
      if(_transportviewHint != null) {
        // When a hint was given, Model must be a PreviewMediaPlayerModel; otherwise this
        // dereference throws.
        var transportModel = ( this.Model as PreviewMediaPlayerModel ).M_Transport;
        var view = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Intermediate, _transportviewHint));
        if(view != null) {
          AddNestedView(view);

          FrameworkElement el = view.UIElement;
          if(el != null) {
            // The transport view's UI is only placed when it exists; a view without one is still
            // added as a nested view.
            _UserControl.ButtonsHolder.Child = el;
          }
        }
      }
      _projectsettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
      // Shutdown sets this back-reference to null again.
      _UserControl.View = this;
    }

    /// <summary>
    /// Intentionally empty: the only child view, the transport view, is created in Initialize.
    /// </summary>
    public override void CreateChildViews()
    {
    }

    /// <summary>
    /// No hint is stored, so Initialize skips the transport view. The transport panel, its
    /// background and the position/duration panel are collapsed.
    /// </summary>
    public PreviewMediaPlayerTimelineView()
    {
      _UserControl = new PreviewMediaPlayerTimelineControl();
      _UserControl.TransportPanel.Visibility = System.Windows.Visibility.Collapsed;
      _UserControl.TransportBackground.Visibility = System.Windows.Visibility.Collapsed;
      _UserControl.panelPosDur.Visibility = System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// The transport panel and background keep their default visibility. Only the position/duration
    /// panel follows bShowPosDur.
    /// </summary>
    public PreviewMediaPlayerTimelineView(string transportViewHint, bool bShowPosDur)
    {
      _UserControl = new PreviewMediaPlayerTimelineControl();
      _transportviewHint = transportViewHint;
      _UserControl.panelPosDur.Visibility = bShowPosDur ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// Only the target "toTransPort" is handled. Inserting at index 0 puts the most recently
    /// injected element first. Any other target returns false, telling the caller the element was
    /// not placed.
    /// </summary>
    public override bool Inject(FrameworkElement element, string target)
    {
      if(target == "toTransPort") {
        _UserControl.injectButtonsHolder.Children.Insert(0,element);
        return true;
      }
      return false;
    }
  }
}
