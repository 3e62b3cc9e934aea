using System;
using System.Linq;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// This class is a user control (a component) of the ClipEditorComponents.
    /// It has just a Slider for debug purposes.
    /// </summary>
    public partial class TransportControlSlider : UserControl
    {
        /// <summary>
        /// Constructor, initializes UI component.
        /// </summary>
        public TransportControlSlider()
        {
            // InitializeComponent loads the XAML, which holds only the ScrubSlider named
            // PosSlider.
            InitializeComponent();
        }
    }

    /// <summary>
    /// This class belongs to the same personality as the TransportControlSlider class.
    /// It has just a Slider for debug purposes
    /// </summary>
    public class TransportViewSlider : View, IPublicInterface
    {
        TransportControlSlider _UserControl;

        /// <summary>
        /// Description, inherited from IPublicInterface
        /// </summary>
        public String Description { get{ return "Transport Slider only"; } }


        /// <summary>
        /// Name of the view
        /// </summary>
        public override String ViewName
        {
            get
            {
                return "Transport Slider";
            }
        }

        /// <summary>
        /// Sets the model and passes it to the user control as data context; it has only a set method
        /// </summary>
        public override IModel Model { set { base.Model = value; _UserControl.DataContext = Model; } }
        /// <summary>
        /// Get the user interface object
        /// </summary>
        public override System.Windows.FrameworkElement UIElement { get { return _UserControl; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public TransportViewSlider()
        {
            // The control is created here, before any Model assignment, because the Model setter
            // writes to _UserControl.DataContext and would throw a NullReferenceException if it
            // were still null.
            _UserControl = new TransportControlSlider();
        }
    }
}
