/*
 * Keeps a mask effect's name and index as a bindable item. Each setter raises PropertyChanged only
 * when the new value differs from the stored one.
 */
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MaskEffectStruct : INotifyPropertyChanged
    {
        private string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Starts at -1. Assigning this public field directly skips the Index setter, so no
        /// PropertyChanged is raised.
        /// </summary>
        public int _index = -1;

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes the given name through unchanged and does nothing when no handler is attached.
        /// </summary>
        public void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
