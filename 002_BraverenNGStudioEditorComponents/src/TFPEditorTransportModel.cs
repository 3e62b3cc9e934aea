/*
 * Provides a transport model that drives two nested players, one left and one right, for a trim
 * editor. Callers must pass both players to SetNestedPlayers before setting the display mode, and
 * Shutdown clears them again. Before playback toggles, subscribers to OnStartPlayback are asked
 * whether playback may start, and a false answer cancels the toggle. Setting the display mode
 * publishes one mode-change event per player, updates both players and raises a change
 * notification.
 */
using System;
using System.Linq;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The TFP Transport Model implements 
    ///   ITrimEditorTransportModel
    ///   ITransportModel
    ///   IModel
    /// </summary>
    class TFPEditorTransportModel : TransportModel, ITrimEditorTransportModel
    {
        private IPlayer _leftPlayer;
        private IPlayer _rightPlayer;

        private Func<bool> _startPlaybackFunc;
        /// <summary>
        /// The subscribers are combined into one multicast Func&lt;bool&gt;, so only the last
        /// subscriber's return value decides the outcome.
        /// </summary>
        public event Func<bool> OnStartPlayback
        {
            add { _startPlaybackFunc += value; }
            remove { _startPlaybackFunc -= value; }
        }

        public void SetNestedPlayers( IPlayer leftPlayer, IPlayer rightPlayer )
        {
            _leftPlayer = leftPlayer;
            _rightPlayer = rightPlayer;
        }

        public override bool Shutdown()
        {
            _leftPlayer = null;
            _rightPlayer = null;

            return base.Shutdown();
        }

        protected override void ExecuteTogglePlay( object parameter )
        {
            bool needsLoadedPlayer = false;
            // With no subscriber, needsLoadedPlayer stays false and the toggle goes ahead.
            if ( _startPlaybackFunc != null )
                needsLoadedPlayer = !_startPlaybackFunc();

            if ( needsLoadedPlayer )
                return;

            //Play the Nested Player
            base.ExecuteTogglePlay( parameter );
        }

        public override PlaybackDisplayMode PlaybackDisplayMode
        {
            get
            {
                return base.PlaybackDisplayMode;
            }
            set
            {
                //Set PlaybackDisplayMode on the Nested Players
                //This should only happen from the SetDualMode Method after the Players have been Loaded
                if ( _leftPlayer == null || _rightPlayer == null )
                    return;

                var eventAggregator = Braveren.AppFramework.WPF.EventAggregator.EventAggregator.GetInstance();
                if ( null != eventAggregator )
                {
                    // Each event carries its own player's JobID, so listeners can tell the two
                    // players apart.
                    eventAggregator.GetEvent<Util.AggregatorEvents.OnPlayerModeChanged>().Publish( new OnPlayerModeChangedArgs( value, _leftPlayer.JobID ) );
                    eventAggregator.GetEvent<Util.AggregatorEvents.OnPlayerModeChanged>().Publish( new OnPlayerModeChangedArgs( value, _rightPlayer.JobID ) );
                }

                _leftPlayer.Playback_DisplayMode = value;
                _rightPlayer.Playback_DisplayMode = value;

                OnPropertyChanged( "PlaybackDisplayMode" );
            }
        }
    }
}
