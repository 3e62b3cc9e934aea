using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Asks for a sequence's video format in a modal window around a ResolutionControl.
    /// </summary>
    public static class ResolutionControlDialog
    {
        /// <summary>
        /// Returns the chosen format; changed is set only when the user confirms a format other
        /// than the current one. A cancelled dialog returns the current format.
        /// </summary>
        public static VideoFormat RunDialog(VideoFormat current, SequenceModel sequenceModel, ref bool changed)
        {
            ResolutionControl control = new ResolutionControl { SequenceModel = sequenceModel, SelectedVideoFormat = current };
            Button ok = new Button { Content = StringTranslator.GetString("OK"), IsDefault = true, MinWidth = 80 };
            Button cancel = new Button { Content = StringTranslator.GetString("Cancel"), IsCancel = true, MinWidth = 80 };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            DockPanel.SetDock(buttons, Dock.Bottom);
            DockPanel content = new DockPanel();
            content.Children.Add(buttons);
            content.Children.Add(control);
            Window window = new Window
            {
                Title = StringTranslator.GetString("MECNS.Resolution"),
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current == null ? null : Application.Current.MainWindow
            };
            ok.Click += (sender, e) => window.DialogResult = true;
            if (window.ShowDialog() != true || control.SelectedVideoFormat == current)
                return current;
            changed = true;
            return control.SelectedVideoFormat;
        }
    }
}
