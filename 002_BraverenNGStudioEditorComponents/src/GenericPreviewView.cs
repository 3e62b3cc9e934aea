/*
 * Supplies the shared preview view that a WPF preview control binds to: subclasses create the
 * control and set it as its DataContext, and this class exposes the visibility flags, messages,
 * tooltip text and child views the control reads. Each bool, string and height setter raises a
 * change event only when the value actually differs, while the three child-view setters raise one
 * on every assignment. CreateChildViews builds views for nested models other than player and
 * transport models. A subclass such as MaskAssetPreviewView attaches the inlay, ruler and
 * transport views itself and then publishes them through InlayView, TransportRulerView and
 * TransportView.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.Windows.Controls.Primitives;
    using System.Windows;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.ApiView;
    using System.Text;
    using System.ComponentModel;
    using System.Windows.Controls;

    public class GenericPreviewView : View, IGenericPreviewView
    {
        /// <summary>
        /// Created by the subclass, not here, so it stays null until a derived constructor assigns
        /// it; Model's setter and SetTabPanelHeightFromTabControl both depend on it.
        /// </summary>
        protected GenericPreviewControl _userControl;
        private bool _isPlayerBarVisible;
        private bool _isTransportPartsVisible;
        protected bool _hideFullScreenButton;
        private bool _isDualModeButtonVisible;
        private bool _isSourceSelected;
        /// <summary>
        /// Starts true, so the trim mode button shows unless a subclass or caller turns it off.
        /// </summary>
        private bool _showTrimModeButton = true;
        private string _noPreviewString;
        /// <summary>
        /// The two tooltip texts are cached separately, one per dual-mode state, and are filled
        /// lazily by DualModeToolTipText.
        /// </summary>
        private string _dualModeToolTipText;
        private string _notDualModeToolTipText;
        /// <summary>
        /// Default header height used until SetTabPanelHeightFromTabControl finds a real tab panel
        /// to measure.
        /// </summary>
        private double _tabPanelHeight = 32;

        private IView _inlayView;
        private IView _transportRulerView;
        private IView _transportView;

        protected GenericPreviewView()
        {
            // Reads the virtual NothingSelectedMessage; this class returns an empty string, so a
            // subclass that doesn't override it starts with an empty no-preview message.
            _noPreviewString = NothingSelectedMessage;
            _isPlayerBarVisible = true;
            _isTransportPartsVisible = true;
        }

        public override void CreateChildViews()
        {
            foreach (Model model in Model.NestedModels)
            {
                // Player and transport models get no view here; a subclass attaches the matching
                // views itself, using explicit view hints against the preview model.
                if (!(model is IBasePlayerModel) && !(model is ITransportModel))
                {
                    IView view = ModelViewManager.GetView(model, base.MvViewHint);
                    // A model with no registered view is skipped rather than added as a null
                    // child.
                    if (view != null)
                    {
                        base.AddNestedView(view);
                    }
                }
            }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            string propertyName = e.PropertyName;
            // A null property name adds nothing beyond the base handling.
            if (propertyName != null)
            {
                // Only IsDualMode matters here, because DualModeToolTipText depends on it and
                // bindings must be told to read it again.
                if (!(propertyName == "IsDualMode"))
                {
                    return;
                }
                base.OnPropertyChanged("DualModeToolTipText");
            }
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // When a subclass has already built the control, it is kept bound to this view
                // after the model changes.
                if (_userControl != null)
                {
                    _userControl.DataContext = this;
                }
            }
        }

        protected IGenericPreviewModel GenericPreviewModel
        {
            get
            {
                // Null when no model is set or the model isn't an IGenericPreviewModel;
                // DualModeToolTipText treats that as no tooltip.
                return Model as IGenericPreviewModel;
            }
        }

        public override string ViewName
        {
            get
            {
                // Uses the runtime type's full name, so each subclass gets its own name unless it
                // overrides this property, as MaskAssetPreviewView does.
                return GetType().ToString();
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }

        /// <summary>
        /// These part flags are fixed to false here; a subclass overrides the ones its preview
        /// needs.
        /// </summary>
        public virtual bool IsSourcePartsVisible
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsTimelinePartsVisible
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsDvdMenuPartsVisible
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsPlayerBarVisible
        {
            get
            {
                return _isPlayerBarVisible;
            }
            set
            {
                if (_isPlayerBarVisible != value)
                {
                    _isPlayerBarVisible = value;
                    base.OnPropertyChanged("IsPlayerBarVisible");
                }
            }
        }

        public virtual bool IsTransportPartsVisible
        {
            get
            {
                return _isTransportPartsVisible;
            }
            set
            {
                if (_isTransportPartsVisible != value)
                {
                    _isTransportPartsVisible = value;
                    base.OnPropertyChanged("IsTransportPartsVisible");
                }
            }
        }

        public virtual bool HideFullScreenButton
        {
            get
            {
                return _hideFullScreenButton;
            }
            set
            {
                if (_hideFullScreenButton != value)
                {
                    _hideFullScreenButton = value;
                    OnPropertyChanged("HideFullScreenButton");
                }
            }
        }

        public virtual bool ShowTrimModeButton
        {
            get
            {
                return _showTrimModeButton;
            }
            set
            {
                if (_showTrimModeButton != value)
                {
                    _showTrimModeButton = value;
                    OnPropertyChanged("ShowTrimModeButton");
                }
            }
        }

        public virtual bool IsTimeControlVisible
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsMenuButtonVisible
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsDualModeButtonVisible
        {
            get
            {
                return _isDualModeButtonVisible;
            }
            set
            {
                if (_isDualModeButtonVisible != value)
                {
                    _isDualModeButtonVisible = value;
                    base.OnPropertyChanged("IsDualModeButtonVisible");
                }
            }
        }

        public virtual bool IsSourceSelected
        {
            get
            {
                return _isSourceSelected;
            }
            set
            {
                if (_isSourceSelected != value)
                {
                    _isSourceSelected = value;
                    base.OnPropertyChanged("IsSourceSelected");
                }
            }
        }

        public virtual string NothingSelectedMessage
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only subclasses may replace the message; outside code can just read it.
        /// </summary>
        public string NoPreviewMessage
        {
            get
            {
                return _noPreviewString;
            }
            protected set
            {
                if (_noPreviewString != value)
                {
                    _noPreviewString = value;
                    OnPropertyChanged("NoPreviewMessage");
                }
            }
        }

        public virtual string DualModeToolTipText
        {
            get
            {
                // Example: with IsDualMode true, the first read fetches the dual-mode text and
                // later reads return the cached copy. If the lookup returns an empty string, it is
                // fetched again on the next read.
                if (this.GenericPreviewModel != null)
                {
                    if (this.GenericPreviewModel.IsDualMode)
                    {
                        if (string.IsNullOrEmpty(_dualModeToolTipText))
                        {
                            _dualModeToolTipText = StringTranslator.GetString("MECNS.DualMode_Dual_ToolTipButtonText");
                        }
                        return _dualModeToolTipText;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(_notDualModeToolTipText))
                        {
                            _notDualModeToolTipText = StringTranslator.GetString("MECNS.DualMode_NotDual_ToolTipButtonText");
                        }
                        return _notDualModeToolTipText;
                    }
                }
                // No preview model means no tooltip.
                return string.Empty;
            }
        }

        public double TabPanelHeight
        {
            get
            {
                return _tabPanelHeight;
            }
            set
            {
                if (_tabPanelHeight != value)
                {
                    _tabPanelHeight = value;
                    OnPropertyChanged("TabPanelHeight");
                }
            }
        }

        public void SetTabPanelHeightFromTabControl()
        {
            // Climbs the visual tree from the control, so it only finds something once the control
            // sits inside a TabControl.
            var tabControl = VisualTree.FindParent<TabControl>(_userControl);
            if (tabControl != null)
            {
                // Looks for the header panel by the template part name "HeaderPanel"; a template
                // without that part leaves the height unchanged.
                var tabPanel = tabControl.Template.FindName("HeaderPanel", tabControl) as TabPanel;
                if (tabPanel != null)
                {
                    // ActualHeight is 0 until WPF has laid the panel out, so this call gives a
                    // useful value only after layout.
                    this.TabPanelHeight = tabPanel.ActualHeight;
                }
            }
        }

        public virtual IView InlayView
        {
            get
            {
                // This "view" indicates if we have an inlay or not
                return _inlayView;
            }
            set
            {
                // No equality check here, so assigning the same view still raises a change event;
                // the same holds for the two transport view setters.
                _inlayView = value;
                OnPropertyChanged("InlayView");
            }
        }

        public virtual IView TransportRulerView
        {
            get
            {
                return _transportRulerView;
            }
            set
            {
                _transportRulerView = value;
                OnPropertyChanged("TransportRulerView");
            }
        }

        public virtual IView TransportView
        {
            get
            {
                return _transportView;
            }
            set
            {
                _transportView = value;
                OnPropertyChanged("TransportView");
            }
        }
    }
}
