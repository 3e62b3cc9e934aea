// The host's part and no more: it loads the extenders of the component libraries in the order
// of their dependencies, creates a model through the published types, asks ModelViewManager for
// its view and shows it in a window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

static class Program
{
    [STAThread]
    static int Main()
    {
        var app = new Application();
        // The engine the host brings along.
        PublicInterface.Publish<IPlayerController>(new EnginePlayerController());
        // The effect services: editor descriptions and fresh operators, edits of an operator's keyframes, a new clip's defaults.
        EngineEffectManager effectManager = new EngineEffectManager();
        PublicInterface.Publish<IEffectManager>(effectManager);
        PublicInterface.Publish<IOperatorManager>(effectManager);
        PublicInterface.Publish<IOperatorPropertyHelper>(new EngineOperatorPropertyHelper());
        PublicInterface.Publish<IEffectPropertyHelper>(new EngineEffectPropertyHelper());
        // The editors' pan-and-zoom model, created for each preview.
        ClassTypeImplementingInterface.Publish<IPanZoomModel>(typeof(Braveren.NGStudio.EditorComponents.Util.PanZoomModel));
        // The shell's services (stand-ins): settings, the project's and folders' settings panels,
        // the runtime, error handler, desktop, input statistics, media import, the document
        // manager (no document open yet) and the media library's model.
        PublicInterface.Publish<ISettings>(new HostSettings());
        PublicInterface.Publish<IProjectSettingsInspectorControlPanelModel>(new HostProjectSettings());
        PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(new HostFolderSettings());
        PublicInterface.Publish<IRuntime>(new EngineRuntime());
        PublicInterface.Publish<IErrorHandler>(new HostErrorHandler());
        PublicInterface.Publish<IDesktop>(new HostDesktop());
        PublicInterface.Publish<IStatistics>(new HostStatistics());
        // The media import keeps the records it imports as the asset database, published below.
        HostMediaImport mediaImport = new HostMediaImport();
        PublicInterface.Publish<IMediaImportAccess>(mediaImport);
        PublicInterface.Publish<IDocumentManager>(new EngineDocumentManager());
        ClassTypeImplementingInterface.Publish<IMediaLibraryModel>(typeof(HostMediaLibraryModel));
        // The edition's licence checks, which the components ask without checking for null: nothing enabled.
        var features = new Braveren.NGStudio.PixieFeatures();
        PublicInterface.Publish<Braveren.NGStudio.IPixieHandler>(features);
        PublicInterface.Publish<Braveren.NGStudio.IPixieHelper>(features);
        // The pan-and-zoom formatter maths, asked for through both registries.
        ClassTypeImplementingInterface.Publish<ICustomFormatterSupport>(typeof(CustomFormatterSupport));
        PublicInterface.Publish<ICustomFormatterSupport>(new CustomFormatterSupport());
        // The editor manager, which the movie editor's registration registers its editor-model
        // factories with.
        PublicInterface.Publish<IEditorModelManager>(new EditorModelManager());
        // The editors' bottom bar and the host's view of it.
        ClassTypeImplementingInterface.Publish<IEditorBottomBarModel>(typeof(EditorBottomBarModel));
        ModelViewManager.RegisterView(new EditorBottomBarViewFactory());
        // The movie editor tab's library pane and the host's view of it.
        ClassTypeImplementingInterface.Publish<IRichLibraryModel>(typeof(RichLibraryModel));
        ModelViewManager.RegisterView(new RichLibraryViewFactory());
        // The host's skin (its stand-in), merged into the application's resources before the registrations start.
        app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/AfWPFTools;component/Skin.xaml") });
        // The engine's commands, the command sequences they run through, and the speed keyframes
        // of time remapping.
        PublicInterface.Publish<ICommandRegistry>(new EngineCommandRegistry());
        PublicInterface.Publish<ICommandSequenceManager>(new EngineCommandSequenceManager());
        ClassTypeImplementingInterface.Publish<ISpeedKeyframe>(typeof(EngineSpeedKeyframe));
        // The asset database (the stand-in holds what the media import imported) and the narration recorder.
        PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbQuery>(mediaImport);
        PublicInterface.Publish<IVoiceRecorder>(new VoiceRecorder());
        // The application's audio settings, which name the recording input the narration records from.
        PublicInterface.Publish<IAudioVideoInspectorControlPanelModel>(new HostAudioVideoSettings());
        // The asset types the timeline's inserts and the TFP editor tell apart.
        PublicInterface.Publish<IAssetTypeRegistry>(new AssetTypeRegistry());

        var libraries = new[] { "X_ClipEditorComponents", "X_MovieEditorComponents" }.Select(Assembly.Load);
        var extenders = libraries.SelectMany(a => a.GetTypes())
            .Where(t => typeof(ExtenderRegistration).IsAssignableFrom(t) && !t.IsAbstract)
            .Select(t => (ExtenderRegistration)Activator.CreateInstance(t, true)).ToList();
        List<ExtenderRegistration> started = Start(extenders);

        var model = ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
        IView view = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Novice, "TransportControls"));
        var window = new Window { Title = "Editor components", Width = 640, Height = 120, Content = view == null ? null : view.UIElement };
        int exitCode = app.Run(window);

        if (view != null)
            view.Shutdown();
        for (int i = started.Count - 1; i >= 0; i--)
            started[i].ShutDown();
        return exitCode;
    }

    /// <summary>
    /// Inits each extender once all it depends on is published, by another extender or by the
    /// host (a name that no extender publishes is the host's own), then PostInits them in that order.
    /// </summary>
    static List<ExtenderRegistration> Start(List<ExtenderRegistration> extenders)
    {
        var depending = new Dictionary<ExtenderRegistration, string[]>();
        var publishing = new Dictionary<ExtenderRegistration, string[]>();
        foreach (var extender in extenders)
        {
            string[] d, p;
            extender.GetDependencies(out d, out p);
            depending[extender] = d ?? new string[0];
            publishing[extender] = p ?? new string[0];
        }
        var fromExtenders = new HashSet<string>(publishing.Values.SelectMany(p => p));
        var available = new HashSet<string>(depending.Values.SelectMany(d => d).Where(d => !fromExtenders.Contains(d)));
        var order = new List<ExtenderRegistration>();
        var waiting = new List<ExtenderRegistration>(extenders);
        ExtenderRegistration next;
        while ((next = waiting.FirstOrDefault(e => depending[e].All(available.Contains))) != null)
        {
            waiting.Remove(next);
            if (next.Init() != ExtenderRegistration.Error.OK)
                continue;
            order.Add(next);
            available.UnionWith(publishing[next]);
        }
        foreach (var extender in waiting)
            Console.Error.WriteLine(extender.GetType().Name + " waits for what nobody publishes.");
        foreach (var extender in order)
            extender.PostInit();
        return order;
    }
}
