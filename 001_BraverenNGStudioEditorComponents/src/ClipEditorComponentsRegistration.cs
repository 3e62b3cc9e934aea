/*
 * Registers the clip editor components with the application framework as one extender.
 * GetDependencies only hands back two static arrays of service names. Init does all the
 * registration work: it merges a shared XAML resource dictionary into the application resources,
 * registers view factories with their command lists loaded from XAML, and publishes concrete model
 * and image operator types against their interfaces. ShutDown clears the static dictionary held by
 * ImageOperatorManager.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Runtime.Remoting.Messaging;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Subclass of ExtenderRegistration that overrides its dependency, init and shutdown hooks.
    /// </summary>
    class ClipEditorComponentsRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Service names this extender needs. GetDependencies hands out this same array instance,
        /// so a caller that writes into it changes it for every later call.
        /// </summary>
        static string[] dependon = { "IEffectManager"};
        /// <summary>
        /// Names announced as provided by this extender. Like dependon, this array is returned by
        /// reference.
        /// </summary>
        static string[] publish =  { 
            "ClipEditorComponents", "ITransport", "IBasePlayerModel", "IPreviewMediaPlayerModel",
            "IImageOperator", "IImageOperatorManager", "IEffectEditorController",};                  

        /// <summary>
        /// Does no work beyond assigning the two out arrays, so it returns Error.OK in every case.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        /// <summary>
        /// Merging the shared dictionary into Application.Current.Resources first makes its keys
        /// resolvable application-wide for anything created afterwards. Each later section follows
        /// the same pattern of model type, then view factory, then command list.
        /// </summary>
        public override Error Init()
        {
            //shared resources
            ResourceDictionary SharedResources = new ResourceDictionary();
            // This is a WPF pack URI naming Resources.xaml inside the X_ClipEditorComponents
            // assembly. The dictionary loads when Source is set, so a missing resource fails on
            // this line.
            SharedResources.Source = new Uri(@"pack://application:,,,/X_ClipEditorComponents;component/Resources.xaml", UriKind.Absolute);
            // Requires a running WPF Application. Application.Current is null otherwise, and this
            // line would throw.
            Application.Current.Resources.MergedDictionaries.Add(SharedResources);

            //Image Display Controller
            ModelViewManager.RegisterView(new ImagePresenterViewFactory());
            ResourceDictionary SenderMenuResources = new ResourceDictionary();
            // The ImagePresenterCommands entry of this dictionary must be a ViewCommandList,
            // because the cast below raises InvalidCastException for any other object type.
            SenderMenuResources.Source = new Uri(@"pack://application:,,,/X_ClipEditorComponents;component/Image/ImagePresenterCommands.xaml", UriKind.Absolute);
            // v--- Publish/Register commands via batch
            // v--- Pass a CommandList Resource for the batch containing all the Commands
            CommandRegistry.RegisterCommandList((ViewCommandList)SenderMenuResources["ImagePresenterCommands"]);

            //Base Player
            //v--- register our model implementation here
            ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
            //v--- register our view factory
            ModelViewManager.RegisterView(new BasePlayerViewFactory());
            //v--- register Command
            ResourceDictionary PlayerViewResources = new ResourceDictionary();
            PlayerViewResources.Source = new Uri(@"pack://application:,,,/X_ClipEditorComponents;component/AV/BasePlayer/BasePlayerViewCommands.xaml", UriKind.Absolute);
            // The same key-and-cast rule applies here: BasePlayerViewCommands must hold a
            // ViewCommandList.
            CommandRegistry.RegisterCommandList((ViewCommandList)PlayerViewResources["BasePlayerViewCommands"]);

            //Transport
            //v--- register our model implementation here
            ClassTypeImplementingInterface.Publish<ITransportModel>(typeof(TransportModel));
            //v--- register our view factory
            ModelViewManager.RegisterView(new TransportViewFactory());
            //v--- register Commands
            SenderMenuResources = new ResourceDictionary();
            // SenderMenuResources is reused with a fresh dictionary, so the image presenter
            // dictionary is no longer referenced here once its command list has been registered.
            SenderMenuResources.Source = new Uri(@"pack://application:,,,/X_ClipEditorComponents;component/AV/Transport/Transport.xaml", UriKind.Absolute);
            // v--- Publish/Register commands via batch
            // v--- Pass a CommandList Resource for the batch containing all the Commands
            CommandRegistry.RegisterCommandList((ViewCommandList)SenderMenuResources["TransportViewCommands"]);

            // Image Operators
            // publish manager (handles all image operators)
            ClassTypeImplementingInterface.Publish<IImageOperatorManager>(typeof(ImageOperatorManager));

            // publish all operators
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageFlipX));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageFlipY));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageRotate));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageCrop));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageStraighten));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageRedEye));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageBlackAndWhite));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageSepia));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageDreamGlow));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageSharpness));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageBlur));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageBorder));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(ImageCorrection));
            ClassTypeImplementingInterface.Publish<IImageOperator>(typeof(LensCorrection));

            //Effect Editor 
            ClassTypeImplementingInterface.Publish<IEffectPropertyModel>(typeof(EffectPropertyModel));
            ClassTypeImplementingInterface.Publish<IEffectModel>(typeof(EffectModel));

            //Transition Editor 
            ClassTypeImplementingInterface.Publish<ITransitionModel>(typeof(TransitionModel));

            // Init reports success unconditionally. Failures surface only as exceptions from the
            // loading, casting and registration calls above.
            return Error.OK;
        }

        public override Error ShutDown()
        {
            // Empties the static dictionary kept by ImageOperatorManager, the type published for
            // IImageOperatorManager in Init, so its contents do not persist past shutdown.
            ImageOperatorManager.ClearDictionary();

            return Error.OK;
        }
    }
}
