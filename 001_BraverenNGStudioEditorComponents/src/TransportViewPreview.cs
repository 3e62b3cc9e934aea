/*
 * Framework view that wraps a TransportControlPreview, exposing it as the UI element and handing
 * any assigned model to it as DataContext.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class TransportViewPreview : View, IPublicInterface
    {
        TransportControlPreview _UserControl;

        public string Description
        {
            get { return "Transport Preview only"; }
        }

        public override string ViewName
        {
            get { return "Transport Preview"; }
        }

        public override Braveren.AppFramework.WPF.IModel Model
        {
            set
            {
                // The base stores the model first, and DataContext is then read back from it, so
                // bindings in the preview see the same object.
                base.Model = value;
                _UserControl.DataContext = Model;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public TransportViewPreview()
            : base()
        {
            // The control is created here so it exists before any Model assignment uses it.
            _UserControl = new TransportControlPreview();
        }
    }
}
