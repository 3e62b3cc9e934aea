/*
 * Runs the voice-over recording path end to end. The voice-over registration is initialised, the
 * services it needs are published, and a timeline over a one-track engine sequence gets a player
 * and a voice-over model nested in it. A recording is started, stopped and accepted with the
 * scrubber at 10 s. The test then checks the imported file's name and the narration insert command
 * that the timeline's command sequence ran.
 */
using System;
using System.IO;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class HostShellTests
{
    [Fact]
    public void AnAcceptedNarrationIsImportedAndInsertedWhereTheRecordingStarted()
    {
        // The registration type is found by its full name in the voice-over model's assembly and
        // created through its non-public constructor, which Activator.CreateInstance with true
        // allows.
        var registration = typeof(VoiceOverModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration");
        Assert.Equal(ExtenderRegistration.Error.OK, ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init());
        var import = new HostMediaImport();
        PublicInterface.Publish<IMediaImportAccess>(import);
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        PublicInterface.Publish<IVoiceRecorder>(new VoiceRecorder());
        PublicInterface.Publish<IPixieHelper>(new PixieFeatures());
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var commands = new EngineCommandSequence();
        var sequence = new EngineSequence(new VideoFormat(0.04));
        sequence.Tracks.Add(new EngineTrack());
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = commands;
        timeline.Document = new EngineDocument(sequence);
        timeline.Sequence = sequence;
        var player = new BasePlayerModel();
        player.SetFile("movie.mpg");
        var voiceOver = (VoiceOverModel)ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
        timeline.AddNestedModel(player);
        timeline.AddNestedModel(voiceOver);
        voiceOver.Initialize(new MVCInfo { ParentModel = timeline });
        timeline.ScrubberTime = 10;
        // A Guid in "N" format, 32 hex digits, keeps the take's name unique across runs.
        string name = "take" + Guid.NewGuid().ToString("N");

        voiceOver.StartAudioMeter();
        voiceOver.StartRecord(Path.GetTempPath(), name, true);
        voiceOver.StopRecord();
        voiceOver.AcceptAudioFile();
        voiceOver.StopAudioMeter();

        // The take, moved to the chosen name, becomes the library's record that the narration inserts at 10 s.
        string take = import.Imported.Single().FullLocation;
        // Once its path is known, the recorded file is deleted from the temp folder before the
        // remaining asserts.
        File.Delete(take);
        Assert.Equal(name, Path.GetFileNameWithoutExtension(take));
        // The one narration insert command executed is read through its recorded calls: the record
        // guid of its first AddInsertInfo argument, and its Position compared to six digits.
        var insert = RecordedCommand.Of(commands.Executed.OfType<ISequenceInsertNarrationCommand>().Single());
        Assert.Equal(import.Imported[0].Guid, ((RecordInsertInfo)insert.CallsOf("AddInsertInfo").Single()[0]).RecordGuid);
        Assert.Equal(10.0, insert.Get<MTime>("Position").Seconds, 6);
        PublicInterface.Unpublish<IMediaImportAccess>();
    }
}
