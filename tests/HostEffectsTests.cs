/*
 * Checks that the effect editor keeps an engine effect once the host's effect manager is
 * published; the constructor publishes the manager for every test, and Dispose removes it. The
 * effect has a fresh random operator id and no parameters, and it stays both the model's effect
 * and its property bag's property.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class HostEffectsTests : IDisposable
{
    public HostEffectsTests()
    {
        PublicInterface.Publish<IEffectManager>(new EngineEffectManager());
    }

    public void Dispose()
    {
        PublicInterface.Unpublish<IEffectManager>();
    }

    [Fact]
    public void TheEffectEditorLaysOutAnEngineEffectByTheHostsDescription()
    {
        // Without the host's effect manager the editor finds no description and drops the effect.
        ClassTypeImplementingInterface.Publish<IEffectModel>(typeof(EffectModel));
        var model = (EffectModel)ClassTypeImplementingInterface.CreateInstance<IEffectModel>();
        var effect = new EngineEffect(new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()), SourceCategories.Video);
        model.TheEffect = effect;
        Assert.Same(effect, model.TheEffect);
        Assert.Same(effect, model.EffectPropertyBag.Property);
    }
}
