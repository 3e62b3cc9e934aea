/*
 * Handles the video and audio buttons of the switch: each click toggles that track's clip routing
 * mode and then calls UpdateVideoMode, so the shown mode follows the toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for VideoAudioSwitch.xaml
    /// </summary>
    public partial class VideoAudioSwitch : VideoAudioSwitchBase
    {
        public VideoAudioSwitch()
        {
            InitializeComponent();
        }
        private void btVideo_Click(object sender, RoutedEventArgs e)
        {
            ToggleVideoClipRoutingMode();
            // Must follow the toggle so it reads the new routing mode.
            UpdateVideoMode();
        }
        private void btAudio_Click(object sender, RoutedEventArgs e)
        {
            ToggleAudioClipRoutingMode();
            UpdateVideoMode();
        }

    }
}
