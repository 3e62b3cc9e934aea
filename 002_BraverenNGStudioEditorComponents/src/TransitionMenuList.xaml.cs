/*
 * Code-behind for a user control listing transitions that adds keyboard and mouse focus handling.
 * The Down, Up and Right arrow keys move focus from the currently focused element in that
 * direction and mark the key handled. Enter runs the ReplaceTransitionHandleCommand of the focused
 * element's TransitionItem data context. Mouse enter gives focus to the hovered element, so
 * keyboard focus follows the mouse.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF.DragDrop;
using Braveren.NGStudio.UIToolkit;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TransitionMenuList : UserControl
    {
        public TransitionMenuList()
        {
            InitializeComponent();
        }

        // focus is moved with arrow keys
        // this will set the transition default when enter key is made
        private void transitionMenuList_KeyDown(object sender, KeyEventArgs e)
        {
            FocusNavigationDirection? direction = null;

            switch (e.Key)
            {
                case Key.Down: direction = FocusNavigationDirection.Down; break;
                case Key.Up: direction = FocusNavigationDirection.Up; break;
                // Left is not mapped, so it falls to the default case and is not handled here.
                case Key.Right: direction = FocusNavigationDirection.Right; break;
                // Enter leaves direction null, so the key is not marked handled and keeps routing
                // to other handlers.
                case Key.Enter:
                    FrameworkElement feC = Keyboard.FocusedElement as FrameworkElement;
                    if (feC != null)
                    {
                        TransitionItem transitionItem = feC.DataContext as TransitionItem;
                        if (transitionItem != null)
                        {
                            transitionItem.ReplaceTransitionHandleCommand.Execute(null);
                        }
                    }
                    break;
                default: break;
            }

            if (direction != null)
            {
                // Focus moves from Keyboard.FocusedElement, not from the sender, so navigation
                // starts at whichever item currently has focus.
                TraversalRequest tRequest = new TraversalRequest(direction.Value);
                FrameworkElement feF = Keyboard.FocusedElement as FrameworkElement;
                if (feF != null)
                    feF.MoveFocus(tRequest);
                e.Handled = true;
            }
        }

        // focus was not shifting with mouse enter / mouse move
        private void transitionMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as FrameworkElement).Focus();
        } 
    }
}
