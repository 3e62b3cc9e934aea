/*
 * Code-behind for a mask shape panel: it stops header clicks from spreading further, and the
 * createShape button adds an area to the bound MaskEditorModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskShapeControl : UserControl
    {
        public MaskShapeControl()
        {
            this.InitializeComponent();

            this.accordionItemHeadStackPanel.MouseLeftButtonDown += new MouseButtonEventHandler(this.OnMouseLeftButtonDown);
            // Button clicks bubbling out of the header are caught here and marked handled.
            this.accordionItemHeadStackPanel.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.OnButtonClick));
        }

        private void OnCreateButtonClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel model = this.DataContext as MaskEditorModel;

            Button button = sender as Button;
            if (button == null)
            {
                return;
            }
            // Only the button named createShape adds an area; any other sender does nothing.
            if (button.Name == "createShape")
            {
                model.AddArea();
            }
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Moves focus back one element, then marks the press handled so it stops bubbling.
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            e.Handled = true;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
