/*
 * A keyframe list item that carries a ParameterColor and starts a keyframe drag when pressed. On
 * any mouse button press it finds its owning ItemsControl. When that owner is a
 * KeyframesLineControl, it passes its DataContext, as a KeyframeListItem, to StartDragKeyframe.
 */
#region Using directives

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class KeyframeListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Defaults to Colors.Blue when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty ParameterColorProperty =
            DependencyProperty.Register("ParameterColor", typeof(Color), typeof(KeyframeListBoxItem), new PropertyMetadata(Colors.Blue));

        public KeyframeListBoxItem()
        {
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Marked handled before any checks, so the press stops bubbling to ancestors even when
            // no drag is started.
            e.Handled = true;
            if (ItemsControl.ItemsControlFromItemContainer(this) is ListBox)
            {
                // Start dragging the keyframe
                var MyParentListBox = ItemsControl.ItemsControlFromItemContainer(this) as ListBox;
                if ((MyParentListBox != null) && (MyParentListBox is KeyframesLineControl))
                {
                   KeyframesLineControl lListBox = MyParentListBox as KeyframesLineControl;
                   // A DataContext that is not a KeyframeListItem reaches StartDragKeyframe as
                   // null.
                   lListBox.StartDragKeyframe(DataContext as KeyframeListItem, e);
                }
            }
        }

        public Color ParameterColor
        {
            get { return (Color)GetValue(ParameterColorProperty); }
            set { SetValue(ParameterColorProperty, value); }
        }
    }
}
