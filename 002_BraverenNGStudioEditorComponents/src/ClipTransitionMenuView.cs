/*
 * Supplies the clip-transition context menu, taking it from ClipTransitionContextMenu.Instance and
 * setting its data context to this view when it opens and whenever the model's ClipModel changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Braveren.Utilities.Logging;
using Braveren.Api.Edit;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipTransitionMenuView : BaseContextMenuView
    {
        public override string ViewName
        {
            get
            {
                return "ClipTransitionsMenuItemView";
            }
        }

        public override ContextMenu MenuElement
        {
            get
            {
                return ClipTransitionContextMenu.Instance;      
            }
        }

        public override void PrepareOpen()
        {            
            MenuElement.DataContext = this;            
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A ClipModel change rebinds the menu, and every other property name is ignored.
                case "ClipModel":
                    PrepareOpen();
                    break;
            }
        }
    }
} 
