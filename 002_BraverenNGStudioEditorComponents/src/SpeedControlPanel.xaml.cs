/*
 * A WPF panel for editing the speed settings of one clip, found by TrackIndex and ClipIndex in the
 * SequenceModel taken from DataContext. Each time it becomes visible it loads the clip's current
 * speed into its controls, recomputes IsNotReset and sets which anchor radio buttons are enabled.
 * The public Set and Apply methods turn the control state into edit actions sent through
 * SequenceModel.DoEditAction. A call made with Simulate raises a private flag, and
 * CancelSimulations sends Cancel through the same method for each flag still raised. IsNotReset is
 * true whenever the controls differ from the default of 100% constant speed with only hold pitch
 * on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for SpeedControlPanel.xaml
    /// </summary>
    public partial class SpeedControlPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by both SetSpeed and ApplySpeedEffect when they run with Simulate, so cancelling
        /// a simulated ApplySpeedEffect goes through SetSpeed with Cancel.
        /// </summary>
        private bool _setSpeedInSimulation;
        private bool _setModeInSiumation;
        private bool _setOptionsInSimulation;

        public SpeedControlPanel()
        {
            InitializeComponent();

            // SpeedControlPanel uses itself as data context.  This is so we can use data binding to update SpeedControlPanel properties
            // while still accepting SequenceModel as the data context.
            sliderSpeed.DataContext = this;
        }

        #region SpeedControlPanel Events

        /// <summary>
        /// Update runs before the other two calls because they read the checkbox, slider and radio
        /// state that it loads. UpdateIsNotReset is called directly because setting IsChecked in
        /// code does not raise the Click handlers. The slider callback runs only when the value
        /// actually changes.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // This implementation of SpeedControlPanel is designed to create a new instance each time it is displayed.  So
                // when it becomes visible, we need to update it.
                Update();

                // Update is reset "no speed effect" flag to speed control options
                UpdateIsNotReset();

                CheckEnabled();
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event for the specified property
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty TrackIndexProperty =
            DependencyProperty.Register("TrackIndex", typeof(int), typeof(SpeedControlPanel), new UIPropertyMetadata(0));

        public static readonly DependencyProperty ClipIndexProperty =
            DependencyProperty.Register("ClipIndex", typeof(int), typeof(SpeedControlPanel), new UIPropertyMetadata(0));

        public static readonly DependencyProperty IsNotResetProperty =
            DependencyProperty.Register("IsNotReset", typeof(bool), typeof(SpeedControlPanel), new UIPropertyMetadata(false));

        /// <summary>
        /// The value is a percentage: 100 means normal speed, and the edit methods divide it by 100
        /// to get the factor. The callback keeps IsNotReset current whenever the value changes,
        /// whether that comes from the binding, from Update or from Reset.
        /// </summary>
        public static readonly DependencyProperty SliderSpeedValueProperty =
            DependencyProperty.Register("SliderSpeedValue", typeof(double), typeof(SpeedControlPanel), new UIPropertyMetadata(100.0, new PropertyChangedCallback(OnSliderSpeedValueChanged)));

        #endregion

        #region Public Properties

        /// <summary>Sets and indicates the track that contains the selected clip.</summary>
        public int TrackIndex
        {
            get
            {
                return (int)GetValue(TrackIndexProperty);
            }
            set
            {
                SetValue(TrackIndexProperty, value);
            }
        }

        /// <summary>Sets and indicates the index of the selected clip.</summary>
        public int ClipIndex
        {
            get
            {
                return (int)GetValue(ClipIndexProperty);
            }
            set
            {
                SetValue(ClipIndexProperty, value);
            }
        }

        /// <summary>Indicates whether the selected clip has a speed effect.</summary>
        public bool IsNotReset
        {
            get
            {
                return (bool)GetValue(IsNotResetProperty);
            }
            set
            {
                SetValue(IsNotResetProperty, value);
            }
        }

        /// <summary>
        /// Fixed lower bound of the slider in percent, a factor of 0.1.
        /// </summary>
        public double SliderSpeedMin
        {
            get
            {
                return 10.0;
            }
        }

        /// <summary>
        /// Fixed upper bound in percent, a factor of 5.0.
        /// </summary>
        public double SliderSpeedMax
        {
            get
            {
                return 500.0;
            }
        }

        public double SliderSpeedValue
        {
            get
            {
                return (double)GetValue(SliderSpeedValueProperty);
            }
            set
            {
                SetValue(SliderSpeedValueProperty, value);
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Null when DataContext is not a SequenceModel. Every public edit method checks for this
        /// and then does nothing.
        /// </summary>
        private SequenceModel SequenceModel
        {
            get
            {
                return DataContext as SequenceModel;
            }
        }

        private ISequence Sequence
        {
            get
            {
                if (SequenceModel != null)
                {
                    return SequenceModel.Sequence;
                }
                return null;
            }
        }

        #endregion

        #region Button, Checkbox, Dependency Events



        /// <summary>
        /// Sets the same speed and anchor as Reset but leaves the reverse, smooth motion and hold
        /// pitch checkboxes unchanged. The slider assignment updates IsNotReset through its
        /// callback.
        /// </summary>
        private void resetTo100Button_Click(object sender, RoutedEventArgs e)
        {
            rbConstant.IsChecked = true;
            SliderSpeedValue = 100;
            if (rbKeepCurrentAnchor.IsVisible)
                rbKeepCurrentAnchor.IsChecked = true;
            else
                rbFirstFrame.IsChecked = true;
        }


        /// <summary>
        /// Every anchor choice and the reset button are enabled only in constant mode. The
        /// current-frame anchor also needs the scrubber to be over the clip; otherwise it is
        /// disabled and the first frame is checked instead. The keep-current-anchor option is shown
        /// only when the clip already has constant mode in the sequence, and it is then checked,
        /// replacing the first-frame choice made just above.
        /// </summary>
        private void CheckEnabled()
        {

            bresetto100.IsEnabled = rbConstant.IsChecked == true;
            rbFirstFrame.IsEnabled = rbConstant.IsChecked == true;
            if (SequenceModel != null && SequenceModel.IsClipUnderScrubber((uint)TrackIndex, (uint)ClipIndex))
            {
                rbCurrentFrame.IsEnabled = rbConstant.IsChecked == true;
            }
            else
            {
                rbCurrentFrame.IsEnabled = false;
                rbFirstFrame.IsChecked = true;
            }
            if (SequenceModel != null && Sequence.GetTrack((uint)TrackIndex).GetSpeedMode((uint)ClipIndex) == SpeedMode.kConstant)
            {
                rbKeepCurrentAnchor.Visibility = Visibility.Visible;
                rbKeepCurrentAnchor.IsChecked = true;
            }
            else
            {
                rbKeepCurrentAnchor.Visibility = Visibility.Collapsed;
            }
            rbLastFrame.IsEnabled = rbConstant.IsChecked == true;
            rbKeepCurrentAnchor.IsEnabled = rbConstant.IsChecked == true;
        }


        /// <summary>
        /// Switching between constant and stretch changes both the default comparison and which
        /// anchors are enabled.
        /// </summary>
        private void rbConstant_Click(object sender, RoutedEventArgs e)
        {
            UpdateIsNotReset();
            CheckEnabled();
        }

        private void rbStretch_Click(object sender, RoutedEventArgs e)
        {
            UpdateIsNotReset();
            CheckEnabled();
        }

        private void rbFrame_Click(object sender, RoutedEventArgs e)
        {
            UpdateIsNotReset();
        }

        private void cbOptions_Click(object sender, RoutedEventArgs e)
        {
            UpdateIsNotReset();
        }

        /// <summary>
        /// Any other checked state, including keep current anchor, yields MTime.Unassigned. For the
        /// last frame, a record-in of 200 and a duration of 50 give 250.
        /// </summary>
        private MTime GetAnchorPosition()
        {
            if (rbCurrentFrame.IsChecked == true)
            {
                return (MTime)SequenceModel.ScrubberTime;
            }
            else if (rbFirstFrame.IsChecked == true)
            {
                return Sequence.GetTrack((uint)TrackIndex).GetRecIn((uint)ClipIndex);
            }
            else if (rbLastFrame.IsChecked == true)
            {
                return Sequence.GetTrack((uint)TrackIndex).GetRecIn((uint)ClipIndex) + Sequence.GetTrack((uint)TrackIndex).GetDuration((uint)ClipIndex);
            }
            return MTime.Unassigned;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the speed effect to the selected clip.
        /// </summary>
        /// <param name="editaction">Specifies whether to perform the action or simulate the action.</param>
        public void ApplySpeedEffect(EditActionType editaction)
        {
            // The mode comes only from rbConstant, so any other state is sent as stretch.
            SpeedMode mode;

            if (rbConstant.IsChecked == true)
            {
                mode = SpeedMode.kConstant;
            }
            else
            {
                mode = SpeedMode.kStretch;
            }

            if ((SequenceModel != null) && (Sequence != null))
            {
                _setSpeedInSimulation = (editaction == EditActionType.Simulate);

                // For example, a slider value of 150 is sent as a factor of 1.5. A checkbox left
                // in the indeterminate state (null) is sent as false.
                double speedValue = SliderSpeedValue / 100;
                SequenceModel.DoEditAction(EditActions.CLIP_APPLY_SPEED_EFFECT, editaction, new EditActionParameterApplySpeedEffect((uint)ClipIndex, (uint)TrackIndex, GetAnchorPosition(), speedValue, mode, cbReverse.IsChecked ?? false, cbSmoothMotion.IsChecked ?? false, cbHoldPitch.IsChecked ?? false));
            }
        }

        #region Event to handle set speed on button

        /// <summary>
        /// Sets the speed of the selected clip.
        /// </summary>
        /// <param name="editaction">Specifies whether to perform the action or simulate the action.</param>
        public void SetSpeed(EditActionType editaction)
        {
            if ((SequenceModel != null) && (Sequence != null))
            {
                // In stretch mode only a Cancel is sent, so a pending preview can still be undone.
                if ((rbConstant.IsChecked ?? false) || editaction == EditActionType.Cancel)
                {
                    // set speed state in case we need to undo a simulation
                    _setSpeedInSimulation = (editaction == EditActionType.Simulate);

                    double speedValue = SliderSpeedValue / 100;

                    SequenceModel.DoEditAction(EditActions.CLIP_SET_SPEED, editaction, new EditActionParameterSetSpeed((uint)ClipIndex, (uint)TrackIndex, speedValue, GetAnchorPosition()));
                }
            }
        }

        /// <summary>
        /// Sends only the constant or stretch choice. Speed and options go through SetSpeed and
        /// SetOptions.
        /// </summary>
        public void SetMode(EditActionType editaction)
        {
            SpeedMode mode;

            if (rbConstant.IsChecked == true)
            {
                mode = SpeedMode.kConstant;
            }
            else
            {
                mode = SpeedMode.kStretch;
            }

            if ((SequenceModel != null) && (Sequence != null))
            {
                // set speed mode state in case we need to undo a simulation
                _setModeInSiumation = (editaction == EditActionType.Simulate);

                SequenceModel.DoEditAction(EditActions.CLIP_SET_SPEED_MODE, editaction, new EditActionParameterSetSpeedMode((uint)ClipIndex, (uint)TrackIndex, mode));
            }
        }

        public void SetOptions(EditActionType editaction)
        {
            if ((SequenceModel != null) && (Sequence != null))
            {
                _setOptionsInSimulation = (editaction == EditActionType.Simulate);

                SequenceModel.DoEditAction(EditActions.CLIP_SET_SPEED_OPTIONS, editaction, new EditActionParameterSetSpeedOptions((uint)ClipIndex, (uint)TrackIndex, cbReverse.IsChecked ?? false, cbSmoothMotion.IsChecked ?? false, cbHoldPitch.IsChecked ?? false));
            }
        }

        /// <summary>
        /// Only the actions still flagged as simulated are cancelled. Each Cancel call clears its
        /// own flag, so a second call sends nothing.
        /// </summary>
        public void CancelSimulations()
        {

            if (_setSpeedInSimulation)
                SetSpeed(EditActionType.Cancel);
            if (_setModeInSiumation)
                SetMode(EditActionType.Cancel);
            if (_setOptionsInSimulation)
                SetOptions(EditActionType.Cancel);

        }

        /// <summary>
        /// Removes the speed effect from the selected clip.
        /// </summary>
        public void DeleteSpeed()
        {
            // Always runs as DoIt and raises no simulation flag, so CancelSimulations does not
            // undo it.
            if ((SequenceModel != null) && (Sequence != null))
            {
                SequenceModel.DoEditAction(EditActions.CLIP_SPEED_DELETE, EditActionType.DoIt, new EditActionParameterTrackClipIndex((uint)ClipIndex, (uint)TrackIndex));
            }
        }


        /// <summary>
        /// Resets SpeedPanel controls to default settings and state
        /// Used for subframe speed mode - when move dropped, no speed effect created, 
        /// controls must be reset
        /// </summary>
        public void Reset()
        {
            rbConstant.IsChecked = true;
            SliderSpeedValue = 100;
            if (rbKeepCurrentAnchor.IsVisible)
                rbKeepCurrentAnchor.IsChecked = true;
            else
                rbFirstFrame.IsChecked = true;
            cbReverse.IsChecked = false;
            cbSmoothMotion.IsChecked = false;
            cbHoldPitch.IsChecked = true;
            UpdateIsNotReset();
        }

        /// <summary>
        /// Nullable comparisons mean a checkbox in the indeterminate state also counts as a speed
        /// effect. For example, reverse left null makes IsNotReset true.
        /// </summary>
        public void UpdateIsNotReset()
        {
            // set IsNotReset true if has speed effect:  anything but 100% constant
            IsNotReset = !(rbConstant.IsChecked == true && (SliderSpeedValue == 100) && cbReverse.IsChecked == false && cbSmoothMotion.IsChecked == false && cbHoldPitch.IsChecked == true);
        }

        /// <summary>
        /// Static callback required by the dependency property; it passes the change to the
        /// instance whose value changed.
        /// </summary>
        private static void OnSliderSpeedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SpeedControlPanel)
                (d as SpeedControlPanel).UpdateIsNotReset();
        }

        #endregion

        /// <summary>
        /// Updates the speed controls to reflect the properties of the selected clip's speed effect.
        /// </summary>
        public void Update()
        {
            // ClipIndex is passed on as given; only the track index is checked against the track
            // count.
            if (Sequence == null)
                return;

            if (TrackIndex >= Sequence.GetTrackCount())
                return;

            ITrack track = Sequence.GetTrack((uint)TrackIndex);
            ISpeed speed = track.GetClipSpeed((uint)ClipIndex);

            // Math.Abs drops the sign, so a ConstSpeed of -0.5 shows as 50; the direction appears
            // in the reverse checkbox. A null speed loads the same defaults that Reset sets.
            SliderSpeedValue = (speed == null) ? 100 : Math.Abs(speed.ConstSpeed * 100);
            rbStretch.IsChecked = (speed != null) && speed.Stretch;
            cbHoldPitch.IsChecked = (speed == null) || ((speed.SpeedOption & SpeedOption.kHoldPitch) != 0);
            cbReverse.IsChecked = (speed != null) && speed.Reverse;
            cbSmoothMotion.IsChecked = (speed != null) && ((speed.SpeedOption & SpeedOption.kSmoothMotion) != 0);
        }

        #endregion
    }
}
