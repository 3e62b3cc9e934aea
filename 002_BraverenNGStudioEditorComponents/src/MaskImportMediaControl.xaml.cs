/*
 * Hosts the mask media import panel and turns its button clicks, popup choices and source-select
 * command into calls on the MaskEditorModel. Each handler reads that model from DataContext when
 * the event fires rather than caching it, so a new DataContext takes effect at once. Apply asks
 * the model to apply the selected database object. Cancel hides the panel through the model's
 * visibility flag. The project-bins button opens a popup whose items switch the source to a named
 * bin, and a small multi-value converter ANDs booleans for the XAML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.PinnacleServices;
using System.Windows.Threading;
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Drawing;
using Braveren.AppFramework.WPF;
using Braveren.AssetDatabase;

using Size = System.Drawing.Size;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    // Interaction logic for MaskImportMediaControl.xaml
    public partial class MaskImportMediaControl : UserControl, INotifyPropertyChanged
    {
        #region Interface INotifyPropertyChanged Member

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion

        StateModelCommand m_panelSourceSelectCommand;

        //Constructor
        public MaskImportMediaControl()
        {
            // Built before InitializeComponent so PanelSourceSelectCommand already returns this
            // command when the XAML loads and binds to it.
            m_panelSourceSelectCommand = new StateModelCommand(PanelSourceSelectCommandExecute, null, false);
            InitializeComponent();
        }

        private void OnApplyBtnClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel Model = this.DataContext as MaskEditorModel;
            if (Model == null)
                return;

            Model.ApplySelectedDbObjectIntoMaskObject();
        }

        private void OnCancelBtnClick(object sender, RoutedEventArgs e)
        {
            MaskEditorModel Model = this.DataContext as MaskEditorModel;
            if (Model == null)
                return;

            // Cancel only clears the model's visibility flag; no selection is applied or cleared
            // here.
            Model.IsMaskImportMediaControlVisible = false;
        }

        private void OnProjectBinsClick(object sender, RoutedEventArgs e)
        {
            PART_LevelPopup.IsOpen = true;
        }

        private void Ct_MouseUp(object sender, MouseButtonEventArgs e)
        { 
            // go to project bin
            PART_LevelPopup.IsOpen = false;
            // The popup is closed before the checks below, so it closes even when the clicked
            // element carries no MaskEffectStruct.
            var ctr = sender as FrameworkElement;
            if (ctr == null)
                return;

            var projectBin = ctr.DataContext as MaskEffectStruct;
            if (projectBin == null)
                return;

            var Model = this.DataContext as MaskEditorModel;
            Model.CurPanelSourceType = PanelSourceLibraryState.ProjectBins;
            // The bin is identified by its Name string alone, so two bins with the same name
            // cannot be told apart here.
            Model.CurProjectBin = projectBin.Name;
            Model.SetPanelSourceLibraryFilter(PanelSourceLibraryState.ProjectBins);
        }
        
        #region PanelSourceSelectCommand
        public System.Windows.Input.ICommand PanelSourceSelectCommand
        {
            get { return m_panelSourceSelectCommand; }
        }
        private void PanelSourceSelectCommandExecute(object Parameter)
        {
            MaskEditorModel Model = this.DataContext as MaskEditorModel;
            if (Model == null)
                return;

            // A non-string parameter becomes null and matches no branch, so the command then does
            // nothing; the comparisons are case-sensitive.
            string szParameter = Parameter as string;

            if (szParameter == "Video")
            {
                Model.CurPanelSourceType = PanelSourceLibraryState.Video;
                Model.SetPanelSourceLibraryFilter(PanelSourceLibraryState.Video);
            }

            else if (szParameter == "Photo")
            {
                Model.CurPanelSourceType = PanelSourceLibraryState.Photo;
                Model.SetPanelSourceLibraryFilter(PanelSourceLibraryState.Photo);
            }

            else if (szParameter == "FirstBin")
            {
                // For FirstBin the raw parameter is forwarded to the model, which chooses the
                // source itself; no type or filter is set here.
                Model.PanelSourceCommandExecute(Parameter);
            }
        }
        #endregion
    }
    #region Converters
    /// <summary>
    /// Logical AND over bound booleans. A non-bool value, including UnsetValue, counts as false.
    /// </summary>
    public class MaskImportMedia_AndConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Checked first because All on an empty sequence returns true; here no inputs yields
            // false.
            if (values == null || values.Length == 0)
                return false;

            return values.All(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
