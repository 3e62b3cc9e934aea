using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Preview of the editing timeline: builds the player inlay, transport ruler and transport
    /// controls as nested views and moves the playback controls over the player in full screen.
    /// </summary>
    public class TimelinePreviewView : GenericPreviewView
    {
        public TimelinePreviewView( ) : base()
        {
            _userControl = new GenericPreviewControl();
        }

        /// <summary>
        /// Gets the string identifying the view.
        /// </summary>
        public override string ViewName
        {
            get
            {
                return "TimelinePreviewView";
            }
        }

        /// <summary>
        /// Gets whether this player has associated timeline parts visible in the UI
        /// (e.g. DB view buttons, frame number line, time display).
        /// </summary>
        public override bool IsTimelinePartsVisible
        {
            get
            {
                return true;
            }
        }

        public override bool IsDualModeButtonVisible
        {
            get
            {
                // Return false if the DualFrameView feature is disabled.
                IFeatureService featureService = GenericPreviewModel as IFeatureService;
                // The button appears only when the model offers IFeatureService and reports the
                // dual view feature enabled; otherwise the base setting is ignored.
                if ( ( null == featureService ) || !featureService.IsFeatureEnabled[PixieFeatureenum.PixieFeature_DualViewMode.ToString()] )
                {
                    return false;
                }

                return base.IsDualModeButtonVisible;
            }
            set
            {
                base.IsDualModeButtonVisible = value;
            }
        }

        /// <summary>
        /// Detect and enable necessary views for inlay views.
        /// </summary>
        public void DetectInlayView()
        {
            // Do not show any inlay in Trim Monitor.
            _userControl.InlayViewElement.Content = null;
        }

        /// <summary>
        /// Gets the selected state of a source on a viewer.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public override bool IsSourceSelected
        {
            get { return ((GenericPreviewModel != null) && GenericPreviewModel.IsAssetLoaded); }
        }

        #region CreateChildViews

        // Virtual method to create child views.
        public override void CreateChildViews()
        {
            base.CreateChildViews();

            // The transport and player models are read before any view is built;
            // GenericPreviewModel must already be set when child views are created.
            ITransportModel transportModel = GenericPreviewModel.M_Transport;
            IBasePlayerModel playerModel = GenericPreviewModel.M_Player;

            // Create InlayView for player.
            IView inlayView = ModelViewManager.GetView(playerModel, MvViewHint);
            if (inlayView != null)
            {
                // Listen to FullScreen change event.
                inlayView.Model.PropertyChanged += OnBasePlayerModelPropertyChanged;
                AddNestedView(inlayView);
                InlayView = inlayView;
            }

            // Create TransportRulerView for transportModel.
            IView transportRulerView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Expert, "TransportRuler"));
            if (transportRulerView != null)
            {
                AddNestedView(transportRulerView);
                TransportRulerView = transportRulerView;
            }

            // Create TransportView for current GenericPreviewModel.
            IView transportView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelineTransport"));
            if (transportView != null)
            {
                AddNestedView(transportView);
                TransportView = transportView;
            }

            // Set last so the Model setter only refreshes full-screen state once the inlay view it
            // relies on has been built.
            _isInitialized = true;
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // Before child views exist there is no inlay to update, so a model assigned
                // earlier is only stored.
                if (_isInitialized && (value != null))
                {
                    UpdateOnFullScreenChanged();
                    OnPropertyChanged("IsSourceSelected");
                }
            }
        }
        #endregion CreateChildViews

        public override void Shutdown()
        {
            base.Shutdown();
            // CreateChildViews may not have found an inlay view, so InlayView can be null here.
            if (InlayView != null)
                InlayView.Model.PropertyChanged -= OnBasePlayerModelPropertyChanged;
        }

        #region Private methods
        //Update the DualView Inlay when changing FullScreenModel.
        private void UpdateOnFullScreenChanged()
        {
            IBasePlayerModel playerModel = GenericPreviewModel.M_Player;
            ITransportModel transportModel = GenericPreviewModel.M_Transport;

            // Check validity.
            if (transportModel == null || playerModel == null)
                return;

            Boolean isFullScreen = playerModel.IsFullScreen;
            // Get PlayerView InlayView.
            IBasePlayerView viewerView = this.InlayView as IBasePlayerView;
            // The overlay can only be placed on a player view; any other inlay leaves full screen
            // without controls.
            if (viewerView == null)
                return;

            if (isFullScreen)
            {
                // Set the playback controls into the super view.
                IView inLayTransportView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                // Initialize shared timeline player controls.
                inLayTransportView.Initialize(new MVCInfo());
                viewerView.OverlayControlView = inLayTransportView;
            }
            else
            {
                // Leaving full screen removes the overlay controls from the player.
                viewerView.OverlayControlView = null;
            }
        }

        private void OnBasePlayerModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsFullScreen":
                    UpdateOnFullScreenChanged();
                    break;
                case "IsAssetLoaded":
                    // IsSourceSelected is computed from IsAssetLoaded, so bindings to it are told
                    // to re-read.
                    OnPropertyChanged("IsSourceSelected");
                    break;
            }
        }
        #endregion Private methods

        private Boolean _isInitialized;
    }
}
