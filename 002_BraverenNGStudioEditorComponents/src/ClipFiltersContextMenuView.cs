/*
 * Supplies the clip-filters context menu by handing out one shared menu instance and rebinding its
 * DataContext to this view whenever the model reports a ClipModel change.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipFiltersContextMenuView : BaseContextMenuView
    {
        public override string ViewName { get { return "ClipFiltersContextMenuView"; } }

        public override ContextMenu MenuElement
        {
            get { return ClipFiltersContextMenu.Instance; }
        }

        public override void PrepareOpen()
        {
            // Bindings inside the shared menu resolve against this view, so the view that called
            // this last is the one the menu reads from.
            MenuElement.DataContext = this;
        }

        protected IFiltersContextMenuModel FiltersMenuModel
        {
            // Yields null when the model does not implement IFiltersContextMenuModel, because the
            // as cast does not throw.
            get { return Model as IFiltersContextMenuModel; }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ClipModel": PrepareOpen(); break;
            }
        }
    }
}
