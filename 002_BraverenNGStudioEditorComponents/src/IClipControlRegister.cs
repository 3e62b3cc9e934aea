using System;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Facade to manage the customizations in generic clip view.
    /// </summary>
    public interface IClipControlRegister : IPublicInterface
    {
        /// <summary>
        /// Register the specified control factory.
        /// </summary>
        /// <param name="factory">The control factory.</param>
        void Register(IClipControlFactory factory);

        /// <summary>
        /// Determines whether the specified control is control match view id.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="viewId">The view id.</param>
        /// <returns>
        /// 	<c>true</c> if the specified control is control match view id; otherwise, <c>false</c>.
        /// </returns>
        bool IsControlMatchViewId(Object control, String viewId);

        /// <summary>
        /// Creates the control.
        /// </summary>
        /// <param name="viewId">The view id.</param>
        ITimelineClipControl CreateControl(String viewId);
    }
}
