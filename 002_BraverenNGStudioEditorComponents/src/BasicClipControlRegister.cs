/*
 * Plugs clip controls into the editor: Init looks up the shared IClipControlRegister and adds two
 * factories to it. BasicClipControlFactory claims only the TimelineView, where it ranks High,
 * builds a BasicClipControl and recognizes the controls it built.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class BasicClipControlRegister : ExtenderRegistration
    {
        /// <summary>
        /// Reports the single interface name that Init fetches, and an empty publish list.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        public override Error Init()
        {
            IClipControlRegister register = PublicInterface.Get<IClipControlRegister>();
            register.Register(new BasicClipControlFactory());
            register.Register(new ViewKeyframeControlFactory());

            return Error.OK;
        }

        static string[] dependon = new string[] { "IClipControlRegister" };

        static string[] publish = new string[] { };
    }

    class BasicClipControlFactory : IClipControlFactory
    {
        public MvRanking GetRanking(string viewId)
        {
            if (viewId == "TimelineView")
            {
                return MvRanking.High;
            }
            return MvRanking.None;
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            // Both the control type and the view id must match, so a BasicClipControl is not
            // claimed for any other view.
            if (control is BasicClipControl && viewId == "TimelineView")
            {
                return true;
            }
            return false;
        }

        public ITimelineClipControl Create()
        {
            return new BasicClipControl();
        }
    }
}
