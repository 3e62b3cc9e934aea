/*
 * Supplies MaskEditorView instances to the view framework, ranked High only when the model's exact
 * runtime type is MaskEditorModel, so subclasses get None.
 */
using Braveren.AppFramework.WPF;
using Braveren.EditUI.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public class MaskEditorViewFactory : IViewFactory
  {
    public IView Create(IModel model, MvViewHint hint)
    {
      return new MaskEditorView();
    }

    public MvRanking GetRanking(IModel model, MvViewHint hint)
    {
      if(typeof(MaskEditorModel)!=model.GetType())
        return MvRanking.None;
      return MvRanking.High;
    }
  }
}
