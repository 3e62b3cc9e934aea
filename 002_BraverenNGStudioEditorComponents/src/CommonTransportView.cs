/*
 * Abstract base for preview transport views that exposes a user control bound to the view itself
 * and default values for the optional transport features. Subclasses create _userControl and
 * override the feature properties they support. The nested transport view is held in
 * TransportView, which raises a change notification when replaced.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.NGStudio.Api;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public abstract class CommonTransportView : View
    {
        /// <summary>
        /// Must be assigned by the subclass before Model is set, because the Model setter writes
        /// its DataContext.
        /// </summary>
        protected FrameworkElement _userControl;

        public override FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }


        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // Rebinding DataContext to the view lets the control's bindings reach the view's
                // feature properties after a model change.
                _userControl.DataContext = this;
            }
        }


        protected IGenericPreviewModel GenericPreviewModel
        {
            get
            {
                // Null when the model does not implement IGenericPreviewModel.
                return Model as IGenericPreviewModel;
            }
        }

        public virtual bool IsAVSwitchAllowed
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsFitZoomAllowed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Default of -1 with a setter that discards values, for views without fit zoom.
        /// </summary>
        public virtual int FitZoomSelectedIndex
        {
            get
            {
                return -1;
            }
            set
            {

            }
        }

        public virtual ObservableCollection<ComboBoxItem> FitZoomComboList
        {
            get
            {
                // A new empty collection is returned on each read.
                return new ObservableCollection<ComboBoxItem>();
            }
        }

        public virtual bool IsPipSwitchAllowed
        {
            get
            {
                return false;
            }
        }

        public abstract string TransportType
        {
            get;
        }

        private IView _transportView = null;
        public virtual IView TransportView
        {
            get
            {
                return _transportView;
            }
            set
            {
                _transportView = value;
                OnPropertyChanged("TransportView");
            }
        }
 
    }
}
