using System;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class PreviewJoinTests
{
    /// <summary>An editor factory that answers for the match colour hint and keeps the objects it is asked about.</summary>
    class MatchColourFactory : IEditorModelFactory
    {
        public object Asked;
        public IEditorModel Create(object objData, string hint, ICommandSequence parentCommandSequence) { return null; }
        public string DataName { get { return "MatchColor"; } }
        public bool CanOpenFromContextMenu(object objData, string hint) { return false; }

        public EditorModelRanking GetRanking(object objData, string hint)
        {
            Asked = objData;
            return hint == "MatchColor" ? EditorModelRanking.MatchColorStandardEditor : EditorModelRanking.NotApplicable;
        }
    }

    [Fact]
    public void MatchColourIsAskedForTheSequenceThenEachSelectedClip()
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
        track.Clips.Add(new EngineClip(0, 4) { IsSelected = true });
        track.Clips.Add(new EngineClip(4, 2));
        track.Clips.Add(new EngineClip(6, 3) { IsSelected = true });
        sequence.Tracks.Add(track);
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);
        timeline.CommandSequence = new EngineCommandSequence();
        timeline.Document = new EngineDocument(sequence);
        timeline.Sequence = sequence;

        timeline.ToggleMatchColorCommand.Execute(null);

        var ids = ((IObjectsInDocument)factory.Asked).AllObjects;
        Assert.Equal(new[] { sequence.ObjectId, track.Clips[0].ObjectId, track.Clips[2].ObjectId }, ids);
        PublicInterface.Unpublish<IEditorModelManager>();
    }
}
