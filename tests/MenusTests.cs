/*
 * Exercises the clip context menu and the keyframe menu of the movie editor. Each test builds a
 * one-track timeline through CreateClipMenu, triggers one menu command, then checks either the
 * commands recorded in _commands or the engine clips themselves. The command sequence, the
 * features object and the sequence are fields, so each test starts with fresh ones. Dispose
 * withdraws the two feature services after each test.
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
using Braveren.PinnacleServices.Commands.Sequence;
using Xunit;

public class MenusTests : IDisposable
{
    /// <summary>
    /// Records every command the timeline executes. CreateClipMenu clears it after setup, so tests
    /// see only what the menu action ran.
    /// </summary>
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    /// <summary>
    /// Published as both IPixieHelper and IPixieHandler. Tests enable features on it after the menu
    /// already exists.
    /// </summary>
    readonly PixieFeatures _features = new PixieFeatures();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    /// <summary>
    /// Stays null until CreateClipMenu assigns it.
    /// </summary>
    TimelineModel _timeline;

    /// <summary>
    /// The edition's features that a test enabled are not left for the next test class.
    /// </summary>
    public void Dispose()
    {
        // Only the two feature services are withdrawn here; the command registry stays published.
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }

    /// <summary>
    /// The context menu of a clip of a one-track timeline, as the timeline opens it on a right
    /// click: over the timeline's clip model.
    /// </summary>
    ClipContextMenuModel CreateClipMenu(uint clipIndex, params EngineClip[] clips)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(_features);
        PublicInterface.Publish<IPixieHandler>(_features);
        // The track is filled and added to the sequence before the timeline receives the sequence,
        // so its clips are already there when Sequence is assigned.
        var track = new EngineTrack();
        foreach (EngineClip clip in clips)
            track.Clips.Add(clip);
        // Each test calls CreateClipMenu once, so this track is track 0, which is why later checks
        // use TrackIndex 0 and _sequence.Tracks[0].
        _sequence.Tracks.Add(track);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        _timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        _timeline.CommandSequence = _commands;
        _timeline.Document = new EngineDocument(_sequence);
        _timeline.Sequence = _sequence;
        // Clearing after the timeline is wired up leaves Executed empty, which checks such as the
        // Assert.Empty in the fit-scaling test rely on.
        _commands.Executed.Clear();
        // The clip model type is looked up by its full name through reflection and constructed
        // with the timeline, track 0 and the clicked clip's index.
        Type clipModelType = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineClipModel");
        return new ClipContextMenuModel((ISequenceClipModel)Activator.CreateInstance(clipModelType, _timeline, 0u, clipIndex));
    }

    /// <summary>
    /// Returns the one recorded command of type T. Single throws on zero or several matches, so
    /// calling it also asserts that exactly one ran.
    /// </summary>
    RecordedCommand Executed<T>() where T : ICommand
    {
        return RecordedCommand.Of(_commands.Executed.OfType<T>().Single());
    }

    [Fact]
    public void TheMenuFactoryBuildsTheClipMenusAndNothingElse()
    {
        var menu = CreateClipMenu(0, new EngineClip(0, 4));
        var factory = new ClipContextMenuViewFactory();
        var hint = new MvViewHint(MvExpertLevel.Expert, "Mask");

        // The factory ranks the menu, its fade-in submenu and a filters submenu as High, and the
        // timeline itself as None.
        Assert.Equal(MvRanking.High, factory.GetRanking(menu, hint));
        Assert.Equal(MvRanking.High, factory.GetRanking(menu.FadeInModel, hint));
        Assert.Equal(MvRanking.High, factory.GetRanking(new ClipFiltersContextMenuModel(menu.ClipModel), hint));
        Assert.Equal(MvRanking.None, factory.GetRanking(_timeline, hint));
    }

    [Fact]
    public void RemovingTimeFreezesShortensTheClipByThemBeforeDeletingThem()
    {
        // The clip lasts 8 seconds and its freezes last 1 and 0.5 seconds, so the shortened
        // duration is 8 - 1 - 0.5 = 6.5.
        var clip = new EngineClip(0, 8) { TimeFreezes = new[] { new TimeFreezeItem { Start = 2, Duration = 1 }, new TimeFreezeItem { Start = 5, Duration = 0.5 } } };
        var menu = CreateClipMenu(0, clip);

        menu.TimeFreezeDeleteCommand.Execute(null);

        Assert.IsAssignableFrom<ISequenceSelectionSetDurationCommand>(_commands.Executed[0]);
        Assert.Equal(new MTime(6.5), RecordedCommand.Of(_commands.Executed[0]).CallsOf("SetDuration").Single()[0]);
        var delete = Executed<ISequenceDeleteTimeFreezeCommand>();
        Assert.Equal(0u, delete["ClipIndex"]);
        // The set-duration command is at index 0 and the delete is at index 1, so the duration
        // changes before the freezes are removed.
        Assert.Same(delete, RecordedCommand.Of(_commands.Executed[1]));
    }

    [Fact]
    public void FitScalingKeepsTheAlphaModeForTheSelectionAndTheClickedClipOnly()
    {
        var clicked = new EngineClip(0, 4) { AlphaMode = FormatterAlphaModes.AutoGenerate };
        var other = new EngineClip(4, 4);
        var menu = CreateClipMenu(0, clicked, other);

        menu.SetFitScalingCommand.Execute(null);
        // No clip is selected yet, so the command runs nothing.
        Assert.Empty(_commands.Executed);

        other.IsSelected = true;
        menu.SetFitScalingCommand.Execute(null);

        var formatter = Executed<ISetFormatterModesCommand>();
        Assert.Equal(FormatterAlphaModes.AutoGenerate, formatter["AlphaMode"]);
        Assert.Equal(FormatterScalerModes.Fit, formatter["ScalerMode"]);
        // The selected clip 1 comes first and the clicked clip 0 is appended. The alpha mode is
        // taken from the clicked clip.
        Assert.Equal(new uint[] { 1, 0 }, (IList<uint>)formatter["ClipIndices"]);
    }

    [Fact]
    public void AStreamCanBeSwitchedToOnlyWhileTheOtherOnePlays()
    {
        // The clip routes only audio, so switching to video is allowed and switching to audio is
        // not.
        var menu = CreateClipMenu(0, new EngineClip(0, 4) { Routing = SourceCategories.Audio });

        Assert.True(menu.ActivateVideoStreamCommand.CanExecute(null));
        Assert.False(menu.ActivateAudioStreamCommand.CanExecute(null));
    }

    [Fact]
    public void CuttingAllEffectsWaitsForItsLicensedFeature()
    {
        var menu = CreateClipMenu(0, new EngineClip(0, 4));

        Assert.False(menu.ClipEffectsModel.EffectCutAllCommand.CanExecute(null));
        // Enabling the feature on the already published object changes CanExecute without
        // rebuilding the menu.
        _features.Enable(PixieFeatureenum.EFFECT_CUT);
        Assert.True(menu.ClipEffectsModel.EffectCutAllCommand.CanExecute(null));
    }

    [Fact]
    public void DeletingAllEffectsEmptiesTheClickedClipOnly()
    {
        var clips = new[] { new EngineClip(0, 4), new EngineClip(4, 4) };
        foreach (EngineClip clip in clips)
            clip.Effects.Add(new EngineEffect(OperatorId.Empty, SourceCategories.Video));
        var menu = CreateClipMenu(1, clips);

        menu.ClipEffectsModel.EffectDeleteAllCommand.Execute(null);

        // Only the clicked clip, index 1, loses its effect; clip 0 keeps its one effect.
        Assert.Equal(new[] { 1, 0 }, clips.Select(c => c.Effects.Count));
    }

    /// <summary>
    /// Records each call with its testOnly flag and always reports success.
    /// </summary>
    class Keyframes : IKeyframeContextMenuImplementation
    {
        public List<string> Calls = new List<string>();
        public bool AddKeyframe(bool testOnly) { Calls.Add("add " + testOnly); return true; }
        public bool DeleteKeyframe(bool testOnly) { Calls.Add("delete " + testOnly); return true; }
        public bool DeleteAllKeyframes(bool testOnly) { Calls.Add("delete all " + testOnly); return true; }
    }

    [Fact]
    public void TheKeyframeMenuAsksBeforeItActsAndAddsOnlyWithTheFeature()
    {
        // This test builds no clip menu, so it publishes the helper itself.
        PublicInterface.Publish<IPixieHelper>(_features);
        var keyframes = new Keyframes();
        var menu = new KeyframeContextMenuModel(keyframes);

        // No feature is enabled on the helper, so adding stays disabled.
        Assert.False(menu.AddKeyframeCommand.CanExecute(null));
        menu.DeleteKeyframeCommand.Execute(null);

        // Delete is first called with testOnly true, then carried out with false.
        Assert.Equal(new[] { "delete True", "delete False" }, keyframes.Calls);
    }

    [Fact]
    public void DetachingAudioRunsTheEnginesDetachCommand()
    {
        // The clip carries both video and audio, so detaching is allowed.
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

    /// <summary>
    /// The clip's property effect, described as the host lays it out: a Parameter element for
    /// each of its parameters 0 to 5, each holding its value in its sixth attribute; the rotation,
    /// parameter 5, stands at 30.
    /// </summary>
    class PropertyEffect : EngineEffect, IOperatorProperty
    {
        public PropertyEffect() : base(BraverenStudio.PropertyEffectID, SourceCategories.Video) { }

        /// <summary>
        /// Hides the base XML, and builds a new document on each read.
        /// </summary>
        public new System.Xml.XmlDocument XML
        {
            get
            {
                var xml = new System.Xml.XmlDocument();
                xml.LoadXml("<Property>" + string.Concat(Enumerable.Range(0, 6).Select(id => "<Parameter id=\"" + id + "\" type=\"double\" min=\"-720\" max=\"720\" default=\"0\" value=\"" + (id == 5 ? 30 : 0) + "\" />")) + "</Property>");
                return xml;
            }
        }
    }

    [Fact]
    public void RotateRightTurnsTheSelectedImageClipsAQuarterClockwiseAndSkipsOneWithoutEffects()
    {
        var rotated = new EngineClip(0, 4) { ObjectType = ObjectType.Image, IsSelected = true };
        rotated.Effects.Add(new PropertyEffect());
        // The second clip is a selected image with no effects; only one interpolation action
        // results, so it is skipped.
        var menu = CreateClipMenu(0, rotated, new EngineClip(4, 4) { ObjectType = ObjectType.Image, IsSelected = true });

        menu.RotateRightCommand.Execute(null);

        var action = ((OperatorInterpolationAction[])Executed<IEffectInterpolationCommand>().CallsOf("SetActions").Single()[0]).Single();
        Assert.Equal(5, action.ParameterID);
        // Parameter 5 goes from 30 to 30 + 90 = 120.
        Assert.Equal(120, ((TypedParameterValue<double>)action.key.key.Value).Value);
    }

    [Fact]
    public void ShowInExplorerOnAClipWhoseMediaIsNoFileOpensNothingAndWithoutAClipIsHidden()
    {
        // The clip's media record holds only a Guid.
        var menu = CreateClipMenu(0, new EngineClip(0, 4) { ObjectType = ObjectType.MovieSource, DbObject = new EngineDbObject(new Braveren.PinnacleServices.AssetDb.DbRecord { Guid = Guid.NewGuid() }) });

        Assert.True(menu.IsShowExplorerVisible);
        menu.ShowExplorerCommand.Execute(null);
        // With no clip model, the entry is hidden.
        Assert.False(new ClipContextMenuModel(null).IsShowExplorerVisible);
    }
}
