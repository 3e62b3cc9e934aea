/*
 * Checks that every ViewCommand path in the timeline's XAML command lists names a TimelineModel
 * property holding an ICommand. The paths are read from the files as plain XML, and each is looked
 * up by reflection on a timeline built through ClassTypeImplementingInterface. Before that the
 * registry and the feature object are published. Dispose unpublishes the feature interfaces after
 * each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.PinnacleServices;
using Xunit;

public class TimelineCommandListTests : IDisposable
{
    readonly PixieFeatures _features = new PixieFeatures();

    public void Dispose()
    {
        PublicInterface.Unpublish<IPixieHelper>();
        PublicInterface.Unpublish<IPixieHandler>();
    }

    /// <summary>
    /// The paths of a command list the movie editor's registration registers, read as XML text:
    /// a ResourceDictionary does not load under Mono.
    /// </summary>
    static string[] Paths(string file, [CallerFilePath] string here = "")
    {
        // CallerFilePath fills here with this source file's path when the test is compiled, so the
        // XAML is found relative to the test source and not the working directory.
        string path = Path.Combine(Path.GetDirectoryName(here), "..", "002_BraverenNGStudioEditorComponents", file);
        return XDocument.Load(path).Descendants().Where(e => e.Name.LocalName == "ViewCommand")
            .Select(e => (string)e.Attribute("Path")).ToArray();
    }

    [Theory]
    [InlineData("TimelineView/TimelineCommands.xaml")]
    [InlineData("TimelineView/TimelineControls/TimelineControl/TimelineEditCommands.xaml")]
    public void EachPathOfATimelineCommandListGivesTheHostACommandOfTheTimeline(string file)
    {
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<IPixieHelper>(_features);
        PublicInterface.Publish<IPixieHandler>(_features);
        ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
        var timeline = (TimelineModel)ClassTypeImplementingInterface.CreateInstance<ITimelineModel>(null, null, null);

        foreach (string path in Paths(file))
        {
            var property = typeof(TimelineModel).GetProperty(path);
            // The path is passed as the message, so a failing assertion names the property that is
            // missing or holds no command.
            Assert.True(property != null && property.GetValue(timeline) is ICommand, path);
        }
    }
}
