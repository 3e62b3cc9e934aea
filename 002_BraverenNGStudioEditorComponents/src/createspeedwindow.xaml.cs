/*
 * Shows a small window that browses media-library assets filtered to the transition type,
 * displayed as a list. The browser view is hosted in browserGrid. The window closes when the
 * browser selection changes or the close button is clicked. On load it centres itself on
 * ShowLeft/ShowTop, so callers must set those before showing it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;
using System.ComponentModel.Design;
using Braveren.AppFramework.WPF;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TransitionSelectionWindow.xaml
    /// </summary>
    public partial class TransitionSelectionWindow : Window
    {
        double _showLeft;
        double _showTop;
        public TransitionSelectionWindow()
        {
            InitializeComponent();
            IMediaLibraryModel model = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
            // If no model instance is created, the configuration is skipped, but the view is still
            // built and given the null model.
            if (model != null)
            {
                model.ItemDisplay = ItemDisplayStyle.List;
                model.ItemDisplaySize = 32;
                model.IsItemPlayEnabled = false;
                // The filter mask holds the single type id found for "Transition", so other asset
                // types are excluded.
                model.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Transition") });
                // Any selection change closes the window, so picking one item ends the dialog.
                model.BrowserSelectionChanged += OnBrowserSelectionChanged;
            }
            IView view = new Braveren.NGStudio.EditorComponents.MediaBrowser.HorizontalNavigatorView();
            view.Model = (IModel)model;
            browserGrid.Children.Add(view.UIElement);
        }
        private void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// ShowLeft and ShowTop are read only in Window_Loaded, so changing them after load does
        /// not move the window.
        /// </summary>
        public double ShowLeft
        {
            get { return _showLeft; }
            set { _showLeft = value; }
        }
        public double ShowTop
        {
            get { return _showTop; }
            set { _showTop = value; }
        }
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 窗口以 ShowLeft/ShowTop 为中心定位
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is known only after layout, which is why this runs on Loaded. For
            // example, ShowLeft 500 with width 300 gives Left 350.
            this.Left = ShowLeft - this.ActualWidth / 2;
            this.Top = ShowTop - this.ActualHeight / 2;
        }
    }
}
