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
    /// never null.
    /// </summary>
    public class DVDInlayView : View, IPublicInterface
    {
        DVDInlayControl _userControl;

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
        /// Asks for a basic "TransportControls" view of the same model and, for transport views,
        /// limits the buttons to stepping, field steps, fast seek and first/last.
        /// </summary>
        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);

            if (_userControl != null)
            {
                IModel model = Model;
                IView subview = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Novice, "TransportControls"));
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
                    _userControl.ucControls.Child = subview.UIElement;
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
