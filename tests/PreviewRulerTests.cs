using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class PreviewRulerTests
{
    [Fact]
    public void ThePreviewPlayersRulerAndZoomSpanTheClipsRange()
    {
        ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
        ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
        var preview = new PreviewMediaPlayerModel();

        // The range the player hands on becomes the transport's range and the visible span that
        // the timeline row's ruler, zoom control and time panel show.
        preview.StartPos = new MTime(2);
        preview.EndPos = new MTime(8);
        Assert.Equal(2.0, preview.VisibleStartTimeValue, 6);
        Assert.Equal(6.0, preview.VisibleTimespanValue, 6);
        Assert.Equal(2.0, preview.M_Transport.Range_Start.Seconds, 6);
        Assert.Equal(8.0, preview.M_Transport.Range_End.Seconds, 6);
    }
}
