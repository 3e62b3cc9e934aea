using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

/// <summary>
/// The timeline's edits as the engine stand-in applies them, each read back through the
/// project's code after the command ran.
/// </summary>
public class EngineEditsTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a fresh command
    /// sequence and sequence; tests read back _commands.Executed and the sequence's tracks
    /// directly.
    /// </summary>
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    /// <summary>
    /// A frame lasts 0.04 seconds, which sets the one-frame nudge step (6 becomes 5.96) until a
    /// test sets another video format.
    /// </summary>
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    /// <summary>The host's services a test published are not left for the next test class.</summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
        PublicInterface.Unpublish<IAssetTypeRegistry>();
        PublicInterface.Unpublish<IAssetDbQuery>();
    }

    /// <summary>
    /// The timeline as the movie editor's registration publishes it, showing a sequence whose
    /// tracks hold clips of the given lengths, one after another.
    /// </summary>
    TimelineModel CreateTimeline(params double[][] clipLengthsPerTrack)
    {
        // The parameter is params double[][], so a bare new double[0] is one track with no clips,
        // while two arrays make two tracks.
        return TimelineFixture.Create(_sequence, _commands, new PixieFeatures(), clipLengthsPerTrack);
    }

    /// <summary>A click on the track at the time, as the timeline control sends it.</summary>
    static void Click(TimelineModel timeline, uint track, double time)
    {
        // Both tracks and both times are the same, so the selection is a single point; Replace
        // drops any earlier selection.
        timeline.DoEditAction(EditActions.CLIP_SELECT, new EditActionParameterSelect(track, track, time, time, SelectionType.Replace, true));
    }

    /// <summary>
    /// Each selected clip is written as "track/clip", so assertions compare plain string arrays.
    /// </summary>
    static IEnumerable<string> Selected(TimelineModel timeline)
    {
        return timeline.SelectedClipList.Select(p => p.TrackIndex + "/" + p.ClipIndex);
    }

    [Fact]
    public void AClickedClipIsSelectedAloneAndFocusedUntilTheSelectionIsCleared()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0, 3.0 });
        var storyline = new Storyline { Sequence = _sequence };
        var connector = new StorylineConnectorModel(timeline, storyline);
        // The storyline is made active only after the connector is built over it, so the connector
        // must pick up the activation later.
        storyline.IsActive = true;

        // Time 5 falls in the second clip (4–6), so "0/1" is selected and the connector starts at
        // 4.
        Click(timeline, 0, 5);
        Assert.Equal(new[] { "0/1" }, Selected(timeline));
        // The storyline's connector follows the focused clip.
        Assert.True(connector.IsConnected);
        Assert.Equal(new MTime(4), connector.ConnectionStart);

        Click(timeline, 0, 1);
        Assert.Equal(new[] { "0/0" }, Selected(timeline));
        // Select-all adds the clips in order, so clip 2 (starting at 6) is selected last, and the
        // connector moves to it.
        timeline.SelectAllCommand.Execute(null);
        Assert.Equal(new[] { "0/0", "0/1", "0/2" }, Selected(timeline));
        // Of several selected clips the connector takes the focused one: the last one selected.
        Assert.Equal(new MTime(6), connector.ConnectionStart);

        // Clearing leaves no focused clip, so the connector disconnects.
        timeline.DoEditAction(EditActions.CLEAR_CLIP_SELECTION);
        Assert.Empty(Selected(timeline));
        Assert.False(connector.IsConnected);
    }

    [Fact]
    public void ACtrlClickAddsAClipToTheSelectionAndASecondTakesItOut()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0, 3.0 });
        Click(timeline, 0, 1);

        // Add at time 7 hits clip 2 (6–9) and keeps clip 0 from the earlier click.
        timeline.DoEditAction(EditActions.CLIP_SELECT, new EditActionParameterSelect(0, 0, 7, 7, SelectionType.Add, true));
        Assert.Equal(new[] { "0/0", "0/2" }, Selected(timeline));
        // Add on a clip already selected takes it out, which leaves only "0/2".
        timeline.DoEditAction(EditActions.CLIP_SELECT, new EditActionParameterSelect(0, 0, 1, 1, SelectionType.Add, true));
        Assert.Equal(new[] { "0/2" }, Selected(timeline));
    }

    [Fact]
    public void AShiftClickOnATrackWithoutSelectionExtendsTheSelectionOverTheBoxOfBothTracks()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 }, new[] { 4.0, 2.0 });
        Click(timeline, 0, 1);

        // Extend spans from the click (track 0, time 1) to track 1 at time 5, a box over both
        // tracks from 1 to 5; each clip 0 (0–4) and each clip 1 (4–6) overlaps it, so all four are
        // selected.
        timeline.DoEditAction(EditActions.CLIP_SELECT, new EditActionParameterSelect(1, 1, 5, 5, SelectionType.Extend, true));
        // Sorting first keeps the assertion independent of the order the clips were added.
        Assert.Equal(new[] { "0/0", "0/1", "1/0", "1/1" }, Selected(timeline).OrderBy(s => s));
    }

    [Fact]
    public void TheSelectedClipIsNudgedByAFrameAndDeleted()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0, 3.0 });
        // Time 7 selects the third clip, which starts at 6.
        Click(timeline, 0, 7);

        timeline.NudgeClipOneFrameLeftCommand.Execute(null);
        // One frame of 0.04 seconds moves the start from 6 to 5.96.
        Assert.Equal(new MTime(5.96), _sequence.GetTrack(0).GetRecIn(2));
        timeline.DeleteSelectedClipsCommand.Execute(null);

        // With the third clip gone the track keeps two clips ending at 6, and the deleted clip
        // leaves the selection.
        Assert.Equal(2u, _sequence.GetTrack(0).GetClipCount());
        Assert.Equal(6.0, timeline.TimelineLength);
        Assert.Empty(Selected(timeline));
    }

    [Fact]
    public void AClipDraggedToTheNextTrackIsKeptThereAtItsNewTime()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 }, new[] { 1.0 });
        Click(timeline, 0, 5);

        // The drag goes from track 0 at time 5 to track 1 at time 7, a shift of +2, so the clip
        // starting at 4 lands at 6.
        timeline.DoEditAction(EditActions.CLIP_MOVE, new EditActionParameterClipMove(0, 1, 5, 7, false));

        Assert.Equal(1u, _sequence.GetTrack(0).GetClipCount());
        // Track 1's one-second clip stays first, so the moved clip is clip 1 there and stays
        // selected under its new index.
        Assert.Equal(new[] { "1/1" }, Selected(timeline));
        Assert.Equal(new MTime(6), _sequence.GetTrack(1).GetRecIn(1));
    }

    [Fact]
    public void SlicingCutsTheClipUnderTheScrubberInTwoAndTheMarksStay()
    {
        var timeline = CreateTimeline(new[] { 4.0 }, new[] { 1.0, 3.0 });
        // Mark in is set at 1 and mark out at 3 before slicing, so the test can check that slicing
        // leaves them.
        timeline.ScrubberTime = 1;
        timeline.SetMarkInCommand.Execute(null);
        timeline.ScrubberTime = 3;
        timeline.SetMarkOutCommand.Execute(null);

        // The scrubber sits at 3, inside track 0's 4-second clip and inside track 1's second clip
        // (1–4).
        timeline.SliceCommand.Execute(null);

        ITrack track = _sequence.GetTrack(0);
        // The 4-second clip is cut at 3 into pieces of 3 and 1; the second piece starts at 3 in
        // the sequence and its source mark in is also 3.
        Assert.Equal(new[] { new MTime(3), new MTime(1) }, new[] { track.GetDuration(0), track.GetDuration(1) });
        Assert.Equal(new MTime(3), track.GetRecIn(1));
        Assert.Equal(new MTime(3), track.GetMarkIn(1));
        // The second track's clip under the scrubber is cut too.
        Assert.Equal(3u, _sequence.GetTrack(1).GetClipCount());
        // The sequence's change refreshes the timeline's marks from the sequence: they stay.
        Assert.Equal(new object[] { 1.0, 3.0, true, true }, new object[] { timeline.MarkIn, timeline.MarkOut, timeline.MarkInState, timeline.MarkOutState });
    }

    [Fact]
    public void AnInsertedTrackGetsItsHeaderAndTheMainTrackStaysItself()
    {
        var timeline = CreateTimeline(new[] { 4.0 });

        // The new track goes in front, so the existing track and its clip move to index 1 and the
        // main-track index follows them.
        timeline.InsertFirstTrackCommand.Execute(null);

        Assert.Equal(2, timeline.TrackHeaderModels.Count);
        Assert.Equal(1u, _sequence.GetTrack(1).GetClipCount());
        Assert.Equal(1u, _sequence.GetMainTrackIndex());
    }

    [Fact]
    public void ATrimPointOpensTheClipsNearerEdgeAndTheTrimMovesIt()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 });

        // Time 5.8 lies in clip 1 (4–6) and is nearer its out edge at 6 than its in edge at 4.
        timeline.DoEditAction(EditActions.TRIM_POINT_SET, new EditActionParameterSetTrimPoint(5.8, 0, false, false));
        Assert.Equal(1, timeline.GetTrimPointsCount());
        // Trimming by −0.4 at the out edge shortens the 2-second clip to 1.6.
        timeline.DoEditAction(EditActions.CLIP_TRIM, new EditActionParameterTrim(-0.4, null, null, 0u));

        Assert.Equal(new MTime(1.6), _sequence.GetTrack(0).GetDuration(1));
        timeline.DoEditAction(EditActions.TRIM_POINT_CLEAR);
        Assert.Equal(0, timeline.GetTrimPointsCount());
    }

    [Fact]
    public void TheNarrationTrackAddedIsFoundByTheVoiceOverSoNoSecondIsAdded()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        var voiceOver = new VoiceOverModel();
        // The voice-over is nested in the timeline and given it as parent model before it can add
        // a track.
        timeline.AddNestedModel(voiceOver);
        voiceOver.Initialize(new Braveren.AppFramework.WPF.MVCInfo { ParentModel = timeline });

        // The first call runs one command that adds narrator track 1; the second finds that track
        // and executes nothing, so Executed holds one command.
        voiceOver.AddNarrationTrack();
        voiceOver.AddNarrationTrack();

        Assert.Single(_commands.Executed);
        Assert.True(_sequence.IsTrackNarrator(1));
        Assert.False(voiceOver.IsExistProtectedNarratorTrack);
    }

    [Fact]
    public void ATimeFreezeIsKeptOnItsClipUntilDeleted()
    {
        var timeline = CreateTimeline(new[] { 4.0 });

        // The test reads back a freeze starting at 2 and lasting 1 on track 0's clip 0.
        timeline.DoEditAction(EditActions.TIME_FREEZE_INSERT, new EditActionParameterTimeFreeze(null, 0, 0, new MTime(1), new MTime(2)));
        TimeFreezeItem freeze = SequenceHelper.GetTimeFreeze(_sequence.GetTrack(0), 0).Single();
        Assert.Equal(new[] { 2.0, 1.0 }, new[] { freeze.Start, freeze.Duration });

        // Delete names the same track and clip (0, 0) and removes that clip's freeze.
        timeline.DoEditAction(EditActions.TIME_FREEZE_DELETE, new EditActionParameterTrackClipIndex(0, 0));
        Assert.Empty(SequenceHelper.GetTimeFreeze(_sequence.GetTrack(0), 0));
    }

    [Fact]
    public void TheVideoFormatSetFromTheSettingsIsTheTimelinesAndMarksThemApplied()
    {
        var timeline = CreateTimeline(new[] { 4.0 });

        // The frame length changes from 0.04 to 0.02, and the true flag shows up as the sequence's
        // applied timeline setting.
        timeline.DoEditAction(EditActions.SET_VIDEO_FORMAT, new EditActionParameterVideoFormat(new VideoFormat(0.02), true));

        Assert.Equal(0.02, timeline.FrameLength);
        Assert.True(_sequence.IsTimelineSettingApply);
    }

    [Fact]
    public void InsertedClipsTakeTheTracksKindAndARecordOfItsAssetType()
    {
        var types = new AssetTypeRegistry();
        // The registry must be published before the insert runs, so the inserted clip's record can
        // take the "Video" type id from it.
        PublicInterface.Publish<IAssetTypeRegistry>(types);
        var timeline = CreateTimeline(new double[0]);
        var insert = timeline.CreateCommand<ISequenceInsertCommand>();
        insert.SetSequence(_sequence.ObjectId);
        // Both records are inserted with source in at zero, the first lasting 4 and the second 2,
        // onto the single empty track.
        insert.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Zero, new MTime(4)));
        insert.AddInsertInfo(new RecordInsertInfo(Guid.NewGuid(), MTime.Zero, new MTime(2)));
        timeline.CommandSequence.Execute(insert);

        ITrack track = _sequence.GetTrack(0);
        Assert.Equal(ObjectType.Video, track.GetClip(0).ObjectType);
        Assert.Equal(types.GetTypeIdByName("Video"), SequenceHelper.GetClipDbObject(track.GetClip(1)).Record.AssetType);
    }

    [Fact]
    public void AMaskDrawnOnAnEffectTrackIsAMaskSourceOverTheDrag()
    {
        var placeHolder = new DbFileRecord { Guid = Guid.NewGuid() };
        // This database's FindRecord returns the placeholder's guid, so the mask clip's record is
        // that placeholder.
        PublicInterface.Publish<IAssetDbQuery>(new AssetDb(placeHolder));
        var timeline = CreateTimeline(new[] { 4.0 }, new double[0]);
        // Track 1 starts empty and is marked as an effect track before the mask goes onto it.
        _sequence.Tracks[1].TrackType = TrackType.Effect;

        // The drag runs from 1 to 3 on track 1, which gives a mask at 1 lasting 2.
        timeline.DoEditAction(EditActions.CLIP_MASK_INSERT, new EditActionParameterMaskClipInsert(1, 1, 3));

        IBaseClip mask = _sequence.GetTrack(1).GetClip(0);
        Assert.NotNull(mask.As<ISource>().As<IEffectSource>());
        Assert.Equal(new[] { new MTime(1), new MTime(2) }, new[] { _sequence.GetTrack(1).GetRecIn(0), _sequence.GetTrack(1).GetDuration(0) });
        Assert.Equal(placeHolder.Guid, mask.GetClipDbObject().Record.Guid);
    }

    [Fact]
    public void TheClipMenusScalingAlphaAndPanAndZoomDeleteReachOnlyTheClipsTheyName()
    {
        var timeline = CreateTimeline(new[] { 4.0 }, new[] { 3.0 });
        // Each track's first clip gets a default-format formatter, so both clips hold a custom
        // property before the edits.
        foreach (EngineTrack track in _sequence.Tracks)
            track.Clips[0].Formatter = (EngineEffect)new EngineEffectPropertyHelper().GetDefaultFormat();
        IOperatorProperty unnamed = _sequence.GetTrack(0).GetFormatterCustomProperty(0);

        // The lists name track 1 and clip 0, so only track 1's clip gets alpha generation and Fill
        // scaling.
        timeline.DoEditAction(EditActions.CLIP_SET_FORMATTER, new EditActionParameterClipSetFormatter(FormatterAlphaModes.AutoGenerate, FormatterScalerModes.Fill, new List<uint> { 1 }, new List<uint> { 0 }));
        // The second action removes the pan-and-zoom parameters and leaves alpha unchanged on the
        // same clip.
        timeline.DoEditAction(EditActions.CLIP_SET_FORMATTER, new EditActionParameterClipSetFormatter(FormatterAlphaModes.LEAVE_UNCHANGED, FormatterScalerModes.REMOVE_PARAMETERS, new List<uint> { 1 }, new List<uint> { 0 }, true));

        // The menu's check marks follow the choices, which deleting the pan & zoom leaves.
        Assert.True(SequenceHelper.IsClipFitAspectCropChecked(_sequence.GetTrack(1), 0));
        Assert.True(SequenceHelper.IsClipAlphaGenerateChecked(_sequence.GetTrack(1), 0));
        Assert.Null(_sequence.GetTrack(1).GetFormatterCustomProperty(0));
        // Assert.Same checks that track 0's property is the same object as before both actions.
        Assert.Same(unnamed, _sequence.GetTrack(0).GetFormatterCustomProperty(0));
        Assert.False(SequenceHelper.IsClipFitAspectCropChecked(_sequence.GetTrack(0), 0));
        Assert.False(SequenceHelper.IsClipAlphaGenerateChecked(_sequence.GetTrack(0), 0));
    }

    /// <summary>An asset database that holds one record.</summary>
    class AssetDb : IAssetDbQuery
    {
        /// <summary>
        /// The one record this database holds; both GetDbObject by guid and FindRecord lead to it.
        /// </summary>
        readonly DbFileRecord _record;

        public AssetDb(DbFileRecord record) { _record = record; }

        public event EventHandler<AssetDbChangedEventArgs> AssetDbChanged;
        public DbFileRecord[] GetContainerContentsUnFiltered(string path) { return new[] { _record }; }
        public ContainerRecord GetProjectBinContainer(string path) { return null; }
        public DbFileRecord GetFileNoContainerExt(string mediaPath, string name, string type, string a, string b, string c) { return null; }
        /// <summary>
        /// Every pattern is reported as found, with the held record's guid.
        /// </summary>
        public bool FindRecord(DbFileRecordKeyPattern pattern, out Guid guid) { guid = _record.Guid; return true; }
        public IDbObject GetDbObject(Guid guid) { return guid == _record.Guid ? new EngineDbObject(_record) : null; }
        public IDbObject GetDbObject(uint id) { return null; }
    }

    [Fact]
    public void DraggingAFadesInnerEdgeLengthensIt()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        // A one-second fade in covers 0–1 of the clip.
        _sequence.Tracks[0].Clips[0].FadeIn = new EngineTransition(new MTime(1));

        // Dragging from 0.9 to 1.4 moves the fade's inner edge by 0.5, so it lasts 1.5.
        timeline.DoEditAction(EditActions.MOVE_TRANSITION, new EditActionParameterClipMove(0, 0, 0.9, 1.4, false));

        double ct, outPos, duration;
        bool on;
        _sequence.GetTrack(0).GetClipTransitionIn(0, out ct, out outPos, out duration, out on);
        // The duration is compared to six decimal places.
        Assert.Equal(1.5, duration, 6);
    }

    [Fact]
    public void TheTransitionClickedIsTheOneRemoved()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        _sequence.Tracks[0].Clips[0].FadeIn = new EngineTransition(new MTime(1));
        _sequence.Tracks[0].Clips[0].FadeOut = new EngineTransition(new MTime(1));

        // Time 3.5 lies inside the fade out (3–4) and not the fade in (0–1), so the fade out is
        // selected and removed.
        timeline.DoEditAction(EditActions.SELECT_TRANSITION, new EditActionParameterSelect(0, 0, 3.5, 3.5, SelectionType.Single, true));
        timeline.DoEditAction(EditActions.REMOVE_TRANSITION);

        Assert.NotNull(_sequence.GetTrack(0).GetFadeIn(0));
        Assert.Null(_sequence.GetTrack(0).GetFadeOut(0));
    }

    [Fact]
    public void APlayerOfTheSequenceSeeksWithinItsLength()
    {
        var timeline = CreateTimeline(new[] { 4.0, 2.0 });
        // Dispose does not unpublish this controller, so the test does it at its end.
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        var player = new BasePlayerModel();
        var transport = new TransportModel();

        player.SetClip(_sequence);
        transport.SetPlayer(player.Player, true);
        // The sequence lasts 6; seeking to 3 lands there, and seeking to 9 stops at 6.
        transport.Seek(new MTime(3), 0, true);
        Assert.Equal(3.0, transport.Position.Seconds);
        transport.Seek(new MTime(9), 0, true);
        Assert.Equal(6.0, transport.Position.Seconds);
        PublicInterface.Unpublish<IPlayerController>();
    }

    [Fact]
    public void AskingWhetherAFreezeFrameOrA360EffectCouldBeAddedOrDeletedChangesNoClip()
    {
        var timeline = CreateTimeline(new[] { 4.0 });
        EngineClip clip = _sequence.Tracks[0].Clips[0];
        // The handler would insert the freeze if asking raised OnTimeFreeze, so the empty freeze
        // list shows that asking changes nothing.
        timeline.OnTimeFreeze += freeze => timeline.DoEditAction(EditActions.TIME_FREEZE_INSERT, freeze);

        timeline.CanDoEditAction(EditActions.TIME_FREEZE_INSERT, EditActionType.DoIt, new EditActionParameterTimeFreeze(null, 0, 0, new MTime(1), new MTime(2)));
        timeline.CanDoEditAction(EditActions.TIME_FREEZE, EditActionType.DoIt, new EditActionParameterTimeFreezeTime(1, 2, 0, 0));
        timeline.CanDoEditAction(EditActions.AddPanoramaEffect, EditActionType.DoIt, new EditActionParameterPanoramaEffectAdd(0, 1.0, default(OperatorId)));
        Assert.Empty(SequenceHelper.GetTimeFreeze(_sequence.GetTrack(0), 0));
        Assert.Null(clip.Panorama);

        // The panorama effect is added for real here, so the later delete query has an effect it
        // could remove, and the clip still holds it afterwards.
        timeline.DoEditAction(EditActions.AddPanoramaEffect, new EditActionParameterPanoramaEffectAdd(0, 1.0, default(OperatorId)));
        timeline.CanDoEditAction(EditActions.DeletePanoramaEffect, EditActionType.DoIt, new EditActionParameterPanoramaEffectDelete(0, 0));
        Assert.NotNull(clip.Panorama);
    }
}
