using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

/// <summary>
/// The timeline's rows after an edit, as the engine stand-in tells the change: the rows it names
/// are laid out again and read their track's metadata back.
/// </summary>
public class EngineTracksTests : IDisposable
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    /// <summary>The host's services a test published are not left for the next test class.</summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }

    /// <summary>The rows the timeline's last change named, as each row's panel finds them.</summary>
    List<uint> Redrawn(TimelineModel timeline)
    {
        var redrawn = new List<uint>();
        // As each row's panel does: a row the change names restores its metadata and is laid out again.
        timeline.ViewRefreshEvent += (changes, state, force) =>
        {
            redrawn.Clear();
            for (uint i = 0; i < timeline.TrackStructure.Count; i++)
                if (RefreshDetection.IsTrackInChangedInfos(_sequence, changes, i, true))
                {
                    timeline.OnTrackMetaDataRestore(timeline.TrackStructure[(int)i], i);
                    redrawn.Add(i);
                }
        };
        return redrawn;
    }

    [Fact]
    public void AnEditNamesTheRowsItChangedAndATracksSizeReadsBackAfterIt()
    {
        var timeline = TimelineFixture.Create(_sequence, _commands, new PixieFeatures(), new[] { new[] { 4.0, 2.0 }, new[] { 3.0 } });
        List<uint> redrawn = Redrawn(timeline);

        timeline.DoEditAction(EditActions.CLIP_SELECT, new EditActionParameterSelect(1, 1, 1, 1, SelectionType.Replace, true));
        Assert.Equal(new[] { 1u }, redrawn);
        timeline.ScrubberTime = 5;
        timeline.SliceCommand.Execute(null);
        Assert.Equal(new[] { 0u }, redrawn);

        // A size chosen in the header's menu, then a rename: the size stays.
        TrackHeaderModel header = timeline.TrackHeaderModels[1];
        header.SetTrackSizeCommand.Execute("120");
        Assert.Equal(new[] { 1u }, redrawn);
        header.EditTrackNameCommand.Execute("Music");
        Assert.Equal(new[] { 1u }, redrawn);
        Assert.Equal(120.0, header.Height);
        Assert.Equal(80.0, timeline.TrackHeaderModels[0].Height);
    }

    /// <summary>A key edit that names a fade by its id (the morphing editor's points) redraws the row holding the fade.</summary>
    [Fact]
    public void AKeyEditNamingAFadeRedrawsItsRow()
    {
        var timeline = TimelineFixture.Create(_sequence, _commands, new PixieFeatures(), new[] { new[] { 4.0 }, new[] { 3.0 } });
        var fade = new EngineTransition(new MTime(1)) { Operator = BraverenStudio.MorphingTransitionEffectGUID };
        _sequence.Tracks[1].Clips[0].FadeIn = fade;
        List<uint> redrawn = Redrawn(timeline);
        var get = typeof(CurTabType).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor.MorphingTransitionHelper", true).GetMethod("GetAdjustPointListCmd");

        _commands.Execute((System.Windows.Input.ICommand)get.Invoke(null, new object[] { new List<System.Windows.Point> { new System.Windows.Point(0, 0.1) }, fade, 1, 2, new MTime(0.04) }));

        Assert.Equal(new[] { 1u }, redrawn);
    }
}
