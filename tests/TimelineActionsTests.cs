using System;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class TimelineActionsTests
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly PixieFeatures _features = new PixieFeatures();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    /// <summary>
    /// The context menu of a clip of a one-track timeline, as the timeline opens it on a right
    /// click: over the timeline's clip model.
    /// </summary>
    ClipContextMenuModel CreateClipMenu(uint clipIndex, params EngineClip[] clips)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(_features);
        PublicInterface.Publish<IPixieHandler>(_features);
        var track = new EngineTrack();
        foreach (EngineClip clip in clips)
            track.Clips.Add(clip);
        _sequence.Tracks.Add(track);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = _commands;
        timeline.Document = new EngineDocument(_sequence);
        timeline.Sequence = _sequence;
        _commands.Executed.Clear();
        Type clipModelType = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineClipModel");
        return new ClipContextMenuModel((ISequenceClipModel)Activator.CreateInstance(clipModelType, timeline, 0u, clipIndex));
    }

    [Fact]
    public void DetachingAudioRunsTheEnginesDetachCommand()
    {
        var menu = CreateClipMenu(0, new EngineClip(0, 4) { Routing = SourceCategories.Video | SourceCategories.Audio });

        Assert.True(menu.DetachAudioCommand.CanExecute(null));
        menu.DetachAudioCommand.Execute(null);

        Assert.Single(_commands.Executed.OfType<ISequenceDetachAudioCommand>());
    }

    [Fact]
    public void AddingAPanoramaEffectPutsItOnTheClip()
    {
        var menu = CreateClipMenu(1, new EngineClip(0, 4), new EngineClip(4, 4));

        menu.SingleFisheyeToStandardCommand.Execute(null);

        var add = RecordedCommand.Of(_commands.Executed.OfType<IPanoramaAddEffect>().Single());
        Assert.Equal(1u, add["ClipIndex"]);
        Assert.Equal(0u, add["TrackIndex"]);
        // The engine keeps the effect on the clip, and the timeline's check reads it back.
        Assert.True(SequenceHelper.IsSingleFisheyeToStandardEffect(_sequence.Tracks[0], 1));
        Assert.False(SequenceHelper.IsSingleFisheyeToStandardEffect(_sequence.Tracks[0], 0));
    }
}
