// Stand-in for the host engine's command system: command sequences run commands on objects of
// the engine and report each one executed.
using System;
using System.Windows.Threading;

namespace Braveren.PinnacleServices
{
    public enum CommandExecutionMode { UserUndoable, SystemUndoable, NotUndoable }

    /// <summary>How a command the sequence executed went.</summary>
    public interface ICommandInfo
    {
        Type CommandType { get; }
        bool Success { get; }
        CommandExecutionMode ExecutionMode { get; }
    }

    public class CommandExecutedEventArgs : EventArgs
    {
        public CommandExecutedEventArgs(ICommandInfo info)
        {
            CustomCommandInfo = info;
        }

        public ICommandInfo CustomCommandInfo { get; private set; }
    }

    public interface IObjectSnapshot
    {
        ID ObjectId { get; }
        uint GetNumberOfMarkers();
        MTime GetMarkerPosition(uint index);
        MTime GetMarkerDuration(uint index);
        string GetMarkerProperty(uint index, string name);
        string GetMetadata(string name);
        bool Is<T>() where T : class;
        T As<T>() where T : class;
    }

    public interface ICommandNotificationDispatcher { }

    /// <summary>Hands command notifications to a WPF dispatcher.</summary>
    public class WPFCommandNotificationDispatcher : ICommandNotificationDispatcher
    {
        public WPFCommandNotificationDispatcher(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public Dispatcher Dispatcher { get; private set; }
    }

    public interface ICommandSequence
    {
        event EventHandler<CommandExecutingEventArgs> CommandExecuting;
        event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        void CancelSimulation();
        bool TryLockContext(System.Windows.Input.ICommand command, int timeout = 0);
        bool Execute(System.Windows.Input.ICommand command);
        void ExecuteAsync(System.Windows.Input.ICommand command, object callback = null, object state = null);
        bool CanExecute(System.Windows.Input.ICommand command);
        /// <summary>How many commands can be undone.</summary>
        uint UndoCount { get; }
        /// <summary>Undoes (negative steps) or redoes (positive steps) commands.</summary>
        void Wind(int steps);
    }

    public interface ICommandSequenceManager
    {
        ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher);
    }
}
