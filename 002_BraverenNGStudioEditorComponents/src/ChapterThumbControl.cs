using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Chapter thumb. 
    /// </summary>
    public class ChapterThumbControl : Control
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            // Read through the dependency property so styles, bindings and triggers on IsSelected
            // are honoured.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Indenties if selected.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(ChapterThumbControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsSelectedChanged));

        /// <summary>
        /// Select or Unselect.
        /// </summary>
        static private void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// On mouse down.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Let the base class raise its handling first, then take keyboard focus so the clicked
            // thumb becomes the focused element.
            base.OnMouseDown(e);
        
            // Focus only succeeds if the control is focusable and visible; otherwise the click
            // leaves focus unchanged.
            this.Focus();
        }
    }
}
