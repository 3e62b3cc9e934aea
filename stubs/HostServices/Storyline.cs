// Stand-in for the host application's editor API as the navigator, the storyline and the chapter
// markers call it: their model interfaces, the storyline's items, the range connectors' pins and
// the chapter commands, with only the members the components call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;

namespace Braveren.NGStudio.Api
{
    /// <summary>A model that reports the object the user picked to edit.</summary>
    public interface IContextNavigationModel : IModel
    {
        event Action<IContextNavigationModel, object, string> EditingObjectChanged;
        object CurrentActiveObject { get; }
    }

    /// <summary>The navigator: an overview range over the timeline.</summary>
    public interface INavigatorModel : IModel
    {
        void ZoomEntireMovie(bool withoutAnimation);
        void OnEditingObjectChanged(uint trackIndex, uint clipIndex);
    }

    /// <summary>The storyline: the story track of a sequence, one item per clip or gap.</summary>
    public interface IStorylineModel : IModel
    {
        event Action<uint> FocusChanged;
        event DocumentChangedHandler DocumentChanged;
        IDocument Document { get; set; }
        ISequence Sequence { get; set; }
        uint TrackIndex { get; }
        double ScrubberTime { get; }
        bool IsActive { get; set; }
        bool IsDragDropMode { get; }
    }

    /// <summary>A storyline used only to pick the clip to edit.</summary>
    public interface IStorylineNavigationModel : IStorylineModel, IContextNavigationModel
    {
        void SetActiveObject(IObjectsInDocument editedObjects);
    }

    /// <summary>Tells a model's listeners of one round of changes of its document.</summary>
    public delegate void DocumentChangedHandler(IDocument document, DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos);

    /// <summary>A range, from start to end, that two views show connected.</summary>
    public interface IRangeConnectorModel<T> : IModel
    {
        T ConnectionStart { get; }
        T ConnectionEnd { get; }
        string ConnectionSenderId { get; }
        bool IsConnected { get; }
    }

    public interface IStorylineConnectorModel : IRangeConnectorModel<MTime> { }

    public interface IStorylineConnectorView : IView
    {
        void SetConnectionPins(IViewRangeConnectionPin<MTime> storylinePin, IViewRangeConnectionPin<MTime> timelinePin);
    }

    /// <summary>A view's end of a range connection.</summary>
    public interface IViewRangeConnectionPin<T>
    {
        void SetConnectionRange(T start, T end);
        void SyncValue(T value, Point point);
        void Disconnect();
        Point TranslateValue(T value, out bool isRangeSame);
        bool CheckSyncReady(Action syncReadyCallback);
    }
}

namespace Braveren.NGStudio.Api.MovieEditor
{
    /// <summary>The chapter markers of a movie.</summary>
    public interface IChapterMarkerModel : IModel
    {
    }

    /// <summary>One chapter marker as the chapter track shows it.</summary>
    public interface IChapterMarkerItem : INotifyPropertyChanged
    {
        uint UID { get; set; }
        uint Index { get; set; }
        string ChapterName { get; set; }
        MTime StartTime { get; set; }
        string Description { get; set; }
        bool IsSelected { get; set; }
        string ToolTip { get; set; }
        string Label { get; set; }
        int Color { get; set; }
        int SelectedColor { get; set; }
        bool IsUpdated { get; set; }
        bool IsCustomizeChapterName { get; set; }
    }
}

namespace Braveren.NGStudio.Interfaces
{
    public interface IChapterMarkerView : IView
    {
        FrameworkElement OverlayDropControl { set; }
    }
}

namespace Braveren.PinnacleServices
{
    /// <summary>One item of the story track: a clip or a gap (ClipIndex uint.MaxValue).</summary>
    public interface IStoryItem
    {
        uint Id { get; }
        uint ClipIndex { get; }
        MTime Start { get; }
        MTime Duration { get; }
    }

    /// <summary>How a command about to run is meant: for real or as a preview.</summary>
    public class CommandExecutingInfo
    {
        public bool Simulate { get; set; }
    }

    public class CommandExecutingEventArgs : EventArgs
    {
        public CommandExecutingEventArgs(CommandExecutingInfo info)
        {
            CustomCommandInfo = info;
        }

        public CommandExecutingInfo CustomCommandInfo { get; private set; }
    }

    /// <summary>One chapter of a sequence as the engine lists it.</summary>
    public interface IChapterInfo
    {
        uint ChapterUID { get; }
        string ChapterName { get; }
        MTime Position { get; }
        bool IsSelected { get; }
    }
}

namespace Braveren.PinnacleServices.Commands.Sequence
{
    /// <summary>A command on a sequence, run in an edit mode.</summary>
    public interface ISequenceEditCommand : ICommand
    {
        void SetSequence(ID sequence);
        void SetEditMode(SequenceEditMode mode);
    }

