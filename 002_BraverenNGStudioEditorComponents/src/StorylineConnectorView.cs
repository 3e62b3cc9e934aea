/*
 * Connector view that links a storyline pin, as the top pin, to a timeline pin, as the bottom pin.
 * It creates its control and binds the control to itself.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.Windows;
    using Braveren.NGStudio.JohanssonTools;
    using API = Braveren.NGStudio.Api;
    using PS = Braveren.PinnacleServices;

    public class StorylineConnectorView : BaseTopBottomRangeConnectorView<PS.MTime>, API.IStorylineConnectorView
    {
        #region Fields

        private FrameworkElement _userControl;

        #endregion

        #region Constructor

        public StorylineConnectorView()
        {
            _userControl = new StorylineConnectorViewControl();
            // The control binds to the view, so the TopPin and BottomPin change notifications
            // reach it.
            _userControl.DataContext = this;
        }

        #endregion
        /// <summary>
        /// The WPF element associated with the view
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override string ViewName
        {
            get { return "StorylineConnectorView"; }
        }

        /// <summary>
        /// The storyline pin is registered first under the id "Storyline" and the timeline pin
        /// second under "Timeline". Each call disconnects whichever pin that slot held before.
        /// </summary>
        public void SetConnectionPins(API.IViewRangeConnectionPin<PS.MTime> storylinePin, API.IViewRangeConnectionPin<PS.MTime> timelinePin)
        {
            RegisterTopPin("Storyline", storylinePin);
            RegisterBottomPin("Timeline", timelinePin);
        }
    }
}
