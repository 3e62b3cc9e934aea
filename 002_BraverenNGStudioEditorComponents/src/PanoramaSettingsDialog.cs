/*
 * Shows a modal dialog for editing panorama keyframe settings: a choice between linear and
 * duration keyframes, plus a duration number. RunDialog copies a PanoramaSettings into the dialog,
 * shows it owned by the main window, and writes values back only when OK sets DialogResult to
 * true. The two boolean properties are mirror views of one field, and both raise change
 * notifications so bound controls stay in sync. The Duration text box is filtered as the user
 * types, reformatted to one decimal when focus leaves, and stepped by 0.1, and every numeric read
 * goes through GetTextBoxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class PanoramaSettingsDialog : BraverenWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Fallback value, used both when typed text is rejected and when the text cannot be
        /// parsed. It displays as "0.5".
        /// </summary>
        private static double DefaultDuration = 0.5;

        public PanoramaSettingsDialog()
        {
            // Points the XAML bindings at this dialog's own properties.
            DataContext = this;
            InitializeComponent();
        }

        public static PanoramaSettings RunDialog(PanoramaSettings settings)
        {
            PanoramaSettingsDialog dialog = new PanoramaSettingsDialog();
            dialog.Owner = Application.Current.MainWindow;

            dialog.IsLinearKeyframe = settings.Linear;

            // Shown with one decimal, so a stored 2.37 displays as "2.4".
            dialog.Duration.Text = string.Format("{0:0.0}", settings.Duration);

            bool? result = dialog.ShowDialog();
            // The settings object is modified only on OK. Cancel or closing the window leaves it
            // untouched.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                settings.Linear = dialog.IsLinearKeyframe;
                settings.Duration = dialog.GetDuration();
            }

            // Returns the same instance that was passed in, whether or not it was edited.
            return settings;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private bool _IsLinearKeyframe = false;

        public bool IsLinearKeyframe
        {
            get
            {
                return _IsLinearKeyframe;
            }
            set
            {
                if (_IsLinearKeyframe != value)
                {
                    _IsLinearKeyframe = value;
                    OnPropertyChanged("IsLinearKeyframe");
                    // IsDurationKeyframe is derived from this field, so its listeners must be
                    // notified too.
                    OnPropertyChanged("IsDurationKeyframe");
                }
            }
        }

        public bool IsDurationKeyframe
        {
            get
            {
                return !IsLinearKeyframe;
            }
            set
            {
                IsLinearKeyframe = !value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            TextBox textbox = sender as TextBox;
            if (textbox != null)
            {
                string strVal = textbox.Text;
                // Lets partial input stand while typing, such as "-" or a lone "," in a
                // comma-decimal culture.
                if (strVal != "-" &&
                    strVal != string.Empty &&
                    strVal != decimalSeparator &&
                    strVal != "-" + decimalSeparator)
                {
                    // Check for a valid signed floating point
                    string pattern = @"^[-]?\d*(\" + decimalSeparator + ")?\\d*$";

                    // The pattern allows an optional minus, digits, at most one separator, then
                    // digits. "1.2.3" or "1a" fails, so the text becomes "0.5" with the caret at
                    // the end.
                    if (!Regex.IsMatch(strVal, pattern))
                    {
                        // Has additional chars, reset it to the default value
                        string newVal = string.Format("{0:0.0}", DefaultDuration);
                        textbox.Text = newVal;
                        textbox.Select(newVal.Length, 0);
                    }
                }
            }
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            if (textbox != null)
            {
                // Normalizes the text, so "3." becomes "3.0", and "-" or an empty box becomes
                // "0.5".
                string newVal = string.Format("{0:0.0}", GetTextBoxValue(textbox));
                textbox.Text = newVal;
                textbox.Select(newVal.Length, 0);
            }
        }

        private void OnIncrease(object sender, RoutedEventArgs e)
        {
            double cur = GetTextBoxValue(Duration);
            // There is no upper bound, so "0.5" becomes "0.6".
            double newVal = cur + 0.1d;
            Duration.Text = string.Format("{0:0.0}", newVal);
        }

        private void OnDecrease(object sender, RoutedEventArgs e)
        {
            double cur = GetTextBoxValue(Duration);
            double newVal = cur - 0.1d;
            // Clamps at zero, so "0.0" stays "0.0" and a typed "-2" becomes "0.0".
            if (newVal < 0d)
                newVal = 0d;
            Duration.Text = string.Format("{0:0.0}", newVal);
        }

        private double GetTextBoxValue(TextBox textbox)
        {
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            string strVal = textbox.Text;

            double curValue = DefaultDuration;

            string pattern = @"^[-]?\d*(\" + decimalSeparator + ")?\\d*$";

            if (Regex.IsMatch(strVal, pattern) &&
                strVal != decimalSeparator &&
                strVal != string.Empty &&
                strVal != "-" &&
                strVal != "-" + decimalSeparator)
            {
                // Parses with the current culture, which matches the separator in the pattern.
                // Negative text such as "-1.5" yields -1.5.
                curValue = Convert.ToDouble(strVal);
            }

            return curValue;
        }

        public double GetDuration()
        {
            // Reads the live text, so text that has not yet been normalized by focus loss is still
            // parsed the same way.
            return GetTextBoxValue(Duration);
        }
    }
}
