// Stand-in for the host engine's command system: command sequences run commands on objects of
// the engine and report each one executed.
using System;
using System.Windows.Threading;

namespace Braveren.PinnacleServices
{
    public interface ICommandInfo { }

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
        event EventHandler<CommandExecutedEventArgs> CommandExecuted;
        bool TryLockContext(System.Windows.Input.ICommand command, int timeout);
        void Execute(System.Windows.Input.ICommand command);
        void ExecuteAsync(System.Windows.Input.ICommand command, object callback, object state);
    }

    public interface ICommandSequenceManager
    {
        ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher);
    }
}
