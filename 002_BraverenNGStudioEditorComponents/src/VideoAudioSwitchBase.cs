/*
 * Base control for a clip's video/audio switch, holding the clip's source-category mode (Both,
 * Video or Audio). Subclasses call the two toggle methods. Any change of SourceCategoryMode fires
 * its callback, which recomputes two private button-state values and the public VideoMode flag.
 * IsVideo and HasAudio both gate the way back to Both. The callbacks for IsVideo, HasAudio and
 * IsPlayable do nothing, so changing those properties recomputes nothing.
 */
using Braveren.PinnacleServices;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class VideoAudioSwitchBase : UserControl
    {
        /// <summary>
        /// Defaults to true and is written here only by UpdateVideoMode.
        /// </summary>
        public static readonly DependencyProperty VideoModeProperty =
            DependencyProperty.Register("VideoMode", typeof(bool), typeof(VideoAudioSwitchBase),
                new FrameworkPropertyMetadata(true));
        public bool VideoMode
        {
            get { return (bool)GetValue(VideoModeProperty); }
            set { SetValue(VideoModeProperty, value); }
        }


        /// <summary>
        /// Defaults to true; together with HasAudio it must be true for either toggle to return to
        /// Both.
        /// </summary>
        public static readonly DependencyProperty IsVideoProperty =
            DependencyProperty.Register("IsVideo", typeof(bool), typeof(VideoAudioSwitchBase),
                new FrameworkPropertyMetadata(true, IsVideoPropertyChangedCallback));
        public bool IsVideo
        {
            get { return (bool)GetValue(IsVideoProperty); }
            set { SetValue(IsVideoProperty, value); }
        }
        private static void IsVideoPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }


        public static readonly DependencyProperty HasAudioProperty =
            DependencyProperty.Register("HasAudio", typeof(bool), typeof(VideoAudioSwitchBase),
                new FrameworkPropertyMetadata(true, HasAudioPropertyChangedCallback));
        public bool HasAudio
        {
            get { return (bool)GetValue(HasAudioProperty); }
            set { SetValue(HasAudioProperty, value); }
        }
        private static void HasAudioPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }


        /// <summary>
        /// Defaults to true and is not read by this class.
        /// </summary>
        public static readonly DependencyProperty IsPlayableProperty =
           DependencyProperty.Register("IsPlayable", typeof(bool), typeof(VideoAudioSwitchBase),
               new FrameworkPropertyMetadata(true, PPropertyChangedCallback));
        public bool IsPlayable
        {
            get { return (bool)GetValue(IsPlayableProperty); }
            set { SetValue(IsPlayableProperty, value); }
        }
        private static void PPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }


        /// <summary>
        /// WPF runs the callback only when the value actually changes, so the default value alone
        /// never computes the button states or VideoMode. The button states stay 0 and VideoMode
        /// stays true until the first change.
        /// </summary>
        public static readonly DependencyProperty SourceCategoryModeProperty =
            DependencyProperty.Register("SourceCategoryMode", typeof(SourceCategories), typeof(VideoAudioSwitchBase),
                new FrameworkPropertyMetadata(default(SourceCategories), SourceCategoryModePropertyChangedCallback));
        public SourceCategories SourceCategoryMode
        {
            get { return (SourceCategories)GetValue(SourceCategoryModeProperty); }
            set { SetValue(SourceCategoryModeProperty, value); }
        }
        private static void SourceCategoryModePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast yields null for any object that is not this control, and then nothing is
            // updated.
            VideoAudioSwitchBase self = d as VideoAudioSwitchBase;
            if (self != null)
            {
                self.UpdateAudioVideoButtonState();
                self.UpdateVideoMode();
            }
        }

        /// <summary>
        /// Private state set by UpdateAudioVideoButtonState: 1 when the mode is Both or Video,
        /// otherwise 0.
        /// </summary>
        private static readonly DependencyProperty AudioButtonStateProperty =
           DependencyProperty.Register("AudioButtonState", typeof(int), typeof(VideoAudioSwitchBase), new FrameworkPropertyMetadata(((int)0)));
        private int AudioButtonState
        {
            get { return (int)GetValue(AudioButtonStateProperty); }
            set { SetValue(AudioButtonStateProperty, value); }
        }

        /// <summary>
        /// Private state set by UpdateAudioVideoButtonState: 1 when the mode is Both or Audio,
        /// otherwise 0.
        /// </summary>
        private static readonly DependencyProperty VideoButtonStateProperty =
            DependencyProperty.Register("VideoButtonState", typeof(int), typeof(VideoAudioSwitchBase), new FrameworkPropertyMetadata(((int)0)));
        private int VideoButtonState
        {
            get { return (int)GetValue(VideoButtonStateProperty); }
            set { SetValue(VideoButtonStateProperty, value); }
        }

        public VideoAudioSwitchBase()
        {

        }

        /// <summary>
        /// Both becomes Video. Video goes back to Both only when IsVideo and HasAudio are true,
        /// e.g. a clip with HasAudio false stays in Video. Any other mode is left unchanged.
        /// </summary>
        protected void ToggleVideoClipRoutingMode()
        {
            if (SourceCategoryMode == SourceCategories.Both)
            {
                SourceCategoryMode = SourceCategories.Video;
            }
            else if (SourceCategoryMode == SourceCategories.Video && IsVideo && HasAudio)
            {
                SourceCategoryMode = SourceCategories.Both;
            }
        }

        /// <summary>
        /// Mirrors the video toggle: Both becomes Audio, and Audio returns to Both only when
        /// IsVideo and HasAudio are true.
        /// </summary>
        protected void ToggleAudioClipRoutingMode()
        {
            if (SourceCategoryMode == SourceCategories.Both)
            {
                SourceCategoryMode = SourceCategories.Audio;
            }
            else if (SourceCategoryMode == SourceCategories.Audio && IsVideo && HasAudio)
            {
                SourceCategoryMode = SourceCategories.Both;
            }
        }

        protected void UpdateAudioVideoButtonState()
        {
            // Both gives audio 1 and video 1, Video gives audio 1 and video 0, and Audio gives
            // audio 0 and video 1. Any other value gives 0 to both.
            if ((SourceCategoryMode == SourceCategories.Both) || (SourceCategoryMode == SourceCategories.Video))
            {
                AudioButtonState = 1;
            }
            else
            {
                AudioButtonState = 0;
            }

            if ((SourceCategoryMode == SourceCategories.Both) || (SourceCategoryMode == SourceCategories.Audio))
            {
                VideoButtonState = 1;
            }
            else
            {
                VideoButtonState = 0;
            }
        }

        protected void UpdateVideoMode()
        {
            bool videoMode;
            // Only Video yields false. Both, Audio and any other value yield true.
            if ((SourceCategoryMode == SourceCategories.Both) || (SourceCategoryMode == SourceCategories.Audio))
            {
                videoMode = true;
            }
            else if (SourceCategoryMode == SourceCategories.Video)
            {
                videoMode = false;
            }
            else
            {
                videoMode = true;
            }

            // Writes VideoMode only when the computed value differs from the current one.
            if (videoMode != VideoMode)
            {
                VideoMode = videoMode;
            }
        }
    }
}
