/*
 * Tests the base player, transport and preview player models against engine players that are
 * already loaded. Models come either from the framework's type registry after their types are
 * published, or straight from new. Transport tests drive seeking, frame steps, jumps and marks,
 * and read the position back in seconds. The registration and view tests publish or register views
 * the way the host does and ask ModelViewManager which factory answers a hint.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using System.Globalization;
using Xunit;

public class PlayerTransportTests
{
    /// <summary>
    /// A player on a named file whose End gives the transport the end of its range.
    /// </summary>
    static EnginePlayer Loaded(double end)
    {
        return new EnginePlayer("clip.mpg", null) { End = new MTime(end) };
    }

    [Fact]
    public void BasePlayerLoadsAFileThroughTheEngineAndTogglesPlay()
    {
        // The player controller is published so that SetFile can load through it; it is
        // unpublished at the end.
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        var player = (BasePlayerModel)ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();

        // With no file loaded, play cannot be toggled.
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
        // An empty file name unloads the asset.
        player.SetFile("");
        Assert.False(player.IsAssetLoaded);
        PublicInterface.Unpublish<IPlayerController>();
    }

    [Fact]
    public void TransportSeeksInsideItsRangeAndStepsByFrames()
    {
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var transport = (TransportModel)ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
        // With no player set, jumping to the end is refused.
        Assert.False(transport.GoLastCommand.CanExecute(null));

        transport.SetPlayer(Loaded(10), true);
        transport.Range_Start = new MTime(2);
        // A seek to 1 lies before the range start of 2, so the position is held at 2, the start
        // position.
        transport.Seek(new MTime(1), 0, true);
        Assert.Equal(2.0, transport.Position.Seconds);
        Assert.True(transport.IsPlayerAtStartPos);
        // One step forward adds one frame, 2 to 2.04, which is compared to six places since it is
        // a double.
        transport.StepForwardCommand.Execute(null);
        Assert.Equal(2.04, transport.Position.Seconds, 6);
        // A jump asks its handlers for the range first and runs OnExecuteJump after it.
        object jumped = null;
        transport.GetStartEnd += (s, e) => transport.Range_End = new MTime(8);
        transport.OnExecuteJump = p => jumped = p;
        // The GetStartEnd handler sets the range end to 8 before the jump lands there.
        // OnExecuteJump then receives the command parameter "last".
        transport.GoLastCommand.Execute("last");
        Assert.Equal(8.0, transport.Position.Seconds);
        Assert.True(transport.IsPlayerAtEndPos);
        Assert.Equal("last", jumped);
        // Play runs at speed 1, which the preview's speed label reads.
        transport.TogglePlayCommand.Execute(null);
        Assert.Equal(1.0, transport.JogShuttleSpeed);
    }

    [Fact]
    public void TransportTellsItsButtonsWhenAPlayerArrivesOrMarksAreSwitched()
    {
        // Built with new, so no type needs publishing. The counter shows how many times the
        // mark-in command reported a change in whether it can run.
        var transport = new TransportModel();
        int changes = 0;
        transport.SetMarkInCommand.CanExecuteChanged += (s, e) => changes++;
        transport.SetPlayer(Loaded(10), true);
        // Setting a player raises one change, and switching marks off raises a second.
        Assert.Equal(1, changes);
        Assert.True(transport.SetMarkInCommand.CanExecute(null));
        transport.EnableMarkInOut = false;
        Assert.Equal(2, changes);
    }

    [Fact]
    public void TransportSeeksToSecondsWrittenInTheCurrentCulture()
    {
        // CurrentCulture is saved and restored in finally, since the German culture would
        // otherwise stay on this thread for tests that run after this one.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var transport = new TransportModel();
            transport.SetPlayer(Loaded(10), true);
            // As the scenes and keyframe lines send it: "2,5".
            transport.SeekCommand.Execute(new MTime(2.5).Seconds.ToString());
            Assert.Equal(2.5, transport.Position.Seconds);
            // A string that does not parse leaves the position where it was.
            transport.SeekCommand.Execute("no time");
            Assert.Equal(2.5, transport.Position.Seconds);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void MarksFollowThePositionAndAMarkInPastTheMarkOutDropsIt()
    {
        var transport = new TransportModel();
        transport.SetPlayer(Loaded(10), true);
        // The mark out is set at 6, then the mark in at 8, past it: the mark in is kept, and the
        // mark out is dropped and its state cleared.
        transport.Position = new MTime(6);
        transport.SetMarkOutCommand.Execute(null);
        transport.Position = new MTime(8);
        transport.SetMarkInCommand.Execute(null);
        Assert.Equal(8.0, transport.MarkIn.Seconds);
        Assert.True(transport.MarkOut.IsUnassigned);
        Assert.False(transport.MarkOutState);

        // With marks switched off, setting a mark is refused. They are switched back on before the
        // reset clears the mark in.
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
        // The true argument lets Activator use a non-public constructor.
        var registration = (ExtenderRegistration)System.Activator.CreateInstance(type, true);
        string[] depending, publishing;
        // GetDependencies must report that the registration publishes exactly the preview player
        // interface. Init must succeed for the type to be published.
        Assert.Equal(ExtenderRegistration.Error.OK, registration.GetDependencies(out depending, out publishing));
        Assert.Equal(new[] { "IPreviewMediaPlayerModel" }, publishing);
        Assert.Equal(ExtenderRegistration.Error.OK, registration.Init());

        // The nested models come from the clip editor's registration, whose Init needs WPF.
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        // The preview's type is available here only because Init published it.
        var preview = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
        // One factory answers the preview for both the Timeline and the Inlay hints.
        Assert.IsType<PreviewMediaPlayerViewFactory>(ModelViewManager.FindFactory(preview, new MvViewHint(MvExpertLevel.Expert, "Timeline")));
        Assert.IsType<PreviewMediaPlayerViewFactory>(ModelViewManager.FindFactory(preview, new MvViewHint(MvExpertLevel.Expert, "Inlay")));
    }

    [Fact]
    public void ThePlayersTransportControlsAndFullScreenOverlayComeFromTheTransportsViews()
    {
        // The base player's factory answers any hint on the player, so the inlay asks the
        // transport beside it, and the full-screen previews ask the transport for its "Inlay".
        IViewFactory players = new BasePlayerViewFactory(), transports = new TransportViewFactory();
        // ModelViewManager is shared, so both factories are unregistered at the end of the test.
        ModelViewManager.RegisterView(players);
        ModelViewManager.RegisterView(transports);
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var preview = new PreviewMediaPlayerModel();
        // The transport's own factory answers both the transport controls hint and the Inlay hint,
        // rather than the player's factory.
        Assert.Same(transports, ModelViewManager.FindFactory(preview.M_Transport, new MvViewHint(MvExpertLevel.Novice, "TransportControls")));
        Assert.Same(transports, ModelViewManager.FindFactory(preview.M_Transport, new MvViewHint(MvExpertLevel.Expert, "Inlay")));
        ModelViewManager.UnregisterView(players);
        ModelViewManager.UnregisterView(transports);
    }

    [Fact]
    public void PreviewPlayerKeepsItsMarksAFrameInsideTheClip()
    {
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        // The base player and transport types are published first, so the preview can build its
        // nested models.
        var preview = new PreviewMediaPlayerModel();
        preview.M_Transport.SetPlayer(Loaded(10), true);

        // A mark in past the end is held one frame before it, and an earlier mark out follows it.
        preview.MarkOut = new MTime(5);
        // NaN leaves the mark out unset. With End 10 and a frame of 0.04, a mark in of 12 is held
        // at 9.96, and the mark out of 5 now lies before it, so it moves to 10.
        preview.SetMarkInOut(12, double.NaN, false);
        Assert.Equal(9.96, preview.MarkIn.Seconds, 6);
        Assert.Equal(10.0, preview.MarkOut.Seconds, 6);
        // A mark out before the start is held one frame after it, and the mark in follows it.
        preview.SetMarkInOut(double.NaN, -1, false);
        Assert.Equal(0.04, preview.MarkOut.Seconds, 6);
        Assert.Equal(0.0, preview.MarkIn.Seconds, 6);
    }
}
