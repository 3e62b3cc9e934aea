/*
 * Tests the navigator, the storyline connector and the chapter marker model, each over one
 * in-memory sequence and the document that wraps it. The constructor publishes the command
 * registry, a feature set and the three model types, so CreateInstance can build them. AddTrack
 * lays out clips end to end, and CreateTimeline wires a timeline to the shared command sequence,
 * document and sequence. Commands run by the models are recorded in _commands and read back
 * through Executed<T>.
 */
using System;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class NavigatorStorylineTests
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    /// <summary>
    /// Wraps _sequence. RaiseSequenceChanged on it is how a test tells the models that the sequence
    /// changed.
    /// </summary>
    readonly EngineDocument _document;

    public NavigatorStorylineTests()
    {
        _document = new EngineDocument(_sequence);
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(new PixieFeatures());
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        ClassTypeImplementingInterface.Publish<INavigatorModel>(typeof(NavigatorModel));
        ClassTypeImplementingInterface.Publish<IChapterMarkerModel>(typeof(ChapterMarkerModel));
    }

    /// <summary>A track of clips of the given lengths, one after another.</summary>
    EngineTrack AddTrack(params double[] lengths)
    {
        // Each clip starts where the previous one ends: lengths 2, 3, 5 give clips at 0, 2 and 5,
        // and the track ends at 10.
        var track = new EngineTrack();
        double start = 0;
        foreach (double length in lengths)
        {
            track.Clips.Add(new EngineClip(start, length));
            start += length;
        }
        _sequence.Tracks.Add(track);
        return track;
    }

    TimelineModel CreateTimeline()
    {
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = _commands;
        timeline.Document = _document;
        timeline.Sequence = _sequence;
        return timeline;
    }

    /// <summary>
    /// Single requires exactly one recorded command of type T, so the helper also asserts that it
    /// ran once.
    /// </summary>
    RecordedCommand Executed<T>()
    {
        return RecordedCommand.Of(_commands.Executed.OfType<T>().Single());
    }

    [Fact]
    public void OutsideEditorModeTheNavigatorRangeFollowsTheVisibleAreaIntoTheTimeline()
    {
        // Two clips of 4 and 6 make a 10-long sequence, and the timeline shows 4 of it at a time.
        AddTrack(4, 6);
        var timeline = CreateTimeline();
        timeline.VisibleTimespan = 4;
        var navigator = (NavigatorModel)ClassTypeImplementingInterface.CreateInstance<INavigatorModel>();
        navigator.IsEditorMode = false;
        navigator.TimelineModel = timeline;

        // Outside editor mode the scroll moves the timeline's visible start to 8, and the
        // navigator and the timeline both keep a navigator start of 2.
        navigator.ScrollNavigator(8);

        Assert.Equal(8, timeline.VisibleStartTime);
        Assert.Equal(2, navigator.NavigatorStartTime);
        Assert.Equal(2, timeline.NavigatorVisibleStartTime);
    }

    [Fact]
    public void InEditorModeZoomingToASpanIsOnlyOfferedWhenTheSpanIsNotRaisedToTheSmallest()
    {
        AddTrack(4, 6);
        var navigator = (NavigatorModel)ClassTypeImplementingInterface.CreateInstance<INavigatorModel>();
        navigator.TimelineModel = CreateTimeline();

        // A span of "5" is accepted and "0.5" is refused as below the smallest span. "five" is
        // refused as it does not parse.
        Assert.True(navigator.NavigatorZoomTimespanCommand.CanExecute("5"));
        Assert.False(navigator.NavigatorZoomTimespanCommand.CanExecute("0.5"));
        Assert.False(navigator.NavigatorZoomTimespanCommand.CanExecute("five"));
    }

    [Fact]
    public void TheStorylineConnectorConnectsToTheFocusedClipOfTheStoryTrackOnceTheStorylineIsActive()
    {
        // The focus is on track 0, clip 1, which with lengths 2, 3, 5 spans 2 to 5, the
        // connection's start and end.
        AddTrack(2, 3, 5);
        _sequence.FocusTrackIndex = 0;
        _sequence.FocusClipIndex = 1;
        var storyline = new Storyline { Sequence = _sequence };
        var connector = new StorylineConnectorModel(CreateTimeline(), storyline);
        // The connector stays unconnected until the storyline is activated.
        Assert.False(connector.IsConnected);

        storyline.IsActive = true;

        Assert.True(connector.IsConnected);
        Assert.Equal(new MTime(2), connector.ConnectionStart);
        Assert.Equal(new MTime(5), connector.ConnectionEnd);
        Assert.Equal("Clip", connector.ConnectedClipType);
    }

    [Fact]
    public void WithoutAFocusTheConnectorTakesTheOnlySelectedClipButNoneOfSeveral()
    {
        // With no focus set, the single selected clip 2 is taken, which starts at 5.
        var track = AddTrack(2, 3, 5);
        track.Clips[2].IsSelected = true;
        var storyline = new Storyline { Sequence = _sequence };
        var connector = new StorylineConnectorModel(CreateTimeline(), storyline);

        storyline.IsActive = true;
        Assert.True(connector.IsConnected);
        Assert.Equal(new MTime(5), connector.ConnectionStart);

        // A second selected clip makes the choice ambiguous. The connector only sees it after the
        // document raises a sequence change.
        track.Clips[0].IsSelected = true;
        _document.RaiseSequenceChanged(ObjectChangeType.Modified, false);
        Assert.False(connector.IsConnected);
    }

    /// <summary>
    /// Two 30-long clips give the chapters room. Chapters are added to the sequence before the
    /// model is built and given its timeline, command sequence and document.
    /// </summary>
    ChapterMarkerModel CreateChapters(params EngineChapter[] chapters)
    {
        AddTrack(30, 30);
        foreach (var chapter in chapters)
            _sequence.Chapters.Add(chapter);
        var model = (ChapterMarkerModel)ClassTypeImplementingInterface.CreateInstance<IChapterMarkerModel>();
        model.TimelineModel = CreateTimeline();
        model.CommandSequence = _commands;
        model.Document = _document;
        // The model takes the document's changes on the application's dispatcher, which does not
        // load under Mono: the engine's changes go to another document of the sequence.
        new EngineDocument(_sequence);
        return model;
    }

    /// <summary>
    /// A chapter with the given UID and position, unselected unless asked.
    /// </summary>
    static EngineChapter Chapter(uint uid, double position, bool selected = false)
    {
        return new EngineChapter { ChapterUID = uid, Position = new MTime(position), IsSelected = selected };
    }

    [Fact]
    public void TheChapterListFollowsTheSequenceAndSkipsChaptersAtNoTime()
    {
        // The chapter at infinity is left out of the list. Labels follow each chapter's place
        // among all three, so 7 is C1 and 9 is C3 while C2 is skipped. Chapter 9 is selected, so
        // it becomes SelectItem.
        var model = CreateChapters(Chapter(7, 0), Chapter(8, double.PositiveInfinity), Chapter(9, 20, true));

        Assert.Equal(new uint[] { 7, 9 }, model.ChapterList.Select(c => c.UID));
        Assert.Equal(new[] { "C1", "C3" }, model.ChapterList.Select(c => c.Label));
        Assert.False(model.IsChapterListEmpty);
        Assert.Equal(9u, model.SelectItem.UID);
        Assert.Equal(9u, model.ChapterSelectionModel.SelectedItems.Single().UID);
    }

    [Fact]
    public void OnlyAChapterUnderThePlayheadAndNotAtTheStartCanBeDeleted()
    {
        var model = CreateChapters(Chapter(7, 0), Chapter(9, 20));

        // At the start of the timeline the scrubber sits on chapter 7 at 0, which may not be
        // deleted; at 21 there is no chapter, and at 20 chapter 9 is under it.
        Assert.False(model.DeleteChapterCommand.CanExecute(null));
        model.TimelineModel.ScrubberTime = 21;
        Assert.False(model.DeleteChapterCommand.CanExecute(null));
        model.TimelineModel.ScrubberTime = 20;
        Assert.True(model.DeleteChapterCommand.CanExecute(null));

        model.DeleteChapterCommand.Execute(null);
        Assert.Equal(new uint[] { 9 }, Executed<IDeleteChapterMarkerCommand>()["ChapterUIDs"]);
        // The delete command names chapter 9 and takes effect on the sequence, leaving only 7.
        Assert.Equal(new uint[] { 7 }, _sequence.Chapters.Select(c => c.ChapterUID));
    }

    [Fact]
    public void TheNextChapterAfterTheLastIsTheFirst()
    {
        // Chapter 9 at 20 is the selected one and the last, so the next chapter wraps to 7.
        var model = CreateChapters(Chapter(7, 0), Chapter(8, 10), Chapter(9, 20, true));

        model.SelectNextChapter.Execute(null);

        Assert.Equal(new uint[] { 7 }, Executed<ISelectChapterMarkerCommand>()["ChapterUIDs"]);
    }

    [Fact]
    public void AChapterIsRenamedUnderTheNameItsDialogGaveItAndAnUnknownNameRenamesNone()
    {
        var model = CreateChapters(Chapter(7, 0, true), Chapter(9, 20));

        // No chapter carries the name "Nobody", so no rename command runs.
        model.SetChapterNameDescription("Nobody", "d");
        Assert.Empty(_commands.Executed.OfType<IMotifyChapterMarkerNameCommand>());

        // The description dialog writes the new name into the chapter it shows, then calls.
        model.ChapterList[1].ChapterName = "New";
        model.SetChapterNameDescription("New", "d");
        // The name "New" matches ChapterList[1], which is chapter 9.
        Assert.Equal(9u, Executed<IMotifyChapterMarkerNameCommand>()["ChapterUID"]);
    }
}
