/*
 * Context menu view for mask clips. It hands out a shared menu instance and sets itself as that
 * menu's DataContext, both when the menu is about to open and whenever the model reports a new
 * ClipModel.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.ComponentModel;
    using System.Windows.Controls;

    public class MaskClipContextMenuView : BaseContextMenuView
    {
        public override ContextMenu MenuElement
        {
            get { return MaskClipContextMenu.Instance; }
        }

        public override string ViewName
        {
            get { return "MaskClipContextMenuView"; }
        }

        public override void PrepareOpen()
        {
            // Because the menu instance is shared, this re-binds it to whichever view prepared it
            // last.
            MenuElement.DataContext = this;
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ClipModel":
                    PrepareOpen();
                    break;
            }
        }
    }
}
