using System;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

/// <summary>
/// The timeline's mark strip: a drag sets only the mark it moves. (The TFP editor's roll feed is
/// not here: TFPEditorModel holds WPF images, which do not load under Mono.)
/// </summary>
public class MarkStripRollTests : IDisposable
{
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));

    /// <summary>The edition's features the timeline published are not left for the next test class.</summary>
    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }

    /// <summary>A drag of one mark as the strip reports it: the other mark handed back as it was.</summary>
    static void Drag(TimelineModel timeline, double? markIn, double? markOut)
    {
        timeline.SetMarkInOut(markIn ?? timeline.MarkIn, markOut ?? timeline.MarkOut, true);
        timeline.SetMarkInOut(markIn ?? timeline.MarkIn, markOut ?? timeline.MarkOut, false);
    }

    [Fact]
    public void DraggingOneMarkSetsThatMarkAlone()
    {
        var timeline = TimelineFixture.Create(_sequence, new EngineCommandSequence(), new PixieFeatures(), new[] { new[] { 10.0 } });

        // With no marks set, the out mark dragged leaves the in mark unset (at 0).
        Drag(timeline, null, 6);
        MTime markIn, markOut;
        _sequence.GetTimelineMarkInOut(out markIn, out markOut);
        Assert.Equal(new object[] { false, true, MTime.Unassigned, new MTime(6) }, new object[] { timeline.MarkInState, timeline.MarkOutState, markIn, markOut });

        // The out mark reset to the clips' end, kept there while the view holds its marks from
        // the sequence's refresh (as in a three/four-point drag): the in mark dragged leaves it unset.
        timeline.SkipRefreshMarkInOut = true;
        timeline.ResetMarkOutCommand.Execute(null);
        Drag(timeline, 2, null);
        _sequence.GetTimelineMarkInOut(out markIn, out markOut);
        Assert.Equal(new object[] { true, false, new MTime(2), MTime.Unassigned }, new object[] { timeline.MarkInState, timeline.MarkOutState, markIn, markOut });
    }
}
