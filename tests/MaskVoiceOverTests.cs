/*
 * Tests the voice-over model and the mask geometry helpers of the movie editor. CreateVoiceOver
 * wires up the published services, a sequence of back-to-back clips, a timeline and a player with
 * a loaded movie, then nests a voice-over model built the way its registration publishes it. The
 * voice-over tests drive the record, stop and reset calls and check the player and recorder state
 * after each one. The rest reach the internal mask binary packing through reflection and call the
 * static MaskGraphicsHelper geometry with worked numbers.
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
using System.Windows;
using Xunit;

public class MaskVoiceOverTests
{
    /// <summary>
    /// Instance fields: xUnit creates a new test-class instance per test, so each test gets its own
    /// command sequence, sequence, recorder, player and timeline.
    /// </summary>
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    readonly VoiceRecorder _recorder = new VoiceRecorder();
    BasePlayerModel _player;
    TimelineModel _timeline;

    /// <summary>
    /// The voice over as its registration publishes it, nested in a timeline that shows a
    /// sequence with clips of the given lengths, beside a player with a loaded movie.
    /// </summary>
    VoiceOverModel CreateVoiceOver(params double[] clipLengths)
    {
        // The registration type is internal, so it is found by name and created through its
        // non-public constructor (the true argument).
        var registration = typeof(VoiceOverModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration");
        string[] depending, publishing;
        var extender = (ExtenderRegistration)Activator.CreateInstance(registration, true);
        Assert.Equal(ExtenderRegistration.Error.OK, extender.GetDependencies(out depending, out publishing));
        // The voice over depends only on ITimelineModel; Init must succeed before the model
        // factory can create the instance.
        Assert.Equal(new[] { "ITimelineModel" }, depending);
        Assert.Equal(ExtenderRegistration.Error.OK, extender.Init());

        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        PublicInterface.Publish<IVoiceRecorder>(_recorder);
        var track = new EngineTrack();
        double start = 0;
        // Clips are laid end to end: lengths 5 and 10 give clips at 0 to 5 s and 5 to 15 s.
        foreach (double length in clipLengths)
        {
            track.Clips.Add(new EngineClip(start, length));
            start += length;
        }
        _sequence.Tracks.Add(track);
        PublicInterface.Publish<IPixieHelper>(new PixieFeatures());
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        _timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        _timeline.CommandSequence = _commands;
        _timeline.Document = new EngineDocument(_sequence);
        _timeline.Sequence = _sequence;
        _player = new BasePlayerModel();
        _player.SetFile("movie.mpg");
        // Nested under the timeline beside the player before Initialize, so the voice over can
        // find both through its parent model.
        var voiceOver = (VoiceOverModel)ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
        _timeline.AddNestedModel(_player);
        _timeline.AddNestedModel(voiceOver);
        voiceOver.Initialize(new MVCInfo { ParentModel = _timeline });
        Assert.IsType<VoiceOverViewFactory>(ModelViewManager.FindFactory(voiceOver, new MvViewHint(MvExpertLevel.Default)));
        return voiceOver;
    }

    /// <summary>
    /// With the scrubber at 10 s and a 3-second count-in, the player starts muted at 7 s while the
    /// recorder already has a temporary file. StopRecord raises RecordingStopped, releases the
    /// recorder, and unmutes the player and puts it back at 10 s. RefuseAudioFile then deletes the
    /// file.
    /// </summary>
    [Fact]
    public void RecordingFromTheScrubberPlaysTheCountInAndStoppingPutsThePlayerBack()
    {
        var voiceOver = CreateVoiceOver();
        _timeline.ScrubberTime = 10;
        voiceOver.StartAudioMeter();
        bool stopped = false;
        voiceOver.RecordingStopped += (s, e) => stopped = true;

        voiceOver.StartRecord(Path.GetTempPath(), "take", true);

        // The player runs the 3-second count-in muted, from 7 s, into a temporary file.
        Assert.True(voiceOver.IsPrerollState);
        Assert.True(_player.Mute);
        Assert.True(_player.IsPlaying);
        Assert.Equal(7.0, _player.Position.Seconds, 6);
        Assert.True(File.Exists(_recorder.FileName));

        voiceOver.StopRecord();

        Assert.True(stopped);
        Assert.True(_recorder.IsReleased);
        Assert.False(_player.IsPlaying);
        Assert.False(_player.Mute);
        Assert.Equal(10.0, _player.Position.Seconds, 6);
        voiceOver.Reset();
        voiceOver.RefuseAudioFile();
        Assert.False(File.Exists(_recorder.FileName));
        voiceOver.StopAudioMeter();
    }

    /// <summary>
    /// Both an empty name and one containing a path separator throw before any state changes: no
    /// count-in, no mute and no recorder file.
    /// </summary>
    [Fact]
    public void ANameThatIsEmptyOrNotAFileNameIsRefusedBeforeAnythingStarts()
    {
        var voiceOver = CreateVoiceOver();
        voiceOver.StartAudioMeter();

        foreach (string name in new[] { "", "a/b" })
        {
            var refused = Record.Exception(() => voiceOver.StartRecord(Path.GetTempPath(), name, true));
            Assert.Equal("VoiceOverException", refused.GetType().Name);
        }

        Assert.False(voiceOver.IsPrerollState);
        Assert.False(_player.Mute);
        Assert.Null(_recorder.FileName);
        voiceOver.StopAudioMeter();
    }

    /// <summary>
    /// Not from the scrubber: the range starts at the first clip, 0 s, which leaves no room for a 3
    /// s roll-back, so the model enters the count-in state without playing or muting. Reset leaves
    /// both the count-in and the recording state.
    /// </summary>
    [Fact]
    public void ARangeThatStartsWithinTheCountInWaitsToPlayAndAResetCancelsIt()
    {
        var voiceOver = CreateVoiceOver(5, 10);
        voiceOver.StartAudioMeter();

        voiceOver.StartRecord(Path.GetTempPath(), "take", false);

        // The range starts at 0: playback waits out the count-in there instead of starting now.
        Assert.True(voiceOver.IsPrerollState);
        Assert.False(_player.IsPlaying);
        Assert.False(_player.Mute);
        voiceOver.Reset();
        Assert.False(voiceOver.IsPrerollState);
        Assert.False(voiceOver.IsRecording);
        voiceOver.RefuseAudioFile();
        voiceOver.StopAudioMeter();
    }

    /// <summary>
    /// With the only narrator track protected, an add-narrator command is executed in NoSync mode
    /// on this sequence. Once that track is unprotected, a second call adds nothing, so Executed
    /// still holds a single command.
    /// </summary>
    [Fact]
    public void ANarrationTrackIsAddedOnlyWhenNoUnprotectedOneExists()
    {
        var voiceOver = CreateVoiceOver(5);
        _sequence.Tracks[0].IsNarrator = true;
        _sequence.Tracks[0].IsProtected = true;

        voiceOver.AddNarrationTrack();

        var add = RecordedCommand.Of(_commands.Executed.OfType<ISequenceAddNarratorTrackCommand>().Single());
        Assert.Equal(SequenceEditMode.NoSync, add.CallsOf("SetEditMode").Single()[0]);
        Assert.Equal(_sequence.ObjectId, add.CallsOf("SetSequence").Single()[0]);
        _sequence.Tracks[0].IsProtected = false;
        voiceOver.AddNarrationTrack();
        Assert.Single(_commands.Executed);
    }

    /// <summary>
    /// The parsing class is internal and is reached by name in the same assembly as
    /// MaskGraphicsHelper.
    /// </summary>
    static readonly Type Parsing = typeof(MaskGraphicsHelper).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.MaskBinaryParsing");

    static byte[] Pack(byte[] data, int version)
    {
        return (byte[])Parsing.GetMethod("Pack").Invoke(null, new object[] { data, version });
    }

    /// <summary>
    /// Reflection writes the out parameter back into the args array, so the version is read from
    /// args[1] after Invoke.
    /// </summary>
    static byte[] Unpack(byte[] pack, out int version)
    {
        var args = new object[] { pack, 0 };
        var data = (byte[])Parsing.GetMethod("Unpack").Invoke(null, args);
        version = (int)args[1];
        return data;
    }

    /// <summary>
    /// Three data bytes pack into 15, so the block carries a 12-byte header ahead of the data.
    /// </summary>
    [Fact]
    public void MaskAssetDataComesBackFromItsBinaryBlockWithItsVersion()
    {
        byte[] block = Pack(new byte[] { 1, 2, 3 }, 7);

        int version;
        Assert.Equal(15, block.Length);
        Assert.Equal(new byte[] { 1, 2, 3 }, Unpack(block, out version));
        Assert.Equal(7, version);
    }

    /// <summary>
    /// Each of these makes Unpack return null with version -1: a flipped bit in the first byte, one
    /// extra trailing byte that disagrees with the stored length, eight bytes (fewer than the
    /// header), and null.
    /// </summary>
    [Fact]
    public void ABlockWithAnotherMagicALengthThatDisagreesOrNoHeaderIsRefused()
    {
        byte[] wrongMagic = Pack(new byte[] { 1 }, 1);
        wrongMagic[0] ^= 1;
        byte[] trailing = Pack(new byte[] { 1 }, 1).Concat(new byte[] { 0 }).ToArray();

        int version;
        foreach (byte[] block in new[] { wrongMagic, trailing, new byte[8], null })
        {
            Assert.Null(Unpack(block, out version));
            Assert.Equal(-1, version);
        }
    }

    /// <summary>
    /// A fixed aspect ratio is width over height (16:9, and 3:4 gives 0.75). A free aspect gives 0,
    /// and with ratio 0 GetAspectPoint leaves the dragged corner where it was.
    /// </summary>
    [Fact]
    public void AFixedAspectIsWidthOverHeightAndAFreeOneLeavesTheCornersAlone()
    {
        Assert.Equal(16.0 / 9.0, MaskGraphicsHelper.GetAspectRatio(ShapeAspect.Aspect_16_9));
        Assert.Equal(0.75, MaskGraphicsHelper.GetAspectRatio(ShapeAspect.Aspect_3_4));
        double free = MaskGraphicsHelper.GetAspectRatio(ShapeAspect.Aspect_Free);
        Assert.Equal(0.0, free);

        Point tl = new Point(0, 0), tr = new Point(30, 0), br = new Point(30, 10), bl = new Point(0, 10);
        MaskGraphicsHelper.GetAspectPoint(GraphHandleNumber.Graph_BottomRight, free, 45, ref tl, ref tr, ref br, ref bl);
        Assert.Equal(new Point(30, 10), br);
    }

    [Fact]
    public void ADraggedCornerIsHeldTheMinimumSizeAwayFromTheFixedOne()
    {
        // Top left dragged to (95, 5) with the bottom right fixed at (100, 50): at least 20 x 20.
        Point dragged = new Point(95, 5);
        // The fixed corner is at x 100, so x is pulled back to 100 - 20 = 80. The y of 5 is
        // already 45 away from 50, so it stays.
        MaskGraphicsHelper.GetLimitPoint(ref dragged, new Point(100, 50), new Point(50, 25), 0, 20, 20, GraphHandleNumber.Graph_TopLeft);
        Assert.Equal(new Point(80, 5), dragged);

        // Bottom left dragged far enough keeps its place.
        dragged = new Point(10, 90);
        // x is 90 away and y is 40 away from the fixed corner, both over 20, so the point is
        // unchanged.
        MaskGraphicsHelper.GetLimitPoint(ref dragged, new Point(100, 50), new Point(50, 25), 0, 20, 20, GraphHandleNumber.Graph_BottomLeft);
        Assert.Equal(new Point(10, 90), dragged);
    }

    [Fact]
    public void APointAddedOnTheClosingEdgeOfAPolygonFollowsItsLastPoint()
    {
        var square = new System.Collections.Generic.List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10) };

        // Edge 3 runs from the last point (0, 10) back to the first (0, 0). At 0.25 along it the
        // new point is (0, 7.5), and it is appended after the last point, not inserted before the
        // first.
        var points = MaskGraphicsHelper.InsertPointOnEdge(square, 0.25, 3);

        Assert.Equal(new[] { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10), new Point(0, 7.5) }, points);
    }

    [Fact]
    public void APolygonsBoxBoundsItsPointsAndGrowsAboutItsCentreToTheMinimumSize()
    {
        // The points span x 10 to 30 at a single y of 20. The zero height grows to the minimum of
        // 4 about y 20, giving y 18 to 22; the width of 20 already exceeds 4.
        Rect box = MaskGraphicsHelper.GetBounds(new[] { new Point(10, 20), new Point(30, 20), new Point(20, 20) }, new Size(4, 4));

        Assert.Equal(new Rect(10, 18, 20, 4), box);
    }

    /// <summary>
    /// StartRecord without StartAudioMeter still gets a recorder file. A Reset during the count-in
    /// releases the recorder, stops the player and unmutes it.
    /// </summary>
    [Fact]
    public void ARecordingStartedWithoutTheMeterGetsARecorderAndAResetInTheCountInUndoesTheStart()
    {
        var voiceOver = CreateVoiceOver();
        _timeline.ScrubberTime = 10;

        voiceOver.StartRecord(Path.GetTempPath(), "take", true);
        Assert.True(voiceOver.IsPrerollState);
        Assert.True(File.Exists(_recorder.FileName));

        voiceOver.Reset();
        Assert.True(_recorder.IsReleased);
        Assert.False(_player.IsPlaying);
        Assert.False(_player.Mute);
        voiceOver.RefuseAudioFile();
    }
}
