/*
 * Exercises the image operators and the ImageOperations list that chains them. Rotate, straighten
 * and crop change size and map points, while others such as sepia are split off before or after
 * the first geometric one. GeometricProcessingHelper takes a list and a source size, maps points
 * forward with GetResultPoint and back with GetSourcePoint, and can stop at one operator. The
 * tests also cover cloning, creating operators by id, saving to and loading from versioned XML,
 * and splitting one combined 2D property into rotate, straighten and crop.
 */
using System.Linq;
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class ImageOperatorsTests
{
    /// <summary>
    /// Adds the operators in the given order, which is the order they are applied in.
    /// </summary>
    static ImageOperations Ops(params IImageOperator[] operators)
    {
        var ops = new ImageOperations();
        foreach (var op in operators)
            ops.Add(op);
        return ops;
    }

    [Fact]
    public void RotateAndCropMapAPointIntoTheClippedResultAndBack()
    {
        var rotate = new ImageRotate { Rotate = 90 };
        var crop = new ImageCrop();
        // The crop rectangle is given in the rotated 200×400 frame, since 90° turns the 400×200
        // source upright.
        crop.SetTargetRect(new Size(200, 400), new Rect(50, 100, 100, 200), true);
        var helper = new GeometricProcessingHelper(Ops(rotate, crop), new Size(400, 200), true);

        Assert.Equal(new Size(100, 200), helper.GetResultSize());
        Assert.Equal(new Rect(50, 100, 100, 200), helper.FinalClipping);
        // (100, 50) turns to (200 − 50, 100) = (150, 100), and taking off the crop's origin (50,
        // 100) gives (100, 0); GetSourcePoint undoes both steps.
        Point result = helper.GetResultPoint(new Point(100, 50), null);
        Assert.Equal(new Point(100, 0), result);
        Assert.Equal(new Point(100, 50), helper.GetSourcePoint(result, null));
        // Stopping at the rotation leaves the point in the turned, uncut image.
        Assert.Equal(new Point(150, 100), helper.GetResultPoint(new Point(100, 50), rotate));
        Assert.True(helper.GetCombinedGeoEffect().IsActive);
        // A default rotate of 0 turns nothing, so the combined effect is inactive.
        Assert.False(new GeometricProcessingHelper(Ops(new ImageRotate()), new Size(400, 200), true).GetCombinedGeoEffect().IsActive);
    }

    [Fact]
    public void RotateTurnsInQuartersEitherWay()
    {
        var rotate = new ImageRotate { Rotate = -90 };
        // −90 turns 400×200 into 200×400 and sends the top-left corner to (0, 400); 360 is a full
        // turn and leaves the rotate inactive.
        Assert.Equal(new Size(200, 400), rotate.ResultDimensions(new Size(400, 200)));
        Assert.Equal(new Point(0, 400), rotate.TransformPoint(new Size(400, 200), new Point(0, 0)));
        Assert.Equal(new Point(0, 0), rotate.InvertTransformPoint(new Size(400, 200), new Point(0, 400)));
        rotate.Rotate = 360;
        Assert.False(rotate.IsActive);
    }

    [Fact]
    public void StraightenIsLimitedAndKeepsTheLargestFilledCentre()
    {
        var straighten = new ImageStraighten();
        // Straighten clamps the 45° request to its 20° limit.
        straighten.ApplyAngle(45);
        Assert.Equal(20.0, straighten.Angle);

        var helper = new GeometricProcessingHelper(Ops(straighten), new Size(100, 100), true);
        double rad = 20 * Math.PI / 180;
        // The largest centred square inside a 100×100 image turned 20° has side 100 / (cos 20° +
        // sin 20°) ≈ 78.0.
        Assert.Equal(100 / (Math.Cos(rad) + Math.Sin(rad)), helper.GetResultSize().Width, 9);
        // The result's corner lies on the source's edge: inside it, and no larger.
        Point corner = helper.GetSourcePoint(new Point(0, 0), null);
        Assert.Equal(0.0, Math.Min(corner.X, corner.Y), 9);
        Assert.InRange(Math.Max(corner.X, corner.Y), 0, 100);
    }

    [Fact]
    public void CropOutsideTheImageIsRefused()
    {
        var crop = new ImageCrop();
        // The rectangle starts at x = 200, outside the 100×100 image, so the crop is not set and
        // the whole image stays its target.
        crop.SetTargetRect(new Size(100, 100), new Rect(200, 0, 50, 50), true);
        Assert.False(crop.IsActive);
        Assert.Equal(new Rect(0, 0, 100, 100), crop.GetTargetRect(new Size(100, 100), true));
    }

    [Fact]
    public void EffectsSplitAtTheFirstGeometryAndDisabledOnesAreLeftOut()
    {
        var redEye = new ImageRedEye();
        var rotate = new ImageRotate();
        var sepia = new ImageSepia();
        // The default rotate splits the list although it turns nothing: red-eye comes before it,
        // sepia after it, and the user-disabled blur is in neither part.
        var ops = Ops(redEye, rotate, sepia, new ImageBlur { IsUserDisabled = true });
        Assert.Equal(new IImageOperator[] { redEye }, ops.CreateExtractedNonGeoProcessing(true));
        Assert.Equal(new IImageOperator[] { sepia }, ops.CreateExtractedNonGeoProcessing(false));

        // Without geometry, effects count as after it unless all are asked for.
        var effects = Ops(sepia);
        Assert.Empty(effects.CreateExtractedNonGeoProcessing(true));
        Assert.Single(effects.CreateExtractedNonGeoProcessing(false));
        Assert.Empty(effects.CreateExtractedNonGeoProcessing(false, false));
        Assert.Single(effects.CreateExtractedNonGeoProcessing(true, true));

        // A user-disabled rotate is left out of the geometric part.
        rotate.IsUserDisabled = true;
        Assert.Empty(ops.CreateExtractedGeoProcessing());
    }

    [Fact]
    public void ClonedOperationsAreIndependentAndSilent()
    {
        var straighten = new ImageStraighten();
        straighten.ApplyAngle(5);
        int raised = 0;
        straighten.PropertyChanged += (s, e) => raised++;

        // Clone copies each operator, so the copy's angle and disabled flag change on their own
        // and the original raises no PropertyChanged. A later change to the original does not
        // reach the copy either.
        var copy = (ImageStraighten)Ops(straighten).Clone()[0];
        copy.ApplyAngle(-5);
        copy.IsUserDisabled = true;
        Assert.Equal(5.0, straighten.Angle);
        Assert.False(straighten.IsUserDisabled);
        Assert.Equal(0, raised);
        straighten.ApplyAngle(6);
        Assert.Equal(-5.0, copy.Angle);
    }

    [Fact]
    public void ManagerCreatesThePublishedOperatorOfAnIdAndNoneForOthers()
    {
        ClassTypeImplementingInterface.Publish<IImageOperatorManager>(typeof(ImageOperatorManager));
        ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageSepia));
        // The table is static, so it is cleared after this test's publications and before the
        // manager is created.
        ImageOperatorManager.ClearDictionary();

        var manager = ClassTypeImplementingInterface.CreateInstance<IImageOperatorManager>();
        Assert.IsType<ImageSepia>(manager.CreateOperator(ImageOperator.SepiaID));
        // No operator published here has Image2dID, so none is created.
        Assert.Null(manager.CreateOperator(ImageOperator.Image2dID));
    }

    [Fact]
    public void OperationsRoundTripThroughXmlAndRefuseNewerOrUnknownOnes()
    {
        ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageRotate));
        ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageStraighten));
        ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageCrop));
        ImageOperatorManager.ClearDictionary();
        var straighten = new ImageStraighten();
        straighten.ApplyAngle(-3.5);
        var crop = new ImageCrop();
        crop.SetTargetRect(new Size(8, 8), new Rect(2, 4, 2, 2), true);
        // Saved with version 0.1; loading with the same version rebuilds each operator and its
        // values.
        string xml = Ops(new ImageRotate { Rotate = 270 }, straighten, crop).ToString(0.1);

        var loaded = new ImageOperations();
        Assert.True(loaded.FromString(xml, 0.1));
        Assert.Equal(270, ((ImageRotate)loaded[0]).Rotate);
        Assert.Equal(-3.5, ((ImageStraighten)loaded[1]).Angle);
        Assert.Equal(new Rect(2, 4, 2, 2), ((ImageCrop)loaded[2]).GetTargetRect(new Size(8, 8), true));

        // A newer version and an operator type not published here are both refused, and the
        // refused loads leave the three operators loaded before.
        Assert.False(loaded.FromString(xml.Replace("Version=\"0.1\"", "Version=\"0.2\""), 0.1));
        Assert.False(loaded.FromString(Ops(new FinalClipping(new Size(1, 1), Rect.Empty)).ToString(0.1), 0.1));
        Assert.Equal(3, loaded.Count);
    }

    static IOperatorProperty Image2dProperty(OperatorId id, double[] values)
    {
        // Creates one parameter per value, with the value's index as its id.
        return new EffectModelTests.Prop(values.Select((v, i) => new EffectModelTests.Param(i, v)).ToArray()) { ID = id };
    }

    [Fact]
    public void CombinedGeometrySplitsIntoQuarterTurnsStraightenAndCrop()
    {
        // Crop top, bottom, left, right in hundredths of a percent; the rotation at 6.
        var values = new double[] { 1000, 0, 1000, 1500, 0, 0, 115 };
        var crop = new ImageCrop();
        var rotate = new ImageRotate();
        var straighten = new ImageStraighten();
        GeometricProcessingHelper.SplitCombinedGeometry(new Size(), Image2dProperty(ImageOperator.CropID, values), crop, rotate, straighten);
        // Under the crop id the combined values are not split, so all three operators stay
        // inactive.
        Assert.False(rotate.IsActive || straighten.IsActive || crop.IsActive);

        // Under the 2D id they are split, and the rotation takes a half turn. On 100×100 the crop
        // gives left 10, top 10, width 100 − 10 − 15 = 75 and height 100 − 10 − 0 = 90.
        GeometricProcessingHelper.SplitCombinedGeometry(new Size(), Image2dProperty(ImageOperator.Image2dID, values), crop, rotate, straighten);
        Assert.Equal(180, rotate.Rotate);
        // The remaining -65 degrees are beyond what straighten allows.
        Assert.Equal(-20.0, straighten.Angle);
        Assert.Equal(new Rect(10, 10, 75, 90), crop.GetTargetRect(new Size(100, 100), true));
    }
}