    public interface IChapterMarkerCommand : ISequenceEditCommand
    {
        bool Simulate { get; set; }
    }

    public interface IAddChapterMarkerCommand : IChapterMarkerCommand
    {
        string ChapterName { get; set; }
        MTime Position { get; set; }
    }

    public interface IDeleteChapterMarkerCommand : IChapterMarkerCommand
    {
        IList<uint> ChapterUIDs { get; set; }
    }

    public interface ISelectChapterMarkerCommand : IChapterMarkerCommand
    {
        IList<uint> ChapterUIDs { get; set; }
    }

    public interface IMoveChapterMarkerCommand : IChapterMarkerCommand
    {
        uint ChapterUID { get; set; }
        MTime Position { get; set; }
        int SnapFrames { get; set; }
    }

    public interface IMotifyChapterMarkerNameCommand : IChapterMarkerCommand
    {
        uint ChapterUID { get; set; }
        string ChapterName { get; set; }
        string ChapterDescription { get; set; }
    }

    public interface ISequenceSetFocusCommand : ISequenceEditCommand
    {
        uint TrackIndex { get; set; }
        uint ClipIndex { get; set; }
    }

    public interface IStorylineSelectionSetCommand : ISequenceEditCommand
    {
        uint StartGridIndex { get; set; }
        uint EndGridIndex { get; set; }
        SelectionType SelectType { get; set; }
    }

    public interface IStorylineSelectionMoveCommand : ISequenceEditCommand
    {
        uint DestGridIndex { get; set; }
        bool Copy { get; set; }
    }

    public interface IStorylineAddFilterCommand : ISequenceEditCommand
    {
        uint InsertGridIndex { get; set; }
        void AddInsertInfo(OperatorId operatorId, int subId);
        void AddInsertInfo(Guid compositionGuid);
    }

    public interface IStorylineSourceInsertCommand : ISequenceEditCommand
    {
        bool Is3DEnable { get; set; }
        uint InsertGridIndex { get; set; }
        bool ReplaceExistingClip { get; set; }
        bool DeduceFormatFromFirstClip { get; set; }
        SourceCategories Categories { get; set; }
        void AddInsertInfo(RecordInsertInfo info);
        void AddInsertInfo(SceneInsertInfo info);
        void AddInsertInfo(IDInsertInfo info);
    }

    public interface IPasteToStorylineCommand : ISequenceEditCommand
    {
        IClipboardObject Clipboard { get; set; }
        MTime Position { get; set; }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>A model whose commands run through a command sequence; it follows the commands run there.</summary>
    public abstract class CommandEnabledModel : Model
    {
        ICommandSequence _commandSequence;

        public virtual ICommandSequence CommandSequence
        {
            get { return _commandSequence; }
            set
            {
                if (_commandSequence != null)
                {
                    _commandSequence.CommandExecuting -= OnCommandExecuting;
                    _commandSequence.CommandExecuted -= OnCommandExecuted;
                }
                _commandSequence = value;
                if (_commandSequence != null)
                {
                    _commandSequence.CommandExecuting += OnCommandExecuting;
                    _commandSequence.CommandExecuted += OnCommandExecuted;
                }
            }
        }

        /// <summary>Gives the model its own sequence under the parent; the stand-in runs the edits on the parent's.</summary>
        public void CreateCommandSequence(string name, ICommandSequence parentCommandSequence)
        {
            CommandSequence = parentCommandSequence;
        }

        protected T CreateCommand<T>() where T : class, ICommand
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            return registry == null ? null : registry.CreateCommand<T>();
        }

        protected virtual void OnCommandExecuting(object sender, CommandExecutingEventArgs e) { }

        protected virtual void OnCommandExecuted(object sender, CommandExecutedEventArgs e) { }
    }

    /// <summary>Tells that a model is shutting down.</summary>
    public class ModelShuttingDownEventArgs : EventArgs { }
}


// Host namespaces the navigator, storyline and chapter files import and take nothing from.
namespace Braveren.NGStudio.Infrastructure { public class InfrastructureStorylinePlaceholder { } }
namespace Braveren.AppFramework.Diagnostics { public class DiagnosticsStorylinePlaceholder { } }
namespace Braveren.NGStudio.Services { public class ServicesChapterPlaceholder { } }
namespace Braveren.NGStudio.Api.AssetWatcher { public class AssetWatcherChapterPlaceholder { } }
namespace Braveren.NGStudio.Api.Playback { public class PlaybackChapterPlaceholder { } }
namespace Braveren.NGStudio.Api.PinUnitxx { public class PinUnitxxChapterPlaceholder { } }
namespace Braveren.NGStudio.Api.AudioHW { public class AudioHWChapterPlaceholder { } }
namespace Braveren.NGStudio.Api.VideoHW { public class VideoHWChapterPlaceholder { } }
