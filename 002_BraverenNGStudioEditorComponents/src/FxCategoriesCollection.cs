using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The top categories of the effect (or transition) library, built from the editor's category
    /// lists: each entry is an ArrayList whose item 0 is the category's path ("A/B" for the
    /// sub-category B of A) and item 1, when there, its description. One top category may be
    /// selected; choosing a category again drops it.
    /// </summary>
    public class FxCategoriesCollection : ObservableCollection<EffectCategory>
    {
        private EffectCategory _selectedSubCategory;
        private readonly ICommand _command;

        private FxCategoriesCollection(ICommand command)
        {
            _command = command;
        }

        /// <summary>
        /// The categories of the lists, the add-on entries after the editor's own. The effect
        /// flags select the records the library lists; the categories themselves come from the
        /// lists, so they take no part here.
        /// </summary>
        public static FxCategoriesCollection GetCategories(DbEffectTypeFlags effectFlags, uint assetType, ICommand selectCategoryCommand, ArrayList categoriesList, ArrayList addon)
        {
            FxCategoriesCollection categories = new FxCategoriesCollection(selectCategoryCommand);
            categories.AddEntries(categoriesList, assetType);
            categories.AddEntries(addon, assetType);
            return categories;
        }

        /// <summary>The selected top category; null for none.</summary>
        public EffectCategory SelectedSubCategory
        {
            get { return _selectedSubCategory; }
            set
            {
                if (_selectedSubCategory != value)
                {
                    _selectedSubCategory = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("SelectedSubCategory"));
                }
            }
        }

        /// <summary>
        /// Adds the user's saved effect compositions as a last category: item 0 of the entry is its
        /// name, item 3, when there, its description.
        /// </summary>
        public void AddMyEffectCompositionsCategory(ArrayList entry)
        {
            if (entry == null || entry.Count == 0 || !(entry[0] is string))
                return;
            string name = (string)entry[0];
            string description = entry.Count > 3 ? entry[3] as string : null;
            Add(new EffectCategory(this, name, name, description, AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString), _command));
        }

        /// <summary>
        /// Selects the category of the path, with the categories above it, or drops it when it is
        /// selected already; an unknown path drops the selection.
        /// </summary>
        public void ToggleSubCategory(string path)
        {
            EffectCategory category = Find(path);
            if (category == null)
            {
                SelectedSubCategory = null;
                return;
            }

            EffectCategory parent = category.Parent as EffectCategory;
            if (parent == null)
            {
                if (_selectedSubCategory != null && _selectedSubCategory != category)
                    ClearSelection(_selectedSubCategory);
                SelectedSubCategory = (_selectedSubCategory == category) ? null : category;
                return;
            }

            if (parent.SelectedSubCategory == category)
            {
                parent.SelectedSubCategory = null;
                return;
            }
            if (parent.SelectedSubCategory != null)
                ClearSelection(parent.SelectedSubCategory);
            parent.SelectedSubCategory = category;
            // The categories above are selected too, so the chain leads down to this one.
            for (EffectCategory child = parent; child.Parent is EffectCategory; child = (EffectCategory)child.Parent)
                ((EffectCategory)child.Parent).SelectedSubCategory = child;
            EffectCategory root = Root(category);
            if (_selectedSubCategory != null && _selectedSubCategory != root)
                ClearSelection(_selectedSubCategory);
            SelectedSubCategory = root;
        }

        /// <summary>
        /// A popup of sub-categories was closed. With no path, the category whose popup it was is
        /// dropped when nothing was chosen in it; with a path, that category is toggled.
        /// </summary>
        public void ClosedToggleSubCategory(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                ToggleSubCategory(path);
                return;
            }
            for (EffectCategory category = _selectedSubCategory; category != null; category = category.SelectedSubCategory)
            {
                if (category.IsPopupCategory && category.SelectedSubCategory == null)
                {
                    ((EffectCategory)category.Parent).SelectedSubCategory = null;
                    return;
                }
            }
        }

        /// <summary>The category of the path; null for none.</summary>
        public EffectCategory Find(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string[] names = path.Split('/');
            EffectCategory category = null;
            foreach (EffectCategory top in this)
            {
                if (top.Name == names[0])
                    category = top;
            }
            for (int i = 1; i < names.Length && category != null; i++)
                category = category.FindSubCategory(names[i]);
            return category;
        }

        private void AddEntries(ArrayList entries, uint assetType)
        {
            if (entries == null)
                return;
            foreach (object item in entries)
            {
                ArrayList entry = item as ArrayList;
                if (entry == null || entry.Count == 0 || !(entry[0] is string))
                    continue;
                string description = entry.Count > 1 ? entry[1] as string : null;
                AddPath((string)entry[0], description, assetType);
            }
        }

        /// <summary>Adds the category of the path and the categories above it that are missing.</summary>
        private void AddPath(string path, string description, uint assetType)
        {
            string[] names = path.Split('/');
            EffectCategory category = null;
            for (int i = 0; i < names.Length; i++)
            {
                string subPath = string.Join("/", names, 0, i + 1);
                EffectCategory next = (category == null) ? Find(subPath) : category.FindSubCategory(names[i]);
                if (next == null)
                {
                    INotifyPropertyChanged parent = (category == null) ? (INotifyPropertyChanged)this : category;
                    next = new EffectCategory(parent, subPath, names[i], null, assetType, _command);
                    if (category == null)
                        Add(next);
                    else
                        category.SubCategories.Add(next);
                }
                category = next;
            }
            if (description != null)
                category.TooltipText = description;
        }

        private static EffectCategory Root(EffectCategory category)
        {
            while (category.Parent is EffectCategory)
                category = (EffectCategory)category.Parent;
            return category;
        }

        private static void ClearSelection(EffectCategory category)
        {
            for (EffectCategory selected = category; selected != null; )
            {
                EffectCategory next = selected.SelectedSubCategory;
                selected.SelectedSubCategory = null;
                selected = next;
            }
        }
    }
}
