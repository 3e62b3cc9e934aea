using System;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Xunit;

/// <summary>
/// A shape drawn in the mask editor is sent into the group chosen. MaskEditorModel itself cannot
/// load under Mono (it holds WPF Visibility fields), nor can the drawing tools, so the test drives
/// its effect editor (an EffectModel) as MaskEditorModel.RefreshCurMaskClip joins it and sends
/// the commands that AddArea and the drawing tools' AsynGraphToEffect send.
/// </summary>
public class MaskShapeSentTests : IDisposable
{
    readonly EngineCommandSequence _commands = new EngineCommandSequence();
    readonly EngineSequence _sequence = new EngineSequence(new VideoFormat(0.04));
    readonly IOperatorPropertyHelper _helper = new EngineOperatorPropertyHelper();
    TimelineModel _timeline;

    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
        PublicInterface.Unpublish<IEffectManager>();
    }

    /// <summary>The action that sets an operator's list of nested operators, one key at time zero.</summary>
    static OperatorInterpolationAction SetList(int parameterId, params IOperatorProperty[] operators)
    {
        return new OperatorInterpolationAction { type = OperatorInterpolationActionType.Set, ParameterID = parameterId,
            key = new Keyframe(new ParameterPoint(new TypedParameterValue<IOperatorProperty[]>(ParameterType.eParmType_OperatorBagList, operators), 0)) };
    }

    /// <summary>The mask editor's effect command: the mask effect's groups set to those given.</summary>
    void SendGroups(IEffect effect, params IOperatorProperty[] groups)
    {
        var command = PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectInterpolationCommand>();
        command.EffectId = effect.ObjectId;
        command.SetActions(new[] { SetList(OperatorIDs.MaskParameterID_Shapes, groups) });
        _timeline.CommandSequence.Execute(command);
    }

    static IOperatorProperty[] List(IOperatorProperty property, int parameterId)
    {
        return ((TypedParameterValue<IOperatorProperty[]>)property.GetParameter(parameterId).InterpolatedValue(0)).Value;
    }

    [Fact]
    public void ARectangleDrawnAfterCreatingAGroupGoesIntoTheGroupCreatedLast()
    {
        _timeline = TimelineFixture.Create(_sequence, _commands, new PixieFeatures(), new[] { new double[0] });
        PublicInterface.Publish<IEffectManager>(new EngineEffectManager());
        var clip = new EngineMaskClip(0, 4, MaskType.Shape);
        _sequence.Tracks[0].Clips.Add(clip);
        IEffect effect = clip.GetSourceEffect();
        var editor = new EffectModel { CommandSequence = _timeline.CommandSequence, Duration = new MTime(4), TheEffect = effect };
        Assert.Same(effect, editor.TheEffect);
        Assert.Equal(-1, editor.GetSubPropSelectIndex(OperatorIDs.MaskParameterID_Shapes));

        // "Create shape" twice: each AddArea appends a fresh group; the editor refreshes its effect after each.
        IOperatorProperty first = _helper.GetOperatorByID(OperatorIDs.MaskShapeGroupOperatorID);
        SendGroups(effect, first);
        editor.TheEffect = effect;
        SendGroups(effect, first, _helper.GetOperatorByID(OperatorIDs.MaskShapeGroupOperatorID));
        editor.TheEffect = effect;
        int selected = editor.GetSubPropSelectIndex(OperatorIDs.MaskParameterID_Shapes);
        Assert.Equal(1, selected);

        // The rectangle, become a polygon, is set into the selected group (GetCurAreaProperty, then GetModifySelectAreaAction).
        IOperatorProperty polygon = _helper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon);
        IOperatorProperty[] areas = List(effect.GetProperty(effect.Categories), OperatorIDs.MaskParameterID_Shapes);
        areas[selected] = _helper.ModifyOperator(areas[selected], new[] { SetList(OperatorIDs.MaskShapeGroupID_Shapes, polygon) }, 0);
        SendGroups(effect, areas);

        areas = List(effect.GetProperty(effect.Categories), OperatorIDs.MaskParameterID_Shapes);
        Assert.Equal(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon, List(areas[1], OperatorIDs.MaskShapeGroupID_Shapes).Single().ID);
        Assert.Null(areas[0].GetParameter(OperatorIDs.MaskShapeGroupID_Shapes));
    }
}
