// Stand-in for the host engine's marker commands and snapshot access, and for the marker
// template selector of the host's WPF framework (it sits here because it names MarkerTypes).
// Only the members the marker track calls.
using System.Windows;
using System.Windows.Controls;
using Braveren.PinnacleServices;

namespace Braveren.PinnacleServices.Commands
{
    /// <summary>A command of the engine; command sequences run it.</summary>
    public interface ICommand : System.Windows.Input.ICommand
    {
        bool CanDo();
    }

    /// <summary>A command that works on one engine object.</summary>
    public interface IObjectCommand : ICommand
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
        MarkerTypes? _selectedType;

        public event DataTemplateChangedDelegate DataTemplateChangedEvent;

        /// <summary>The kind of markers the track shows.</summary>
        public MarkerTypes MarkerType { get; set; }

        /// <summary>The item templates of normal and of chapter markers.</summary>
        public DataTemplate NormalMarkerTemplate { get; set; }
        public DataTemplate ChapterMarkerTemplate { get; set; }

        /// <summary>The template of the markers' type; the first pick, and each after the type changed, is told.</summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate template = MarkerType == MarkerTypes.Normal ? NormalMarkerTemplate : ChapterMarkerTemplate;
            if (_selectedType != MarkerType)
            {
                _selectedType = MarkerType;
                if (DataTemplateChangedEvent != null)
                    DataTemplateChangedEvent(template, MarkerType);
            }
            return template;
        }
    }
}
