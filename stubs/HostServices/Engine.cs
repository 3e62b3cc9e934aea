// Stand-in for the host media engine's players: a plain player that keeps its range, position
// and play state and reports changes through the notification dispatcher it is given. It renders
// nothing.
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.PinnacleServices
{
    public class EnginePlayer : IPlayer
    {
        readonly IPlayerNotificationDispatcher _dispatcher;
        MTime _position;
        bool _isPlaying;

        public EnginePlayer(object source, IPlayerNotificationDispatcher dispatcher)
        {
            Source = source;
            _dispatcher = dispatcher;
            Start = MTime.Zero;
            End = MTime.Zero;
            FrameLength = new MTime(1.0 / 25);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Source { get; private set; }
        public MTime Start { get; set; }
        public MTime End { get; set; }
        public MTime FrameLength { get; set; }
        public Size VideoSize { get; set; }
        public bool HasVideo { get; set; }
        public bool HasAudio { get; set; }
        public bool Mute { get; set; }
        public bool IsPlaying { get { return _isPlaying; } }

        public MTime Position
        {
            get { return _position; }
            set { Seek(value, true); }
        }

        public void Play()
        {
            SetPlaying(true);
        }

        public void Pause()
        {
            SetPlaying(false);
        }

        public void Seek(MTime position, bool exact)
        {
            if (_position == position)
                return;
            _position = position;
            Notify("Position");
        }

        void SetPlaying(bool playing)
        {
            if (_isPlaying == playing)
                return;
            _isPlaying = playing;
            Notify("IsPlaying");
        }

        void Notify(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(name);
            if (_dispatcher != null)
                _dispatcher.BeginInvoke(handler, this, args);
            else
                handler(this, args);
        }
    }

    /// <summary>Creates an EnginePlayer for whatever source it is handed.</summary>
    public class EnginePlayerController : IPlayerController
    {
        public object GetDefaultCustomInfo(IDocument document)
        {
            return null;
        }

        public IPlayer CreatePlayer(object source, object customInfo, IPlayerNotificationDispatcher dispatcher)
        {
            return source == null ? null : new EnginePlayer(source, dispatcher);
        }
    }
}
