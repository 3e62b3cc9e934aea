/*
 * Gives a preview a transport bar: the shared control is bound to this view, and CreateChildViews
 * fills it with the transport controls that the model-view manager returns for the preview model's
 * transport.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A preview's transport bar: the transport controls of the preview model's transport, nested
    /// in the shared source/timeline transport control.
    /// </summary>
    public class GenericTransportView : CommonTransportView
    {
        public GenericTransportView()
        {
            _userControl = new SourceTLTransportControl();
            _userControl.DataContext = this;
        }

        public override string ViewName
        {
            get { return "GenericTransportView"; }
        }

        public override string TransportType
        {
            get { return "Generic"; }
        }

        public override void CreateChildViews()
        {
            // A null result, or a view that is not an ITransportView, leaves the bar with no
            // nested controls and TransportView unchanged.
            ITransportView transportView = ModelViewManager.GetView(GenericPreviewModel.M_Transport, new MvViewHint(MvExpertLevel.Expert, "TransportControls")) as ITransportView;
            if (transportView != null)
            {
                AddNestedView(transportView);
                TransportView = transportView;
            }
        }
    }
}
