/*
 * Builds the trim editor layout from a control bound to this view, plus three nested views: left
 * and right timeline previews and a transport view in the middle. Setting Model hands the
 * control's Dispatcher to the TFPEditorModel. CreateChildViews must run after a TFPEditorModel is
 * assigned, since it reads that model's preview models. It gets each child from ModelViewManager
 * by hint and nests it. InitializeViews then hides the previews' own transport parts and player
 * bars, leaving the dual mode button on the right one.
 */
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// TFP editor view implementation
    /// </summary>
    class TFPEditorView : View
    {
        private readonly FrameworkElement _userControl;
        TimelinePreviewView _leftPreviewView;
        TimelinePreviewView _rightPreviewView;
        TrimEditorTransportView _uniTransportView;

        #region Constructors

        /// <summary>
        /// constructor.
        /// </summary>
        public TFPEditorView()
        {
            // The view itself is the control's DataContext, so bindings in the control resolve
            // against this view's properties, such as the three child views.
            _userControl = new TFPEditorControl() { DataContext = this};
        }
        #endregion Constructors

        public override string ViewName
        {
            get { return "TFPEditorView"; }
        }
        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // The base is set first because TFPEditorModel reads Model; if the new model is
                // null or another type, no dispatcher is passed.
                base.Model = value;
                if(TFPEditorModel != null)
                {
                    TFPEditorModel.UIDispatcher = _userControl.Dispatcher;
                }
            }
        }

        protected TFPEditorModel TFPEditorModel
        {
            get { return Model as TFPEditorModel; }
        }

        /// <summary>
        /// Gets the UIElement instance.
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Create the subviews
        /// </summary>
        public override void CreateChildViews()
        {            
            // Each preview is requested with the TimelinePreview hint, and DetectInlayView runs
            // before nesting when the result is a TimelinePreviewView.
            LeftPreviewView = ModelViewManager.GetView(TFPEditorModel.LeftPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview"));
            if (LeftPreviewView is TimelinePreviewView)
                (LeftPreviewView as TimelinePreviewView).DetectInlayView();
            AddNestedView(LeftPreviewView);
            
            RightPreviewView = ModelViewManager.GetView(TFPEditorModel.RightPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview"));
            if (RightPreviewView is TimelinePreviewView)
                (RightPreviewView as TimelinePreviewView).DetectInlayView();
            AddNestedView(RightPreviewView);

            // The transport view is built for the editor model itself, not for a preview model.
            UniTransportView = ModelViewManager.GetView(TFPEditorModel, new MvViewHint(MvExpertLevel.Expert, "TFPEditorTransport"));
            AddNestedView(UniTransportView);

            InitializeViews();
        }

        /// <summary>
        /// Left preview view
        /// </summary>
        public IView LeftPreviewView
        {
            get { return _leftPreviewView; }
            private set
            {
                // Stored through as, so a view of another type is kept as null and the getter
                // returns that null.
                _leftPreviewView = value as TimelinePreviewView;
                OnPropertyChanged("LeftPreviewView");
            }
        }

        /// <summary>
        /// Right preview view
        /// </summary>
        public IView RightPreviewView
        {
            get { return _rightPreviewView; }
            private set
            {
                _rightPreviewView = value as TimelinePreviewView;
                OnPropertyChanged("RightPreviewView");
            }
        }

        /// <summary>
        /// Transport view in the middle.
        /// </summary>
        public IView UniTransportView
        {
            get { return _uniTransportView; }
            private set
            {
                _uniTransportView = value as TrimEditorTransportView;
                OnPropertyChanged("UniTransportView");
            }
        }

        /// <summary>
        /// init the view
        /// </summary>
        private void InitializeViews()
        {
            // Expects both preview views to be TimelinePreviewView; only the right one shows the
            // dual mode button.
            _leftPreviewView.IsTransportPartsVisible = false;
            _leftPreviewView.IsPlayerBarVisible = false;
            
            _rightPreviewView.IsTransportPartsVisible = false;
            _rightPreviewView.IsDualModeButtonVisible = true;
            _rightPreviewView.IsPlayerBarVisible = false;
        }
    }
}
