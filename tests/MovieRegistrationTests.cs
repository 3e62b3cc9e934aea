using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor;
using Xunit;

public class MovieRegistrationTests
{
    [Fact]
    public void MovieEditorRegistrationNamesEachServiceItWaitsFor()
    {
        string[] depending, publishing;
        Assert.Equal(ExtenderRegistration.Error.OK, new MovieEditorComponentsRegistration().GetDependencies(out depending, out publishing));
        // The host matches each name on its own: a list joined in one string is never published.
        Assert.Equal(new[] { "ISettings", "IPixieHandler" }, depending);
        Assert.Contains("ITimelineModel", publishing);
    }
}
