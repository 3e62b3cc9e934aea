using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The navigator: an overview of the whole timeline's tracks (BasicNavigatorControl) over a
    /// NavigatorModel. The control shows the model's navigator range and works on the model's
    /// timeline: it moves the timeline's visible area and scrubber and selects clips on it.
    /// </summary>
    public class NavigatorView : View, IPublicInterface
    {
        /// <summary>
        /// Null once Shutdown has run, so the view cannot be reused.
        /// </summary>
        private BasicNavigatorControl _UserControl;

        public string Description
        {
            get { return "Navigator View"; }
        }

        public override string ViewName
        {
            get { return "Navigator"; }
        }

        public override IModel Model
        {
            set
            {
                // The base is set first, so the control gets the model just stored.
                base.Model = value;
                _UserControl.DataContext = Model;
                UpdateSequenceModel();
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == "TimelineModel")
            {
                UpdateSequenceModel();
            }
        }

        /// <summary>
        /// The control works on the navigator's timeline.
        /// </summary>
        private void UpdateSequenceModel()
        {
            NavigatorModel navigatorModel = Model as NavigatorModel;
            _UserControl.SequenceModel = navigatorModel == null ? null : navigatorModel.TimelineModel as SequenceModel;
        }

        public NavigatorView(IModel model)
        {
            _UserControl = new BasicNavigatorControl();
            // The navigator range comes from the model, the visible area and the scrubber from its
            // timeline, which the control also moves.
            _UserControl.SetBinding(BasicScrollControl.NavigatorStartTimeProperty, new Binding("NavigatorStartTime"));
            _UserControl.SetBinding(BasicScrollControl.NavigatorTimespanProperty, new Binding("NavigatorTimespan"));
            _UserControl.SetBinding(BasicScrollControl.VisibleStartTimeProperty, new Binding("TimelineModel.VisibleStartTime") { Mode = BindingMode.TwoWay });
            _UserControl.SetBinding(BasicScrollControl.VisibleTimespanProperty, new Binding("TimelineModel.VisibleTimespan"));
            _UserControl.SetBinding(BasicScrollControl.ScrubberTimeProperty, new Binding("TimelineModel.ScrubberTime") { Mode = BindingMode.TwoWay });
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                // The model is detached and the bindings are cleared before the control is
                // dropped, so the control stops referencing the model.
                _UserControl.DataContext = null;
                BindingOperations.ClearAllBindings(_UserControl);
                _UserControl.SequenceModel = null;
                _UserControl = null;
            }
            base.Shutdown();
        }
    }
}
