using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;

/// <summary>The timeline the tests drive, as the movie editor's registration publishes it.</summary>
static class TimelineFixture
{
    /// <summary>
    /// The timeline over the sequence and its command sequence, with the edition's features, showing
    /// tracks that hold clips of the given lengths, one after another.
    /// </summary>
    public static TimelineModel Create(EngineSequence sequence, EngineCommandSequence commands, PixieFeatures features, double[][] clipLengthsPerTrack)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(features);
        PublicInterface.Publish<IPixieHandler>(features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        foreach (double[] lengths in clipLengthsPerTrack)
        {
            var track = new EngineTrack();
            double start = 0;
            foreach (double length in lengths)
            {
                track.Clips.Add(new EngineClip(start, length));
                start += length;
            }
            sequence.Tracks.Add(track);
        }
        var model = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        model.CommandSequence = commands;
        model.Document = new EngineDocument(sequence);
        model.Sequence = sequence;
        return model;
    }
}

/// <summary>
/// The storyline as the connector sees it. StorylineModel itself cannot load under Mono: its
/// interface takes WPF's IDataObject.
/// </summary>
class Storyline : Model, IStorylineModel
{
    bool _isActive;

    public event Action<uint> FocusChanged;
    public event DocumentChangedHandler DocumentChanged;
    public IDocument Document { get; set; }
    public ISequence Sequence { get; set; }
    public uint TrackIndex { get; set; }
    public double ScrubberTime { get; set; }
    public bool IsDragDropMode { get; set; }

    public bool IsActive
    {
        get { return _isActive; }
        set { _isActive = value; OnPropertyChanged("IsActive"); }
    }
}
