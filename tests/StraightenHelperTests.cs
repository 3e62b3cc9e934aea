/*
 * Checks StraightenHelper's angle. A drag adds to the angle held when the drag started: 100 across
 * a 400-wide area gives 10 degrees, and a later 30 down a 300-high area adds 4, giving 14.
 * ApplyAngle clamps to between -20 and 20 degrees and raises no change while the value stays
 * pinned.
 */
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.Helper;
using Xunit;

public class StraightenHelperTests
{
    [Fact]
    public void DragAddsToTheAngleAtTheStartOfTheDrag()
    {
        var helper = new StraightenHelper();
        var changed = new List<string>();
        helper.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

        helper.SetStartPosition(new Point(0, 0));
        helper.CalculateAngle(new Point(100, 0), new Size(400, 300));
        Assert.Equal(10.0, helper.Angle, 6);

        // A second drag starts from 10 degrees.
        helper.SetStartPosition(new Point(50, 50));
        helper.CalculateAngle(new Point(50, 80), new Size(400, 300));
        Assert.Equal(14.0, helper.Angle, 6);
        Assert.Equal(new[] { "Angle", "Angle" }, changed);
    }

    [Fact]
    public void AngleIsClampedAndStaysQuietWhilePinnedAtTheLimit()
    {
        var helper = new StraightenHelper();
        helper.ApplyAngle(35);
        Assert.Equal(20.0, helper.Angle);
        int raised = 0;
        helper.PropertyChanged += (s, e) => raised++;
        // Already at 20, a request of 50 clamps to the same 20, so the value does not change and
        // no notice is raised.
        helper.ApplyAngle(50);
        Assert.Equal(0, raised);
        helper.ApplyAngle(-90);
        Assert.Equal(-20.0, helper.Angle);
        helper.ResetAngle();
        Assert.Equal(0.0, helper.Angle);
    }
}
