/*
 * Builds the transport bar as a panel of command buttons whose commands bind by path to whatever
 * model is set on the view. Each button carries a TransportElements tag, set through an attached
 * property of the panel, and Elements passes straight through to the panel, which uses those tags
 * to pick the buttons shown. Setting Model makes the model the panel's DataContext. The buttons'
 * bindings have no source of their own, so their commands resolve only after Model is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Localization;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The transport's buttons on a TransportView_Controls_CustomPanel, which hides button groups
    /// that do not fit; Elements chooses the buttons shown.
    /// </summary>
    public class TransportControlsView : View, ITransportView, IPublicInterface
    {
        private readonly TransportView_Controls_CustomPanel _panel = new TransportView_Controls_CustomPanel();

        public TransportControlsView()
        {
            AddButton("TransportGoFirst", "GoFirstCommand", TransportElements.GoFirst);
            AddButton("TransportStepBackward", "StepBackwardCommand", TransportElements.SingleStepBackward);
            AddButton("TransportPlay", "TogglePlayCommand", TransportElements.Play);
            AddButton("TransportStepForward", "StepForwardCommand", TransportElements.SingleStepForward);
            AddButton("TransportGoLast", "GoLastCommand", TransportElements.GoLast);
            // Mark in and mark out share the InOutMob tag, so Elements always shows or hides the
            // two together.
            AddButton("TransportMarkIn", "SetMarkInCommand", TransportElements.InOutMob);
            AddButton("TransportMarkOut", "SetMarkOutCommand", TransportElements.InOutMob);
        }

        public string Description
        {
            get { return "Transport Controls"; }
        }

        public override string ViewName
        {
            get { return "TransportControls"; }
        }

        public TransportElements Elements
        {
            get { return _panel.Elements; }
            set { _panel.Elements = value; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The DataContext takes Model as read back from the base class, so the panel sees
                // what the base setter stored rather than the raw argument.
                _panel.DataContext = Model;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _panel; }
        }

        private void AddButton(string textKey, string commandPath, TransportElements element)
        {
            // The label is the translated text for the key; the key itself is never shown.
            Button button = new Button { Content = StringTranslator.GetString(textKey) };
            // The binding is by path only: if the DataContext has no property of that name, WPF
            // leaves the command unset and does not throw.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            TransportView_Controls_CustomPanel.SetElement(button, element);
            _panel.Children.Add(button);
        }
    }
}
