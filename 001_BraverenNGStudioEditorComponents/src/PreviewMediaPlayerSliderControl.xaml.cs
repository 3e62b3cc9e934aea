/*
 * A slider control for the preview media player that passes mark-in and mark-out changes to the
 * PreviewMediaPlayerModel set as the data context of ViewModelContext.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public partial class PreviewMediaPlayerSliderControl : UserControl
    {
        #region ctor


        public PreviewMediaPlayerSliderControl()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Does nothing unless that data context is a PreviewMediaPlayerModel; the three arguments
        /// go to SetMarkInOut unchanged.
        /// </summary>
        private void MarkInOut_SetMarkInOut(double markIn, double markOut, bool simulation)
        {
            if ((ViewModelContext.DataContext != null) &&
                (ViewModelContext.DataContext is PreviewMediaPlayerModel)
                )
            {
                (ViewModelContext.DataContext as PreviewMediaPlayerModel).SetMarkInOut(markIn, markOut, simulation);

            }
        }
        #endregion // ctor
    }
}
