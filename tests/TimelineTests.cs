/*
 * Drives the timeline model's commands over a sequence with 0.04 s frames and reads back the
 * commands they execute. Each test builds its timeline with CreateTimeline, which clears whatever
 * the setup ran. Executed<T> picks the one command of a type and wraps it as a RecordedCommand,
 * whose indexer and CallsOf expose what was set and called on it. Features are enabled on the
 * test's own feature object, and Dispose unpublishes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class TimelineTests : IDisposable
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly PixieFeatures _features = new PixieFeatures();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    /// <summary>
    /// The edition's features that a test enabled are not left for the next test class.
    /// </summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }

    /// <summary>
    /// The timeline as the movie editor's registration publishes it, showing a sequence whose
    /// tracks hold clips of the given lengths, one after another.
    /// </summary>
    TimelineModel CreateTimeline(params double[][] clipLengthsPerTrack)
    {
        var model = TimelineFixture.Create(_sequence, _commands, _features, clipLengthsPerTrack);
        // Clearing here leaves only the commands that the test itself triggers, which the
        // assertions count.
        _commands.Executed.Clear();
        return model;
    }

    RecordedCommand Executed<T>() where T : ICommand
    {
        // Single throws unless exactly one command of type T ran, so each lookup also checks the
        // count.
        return RecordedCommand.Of(_commands.Executed.OfType<T>().Single());
    }

    [Fact]
    public void SelectAllSelectsEveryTrackOverTheWholeTimeline()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 }, new[] { 3.0 });

        timeline.SelectAllCommand.Execute(null);

        var select = Executed<ISequenceSelectCommand>();
        // Tracks 0 to 1 and times 0 to 6. The first track's clips of 4 and 2 end at 6, past the
        // second track's 3, so the region spans the whole timeline.
        Assert.Equal(new object[] { 0u, 1u, new MTime(0), new MTime(6), SelectionType.Select, false }, select.CallsOf("SetRegion").Single());
        Assert.Equal(_sequence.ObjectId, select.CallsOf("SetSequence").Single()[0]);
    }

    [Fact]
    public void MarkingInOnAnEmptyTimelineIsRefused()
    {
        var timeline = CreateTimeline(new double[0]);
        timeline.ScrubberTime = 2;

        // With no clips, the mark-in is refused even though the scrubber is at 2, and no command
        // is sent.
        timeline.SetMarkInCommand.Execute(null);

        Assert.False(timeline.MarkInState);
        Assert.Empty(_commands.Executed);
    }

    [Fact]
    public void MarkingInAfterTheOutMarkPutsBothMarksAtTheScrubber()
    {
        var timeline = CreateTimeline(new[] { 10.0 });
        timeline.ScrubberTime = 6;
        timeline.SetMarkOutCommand.Execute(null);
        timeline.ScrubberTime = 8;

        // An in mark at 8 would fall after the out mark at 6, so both marks move to 8 and the last
        // command carries both.
        timeline.SetMarkInCommand.Execute(null);

        Assert.Equal(8, timeline.MarkIn);
        Assert.Equal(8, timeline.MarkOut);
        var marks = RecordedCommand.Of(_commands.Executed.Last());
        Assert.Equal(new MTime(8), marks["MarkIn"]);
        Assert.Equal(new MTime(8), marks["MarkOut"]);
    }

    [Fact]
    public void SliceCutsAtTheScrubberRoundedToAFrame()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        // 2.013 s is not a whole frame: 2.013 / 0.04 is about 50.3, which rounds to frame 50, so
        // the cut lands at 2.0.
        timeline.ScrubberTime = 2.013;

        timeline.SliceCommand.Execute(null);

        Assert.Equal(new MTime(2.0), (MTime)Executed<ISequenceSliceCommand>().CallsOf("SetPosition").Single()[0]);
    }

    [Fact]
    public void DeleteAndNudgeWorkOnTheSelection()
    {
        var timeline = CreateTimeline(new[] { 4.0 });

        timeline.DeleteSelectedClipsCommand.Execute(null);
        timeline.NudgeClipOneFrameLeftCommand.Execute(null);

        Assert.NotNull(Executed<ISequenceDeleteSelectedCommand>());
        var nudge = Executed<ISequenceMoveSelectedCommand>();
        // One frame to the left is -0.04 s at this frame length, sent with SnapFrames 0.
        Assert.Equal(new MTime(-0.04), nudge["TimeShift"]);
        Assert.Equal(0, nudge["SnapFrames"]);
    }

    [Fact]
    public void LockingTheMainTrackNeedsTheFeatureAndTogglesItsProtection()
    {
        var timeline = CreateTimeline(new[] { 4.0 }, new[] { 4.0 });
        // The second track becomes the main one, and the lock command targets that track.
        _sequence.MainTrackIndex = 1;

        // Without the lock-track feature the command sends nothing.
        timeline.LockTrackCommand.Execute(null);
        Assert.Empty(_commands.Executed);

        _features.Enable(PixieFeatureenum.PixieFeatureLockTrack);
        timeline.LockTrackCommand.Execute(null);
        // The command reads the track's protection from the sequence. Once the track is marked
        // protected, the next execution asks to unprotect it, and both commands name track 1.
        _sequence.Tracks[1].IsProtected = true;
        timeline.LockTrackCommand.Execute(null);

        var locks = _commands.Executed.Select(RecordedCommand.Of).ToList();
        Assert.Equal(new object[] { 1u, 1u }, locks.Select(c => c["TrackIndex"]));
        Assert.Equal(new object[] { true, false }, locks.Select(c => c["Protect"]));
    }

    [Fact]
    public void ToggleVideoSwitchesTheMainTracksVideoAndKeepsItsAudio()
    {
        var timeline = CreateTimeline(new[] { 4.0 });

        // A track holding both categories loses its video, leaving Audio. Once the track holds
        // only Audio, the next toggle asks for Both.
        timeline.ToggleVideoCommand.Execute(null);
        _sequence.Tracks[0].SourceCategories = SourceCategories.Audio;
        timeline.ToggleVideoCommand.Execute(null);

        Assert.Equal(new object[] { SourceCategories.Audio, SourceCategories.Both },
            _commands.Executed.Select(c => RecordedCommand.Of(c)["Categories"]));
    }

    [Fact]
    public void NoTrackIsAddedBeyondTheLimit()
    {
        // Fills the sequence with empty tracks up to the default maximum. CanExecute reads the
        // live count, so a track can be inserted again after one is removed.
        var timeline = CreateTimeline(Enumerable.Repeat(new double[0], (int)SequenceModel.DefaultMaxAllowedTracks).ToArray());

        Assert.False(timeline.InsertFirstTrackCommand.CanExecute(null));
        _sequence.Tracks.RemoveAt(0);
        Assert.True(timeline.InsertFirstTrackCommand.CanExecute(null));
    }

    [Fact]
    public void TrackHeadersFollowTheTracksOfTheSequence()
    {
        var timeline = CreateTimeline(new[] { 4.0 }, new[] { 2.0 });
        Assert.Equal(2, timeline.TrackHeaderModels.Count);

        _sequence.Tracks.Add(new EngineTrack());
        ((EngineDocument)timeline.Document).RaiseSequenceChanged(ObjectChangeType.Modified, false);

        Assert.Equal(3, timeline.TrackHeaderModels.Count);
        Assert.Same(timeline, timeline.TrackHeaderModels[2].SequenceModel);
    }

    [Fact]
    public void SmartEditingModeAndAltGiveTheEditMode()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        timeline.SmartEditingMode = SmartButtonModes.FrontFillMode;
        // Front-fill smart mode alone gives back-fill editing.
        Assert.Equal(SequenceEditMode.SequenceEditModeBackFill, timeline.EditMode);

        timeline.AltMode = true;
        Assert.Equal(SequenceEditMode.SequenceEditModeBackFill, timeline.EditMode);

        _features.Enable(PixieFeatureenum.icmFeatureMovieEditor);
        // Alt reverses the mode only once the movie-editor feature is enabled. AltMode is set
        // again after enabling, so the mode is worked out anew.
        timeline.AltMode = true;
        Assert.Equal(SequenceEditMode.SequenceEditModeFrontFill, timeline.EditMode);
    }

    [Fact]
    public void AMarkerIsAddedAtTheScrubberWithANumberedTitle()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        _features.Enable(PixieFeatureenum.icmFeatureNLE);
        timeline.ScrubberTime = 3;

        // Each toggle at time 3 adds a marker, even where one already stands, and the second
        // marker's property carries the title key ending in 1.
        timeline.ToggleMarkerCommand.Execute(null);
        timeline.ToggleMarkerCommand.Execute(null);

        var markers = _commands.Executed.Select(RecordedCommand.Of).ToList();
        Assert.Equal(new object[] { new MTime(3), new MTime(3) }, markers.Select(c => c["Position"]));
        Assert.Contains("Title=\"MECNS.MarkerTitle1\"", (string)markers[1]["Property"]);
        // The sequence keeps the markers and the timeline's list shows them, until one is deleted.
        Assert.Equal(2u, _sequence.GetNumberOfMarkers());
        Assert.Equal(new[] { new MTime(3), new MTime(3) }, ((MarkerList)timeline.Markers).Select(m => m.StartTime));
        // Deleting marker 0 through the handler leaves one marker in the timeline's list, so the
        // list follows the sequence.
        MarkersCommandsHandler.DeleteMarker(_commands, _sequence, 0);
        Assert.Single((MarkerList)timeline.Markers);
    }

    [Fact]
    public void ClipsOfTheSameMediaOnTheSubTracksBelowAreLinked()
    {
        var media = new Asset(Guid.NewGuid());
        var other = new Asset(Guid.NewGuid());
        var main = new EngineTrack();
        main.Clips.Add(new EngineClip(0, 4) { DbObject = media });
        var sub = new EngineTrack { SubLevel = 1 };
        sub.Clips.Add(new EngineClip(0, 2) { DbObject = other });
        sub.Clips.Add(new EngineClip(2, 2) { DbObject = media });
        var next = new EngineTrack();
        next.Clips.Add(new EngineClip(0, 4) { DbObject = media });
        foreach (var track in new[] { main, sub, next })
            _sequence.Tracks.Add(track);

        System.Collections.Generic.IList<uint> tracks, clips;
        // Track 0's clip 0 uses the media. The sub-track below it, at SubLevel 1, holds other
        // media at clip 0 and the same media at clip 1, so only track 1, clip 1 is linked. Track 2
        // is not a sub-track, so its clip is not linked, and for track 2 itself the call returns
        // false.
        Assert.True(SequenceHelper.CreateVirtualTrackClipLists(_sequence, 0, 0, out tracks, out clips));
        Assert.Equal(new[] { 1u }, tracks);
        Assert.Equal(new[] { 1u }, clips);
        Assert.False(SequenceHelper.CreateVirtualTrackClipLists(_sequence, 2, 0, out tracks, out clips));
    }

    class Asset : Braveren.PinnacleServices.AssetDb.IDbObject
    {
        public Asset(Guid guid) { Record = new Braveren.PinnacleServices.AssetDb.DbRecord { Guid = guid }; }
        public Braveren.PinnacleServices.AssetDb.DbRecord Record { get; private set; }
    }

    [Fact]
    public void TheClipControlOfTheBestRankedFactoryIsCreatedAndTheLaterWinsATie()
    {
        var registration = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.ClipControlRegisterRegister");
        ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init();
        var register = PublicInterface.Get<IClipControlRegister>();

        var good = new Factory(Braveren.AppFramework.WPF.MvRanking.Good);
        var low = new Factory(Braveren.AppFramework.WPF.MvRanking.Low);
        var alsoGood = new Factory(Braveren.AppFramework.WPF.MvRanking.Good);
        register.Register(good);
        register.Register(low);
        register.Register(alsoGood);

        // The ranks are Good, Low and Good, so the two Good factories tie as best, and the one
        // registered later is asked to create.
        register.CreateControl("TimelineView");

        Assert.Same(alsoGood, Factory.LastCreator);
    }

    class Factory : IClipControlFactory
    {
        readonly Braveren.AppFramework.WPF.MvRanking _ranking;

        public Factory(Braveren.AppFramework.WPF.MvRanking ranking)
        {
            _ranking = ranking;
        }

        public Braveren.AppFramework.WPF.MvRanking GetRanking(string viewId) { return _ranking; }
        public bool IsControlMatchViewId(object control, string viewId) { return false; }
        /// <summary>
        /// A clip control implements rendering members over WPF types, which cannot load here, so
        /// the factory notes that it was asked to create one and hands back none.
        /// </summary>
        public static Factory LastCreator;

        public ITimelineClipControl Create() { LastCreator = this; return null; }
    }

    [Fact]
    public void TheSpeedSetOnAClipIsKeptByItsTrack()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 });

        // The action gives the second clip of track 0 a speed of 2.0 anchored at 4 s. Afterwards
        // only that clip holds a speed, and clip 0 has none.
        timeline.DoEditAction(EditActions.CLIP_SET_SPEED, EditActionType.DoIt, new EditActionParameterSetSpeed(1, 0, 2.0, new MTime(4)));

        ITrack track = _sequence.GetTrack(0);
        Assert.Null(track.GetClipSpeed(0));
        Assert.Equal(2.0, track.GetClipSpeed(1).ConstSpeed);
        Assert.Equal(new MTime(4), new MTime(track.GetClipSpeed(1).Anchor));
    }

    [Fact]
    public void AClipInsertedThroughTheTimelinesCommandSequenceIsReportedAndLengthensIt()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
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

        // Running the insert through the timeline's own command sequence raises ClipInserted for
        // track 0, clip 1. It lengthens the timeline from 4 to 7, since 3 s are added at position
        // 4, and raises a TimelineLength change.
        timeline.CommandSequence.Execute(insert);

        Assert.Equal(new object[] { 0u, 1u }, new object[] { inserted.Single().TrackIndex, inserted.Single().ClipIndex });
        Assert.Equal(7.0, timeline.TimelineLength);
        Assert.Contains("TimelineLength", changed);
    }
}
