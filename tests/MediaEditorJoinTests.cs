using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class MediaEditorJoinTests
{
    /// <summary>
    /// The surround panel's model as the movie editor's registration publishes it, nested in a
    /// timeline: the factory serves it, a finished pan keeps a keyframe at the scrubber, and the keyframe commands move and drop.
    /// </summary>
    [Fact]
    public void TheSurroundPanelKeepsKeyframesAtTheTimelinesScrubber()
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(new PixieFeatures());
        PublicInterface.Publish<IPixieHandler>(new PixieFeatures());
        ClassTypeImplementingInterface.Publish<ISurroundPanelModel>(typeof(SurroundPanelModel));
        var timeline = new TimelineModel(null, null, null);
        var panel = (SurroundPanelModel)ClassTypeImplementingInterface.CreateInstance<ISurroundPanelModel>();
        panel.Initialize(new MVCInfo { ParentModel = timeline });
        Assert.Equal(MvRanking.Good, new SurroundPanelViewFactory().GetRanking(panel, null));

        timeline.ScrubberTime = 2;
        panel.UpdateSurroundTrackData(true);
        Assert.Empty(panel.KeyFrames);
        panel.UpdateSurroundTrackData(false);
        timeline.ScrubberTime = 5;
        panel.SetKeyFrame.Execute(null);
        Assert.Equal(new[] { 2.0, 5.0 }, panel.KeyFrames);

        panel.MoveToLeftKeyFrame.Execute(null);
        Assert.Equal(2.0, timeline.ScrubberTime);
        Assert.True(panel.IsDeleteKeyFrameButtonVisible);
        panel.ToggleKeyFrame.Execute(null);
        Assert.Equal(new[] { 5.0 }, panel.KeyFrames);
        panel.MoveToLeftKeyFrame.Execute(null);
        Assert.Equal(2.0, timeline.ScrubberTime);
    }
}
