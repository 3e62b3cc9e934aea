using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Xunit;

public class FormatterEditTests
{
    static double Value(IOperatorProperty property, int id, double time)
    {
        return ((TypedParameterValue<double>)property.GetParameter(id).InterpolatedValue(new MTime(time))).Value;
    }

    /// <summary>
    /// TimelineMediaEditorModel does not load under Mono (its oldBmpResult field is a
    /// PresentationCore type), so the test takes its steps for a value edit in keyframe mode: the
    /// animated format goes to the clip by the formatter property command, the edit of x at 0.5 s
    /// goes through the pan-and-zoom helper, and the actions by the formatter interpolation
    /// command, as the model builds both; the track's formatter reads the new x back there, and
    /// the pan's end at the clip's end, where the model's length put it.
    /// </summary>
    [Fact]
    public void AViewFinderMovedInKeyframeModeReadsBackAsTheClipsFormatter()
    {
        var registry = new EngineCommandRegistry();
        var commands = new EngineCommandSequence();
        var sequence = new EngineSequence(new VideoFormat(0.25));
        var track = new EngineTrack();
        track.Clips.Add(new EngineClip(0, 4));
        sequence.Tracks.Add(track);
        var support = new CustomFormatterSupport();
        support.Init(720, 576, 1, 720, 576, FormatterScalerModes.Fit);
        IOperatorProperty animated = support.SetStartEndFrame(new EngineEffectPropertyHelper().GetDefaultFormat(), new Rect(0, 0, 1, 1), new Rect(0, 0.25, 0.5, 0.5), 0, 0, TimeInterpolation.Linear);
        animated.Duration = new MTime(4);
        var set = registry.CreateCommand<IFormatterPropertySetCommand>();
        set.SetEditMode(SequenceEditMode.SingleFrame);
        set.SetSequence(sequence.ObjectId);
        set.SetNewProp(animated);
        commands.Execute(set);
        IOperatorProperty formatter = track.GetFormatterCustomProperty(0);
        ID id = track.GetFormatterEffectID(0);

        var actions = new[] { new OperatorInterpolationAction { type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables, ParameterID = 1,
            key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, 30), new MTime(0.5))) } };
        IPAZHelper helper = new PAZHelper();
        helper.CheckOperatorInterpolationActionsForSmooth(actions, TimeInterpolation.Linear);
        helper.ChangeOperatorInterpolationActionsForKeyframsMode(PanAndZoomEditMode.Animated, new MTime(0.5), new PZParameter(), formatter, TimeInterpolation.Linear, new MTime(0.25), ref actions);
        var edit = registry.CreateCommand<IFormatterInterpolationCommand>();
        edit.SetEditMode(SequenceEditMode.FORMATTER_INTERPOLATION_EDIT);
        edit.SetSequence(sequence.ObjectId);
        edit.SetActions(actions);
        commands.Execute(edit);

        Assert.Equal(OperatorInterpolationActionType.ModifyAction, actions.Single().type);
        Assert.Equal(new[] { Value(animated, 1, 0), 30, 30, Value(animated, 1, 4) }, new[] { 0, 0.5, 1, 4 }.Select(t => Value(track.GetFormatterCustomProperty(0), 1, t)));
        Assert.Equal(id, track.GetFormatterEffectID(0));
    }

    /// <summary>The morphing editor's points, written by its helper, read back one key per point from the transition.</summary>
    [Fact]
    public void MorphingPointsAreKeptOneKeyEach()
    {
        var fade = new EngineTransition(new MTime(1)) { Operator = BraverenStudio.MorphingTransitionEffectGUID };
        var sequence = new EngineSequence(new VideoFormat(0.04));
        sequence.Tracks.Add(new EngineTrack());
        sequence.Tracks[0].Clips.Add(new EngineClip(0, 4) { FadeIn = fade });
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        var get = typeof(CurTabType).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor.MorphingTransitionHelper", true).GetMethod("GetAdjustPointListCmd");

        new EngineCommandSequence().Execute((System.Windows.Input.ICommand)get.Invoke(null, new object[] { new List<Point> { new Point(0, 0.1), new Point(0.5, 0.2), new Point(1, 0.3) }, fade, 1, 2, new MTime(0.04) }));

        Assert.Equal(new[] { 0.1, 0.2, 0.3 }, fade.Property.GetParameter(2).Keyframes.Select(k => ((TypedParameterValue<double>)k.key.Value).Value));
    }
}
