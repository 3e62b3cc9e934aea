// Stand-in for the host's pan-and-zoom model of an editor's preview: it keeps the state it is
// given and fits the content into the canvas through a PanAndZoomCalculator, which the previews
// that show it take from PnZCal.
using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>The pan and zoom of a preview: its state and its calculator, which holds the content's size.</summary>
    public class PanZoomModel : Braveren.AppFramework.WPF.Model, IPanZoomModel
    {
        readonly PanAndZoomCalculator _calculator = new PanAndZoomCalculator();

        public PanZoomStates PanZoomState { get; set; }

        public IPanAndZoomCalculator PnZCal { get { return _calculator; } }

        /// <summary>The size of the content shown, kept by the calculator, which fits it to the canvas.</summary>
        public Size OriginalContentSize
        {
            get { return _calculator.OriginalContentSize; }
            set { _calculator.OriginalContentSize = value; }
        }
    }
}
