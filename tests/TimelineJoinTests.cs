/*
 * Runs the four clip-control registrations in order, expecting OK from each. It then checks that
 * the published register gives no control for ChapterView, a view id that none of their factories
 * serves.
 */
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
        // The first registration publishes the register, the others register the factories for
        // their view ids.
        foreach (var name in new[] { "ClipControlRegisterRegister", "BasicClipControlRegister", "BasicStorylineClipControlRegister", "BasicNavigatorClipControlRegister" })
        {
            // Each type is found by name in the timeline's assembly, and the true argument lets
            // Activator use its constructor whether or not that constructor is public.
            var registration = typeof(TimelineModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents." + name);
            Assert.Equal(ExtenderRegistration.Error.OK, ((ExtenderRegistration)Activator.CreateInstance(registration, true)).Init());
        }

        Assert.Null(PublicInterface.Get<IClipControlRegister>().CreateControl("ChapterView"));
    }
}
