/*
 * Maps a string name carried in a view hint to a new preview or transport view, and tells the view
 * manager when this factory should serve a request. GetRanking gives Normal only when two things
 * hold: the model is one of five preview model kinds, and the hint's config string is in
 * SupportedViews. Otherwise it gives None. Create uses only the config string and ignores the
 * model. The file also holds a trim editor transport view. Its child-view step asks the view
 * manager for a transport view of the trim editor's transport model, narrows it to play, timecode
 * and in/out elements, and nests it.
 */
using Braveren.AppFramework.WPF;
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineEditorPreview;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class GenericPreviewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Names for which GetRanking can answer Normal. Each name has a matching case in Create,
        /// so keep the two in step. A name listed here without a case would win the ranking, yet
        /// Create would return null for it.
        /// </summary>
        private static readonly List<string> SupportedViews = new List<string>()
                                                              {
                                                                  "SourcePreview",
                                                                  "TimelinePreview",
                                                                  "SourceTransport",
                                                                  "TimelineTransport",
                                                                  "TimelineEditorPreview",
                                                                  "PanoramaPreview",
                                                                  "PanoPreview",
                                                                  "PAZPreview",
                                                                  "SeamlessTransitionView",
                                                                  "FishEyeEditView",
                                                                  "MaskSourcePreviewView",
                                                                  "MaskPreviewView",
                                                                  "MaskAssetPreviewView",
                                                                  "GenericTransportView",
                                                                  "MaskTransportView"
                                                              };

        /// <summary>
        /// Builds a fresh, unattached view for each call. Returns null for any name it does not
        /// know.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            IView view;

            // A config that is not a string becomes null here. Switching on null falls through to
            // the default case, so Create returns null.
            string config = hint.config as string;

            switch (config)
            {
                case "GenericTransportView":
                    view = new GenericTransportView();
                    break;
                case "SourcePreview":
                    view = new SourcePreviewView();
                    break;
                case "TimelinePreview":
                    view = new TimelinePreviewView();
                    break;
                case "SourceTransport":
                    view = new SourceTransportView();
                    break;
                case "TimelineTransport":
                    view = new TimelineTransportView();
                    break;
                case "TimelineEditorPreview":
                    view = new TimelineEditorPreviewView();
                    break;
                case "PanoramaPreview":
                    view = new PanoramaPrevieView();
                    break;
                case "PanoPreview":
                    view = new PanoPreview();
                    break;
                case "PAZPreview":
                    view = new PAZPreviewView();
                    break;
                case "SeamlessTransitionView":
                    view = new SeamlessTransitionView();
                    break;
                case "FishEyeEditView":
                    view = new FishEyeEditView();
                    break;
                case "MaskSourcePreviewView":
                    view = new MaskSourcePreviewView();
                    break;
                case "MaskPreviewView":
                    view = new MaskPreviewView();
                    break;
                case "MaskAssetPreviewView":
                    view = new MaskAssetPreviewView();
                    break;
                case "MaskTransportView":
                    view = new MaskTransportView();
                    break;
                default:
                    view = null;
                    break;
            }

            return view;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // A supported name still ranks None unless the model is one of these preview
            // kinds, so the same name can be served by another factory for other models.
            if (model is IGenericPreviewModel || model is IPanoramaPreviewModel ||
                model is IPanoPreviewModel || model is IPAZPreviewModel || model is SeamlessTransitionModel)
            {
                // List.Contains(null) is false because the list holds no null, so a non-string
                // config ranks None.
                if (SupportedViews.Contains(hint.config as string))
                {
                    return MvRanking.Normal;
                }
            }

            return MvRanking.None;
        }

        #endregion
    }

    //Trim editor only has a transport view. This ugly hack is to support its special transport elements.
    internal class TrimEditorTransportView : View
    {
        /// <summary>
        /// Its DataContext is set to this view, so the control's bindings read properties such as
        /// TrimTransportView from here.
        /// </summary>
        private TrimEditorTransportControl _userControl;

        private IView _trimTransportView;

        public TrimEditorTransportView()
        {
            _userControl = new TrimEditorTransportControl();
            _userControl.DataContext = this;
        }

        public override string ViewName
        {
            get { return "TrimEditorTransportView"; }
        }

        /// <summary>
        /// For a model that does not implement ITrimEditorModel, the "as" cast yields null.
        /// </summary>
        protected ITrimEditorModel TrimEditorModel
        {
            get {
                return Model as ITrimEditorModel;
            }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }

        public IView TrimTransportView
        {
            get { return _trimTransportView; }
            // Raises the change notification only when a different reference is assigned, so the
            // bound control refreshes once per real change.
            private set
            {
                if (_trimTransportView != value)
                {
                    _trimTransportView = value;
                    OnPropertyChanged("TrimTransportView");
                }
            }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();

            // The transport model comes from the trim editor model, not from a preview model, so
            // this view needs an ITrimEditorModel as its Model.
            ITransportModel transportModel = TrimEditorModel.M_Transport;

            // The expert-level "TransportControls" hint selects the transport control view. A view
            // that does not implement ITransportView becomes null and is skipped.
            ITransportView estTransportView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Expert, "TransportControls")) as ITransportView;

            if (estTransportView != null)
            {
                // Overwrites every element flag at once, leaving only play, the timecode display
                // and the in/out controls.
                estTransportView.Elements = TransportElements.Play | TransportElements.TimecodeDisplay | TransportElements.InOutMob;

                // hide nudge trim controls
                if ((estTransportView.Elements & TransportElements.NudgeTrim) != 0)
                    estTransportView.Elements &= ~TransportElements.NudgeTrim;

                // The view is nested first and only then published through TrimTransportView, so
                // bindings see a view already registered as a child.
                AddNestedView(estTransportView);

                TrimTransportView = estTransportView;
            }
        }
    }
}
