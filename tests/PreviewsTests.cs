/*
 * Tests how the pan-and-zoom helper rewrites operator interpolation actions when keyframe mode is
 * on or a keyframe is removed. It also tests the trim editor's transport and the seamless
 * transition thumbs. Edit builds a single Set action for one parameter: its key holds the value at
 * a time, and its anchors have value 0 at the given times. PanAndZoom builds a 10-long property of
 * four parameters, 0 to 3, from EffectModelTests' Param and Prop. The helper takes the actions by
 * ref and may replace the array, which the tests then inspect.
 */
using System;
using System.Linq;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;
using Param = EffectModelTests.Param;
using Prop = EffectModelTests.Prop;

public class PreviewsTests
{
    /// <summary>The pan-and-zoom helper as the movie editor publishes it for the host.</summary>
    readonly IPAZHelper _paz = new PAZHelper();

    /// <summary>
    /// Every anchor is given value 0, so only the times of the anchors matter to the tests.
    /// </summary>
    static OperatorInterpolationAction Edit(int parameterId, double value, double time, params double[] anchors)
    {
        var action = new OperatorInterpolationAction { ParameterID = parameterId, type = OperatorInterpolationActionType.Set };
        action.key = new Keyframe(Point(value, time), anchors.Select(a => Point(0, a)).ToArray());
        return action;
    }

