using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;
using System.Linq;
using Xunit;

public class MediaEditorTests
{
    /// <summary>An internal type of the movie-editor part, as the registration reaches it.</summary>
    static Type Internal(string name)
    {
        return typeof(CurTabType).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents." + name, true);
    }

    class Media : IDbObject
    {
        public DbRecord Record { get; set; }
    }

    [Fact]
    public void MorphingTransitionEditorIsTheEditorOnlyForItsHint()
    {
        var factory = (IEditorModelFactory)Activator.CreateInstance(Internal("TimelineMediaEditor.MorphingTransitionEditorModelFactory"));

        Assert.Equal(EditorModelRanking.ERank_Editor, factory.GetRanking(null, "MorphingTransition"));
        Assert.Equal(EditorModelRanking.ERank_NoSpecific, factory.GetRanking(null, "Transition"));
        Assert.Equal(EditorModelRanking.ERank_NoSpecific, factory.GetRanking(null, null));
    }

    [Fact]
    public void MorphingFramesLieHalfTheTransitionAroundTheCutOneFrameOutward()
    {
        var get = Internal("TimelineMediaEditor.MorphingTransitionHelper").GetMethod("GetStartFrameAndEndFramePosition");
        object[] args = { TransitionType.FadeIn, new MTime(10), new MTime(20), new MTime(4), new MTime(2), new MTime(1), MTime.Zero, MTime.Zero };

        get.Invoke(null, args);
        Assert.Equal(new[] { 9.0, 13.0 }, new[] { ((MTime)args[6]).Seconds, ((MTime)args[7]).Seconds });

        args[0] = TransitionType.FadeOut;
        get.Invoke(null, args);
        Assert.Equal(new[] { 21.0, 25.0 }, new[] { ((MTime)args[6]).Seconds, ((MTime)args[7]).Seconds });

        // Any other kind of transition leaves the positions as they were.
        args[0] = TransitionType.None;
        args[6] = args[7] = MTime.Zero;
        get.Invoke(null, args);
        Assert.Equal(MTime.Zero, args[6]);
    }

    [Fact]
    public void MatchColourOpensForTwoToSixMediaOnlyWhenTheEditionHasIt()
    {
        var features = new PixieFeatures();
        PublicInterface.Publish<IPixieHelper>(features);
        var factory = (IEditorModelFactory)Activator.CreateInstance(Internal("MatchColorEditor.MatchColorEditorModelFactory"));
        var two = new List<IDbObject> { new Media { Record = new DbFileRecord() }, new Media { Record = new DbSubRecord { SuperRecord = new DbFileRecord() } } };

        Assert.Equal(EditorModelRanking.NotApplicable, factory.GetRanking(two, null));

        features.Enable(PixieFeatureenum.ePixMatchColorEditFeatureEnum);
        Assert.Equal(EditorModelRanking.OpenFromServerWithMultipleMedia, factory.GetRanking(two, null));
        Assert.Equal(EditorModelRanking.NotApplicable, factory.GetRanking(two, "Transition"));
        Assert.Equal(EditorModelRanking.NotApplicable, factory.GetRanking(two.GetRange(0, 1), null));
        // A sub-record counts by its super record; one without a file record above it does not.
        two[1] = new Media { Record = new DbSubRecord() };
        Assert.Equal(EditorModelRanking.NotApplicable, factory.GetRanking(two, null));
        PublicInterface.Unpublish<IPixieHelper>();
    }

    class Fx : IEffect
    {
        public ID ObjectId { get; } = new ID();
        public string Name { get; set; }
        public SourceCategories Categories { get; set; }
        public ChangeCount ObjectVersion { get; } = new ChangeCount();
        public IOperatorProperty GetProperty(SourceCategories category) { return null; }
        public T As<T>() where T : class { return this as T; }
    }

    [Fact]
    public void AnEffectOfTheListIsDeletedFromItsClipOnTheTimeline()
    {
        var commands = new EngineCommandSequence();
        var features = new PixieFeatures();
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(features);
        PublicInterface.Publish<IPixieHandler>(features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var sequence = new EngineSequence(new VideoFormat(0.04));
        var track = new EngineTrack();
        track.Clips.Add(new EngineClip(0, 4));
        track.Clips.Add(new EngineClip(4, 2));
        sequence.Tracks.Add(track);
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = commands;
        timeline.Document = new EngineDocument(sequence);
        timeline.Sequence = sequence;
        var clip = (ISequenceClipModel)Activator.CreateInstance(Internal("TimelineClipModel"), timeline, 0u, 1u);

        new EffectItemModel(clip, new Fx(), 2).DeleteCommand.Execute(null);

        var delete = RecordedCommand.Of(commands.Executed.OfType<IDeleteTrackEffectCommand>().Single());
        Assert.Equal(new object[] { 0u, 1u, new MTime(2) }, new[] { delete["TrackIndex"], delete["ClipIndex"], delete["Position"] });
    }
}
