using System;

using Braveren.AppFramework.WPF.EventAggregator;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Transport for the trim editor, driving a left and a right player together.
    /// </summary>
    internal class TrimEditorTransportModel : TransportModel, ITrimEditorTransportModel
    {
        /// <summary>
        /// start player when trim window is activated
        /// </summary>
        public event Func<bool> OnStartPlayback;

        private IPlayer _leftPlayer;

        private IPlayer _rightPlayer;

        public void SetNestedPlayers(IPlayer leftPlayer, IPlayer rightPlayer)
        {
            _leftPlayer  = leftPlayer;
            _rightPlayer = rightPlayer;
        }

        public override bool Shutdown()
        {
            _leftPlayer = null;
            _rightPlayer = null;
            return base.Shutdown();
        }

        // start, player when trim window is activated
        protected override void ExecuteTogglePlay(object parameter)
        {
            bool stopTogglePlay = false;
            if (OnStartPlayback != null)
            {
                // Playback starts only when the handler returns true; with no handler, playback
                // always proceeds.
                stopTogglePlay = !OnStartPlayback.Invoke();
            }
            if (stopTogglePlay)
            {
                return;
            }
            base.ExecuteTogglePlay(parameter);
        }

        // MODEL

        public override PlaybackDisplayMode PlaybackDisplayMode
        {
            get
            {
                return base.PlaybackDisplayMode;
            }
            set
            {
                // don't use base.PlaybackDisplayMode, it will check the current state of the nestedplayer's displaymode and ignore repeated 'set' requests, we need to apply the same setting again
                if (_leftPlayer == null || _rightPlayer == null)
                {
                    return;
                }

                IEventAggregator eventAggregator = Braveren.AppFramework.WPF.EventAggregator.EventAggregator.GetInstance();
                if (eventAggregator != null)
                {
                    // Each player is notified separately, by its own job ID.
                    eventAggregator.GetEvent<OnPlayerModeChanged>().Publish(new OnPlayerModeChangedArgs(value, _leftPlayer.JobID));
                    eventAggregator.GetEvent<OnPlayerModeChanged>().Publish(new OnPlayerModeChangedArgs(value, _rightPlayer.JobID));
                }

                // set palyer mdoe on left and right player once
                _leftPlayer.Playback_DisplayMode = value;
                _rightPlayer.Playback_DisplayMode = value;

                // Raised even when the value is unchanged, so repeated requests reach the
                // bindings.
                OnPropertyChanged("PlaybackDisplayMode");
            }
        }
    }
}
