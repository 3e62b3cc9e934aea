/*
 * Configures the preview for a mask asset: it creates its own preview control and, after the base
 * child views, attaches inlay, timeline-ruler and transport views it requests from the preview
 * model with expert-level hints. Each of these views is published through the base properties only
 * if the view manager returns one. Loading an asset makes the transport parts visible.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.ApiView;
    using System.ComponentModel;

    [ExcludeFromCodeCoverage]
    public class MaskAssetPreviewView : GenericPreviewView
    {
        public MaskAssetPreviewView() : base()
        {
            // The base constructor has already run, so the no-preview message comes from the
            // inherited empty NothingSelectedMessage.
            _userControl = new GenericPreviewControl();
            _userControl.DataContext = this;
        }

        public override string ViewName
        {
            get
            {
                return "MaskAssetPreviewView";
            }
        }

        public override void CreateChildViews()
        {
            // Base child views come first, then the three hint-specific views are added after
            // them.
            base.CreateChildViews();

            IView inlayView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
            if (inlayView != null)
            {
                // With an inlay present, wave preview scrub zoom is turned off on the model, which
                // must implement IPreviewMediaPlayerModel or the cast throws.
                base.AddNestedView(inlayView);
                this.InlayView = inlayView;
                ((IPreviewMediaPlayerModel)GenericPreviewModel).EnableWavePreviewScrubZoom = false;
            }

            IView transportRulerView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Timeline"));
            if (transportRulerView != null)
            {
                base.AddNestedView(transportRulerView);
                this.TransportRulerView = transportRulerView;

            }

            IView transportView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "GenericTransportView"));
            if (transportView != null)
            {
                // The ToolView flag is OR-ed into each transport view's elements, keeping any
                // flags already set, before the view is added.
                foreach (IView nestedView in transportView.NestedViews)
                {
                    if (nestedView is ITransportView)
                    {
                        (nestedView as ITransportView).Elements |= TransportElements.ToolView;
                    }
                }
                base.AddNestedView(transportView);
                this.TransportView = transportView;
            }
        }

        public override bool IsSourceSelected
        {
            get
            {
                // Always true. Only the getter is overridden, so the inherited setter still stores
                // its field and raises its event, but reads ignore that field.
                return true;
            }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "IsDualMode":
                    OnPropertyChanged("IsDualModeButtonVisible");
                    break;
                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    // Because IsSourceSelected is always true, this sets the transport parts
                    // visible, raising an event only if they were hidden.
                    IsTransportPartsVisible = IsSourceSelected;
                    break;
            }
        }
    }
}
