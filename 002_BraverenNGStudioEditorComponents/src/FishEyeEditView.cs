/*
 * Hosts the fish-eye editor's WPF control as a view in the model-view framework. The constructor
 * builds the control, and Initialize binds the control to this view, hands the model the control's
 * dispatcher, and embeds in the control's inlay grid whatever view the view manager finds for the
 * model's player model. The dual-mode button state is derived from the generic preview model and a
 * feature flag, and it is re-announced whenever the model reports IsDualMode changing. Shutdown
 * detaches the embedded view and clears all bindings.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
      class FishEyeEditView : View, IGenericPreviewView
    {
        /// <summary>
        /// Holds the control's inlay grid once Initialize has run, and is exposed through
        /// InlayView.
        /// </summary>
        private Grid _inlayView = null;
        private FishEyeEditControl _UserControl = null;
        /// <summary>
        /// The player model taken from the edit model. Its view fills the inlay grid, and its
        /// position is sought again when the grid loads.
        /// </summary>
        private IModel _M_BaseCE;

        public override void Initialize(MVCInfo info)
        {
            // base.Initialize must run first, because Model is read immediately afterwards.
            base.Initialize(info);
            // Without a model nothing is wired: the control gets no DataContext, no player view is
            // embedded and no Loaded handler is attached.
            if (Model == null)
                return;

            // Binding the control to the view itself lets its bindings reach
            // IsDualModeButtonVisible and DualModeButtonVisibility.
            _UserControl.DataContext = this;
            _M_BaseCE = (Model as FishEyeEditModel).M_Player;
            (Model as FishEyeEditModel).UIDispatcher = _UserControl.Dispatcher;
            _M_BaseCE.PropertyChanged += new PropertyChangedEventHandler(OnBasePlayerPropertyChanged);
            // ModelViewManager picks a view for the player model using this view's hint. If it
            // finds none, the inlay grid stays empty.
            Braveren.AppFramework.WPF.IView view = ModelViewManager.GetView(_M_BaseCE, MvViewHint);

            if (view != null)
            {
                _UserControl.InlayGrid.Children.Add(view.UIElement);

            }
            //UEM issue between Edit data model and View model
            //inlay will not set Left-BR sends SeekRel when clicking on inlay from player
            //the SeekRel is intended to set position Right-BR.
            InlayView = _UserControl.InlayGrid;
            // Once the grid is on screen, the player is sought to the position its model already
            // holds.
            InlayView.Loaded += new RoutedEventHandler(inlayView_Loaded);
        }
        public Grid InlayView
        {
            get { return _inlayView; }
            set { _inlayView = value; }
        }

        /// <summary>
        /// Issues a seek to the player model's own current Position, so the player is repositioned
        /// after the inlay grid has loaded.
        /// </summary>
        void inlayView_Loaded(object sender, RoutedEventArgs e)
        {
            (_M_BaseCE as IBasePlayerModel).Player.Seek((_M_BaseCE as IBasePlayerModel).Position, false);
        }

        public override string ViewName
        {
            get
            {
                return "FishEyeEditView";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _UserControl;
            }
        }

        public override void Shutdown()
        {
            // Clearing the grid's children detaches the embedded player view. The DataContext and
            // all bindings are dropped before the base shutdown runs.
            if (_UserControl != null)
            {
                _UserControl.InlayGrid.Children.Clear();
                _UserControl.DataContext = null;
                System.Windows.Data.BindingOperations.ClearAllBindings(_UserControl);
            }
            base.Shutdown();
        }


        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // Both button properties are derived from IsDualMode, so each needs its own change
                // notification or the bound button keeps its old state.
                case "IsDualMode":
                    //Added this to be able to update button visibility from popup 
                    OnPropertyChanged("IsDualModeButtonVisible");
                    OnPropertyChanged("DualModeButtonVisibility");
                    break;
                default:
                    break;
            }
        }   

        /// <summary>
        /// The control is created here rather than in Initialize, so UIElement can return it before
        /// initialization and Initialize can use it.
        /// </summary>
        public FishEyeEditView()
		{
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "FishEyeEditView()"))
			{
				_UserControl = new FishEyeEditControl();
			}
        }

       #region ScanControl changes

        protected IGenericPreviewModel GenericPreviewModel
        {
            get { return Model as IGenericPreviewModel; }
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool IsSourceSelected
        {
            get { return false; }
        }

        /// <summary>
        /// True only when the model implements IFeatureService with the named feature enabled and
        /// dual mode is off. For example, feature on and IsDualMode false gives true. The setter
        /// inverts the value, so setting true turns dual mode off.
        /// </summary>
        public bool IsDualModeButtonVisible
        {
            get
            {
                IFeatureService pixieHelper = this.GenericPreviewModel as IFeatureService;
                if( pixieHelper == null || !pixieHelper.IsFeatureEnabled[PixieFeatureenum.ePixTriggerDualModeiAmFeatureEnum.ToString()] )
                    return false;
                else
                    return ( !this.GenericPreviewModel.IsDualMode );
            }
            set
            {
                this.GenericPreviewModel.IsDualMode = !value;
            }
        }

        /// <summary>
        /// Maps the flag to Visible or Collapsed, so a hidden button takes no layout space.
        /// </summary>
        public Visibility DualModeButtonVisibility
        {
            get
            {
                return (IsDualModeButtonVisible == true ? Visibility.Visible : Visibility.Collapsed);
            }
        }
        #endregion

        private void OnBasePlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsFullScreen":
                    {
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

     }
}
