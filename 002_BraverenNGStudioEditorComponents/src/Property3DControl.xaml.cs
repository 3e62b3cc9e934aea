/*
 * User control that hosts the 3D property tools and connects them to the MaskEditorModel in its
 * DataContext. On load it subscribes the tools' shape-refresh and property-change handlers to the
 * model and passes the model on as the tools' DataContext. On unload it removes both handlers
 * again.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Property3D.xaml 的交互逻辑
    /// </summary>
    public partial class Property3DControl : UserControl
    {

        public Property3DControl()
        {
            InitializeComponent();

            this.Loaded += this.UserControl_Loaded;
            this.Unloaded += this.UserControl_Unloaded;
           
        }


        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MaskEditorModel model = this.DataContext as MaskEditorModel;
            if (model != null)
            {

                // Removing a handler before adding it keeps a single subscription when Loaded
                // fires more than once.
                model.RefreshPanelSourceShapeEvent -= tools.OnRefreshShapes;
                model.RefreshPanelSourceShapeEvent += tools.OnRefreshShapes;

                model.PropertyChanged -= tools.OnMaskModelPropertyChanged;
                model.PropertyChanged += tools.OnMaskModelPropertyChanged;

            }

            // This runs even when the model is null, which clears the tools' DataContext.
            this.tools.DataContext = model;

        }


        public void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            MaskEditorModel model = this.DataContext as MaskEditorModel;
            if (model != null)
            {
                model.RefreshPanelSourceShapeEvent -= tools.OnRefreshShapes;
                model.PropertyChanged -= tools.OnMaskModelPropertyChanged;
            }
 
        }

        /// <summary>
        /// Refreshes the inspector's items so they show the new DataContext.
        /// </summary>
        private void InspectorDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Inspector.Items.Refresh();
        }
    }
}
