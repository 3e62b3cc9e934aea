/*
 * Base control for movie editor player bars. It holds the clip name, dirty and read-only flags,
 * playback range and timing values, and the seek and full-screen commands as dependency properties
 * that derived bars and their templates bind to. DisplayedClipText is the one value built in code.
 * It is a plain getter, so the change callbacks of its three source properties raise
 * PropertyChanged for it to keep bindings current. The remaining properties only store values;
 * nothing here validates their ranges or acts on them.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.InfrastructureServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MovieEditorPlayerBarBase : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// With the empty-string default and no name set, DisplayedClipText holds only the markers,
        /// e.g. "*" for a dirty clip.
        /// </summary>
        public static readonly DependencyProperty ClipNameProperty =
        DependencyProperty.Register("ClipName", typeof(string), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        "", OnClipNameChanged));

        /// <summary>
        /// Composed on each read as the name, then * when dirty, then the read-only text in
        /// brackets. For example, ClipName "Intro", dirty and read-only gives "Intro* [x]", where x
        /// is the string StringTranslator returns for MECNS.ClipReadOnly.
        /// </summary>
        public string DisplayedClipText
        {
            get
            {
                StringBuilder TextBuilder = new StringBuilder();
                TextBuilder.Append(ClipName);

                if (IsClipDirty)
                {
                    TextBuilder.Append("*");
                }
                if (IsClipReadOnly)
                {
                    // The leading space keeps the bracketed label apart from the name or asterisk.
                    TextBuilder.AppendFormat(" [{0}]", StringTranslator.GetString("MECNS.ClipReadOnly"));
                }

                return TextBuilder.ToString();
            }
        }

        public string ClipName
        {
            get { return (string)GetValue(ClipNameProperty); }
            set { SetValue(ClipNameProperty, value); }
        }

        /// <summary>
        /// DisplayedClipText is not a dependency property, so bindings to it would not refresh
        /// without this notification.
        /// </summary>
        private static void OnClipNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MovieEditorPlayerBarBase Player = (MovieEditorPlayerBarBase)d;
            Player.OnPropertyChanged("DisplayedClipText");
        }

        public static readonly DependencyProperty IsClipDirtyProperty =
        DependencyProperty.Register("IsClipDirty", typeof(bool), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        false, OnIsClipDirtyChanged));

        public bool IsClipDirty
        {
            get { return (bool)GetValue(IsClipDirtyProperty); }
            set { SetValue(IsClipDirtyProperty, value); }
        }

        /// <summary>
        /// Same refresh of DisplayedClipText as for a ClipName change.
        /// </summary>
        private static void OnIsClipDirtyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MovieEditorPlayerBarBase Player = (MovieEditorPlayerBarBase)d;
            Player.OnPropertyChanged("DisplayedClipText");
        }

        public static readonly DependencyProperty IsClipReadOnlyProperty =
        DependencyProperty.Register("IsClipReadOnly", typeof(bool), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        false, OnIsClipReadOnlyChanged));

        public bool IsClipReadOnly
        {
            get { return (bool)GetValue(IsClipReadOnlyProperty); }
            set { SetValue(IsClipReadOnlyProperty, value); }
        }

        /// <summary>
        /// Same refresh of DisplayedClipText as for a ClipName change.
        /// </summary>
        private static void OnIsClipReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MovieEditorPlayerBarBase Player = (MovieEditorPlayerBarBase)d;
            Player.OnPropertyChanged("DisplayedClipText");
        }

        /// <summary>
        /// Stored only, with no change callback, so changes reach bindings through the dependency
        /// property system alone.
        /// </summary>
        public static readonly DependencyProperty IsTrimModeProperty =
        DependencyProperty.Register("IsTrimMode", typeof(bool), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        false));

        public bool IsTrimMode
        {
            get { return (bool)GetValue(IsTrimModeProperty); }
            set { SetValue(IsTrimModeProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a bar counts as playable until a binding or setter says otherwise.
        /// </summary>
        public static readonly DependencyProperty IsPlayableProperty =
        DependencyProperty.Register("IsPlayable", typeof(bool), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        true));

        public bool IsPlayable
        {
            get { return (bool)GetValue(IsPlayableProperty); }
            set { SetValue(IsPlayableProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed until a user of the control sets it.
        /// </summary>
        public static readonly DependencyProperty MenuButtonVisibilityProperty =
        DependencyProperty.Register("MenuButtonVisibility", typeof(Visibility), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        Visibility.Collapsed));

        public Visibility MenuButtonVisibility
        {
            get { return (Visibility)GetValue(MenuButtonVisibilityProperty); }
            set { SetValue(MenuButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to 0 and is not derived from any other property here.
        /// </summary>
        public static readonly DependencyProperty FrameRateProperty =
        DependencyProperty.Register("FrameRate", typeof(double), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        (double)0));

        public double FrameRate
        {
            get { return (double)GetValue(FrameRateProperty); }
            set { SetValue(FrameRateProperty, value); }
        }

        /// <summary>
        /// Position, Duration, MinTime and MaxTime all default to MTime(0), so a fresh bar has an
        /// empty range, and no ordering among the four is enforced.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
        DependencyProperty.Register("Position", typeof(MTime), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        new MTime(0)));

        public MTime Position
        {
            get { return (MTime)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static readonly DependencyProperty DurationProperty =
        DependencyProperty.Register("Duration", typeof(MTime), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        new MTime(0)));

        public MTime Duration
        {
            get { return (MTime)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public static readonly DependencyProperty MinTimeProperty =
        DependencyProperty.Register("MinTime", typeof(MTime), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        new MTime(0)));

        public MTime MinTime
        {
            get { return (MTime)GetValue(MinTimeProperty); }
            set { SetValue(MinTimeProperty, value); }
        }

        public static readonly DependencyProperty MaxTimeProperty =
        DependencyProperty.Register("MaxTime", typeof(MTime), typeof(MovieEditorPlayerBarBase), new FrameworkPropertyMetadata(
        new MTime(0)));

        public MTime MaxTime
        {
            get { return (MTime)GetValue(MaxTimeProperty); }
            set { SetValue(MaxTimeProperty, value); }
        }

        /// <summary>
        /// Left null by default, so the bar has no seek behaviour of its own until a command is
        /// supplied.
        /// </summary>
        public static readonly DependencyProperty SeekCommandProperty =
        DependencyProperty.Register("SeekCommand", typeof(ICommand), typeof(MovieEditorPlayerBarBase),
        new FrameworkPropertyMetadata(null));

        public ICommand SeekCommand
        {
            get { return (ICommand)GetValue(SeekCommandProperty); }
            set { SetValue(SeekCommandProperty, value); }
        }

        /// <summary>
        /// Registered under the name FullScreenCommand, the same as the wrapper below, so XAML and
        /// bindings use that name even though the field is called FullScreenProperty.
        /// </summary>
        public static readonly DependencyProperty FullScreenProperty =
        DependencyProperty.Register("FullScreenCommand", typeof(ICommand), typeof(MovieEditorPlayerBarBase),
        new FrameworkPropertyMetadata(null));

        public ICommand FullScreenCommand
        {
            get { return (ICommand)GetValue(FullScreenProperty); }
            set { SetValue(FullScreenProperty, value); }
        }
    }
}
