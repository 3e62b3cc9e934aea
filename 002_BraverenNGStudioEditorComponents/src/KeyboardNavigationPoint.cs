namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Represents the points of keyboard navigation.
    /// </summary>
    enum KeyboardNavigationPoint
    {
        /// <summary>
        /// Navigation targets for keyboard movement through the storyline.
        /// </summary>
        First,
        Last,
        Previous,
        Next,
        PreviousPage,
        NextPage
    }
}
