/*
 * Checks that toggling match colour on a timeline with selected clips makes the editor manager
 * rank the match colour editor for them. The real factory is found by name and wrapped, so its
 * ranking is recorded while Create opens nothing and no WPF model is built. The test publishes the
 * manager, registry and features, builds a one-track timeline, enables the feature and runs the
 * toggle. It then unpublishes the manager and the feature interfaces.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class PreviewJoinTests
{
    /// <summary>
    /// The movie editor's match colour factory, as the editor manager asks it; it keeps its answer
    /// and opens nothing, since the editor's model holds WPF types.
    /// </summary>
    class MatchColourFactory : IEditorModelFactory
    {
        /// <summary>
        /// The true argument makes GetType throw when the type is absent, so a missing factory
        /// fails when the wrapper is built.
        /// </summary>
        readonly IEditorModelFactory _factory = (IEditorModelFactory)Activator.CreateInstance(typeof(TimelineModel).Assembly.GetType(
            "Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor.MatchColorEditorModelFactory", true));
        public EditorModelRanking Answer;
        public IEditorModel Create(object objData, string hint, ICommandSequence parentCommandSequence) { return null; }
        public string DataName { get { return _factory.DataName; } }
        public bool CanOpenFromContextMenu(object objData, string hint) { return false; }

        public EditorModelRanking GetRanking(object objData, string hint)
        {
            // Stores every answer it passes on; the assertion reads the last one given.
            return Answer = _factory.GetRanking(objData, hint);
        }
    }

    [Fact]
    public void MatchColourOpensForTheSelectedClipsOfTheTimeline()
    {
        var features = new PixieFeatures();
        var manager = new EditorModelManager();
        var factory = new MatchColourFactory();
        manager.RegisterEditorModel(factory);
        PublicInterface.Publish<IEditorModelManager>(manager);
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(features);
        PublicInterface.Publish<IPixieHandler>(features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var sequence = new EngineSequence(new VideoFormat(0.04));
        var track = new EngineTrack();
        // Clips 0 and 2 are selected, one video and one image, with an unselected clip between
        // them.
        track.Clips.Add(new EngineClip(0, 4) { IsSelected = true, ObjectType = ObjectType.Video });
        track.Clips.Add(new EngineClip(4, 2));
        track.Clips.Add(new EngineClip(6, 3) { IsSelected = true, ObjectType = ObjectType.Image });
        sequence.Tracks.Add(track);
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = new EngineCommandSequence();
        timeline.Document = new EngineDocument(sequence);
        timeline.Sequence = sequence;

        // The match colour feature is enabled before the toggle, so the command can run.
        features.Enable(PixieFeatureenum.ePixMatchColorEditFeatureEnum);

        timeline.ToggleMatchColorCommand.Execute(null);

        Assert.Equal(EditorModelRanking.MatchColorStandardEditor, factory.Answer);
        PublicInterface.Unpublish<IEditorModelManager>();
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }
}
