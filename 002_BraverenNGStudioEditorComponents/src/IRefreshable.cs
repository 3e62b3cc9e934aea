namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary >
    /// Indicates that this interface may be refreshed.
    /// </summary >
    public interface IRefreshable
    {
        /// <summary >
        /// Called when the view needs to be refreshed.
        /// </summary >
        void RefreshView();
    }
}
