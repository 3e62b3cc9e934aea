/*
 * Holds a PanoInlay built from the player given to the constructor, plus a dual/single display
 * flag. A change to either raises property notifications, and DualModeButtonVisibility is derived
 * from the flag.
 */
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PanoPreviewModel:Model,IPanoPreviewModel
    {
        #region Members
        private PanoInlay _inlayView;
        public PanoInlay InlayView
        {
            get
            {
                return _inlayView;
            }
            // Raises the notification on every assignment, even when the value is unchanged.
            set
            {
                _inlayView = value;
                OnPropertyChanged("InlayView");
            }
        }

        /// <summary>
        /// dual display mode or single display mode
        /// </summary>
        private bool _isDualMode = true;
        #endregion

        #region Constructing
        public PanoPreviewModel(IBasePlayerModel player)
        {
            // Assigned through the property, so InlayView is announced once during construction.
            InlayView = new PanoInlay(player);
        }
        #endregion

        #region Property Changed
        public bool IsDualMode
        {
            get { return _isDualMode; }
            set
            {
                // Notifies only on a real change. It also announces DualModeButtonVisibility,
                // because that value is computed from this flag.
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                    OnPropertyChanged("DualModeButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Used to tell view when need to display /hide the button.
        /// </summary>
        public Visibility DualModeButtonVisibility
        {
            get
            {
                // Dual mode hides the button. Since _isDualMode starts true, the button stays
                // collapsed until single mode is set.
                return IsDualMode ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        #endregion
    }
}
