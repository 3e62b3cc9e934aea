/*
 * Acts as the view-model for the voice-over recording dialog. The constructor binds a
 * VoiceOverControl to this object. Initialize loads the saved folder, file name and mute choice
 * from VoiceOverModel and passes the model's recording and level changes on to the UI under the
 * same property names. OpenModal shows the control in a modal window. Setting
 * IsVoiceOverToolOpened to true stops playback, adds a narration track and starts the audio meter;
 * setting it to false stops any recording and resets the model. ToggleRecCommand starts a
 * recording with a beep now, another after one second and another after two seconds, and the
 * model's RecordingStopped event leads to a keep-or-discard prompt. Folder choice goes through a
 * shell dialog whose OK button follows IsFixedDrive, which rejects removable and CD drives.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.AppFramework;
    using Braveren.AppFramework.InterOp;
    using Braveren.AppFramework.WPF;
    using Braveren.AppFramework.WPF.Shell;
    using Braveren.NGStudio.Api;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Input;

    public class VoiceOverView : View
    {
        /// <summary>
        /// The single control shown by every OpenModal call. Its DataContext is this view, so its
        /// bindings read the properties and commands below.
        /// </summary>
        private FrameworkElement _uiElement;

        /// <summary>
        /// Current directory.
        /// </summary>
        private string _currentDirectory;

        /// <summary>
        /// Current filename.
        /// </summary>
        private string _currentFilename;

        /// <summary>
        /// Mute all audio during recording.
        /// </summary>
        private bool _muteAllAudio;

        /// <summary>
        /// Mute all audio control enabled state.
        /// </summary>
        private bool _muteAllAudioControlEnabled;

        /// <summary>
        /// Audio in volume level.
        /// </summary>
        private double _audioInVolumeLevel;

        /// <summary>
        /// Range length.
        /// </summary>
        private double _rangeLength;

        /// <summary>
        /// Range start.
        /// </summary>
        private double _rangeStart;

        /// <summary>
        /// Is VoiceOverTool opened.
        /// </summary>
        private bool _isVoiceOverToolOpened;

        /// <summary>
        /// Pulsed true then back to false by StartCountDownAnimation, so it rests at false between
        /// recordings.
        /// </summary>
        private bool _isCountDownAnimationShouldStart;
        private ICommand _toggleRecCommand;
        /// <summary>
        /// The folder command is re-queried through OnCanExecuteChanged whenever the recording
        /// state, directory or file name changes.
        /// </summary>
        private ModelCommand _changeFolderCommand;

        public VoiceOverView()
        {
            // The record toggle gets no can-execute callback. The folder command is gated by
            // CanExecuteChangeFolderCommand, so the folder cannot change during preroll or
            // recording.
            _toggleRecCommand = new ModelCommand(new ModelCommandExecute(this.ExecuteToggleRecCommand), null);
            _changeFolderCommand = new ModelCommand(new ModelCommandExecute(this.ExecuteChangeFolderCommand), new ModelCommandCanExecute(this.CanExecuteChangeFolderCommand));

            // Setup our ui element for this view.
            _uiElement = new VoiceOverControl();
            // Bindings in the control such as ToggleRecCommand, CurrentDirectory and AudioLevel
            // resolve against this instance.
            _uiElement.DataContext = this;

            // fix for TIP9926
            _uiElement.Margin = new Thickness(-9.0);
        }

        #region IView Implementation

        /// <summary>
        /// base.Initialize must run first because the VoiceOverModel property casts the Model it
        /// sets. The order after that is: register as the model's ViewModel, load settings,
        /// subscribe to events, then push one IsRecording update.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // Gives the model a back-reference to this view; Shutdown sets it back to null.
            VoiceOverModel.ViewModel = this;
            // Try to get settings
            CurrentDirectory = VoiceOverModel.LoadSettingVoiceOverDirectory();
            // A saved directory that is empty or on a removable or CD drive is replaced by the
            // user's My Music folder. For example, a saved folder on a USB stick falls back to My
            // Music.
            if (string.IsNullOrEmpty(CurrentDirectory)
                || !IsFixedDrive(CurrentDirectory))
            {
                CurrentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            }

            // The saved file name may be empty; ExecuteToggleRecCommand fills in the model's
            // default name at record time in that case.
            CurrentFilename = VoiceOverModel.LoadSettingVoiceOverFilename();
            MuteAllAudio = VoiceOverModel.LoadSettingMuteAllAudioDuringRecording();

            VoiceOverModel.PropertyChanged += VoiceOverModelPropertyChanged;
            VoiceOverModel.RecordingStopped += VoiceOverModel_RecordingStopped;

            // Simulates an IsRecording change so the mute control's enabled state and the folder
            // command match the model's current state before any real event arrives.
            VoiceOverModelPropertyChanged(this, new PropertyChangedEventArgs("IsRecording"));
        }

        public override void Shutdown()
        {
            // Stops reacting to model property changes and drops the model's back-reference to
            // this view before the base class shuts down.
            VoiceOverModel.PropertyChanged -= VoiceOverModelPropertyChanged;
            VoiceOverModel.ViewModel = null;

            base.Shutdown();
        }

        /// <summary>
        /// Each handled model property name is also the name of a pass-through property on this
        /// view, so raising the same name refreshes bindings that read through to the model. Names
        /// not listed here are ignored.
        /// </summary>
        private void VoiceOverModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsRecording":
                    // The mute checkbox is disabled during preroll or recording, but this is
                    // recomputed only when IsRecording changes.
                    bool activeState = VoiceOverModel.IsPrerollState || VoiceOverModel.IsRecording;
                    MuteAllAudioControlEnabled = !activeState;
                    _changeFolderCommand.OnCanExecuteChanged();

                    OnPropertyChanged(e.PropertyName);
                    break;
                case "IsPrerollState":
                    _changeFolderCommand.OnCanExecuteChanged();

                    OnPropertyChanged(e.PropertyName);
                    break;
                case "AudioInCurrentLevel":
                    // Property directly from Model
                    OnPropertyChanged(e.PropertyName);
                    break;
                case "AudioLevel":
                    // Property directly from Model
                    OnPropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// The user decides whether to keep or discard the just-recorded file; see AskAndSave.
        /// </summary>
        private void VoiceOverModel_RecordingStopped(object sender, EventArgs e)
        {
            AskAndSave();
        }

        //
        // View
        //
        public override string ViewName
        {
            get
            {
                return "VoiceOverView";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _uiElement;
            }
        }

        #endregion

        #region Commands

        public ICommand ToggleRecCommand
        {
            get
            {
                return _toggleRecCommand;
            }
        }

        /// <summary>
        /// When not recording, this fills in a default file name if none is set, asks the model to
        /// start recording, pulses the countdown animation and beeps three times at 0, 1 and 2
        /// seconds. If StartRecord throws VoiceOverException, none of the animation or beeps happen
        /// and only the message box appears. When already recording, it asks the model to stop.
        /// </summary>
        private void ExecuteToggleRecCommand(object parameter)
        {
            if (!VoiceOverModel.IsRecording)
            {
                try
                {
                    if (string.IsNullOrEmpty(CurrentFilename))
                    {
                        SetDefaultFileName();
                    }

                    VoiceOverModel.StartRecord(CurrentDirectory, CurrentFilename, MuteAllAudio);

                    StartCountDownAnimation();

                    VoiceOverModel.MakeBeep();

                    // Each timer fires once (AutoReset false). With no SynchronizingObject set,
                    // Elapsed runs on a thread-pool thread, so these MakeBeep calls happen off the
                    // UI thread.
                    Timer firstBeepTimer = new Timer(1000) { AutoReset = false };
                    firstBeepTimer.Elapsed += (o, e) => VoiceOverModel.MakeBeep();
                    firstBeepTimer.Start();

                    Timer secondBeepTimer = new Timer(2000) { AutoReset = false };
                    secondBeepTimer.Elapsed += (o, e) => VoiceOverModel.MakeBeep();
                    secondBeepTimer.Start();
                }
                catch (VoiceOverException ex)
                {
                    MessageBox.Show(ex.Message, StringTranslator.GetString("MECNS.VoiceOverView.ExceptionMessageWindowCaption"));
                }
            }
            else
            {
                VoiceOverModel.StopRecord();
            }
        }

        /// <summary>
        /// Takes the model's default name and, through the setter, raises a CurrentFilename change
        /// when that name differs from the current one.
        /// </summary>
        public void SetDefaultFileName()
        {
            CurrentFilename = VoiceOverModel.DefaultVoiceOverFilename;       
        }

        public ICommand ChangeFolderCommand
        {
            get
            {
                return _changeFolderCommand;
            }
        }

        /// <summary>
        /// Shows a shell folder browser rooted at the drives list that returns only file-system
        /// folders. The owner handle comes from the window hosting the control; if the control is
        /// in no window, the dialog has no owner. A chosen path is taken only when it exists and
        /// passes IsFixedDrive; otherwise the previous directory stays without any message.
        /// </summary>
        private void ExecuteChangeFolderCommand(object parameter)
        {
            var dialog = new ShellFolderSelectDialog();
            dialog.DetailsFlags = ShellFolderSelectDialog.BrowseInfoFlag.BIF_RETURNONLYFSDIRS |
                                  ShellFolderSelectDialog.BrowseInfoFlag.BIF_NEWDIALOGSTYLE |
                                  ShellFolderSelectDialog.BrowseInfoFlag.BIF_VALIDATE ;

            // Initialized preselects the current directory or disables OK, and SelChanged turns OK
            // on or off for each newly selected folder.
            dialog.OnInitialized += new ShellFolderSelectDialog.InitializedHandler(OnShellFolderInitialized);
            dialog.OnSelChanged += new ShellFolderSelectDialog.SelChangedHandler(OnShellSelChanged);
            dialog.RootType = ShellFolderSelectDialog.RootTypeOptions.SpecialFolder;
            dialog.RootSpecialFolder = ShellAPI.CSIDL.DRIVES;

            var parentWindow = Window.GetWindow(_uiElement);
            if (parentWindow != null)
            {
                dialog.HwndOwner = new System.Windows.Interop.WindowInteropHelper(parentWindow).Handle;
            }

            var dialogResult = dialog.ShowDialog();
            // A null dialog result is treated like a cancel.
            if(dialogResult.GetValueOrDefault() == true)
            {
                if(System.IO.Directory.Exists(dialog.Path) && IsFixedDrive(dialog.Path))
                {
                    CurrentDirectory = dialog.Path;
                }
            }
        }

        private bool CanExecuteChangeFolderCommand(object parameter)
        {
            return !VoiceOverModel.IsPrerollState && !VoiceOverModel.IsRecording;
        }

        #endregion

        /// <summary>
        /// Computed on every read, with no change notification raised here. It is true only when an
        /// audio/video inspector panel model is registered and its VoiceOverInput is neither null
        /// nor empty.
        /// </summary>
        public bool IsRecordEnabled
        {
            get
            {
                IAudioVideoInspectorControlPanelModel model = PublicInterface.Get<IAudioVideoInspectorControlPanelModel>();
                if (model != null)
                {
                    string audioIOConnection = model.VoiceOverInput;

                    return audioIOConnection != null && !audioIOConnection.Equals(string.Empty);
                }

                return false;
            }
        }

        /// <summary>
        /// Directory is changed from GUI.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                return _currentDirectory;
            }

            set
            {
                // This setter and the ones below raise a notification only on a real change, so
                // assigning the same value again does nothing.
                if (_currentDirectory != value)
                {
                    _currentDirectory = value;

                    OnPropertyChanged("CurrentDirectory");

                    _changeFolderCommand.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// File name is changed from GUI.
        /// </summary>
        public string CurrentFilename
        {
            get
            {
                return _currentFilename;
            }

            set
            {
                if (_currentFilename != value)
                {
                    _currentFilename = value;
                    OnPropertyChanged("CurrentFilename");
                    _changeFolderCommand.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Mute all audio during recording is gotten/set from/to the GUI.
        /// </summary>
        public bool MuteAllAudio
        {
            get
            {
                return _muteAllAudio;
            }

            set
            {
                if (_muteAllAudio != value)
                {
                    _muteAllAudio = value;

                    OnPropertyChanged("MuteAllAudio");
                }
            }
        }

        /// <summary>
        /// Enabled state of mute all audio control is gotten from the GUI.
        /// </summary>
        public bool MuteAllAudioControlEnabled
        {
            get
            {
                return _muteAllAudioControlEnabled;
            }

            private set
            {
                if (_muteAllAudioControlEnabled != value)
                {
                    _muteAllAudioControlEnabled = value;

                    OnPropertyChanged("MuteAllAudioControlEnabled");
                }
            }
        }

        /// <summary>
        /// Voice over input audio volume level is gotten/set from/to the GUI.
        /// </summary>
        public double AudioInVolumeLevel
        {
            get
            {
                return _audioInVolumeLevel;
            }

            set
            {
                if (_audioInVolumeLevel != value)
                {
                    _audioInVolumeLevel = value;

                    OnPropertyChanged("AudioInVolumeLevel");
                }
            }
        }

        /// <summary>
        /// Range of inserting narration track is gotten/set from/to the GUI.
        /// </summary>
        public double RangeStart
        {
            get
            {
                return _rangeStart;
            }

            set
            {
                if (_rangeStart != value)
                {
                    _rangeStart = value;

                    OnPropertyChanged("RangeStart");
                }
            }
        }

        /// <summary>
        /// Range of inserting narration track is gotten/set from/to the GUI.
        /// </summary>
        public double RangeLength
        {
            get
            {
                return _rangeLength;
            }

            set
            {
                if (_rangeLength != value)
                {
                    _rangeLength = value;

                    OnPropertyChanged("RangeLength");
                }
            }
        }

        /// <summary>
        /// Notification for Voice Over Tool opening/closing.
        /// </summary>
        public bool IsVoiceOverToolOpened
        {
            get
            {
                return _isVoiceOverToolOpened;
            }

            // The open and close hooks run before the notification and only on an actual
            // transition, so setting true twice does not add a second narration track.
            set
            {
                if (_isVoiceOverToolOpened != value)
                {
                    _isVoiceOverToolOpened = value;

                    if (_isVoiceOverToolOpened)
                    {
                        OnVoiceOverOpened();
                    }
                    else
                    {
                        OnVoiceOverClosed();
                    }

                    OnPropertyChanged("IsVoiceOverToolOpened");
                }
            }
        }

        /// <summary>
        /// Picks the first active window of the application, or the main window if none is active,
        /// as owner of the voice-over window.
        /// </summary>
        private Window GetActionWindow()
        {
            Window window;

            foreach (Window w in Application.Current.Windows)
            {
                if (w.IsActive)
                {
                    window = w;
                    return window;
                }
            }

            return Application.Current.MainWindow;
        }

        /// <summary>
        /// If the model reports a protected narrator track, the user must confirm with OK (Cancel
        /// is the default) or nothing opens. Otherwise the tool is marked open, which runs
        /// OnVoiceOverOpened. The call then blocks in ShowDialog, and afterwards the tool is marked
        /// closed, which stops any recording and resets the model.
        /// </summary>
        public void OpenModal()
        {
            // TIP 9926 - Change confirmation question wording
            if (VoiceOverModel.IsExistProtectedNarratorTrack && 
                BraverenMessageBox.Show(Application.Current.MainWindow, StringTranslator.GetString("MECNS.VoiceOverView.ProtectedVoiceOver.AskCreateNewVoiceOverTrack"),
                                StringTranslator.GetString("MECNS.VoiceOverView.KeepRecordingCaption"),
                                    MessageBoxButton.OKCancel, MessageBoxResult.Cancel) != MessageBoxResult.OK)
            {
                return;
            }

            IsVoiceOverToolOpened = true;

            var window = new BraverenWindow()
                               {
                                   WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                   Content = UIElement,
                                   Style = (Style) Application.Current.FindResource("Skin02_MainDialogWindow_Style"),
                                   Owner = GetActionWindow(),
                                   SizeToContent = SizeToContent.WidthAndHeight,
                                   ShowInTaskbar = false,
                                   Title = StringTranslator.GetString("MECNS.VoiceOverWindow.Title")
                               };

            window.ShowDialog();

            // The same control is reused by later OpenModal calls, and a WPF element can have only
            // one logical parent, so it must be detached before it can go into a new window.
            window.Content = null; // break the logical tree
            window.Close();

            IsVoiceOverToolOpened = false;
        }

        /// <summary>
        /// Stops playback before adding a narration track and starting the meter. It then seeds
        /// AudioInCurrentLevel from the model's volume level; that setter writes straight back to
        /// the model.
        /// </summary>
        protected virtual void OnVoiceOverOpened()
        {
            VoiceOverModel.StopPlaying();
            VoiceOverModel.AddNarrationTrack();
            VoiceOverModel.StartAudioMeter();

            AudioInCurrentLevel = VoiceOverModel.GetVolumeLevel();
        }

        protected virtual void OnVoiceOverClosed()
        {
            // A recording still running when the window closes is stopped through the same command
            // the record button uses.
            if (IsRecording)
            {
                ToggleRecCommand.Execute(null);
            }

            VoiceOverModel.Reset();
            VoiceOverModel.StopPlaying();
            VoiceOverModel.StopAudioMeter();
        }

        /// <summary>
        /// Yes is the default answer. Yes keeps the file and saves the current directory, file name
        /// and mute choice, which the next Initialize loads back. No discards the file. If
        /// AcceptAudioFile throws VoiceOverException, the settings are not saved and the error is
        /// shown under a translated header.
        /// </summary>
        private void AskAndSave()
        {
            MessageBoxResult messageBoxResult;

            messageBoxResult = BraverenMessageBox.Show(Application.Current.MainWindow, StringTranslator.GetString("MECNS.VoiceOverView.KeepRecordingText"),
                                                StringTranslator.GetString("MECNS.VoiceOverView.KeepRecordingCaption"),
                                                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            try
            {
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    VoiceOverModel.AcceptAudioFile();

                    VoiceOverModel.SaveSettings(CurrentDirectory, CurrentFilename, MuteAllAudio);
                }
                else
                {
                    VoiceOverModel.RefuseAudioFile();
                }
            }
            catch (VoiceOverException ex)
            {
                MessageBox.Show(StringTranslator.GetString("MECNS.VoiceOverView.HandleException.ExceptionMessageHeader") +
                                Environment.NewLine + ex.Message,
                                StringTranslator.GetString("MECNS.VoiceOverView.ExceptionMessageWindowCaption"));
            }
        }

        public bool IsCountDownAnimationShouldStart
        {
            get
            {
                return _isCountDownAnimationShouldStart;
            }

            private set
            {
                if (_isCountDownAnimationShouldStart != value)
                {
                    _isCountDownAnimationShouldStart = value;

                    OnPropertyChanged("IsCountDownAnimationShouldStart");
                }
            }
        }

        /// <summary>
        /// Sets the flag to true and straight back to false, raising two notifications. Anything
        /// bound to the true value sees one rising edge per recording, and leaving the flag false
        /// lets the next call pulse again.
        /// </summary>
        private void StartCountDownAnimation()
        {
            if (!IsCountDownAnimationShouldStart)
            {
                IsCountDownAnimationShouldStart = true;
                IsCountDownAnimationShouldStart = false;
            }
        }

        #region Model

        /// <summary>
        /// These pass-throughs keep no state of their own. Their change notifications come from
        /// VoiceOverModelPropertyChanged.
        /// </summary>
        public bool IsPrerollState
        {
            get
            {
                return VoiceOverModel.IsPrerollState;
            }
        }

        public bool IsRecording
        {
            get
            {
                return VoiceOverModel.IsRecording;
            }
        }

        public double AudioInCurrentLevel
        {
            get
            {
                return VoiceOverModel.AudioInCurrentLevel;
            }
            set
            {
                VoiceOverModel.AudioInCurrentLevel = value;
            }
        }

        public AudioMeterLevels AudioLevel
        {
            get
            {
                return VoiceOverModel.AudioLevel;
            }
            set
            {
                VoiceOverModel.AudioLevel = value;
            }
        }

        /// <summary>
        /// Uses an "as" cast, so it yields null when Model is not a VoiceOverModel.
        /// VoiceOverViewFactory only ranks this view for VoiceOverModel and its subtypes.
        /// </summary>
        private VoiceOverModel VoiceOverModel
        {
            get
            {
                return Model as VoiceOverModel;
            }
        }

        /// <summary>
        /// When the current directory fails IsFixedDrive, OK starts disabled and nothing is
        /// preselected; otherwise the dialog opens on the current directory.
        /// </summary>
        private void OnShellFolderInitialized(ShellFolderSelectDialog sender, ShellFolderSelectDialog.InitializedEventArgs args)
        {
            if(!IsFixedDrive(CurrentDirectory))
            {
                sender.EnableOk(args.hwnd, false);
                return;
            }

            // TIP 10040: disable OK button for disabled folders
            sender.SetSelection(args.hwnd, CurrentDirectory);
        } 

        /// <summary>
        /// Turns the selected item's ID list into its parsing name through the desktop folder and
        /// StrRetToBSTR. Any nonzero result or empty name returns early and leaves OK as it was.
        /// Virtual shell folders yield "::{" names, which IsFixedDrive rejects.
        /// </summary>
        private void OnShellSelChanged(ShellFolderSelectDialog sender, ShellFolderSelectDialog.SelChangedEventArgs args)
        {
            IShellFolder desktopFolder = ShellAPI.GetDesktopFolder();
            if(desktopFolder == null)
            {
                return;
            }

            ShellAPI.STRRET strret;
            if (desktopFolder.GetDisplayNameOf(args.pidl, ShellAPI.SHGNO.SHGDN_FORPARSING, out strret) != 0)
            {
                return;
            }

            string displayPath;
            if (ShellAPI.StrRetToBSTR(ref strret, IntPtr.Zero, out displayPath) != 0
                || string.IsNullOrEmpty(displayPath))
            {
                return;
            }

            // OK follows the selected folder: off on a disallowed drive, on again on an allowed one.
            sender.EnableOk(args.hwnd, IsFixedDrive(displayPath));
        }

        /// <summary>
        /// Returns false for empty paths, shell namespace names, and paths on removable or CD
        /// drives; every other drive type, including network and unknown, counts as allowed. For
        /// example, "C:\Music" on a hard disk gives true, while a folder on a CD drive gives false.
        /// </summary>
        private bool IsFixedDrive(string path)
        {
            if(string.IsNullOrEmpty(path))
            {
                return false;
            }

            // TIP 10291 - Seeing seemingly random phantom drives: imbedded '\0' in path due to path parsing error
            // catches non network "virtual" folders paths and thus drive types such as "MyComputer-->CD Drive or Floppy"
            if (path.StartsWith("::{"))
            {
                return false;
            }

            // Path.GetPathRoot rejects paths that contain invalid characters, so any such
            // characters, such as an embedded '\0', are removed first.
            if(path.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                // clean path from any not allowed characters
                path = Path.GetInvalidPathChars().Aggregate(path, (current, c) => current.Replace(c.ToString(), ""));
            }

            // DriveType's values match the Win32 drive-type codes, so the result of GetDriveType
            // maps directly onto the enum.
            var driveType = (DriveType) Win32Import.GetDriveType(Path.GetPathRoot(path));

            // do not allow: REMOVABLE and CDROM drives
            if (driveType == DriveType.Removable || driveType == DriveType.CDRom)
            {
                return false;
            }

            // we are clear
            return true;
        }
        #endregion
    }
}
