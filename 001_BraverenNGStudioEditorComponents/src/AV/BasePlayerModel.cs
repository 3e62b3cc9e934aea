using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Model of the base player: loads a clip, document, file or snapshot into a player of the
    /// engine and forwards the player's changes; the player's notifications reach this model on
    /// the dispatcher of the thread that loaded it.
    /// </summary>
    public class BasePlayerModel : Model, IBasePlayerModel
    {
        private IPlayer _player;
        private IBaseClip _clip;
        private bool _isPlayable = true;
        private bool _isFullScreen;
        private PlaybackDisplayMode _playbackDisplayMode = PlaybackDisplayMode.None;
        private readonly ModelCommand _togglePlayCommand;

        public BasePlayerModel()
        {
            _togglePlayCommand = new ModelCommand(ExecuteTogglePlay, CanExecuteTogglePlay);
        }

        public IPlayer Player { get { return _player; } }

        public IBaseClip Clip { get { return _clip; } }

        public ICommand TogglePlayCommand { get { return _togglePlayCommand; } }

        public MTime Position
        {
            get { return _player != null ? _player.Position : MTime.Unassigned; }
            set { if (_player != null) _player.Seek(value, true); }
        }

        public MTime StartPos
        {
            get { return _player != null ? _player.Start : MTime.Unassigned; }
            set { if (_player != null) _player.Start = value; }
        }

        public MTime EndPos
        {
            get { return _player != null ? _player.End : MTime.Unassigned; }
            set { if (_player != null) _player.End = value; }
        }

        /// <summary>The quality the player renders in; the engine reads it when it plays.</summary>
        public PlaybackQuality PlaybackQualityMode { get; set; }

        /// <summary>Whether the whole clip plays, not only between its in and out points.</summary>
        public bool IgnoreClipInOut { get; set; }

        /// <summary>Shows the frames through the CPU rather than the graphics card.</summary>
        public bool ForceCPUDisplay { get; set; }

        public MTime FrameLength { get { return _player != null ? _player.FrameLength : MTime.Unassigned; } }

        public Size OriginalSize { get { return _player != null ? _player.VideoSize : Size.Empty; } }

        public bool IsAssetLoaded { get { return _player != null; } }

        public bool IsPlaying { get { return _player != null && _player.IsPlaying; } }

        public bool IsVideo { get { return _player != null && _player.HasVideo; } }

        public bool HasAudio { get { return _player != null && _player.HasAudio; } }

        public bool Mute
        {
            get { return _player != null && _player.Mute; }
            set { if (_player != null) _player.Mute = value; }
        }

        /// <summary>
        /// True while a video is loaded and shown as video; an audio-only source, or a video set out
        /// of video mode, shows its waveform instead.
        /// </summary>
        public bool VideoMode
        {
            get { return IsVideo && _videoMode; }
            set
            {
                if (_videoMode != value)
                {
                    _videoMode = value;
                    OnPropertyChanged("VideoMode");
                }
            }
        }
        private bool _videoMode = true;


        public bool EnableDoubleClick { get; set; }

        /// <summary>The window the player shows its frames in; the player's view hands it over.</summary>
        public IntPtr hWnd { get; set; }

        /// <summary>The window of the player this one keeps in step with (the trim editor's other monitor).</summary>
        public IntPtr SyncMasterHWnd { get; set; }

        public bool ForceRescaleForPreview { get; set; }

        public bool IgnoreFirstMenu { get; set; }

        public bool IsPlayable
        {
            get { return _isPlayable; }
            set
            {
                if (_isPlayable == value)
                    return;
                _isPlayable = value;
                OnPropertyChanged("IsPlayable");
                _togglePlayCommand.OnCanExecuteChanged();
            }
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set
            {
                if (_isFullScreen == value)
                    return;
                _isFullScreen = value;
                OnPropertyChanged("IsFullScreen");
            }
        }

        public PlaybackDisplayMode PlaybackDisplayMode
        {
            get { return _playbackDisplayMode; }
            set
            {
                if (_playbackDisplayMode == value)
                    return;
                _playbackDisplayMode = value;
                OnPropertyChanged("PlaybackDisplayMode");
            }
        }

        public void Play()
        {
            if (_player != null && IsPlayable)
                _player.Play();
        }

        public void SetClip(IBaseClip clip)
        {
            SetClip(clip, MTime.Unassigned);
        }

        public void SetClip(IBaseClip clip, MTime initialPosition)
        {
            _clip = clip;
            Load(clip, null, initialPosition);
        }

        public void SetClip(ITrack track, IBaseClip clip, bool entireTrack)
        {
            SetClip(track, clip, MTime.Unassigned, entireTrack);
        }

        /// <summary>Plays the whole track when entireTrack is set, otherwise the clip alone.</summary>
        public void SetClip(ITrack track, IBaseClip clip, MTime initialPosition, bool entireTrack)
        {
            _clip = clip;
            Load(entireTrack && track != null ? (object)track : clip, null, initialPosition);
        }

        /// <summary>An empty name unloads the file.</summary>
        public void SetFile(string fileName)
        {
            _clip = null;
            Load(string.IsNullOrEmpty(fileName) ? null : fileName, null, MTime.Unassigned);
        }

        public void SetDocument(IDocument document, object customPlayerInfo)
        {
            SetDocument(document, null, MTime.Unassigned, customPlayerInfo);
        }

        public void SetDocument(IDocument document, IBaseClip clip, MTime initialPosition, object customPlayerInfo)
        {
            _clip = clip;
            Load(document, customPlayerInfo, initialPosition);
        }

        public void SetEWPInput(IObjectSnapshot ewp, IBaseClip clip)
        {
            SetEWPInput(ewp, clip, MTime.Unassigned);
        }

        public void SetEWPInput(IObjectSnapshot ewp, IBaseClip clip, MTime initialPosition)
        {
            _clip = clip;
            Load(ewp, null, initialPosition);
        }

        /// <summary>Pauses playback; the player stays loaded.</summary>
        public void Suspend()
        {
            if (_player != null && _player.IsPlaying)
                _player.Pause();
        }

        /// <summary>Pauses playback and keeps the player open until Unload.</summary>
        public void SuspendClose()
        {
            Suspend();
        }

        /// <summary>Playback starts again through Play, so there is nothing more to resume.</summary>
        public void Resume()
        {
        }

        /// <summary>Releases the player.</summary>
        public void Unload()
        {
            Load(null, null, MTime.Unassigned);
        }

        public override bool Shutdown()
        {
            Load(null, null, MTime.Unassigned);
            return base.Shutdown();
        }

        /// <summary>
        /// Drops the current player and asks the engine for one of the new source; a null source,
        /// or no engine, leaves the model without a player.
        /// </summary>
        private void Load(object source, object customPlayerInfo, MTime initialPosition)
        {
            if (_player != null)
            {
                _player.PropertyChanged -= OnPlayerPropertyChanged;
                _player.Pause();
                _player = null;
            }
            IPlayerController controller = PublicInterface.Get<IPlayerController>();
            if (source != null && controller != null)
                _player = controller.CreatePlayer(source, customPlayerInfo, new UIDispatcher(Dispatcher.CurrentDispatcher));
            if (_player != null)
            {
                _player.PropertyChanged += OnPlayerPropertyChanged;
                _player.Seek(initialPosition.IsAssigned ? initialPosition : _player.Start, true);
            }
            OnPropertyChanged("Player");
            OnPropertyChanged("Clip");
            OnPropertyChanged("IsAssetLoaded");
            OnPropertyChanged("StartPos");
            OnPropertyChanged("EndPos");
            OnPropertyChanged("OriginalSize");
            OnPropertyChanged("Position");
            _togglePlayCommand.OnCanExecuteChanged();
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == _player)
                OnPropertyChanged(e.PropertyName);
        }

        private bool CanExecuteTogglePlay(object parameter)
        {
            return _player != null && IsPlayable;
        }

        private void ExecuteTogglePlay(object parameter)
        {
            if (_player.IsPlaying)
                _player.Pause();
            else
                Play();
        }
    }
}
