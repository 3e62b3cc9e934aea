/*
 * Source library panel state; None is the default zero value.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public enum PanelSourceLibraryState
  {
    None,
    Video,
    Photo,
    ProjectBins
  }
}
