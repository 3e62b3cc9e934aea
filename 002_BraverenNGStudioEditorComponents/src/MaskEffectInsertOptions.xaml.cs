/*
 * Dialog window holding a single boolean option, IsInsertToMaskArea, which starts as true. The
 * setter raises PropertyChanged only when the value actually changes, which keeps XAML bindings in
 * step without redundant notifications. The OK and Cancel handlers set DialogResult; on a window
 * shown with ShowDialog this closes it and tells the caller whether to read the option.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskEffectInsertOptions : BraverenWindow, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        #endregion

        private bool _isInsertToMaskArea = true;

        public MaskEffectInsertOptions()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public bool IsInsertToMaskArea
        {
            get
            {
                return _isInsertToMaskArea;
            }
            set
            {
                if (_isInsertToMaskArea != value)
                {
                    _isInsertToMaskArea = value;
                    OnPropertyChanged("IsInsertToMaskArea");
                }
            }
        }
    }
}
