using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    //This defines a ViewFactory that will be found by the ModelViewManager when it's 
    //being initialized, it's chosen based off of the ranking that this class provides
    //back to the ModelViewManager.
    public class MovieEditorTabViewFactory : IViewFactory
    {
        //This function is used to get a hold of the ranking that this viewfactory would
        //provide when given a certain model and view hint. Only the exact model type
        //is ranked; all other models get no ranking.
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The comparison is on the exact runtime type, so subclasses of MovieEditorTabModel
            // receive no ranking from this factory. Also, a null model would throw here.
            if (typeof(MovieEditorTabModel) == model.GetType()) // exact match only
            {
                return MvRanking.Normal;
            }
            else
            {
                return MvRanking.None;
            }
        }

        //This function creates the view for the given model.
        public IView Create(IModel model, MvViewHint hint)
        {
            // The model and hint are not used. The model is assigned to the view afterwards
            // through its Model property.
            return new MovieEditorTabView();
        }
    }
}
