using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A category of the effect (or transition) library: its path of names ("A/B"), the text shown
    /// for it, the asset type it lists and its sub-categories, one of which may be selected. The
    /// categories list (FxCategoriesControl) shows the sub-categories of a selected top category
    /// below it and those of a deeper one in a popup.
    /// </summary>
    public class EffectCategory : INotifyPropertyChanged
    {
        private readonly ObservableCollection<EffectCategory> _subCategories = new ObservableCollection<EffectCategory>();
        private EffectCategory _selectedSubCategory;

        public EffectCategory(INotifyPropertyChanged parent, string path, string name, string tooltipText, uint assetType, ICommand command)
        {
            Parent = parent;
            Path = path;
            Name = name;
            TooltipText = tooltipText;
            AssetType = assetType;
            Command = command;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The collection or category that holds this one.</summary>
        public INotifyPropertyChanged Parent { get; private set; }

        /// <summary>The names from the top category down to this one, joined by '/'.</summary>
        public string Path { get; private set; }

        public string Name { get; private set; }

        public string TooltipText { get; set; }

        /// <summary>The asset type whose records the category lists.</summary>
        public uint AssetType { get; private set; }

        /// <summary>The command that selects a category, given its path.</summary>
        public ICommand Command { get; private set; }

        public ObservableCollection<EffectCategory> SubCategories
        {
            get { return _subCategories; }
        }

        /// <summary>The selected sub-category; null for none.</summary>
        public EffectCategory SelectedSubCategory
        {
            get { return _selectedSubCategory; }
            set
            {
                if (_selectedSubCategory != value)
                {
                    _selectedSubCategory = value;
                    OnPropertyChanged("SelectedSubCategory");
                    OnPropertyChanged("IsSubCategorySelected");
                }
            }
        }

        public bool IsSubCategorySelected
        {
            get { return _selectedSubCategory != null; }
        }

        /// <summary>A category below the top level whose sub-categories open in a popup.</summary>
        public bool IsPopupCategory
        {
            get { return Parent is EffectCategory && _subCategories.Count > 0; }
        }

        /// <summary>A category shown in a popup: choosing it closes the popup.</summary>
        public bool IsPopupLevelChild
        {
            get
            {
                EffectCategory parent = Parent as EffectCategory;
                return parent != null && parent.IsPopupCategory;
            }
        }

        /// <summary>The sub-category with the given name; null for none.</summary>
        public EffectCategory FindSubCategory(string name)
        {
            foreach (EffectCategory category in _subCategories)
            {
                if (category.Name == name)
                    return category;
            }
            return null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
