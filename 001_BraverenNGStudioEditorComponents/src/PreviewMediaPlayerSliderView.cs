/*
 * A view that creates one PreviewMediaPlayerSliderControl in its constructor and exposes it as
 * UIElement. Setting Model stores it in the base View and pushes it into the control's
 * ViewModelContext data context, which is how the control's mark handler reaches the model.
 * Initialize and Shutdown only run the base View logic; no child views or named elements are
 * provided.
 */
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// View class with WPF UserControl element.
    /// </summary>
    public class PreviewMediaPlayerSliderView : View
    {
        private PreviewMediaPlayerSliderControl _UserControl;

        #region region View impelementation

        /// <summary>
        /// Logical View Description
        /// </summary>
        public string Description
        {
            get { return "Preview Media Player Slider View"; }
        }

        /// <summary>
        /// Logical View Name
        /// </summary>
        public override string ViewName
        {
            get { return "PreviewMediaPlayerSlider"; }
        }

        /// <summary>
        /// Only the setter is overridden; reads go to the inherited getter.
        /// </summary>
        public override IModel Model
        {

            set
            {
                // The base must store the value first, because the next line reads it back through
                // this.Model.
                base.Model = value;
                _UserControl.ViewModelContext.DataContext = this.Model;
            }


        }

        public override void Shutdown()
        {
            base.Shutdown();

        }

        #endregion

        #region own implementation

        /// <summary>
        ///  WPF Element
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        /// <summary>
        /// Always null, so lookups by name on this view find nothing.
        /// </summary>
        public override FrameworkElement GetElementByName(string name)
        {
            return null;
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

        }

        public override void CreateChildViews()
        {
        }

        #endregion

        #region Events

        private string _transportviewHint;


        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PreviewMediaPlayerSliderView()
        {
            // Created here, before any Model is set, so the Model setter and UIElement have a
            // control to work with.
            _UserControl = new PreviewMediaPlayerSliderControl();
        }
    }
}
