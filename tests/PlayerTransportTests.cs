using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class PlayerTransportTests
{
    static EnginePlayer Loaded(double end)
    {
        return new EnginePlayer("clip.mpg", null) { End = new MTime(end) };
    }

    [Fact]
    public void BasePlayerLoadsAFileThroughTheEngineAndTogglesPlay()
    {
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        var player = (BasePlayerModel)ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();

        Assert.False(player.TogglePlayCommand.CanExecute(null));
        player.SetFile("movie.mpg");
        Assert.True(player.IsAssetLoaded);
        player.TogglePlayCommand.Execute(null);
        Assert.True(player.IsPlaying);
        player.TogglePlayCommand.Execute(null);
        Assert.False(player.IsPlaying);

        // A player that may not play stays paused; an empty name unloads the file.
        player.IsPlayable = false;
        player.Play();
        Assert.False(player.IsPlaying);
        player.SetFile("");
        Assert.False(player.IsAssetLoaded);
        PublicInterface.Unpublish<IPlayerController>();
    }

    [Fact]
    public void TransportSeeksInsideItsRangeAndStepsByFrames()
    {
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var transport = (TransportModel)ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
        Assert.False(transport.GoLastCommand.CanExecute(null));

        transport.SetPlayer(Loaded(10), true);
        transport.Range_Start = new MTime(2);
        transport.Seek(new MTime(1), 0, true);
        Assert.Equal(2.0, transport.Position.Seconds);
        Assert.True(transport.IsPlayerAtStartPos);
        transport.StepForwardCommand.Execute(null);
        Assert.Equal(2.04, transport.Position.Seconds, 6);
        transport.GoLastCommand.Execute(null);
        Assert.Equal(10.0, transport.Position.Seconds);
        Assert.True(transport.IsPlayerAtEndPos);
    }

    [Fact]
    public void MarksFollowThePositionAndAMarkInPastTheMarkOutDropsIt()
    {
        var transport = new TransportModel();
        transport.SetPlayer(Loaded(10), true);
        transport.Position = new MTime(6);
        transport.SetMarkOutCommand.Execute(null);
        transport.Position = new MTime(8);
        transport.SetMarkInCommand.Execute(null);
        Assert.Equal(8.0, transport.MarkIn.Seconds);
        Assert.True(transport.MarkOut.IsUnassigned);
        Assert.False(transport.MarkOutState);

        transport.EnableMarkInOut = false;
        Assert.False(transport.SetMarkInCommand.CanExecute(null));
        transport.EnableMarkInOut = true;
        transport.ResetMarkInOutCommand.Execute(null);
        Assert.True(transport.MarkIn.IsUnassigned);
    }

    [Fact]
    public void PreviewPlayerRegistrationPublishesTheModelAndItsViewFactory()
    {
        // As the host does: the extender is found by its base class and initialised.
        var type = typeof(PreviewMediaPlayerModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.ClipEditorComponents.PreviewMediaPlayerRegistration");
        var registration = (ExtenderRegistration)System.Activator.CreateInstance(type, true);
        string[] depending, publishing;
        Assert.Equal(ExtenderRegistration.Error.OK, registration.GetDependencies(out depending, out publishing));
        Assert.Equal(new[] { "IPreviewMediaPlayerModel" }, publishing);
        Assert.Equal(ExtenderRegistration.Error.OK, registration.Init());

        // The nested models come from the clip editor's registration, whose Init needs WPF.
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var preview = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
        Assert.IsType<PreviewMediaPlayerViewFactory>(ModelViewManager.FindFactory(preview, new MvViewHint(MvExpertLevel.Expert, "Timeline")));
        Assert.Null(ModelViewManager.FindFactory(preview, new MvViewHint(MvExpertLevel.Expert, "Inlay")));
    }

    [Fact]
    public void PreviewPlayerKeepsItsMarksAFrameInsideTheClip()
    {
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var preview = new PreviewMediaPlayerModel();
        preview.M_Transport.SetPlayer(Loaded(10), true);

        // A mark in past the end is held one frame before it, and an earlier mark out follows it.
        preview.MarkOut = new MTime(5);
        preview.SetMarkInOut(12, double.NaN, false);
        Assert.Equal(9.96, preview.MarkIn.Seconds, 6);
        Assert.Equal(10.0, preview.MarkOut.Seconds, 6);
        // A mark out before the start is held one frame after it, and the mark in follows it.
        preview.SetMarkInOut(double.NaN, -1, false);
        Assert.Equal(0.04, preview.MarkOut.Seconds, 6);
        Assert.Equal(0.0, preview.MarkIn.Seconds, 6);
    }
}
