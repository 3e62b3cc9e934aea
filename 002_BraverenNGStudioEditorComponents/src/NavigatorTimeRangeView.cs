/*
 * Wraps a NavigatorTimeRangeViewControl as a framework view. The constructor builds the control
 * with the model as its data context, the Model setter stores the model in the base view and then
 * hands it to the control, and Shutdown detaches the control's data context and bindings before
 * running the base shutdown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// This view is responsible for tracking the NavigatorTimeRangeViewControl
    /// in memory and tearing it down safely.
    /// </summary>
    public class NavigatorTimeRangeView : View, IPublicInterface
    {
        #region Private Data

        NavigatorTimeRangeViewControl _UserControl;

        #endregion

        #region IPublicInterface Members

        public string Description
        {
            get { return "Navigator Time Range View"; }
        }

        #endregion

        #region Overrides from View

        public override string ViewName
        {
            get { return "Navigator Time Range"; }
        }

        public override IModel Model
        {
            set
            {
                // This has to happen first
                base.Model = value;
                // Reads the value back through the Model getter, so the control gets whatever the
                // base view now holds.
                _UserControl.DataContext = Model;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override void CreateChildViews()
        {
            // purposefully a no-op
        }
        #endregion

        #region IView overrides

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                _UserControl.DataContext = null;
                // Run after the data context is cleared, this removes the bindings set on the
                // control itself.
                BindingOperations.ClearAllBindings(_UserControl);

                // Once this is null, UIElement returns null and a second Shutdown call skips
                // straight to base.Shutdown.
                _UserControl = null;
            }

            base.Shutdown();
        }

        #endregion


        public NavigatorTimeRangeView(IModel model)
        {
            _UserControl = new NavigatorTimeRangeViewControl(model);
        }
    }
}
