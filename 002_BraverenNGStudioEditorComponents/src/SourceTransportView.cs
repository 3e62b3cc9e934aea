using System.Windows.Input;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The source preview's transport bar; it also holds the insert-to-timeline command that the
    /// source preview hands down.
    /// </summary>
    public class SourceTransportView : GenericTransportView, ISourceTransportView
    {
        private ICommand _insertToTimelineCommand;

        public override string ViewName
        {
            get { return "SourceTransportView"; }
        }

        public override string TransportType
        {
            get { return "Source"; }
        }

        public ICommand InsertToTimelineCommand
        {
            get { return _insertToTimelineCommand; }
            set
            {
                if (_insertToTimelineCommand != value)
                {
                    _insertToTimelineCommand = value;
                    OnPropertyChanged("InsertToTimelineCommand");
                }
            }
        }
    }
}
