using System;
using System.Collections.ObjectModel;
using Braveren.NGStudio.Api.MovieEditor;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The chapter markers of a movie in the order of the sequence. ChapterMarkerModel rebuilds it
    /// from the sequence and then calls Refresh, which tells the chapter track panel to lay the
    /// markers out again, since items whose start time changed stay where they are in the list.
    /// </summary>
    public class ChapterMarkerCollection : ObservableCollection<IChapterMarkerItem>
    {
        public event EventHandler ListRefresh;

        public void Refresh()
        {
            if (ListRefresh != null)
                ListRefresh(this, EventArgs.Empty);
        }
    }
}
