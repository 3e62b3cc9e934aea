using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public class ChapterTrackListBoxItem : System.Windows.Controls.ListBoxItem
  {
    public ChapterTrackListBoxItem()
    {
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(ChapterTrackListBoxItem_DataContextChanged);
      this.SizeChanged += new SizeChangedEventHandler(ChapterTrackListBoxItem_SizeChanged);
    }

    void ChapterTrackListBoxItem_SizeChanged(object sender, SizeChangedEventArgs e)
    {
    }

    void ChapterTrackListBoxItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// None of these overrides call the base method, so ListBoxItem's own button-down handling is
    /// skipped. Leaving Handled false lets the event keep routing to the drag code.
    /// </summary>
    protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      // We need to convert the mouse events to be left mouse events for
      // drag support, so mark the arg as mot handled and let the default
      // behavior do it.
      e.Handled = false;
    }

    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      // We need to convert the mouse events to be left mouse events for
      // drag support, so mark the arg as mot handled and let the default
      // behavior do it.
      e.Handled = false;
    }

    /// <summary>
    /// A right-button press takes the same path as a left press, so dragging starts the same way
    /// for both buttons.
    /// </summary>
    protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
    {
      // We need to convert the mouse events to be left mouse events for
      // drag support, so mark the arg as mot handled and let the default
      // behavior do it.
      e.Handled = false;
    }
  }
}
