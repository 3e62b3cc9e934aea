using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Builds the views of a transport model named by the hint's config: "Preview", "Slider",
    /// "TransportRuler", "TransportControls" and "Inlay" (the controls laid over a full-screen player).
    /// </summary>
    public class TransportViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            switch (hint.config as string)
            {
                case "Preview":
                    return new TransportViewPreview();
                case "Slider":
                case "TransportRuler":
                    return new TransportViewSlider();
                case "TransportControls":
                case "Inlay":
                    return new TransportControlsView();
            }
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!(model is ITransportModel))
                return MvRanking.None;
            switch (hint.config as string)
            {
                case "Preview":
                case "Slider":
                case "TransportRuler":
                case "TransportControls":
                case "Inlay":
                    return MvRanking.Good;
            }
            return MvRanking.None;
        }
    }
}
