using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for MovieEditorTabControl.xaml: the slots of the library, media editor and
    /// mask editor panes in the tabbed, dual and single layouts, and the buttons that float them.
    /// </summary>
    public partial class MovieEditorTabControl : UserControl
    {
        /// <summary>Raised by a float button; the FloatEventArgs name the button.</summary>
        public event EventHandler UnDockClick;

        public MovieEditorTabControl()
        {
            InitializeComponent();
        }

        private void FloatButton_Click(object sender, RoutedEventArgs e)
        {
            if (UnDockClick != null)
                UnDockClick(this, new FloatEventArgs((sender as FrameworkElement).Name));
        }
    }
}
