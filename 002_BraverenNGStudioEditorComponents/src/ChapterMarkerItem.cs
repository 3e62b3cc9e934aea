using System.ComponentModel;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// One chapter marker of ChapterMarkerModel's list, as the chapter track shows it. The model
    /// builds one per chapter of the sequence and copies it onto the item already in the list.
    /// </summary>
    public class ChapterMarkerItem : IChapterMarkerItem
    {
        private uint _uid;
        private uint _index;
        private string _chapterName;
        private MTime _startTime;
        private string _description;
        private bool _isSelected;
        private string _toolTip;
        private string _label;
        private int _color;
        private int _selectedColor;

        /// <summary>An item of the model's list; it keeps nothing of the model.</summary>
        public ChapterMarkerItem(ChapterMarkerModel model)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public uint UID { get { return _uid; } set { Set(ref _uid, value, "UID"); } }
        public uint Index { get { return _index; } set { Set(ref _index, value, "Index"); } }
        public string ChapterName { get { return _chapterName; } set { Set(ref _chapterName, value, "ChapterName"); } }
        public MTime StartTime { get { return _startTime; } set { Set(ref _startTime, value, "StartTime"); } }
        public string Description { get { return _description; } set { Set(ref _description, value, "Description"); } }
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value, "IsSelected"); } }
        public string ToolTip { get { return _toolTip; } set { Set(ref _toolTip, value, "ToolTip"); } }
        public string Label { get { return _label; } set { Set(ref _label, value, "Label"); } }
        public int Color { get { return _color; } set { Set(ref _color, value, "Color"); } }
        public int SelectedColor { get { return _selectedColor; } set { Set(ref _selectedColor, value, "SelectedColor"); } }

        /// <summary>Set while the chapter is still in the sequence in a rebuild of the list.</summary>
        public bool IsUpdated { get; set; }

        /// <summary>Set once the user named the chapter; default names follow the chapter's index.</summary>
        public bool IsCustomizeChapterName { get; set; }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
                return;
            field = value;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
