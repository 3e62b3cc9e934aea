using Braveren.PinnacleServices;
using Braveren.AFFExtend;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.EssentialCore.Types;
using Braveren.EssentialCore.Service;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using DL = Braveren.NGStudio.EditorComponents.MovieEditorComponents.DL;
using RD = Braveren.NGStudio.EditorComponents.MovieEditorComponents.RD;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Registers voice-over support. It declares a dependency on ITimelineModel and publishes
    /// IVoiceOverModel. Init maps that interface to the VoiceOverModel class and registers a
    /// VoiceOverViewFactory with the model-view manager. Both overrides return Error.OK without
    /// checks.
    /// </summary>
    class VoiceOverRegistration : ExtenderRegistration
    {
        /// <summary>
        /// GetDependencies hands out these same static array instances on every call, so any change
        /// a caller makes to them is seen by later callers.
        /// </summary>
        static string[] dependon = new string[] {"ITimelineModel"};
        static string[] publish = new string[] {"IVoiceOverModel"};

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        public override Error Init()
        {
            ClassTypeImplementingInterface.Publish<IVoiceOverModel>(typeof(VoiceOverModel));
            Braveren.AppFramework.WPF.ModelViewManager.RegisterView(new VoiceOverViewFactory());
            return Error.OK;
        }
    }
}
