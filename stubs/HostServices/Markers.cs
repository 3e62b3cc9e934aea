// Stand-in for the host engine's marker commands and snapshot access, and for the marker
// template selector of the host's WPF framework (it sits here because it names MarkerTypes).
// Only the members the marker track calls.
using System.Windows;
using System.Windows.Controls;
using Braveren.PinnacleServices;

namespace Braveren.PinnacleServices
{
    /// <summary>Identifies an object of the engine.</summary>
    public struct ID { }

    /// <summary>Creates the engine's commands by their interface.</summary>
    public interface ICommandRegistry
    {
        T CreateCommand<T>() where T : class;
    }
}

namespace Braveren.PinnacleServices.Commands
{
    public interface IBaseCommand
    {
        bool CanDo();
    }

    /// <summary>A command that works on one engine object.</summary>
    public interface IObjectCommand : IBaseCommand
    {
        void SetObject(ID objectId);
    }

    public interface IObjectAddMarkerCommand : IObjectCommand
    {
        MTime Position { get; set; }
        MTime Duration { get; set; }
        string Property { get; set; }
    }

    public interface IObjectModifyMarkerCommand : IObjectCommand
    {
        uint Index { get; set; }
        MTime NewPosition { get; set; }
        MTime NewDuration { get; set; }
        string NewProperty { get; set; }
        bool Simulate { get; set; }
    }

    public interface IObjectRemoveMarkerCommand : IObjectCommand
    {
        uint Index { get; set; }
    }
}

namespace Braveren.AppFramework.WPF
{
    public delegate void DataTemplateChangedDelegate(DataTemplate NewDataTemplate, MarkerTypes NewMarkerType);

    /// <summary>Picks the item template of a marker by its type and tells when the type changes.</summary>
    public class MarkerTypeTemplateSelector : DataTemplateSelector
    {
        public event DataTemplateChangedDelegate DataTemplateChangedEvent;
    }
}
