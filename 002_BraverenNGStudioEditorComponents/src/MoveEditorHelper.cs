/*
 * Registers an attached bool property any UIElement can carry, with the static Set and Get
 * accessors WPF expects.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System.Windows;

  /// <summary>
  /// Helper for dependency properties.
  /// </summary>
  public static class MoveEditorHelper
  {
    /// <summary>
    /// Registered without metadata, so an element that never set it reads false.
    /// </summary>
    public static readonly DependencyProperty IsElementIgnoredDueTabActivationProperty =
      DependencyProperty.RegisterAttached(
        "IsElementIgnoredDueTabActivation",
        typeof(bool),
        typeof(MoveEditorHelper));

    public static void SetIsElementIgnoredDueTabActivation(UIElement element, bool value)
    {
      element.SetValue(IsElementIgnoredDueTabActivationProperty, value);
    }

    public static bool GetIsElementIgnoredDueTabActivation(UIElement element)
    {
      return (bool)element.GetValue(IsElementIgnoredDueTabActivationProperty);
    }
  }
}
