using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Xunit;

public class TimelineJoinTests
{
    [Fact]
    public void AViewIdNoClipControlFactoryServesGetsNoControl()
    {
        // R5 publishes the register, R6-R8 register the factories for their view ids.
        foreach (var name in new[] { "ClipControlRegisterRegister", "BasicClipControlRegister", "BasicStorylineClipControlRegister", "BasicNavigatorClipControlRegister" })
        {
            var registration = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents." + name);
            Assert.Equal(ExtenderRegistration.Error.OK, ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init());
        }

        Assert.Null(PublicInterface.Get<IClipControlRegister>().CreateControl("ChapterView"));
    }
}
