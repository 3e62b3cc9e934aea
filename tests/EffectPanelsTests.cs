/*
 * Checks that an effect editor raises a TheBag change each time its effect is replaced, with the
 * new bag sized by that effect's parameters. The constructor publishes the effect manager the
 * editor relies on, and Dispose removes it; xUnit runs both around every test.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class EffectPanelsTests : IDisposable
{
    public EffectPanelsTests()
    {
        PublicInterface.Publish<IEffectManager>(new EngineEffectManager());
    }

    public void Dispose()
    {
        PublicInterface.Unpublish<IEffectManager>();
    }

    /// <summary>
    /// Builds an effect with a fresh random operator id and one boolean parameter per id given, so
    /// Effect(1, 2) yields a two-parameter effect.
    /// </summary>
    static EngineEffect Effect(params int[] parameterIds)
    {
        var effect = new EngineEffect(new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()), SourceCategories.Video);
        foreach (int id in parameterIds)
            effect.Parameters.Add(new EngineParameter(id, ParameterType.eParmType_Bool));
        return effect;
    }

    /// <summary>
    /// A settings panel shows its editor's TheBag: each effect the editor lays out tells it of the
    /// new bag, which holds that effect's parameters.
    /// </summary>
    [Fact]
    public void TheSettingsPanelIsToldOfTheBagOfEachEffectLaidOut()
    {
        ClassTypeImplementingInterface.Publish<IEffectModel>(typeof(EffectModel));
        var model = (EffectModel)ClassTypeImplementingInterface.CreateInstance<IEffectModel>();
        var shown = new List<int>();
        // Records the bag's size at each TheBag notification and ignores other property names, so
        // the list shows one entry per effect laid out.
        model.PropertyChanged += (s, e) => { if (e.PropertyName == "TheBag") shown.Add(model.TheBag.Count); };

        model.TheEffect = Effect(1);
        model.TheEffect = Effect(1, 2);

        Assert.Equal(new[] { 1, 2 }, shown);
    }
}
