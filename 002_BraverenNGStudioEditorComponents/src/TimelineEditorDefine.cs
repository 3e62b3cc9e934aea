using System.ComponentModel;

namespace TimelineEditor
{
    /// <summary>
    /// The media editor's layout shared by its tabs: the width of the effect list beside the
    /// keyframe strips, one for the transition tab and one for the others, which the user drags;
    /// the keyframe strips keep at least MinKeyframeListWidth.
    /// </summary>
    public class TimelineEditorDefine : INotifyPropertyChanged
    {
        private static readonly TimelineEditorDefine _instance = new TimelineEditorDefine();
        private double _effectListWidth = 360;
        private double _transitionEffectListWidth = 360;

        public static TimelineEditorDefine Instance
        {
            get { return _instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double MinKeyframeListWidth
        {
            get { return 150; }
        }

        public double EffectListWidth
        {
            get { return _effectListWidth; }
            set
            {
                if (_effectListWidth != value)
                {
                    _effectListWidth = value;
                    OnPropertyChanged("EffectListWidth");
                }
            }
        }

        public double TransitionEffectListWidth
        {
            get { return _transitionEffectListWidth; }
            set
            {
                if (_transitionEffectListWidth != value)
                {
                    _transitionEffectListWidth = value;
                    OnPropertyChanged("TransitionEffectListWidth");
                }
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
