using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

/// <summary>
/// The engine stand-in keeps what the timeline's edits give it, and the timeline reads it back:
/// markers, a clip's speed, inserted clips, the timeline's length.
/// </summary>
public class EngineTests
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly PixieFeatures _features = new PixieFeatures();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    TimelineModel CreateTimeline(params double[] clipLengths)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(_features);
        PublicInterface.Publish<IPixieHandler>(_features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var track = new EngineTrack();
        double start = 0;
        foreach (double length in clipLengths)
        {
            track.Clips.Add(new EngineClip(start, length));
            start += length;
        }
        _sequence.Tracks.Add(track);
        var model = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        model.CommandSequence = _commands;
        model.Document = new EngineDocument(_sequence);
        model.Sequence = _sequence;
        return model;
    }

    [Fact]
    public void MarkersAddedAndDeletedOnTheTimelineAreWhatTheSequenceHolds()
    {
        var timeline = CreateTimeline(4.0);
        _features.Enable(PixieFeatureenum.icmFeatureNLE);
        try
        {
            timeline.ScrubberTime = 3;
            timeline.ToggleMarkerCommand.Execute(null);

            var markers = (MarkerList)timeline.Markers;
            Assert.Equal(1u, _sequence.GetNumberOfMarkers());
            Assert.Equal(new MTime(3), markers.Single().StartTime);

            MarkersCommandsHandler.DeleteMarker(_commands, _sequence, 0);

            Assert.Empty(markers);
        }
        finally
        {
            PublicInterface.Unpublish<IPixieHelper>();
            PublicInterface.Unpublish<IPixieHandler>();
        }
    }

    [Fact]
    public void TheSpeedSetOnAClipIsKeptByItsTrack()
    {
        var timeline = CreateTimeline(4.0, 2.0);

        timeline.DoEditAction(EditActions.CLIP_SET_SPEED, EditActionType.DoIt, new EditActionParameterSetSpeed(1, 0, 2.0, new MTime(4)));

        ITrack track = _sequence.GetTrack(0);
        Assert.Null(track.GetClipSpeed(0));
        Assert.Equal(2.0, track.GetClipSpeed(1).ConstSpeed);
        Assert.Equal(new MTime(4), new MTime(track.GetClipSpeed(1).Anchor));
    }

    [Fact]
    public void AClipInsertedThroughTheTimelinesCommandSequenceIsReportedAndLengthensIt()
    {
        var timeline = CreateTimeline(4.0);
        var inserted = new List<ClipInsertedEventArgs>();
        var changed = new List<string>();
        timeline.ClipInserted += (sender, e) => inserted.Add(e);
        timeline.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
        // As the library's insert does: a picture of 3 s at the end of the first track.
        var insert = timeline.CreateCommand<ISequenceInsertCommand>();
        insert.SetSequence(_sequence.ObjectId);
        insert.TrackIndex = 0;
        insert.Position = 4;
        insert.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Zero, new MTime(3)));

        timeline.CommandSequence.Execute(insert);

        Assert.Equal(new object[] { 0u, 1u }, new object[] { inserted.Single().TrackIndex, inserted.Single().ClipIndex });
        Assert.Equal(7.0, timeline.TimelineLength);
        Assert.Contains("TimelineLength", changed);
    }
}
