/*
 * Exposes the menu returned by ClipContextMenu.Instance to the view framework and makes this view
 * its DataContext when it is prepared, again whenever a ClipModel property change arrives.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ClipContextMenuView : BaseContextMenuView
    {
        public override ContextMenu MenuElement
        {
            get { return ClipContextMenu.Instance; }
        }

        public override string ViewName
        {
            get { return "ClipContextMenuView"; }
        }

        public override void PrepareOpen()
        {
            MenuElement.DataContext = this;
          
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a ClipModel change rebinds the menu; any other property name is ignored and
                // leaves the current DataContext in place.
                case "ClipModel":
                    PrepareOpen();
                    break;
            }
        }
    }
}
