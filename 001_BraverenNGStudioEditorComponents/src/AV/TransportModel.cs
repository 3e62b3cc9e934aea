using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Model of the transport controls: play, step, jump and the mark in/out range of the player
    /// it is given. Derived transports (trim editor, mask editor) refine the command handlers.
    /// </summary>
    public class TransportModel : Model, ITransportModel
    {
        private IPlayer _player;
        private bool _isPlayable;
        private bool _isEnabled = true;
        private bool _enableMarkInOut = true;
        private bool _isScrubbing;
        private bool _isAudioScrubbing;
        private MTime _markIn = MTime.Unassigned;
        private MTime _markOut = MTime.Unassigned;
        private bool _markInState;
        private bool _markOutState;
        private MTime _rangeStart = MTime.Unassigned;
        private MTime _rangeEnd = MTime.Unassigned;
        private PlaybackDisplayMode _playbackDisplayMode = PlaybackDisplayMode.None;

        public TransportModel()
        {
            TogglePlayCommand = new ModelCommand(ExecuteTogglePlay, HasPlayer);
            GoFirstCommand = new ModelCommand(p => Jump(true, p), HasPlayer);
            GoLastCommand = new ModelCommand(p => Jump(false, p), HasPlayer);
            StepForwardCommand = new ModelCommand(p => Step(1), HasPlayer);
            StepBackwardCommand = new ModelCommand(p => Step(-1), HasPlayer);
            SeekCommand = new ModelCommand(ExecuteSeek, HasPlayer);
            SetMarkInCommand = new ModelCommand(ExecuteSetMarkInCommand, CanMark);
            SetMarkOutCommand = new ModelCommand(ExecuteSetMarkOutCommand, CanMark);
            ResetMarkInCommand = new ModelCommand(ExecuteResetMarkInCommand, CanMark);
            ResetMarkOutCommand = new ModelCommand(ExecuteResetMarkOutCommand, CanMark);
            ResetMarkInOutCommand = new ModelCommand(ExecuteResetMarkInOutCommand, CanMark);
        }

        public ICommand TogglePlayCommand { get; private set; }
        public ICommand GoFirstCommand { get; private set; }
        public ICommand GoLastCommand { get; private set; }
        public ICommand StepForwardCommand { get; private set; }
        public ICommand StepBackwardCommand { get; private set; }
        public ICommand SeekCommand { get; private set; }
        public ICommand SetMarkInCommand { get; private set; }
        public ICommand SetMarkOutCommand { get; private set; }
        public ICommand ResetMarkInCommand { get; private set; }
        public ICommand ResetMarkOutCommand { get; private set; }
        public ICommand ResetMarkInOutCommand { get; private set; }

        public IPlayer Player { get { return _player; } }

        public MTime Position
        {
            get { return _player != null ? _player.Position : MTime.Unassigned; }
            set { Seek(value, 0, true); }
        }

        public MTime FrameLength { get { return _player != null ? _player.FrameLength : MTime.Unassigned; } }

        /// <summary>The jog or shuttle speed, 1 being normal forward play; 0 while not shuttling.</summary>
        public double JogShuttleSpeed { get; private set; }

        /// <summary>The position a seek is waiting for; zero when none is pending.</summary>
        public MTime WantSeekPosition { get; private set; }

        public bool IsTrimMode
        {
            get { return _isTrimMode; }
            set
            {
                if (_isTrimMode != value)
                {
                    _isTrimMode = value;
                    OnPropertyChanged("IsTrimMode");
                }
            }
        }
        private bool _isTrimMode;

        /// <summary>Whether the marks show the duration between them.</summary>
        public bool IsNeedMarkDuration { get; set; }

        public int LoopState { get; set; }

        public VideoFormat VideoFormat { get; set; }

        /// <summary>Run after a jump command has moved the position.</summary>
        public ExecuteJumpDelegate OnExecuteJump { get; set; }

        /// <summary>Asks for the start or end of the clip when a go-to-start or go-to-end needs it.</summary>
        public event TransPortGetStartEndEventHandler GetStartEnd;

        /// <summary>The range the transport moves in: Range_Start/Range_End where set, else the player's.</summary>
        private MTime RangeStart { get { return _rangeStart.IsAssigned ? _rangeStart : _player.Start; } }

        private MTime RangeEnd { get { return _rangeEnd.IsAssigned ? _rangeEnd : _player.End; } }

        public MTime Range_Start
        {
            get { return _rangeStart; }
            set { _rangeStart = value; OnPropertyChanged("Range_Start"); }
        }

        public MTime Range_End
        {
            get { return _rangeEnd; }
            set { _rangeEnd = value; OnPropertyChanged("Range_End"); }
        }

        public MTime MarkIn
        {
            get { return _markIn; }
            set
            {
                if (_markIn == value)
                    return;
                _markIn = value;
                OnPropertyChanged("MarkIn");
            }
        }

        public MTime MarkOut
        {
            get { return _markOut; }
            set
            {
                if (_markOut == value)
                    return;
                _markOut = value;
                OnPropertyChanged("MarkOut");
            }
        }

        public bool MarkInState
        {
            get { return _markInState; }
            set { _markInState = value; OnPropertyChanged("MarkInState"); }
        }

        public bool MarkOutState
        {
            get { return _markOutState; }
            set { _markOutState = value; OnPropertyChanged("MarkOutState"); }
        }

        public virtual PlaybackDisplayMode PlaybackDisplayMode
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

        public bool EnableMarkInOut
        {
            get { return _enableMarkInOut; }
            set { _enableMarkInOut = value; OnPropertyChanged("EnableMarkInOut"); OnCanExecuteChanged(); }
        }

        public bool IsPlayable
        {
            get { return _isPlayable; }
            set { _isPlayable = value; OnPropertyChanged("IsPlayable"); }
        }

        /// <summary>False while the transport is to stay off, as during a voice-over recording.</summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public bool IsScrubbing
        {
            get { return _isScrubbing; }
            set { _isScrubbing = value; OnPropertyChanged("IsScrubbing"); }
        }

        public bool IsAudioScrubbing
        {
            get { return _isAudioScrubbing; }
            set { _isAudioScrubbing = value; OnPropertyChanged("IsAudioScrubbing"); }
        }

        public bool IsPlayerAtStartPos { get { return _player != null && Position <= RangeStart; } }

        public bool IsPlayerAtEndPos { get { return _player != null && Position >= RangeEnd; } }

        public void SetPlayer(IPlayer player, bool playable)
        {
            SetPlayer(player, playable, MTime.Unassigned);
        }

        public void SetPlayer(IPlayer player, bool playable, MTime initialPosition)
        {
            if (_player != null)
                _player.PropertyChanged -= OnPlayerPropertyChanged;
            _player = player;
            if (_player != null)
            {
                _player.PropertyChanged += OnPlayerPropertyChanged;
                if (initialPosition.IsAssigned)
                    _player.Seek(initialPosition, true);
            }
            IsPlayable = playable && player != null;
            OnPropertyChanged("Player");
            OnPropertyChanged("Position");
            OnCanExecuteChanged();
        }

        /// <summary>Moves the player to pos, kept inside the transport's range.</summary>
        public void Seek(MTime pos, int seekId, bool firstSeek)
        {
            if (_player == null || pos.IsUnassigned)
                return;
            if (pos < RangeStart)
                pos = RangeStart;
            if (pos > RangeEnd)
                pos = RangeEnd;
            _player.Seek(pos, true);
        }

        public override bool Shutdown()
        {
            SetPlayer(null, false);
            return base.Shutdown();
        }

        protected virtual void ExecuteTogglePlay(object parameter)
        {
            if (_player.IsPlaying)
                _player.Pause();
            else if (IsPlayable)
                _player.Play();
        }

        /// <summary>A mark in at or after the mark out drops the mark out.</summary>
        protected virtual void ExecuteSetMarkInCommand(object parameter)
        {
            MarkIn = Position;
            MarkInState = true;
            if (MarkOut.IsAssigned && MarkOut <= MarkIn)
                ExecuteResetMarkOutCommand(parameter);
        }

        /// <summary>A mark out at or before the mark in drops the mark in.</summary>
        protected virtual void ExecuteSetMarkOutCommand(object parameter)
        {
            MarkOut = Position;
            MarkOutState = true;
            if (MarkIn.IsAssigned && MarkIn >= MarkOut)
                ExecuteResetMarkInCommand(parameter);
        }

        protected virtual void ExecuteResetMarkInCommand(object parameter)
        {
            MarkIn = MTime.Unassigned;
            MarkInState = false;
        }

        protected virtual void ExecuteResetMarkOutCommand(object parameter)
        {
            MarkOut = MTime.Unassigned;
            MarkOutState = false;
        }

        protected virtual void ExecuteResetMarkInOutCommand(object parameter)
        {
            ExecuteResetMarkInCommand(parameter);
            ExecuteResetMarkOutCommand(parameter);
        }

        /// <summary>
        /// Seeks to the seconds the parameter gives: a string (in the current culture, as the
        /// senders format it), an int or a double; text that is no number and any other value
        /// are ignored.
        /// </summary>
        private void ExecuteSeek(object parameter)
        {
            double seconds;
            if (parameter is string)
            {
                if (double.TryParse((string)parameter, NumberStyles.Float, CultureInfo.CurrentCulture, out seconds))
                    Seek(new MTime(seconds), 0, false);
            }
            else if (parameter is int || parameter is double)
                Seek(new MTime(System.Convert.ToDouble(parameter)), 0, false);
        }

        /// <summary>
        /// Goes to the start or the end of the range: GetStartEnd is raised first so its handlers
        /// can set the range, and OnExecuteJump runs once the position has moved.
        /// </summary>
        private void Jump(bool toStart, object parameter)
        {
            if (GetStartEnd != null)
                GetStartEnd(this, EventArgs.Empty);
            Seek(toStart ? RangeStart : RangeEnd, 0, true);
            if (OnExecuteJump != null)
                OnExecuteJump(parameter);
        }

        /// <summary>
        /// Tells the buttons bound to the commands that what they can execute may have changed
        /// (a player came or went, mark in/out was switched).
        /// </summary>
        private void OnCanExecuteChanged()
        {
            foreach (ICommand command in new[] { TogglePlayCommand, GoFirstCommand, GoLastCommand, StepForwardCommand, StepBackwardCommand, SeekCommand,
                                                 SetMarkInCommand, SetMarkOutCommand, ResetMarkInCommand, ResetMarkOutCommand, ResetMarkInOutCommand })
                ((ModelCommand)command).OnCanExecuteChanged();
        }

        private void Step(int frames)
        {
            Seek(Position + FrameLength * frames, 0, false);
        }

        private bool HasPlayer(object parameter)
        {
            return _player != null;
        }

        private bool CanMark(object parameter)
        {
            return _player != null && EnableMarkInOut;
        }

        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != _player)
                return;
            OnPropertyChanged(e.PropertyName);
            if (e.PropertyName == "Position")
            {
                OnPropertyChanged("IsPlayerAtStartPos");
                OnPropertyChanged("IsPlayerAtEndPos");
            }
            // Play runs at normal forward speed, 1; a pause stops it, 0.
            if (e.PropertyName == "IsPlaying")
            {
                JogShuttleSpeed = _player.IsPlaying ? 1 : 0;
                OnPropertyChanged("JogShuttleSpeed");
            }
        }
    }
}
