using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The header shown beside one group of adjacent mask tracks: its height spans the group and
    /// its top margin is the gap since the bottom of the previous header.
    /// </summary>
    public class MaskTrackHeader : Model
    {
        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }

        // Held boxed, so that the header, a model, loads without the WPF presentation assemblies.
        private object _margin = new Thickness();
        public Thickness Margin
        {
            get { return (Thickness)_margin; }
            set
            {
                if ((Thickness)_margin != value)
                {
                    _margin = value;
                    OnPropertyChanged("Margin");
                }
            }
        }

        private bool _isAboveMainTrack;
        /// <summary>
        /// True when the track right after the group is the main track.
        /// </summary>
        public bool IsAboveMainTrack
        {
            get { return _isAboveMainTrack; }
            set
            {
                if (_isAboveMainTrack != value)
                {
                    _isAboveMainTrack = value;
                    OnPropertyChanged("IsAboveMainTrack");
                }
            }
        }
    }
}
