/*
 * Holds the current 360 frame description together with a dragging flag and a parent model
 * reference. Listeners are told about changes through the event names "Update" and "Parameters"
 * rather than through real property names.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using Braveren.NGStudio.Api.MovieEditor;
using System.Runtime.CompilerServices;
using System.Windows.Media.Animation;
using Braveren.NGStudio.CoreServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class Video360FrameModel : INotifyPropertyChanged
    {
        private FrameControlDescribe_360 _values = new FrameControlDescribe_360();

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propname)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
        }

        public FrameControlDescribe_360 Describe
        {
            get { return _values; }
        }

        /// <summary>
        /// Replaces the description and always raises "Update"; it raises "Parameters" as well only
        /// when isControlChange is set.
        /// </summary>
        public void SetParameters(FrameControlDescribe_360 value, bool isControlChange = false)
        {
            _values = value;
            Update();
            if (isControlChange)
            {
                OnPropertyChanged("Parameters");
            }
        }

        private bool _Dragging = false;

        public bool Dragging
        {
            get
            {
                return _Dragging;
            }
            set
            {
                // Raises "Parameters" only on a real change. No "Dragging" notice is sent, so
                // bindings to Dragging itself are not refreshed by it.
                if (_Dragging != value)
                {
                    _Dragging = value;
                    OnPropertyChanged("Parameters");
                }
            }
        }

        private Braveren.NGStudio.Api.MovieEditor.IVideo360Model _parentModel;

        public Braveren.NGStudio.Api.MovieEditor.IVideo360Model ParentModel
        {
            get
            {
                return _parentModel;
            }
        }

        /// <summary>
        /// Only stores the reference that ParentModel returns; no event is raised.
        /// </summary>
        public void Init(Braveren.NGStudio.Api.MovieEditor.IVideo360Model parentModel)
        {
            _parentModel = parentModel;
        }

        public void Update()
        {
            OnPropertyChanged("Update");
        }


    }
}
