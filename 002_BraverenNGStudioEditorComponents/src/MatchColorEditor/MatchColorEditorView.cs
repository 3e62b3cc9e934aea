using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    // A view can only be initialized for one model, but may be re-initialized to use another model.
    // The view doesn't care what model it is given, but the models must be compatible for MVC to work.
    internal class MatchColorEditorView : EditorView
    {
        // --- Data Members ---

        private IProjectSettingsInspectorControlPanelModel _projectsettings;

        public IProjectSettingsInspectorControlPanelModel ProjectSettings { get { return _projectsettings; } }

        private MatchColorEditorControl _uiElement;
        private MatchColorEditorModel _model;

        // --- Methods ---

        public MatchColorEditorView()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MatchColorEditorView::MatchColorEditorView ()"))
            {
                _uiElement = new MatchColorEditorControl();
            }
        }

        public override IModel Model
        {
            set
            {
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MatchColorEditorView::Model::set ()"))
                {
                    base.Model = value;

                    // This is null when the model is of another type. CreateChildViews checks for
                    // that and returns early.
                    _model = this.Model as MatchColorEditorModel;

                    // The control binds to the model assigned here, so a reassigned model rebinds
                    // the UI to the new instance.
                    _uiElement.DataContext = this.Model;
                }
            }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return _uiElement;
            }
        }

        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MatchColorEditorView::Initialize"))
            {
                base.Initialize(info);

                // Fetched on each Initialize and cleared in Shutdown, so this is only valid
                // between those two calls.
                _projectsettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();

                // Links the control back to this view. Shutdown clears the link so the control no
                // longer holds the view.
                _uiElement.View = this;
            }
        }

        public override void Shutdown()
        {
            // Remove the references we've pulled in from Initialize()
            //
            // Don't call Destroy() here!  The IMVCManager will call that for us.
            // Destroy() is called internally, so we don't have visibility as to
            // what gets Destroy()'d and what gets left in the MVCManager Dictionary.
            // Instead we should respond to notifications we receive about being
            // removed from the MVCManager Dictionary.
            // For example, if we call IMVCManager.Destroy(ClipEditorModel), then
            // IMVCManager.Destroy() will notice that ClipEditorModel has nested
            // MediaBufferModel and call .Destroy() on that, removing it for us.
            // We don't want to preemptively call this.Model.Destroy() because
            // controllers that are notified of Model X being destroyed won't have
            // any way of finding their nested models to properly release them
            // from their member variables.

            _projectsettings = null;

            // Remove other references we've been holding
            _uiElement.View = null;

            base.Shutdown();
        }

        public override void CreateChildViews()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MatchColorEditorView::CreateChildViews"))
            {
                MatchColorEditorModel matchColorEditorModel = this.Model as MatchColorEditorModel;
                // Child views are built only for a MatchColorEditorModel. Any other model gets no
                // nested views.
                if (matchColorEditorModel == null)
                {
                    return;
                }

                foreach (Model child in this.Model.NestedModels)
                {
                    // Null entries in NestedModels are skipped so the type tests below never see
                    // null.
                    if (child == null)
                        continue;

                    if (child is IEditorBottomBarModel)
                    {
                        // NOTE: You must only use the DefaultMvViewHint hint type here because this determines the child container.
                        //       The ability to return more than one view for the same model is provided to allow us to inject 
                        //       different views, such as a MZ - Bin viewer circa version 1.0.

                        IView view = ModelViewManager.GetView(child);
                        this.AddNestedView(view);
                        // The view from the manager is placed directly into the bottom bar slot,
                        // so its UIElement must be a WPF UIElement.
                        _uiElement.EditorBottomBar.Child = view.UIElement;
                    }
                    else if (child is MatchColorPreviewModel)
                    {
                        MatchColorPreviewModel previewModel = child as MatchColorPreviewModel;

                        // The inlay and transport views come from the preview model, not the
                        // manager, so they are initialized here with an empty MVCInfo before being
                        // nested.
                        IView previewView = previewModel.CreateInlayView();
                        previewView.Initialize(new MVCInfo());
                        this.AddNestedView(previewView);

                        IView transportButtonsView = previewModel.CreateTransportButtonsView();
                        transportButtonsView.Initialize(new MVCInfo());
                        this.AddNestedView(transportButtonsView);
                        // Reserves space around the fitted pan-and-zoom preview: 10 on the left,
                        // top and right, and 20 at the bottom.
                        previewModel.PanZoomModel.PnZCal.FitMargin = new System.Windows.Thickness(10, 10, 10, 20);
                    }
                }
            }
        }

        public override string ViewName
        {
            get { return "Match Color Editor"; }
        }
    }
}
