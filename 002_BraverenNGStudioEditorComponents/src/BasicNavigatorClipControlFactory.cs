/*
 * Plugs the navigator clip control into the clip control registry. The registration declares that
 * it depends on IClipControlRegister, and its Init registers a factory that ranks itself for the
 * "NavigatorView" id only and builds BasicNavigatorClipControl instances.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
    internal class BasicNavigatorClipControlRegister : ExtenderRegistration {
        private static string[] dependon = new string[] { "IClipControlRegister" };
        private static string[] publish = new string[] { };
        /// <summary>
        /// Hands out the shared static arrays; the publish list is empty, so this registration
        /// offers no interface of its own.
        /// </summary>
        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing) {
            depending = dependon;
            publishing = publish;
            return ExtenderRegistration.Error.OK;
        }
        public override ExtenderRegistration.Error Init() {
            IClipControlRegister reg = PublicInterface.Get<IClipControlRegister>();
            reg.Register(new BasicNavigatorClipControlFactory());
            return Error.OK;
        }
    }

    public class BasicNavigatorClipControlFactory : IClipControlFactory {
        #region IClipControlFactory Members

        /// <summary>
        /// Perfect for "NavigatorView" and None for any other id; the string comparison is exact
        /// and case-sensitive.
        /// </summary>
        public MvRanking GetRanking(string viewId) {
            if (viewId == "NavigatorView") {
                return MvRanking.Perfect;
            } else {
                return MvRanking.None;
            }
        }

        /// <summary>
        /// True only when both the control's type and the view id match, so other controls in the
        /// navigator view, or this control in any other view, are rejected.
        /// </summary>
        public bool IsControlMatchViewId(object control, string viewId) {
            if (control is BasicNavigatorClipControl && viewId == "NavigatorView") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each call builds a new control; no instances are pooled here.
        /// </summary>
        public ITimelineClipControl Create() {
            return new BasicNavigatorClipControl();
        }

        #endregion
    }
}
