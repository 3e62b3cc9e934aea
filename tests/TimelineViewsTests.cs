/*
 * Checks the timeline's view pieces: which clip-control factories and views are offered for which
 * view ids, and the surround panner modes. It also checks the keyframe list's hit tests,
 * neighbours, click handling and equality, and how the keyframe view is shown for a track.
 * CreateTimeline publishes the registry and feature objects and wires a timeline to a sequence
 * with the given number of empty tracks. Keys builds a Volume keyframe list from time and value
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Xunit;

public class TimelineViewsTests
{
    /// <summary>Keeps the factories a registration adds to the clip-control register.</summary>
    class RecordingRegister : IClipControlRegister
    {
        public readonly List<IClipControlFactory> Factories = new List<IClipControlFactory>();
        public void Register(IClipControlFactory factory) { Factories.Add(factory); }
        public bool IsControlMatchViewId(object control, string viewId) { return false; }
        public ITimelineClipControl CreateControl(string viewId) { return null; }
    }

    static TimelineModel CreateTimeline(int trackCount)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        var features = new PixieFeatures();
        PublicInterface.Publish<IPixieHelper>(features);
        PublicInterface.Publish<IPixieHandler>(features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var sequence = new EngineSequence(new VideoFormat(0.04));
        for (int i = 0; i < trackCount; i++)
            sequence.Tracks.Add(new EngineTrack());
        var model = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        model.CommandSequence = new EngineCommandSequence();
        model.Document = new EngineDocument(sequence);
        model.Sequence = sequence;
        return model;
    }

    static ViewKeyFrameList Keys(params double[] timeValuePairs)
    {
        var list = new ViewKeyFrameList();
        // Pairs are read as time then value, so Keys(1.0, 0.5) gives one key at 1 s with value
        // 0.5.
        for (int i = 0; i < timeValuePairs.Length; i += 2)
            list.Add(new ViewKeyFrame(new MTime(timeValuePairs[i]), timeValuePairs[i + 1], "Volume"));
        return list;
    }

    [Fact]
    public void TheTimelineRegistrationOffersBasicClipsForTheTimelineAndKeyframeControlsForTheKeyframeView()
    {
        var register = new RecordingRegister();
        PublicInterface.Publish<IClipControlRegister>(register);
        var registration = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.BasicClipControlRegister");

        Assert.Equal(ExtenderRegistration.Error.OK, ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init());

        // The test takes the registration to add the basic factory first and the keyframe factory
        // second.
        IClipControlFactory basic = register.Factories[0], keyframes = register.Factories[1];
        // The basic factory ranks High only for the exact id TimelineView, and the lower-case id
        // gets None, so the id match is case-sensitive.
        Assert.Equal(new[] { MvRanking.High, MvRanking.None, MvRanking.None }, new[] { "TimelineView", "KeyframesView", "timelineview" }.Select(basic.GetRanking).ToArray());
        Assert.Equal(new[] { MvRanking.Perfect, MvRanking.None }, new[] { "KeyframesView", "TimelineView" }.Select(keyframes.GetRanking).ToArray());
    }

    [Fact]
    public void TheScrubberViewIsOfferedForATimelineAskedForItsScrubberOnly()
    {
        var factory = new ScrubberViewFactory();
        var timeline = CreateTimeline(1);

        Assert.Equal(MvRanking.High, factory.GetRanking(timeline, new MvViewHint(MvExpertLevel.Expert, "ScrubberView")));
        Assert.Equal(MvRanking.None, factory.GetRanking(timeline, new MvViewHint(MvExpertLevel.Expert, "NavigatorScrollerView")));
        // A hint that carries no view id gets None as well.
        Assert.Equal(MvRanking.None, factory.GetRanking(timeline, new MvViewHint(MvExpertLevel.Expert)));
    }

    [Fact]
    public void TheSurroundPanelOffersThreePannerModesWithTheirFocus()
    {
        var modes = SurroundItem.GetSurroundModes().ToList();

        Assert.Equal(new[] { PannerMode.CenterOff, PannerMode.Surround51, PannerMode.DialogMode }, modes.Select(m => m.PannerMode).ToArray());
        // The focus values follow the three modes in order, and ToString gives the mode's resource
        // key. Each call to GetSurroundModes returns new items.
        Assert.Equal(new uint[] { 0, 20000, 100000 }, modes.Select(m => m.Focus).ToArray());
        Assert.Equal("MECNS.SurroundPanel.PannerMode.surr51", modes[1].ToString());
        Assert.NotSame(modes[0], SurroundItem.GetSurroundModes().First());
    }

    [Fact]
    public void AKeyframeIsHitWithinTheSnapTimeButStrictlyWithinTheSnapValueAndTheLastHitWins()
    {
        var keys = Keys(1.0, 0.5, 1.25, 0.5, 3.0, 0.5);

        // At 1.125 with a time snap of 0.125, the keys at 1.0 and 1.25 are both exactly one snap
        // away. The time test therefore includes its bound, and the later key wins.
        Assert.Same(keys[1], keys.GetKeyFrameFromTimeAndValue(new MTime(1.125), new MTime(0.125), 0.5, 0.25));
        // 3.5 is exactly the 0.5 snap from 3.0, and the value 0.625 is 0.125 off, under the 0.25
        // value snap, so the key at 3.0 is hit.
        Assert.Same(keys[2], keys.GetKeyFrameFromTimeAndValue(new MTime(3.5), new MTime(0.5), 0.625, 0.25));
        // A value 0.25 off equals the value snap and misses, so the value test excludes its bound.
        Assert.Null(keys.GetKeyFrameFromTimeAndValue(new MTime(3.0), new MTime(0.5), 0.75, 0.25));
    }

    [Fact]
    public void APositionWithinHalfASnapAroundTwoCloseKeyframesIsInTheirRamp()
    {
        var keys = Keys(1.0, 0.5, 1.05, 0.8, 5.0, 0.2);

        // The keys at 1.0 and 1.05 are closer together than the 0.1 snap. 0.96 lies 0.04 before
        // the first and 1.09 lies 0.04 after the second, both within half a snap, and both return
        // the ramp's first key.
        Assert.Same(keys[0], keys.IsPositionInSmallRamp(new MTime(0.96), new MTime(0.1)));
        Assert.Same(keys[0], keys.IsPositionInSmallRamp(new MTime(1.09), new MTime(0.1)));
        // 1.1 is half a snap, 0.05, past 1.05, which already counts as outside the ramp.
        Assert.Null(keys.IsPositionInSmallRamp(new MTime(1.1), new MTime(0.1)));
        // The key at 5.0 has no close neighbour, so even a position right on it is in no ramp.
        Assert.Null(keys.IsPositionInSmallRamp(new MTime(5.0), new MTime(0.1)));
    }

    [Fact]
    public void NeighboursStopAtTheEndsOfTheList()
    {
        var keys = Keys(1.0, 0.5, 2.0, 0.6);

        // The next of the last key and the previous of the first key are those keys themselves,
        // never null.
        Assert.Same(keys[1], keys.GetNextKeyFrame(keys[0]));
        Assert.Same(keys[1], keys.GetNextKeyFrame(keys[1]));
        Assert.Same(keys[0], keys.GetPreviousKeyFrame(keys[0]));
        // A key not in the list gets the first key as its next, even when it lies later than every
        // key.
        Assert.Same(keys[0], keys.GetNextKeyFrame(new ViewKeyFrame(new MTime(9), 0, "Volume")));
    }

    [Fact]
    public void AClickAddsAKeyframeUnlessTheOwnerAnswersOtherwiseAndMayMoveIt()
    {
        var keys = Keys();
        MTime position = new MTime(2.0);

        // With no callback attached the answer is Add, and the position is left at 2.0.
        Assert.Equal(ViewKeyFrameListAction.Add, keys.OnAskForFaderKeyType(ref position, new MTime(0.1)));

        // The callback gets the position by reference, so its shift of one snap, from 2.0 to 2.5,
        // reaches the caller.
        keys.AskForFaderKeyTypeCallback += (ref MTime p, MTime snap) => { p = p + snap; return ViewKeyFrameListAction.RemoveSingleKeyFrame; };
        Assert.Equal(ViewKeyFrameListAction.RemoveSingleKeyFrame, keys.OnAskForFaderKeyType(ref position, new MTime(0.5)));
        Assert.Equal(new MTime(2.5), position);
    }

    [Fact]
    public void KeyframeListsAreEqualInOrderWithValuesAndResetValuesCloseEnough()
    {
        var keys = Keys(1.0, 0.5, 2.0, 0.6);

        // A value that differs by 1e-16 still counts as equal, while a different order or a
        // different count does not.
        Assert.True(keys.Equals(Keys(1.0, 0.5 + 1e-16, 2.0, 0.6)));
        Assert.False(keys.Equals(Keys(2.0, 0.6, 1.0, 0.5)));
        Assert.False(keys.Equals(Keys(1.0, 0.5)));
        Assert.False(keys.Equals(new ViewKeyFrameList { ResetValue = 1.0 }));
        var reset = Keys(1.0, 0.5, 2.0, 0.6);
        // The same keys with a ResetValue of 0.001, against the first list's own ResetValue, make
        // the lists unequal.
        reset.ResetValue = 0.001;
        Assert.False(keys.Equals(reset));
    }

    [Fact]
    public void TheKeyframeViewShowsAnExistingTrackAndHidesForAnyOther()
    {
        var timeline = CreateTimeline(2);
        var changed = new List<string>();
        timeline.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        // Track 1 is one of two tracks, so the view shows its structure, and the notice for the
        // structure comes before the one for the shown flag.
        timeline.ShowViewKeyframes(1);
        Assert.True(timeline.IsShowViewkeyframes);
        Assert.Same(timeline.TrackStructure[1], timeline.ViewKeyframesTrackStructure);
        Assert.Equal(new[] { "ViewKeyframesTrackStructure", "IsShowViewkeyframes" }, changed);

        // Index 2 is past the last track, so the view hides and its structure is cleared.
        timeline.ShowViewKeyframes(2);
        Assert.False(timeline.IsShowViewkeyframes);
        Assert.Null(timeline.ViewKeyframesTrackStructure);
    }
}
