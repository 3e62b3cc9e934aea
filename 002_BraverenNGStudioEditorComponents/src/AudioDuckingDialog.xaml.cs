/*
 * Shows a modal dialog for audio ducking settings. It offers a main-track choice, two integer
 * sliders with text boxes, four decimal boxes for attack, decay, start shift and end shift, and a
 * choice between selected clips and the whole timeline. The values are kept in static fields, so
 * each new dialog opens with the last confirmed values. Handlers filter and clamp text as it
 * changes and reformat it when a box loses focus, with GetTextBoxValue as the shared parser and
 * fallback. On OK, DoIt copies the controls back into the statics, turns the combobox position
 * into a track count, invokes the static callback and closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Braveren.NGStudio.EditCommands;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// AudioDucking.xaml 的交互逻辑
    /// </summary>
    public partial class AudioDuckingDialog : Braveren.AppFramework.WPF.BraverenWindow, INotifyPropertyChanged
    {
        //设置界面正整数范围
        public static int _duckingLevel = 70;
        //设置界面正整数范围
        public static int _sensitivity = 10;
        //设置界面浮点数 0到2
        public static double _Attack = 0.5;
        //设置界面浮点数 0到2
        public static double _Decay = 0.5;
        //设置界面浮点数 -1 到1
        public static double _StartShift = 0.1;
        //设置界面浮点数 -1 到1
        public static double _EndShift = -0.1;

        //默认应用全部时间轴
        public static bool _IsApplyToSelectedClips = false;

        //attack 和 decay参数的最大最小值
        private double MinAttackDecay;
        /// <summary>
        /// MinAttackDecay has no initializer and so is 0. Attack and decay therefore range from 0
        /// to 2, and the arrow buttons move them in 0.1 steps.
        /// </summary>
        private double MaxAttackDecay = 2.0;
        private double AttackDecayIncreaceValue = 0.1;

        //startshift和endshift 参数的最大最小值
        private double MinStartEnd = -1;
        private double MaxStartEnd = 1;
        /// <summary>
        /// Shift values range from -1 to 1 and the arrow buttons move them by 0.01, which matches
        /// their two-decimal display.
        /// </summary>
        private double StartEndIncreaceValue = 0.01;

        /// <summary>
        /// The combobox is filled from this sequence's tracks. DoIt walks the same tracks again to
        /// turn the chosen entry into the track number passed to the callback.
        /// </summary>
        private ISequence _ISequence;

        //Add callback for it
        public delegate void OnAudioDuckingHander(int DuckingLevel, int Sensitivity, double Attack, double Decay, double StartShift, double EndShift, uint MainTrackIndex,ISequence ADSequence,bool IsApplyToSelectedClips);
        /// <summary>
        /// DoIt checks this for null before invoking it. Because it is static, whatever is assigned
        /// here receives the results of every dialog instance.
        /// </summary>
        public static OnAudioDuckingHander _OnAudioDuckingEvent;

        static AudioDuckingDialog()
        {
            var _Isettings = Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ISettings>();
        }


        /// <summary>
        /// Adds one combobox entry per non-MultiCam track, in track order, and preselects the entry
        /// for trackIndex. If that track is MultiCam or not present, the first entry stays
        /// selected.
        /// </summary>
        public AudioDuckingDialog(uint trackIndex, uint clipIndex, ISequence dataContext)
        {
            this.InitializeComponent();
            this.DataContext = this;

            uint trackCount = dataContext.GetTrackCount();
            int comboBoxIndex = 0;

            for (uint index = 0; index < trackCount; ++index)
            {
                SourceCategories sourceCategory = dataContext.GetTrackSourceCategories(index);

                // MultiCam tracks get no combobox entry; DoIt maps the position back to its track.
                if (sourceCategory != SourceCategories.MultiCam)           //不是视频才添加
                {
                    combobox1.Items.Add(BraverenStudio.GetMultiCameraTrackHeaderName(dataContext.GetTrackName(index)));
                    if(index == trackIndex)
                    {
                        // Entries are appended in track order, so the entry just added is the last
                        // one.
                        comboBoxIndex = combobox1.Items.Count - 1;
                    }
                }
            }
            combobox1.SelectedIndex = comboBoxIndex;
            _ISequence = dataContext;

            DuckingLevelSliderValue.Text = "0";
            SensitivitySliderValue.Text = "0";

            _DuckingLevelSlider.Value = _duckingLevel;
            _SensitivitySlider.Value = _sensitivity;

            // These are shown with an "s" suffix, which GetTextBoxValue cannot parse. Until the
            // user edits a box, it falls back to the stored static, so "0.5s" yields _Attack.
            AttackValue.Text = string.Format("{0:0.0}s",_Attack);
            DecayValue.Text = string.Format("{0:0.0}s", _Decay);

            StartShiftValue.Text = String.Format("{0:0.00}s",_StartShift);
            EndShiftValue.Text = String.Format("{0:0.00}s", _EndShift);
        }

        /// <summary>
        /// Opens the dialog for a clip model's sequence, owned by the main window. ShowDialog
        /// blocks until OK or Cancel sets DialogResult.
        /// </summary>
        public static void RunDialog(ISequenceClipModel dataContext, uint trackIndex, uint clipIndex)
        {
            var settingsDialog = new AudioDuckingDialog(trackIndex, clipIndex, dataContext.Sequence);
            settingsDialog.Owner = System.Windows.Application.Current.MainWindow;

            settingsDialog.ShowDialog();
            return;
        }

        /// <summary>
        /// Same as the other overload, but takes the sequence directly.
        /// </summary>
        public static void RunDialog(ISequence dataContext, uint trackIndex, uint clipIndex)
        {
            var settingsDialog = new AudioDuckingDialog(trackIndex, clipIndex, dataContext);
            settingsDialog.Owner = System.Windows.Application.Current.MainWindow;

            settingsDialog.ShowDialog();
            return;
        }

        /// <summary>
        /// Runs on OK. It stores the control values in the statics so the next dialog reopens with
        /// them, computes the track number, invokes the callback and then closes the dialog.
        /// </summary>
        private void DoIt()
        {
            // The cast truncates any fractional slider value toward zero.
            _duckingLevel = (int)(this._DuckingLevelSlider.Value);
            _sensitivity = (int)(this._SensitivitySlider.Value);
            // Each value is parsed and clamped by GetTextBoxValue. Unparsable text keeps the
            // previous static value.
            _Attack = GetTextBoxValue(this.AttackValue);
            _Decay = GetTextBoxValue(this.DecayValue);
            _StartShift = GetTextBoxValue(this.StartShiftValue);
            _EndShift = GetTextBoxValue(this.EndShiftValue);
            // If nothing is selected, SelectedIndex is -1, the loop below never matches, and this
            // cast result is what gets passed.
            uint selectedTrackIndex = (uint)this.combobox1.SelectedIndex;
            // The combobox skips MultiCam tracks, while OnAudioDuckingEvent counts the main track
            // among the non-Audio tracks, so the chosen track is passed by that count.
            int position = this.combobox1.SelectedIndex;
            uint nonAudioCount = 0;
            for (uint index = 0; index < _ISequence.GetTrackCount(); ++index)
            {
                SourceCategories category = _ISequence.GetTrackSourceCategories(index);
                // The && short-circuits, so MultiCam tracks never decrement position. Example with
                // tracks Video, Audio, MultiCam, Audio: entry 2 is track 3, and the count passes
                // Video (1), Audio, MultiCam (2), so the match at track 3 gives 2.
                if (category != SourceCategories.MultiCam && position-- == 0)
                {
                    selectedTrackIndex = nonAudioCount;
                    break;
                }
                // MultiCam tracks are counted here even though they have no entry; Audio tracks
                // are not counted.
                if (category != SourceCategories.Audio)
                    nonAudioCount++;
            }

            if (_OnAudioDuckingEvent != null)
            {
                _OnAudioDuckingEvent(_duckingLevel, _sensitivity, _Attack, _Decay, _StartShift, _EndShift, selectedTrackIndex,_ISequence,IsApplyToSelectedClips);
            }

            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DoIt();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false. The statics keep their old values because DoIt does not run.
            this.DialogResult = false;
        }

        /// <summary>
        /// One click handler serves all up buttons and dispatches on the button's Name, so these
        /// strings must match the names in XAML. Slider steps are coerced by the slider's own
        /// Minimum and Maximum.
        /// </summary>
        private void OnSliderValueIncrease(object sender, RoutedEventArgs e)
        {
            Button selectedbtn = sender as Button;
            if (null == selectedbtn)
            {
                return;
            }

            if (selectedbtn.Name == "DuckingLevelIncreaseButton")
            {
                _DuckingLevelSlider.Value += 1;
                return;
            }

            if (selectedbtn.Name == "SensitivityIncreaseButton")
            {
                _SensitivitySlider.Value += 1;
                return;
            }

            if (selectedbtn.Name == "AttackIncreaseButton")
            {
                // IncreaceValue reads the clamped current value, and the result is written back
                // without the "s" suffix.
                double value = IncreaceValue(AttackValue, MaxAttackDecay, AttackDecayIncreaceValue);
                AttackValue.Text = String.Format("{0:0.0}", value);
                return;
            }

            if (selectedbtn.Name == "DecayIncreaseButton")
            {
                double value = IncreaceValue(DecayValue, MaxAttackDecay, AttackDecayIncreaceValue);
                DecayValue.Text = String.Format("{0:0.0}", value);
                return;
            }

            if (selectedbtn.Name == "StartShiftIncreaseButton")
            {
                double value = IncreaceValue(StartShiftValue, MaxStartEnd, StartEndIncreaceValue);
                StartShiftValue.Text = String.Format("{0:0.00}", value);
                return;
            }

            if (selectedbtn.Name == "EndShiftIncreaseButton")
            {
                double value = IncreaceValue(EndShiftValue, MaxStartEnd, StartEndIncreaceValue);
                EndShiftValue.Text = String.Format("{0:0.00}", value);
            }
        }

        /// <summary>
        /// Mirror of OnSliderValueIncrease for the down buttons, subtracting the same steps.
        /// </summary>
        private void OnSliderValueDecrease(object sender, RoutedEventArgs e)
        {
            Button selectedbtn = sender as Button;
            if (null == selectedbtn)
            {
                return;
            }

            if (selectedbtn.Name == "DuckingLevelDecreaseButton")
            {
                _DuckingLevelSlider.Value -= 1;
                return;
            }

            if (selectedbtn.Name == "SensitivityDecreaseButton")
            {
                _SensitivitySlider.Value -= 1;
                return;
            }

            if (selectedbtn.Name == "AttackDecreaseButton")
            {
                double value = DecreaseValue(AttackValue, MinAttackDecay, AttackDecayIncreaceValue);
                AttackValue.Text = String.Format("{0:0.0}", value);
                return;
            }

            if (selectedbtn.Name == "DecayDecreaseButton")
            {
                double value = DecreaseValue(DecayValue, MinAttackDecay, AttackDecayIncreaceValue);
                DecayValue.Text = String.Format("{0:0.0}", value);
                return;
            }

            if (selectedbtn.Name == "StartShiftDecreaseButton")
            {
                double value = DecreaseValue(StartShiftValue, MinStartEnd, StartEndIncreaceValue);
                StartShiftValue.Text = String.Format("{0:0.00}", value);
                return;
            }

            if (selectedbtn.Name == "EndShiftDecreaseButton")
            {
                double value = DecreaseValue(EndShiftValue, MinStartEnd, StartEndIncreaceValue);
                EndShiftValue.Text = String.Format("{0:0.00}", value);
            }
        }

        /// <summary>
        /// Copies typed text into the ducking slider. Convert.ToInt32 throws on empty, non-numeric
        /// or overflowing text, and the catch then leaves the slider unchanged. Values over 100 are
        /// cut to 100 with the caret moved to the end, and rewriting Text runs this handler again
        /// with "100".
        /// </summary>
        private void DuckingLevelSliderValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int convertValue = System.Convert.ToInt32(DuckingLevelSliderValue.Text);
                if(convertValue > 100)
                {
                    convertValue = 100;
                    DuckingLevelSliderValue.Text = convertValue.ToString();
                    DuckingLevelSliderValue.SelectionStart = DuckingLevelSliderValue.Text.Length;
                }
                this._DuckingLevelSlider.Value = convertValue;
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Rejects any input chunk that contains a non-digit, so signs and separators cannot be
        /// typed into the integer boxes. Char.IsDigit also accepts non-ASCII decimal digits;
        /// Convert.ToInt32 fails on those and the TextChanged catch ignores them.
        /// </summary>
        private void SliderValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = true;
                return;
            }

            foreach(char ch in e.Text)
            {
                if (!Char.IsDigit(ch))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Same as the ducking-level handler, but for the sensitivity slider.
        /// </summary>
        private void SensitivitySliderValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {  
                int convertValue = System.Convert.ToInt32(SensitivitySliderValue.Text);

                if(convertValue > 100)
                {
                    convertValue = 100;
                    SensitivitySliderValue.Text = convertValue.ToString();
                    SensitivitySliderValue.SelectionStart = SensitivitySliderValue.Text.Length;
                }

                this._SensitivitySlider.Value = convertValue;
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Parses a decimal box in the current culture and clamps it to that box's range. For
        /// example, "3" in AttackValue gives Min(3, 2) = 2, and "-1.5" in StartShiftValue gives -1.
        /// Text that fails the checks returns the box's stored static, and an unknown box name
        /// returns NaN.
        /// </summary>
        private double GetTextBoxValue(TextBox textbox)
        {
            string DefaultDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string text = textbox.Text;
            // The pattern allows an optional minus sign, digits and at most one separator. The
            // excluded strings match the pattern but cannot be converted.
            if (Regex.IsMatch(text, @"^[-]?\d*(\" + DefaultDecimalSeparator + ")?\\d*$") && text != DefaultDecimalSeparator && text != string.Empty && text != "-" && text != "-" + DefaultDecimalSeparator)
            {
                double result = System.Convert.ToDouble(text);

                if (textbox.Name == "AttackValue" || textbox.Name == "DecayValue")
                {
                    result = Math.Min(result,MaxAttackDecay);
                    result = Math.Max(result, MinAttackDecay);
                }
                else if(textbox.Name == "StartShiftValue" || textbox.Name == "EndShiftValue")
                {
                    result = Math.Min(result, MaxStartEnd);
                    result = Math.Max(result, MinStartEnd);
                }

                return result;
            }

            if (textbox.Name == "AttackValue")
            {
                return _Attack;
            }

            if(textbox.Name == "DecayValue")
            {
                return _Decay;
            }

            if(textbox.Name == "StartShiftValue")
            {
                return _StartShift;
            }

            if (textbox.Name == "EndShiftValue")
            {
                return _EndShift;
            }

            return double.NaN;
        }

        /// <summary>
        /// Adds one step only while the value is below the maximum, so the result can pass it by
        /// less than a step: 1.95 gives 2.05.
        /// </summary>
        private double IncreaceValue(TextBox textbox,double nMaxValue,double IncreaceLenth)
        {
            double value = GetTextBoxValue(textbox);

            if(value < nMaxValue)
            {
                value = value + IncreaceLenth;
            }

            return value;
        }

        /// <summary>
        /// Subtracts one step only while the value is above the minimum, so it can likewise go
        /// below it by less than a step.
        /// </summary>
        private double DecreaseValue(TextBox textbox, double nMinValue, double DecreaseLenth)
        {
            double value = GetTextBoxValue(textbox);

            if (value > nMinValue)
            {
                value = value - DecreaseLenth;
            }

            return value;
        }

        /// <summary>
        /// Returns the width of the widest row plus a margin of 30. The attack/decay and apply rows
        /// hold two pairs side by side, hence the doubled widths, with 80 added to each label.
        /// Before layout every ActualWidth is 0, so it returns 30.
        /// </summary>
        public double MaxLenWidth
        {
            get {
                double MarginLenth = 30;

                double MasterTrackLabelLenth = this.MasterTrackLabel.ActualWidth + this.combobox1.ActualWidth;
                double DuckingLevelLength = this.DuckingLevelLabel.ActualWidth + this.DuckingLevelStackPanel.ActualWidth;
                double Threshhold = this.ThresholdLabel.ActualWidth + this.ThresholdStackPanel.ActualWidth;
                double AttackLength = (System.Math.Max(this.AttackLabel.ActualWidth, this.StartShiftLabel.ActualWidth) + 80) * 2;
                double DecayLenth = (System.Math.Max(this.DecayLabel.ActualWidth, this.EndShiftLabel.ActualWidth) + 80) * 2;
                double ApplyLengh = System.Math.Max(this.ApplyToSelectedClipsRodio.ActualWidth, this.ApplyToEntireTimelineRodio.ActualWidth) * 2;
                
                double nMaxValue = System.Math.Max(MasterTrackLabelLenth, DuckingLevelLength);
                nMaxValue = System.Math.Max(Threshhold, nMaxValue);
                nMaxValue = System.Math.Max(AttackLength, nMaxValue);
                nMaxValue = System.Math.Max(DecayLenth, nMaxValue);
                nMaxValue = System.Math.Max(ApplyLengh, nMaxValue);
                return nMaxValue + MarginLenth;

            }
        }


        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backed by the static field, so the scope choice carries into later dialogs. The setter
        /// writes it at once, even if the dialog is then cancelled. Both names are raised because
        /// the two properties read one flag.
        /// </summary>
        public bool IsApplyToSelectedClips
        {
            get
            {
                return _IsApplyToSelectedClips;
            }
            set
            {
                if (_IsApplyToSelectedClips != value)
                {
                    _IsApplyToSelectedClips = value;
                    OnPropertyChanged("IsApplyToSelectedClips");
                    OnPropertyChanged("IsApplyToEntireTimeline");
                }
            }
        }

        /// <summary>
        /// Inverse of IsApplyToSelectedClips. Setting it goes through that setter, so both
        /// notifications fire.
        /// </summary>
        public bool IsApplyToEntireTimeline
        {
            get
            {
                return !IsApplyToSelectedClips;
            }
            set
            {
                this.IsApplyToSelectedClips = !value;
            }
        }

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        #endregion

        /// <summary>
        /// Rewrites a decimal box from its stored static in that box's format; box names not listed
        /// are left alone.
        /// </summary>
        private void ResetValue(TextBox textbox)
        {
            if (textbox.Name == "AttackValue")
            {
                SetTextBoxValue(textbox, String.Format("{0:0.0}", _Attack));
                return;
            }

            if (textbox.Name == "DecayValue")
            {
                SetTextBoxValue(textbox, String.Format("{0:0.0}", _Decay));
                return;
            }

            if (textbox.Name == "StartShiftValue")
            {
                SetTextBoxValue(textbox, String.Format("{0:0.00}", _StartShift));
                return;
            }

            if (textbox.Name == "EndShiftValue")
            {
                SetTextBoxValue(textbox, String.Format("{0:0.00}", _EndShift));
            }
        }

        /// <summary>
        /// Puts the caret after the new text. Setting Text raises TextChanged again, but the values
        /// written here are in range, so that second pass changes nothing.
        /// </summary>
        private void SetTextBoxValue(TextBox textbox, string value)
        {
            textbox.Text = value;
            textbox.Select(value.Length, 0);
        }

        /// <summary>
        /// Lets partial entries such as "-" or a lone separator stand while typing. An out-of-range
        /// number is replaced by the nearest bound, so typing 2.5 into Attack gives 2.0. Text that
        /// fails the pattern, such as a letter, is restored to the stored value.
        /// </summary>
        private void AttackDecayStartEndShift_TextChanged(object sender, TextChangedEventArgs e)
        {
            string DefaultDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            TextBox textbox = sender as TextBox;
            if(null != textbox)
            {
                string text = textbox.Text;

                if(text == "-" || text == string.Empty || text == DefaultDecimalSeparator || text == "-" + DefaultDecimalSeparator)
                {
                    return;
                }

                if (Regex.IsMatch(text, @"^[-]?\d*(\"+ DefaultDecimalSeparator + ")?\\d*$"))
                {
                    double result = System.Convert.ToDouble(text);

                    if (textbox.Name == "AttackValue" || textbox.Name == "DecayValue")
                    {

                        if(result < MinAttackDecay)
                        {
                            SetTextBoxValue(textbox, String.Format("{0:0.0}", MinAttackDecay));
                            return;
                        }
                        if (result > MaxAttackDecay)
                        {
                            SetTextBoxValue(textbox, String.Format("{0:0.0}", MaxAttackDecay));
                            return;
                        }
                    }
                    else if (textbox.Name == "StartShiftValue" || textbox.Name == "EndShiftValue")
                    {

                        if(result < MinStartEnd)
                        {
                            SetTextBoxValue(textbox, String.Format("{0:0.00}", MinStartEnd));
                            return;
                        }
                        if(result > MaxStartEnd)
                        {
                            SetTextBoxValue(textbox, String.Format("{0:0.00}", MaxStartEnd));
                            return;
                        }
                    }
                }
                else
                {
                    ResetValue(textbox);
                }
            }
        }

        #region TextBox相关事件
        /// <summary>
        /// Selects all the text so that typing replaces the value.
        /// </summary>
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if(null != textbox)
            {
                textbox.Select(0, textbox.Text.Length);
            }
        }

        /// <summary>
        /// A click on an unfocused box focuses it and marks the mouse-down handled. This keeps WPF
        /// from placing the caret and undoing the select-all done on focus.
        /// </summary>
        private void OnTextBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox != null && !textbox.IsFocused)
            {
                textbox.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// On leaving a box, the text is parsed and clamped, or the stored value is used for
        /// partial input like "-". It is then shown in the box's format without the "s" suffix; the
        /// statics change only in DoIt.
        /// </summary>
        private void OnTextBoxLostFocus(Object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (null != textbox)
            {
                double value = GetTextBoxValue(textbox);
                if (textbox.Name == "AttackValue" || textbox.Name == "DecayValue")
                {
                    SetTextBoxValue(textbox, String.Format("{0:0.0}", value));
                    return;
                }
                if (textbox.Name == "StartShiftValue" || textbox.Name == "EndShiftValue")
                {
                    SetTextBoxValue(textbox, String.Format("{0:0.00}", value));
                }
            }
        }

        #endregion
    }
}
