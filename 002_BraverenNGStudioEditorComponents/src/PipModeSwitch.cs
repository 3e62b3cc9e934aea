/*
 * A WPF user control that keeps the current Pip edit mode in a dependency property, and its two
 * click handlers switch that mode between scale and crop. When EnableToNone is true, clicking the
 * button of the mode that is already active clears the mode back to PMM_NONE.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for PipModeSwitch.xaml
    /// </summary>
    public partial class PipModeSwitch : UserControl, INotifyPropertyChanged
    {
        public PipModeSwitch()
        {
            InitializeComponent();
        }

        #region properties and DependencyProperty
        /// <summary>
        /// Starts as PMM_NONE. Because the value lives in a dependency property, a binding on it
        /// follows each change the click handlers make.
        /// </summary>
        public PipEditMode CurEditMode
        {
            get { return (PipEditMode)GetValue(CurEditModeProperty); }
            set { SetValue(CurEditModeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CurEditMode.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurEditModeProperty =
                DependencyProperty.Register("CurEditMode", typeof(Api.PipEditMode), typeof(PipModeSwitch),
                                new UIPropertyMetadata(PipEditMode.PMM_NONE));

        /// <summary>
        /// Defaults to true. When false, the buttons only ever set their own mode, so once scale or
        /// crop is picked, these buttons can no longer return to PMM_NONE.
        /// </summary>
        public bool EnableToNone
        {
            get { return (bool)GetValue(EnableToNoneProperty); }
            set { SetValue(EnableToNoneProperty, value); }
        }
        // Using a DependencyProperty as the backing store for EnableToNone.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EnableToNoneProperty =
                DependencyProperty.Register("EnableToNone", typeof(bool), typeof(PipModeSwitch),
                                new UIPropertyMetadata(true));
        #endregion

        #region implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when nothing has subscribed.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        #region handler events
        /// <summary>
        /// With EnableToNone true, SCALE becomes NONE, while NONE or CROP becomes SCALE; with it
        /// false, the result is SCALE every time.
        /// </summary>
        private void btScaleClick(object sender, RoutedEventArgs e)
        {
            if (this.EnableToNone)
            {
                this.CurEditMode = this.CurEditMode == PipEditMode.PMM_SCALE ? PipEditMode.PMM_NONE :
                    PipEditMode.PMM_SCALE; 
            }
            else
            {
                this.CurEditMode = PipEditMode.PMM_SCALE;
            }
        }

        /// <summary>
        /// Mirrors the scale handler: CROP toggles to NONE only when EnableToNone is true.
        /// </summary>
        private void btCropClick(object sender, RoutedEventArgs e)
        {
            if (this.EnableToNone)
            {
                this.CurEditMode = this.CurEditMode == PipEditMode.PMM_CROP ? PipEditMode.PMM_NONE :
                    PipEditMode.PMM_CROP;
            }
            else
            {
                this.CurEditMode = PipEditMode.PMM_CROP;
            }
        }

        #endregion
    }
}
