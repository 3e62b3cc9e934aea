/*
 * Maps the hint's config string to one of four preview-player views. GetRanking answers Good only
 * when the model is a PreviewMediaPlayerModel and the config is one of the four names. Create
 * checks neither condition and ignores the model. For any other config it returns null.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Builds the views of a preview media player named by the hint's config: "Slider",
    /// "Timeline", "Transport" and "Inlay" (the player's view).
    /// </summary>
    public class PreviewMediaPlayerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            // A config that is not a string becomes null here and matches no case.
            switch (hint.config as string)
            {
                case "Slider":
                    return new PreviewMediaPlayerSliderView();
                case "Timeline":
                    return new PreviewMediaPlayerTimelineView();
                case "Transport":
                    return new PreviewMediaPlayerTransportView();
                case "Inlay":
                    return new DVDInlayView();
            }
            return null;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!(model is PreviewMediaPlayerModel))
                return MvRanking.None;
            switch (hint.config as string)
            {
                case "Slider":
                case "Timeline":
                case "Transport":
                case "Inlay":
                    return MvRanking.Good;
            }
            return MvRanking.None;
        }
    }
}
