using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// View of an ImagePresenterModel, with WPF UserControl element.
    /// </summary>
    public class ImagePresenterView : View
    {
        private ImagePresenterControl _UserControl;

        #region region View impelementation

        /// <summary>
        /// Logical View Description
        /// </summary>
        public string Description
        {
            get { return "Image Presenter View"; }
        }

        /// <summary>
        /// Logical View Name
        /// </summary>
        public override string ViewName
        {
            get { return "ImagePresenter"; }
        }

        /// <summary>
        /// Gives the model a pan-and-zoom calculator when it has none; the control feeds it the
        /// canvas size when it is laid out.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                ImagePresenterModel lModel = this.Model as ImagePresenterModel;
                if (lModel != null && lModel.PnZ == null)
                    lModel.PnZ = new PanAndZoomCalculator();
                _UserControl.ViewModelContext.DataContext = this.Model;
            }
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

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ImagePresenterView()
        {
            _UserControl = new ImagePresenterControl();
        }
    }
}
