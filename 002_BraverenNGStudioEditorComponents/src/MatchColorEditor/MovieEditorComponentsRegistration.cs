/*
 * Registers the movie editor components with the host framework. GetDependencies reports the
 * services this extender needs and the ones it provides. Init publishes a PAZHelper instance,
 * merges XAML resource dictionaries into the application resources, loads keyed command lists from
 * XAML and registers them, registers the "MovieEditor" command context, maps API interfaces to
 * implementing model types, and registers view factories with ModelViewManager. Editor model
 * factories are registered only when an IEditorModelManager is available; PostInit does nothing.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
	public class MovieEditorComponentsRegistration : ExtenderRegistration
	{
		/// <summary>
		/// Services this extender depends on, handed out by GetDependencies.
		/// </summary>
		static private string[] dependon = new string[] { "ISettings", "IPixieHandler" };
		/// <summary>
		/// Services this extender provides; IPAZHelper is published as an instance in Init, the
		/// model interfaces as implementing types.
		/// </summary>
		static private string[] publish = new string[] { "ITimelineModel", "INavigatorModel", "IStorylineModel", "IStorylineNavigationModel", "ITrimEditorModel", "IPAZHelper" };

		override public Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return Error.OK;
		}

		override public Error Init()
		{
			// The helper is published as a live instance, unlike the models below, which are
			// published only as types.
			PublicInterface.Publish<IPAZHelper>(new PAZHelper());

			// Merged into Application.Current.Resources so its styles and templates are visible
			// application-wide; this requires a running WPF Application when Init is called.
			ResourceDictionary rd = new ResourceDictionary();
			rd.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;Component/Resources.xaml", UriKind.Absolute);
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(rd);

			// Each command dictionary is loaded only to extract one keyed ViewCommandList and is
			// not merged into the application resources; a missing key or wrong type gives null
			// from the as cast, and that null is what gets registered.
			ResourceDictionary command = new ResourceDictionary();
			command.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineCommands.xaml", UriKind.Absolute);
			CommandRegistry.RegisterCommandList(command["TimelineViewCommands"] as ViewCommandList);
			command = new ResourceDictionary();
			command.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineControls/TimelineControl/TimelineEditCommands.xaml", UriKind.Absolute);
			CommandRegistry.RegisterCommandList(command["TimelineEditViewCommands"] as ViewCommandList);
			command = new ResourceDictionary();
			command.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/ToolControls/SurroundPanel/SurroundPanelCommands.xaml", UriKind.Absolute);
			CommandRegistry.RegisterCommandList(command["SurroundPanelViewCommands"] as ViewCommandList);
			command = new ResourceDictionary();
			command.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineMediaEditor/TimelineMediaEditorCommands.xaml", UriKind.Absolute);
			CommandRegistry.RegisterCommandList(command["TimelineEditorCommands"] as ViewCommandList);

			// Unlike the command dictionaries, the timeline media editor and mask editor
			// dictionaries are merged so their resources stay reachable.
			ResourceDictionary timelineMediaEditor = new ResourceDictionary();
			timelineMediaEditor.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;Component/TimelineMediaEditor/TimelineEditorResource.xaml", UriKind.Absolute);
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(timelineMediaEditor);

			ResourceDictionary maskEditor = new ResourceDictionary();
			maskEditor.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;Component/MaskEditor/MaskEditorResource.xaml", UriKind.Absolute);
			System.Windows.Application.Current.Resources.MergedDictionaries.Add(maskEditor);

			// Registers the command context name under which the registered command lists can be
			// grouped.
			CommandRegistry.RegisterContext("MovieEditor");

			// Maps each interface to its concrete class so models can be created by interface
			// later; no model instances are created here.
			ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(TimelineModel));
			ClassTypeImplementingInterface.Publish<INavigatorModel>(typeof(NavigatorModel));
			ClassTypeImplementingInterface.Publish<IStorylineModel>(typeof(StorylineModel));
			ClassTypeImplementingInterface.Publish<IStorylineNavigationModel>(typeof(StorylineNavigationModel));

			ClassTypeImplementingInterface.Publish<ITrimEditorModel>(typeof(TrimEditorModel));
			ClassTypeImplementingInterface.Publish<Api.MovieEditor.IChapterMarkerModel>(typeof(ChapterMarkerModel));
			ClassTypeImplementingInterface.Publish<ITFPEditorModel>(typeof(TFPEditorModel));
			// The previews the host creates by their interfaces and shows through GenericPreviewFactory's
			// hints ("SourcePreview", "FishEyeEditView"). The pan-and-zoom and panorama previews take
			// their player, so the host creates those itself.
			ClassTypeImplementingInterface.Publish<IGenericPreviewModel>(typeof(GenericPreviewModel));
			ClassTypeImplementingInterface.Publish<Api.MovieEditor.IVideo360Model>(typeof(FishEyeEditModel));

			// Each factory supplies Create and GetRanking; NavigatorScrollerViewFactory, for
			// example, ranks High only for a TimelineModel with the hint config
			// "NavigatorScrollerView".
			ModelViewManager.RegisterView(new GenericPreviewFactory());
			ModelViewManager.RegisterView(new TimelineViewFactory());
			ModelViewManager.RegisterView(new TimelineToolBarViewFactory());
			ModelViewManager.RegisterView(new NavigatorViewFactory());
			ModelViewManager.RegisterView(new NavigatorScrollerViewFactory());
			ModelViewManager.RegisterView(new NavigatorTimeRangeViewFactory());
			ModelViewManager.RegisterView(new ScrubberViewFactory());
			ModelViewManager.RegisterView(new ClipContextMenuViewFactory());
			ModelViewManager.RegisterView(new TrimEditorViewFactory());
			ModelViewManager.RegisterView(new StorylineViewFactory());
			ModelViewManager.RegisterView(new StorylineConnectorViewFactory());
			ModelViewManager.RegisterView(new MovieEditorFloatingPanelsViewFactory());
			ModelViewManager.RegisterView(new MovieEditorTabViewFactory());
			ModelViewManager.RegisterView(new TimelineMediaEditorViewFactory());
			ModelViewManager.RegisterView(new ChapterMarkerViewFactory());
			ModelViewManager.RegisterView(new TFPEditorViewFactory());
			ModelViewManager.RegisterView(new MaskEditorViewFactory());
			// The surround panel model type and its view factory are registered together.
			ClassTypeImplementingInterface.Publish<ISurroundPanelModel>(typeof(SurroundPanelModel));
			ModelViewManager.RegisterView(new SurroundPanelViewFactory());
            ClassTypeImplementingInterface.Publish<IMorphingTransitionEditorModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor.MorphingTransitionEditorModel));
			// IEditorModelManager is not listed in the dependencies, so it may be absent; then
			// both editor model factories are skipped, while their view factories below are still
			// registered.
			IEditorModelManager modelManager = PublicInterface.Get<IEditorModelManager>();
			if (modelManager != null)
			{
				modelManager.RegisterEditorModel(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor.MorphingTransitionEditorModelFactory());
				modelManager.RegisterEditorModel(new MatchColorEditorModelFactory());
			}

			ModelViewManager.RegisterView(new TimelineMediaEditor.MorphingTransitionEditorViewFactory());
			ModelViewManager.RegisterView(new MatchColorEditorViewFactory());

			// Error.OK is returned whatever the calls above did, unless one of them throws.
			return Error.OK;
		}

		/// <summary>
		/// Nothing is deferred to the post-initialisation phase.
		/// </summary>
		override public Error PostInit()
		{
			return Error.OK;
		}
	}
}
