using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for DVDInlayView.xaml
    /// </summary>
    public partial class DVDInlayControl : UserControl
    {
        public DVDInlayControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// View that hosts DVDInlayControl. The control is created in the constructor, so UIElement is
    /// never null. It is the player's view: the base player's, and the "Inlay" of a preview.
    /// </summary>
    public class DVDInlayView : View, IPublicInterface, IBasePlayerView, IInlayView
    {
        DVDInlayControl _userControl;
        IView _overlayControlView;

        public DVDInlayView()
        {
            _userControl = new DVDInlayControl();
        }

        public override string ViewName
        {
            get { return "DVD"; }
        }

        public string Description
        {
            get { return "DVD Inlay View"; }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }

        /// <summary>
        /// Only the setter is overridden; the model is also pushed into the control's DataContext
        /// for its bindings.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _userControl.DataContext = Model;
            }
        }

        /// <summary>
        /// The controls shown with the picture, in ucControls; null leaves that area empty.
        /// </summary>
        public IView OverlayControlView
        {
            get { return _overlayControlView; }
            set
            {
                _overlayControlView = value;
                _userControl.ucControls.Child = value != null ? value.UIElement : null;
            }
        }

        /// <summary>
        /// The transport beside the player: the preview's own, or that of the preview the player
        /// model is nested in; null when there is none.
        /// </summary>
        ITransportModel TransportModel
        {
            get
            {
                IPreviewMediaPlayerModel preview = Model as IPreviewMediaPlayerModel;
                Braveren.AppFramework.WPF.Model nested = Model as Braveren.AppFramework.WPF.Model;
                if (preview == null && nested != null)
                    preview = nested.ParentModel as IPreviewMediaPlayerModel;
                return preview != null ? preview.M_Transport : null;
            }
        }

        /// <summary>
        /// Asks for a basic "TransportControls" view of the transport beside the player (the
        /// player's own model would give this view again, without end) and, for transport views,
        /// limits the buttons to stepping, field steps, fast seek and first/last.
        /// </summary>
        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);

            if (_userControl != null)
            {
                IView subview = ModelViewManager.GetView(TransportModel, new MvViewHint(MvExpertLevel.Novice, "TransportControls"));
                if (subview is ITransportView)
                {
                    ITransportView transportView = subview as ITransportView;
                    transportView.Elements = TransportElements.GoLast |
                         TransportElements.SingleStepBackward |
                         TransportElements.SingleStepForward |
                         TransportElements.GoFirst |
                         TransportElements.FastBackward |
                         TransportElements.SingleFieldForward |
                         TransportElements.SingleFieldBackward |
                         TransportElements.FastForward;
                }

                // The sub-view is registered as nested and its element is placed in ucControls.
                // With no view, that area stays empty.
                if (subview != null)
                {
                    AddNestedView(subview);
                    OverlayControlView = subview;
                }
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
            if (_userControl != null)
            {
                // Detaching the sub-view's element frees it, since a WPF element can have only one
                // parent.
                _userControl.ucControls.Child = null;
            }
        }
    }
}
