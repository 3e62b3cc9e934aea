/*
 * Lets the view framework choose VoiceOverView, ranking High for a VoiceOverModel or any subtype
 * and None otherwise; Create ignores both of its arguments and always builds a new view.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using Braveren.AppFramework.WPF;

    public class VoiceOverViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new VoiceOverView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof (VoiceOverModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.None;
            }

            return MvRanking.High;
        }
    }
}
