using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Builds the views of a preview media player named by the hint's config: "Slider",
    /// "Timeline" and "Transport".
    /// </summary>
    public class PreviewMediaPlayerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            switch (hint.config as string)
            {
                case "Slider":
                    return new PreviewMediaPlayerSliderView();
                case "Timeline":
                    return new PreviewMediaPlayerTimelineView();
                case "Transport":
                    return new PreviewMediaPlayerTransportView();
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
                    return MvRanking.Good;
            }
            return MvRanking.None;
        }
    }
}
