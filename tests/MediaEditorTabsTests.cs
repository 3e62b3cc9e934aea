using System.ComponentModel;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class MediaEditorTabsTests
{
    /// <summary>The host's surround data of the track whose panner is open.</summary>
    class SurroundTrack : ISurroundTrackData
    {
        public uint TrackIndex { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The surround panel as the movie editor's registration publishes it, opened in a timeline
    /// whose surround track is the second: a finished pan sends the pan position, LFE and the
    /// mode's focus as a keyframe of that track's clip at the scrubber, toggling there deletes it,
    /// deleting all clears the track's clips, and closing the panel tells the timeline.
    /// </summary>
    [Fact]
    public void APanOfTheSurroundPanelIsAKeyframeOfTheSurroundTracksClipAtTheScrubber()
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(new PixieFeatures());
        PublicInterface.Publish<IPixieHandler>(new PixieFeatures());
        ClassTypeImplementingInterface.Publish<ISurroundPanelModel>(typeof(SurroundPanelModel));
        var sequence = new EngineSequence(new VideoFormat(0.04));
        sequence.Tracks.Add(new EngineTrack());
        sequence.Tracks.Add(new EngineTrack());
        sequence.Tracks[1].Clips.Add(new EngineClip(0, 4));
        sequence.Tracks[1].Clips.Add(new EngineClip(4, 3));
        var commands = new EngineCommandSequence();
        var timeline = new TimelineModel(null, null, null) { CommandSequence = commands, Document = new EngineDocument(sequence) };
        timeline.Sequence = sequence;
        timeline.SurroundTrackData = new SurroundTrack { TrackIndex = 1 };
        var panel = (SurroundPanelModel)ClassTypeImplementingInterface.CreateInstance<ISurroundPanelModel>();
        panel.Initialize(new MVCInfo { ParentModel = timeline });
        Assert.True(timeline.IsSurroundPanelActivated);
        commands.Executed.Clear();

        timeline.ScrubberTime = 5;
        panel.SurroundMode = panel.SurroundModes.Single(m => m.PannerMode == PannerMode.DialogMode);
        panel.PannerPosition = new Point(0.25, -0.5);
        panel.LfeValue = 0.75;
        panel.UpdateSurroundTrackData(true);
        Assert.Empty(commands.Executed);
        panel.UpdateSurroundTrackData(false);
        var pan = RecordedCommand.Of(commands.Executed.OfType<ISequenceTrackPanKnobCommand>().Single());
        Assert.Equal(new object[] { 1u, 1u, new MTime(5), 0.25, -0.5, 0.75, new MTime(100000), true },
            new[] { pan["TrackIndex"], pan["ObjectIndex"], pan["Position"], pan["XPos"], pan["YPos"], pan["LFE"], pan["Focus"], pan["bForceKeyframe"] });

        panel.ToggleKeyFrame.Execute(null);
        var delete = RecordedCommand.Of(commands.Executed.OfType<ISequenceTrackPanningDeleteCommand>().Single());
        Assert.Equal(new object[] { 1u, 1u, new MTime(5) }, new[] { delete["TrackIndex"], delete["ObjectIndex"], delete["Position"] });
        Assert.Empty(panel.KeyFrames);

        // Deleting all clears each clip of the surround track.
        panel.DeleteAllKeyFrames.Execute(null);
        Assert.Equal(new object[] { 0u, 1u }, commands.Executed.OfType<ISequenceTrackPanningDeleteAllCommand>()
            .Select(c => RecordedCommand.Of(c)).Where(c => (uint)c["TrackIndex"] == 1).Select(c => c["ObjectIndex"]));

        panel.Shutdown();
        Assert.False(timeline.IsSurroundPanelActivated);
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }
}
