// Stand-in for the host application's WPF framework: model commands over delegates, and the
// command registry that keeps the command lists and contexts an extender registers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public delegate void ModelCommandExecute(object parameter);
    public delegate bool ModelCommandCanExecute(object parameter);

    /// <summary>An ICommand over its execute and can-execute delegates.</summary>
    public class ModelCommand : ICommand
    {
        readonly ModelCommandExecute _execute;
        readonly ModelCommandCanExecute _canExecute;

        public ModelCommand(ModelCommandExecute execute) : this(execute, null) { }

        public ModelCommand(ModelCommandExecute execute, ModelCommandCanExecute canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        EventHandler _canExecuteChanged;

        /// <summary>
        /// Raised on request (OnCanExecuteChanged) and, as for a command of the framework, whenever
        /// WPF suggests a requery. Where WPF is not loaded there is no requery to follow.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
                if (WpfRequery.IsLoaded)
                    WpfRequery.Add(value);
            }
            remove
            {
                _canExecuteChanged -= value;
                if (WpfRequery.IsLoaded)
                    WpfRequery.Remove(value);
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public virtual void Execute(object parameter)
        {
            if (_execute != null && CanExecute(parameter))
                _execute(parameter);
        }

        public void OnCanExecuteChanged()
        {
            EventHandler handler = _canExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// WPF's requery (CommandManager.RequerySuggested, of PresentationCore). Its members that name
    /// CommandManager are only reached once PresentationCore is loaded, so a command loads without it.
    /// </summary>
    static class WpfRequery
    {
        public static bool IsLoaded
        {
            get { return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationCore"); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Add(EventHandler handler)
        {
            CommandManager.RequerySuggested += handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Remove(EventHandler handler)
        {
            CommandManager.RequerySuggested -= handler;
        }
    }

    /// <summary>A model command with an on/off state, as for toggle buttons.</summary>
    public class StateModelCommand : ModelCommand
    {
        public StateModelCommand(ModelCommandExecute execute)
            : this(execute, null, false)
        {
        }

        public StateModelCommand(ModelCommandExecute execute, ModelCommandCanExecute canExecute, bool state)
            : base(execute, canExecute)
        {
            State = state;
        }

        public bool State { get; set; }
    }

    /// <summary>A key gesture that is valid in one command context.</summary>
    public class ContextGesture
    {
        public ContextGesture() { }

        public ContextGesture(string context, Key key, ModifierKeys modifiers)
        {
            Context = context;
            Key = key;
            Modifiers = modifiers;
        }

        public string Context { get; set; }
        public Key Key { get; set; }
        public ModifierKeys Modifiers { get; set; }
        /// <summary>Whether a held key runs the command again.</summary>
        public bool ProcessRepeat { get; set; }
    }

    /// <summary>A named command of a view: its text and the path of the model command it runs.</summary>
    public class ViewCommand
    {
        public ViewCommand() { }

        public ViewCommand(string name, string text, string path, ContextGesture gesture)
        {
            Name = name;
            Text = text;
            Path = path;
            Gesture = gesture;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public string Path { get; set; }
        public ContextGesture Gesture { get; set; }
        /// <summary>The command the gesture runs, with the path as its parameter.</summary>
        public System.Windows.Input.ICommand Command { get; set; }
    }

    public class ViewCommandList : Collection<ViewCommand>
    {
        /// <summary>Gives the named command of the list the model command it runs.</summary>
        public void SetModelCommand(string name, System.Windows.Input.ICommand command)
        {
            foreach (ViewCommand viewCommand in this)
            {
                if (viewCommand.Name == name)
                    viewCommand.Command = command;
            }
        }
    }

    /// <summary>Keeps the registered command lists, the contexts and the commands set on elements.</summary>
    public static class CommandRegistry
    {
        public const string DefaultContext = "Default";

        static readonly Dictionary<string, ViewCommand> _commands = new Dictionary<string, ViewCommand>();
        static readonly List<string> _contexts = new List<string> { DefaultContext };

        public static readonly DependencyProperty ViewCommandsProperty =
            DependencyProperty.RegisterAttached("ViewCommands", typeof(ViewCommandList), typeof(CommandRegistry));

        public static void RegisterCommandList(ViewCommandList list)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            foreach (ViewCommand command in list)
                _commands[command.Name] = command;
        }

        public static void RegisterContext(string context)
        {
            if (!_contexts.Contains(context))
                _contexts.Add(context);
        }

        public static bool IsContextRegistered(string context)
        {
            return _contexts.Contains(context);
        }

        public static bool IsViewCommandTemplatePresent(string name)
        {
            return name != null && _commands.ContainsKey(name);
        }

        public static ViewCommand GetViewCommand(string name)
        {
            ViewCommand command;
            return name != null && _commands.TryGetValue(name, out command) ? command : null;
        }

        public static void SetViewCommands(DependencyObject element, ViewCommandList commands)
        {
            element.SetValue(ViewCommandsProperty, commands);
        }

        public static ViewCommandList GetViewCommands(DependencyObject element)
        {
            return (ViewCommandList)element.GetValue(ViewCommandsProperty);
        }
    }
}
