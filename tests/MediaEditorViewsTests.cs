/*
 * Tests the preview view factory and the picture-in-picture frame calculation of the media
 * editors: which models and view names the factory ranks, and how SequenceHelper.CalcuFrame sizes,
 * crops, moves and letterboxes a frame.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class MediaEditorViewsTests
{
    [Fact]
    public void ThePreviewFactoryServesItsNamedViewsOnlyForPreviewModels()
    {
        var factory = new GenericPreviewFactory();
        var seamless = new SeamlessTransitionModel();

        // Only the named preview views get Normal, and only for a preview model; an unknown name
        // or a NavigatorModel gets None.
        Assert.Equal(MvRanking.Normal, factory.GetRanking(seamless, new MvViewHint(MvExpertLevel.Novice, "PAZPreview")));
        Assert.Equal(MvRanking.Normal, factory.GetRanking(seamless, new MvViewHint(MvExpertLevel.Novice, "MaskPreviewView")));
        Assert.Equal(MvRanking.None, factory.GetRanking(seamless, new MvViewHint(MvExpertLevel.Novice, "TrimEditor")));
        Assert.Equal(MvRanking.None, factory.GetRanking(new NavigatorModel(), new MvViewHint(MvExpertLevel.Novice, "PAZPreview")));
    }

    [Fact]
    public void APictureInPictureFrameIsThePictureSizedCroppedAndMoved()
    {
        var clip = new EngineClip(0, 4);
        var values = new PropertyParam { SizeX = 50, SizeY = 40, CorpLeft = 10, CorpRight = 30, PositionX = 10, PositionY = -20 };
        var frame = new PipRectParam();

        // Width is 200 × 50% = 100, cropped by 10% + 30% to 60; height is 100 × 40% = 40. Centre x
        // is 10 + 100 + 20 (10% of 200), less half the 20-point crop gap of the 100-wide picture,
        // giving 120. Centre y is 20 + 50, plus 20 for PositionY −20% of 100, giving 90.
        Assert.True(SequenceHelper.CalcuFrame(clip, 10, 20, 200, 100, values, ref frame, false));
        Assert.Equal(new[] { 200.0, 100.0, 60.0, 40.0 }, new[] { frame.OrigionWidth, frame.OrigionHeight, frame.Width, frame.Height });
        // The centre moves by the position (PositionY up) and by half the crop difference of the sized picture.
        Assert.Equal(new System.Windows.Point(120, 90), frame.CenterPoint);

        // A wide-screen clip on a 4:3 picture is letterboxed to 16:9.
        SequenceHelper.CalcuFrame(clip, 0, 0, 160, 120, values, ref frame, true);
        Assert.Equal(90.0, frame.OrigionHeight);

        // A zero size, or a null clip, makes CalcuFrame return false.
        values.SizeX = 0;
        Assert.False(SequenceHelper.CalcuFrame(clip, 0, 0, 160, 120, values, ref frame, false));
        Assert.False(SequenceHelper.CalcuFrame(null, 0, 0, 160, 120, new PropertyParam { SizeX = 100, SizeY = 100 }, ref frame, false));
    }
}
