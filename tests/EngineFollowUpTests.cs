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
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

/// <summary>
/// The engine stand-in's follow-up edits (a clip's picture-in-picture, a track's settings, the
/// narration insert), each read back through the project's code after the command ran.
/// </summary>
public class EngineFollowUpTests : IDisposable
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    readonly PixieFeatures _features = new PixieFeatures();

    /// <summary>The host's services a test published are not left for the next test class.</summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
        PublicInterface.Unpublish<IRuntime>();
        PublicInterface.Unpublish<IMediaImportAccess>();
        PublicInterface.Unpublish<IAssetDbQuery>();
    }

    /// <summary>The timeline as the movie editor's registration publishes it, over a sequence of one track with clips of the lengths.</summary>
    TimelineModel CreateTimeline(params double[] clipLengths)
    {
        return TimelineFixture.Create(_sequence, _commands, _features, new[] { clipLengths });
    }

    static OperatorInterpolationAction Set(int parameterId, double value, MTime time)
    {
        return new OperatorInterpolationAction
        {
            type = OperatorInterpolationActionType.Set,
            ParameterID = parameterId,
            key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), time))
        };
    }

    [Fact]
    public void AClipsPictureInPictureMovedInThePreviewIsReadBackWhereItWasMoved()
    {
        var timeline = CreateTimeline();
        PublicInterface.Publish<IRuntime>(new EngineRuntime());
        // A video clip inserted on the timeline carries its properties effect.
        var insert = timeline.CreateCommand<ISequenceInsertCommand>();
        insert.SetSequence(_sequence.ObjectId);
        insert.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Zero, new MTime(4)));
        timeline.CommandSequence.Execute(insert);

        // The frame dragged in the preview at 1 s into the clip, as the picture-in-picture item sends it.
        timeline.OnClipPropertyChanged(0, 0, new[] { Set(1, 25, 1), Set(2, -10, 1), Set(3, 50, 1) }, true);

        var at = new PropertyParam();
        Assert.True(SequenceHelper.GetProperty(_sequence.GetTrack(0), 0, 1, ref at));
        Assert.Equal(new[] { 25.0, -10.0, 50.0, 100.0 }, new[] { at.PositionX, at.PositionY, at.SizeX, at.SizeY });
    }

    [Fact]
    public void ATrackRenamedInItsHeaderAndLockedIsKeptAndTheNextLockUnlocksIt()
    {
        var timeline = CreateTimeline(4);
        TrackHeaderModel header = timeline.TrackHeaderModels.Single();

        header.EditTrackNameCommand.Execute("Music");
        Assert.Equal("Music", header.TrackName);

        _features.Enable(PixieFeatureenum.PixieFeatureLockTrack);
        timeline.LockTrackCommand.Execute(null);
        Assert.True(_sequence.IsTrackProtected(0));
        timeline.LockTrackCommand.Execute(null);
        Assert.False(_sequence.IsTrackProtected(0));
    }

    [Fact]
    public void AnAcceptedNarrationTakeLandsOnTheNarrationTrackWhereTheRecordingStarted()
    {
        var timeline = CreateTimeline();
        var registration = typeof(VoiceOverModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration");
        Assert.Equal(ExtenderRegistration.Error.OK, ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init());
        // The media import is the asset database of what it imports, as the host's start publishes it.
        var import = new HostMediaImport();
        PublicInterface.Publish<IMediaImportAccess>(import);
        PublicInterface.Publish<IAssetDbQuery>(import);
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        PublicInterface.Publish<IVoiceRecorder>(new VoiceRecorder());
        var player = new BasePlayerModel();
        player.SetFile("movie.mpg");
        var voiceOver = (VoiceOverModel)ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
        timeline.AddNestedModel(player);
        timeline.AddNestedModel(voiceOver);
        voiceOver.Initialize(new MVCInfo { ParentModel = timeline });
        timeline.ScrubberTime = 10;

        voiceOver.AddNarrationTrack();
        voiceOver.StartAudioMeter();
        voiceOver.StartRecord(Path.GetTempPath(), "take" + Guid.NewGuid().ToString("N"), true);
        voiceOver.StopRecord();
        voiceOver.AcceptAudioFile();
        voiceOver.StopAudioMeter();
        File.Delete(import.Imported.Single().FullLocation);

        // The take is the narration track's clip at 10 s, of the imported record: the timeline
        // runs to it. The stand-in recorder records nothing, so it lasts 0 s.
        Assert.Equal(10.0, timeline.TimelineLength);
        ITrack narration = _sequence.GetTrack(1);
        Assert.Equal(new object[] { 1u, new MTime(10), import.Imported[0].Guid }, new object[] { narration.GetClipCount(), narration.GetRecIn(0), narration.GetClip(0).GetClipDbObject().Record.Guid });
    }
}

