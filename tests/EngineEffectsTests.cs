/*
 * Lays out a clip's effect and fade in their editor models and checks that edits made through the
 * models reach the engine's operator properties. The constructor publishes the command registry
 * and the effect and operator managers, then builds a sequence with one track holding _clip;
 * Dispose removes the services. Each test attaches its operator to _clip, creates the model
 * through the published class type and sets its command sequence before the effect or transition.
 * It then reads values back at time 0 with ValueOf.
 */
using System;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class EngineEffectsTests : IDisposable
{
    /// <summary>
    /// Random for each run but shared by every test of the class.
    /// </summary>
    static readonly OperatorId Blur = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    readonly EngineClip _clip = new EngineClip(0, 4);

    public EngineEffectsTests()
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IEffectManager>(new EngineEffectManager());
        PublicInterface.Publish<IOperatorManager>(new EngineEffectManager());
        var track = new EngineTrack();
        track.Clips.Add(_clip);
        _sequence.Tracks.Add(track);
        new EngineDocument(_sequence);
    }

    public void Dispose()
    {
        PublicInterface.Unpublish<ICommandRegistry>();
        PublicInterface.Unpublish<IEffectManager>();
        PublicInterface.Unpublish<IOperatorManager>();
    }

    static double ValueOf(IOperatorProperty property, int parameterId, double time)
    {
        // Reads the parameter's interpolated value at the given time; the cast expects a double
        // parameter and throws for any other kind.
        return ((TypedParameterValue<double>)property.GetParameter(parameterId).InterpolatedValue(time)).Value;
    }

    [Fact]
    public void AnEffectOfAClipIsLaidOutByItsDescriptionAndItsEditsPresetAndKeyframeSwitchAreKept()
    {
        _clip.Effects.Add(EngineEffectManager.NewEffect(Blur, SourceCategories.Video));
        ClassTypeImplementingInterface.Publish<IEffectModel>(typeof(EffectModel));
        var model = (EffectModel)ClassTypeImplementingInterface.CreateInstance<IEffectModel>();
        model.CommandSequence = _commands;
        model.AllowKeyframes = EffectModelKeyframeMode.Enabled;
        model.TheEffect = _clip.Effects[0];
        model.Initialize(new MVCInfo());

        // The operator's one amount, over its range, with the operator's default preset.
        var amount = (ValuePropertyDouble)model.TheBag.ValuePropertyList.Single();
        Assert.Equal(new[] { 50.0, 0, 100 }, new[] { amount.Value, amount.MinRange, amount.MaxRange });
        Assert.Equal(new[] { "Default" }, model.EffectPropertyBag.Presets.Select(p => p.PresetName));

        // Editing the bag writes through to parameter 1 of the effect's property; choosing the
        // preset by name puts 50 back.
        amount.Value = 80;
        Assert.Equal(80.0, ValueOf(model.TheEffectProperty, 1, 0));
        model.CurrentPreset = "Default";
        Assert.Equal(50.0, ValueOf(model.TheEffectProperty, 1, 0));
        // Switching keyframes on reaches that same parameter 1 of the property.
        model.KeyframesEnabled = true;
        Assert.True(model.TheEffectProperty.GetParameter(1).KeyframesEnabled);
    }

    [Fact]
    public void AFadesEditorReplacesTheFadesPropertyAndReadsItBack()
    {
        _clip.FadeIn = new EngineTransition(1) { RecordGuid = Guid.NewGuid() };
        ClassTypeImplementingInterface.Publish<ITransitionModel>(typeof(TransitionModel));
        var model = (TransitionModel)ClassTypeImplementingInterface.CreateInstance<ITransitionModel>();
        model.CommandSequence = _commands;
        model.TheTransition = _clip.FadeIn;
        Assert.Equal(50.0, ValueOf(model.TheTransitionProperty, 1, 0));

        // ModifyOperator builds a property whose parameter 1 is set to 20 at time 0. Assigning it
        // replaces the model's property, which then reads 20.
        var edited = new EngineOperatorPropertyHelper().ModifyOperator(model.TheTransitionProperty, new[]
        {
            new OperatorInterpolationAction { type = OperatorInterpolationActionType.Set, ParameterID = 1, key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, 20), MTime.Zero)) }
        }, MTime.Zero);
        model.TheTransitionProperty = edited;
        Assert.Equal(20.0, ValueOf(model.TheTransitionProperty, 1, 0));
    }
}
