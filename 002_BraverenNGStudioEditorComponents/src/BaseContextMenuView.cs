/*
 * Base for views whose UI element is the ContextMenu a subclass supplies. Replacing the model
 * calls OnModelChanged with the old and new models.
 */
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public abstract class BaseContextMenuView : Braveren.AppFramework.WPF.View
    {
        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // Assigning the same model again does nothing. On a real change, OnModelChanged
                // runs after base.Model already holds the new value.
                if (base.Model != value)
                {
                    IModel oldModel = base.Model;
                    base.Model = value;
                    OnModelChanged(oldModel, value);
                }
            }
        }

        public abstract ContextMenu MenuElement
        {
            get;
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return MenuElement;
            }
        }

        protected virtual void OnModelChanged(IModel oldValue, IModel newValue)
        {
        }

        public override string ViewName
        {
            get
            {
                return "BaseContextMenuView";
            }
        }

        public abstract void PrepareOpen();
    }
}
