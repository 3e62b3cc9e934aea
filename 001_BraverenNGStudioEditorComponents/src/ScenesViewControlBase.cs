using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Scenes track list. Its items are the scenes of a ScenesList, laid out by
    /// ScenesViewCustomPanel over the visible time span set here, as the marker track's are.
    /// </summary>
    public class ScenesViewControlBase : BraverenListBox
    {
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(ScenesViewControlBase), new PropertyMetadata(0.0));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(ScenesViewControlBase), new PropertyMetadata(10.0));

        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register("PlayerPos", typeof(double), typeof(ScenesViewControlBase), new PropertyMetadata(0.0));

        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(ScenesViewControlBase), new PropertyMetadata(false));

        /// <summary>Start of the visible time span, in seconds; the panel places the scenes from it.</summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>Length of the visible time span, in seconds.</summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>The player's position, in seconds.</summary>
        public double PlayerPos
        {
            get { return (double)GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }

        /// <summary>Whether the player is being scrubbed.</summary>
        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }
    }
}
