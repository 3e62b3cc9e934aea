/*
 * Checks that SeamlessTransitionModel reads its areas from a transition's video property and turns
 * a drag into a command for that transition. The fade gives the model a property with a source X
 * of 20 and a destination size of 30, and the source Y and size, which the property lacks, come
 * back as 50. Two SetPosition calls on the destination area, one with true and one with false,
 * lead to exactly one previewed and one executed command. The executed command names the fade and
 * sets the destination X and Y, with X at the last position, 15.
 */
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Xunit;

public class SeamlessPublishTests
{
    /// <summary>A fade of the engine stand-in whose video property is the seamless operator's.</summary>
    class SeamlessFade : EngineTransition, ITransition
    {
        public readonly EngineEffect Property = new EngineEffect(OperatorId.Empty, SourceCategories.Video);

        public SeamlessFade() : base(2) { }

        /// <summary>
        /// The class lists ITransition again, so calls made through that interface map to this new
        /// method rather than the base class's.
        /// </summary>
        public new IOperatorProperty GetProperty(SourceCategories category) { return Property; }
    }

    /// <summary>
    /// Builds a double parameter whose single keyframe sits at time zero with the given value.
    /// </summary>
    static EngineParameter Parameter(int id, double value)
    {
        return new EngineParameter(id, ParameterType.eParmType_Double,
            new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), MTime.Zero)));
    }

    [Fact]
    public void SeamlessAreasComeFromTheTransitionAndADragIsSentToIt()
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        var fade = new SeamlessFade();
        fade.Property.Parameters.Add(Parameter(SeamlessTransitionModel.SrcXParameterID, 20));
        fade.Property.Parameters.Add(Parameter(SeamlessTransitionModel.DstSizeParameterID, 30));
        var commands = new EngineCommandSequence();
        var model = new SeamlessTransitionModel();

        model.Edit(fade, commands, 2);
        Assert.Equal(new[] { 20.0, 50, 50 }, new[] { model.SrcX, model.SrcY, model.SrcSize });
        Assert.Equal(30, model.DstSize);

        model.SetPosition("Dst", 10, 40, true);
        model.SetPosition("Dst", 15, 40, false);

        Assert.Single(commands.Previewed);
        RecordedCommand sent = RecordedCommand.Of(commands.Executed.Single());
        Assert.Equal(fade.ObjectId, sent.Get<ID>("EffectId"));
        var actions = (OperatorInterpolationAction[])sent.CallsOf("SetActions").Single()[0];
        Assert.Equal(new[] { SeamlessTransitionModel.DstXParameterID, SeamlessTransitionModel.DstYParameterID }, actions.Select(a => a.ParameterID));
        Assert.Equal(15, ((TypedParameterValue<double>)actions[0].key.key.Value).Value);
        PublicInterface.Unpublish<ICommandRegistry>();
    }
}