    static ParameterPoint Point(double value, double time)
    {
        return new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), new MTime(time));
    }

    /// <summary>
    /// Reads a key's double value; the cast throws when the key holds another value type.
    /// </summary>
    static double Value(Keyframe key)
    {
        return ((TypedParameterValue<double>)key.key.Value).Value;
    }

    static Prop PanAndZoom()
    {
        return new Prop(new Param(0, 0, 0), new Param(1, 0, 0), new Param(2, 0, 0), new Param(3, 0, 0)) { Duration = new MTime(10) };
    }

    [Fact]
    public void KeyframeModeAtTheStartKeysAllFourParametersWithTheEditedOne()
    {
        // At time 0 the edit on parameter 1 spreads to all four parameters. Parameter 0 takes zoom
        // 5, parameter 1 keeps the edited 30, and parameters 2 and 3 take y 7 and r 9.
        var actions = new[] { Edit(1, 30, 0) };
        var view = new PZParameter { zoom = 5, x = 0, y = 7, r = 9 };

        _paz.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.Animated, MTime.Zero, view, PanAndZoom(), TimeInterpolation.Default, new MTime(0.04), ref actions);

        Assert.Equal(new[] { 0, 1, 2, 3 }, actions.Select(a => a.ParameterID));
        Assert.Equal(new[] { 5.0, 30, 7, 9 }, actions.Select(a => Value(a.key)));
        Assert.All(actions, a => Assert.Equal(OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, a.type));
        Assert.All(actions, a => Assert.Equal(InterpolationTypes.BEZIER, a.key.Interpolation));
    }

    [Fact]
    public void KeyframeModeLeavesTheActionsWithoutAModeOrAtTheClipEnd()
    {
        var actions = new[] { Edit(1, 30, 0) };
        // Kept so the test can check that the helper assigned no new array.
        var original = actions;

        _paz.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.NONE, MTime.Zero, new PZParameter(), PanAndZoom(), TimeInterpolation.Default, new MTime(0.04), ref actions);
        // Mode NONE, and a time of 10, the property's end, both leave the actions as they were.
        _paz.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.Animated, new MTime(10), new PZParameter(), PanAndZoom(), TimeInterpolation.Default, new MTime(0.04), ref actions);

        Assert.Same(original, actions);
    }

    [Fact]
    public void KeyframeModeLaterAddsAnAnchorAndDropsTheOthersInsideItsFrame()
    {
        Prop property = PanAndZoom();
        IParameter zoom = property.GetParameter(0);
        // The zoom keyframe has anchors at 1, 2.25 and 3. An edit to 50 at 2, with a frame of 0.5,
        // drops 2.25 as lying within the frame and adds an anchor at 2, which gives 1, 2, 3.
        zoom.Keyframes[0] = new Keyframe(Point(0, 0), new[] { Point(1, 1), Point(2, 2.25), Point(3, 3) });
        var actions = new[] { Edit(0, 50, 2) };

        _paz.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.Animated, new MTime(2), new PZParameter(), property, TimeInterpolation.Default, new MTime(0.5), ref actions);

        OperatorInterpolationAction action = actions.Single();
        Assert.Equal(OperatorInterpolationActionType.ModifyAction, action.type);
        // The action keeps the existing keyframe as its key and carries the changed one in
        // ModifiedKey.
        Assert.Equal(zoom.Keyframes[0], action.key);
        Assert.Equal(new[] { 1.0, 2, 3 }, action.ModifiedKey.AnchorPoints.Select(p => (double)p.Time));
        Assert.Equal(50, ((TypedParameterValue<double>)action.ModifiedKey.AnchorPoints[1].Value).Value);
    }

    [Fact]
    public void RemovingAKeyframeDropsOnlyTheFirstAnchorAtThatTime()
    {
        // The key at 0 has anchors at 1, 2, 2 and 3; removing at 2 drops only the first of the two
        // at 2.
        var actions = new[] { Edit(0, 5, 0, 1, 2, 2, 3) };
        var atStart = actions;

        _paz.ChangeOperatorInterpolationActionsForRemoveKeyframe(MTime.Zero, PanAndZoom(), ref atStart);
        _paz.ChangeOperatorInterpolationActionsForRemoveKeyframe(new MTime(2), PanAndZoom(), ref actions);

        // At time 0, the key's own time, the action is left without a ModifiedKey. Both calls keep
        // the key as it was.
        Assert.Equal(atStart[0].key, actions[0].key);
        Assert.Equal(default(Keyframe), atStart[0].ModifiedKey);
        Assert.Equal(OperatorInterpolationActionType.ModifyAction, actions[0].type);
        Assert.Equal(new[] { 1.0, 2, 3 }, actions[0].ModifiedKey.AnchorPoints.Select(p => (double)p.Time));
    }

    [Fact]
    public void TrimTransportPlaysOnlyWhenTheEditorAllowsAndGivesBothPlayersItsMode()
    {
        // The trim transport is found by name, and its non-public constructor is allowed.
        Type type = typeof(SeamlessTransitionModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimEditorTransportModel");
        var transport = (TransportModel)Activator.CreateInstance(type, true);
        bool allow = false;
        // The OnStartPlayback handler is attached through reflection as a Func<bool>, and play
        // starts only once it returns true.
        type.GetEvent("OnStartPlayback").AddEventHandler(transport, (Func<bool>)(() => allow));
        var left = new EnginePlayer("left", null) { End = new MTime(10) };
        var right = new EnginePlayer("right", null) { End = new MTime(10) };
        transport.SetPlayer(left, true);

        transport.TogglePlayCommand.Execute(null);
        Assert.False(left.IsPlaying);
        allow = true;
        transport.TogglePlayCommand.Execute(null);
        Assert.True(left.IsPlaying);

        // The mode waits for both players; then each gets it.
        transport.PlaybackDisplayMode = PlaybackDisplayMode.Hardware;
        // With one player set, the mode is not passed on.
        Assert.Equal(PlaybackDisplayMode.None, left.Playback_DisplayMode);
        // Once both nested players are set, setting the mode again reaches both.
        type.GetMethod("SetNestedPlayers").Invoke(transport, new object[] { left, right });
        transport.PlaybackDisplayMode = PlaybackDisplayMode.Hardware;
        Assert.Equal(PlaybackDisplayMode.Hardware, left.Playback_DisplayMode);
        Assert.Equal(PlaybackDisplayMode.Hardware, right.Playback_DisplayMode);
    }

    [Fact]
    public void SeamlessThumbsMoveAndSizeOnlyTheirAreaWithinThePreview()
    {
        var model = new SeamlessTransitionModel();

        // A source position of 120, -3 is held to 100, 0. The target size drops from 50 to 45, and
        // its position stays at 50, 50.
        model.SetPosition("Src", 120, -3, true);
        model.SetSize("Dst", -5);
        Assert.Equal(new[] { 100.0, 0, 50 }, new[] { model.SrcX, model.SrcY, model.SrcSize });
        Assert.Equal(new[] { 50.0, 50, 45 }, new[] { model.DstX, model.DstY, model.DstSize });

        // Twenty rounds of 5 would pass both limits. The target stops at 5 and the source at 100.
        for (int i = 0; i < 20; i++)
        {
            model.SetSize("Dst", -5);
            model.SetSize("Src", 5);
        }
        Assert.Equal(5, model.DstSize);
        Assert.Equal(100, model.SrcSize);
    }

    [Fact]
    public void KeyframeModeLaterKeepsTheOwnKeyOfAParameterWithoutKeyframes()
    {
        // Parameter 1 is built with two arguments, unlike the others. After the edit at 2, its
        // action keeps its own value of 30.
        var property = new Prop(new Param(0, 0, 0), new Param(1, 0), new Param(2, 0, 0), new Param(3, 0, 0)) { Duration = new MTime(10) };
        var actions = new[] { Edit(0, 50, 2), Edit(1, 30, 2) };

        _paz.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.Animated, new MTime(2), new PZParameter(), property, TimeInterpolation.Default, new MTime(0.5), ref actions);

        Assert.Equal(30.0, Value(actions[1].key));
    }
}
