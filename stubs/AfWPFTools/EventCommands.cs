// Stand-in for the host application's WPF framework (AfWPFTools): the binding of an element's
// events to commands of its DataContext, as the trim editor and the storyline name it.
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Runs a command when the element raises an event, with the event's arguments in an
    /// EventCommandParameter; each attached property names its event.
    /// </summary>
    public static class EventCommand
    {
        public static readonly DependencyProperty LoadedProperty = Register("Loaded", FrameworkElement.LoadedEvent);
        public static readonly DependencyProperty ContextMenuOpeningProperty = Register("ContextMenuOpening", FrameworkElement.ContextMenuOpeningEvent);
        public static readonly DependencyProperty MouseLeftButtonDownProperty = Register("MouseLeftButtonDown", UIElement.MouseLeftButtonDownEvent);
        public static readonly DependencyProperty MouseMoveProperty = Register("MouseMove", UIElement.MouseMoveEvent);
        public static readonly DependencyProperty MouseLeftButtonUpProperty = Register("MouseLeftButtonUp", UIElement.MouseLeftButtonUpEvent);

        public static ICommand GetLoaded(DependencyObject d) { return (ICommand)d.GetValue(LoadedProperty); }
        public static void SetLoaded(DependencyObject d, ICommand value) { d.SetValue(LoadedProperty, value); }
        public static ICommand GetContextMenuOpening(DependencyObject d) { return (ICommand)d.GetValue(ContextMenuOpeningProperty); }
        public static void SetContextMenuOpening(DependencyObject d, ICommand value) { d.SetValue(ContextMenuOpeningProperty, value); }
        public static ICommand GetMouseLeftButtonDown(DependencyObject d) { return (ICommand)d.GetValue(MouseLeftButtonDownProperty); }
        public static void SetMouseLeftButtonDown(DependencyObject d, ICommand value) { d.SetValue(MouseLeftButtonDownProperty, value); }
        public static ICommand GetMouseMove(DependencyObject d) { return (ICommand)d.GetValue(MouseMoveProperty); }
        public static void SetMouseMove(DependencyObject d, ICommand value) { d.SetValue(MouseMoveProperty, value); }
        public static ICommand GetMouseLeftButtonUp(DependencyObject d) { return (ICommand)d.GetValue(MouseLeftButtonUpProperty); }
        public static void SetMouseLeftButtonUp(DependencyObject d, ICommand value) { d.SetValue(MouseLeftButtonUpProperty, value); }

        /// <summary>
        /// An attached command property of the event: the element's handler, added with its first
        /// command, runs the command the property holds when the event comes.
        /// </summary>
        static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            DependencyProperty property = null;
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
            {
                UIElement element = d as UIElement;
                if (element == null || e.OldValue != null)
                    return;
                element.AddHandler(routedEvent, new RoutedEventHandler((sender, args) =>
                {
                    ICommand command = (ICommand)element.GetValue(property);
                    var parameter = new EventCommandParameter<object, RoutedEventArgs> { EventArgs = args };
                    if (command != null && command.CanExecute(parameter))
                        command.Execute(parameter);
                }));
            }));
            return property;
        }
    }
}
