/*
 * Drives the timeline editor's preview pane. It builds the player, transport ruler, transport,
 * seamless-transition and fish-eye child views from the preview model. It exposes bindable layout,
 * zoom, picture-in-picture and pivot-handle properties to its control. Zoom picks in the transport
 * view flow through FitZoom into the content rectangle, the grid size and the scrollbar state.
 * That content rectangle, together with the properties effect of the first selected clip on the
 * timeline, places the pivot handle over the picture. Pivot drags travel the reverse path, turned
 * back into effect keyframe actions at the playhead and run as simulated or committed commands.
 * Event handlers are attached in CreateChildViews and are moved between models or detached by the
 * Model setter and Shutdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.AssetDB;
using Braveren.NGStudio.EditorComponents.CoreEditorComponents.PixMisc;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.CoreEditorComponents.Common;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class TimelineEditorPreviewView : View, IGenericPreviewView
	{
		public delegate bool GetRGBFromSourceImgHandler(double x, double y, ref int rgb);
		public delegate void PreviewDoubleClickEventHandler(Point pt, Rect contentRect);
		public delegate void PreviewLeftMouseUpHandler(Point pt, double width, double height);
		/// <summary>
		/// Raised with no arguments when the PiP edit mode leaves PMM_NONE.
		/// </summary>
		public delegate void PipTurnOnEventHandler();

		private TimelineEditorPreviewControl _userControl;
		private double _fitZoom = 1;
		private Visibility _pipVis = Visibility.Collapsed;
		private PipEditMode _curEditMode = PipEditMode.PMM_NONE; 
		/// <summary>
		/// Default handle radius; RefreshPivotPoint yields 9 when the pivot's Z value is 0.
		/// </summary>
		private double _pivotRadius = 9;
		/// <summary>
		/// Whether the pivot handle shows; it is kept false while PiP frames are visible.
		/// </summary>
		private bool _pivotVis = false;
		//pivot在Previeiw Control中的坐标值
		private double _pivotTop = 0f;
		private double _pivotLeft = 0f;

		public GetRGBFromSourceImgHandler GetRGBFromSourceImg;

        public PreviewDoubleClickEventHandler PreveiwDoubleClickEvent;
        public PreviewLeftMouseUpHandler PreviewLeftMouseUp;
		public PipTurnOnEventHandler PipTurnOnEvent;

		private bool _isPlayerBarVisible;
		private bool _isTransportPartsVisible;
		private bool _hideFullScreenButton;
		private bool _showTrimModeButton = true;
		private bool _isDualModeButtonVisible = false;
		private bool _isSourceSelected = false;

		/// <summary>
		/// Height of the enclosing tab header, kept at 32 until SetTabPanelHeightFromTabControl
		/// finds a real header panel.
		/// </summary>
		private double _tabPanelHeight = 32;
		private string _noPreviewString;

		private string _dualModeToolTipText;
		private string _notDualModeToolTipText;

		private IView _inlayView;
		private IView _transportRulerView;
		private IView _transportView;
		private IView _seamlessView;
		private IView _fishEyeView;
		/// <summary>
		/// Set at the end of CreateChildViews, so the Model setter only moves handlers that
		/// CreateChildViews has already attached.
		/// </summary>
		private bool _isInitialized;

		#region ctor
		public TimelineEditorPreviewView()
		{
			// The control binds to this view; the Model setter assigns its DataContext on every
			// model change.
			_userControl = new TimelineEditorPreviewControl();
            // A resize changes both the fit-to-canvas zoom and the content rectangle, so the grid
            // size, scrollbars and pivot position are recomputed.
            _userControl.SizeChanged += userControl_SizeChanged;
			_noPreviewString = NothingSelectedMessage;
			_isPlayerBarVisible = true;
			_isTransportPartsVisible = true;
		}
		#endregion

		#region private implementation

		void TimelineMediaModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The PiP frames follow the clip being edited and the playhead.
			if (e.PropertyName == "CurEditID" || e.PropertyName == "Position")
				RefreshPip();
			// The pivot handle shows only when no PiP frame is up, the editor tab is selected or
			// floating, and the Property effect is being edited.
			if(e.PropertyName == "CurEditEffect" || e.PropertyName == "IsSelectedEditorTab" || e.PropertyName == "IsEditorTabFloat")
			{
				PivotVis = _pipVis == Visibility.Collapsed && 
					      (TimelineMediaModel.IsSelectedEditorTab || TimelineMediaModel.IsEditorTabFloat) &&
							TimelineMediaModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.Property;
			}
		}

		/// <summary>
		/// Builds the child views, wires their change handlers and records that initialization has
		/// run; the Model setter relies on that flag to move handlers later.
		/// </summary>
		public override void CreateChildViews()
		{
			IView v = null;
			foreach(Model m in this.Model.NestedModels)
			{
				// The player and transport models are skipped here because they get dedicated
				// views with specific hints below.
				if (m is IBasePlayerModel || m is ITransportModel)
					continue;

				v = ModelViewManager.GetView(m, this.MvViewHint);
				if (v != null)
					AddNestedView(v);
			}

			ITransportModel tm = GenericPreviewModel.M_Transport;
			IBasePlayerModel bipm = GenericPreviewModel.M_Player;

			// Create the base player view's
			IView bpv = ModelViewManager.GetView(bipm, this.MvViewHint);
			if (bpv != null)
			{
				// The player model's full-screen and asset-loaded changes are relayed through
				// OnBasePlayerModelPropertyChanged.
				bpv.Model.PropertyChanged += OnBasePlayerModelPropertyChanged;
				AddNestedView(bpv);
				InlayView = bpv;
			}

            // The same transport model gets a ruler view here and, through the "Inlay" hint, an
            // overlay view in full screen.
            IView trv = ModelViewManager.GetView(tm, new MvViewHint(MvExpertLevel.Novice, "TransportRuler"));
			if (trv != null)
			{
				AddNestedView(trv);
				TransportRulerView = trv;
			}

			IView tv = ModelViewManager.GetView(this.GenericPreviewModel, new MvViewHint(MvExpertLevel.Novice, "TimelineTransport"));
			if (tv != null)
			{
				AddNestedView(tv);
				// Zoom picks made in this transport view reach FitZoom through
				// OnTransportPropertyChanged.
				tv.PropertyChanged += OnTransportPropertyChanged;
				TransportView = tv;
			}

			// The switch is found inside the transport control, so this must run after
			// TransportView is set; a two-way binding keeps CurEditMode and the switch in step.
			PipModeSwitch pipSwitch = PipModeSwitchControl;
			if (pipSwitch != null)
			{
				Binding b = new Binding();
				b.Source = this;
				b.Mode = BindingMode.TwoWay;
				b.Path = new PropertyPath("CurEditMode");
				pipSwitch.SetBinding(PipModeSwitch.CurEditModeProperty, b);
			}

			if (TimelineMediaModel != null)
			{
				TimelineMediaModel.PropertyChanged += TimelineMediaModel_PropertyChanged;
				// The media editor's colour grading and audio meters go through this preview's transport.
				TimelineMediaModel.Transport = tm;
				// The seamless transition's areas are edited over the picture.
				SeamlessView = ModelViewManager.GetView(TimelineMediaModel.SeamlessTransition, new MvViewHint(MvExpertLevel.Novice, "SeamlessTransitionView"));
				if (SeamlessView != null)
					AddNestedView(SeamlessView);
				// So is a fish-eye clip's panorama.
				FishEyeView = TimelineMediaModel.FishEyeEdit == null ? null : ModelViewManager.GetView(TimelineMediaModel.FishEyeEdit, new MvViewHint(MvExpertLevel.Novice, "FishEyeEditView"));
				if (FishEyeView != null)
					AddNestedView(FishEyeView);
			}
			GenericPreviewModel gpm = this.Model as GenericPreviewModel;
			if (gpm != null)
			{
				gpm.ClipPropertyChanged += OnClipPropertyChanged;
			}

			_isInitialized = true;
		}

		/// <summary>
		/// Re-raises the dependent view properties when the model reports a mode or a size change.
		/// </summary>
		public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnModelPropertyChanged(sender, e);

			switch(e.PropertyName)
			{
				case "IsDualMode":
					OnPropertyChanged("DualModeToolTipText");
					break;
				// Any of these three changes can change PreviewContentSize, and the grid size and
				// scrollbar state derive from it.
				case "OriginalSize":
				case "VideoFormat":
				case "IsAssetLoaded":
					OnPropertyChanged("PreviewContentSize");
					OnPropertyChanged("PreviewGridWidth");
					OnPropertyChanged("PreviewGridHeight");
                    OnPropertyChanged("PreviewScrollBarVis");
					break;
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
				// The handlers must come off before base.Model changes, because TimelineMediaModel
				// and the cast to GenericPreviewModel both read the current model.
				if (_isInitialized && TimelineMediaModel != null)
					TimelineMediaModel.PropertyChanged -= TimelineMediaModel_PropertyChanged;
				GenericPreviewModel oldGpm = base.Model as GenericPreviewModel;
				if (_isInitialized && oldGpm != null)
					oldGpm.ClipPropertyChanged -= OnClipPropertyChanged;
				base.Model = value;
				_userControl.DataContext = this;
				// Reattached to the new model's media editor; before CreateChildViews runs this is
				// skipped so the handler is not attached twice.
				if (_isInitialized && TimelineMediaModel != null)
					TimelineMediaModel.PropertyChanged += TimelineMediaModel_PropertyChanged;
				GenericPreviewModel newGpm = value as GenericPreviewModel;
				if (_isInitialized && newGpm != null)
					newGpm.ClipPropertyChanged += OnClipPropertyChanged;
				// A new model may already be in full screen or have an asset loaded, so the
				// overlay and the selection state are refreshed.
				if (_isInitialized && value != null)
				{
					UpdateOnFullScreenChanged();
					OnPropertyChanged("IsSourceSelected");
				}
			}
		}

		public override void Shutdown()
		{
			base.Shutdown();
			// CreateChildViews may not have found a player view, so InlayView can be null here.
			if (this.InlayView != null)
				this.InlayView.Model.PropertyChanged -= OnBasePlayerModelPropertyChanged;
			if (TimelineMediaModel != null)
			{
				TimelineMediaModel.PropertyChanged -= TimelineMediaModel_PropertyChanged;
			}
			GenericPreviewModel gpm = this.Model as GenericPreviewModel;
			if (gpm != null)
			{
				gpm.ClipPropertyChanged -= OnClipPropertyChanged;
			}
		}

		/// <summary>
		/// A picture-in-picture frame changed a clip's properties: the timeline applies the
		/// actions to that clip.
		/// </summary>
		private void OnClipPropertyChanged(uint trackIndex, uint clipIndex, OperatorInterpolationAction[] actions, bool commit)
		{
			if (TimelineMediaModel != null && TimelineMediaModel.TimelineModel != null)
			{
				TimelineMediaModel.TimelineModel.OnClipPropertyChanged(trackIndex, clipIndex, actions, commit);
			}
		}

		/// <summary>
		/// In full screen a fresh transport view with the "Inlay" hint is created and initialized
		/// for each entry and laid over the player view; leaving full screen removes it.
		/// </summary>
		private void UpdateOnFullScreenChanged()
		{
            IBasePlayerModel bipm = GenericPreviewModel.M_Player;
		    ITransportModel tm = GenericPreviewModel.M_Transport;

		    // Returns without change when the model lacks a player or transport, or when InlayView
		    // is not a player view.
		    if (tm == null || bipm == null)
                return;

			bool isFullScreen = bipm.IsFullScreen;
			IBasePlayerView bpv = this.InlayView as IBasePlayerView;
			if (bpv == null)
				return;

			if (isFullScreen)
			{
			    IView tv = ModelViewManager.GetView(tm, new MvViewHint(MvExpertLevel.Novice, "Inlay"));
                tv.Initialize(new MVCInfo());
				bpv.OverlayControlView = tv;
			}
			else
			{
				bpv.OverlayControlView = null;
			}
		}

		private void OnBasePlayerModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsFullScreen":
					UpdateOnFullScreenChanged();
					break;
                case "IsAssetLoaded":
				    OnPropertyChanged("IsSourceSelected");
				    break;
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// Null whenever the assigned model does not implement IGenericPreviewModel.
		/// </summary>
		protected IGenericPreviewModel GenericPreviewModel
		{
			get
			{
				return this.Model as IGenericPreviewModel;
			}
		}

		#region IView implementation

		public override string ViewName
		{
			get { return "TimelineEditorPreviewView"; }
		}

		public override FrameworkElement UIElement
		{
			get { return _userControl; }
		}

		/// <summary>
		/// With the fit zoom (zoom at or below 0) the grid matches the canvas. Otherwise it is the
		/// zoomed content width, never narrower than the canvas: 1920 at 200% gives 3840 against an
		/// 800 canvas, while 1920 at 25% gives 480, so 800 is used.
		/// </summary>
		public double PreviewGridWidth
		{
			get
			{
				var transport = TransportView as TimelineTransportView;
				// Reads the zoom from the selected entry of the transport's combo list rather than
				// from FitZoom.
				FitZoomEnum? enumValue = transport.FitZoomComboList[transport.FitZoomSelectedIndex].Tag as FitZoomEnum?;
				var zoom = FitZoomEnum2Double(enumValue.Value);

				if (zoom <= 0)
					return _userControl.canvasRect.ActualWidth;
				else
					return Math.Max(PreviewContentSize.Width * zoom, _userControl.canvasRect.ActualWidth);
			}
		}

		/// <summary>
		/// Height counterpart of PreviewGridWidth: a fit zoom gives the canvas height, any other
		/// zoom gives the zoomed content height with the canvas height as the minimum.
		/// </summary>
		public double PreviewGridHeight
		{
			get
			{
				var transport = TransportView as TimelineTransportView;
				FitZoomEnum? enumValue = transport.FitZoomComboList[transport.FitZoomSelectedIndex].Tag as FitZoomEnum?;
				var zoom = FitZoomEnum2Double(enumValue.Value);
				if (zoom <= 0)
					return _userControl.canvasRect.ActualHeight;
				else
					return Math.Max(PreviewContentSize.Height * zoom, _userControl.canvasRect.ActualHeight);
			}
		}

		public ScrollBarVisibility PreviewScrollBarVis
		{
			get
			{
				var transport = TransportView as TimelineTransportView;
				FitZoomEnum? enumValue = transport.FitZoomComboList[transport.FitZoomSelectedIndex].Tag as FitZoomEnum?;
				// An enum member whose integer value is zero or below disables scrolling outright,
				// before any size is compared.
				if ((int)enumValue.GetValueOrDefault() <= 0 && enumValue.HasValue)
					return ScrollBarVisibility.Disabled;

				var zoom = FitZoomEnum2Double(enumValue.Value);
				// Scrolling is needed only when the zoomed content exceeds the canvas in either
				// direction: 1920x1080 at 50% is 960x540, which overflows an 800x600 canvas in
				// width.
				if (PreviewContentSize.Height * zoom <= _userControl.canvasRect.ActualHeight
				    && PreviewContentSize.Width * zoom <= _userControl.canvasRect.ActualWidth)
				{
					return ScrollBarVisibility.Disabled;
				}
				else
				{
					return ScrollBarVisibility.Visible;
				}
			}
		}

		/// <summary>
		/// The current zoom factor, with -1 meaning fit to the canvas; CalcContentRect treats any
		/// value at or below 0 that way.
		/// </summary>
		public double FitZoom
		{
			get
			{
				return _fitZoom;
			}
			set
			{
				if (_fitZoom != value)
				{
					_fitZoom = value;
					OnPropertyChanged("FitZoom");
				}
			}
		}

        /// <summary>
        /// The source picture's size; it is empty when the model is not a GenericPreviewModel, and
        /// CalcContentRect then leaves the content rectangle untouched.
        /// </summary>
        public Size PreviewContentSize
		{
			get
			{
				GenericPreviewModel gpm = this.Model as GenericPreviewModel;
				if (gpm != null)
				{
					return gpm.OriginalSize;
				}
		
				return new Size();
			}
		}

		/// <summary>
		/// Null unless the transport view is a TimelineTransportView whose UI element is a
		/// SourceTLTransportControl.
		/// </summary>
		private PipModeSwitch PipModeSwitchControl
		{
			get
			{
				var tranView = TransportView as TimelineTransportView;
				if (tranView != null)
				{
					var transport = tranView.UIElement as SourceTLTransportControl;
					if (transport != null)
					{
						return transport.PipEditModeSwitch;
					}
				}

				return null;
			}
		}

		public Visibility PipVis
		{
			get
			{
				return _pipVis;
			}
			set
			{
				if (_pipVis != value)
				{
					_pipVis = value;
					OnPropertyChanged("PipVis");
					// Hiding the PiP frames can bring the pivot handle back, under the same
					// conditions as in TimelineMediaModel_PropertyChanged plus a null check.
					PivotVis = _pipVis == Visibility.Collapsed && 
						TimelineMediaModel != null &&
						(TimelineMediaModel.IsSelectedEditorTab || TimelineMediaModel.IsEditorTabFloat) &&
						TimelineMediaModel.CurEditEffect == TimelineMediaEditorModel.CurEditEffectType.Property;
				}
			}
		}

		public PipEditMode CurEditMode
		{
			get
			{
				return _curEditMode;
			}
			set
			{
				if (_curEditMode != value)
				{
					// The turn-on event fires before the field changes, so handlers still read
					// CurEditMode as PMM_NONE.
					if (_curEditMode == PipEditMode.PMM_NONE)
					{
						NotifyTurnOnPip();
					}

					_curEditMode = value;
					OnPropertyChanged("CurEditMode");
					// The new mode is passed to the timeline and the PiP frames are rebuilt or
					// hidden.
					RefreshPip();
				}
			}
		}

		public bool PivotVis
		{
			get
			{
				return _pivotVis;
			}
			set
			{
				if (_pivotVis != value)
				{
					_pivotVis = value;
					OnPropertyChanged("PivotVis");

					// Only a change to visible recomputes the position; hiding keeps the last
					// PivotLeft and PivotTop.
					if (_pivotVis)
					{
						RefreshPivotPoint();
					}
				}
			}
		}

		public double PivotRadius
		{
			get
			{
				return _pivotRadius;
			}
			set
			{
				if (_pivotRadius != value)
				{
					_pivotRadius = value;
					OnPropertyChanged("PivotRadius");
				}
			}
		}

		public double PivotTop
		{
			get
			{
				return _pivotTop;
			}
			set
			{
				if (_pivotTop != value)
				{
					_pivotTop = value;
					OnPropertyChanged("PivotTop");
				}
			}
		}

		public double PivotLeft
		{
			get
			{
				return _pivotLeft;
			}
			set
			{
				if (_pivotLeft != value)
				{
					_pivotLeft = value;
					OnPropertyChanged("PivotLeft");
				}
			}
		}

		public TimelineMediaEditorModel TimelineMediaModel
		{
			get
			{
				GenericPreviewModel gpm = this.Model as GenericPreviewModel;
				if (gpm != null)
				{
					return gpm.TimelineMediaModel;
				}

				return null;
			}
		}

		public bool IsSourcePartsVisible
		{
			get
			{
				return false;
			}
		}

		public bool IsTimelinePartsVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsDvdMenuPartsVisible
		{
			get
			{
				return false;
			}
		}

		public bool IsPlayerBarVisible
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
					OnPropertyChanged("IsPlayerBarVisible");
				}
			}
		}

		public bool IsTransportPartsVisible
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
					OnPropertyChanged("IsTransportPartsVisible");
				}
			}
		}

		public bool HideFullScreenButton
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

		public bool ShowTrimModeButton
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

		public bool IsTimeControlVisible
		{
			get
			{
				return true;
			}
		}

		public bool IsMenuButtonVisible
		{
			get
			{
				return false;
			}
		}

		public bool IsDualModeButtonVisible
		{
			set
			{
				if (_isDualModeButtonVisible != value)
				{
					_isDualModeButtonVisible = value;
					OnPropertyChanged("IsDualModeButtonVisible");
				}
			}
			get
			{
				// The stored flag counts only when the model is a feature service with the
				// dual-view feature enabled; otherwise the getter returns false.
				IFeatureService fs = this.GenericPreviewModel as IFeatureService;
				if (fs == null || !fs.IsFeatureEnabled[PixieFeatureenum.PixieFeature_DualViewMode.ToString()])
                    return false;

                return _isDualModeButtonVisible;
			}
		}

		public bool IsSourceSelected
		{
			set
			{
				if (_isSourceSelected != value)
				{
					_isSourceSelected = value;
					OnPropertyChanged("IsSourceSelected");
				}
			}
			// The getter reads the model's asset-loaded state, so the stored field does not affect
			// what bindings see.
			get
			{
				if (this.GenericPreviewModel == null)
					return false;

				return this.GenericPreviewModel.IsAssetLoaded;
			}
		}

		public string NothingSelectedMessage
		{
			get
			{
			    return string.Empty;
			}
		}

		public string NoPreviewMessage
		{
			get
			{
				return _noPreviewString;
			}
			private set
			{
				if (_noPreviewString !=  value)
				{
					_noPreviewString = value;
					OnPropertyChanged("NoPreviewMessage");
				}
			}
		}

		/// <summary>
		/// Each translated tooltip is fetched on first use and cached; an empty translation is
		/// fetched again on the next read.
		/// </summary>
		public string DualModeToolTipText
		{
			get
			{
				if (this.GenericPreviewModel != null)
				{
					if (!this.GenericPreviewModel.IsDualMode)
					{
						if (string.IsNullOrEmpty(_notDualModeToolTipText))
						{
							_notDualModeToolTipText = StringTranslator.GetString("MECNS.DualMode_NotDual_ToolTipButtonText");
						}

						return _notDualModeToolTipText;
					}
					else
					{
						if (string.IsNullOrEmpty(_dualModeToolTipText))
						{
							_dualModeToolTipText = StringTranslator.GetString("MECNS.DualMode_Dual_ToolTipButtonText");
						}

						return _dualModeToolTipText;
					}
				}
				else
				{
					return string.Empty;
				}
			}
		}
		#endregion

		#region IDockable implementation
        public override bool IsFloat
        {
            get
            {
                return base.IsFloat;
            }
            set
            {
                // Compares against the base class's float field, which the getter reads through
                // base.IsFloat.
                if (_isFloatMode != value)
                {
                    OnPropertyChanging("IsFloat");
                    _isFloatMode = value;

                    // Only the change to floating opens the undock window; no window call is made
                    // on the way back.
                    if (_isFloatMode)
                    {
                        EditorComponents.Util.FloatWindow.FloatWindow.OpenUndockWindow(this, null);
                    }

                    // The preview model is assumed to be a GenericPreviewModel here, and the float
                    // state is copied to it before listeners are notified.
                    GenericPreviewModel gpm = this.GenericPreviewModel as GenericPreviewModel;
                    gpm.IsFloat = _isFloatMode;

                    OnPropertyChanged("IsFloat");

                    if (PipModeSwitchControl != null)
					{
						// While floating, the PiP switch gets a 15-unit right margin; docked, it
						// has none.
						PipModeSwitchControl.SetValue(FrameworkElement.MarginProperty,
						                               _isFloatMode ? new Thickness (0,0,15,0) : new Thickness(0));
					}
                }
            }
        }


		public override string FloatTitle
		{
			get
			{
				return StringTranslator.GetString("MNS.MovieEditor.Preview.Timeline.TabDisplayName");
			}
			set
			{
			}
		}
		#endregion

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

		/// <summary>
		/// Looks up the enclosing TabControl and the header panel named "HeaderPanel" in its
		/// template; if either is missing, TabPanelHeight keeps its value.
		/// </summary>
		public void SetTabPanelHeightFromTabControl()
		{
			TabControl control = VisualTree.FindParent<TabControl>(_userControl);
			if (control != null)
			{
				TabPanel panel = control.Template.FindName("HeaderPanel", control) as TabPanel;
				if (panel != null)
				{
					TabPanelHeight = panel.ActualHeight;
				}
			}
		}

		public IView InlayView
		{
			get
			{
				return _inlayView;
			}
			set
			{
				_inlayView = value;
				OnPropertyChanged("InlayView");
			}
		}

		public IView TransportRulerView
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

		/// <summary>The view of the media editor's seamless transition; it shows while one is edited.</summary>
		public IView SeamlessView
		{
			get
			{
				return _seamlessView;
			}
			set
			{
				_seamlessView = value;
				OnPropertyChanged("SeamlessView");
			}
		}

		/// <summary>The view of the media editor's fish-eye editor; it shows while a fish-eye clip is edited.</summary>
		public IView FishEyeView
		{
			get
			{
				return _fishEyeView;
			}
			set
			{
				_fishEyeView = value;
				OnPropertyChanged("FishEyeView");
			}
		}

		public IView TransportView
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

		#endregion
        /// <summary>
        /// Hands the PiP frames and their sequence to the canvas, which draws one frame per entry.
        /// </summary>
        public void ResetPipItem(IList<PipInfo> list, PinnacleServices.ISequence sequence)
		{
			_userControl.pipCanvas.ResetPipItem(list, sequence);
		}

		/// <summary>
		/// The timeline keeps the PiP mode of the switch. While a mode is on, the canvas shows a
		/// frame in that mode for each selected clip of the timeline at the playhead (in clip
		/// time); with none it is hidden.
		/// </summary>
		private void RefreshPip()
		{
			TimelineModel timeline = TimelineMediaModel == null ? null : TimelineMediaModel.TimelineModel;
			if (timeline == null)
				return;
			// The mode is stored on the timeline before the PMM_NONE check, so the timeline also
			// records the switch being turned off.
			timeline.PipEditMode = _curEditMode;
			if (_curEditMode == PipEditMode.PMM_NONE)
			{
				PipVis = Visibility.Collapsed;
				return;
			}

			List<PipInfo> list = timeline.SelectedClipList;
			foreach (PipInfo info in list)
			{
				// Converts the playhead to clip time: a scrubber at 12 s over a clip whose
				// record-in is 10 s gives 2 s.
				info.Position = timeline.ScrubberTime - timeline.Sequence.GetTrack(info.TrackIndex).GetRecIn(info.ClipIndex);
				info.Mode = _curEditMode;
			}
			ResetPipItem(list, timeline.Sequence);
			PipVis = Visibility.Visible;
		}
        /// <summary>
        /// Finds the movie editor above the timeline model and places the pivot from its sequence;
        /// with no such editor nothing changes.
        /// </summary>
        public void RefreshPivotPoint()
		{
			if (TimelineMediaModel != null)
			{
				var movieEditorModel = ((Model)TimelineMediaModel.TimelineModel).FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
				if (movieEditorModel != null)
				{
					RefreshPivotPoint(movieEditorModel.Sequence);
				}
			}
		}

        /// <summary>
        /// Reads position and pivot at the playhead from the first selected clip's properties
        /// effect and turns them into the handle's canvas coordinates and radius.
        /// </summary>
        public void RefreshPivotPoint(ISequence sequence)
		{
			if (TimelineMediaModel == null || sequence == null)
				return;

			int trackIndex = -1;
			int clipIndex = -1;
			GetIndex(sequence, ref trackIndex, ref clipIndex);	
			// With no selected clip or no matching effect, all values stay 0 and the handle
			// centres on the content rectangle.
			IEffect iEffect = GetPropertiesEffect(sequence, trackIndex, clipIndex);

			//pivot x,y,z, position x, position y
			double pivotZ = 0;
			double positionX = 0;
			double positionY = 0;
			double pivotX = 0;
			double pivotY = 0;

			if (iEffect != null)
			{
				IOperatorProperty prop = iEffect.GetProperty(iEffect.Categories);
				if (prop == null || prop.Parameters == null)
				    return;

                prop.Duration = (MTime)GetDuration(sequence, trackIndex, clipIndex);
                // Parameter values are read at the playhead measured from the clip's record-in.
                MTime curPos = new MTime(TimelineMediaModel.Position - TimelineMediaModel.RecIn);

				GetParameterValueByID(prop, OperatorIDs.PropertyID_PositionX, curPos, ref positionX);
                GetParameterValueByID(prop, OperatorIDs.PropertyID_PositionY, curPos, ref positionY);
                GetParameterValueByID(prop, OperatorIDs.PropertyID_PivotX, curPos, ref pivotX);
                GetParameterValueByID(prop, OperatorIDs.PropertyID_PivotY, curPos, ref pivotY);
                GetParameterValueByID(prop, OperatorIDs.PropertyID_PivotZ, curPos, ref pivotZ);
			}

			Rect contentRect = new Rect();
			CalcContentRect(ref contentRect);

			// Position and pivot values are percentages of the content size, with positive Y
			// meaning up, hence the sign flips on the Y terms.
			double positionXOffset = (contentRect.Width * positionX) / 100.0;
            double positionYOffset = (contentRect.Height * (-positionY)) / 100.0;
		    // Example: content rect (0, 75, 800, 450) with position 10/20 and pivot 0/0 gives
		    // offsets 80 and -90, so the point is (480, 135) inside the rect.
		    Point pt = new Point(((pivotX * 0.01 + 0.5) * contentRect.Width) + positionXOffset,
		                         ((pivotY * (-0.01) + 0.5) * contentRect.Height) + positionYOffset);

			// Radius 9 shrinks as pivot Z grows: Z 200 gives 7. Left and top are the handle's
			// corner, so the example point becomes left 471 and top 201 after adding the rect
			// offset.
			PivotRadius = -pivotZ * 0.01 + 9;
		    PivotLeft = (pt.X + contentRect.X) - PivotRadius;
		    PivotTop = (pt.Y + contentRect.Y) - PivotRadius;
		}

		/// <summary>
		/// Sizes the picture inside the pivot canvas at the current zoom, centred, with every edge
		/// truncated to whole units. It leaves the rectangle unchanged when the canvas or the
		/// content has no size.
		/// </summary>
		private void CalcContentRect(ref Rect contentRect)
		{
			if (_userControl.pivotCanvas == null)
			    return;
			if (PreviewContentSize.Width <= 0)
			    return;

			var previewSize = new Size(_userControl.pivotCanvas.Width, _userControl.pivotCanvas.Height);
			if (previewSize.IsEmpty)
				return;

			double max2WidthRatio = 0;
			double max2HeightRatio = 0;
			if (PreviewContentSize.Width > 0)
				max2WidthRatio = previewSize.Width / PreviewContentSize.Width;

			if (PreviewContentSize.Height > 0)
				max2HeightRatio = previewSize.Height / PreviewContentSize.Height;

			// Fit zoom uses the smaller axis ratio, so the whole picture shows. Example: an
			// 800x600 canvas and 1920x1080 content give ratios 0.4167 and 0.5556, so the zoom is
			// 0.4167 and the picture is 800x450 at Y = 75.
			double containZoom = 0;
			if (FitZoom <= 0.0)
			{
				containZoom = Math.Min(max2WidthRatio, max2HeightRatio);
			}
			else
			{
				containZoom = FitZoom;
			}

			Size zoomedSize = new Size(PreviewContentSize.Width * containZoom, PreviewContentSize.Height * containZoom);

			Rect zoomedBounds = new Rect(zoomedSize);
			zoomedBounds.X = (previewSize.Width - zoomedBounds.Width) / 2;
			zoomedBounds.Y = (previewSize.Height - zoomedBounds.Height) / 2;
			zoomedBounds.X = (int)zoomedBounds.X;
			zoomedBounds.Y = (int)zoomedBounds.Y;
			zoomedBounds.Width = (int)zoomedBounds.Width;
			zoomedBounds.Height = (int)zoomedBounds.Height;

			contentRect = zoomedBounds;
		}

		/// <summary>
		/// Returns the first effect on the clip whose property operator carries the given GUID, or
		/// null when the indexes are out of range or no effect matches.
		/// </summary>
		private IEffect GetPropertiesEffect(ISequence sequence, int trackIndex, int clipIndex)
		{
			if (sequence == null)
				return null;

			if (trackIndex < 0 || trackIndex >= sequence.GetTrackCount())
				return null;
			ITrack track = sequence.GetTrack((uint)trackIndex);

			if (clipIndex < 0 || clipIndex >= track.GetClipCount())
				return null;

			IEffectCollection col = track.GetClipEffects((uint)clipIndex);
			IEffect effect = null;
			if (col == null)
				return effect;

			foreach(IEffect ie in col)
			{
				IOperatorProperty obj = ie.GetProperty(ie.Categories);
				if (obj.ID.Operator.Equals(new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D")))
				{
					effect = ie;
					break;
				}
			}

			return effect;
		}

		/// <summary>
		/// The clip's length, taken as its time at index 1 minus its time at index 0; out-of-range
		/// indexes give 0.
		/// </summary>
		private double GetDuration(ISequence sequence, int trackIndex, int clipIndex)
		{
			if (sequence == null)
				return 0;

			if (trackIndex < 0 || trackIndex >= sequence.GetTrackCount())
				return 0;
			ITrack track = sequence.GetTrack((uint)trackIndex);

			if (clipIndex < 0 || clipIndex >= track.GetClipCount())
				return 0;

			return track.GetClipTime((uint)clipIndex, 1) - track.GetClipTime((uint)clipIndex, 0);
		}

		/// <summary>
		/// Scans tracks in order and clips within each track, and keeps the first selected clip.
		/// With no selection both indexes stay at the caller's -1.
		/// </summary>
		private void GetIndex(ISequence sequence, ref int trackIndex, ref int clipIndex)
		{
			if (sequence == null)
				return;

			bool selected = false;
			for(uint trackIdx = 0; trackIdx < sequence.GetTrackCount(); ++trackIdx)
			{
				PinnacleServices.ITrack track = sequence.GetTrack(trackIdx);
				for(uint clipIdx = 0; clipIdx < track.GetClipCount(); ++clipIdx)
				{
					if(track.IsSelected(clipIdx))
					{
						selected = true;
						trackIndex = (int)trackIdx;
						clipIndex = (int)clipIdx;
						break;
					}
				}
				if (selected)
					break;
			}
		}

		/// <summary>
		/// Reads the value of the first parameter with the given ID at the given time; with no
		/// match the caller's value is left unchanged.
		/// </summary>
		private void GetParameterValueByID(IOperatorProperty iop, int id, MTime pos, ref double parameterValue)
		{
			foreach(IParameter p in iop.Parameters)
			{
				if (p.ID == id)
				{
					SequenceHelper.GetPropertyValue(p, pos, p.ID, ref parameterValue);
					break;
				}
			}
		}

		// get pivotX pivotY actions
		public List<OperatorInterpolationAction> GetPivotPointActions(Point p)
		{
			if (TimelineMediaModel == null)
			    return null;

			var movieEditorModel = ((Model)TimelineMediaModel.TimelineModel).FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
			if (movieEditorModel == null)
				return null;

			var sequence = movieEditorModel.Sequence;

			int trackIndex = -1;
			int clipIndex = -1;
			GetIndex(sequence, ref trackIndex, ref clipIndex);
			IEffect iEffect = GetPropertiesEffect(sequence, trackIndex, clipIndex);
			// Returns null when no clip is selected or the clip lacks the properties effect, so
			// callers must handle a null list.
			if (iEffect == null)
				return null;

			IOperatorProperty prop = iEffect.GetProperty(iEffect.Categories);
            if (prop == null || prop.Parameters == null)
                return null;
			prop.Duration = (MTime)GetDuration(sequence, trackIndex, clipIndex);

			Rect rect = new Rect();
			CalcContentRect(ref rect);

			double positionX = 0;
			double positionY = 0;
			var curPos = new MTime(TimelineMediaModel.Position - TimelineMediaModel.RecIn);
			GetParameterValueByID(prop, OperatorIDs.PropertyID_PositionX, curPos, ref positionX);
			GetParameterValueByID(prop, OperatorIDs.PropertyID_PositionY, curPos, ref positionY);

			double positionXOffset = (rect.Width * positionX) / 100.0;
			double positionYOffset = (rect.Height * (-positionY)) / 100.0;
		    var cur = new Point(rect.X + rect.Width/2 + positionXOffset, rect.Y + rect.Height/2 + positionYOffset);

			double pivotXInt = (p.X - cur.X) / rect.Width * 100;
			double pivotYInt = -((p.Y - cur.Y) / rect.Height) * 100;

			var actions = new List<OperatorInterpolationAction>();
			var action = new OperatorInterpolationAction();
			action.type = OperatorInterpolationActionType.Set;
			action.ParameterID = OperatorIDs.PropertyID_PivotX;
			// Each keyframe is placed at the playhead in clip time with linear value interpolation
			// and discrete timing.
			action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, pivotXInt), curPos),
			                          null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Discrete);
            actions.Add(action);
			action.ParameterID = OperatorIDs.PropertyID_PivotY;
			action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, pivotYInt), curPos),
			                          null, InterpolationTypes.eInterp_Linear, TimeInterpolation.Discrete);
			actions.Add(action);

			return actions;
		}

		/// <summary>
		/// Applies keyframe actions to the selected clip's properties effect. Without commit the
		/// command runs simulated and asynchronously, as for a live drag; with commit it runs
		/// synchronously.
		/// </summary>
		public void SetPropertyByAction(List<OperatorInterpolationAction> actions, bool commit)
		{
			if (actions == null || actions.Count == 0 || TimelineMediaModel == null)
				return;

			var movieEditorModel = ((Model)TimelineMediaModel.TimelineModel).FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
			if (movieEditorModel == null)
				return;

			var sequence = movieEditorModel.Sequence;

			int trackIndex = -1;
			int clipIndex = -1;
			GetIndex(sequence, ref trackIndex, ref clipIndex);
			IEffect iEffect = GetPropertiesEffect(sequence, trackIndex, clipIndex);
			if (iEffect == null)
				return;

			ICommandRegistry registry = AppFramework.PublicInterface.Get<ICommandRegistry>();
			IEffectInterpolationCommand command = registry.CreateCommand<IEffectInterpolationCommand>();
			command.EffectId = iEffect.ObjectId;
			command.SetActions(actions.ToArray());
			// New keys land within one frame of existing ones, as given by the timeline's frame
			// length.
			command.KeySnapTolerance = (MTime)TimelineMediaModel.TimelineModel.FrameLength;
			command.Simulate = !(commit);
            command.SyncKeyframes = false;
			command.EffectDuration = (MTime)GetDuration(sequence, trackIndex, clipIndex);

			// If the command sequence's context cannot be locked, the actions are dropped without
			// an error.
			if (TimelineMediaModel.TimelineModel.CommandSequence.TryLockContext(command))
			{
				if (commit)
				{
					TimelineMediaModel.TimelineModel.CommandSequence.Execute(command);
				}
				else
				{
					TimelineMediaModel.TimelineModel.CommandSequence.ExecuteAsync(command, null, null);
				}
			}
		}

        public void OnPreviewDoubleClick(Point pt, Rect contentRect)
        {
            if(PreveiwDoubleClickEvent != null)
            {
                PreveiwDoubleClickEvent(pt, contentRect);
            }
        }

        public void OnPreviewLeftMouseUp(Point pt, double width, double height)
        {
            if (PreviewLeftMouseUp != null)
            {
                PreviewLeftMouseUp(pt, width, height);
            }
        }

        public void NotifyTurnOnPip()
        {
            if (PipTurnOnEvent != null)
            {
                PipTurnOnEvent();
            }
        }

		/// <summary>
		/// Maps the zoom menu entries to factors: fit becomes -1, which the layout code treats as
		/// fit to canvas, and any unlisted entry becomes 100%.
		/// </summary>
		private double FitZoomEnum2Double(FitZoomEnum value) {
			switch(value)
			{
				case FitZoomEnum.fit:
					return -1;
				case FitZoomEnum.persent_10:
					return 0.1;
				case FitZoomEnum.persent_25:
					return 0.25;
				case FitZoomEnum.persent_50:
					return 0.5;
				case FitZoomEnum.persent_75:
					return 0.75;
				case FitZoomEnum.persent_100:
					return 1;
				case FitZoomEnum.persent_200:
					return 2;
				case FitZoomEnum.persent_400:
					return 4;
				default:
					return 1;
			}
		}
		/// <summary>
		/// A zoom pick updates FitZoom, re-raises the layout properties and moves the pivot handle
		/// to fit the new content rectangle.
		/// </summary>
		public void OnTransportPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "FitZoomSelectedIndex" && TransportView is TimelineTransportView)
			{
				var transport = TransportView as TimelineTransportView;
				// Assumes the selected combo entry's tag is a FitZoomEnum; Value is read without a
				// HasValue check.
				var enumValue = transport.FitZoomComboList[transport.FitZoomSelectedIndex].Tag as FitZoomEnum?;
				FitZoom = FitZoomEnum2Double(enumValue.Value);
				OnPropertyChanged("PreviewGridWidth");
				OnPropertyChanged("PreviewGridHeight");
				OnPropertyChanged("PreviewScrollBarVis");
				RefreshPivotPoint();
			}
		}

        /// <summary>
        /// Attached in the constructor; it does the same layout refresh as a zoom change, apart
        /// from updating FitZoom.
        /// </summary>
        public void userControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
            OnPropertyChanged("PreviewGridWidth");
            OnPropertyChanged("PreviewGridHeight");
            OnPropertyChanged("PreviewScrollBarVis");
		    RefreshPivotPoint();
		}
	}
}
