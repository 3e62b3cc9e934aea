/*
 * Provides one lazily created ClipTransitionContextMenu through Instance and, when a transition
 * menu item itself receives focus, passes keyboard focus on to the next element.
 */
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class ClipTransitionContextMenu : ContextMenu
    {
        private static ClipTransitionContextMenu _instance;
   
        public ClipTransitionContextMenu()
        {
            InitializeComponent();
        }

        public static ClipTransitionContextMenu Instance
        {
            get
            {
                // Created on first access and reused after that, so every caller gets the same
                // menu object along with any state left on it.
                if (_instance == null)
                {
                    _instance = new ClipTransitionContextMenu();
                }
                return _instance;
            }
        }

        private void TransitionMenuItem_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // GotFocus bubbles, so this test limits the move to focus landing on the item itself;
            // without it, focus arriving on a child of the item would be pushed away too.
            if (e.OriginalSource == sender)
            {
                System.Windows.Input.TraversalRequest request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                // Gets the element that has focus. 
                System.Windows.FrameworkElement elementWithFocus =
                           System.Windows.Input.Keyboard.FocusedElement as System.Windows.FrameworkElement;

                // Change keyboard focus. 
                if (elementWithFocus != null)
                {
                    elementWithFocus.MoveFocus(request);
                }
            } 
        }  
    }
}
