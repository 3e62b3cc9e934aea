/*
 * Provides a context menu for clips with one shared, lazily created instance. When the transition
 * menu item itself receives focus, it moves keyboard focus on to the next element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.ComponentModel.Design;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for ClipContextMenu.xaml
    /// </summary>
    public partial class ClipContextMenu : ContextMenu
    {
        private static ClipContextMenu _instance;
        public static ClipContextMenu Instance
        {
            get
            {
                // The first read of Instance creates the menu, and every later read returns that
                // same object.
                if (_instance == null)
                {
                    _instance = new ClipContextMenu();
                }
                return _instance;
            }
        }
       public   ClipContextMenu()
        {
            InitializeComponent();
        }


    
        private void TransitionMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // The check skips GotFocus events that bubbled up from child elements, so only focus
            // landing directly on the menu item is handled.
            if (e.OriginalSource == sender)
            {
                ///This logic is for hack.
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                FrameworkElement element = Keyboard.FocusedElement as FrameworkElement;
                if (element != null)
                {
                   // Moving focus to the next element in the tab order keeps focus off the
                   // transition item.
                   element.MoveFocus(request);
                }
            }

        }
    }
}
