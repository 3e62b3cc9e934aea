/*
 * Gives callers the container that trackTree generated for the track at a given index.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TrackTreeControl.xaml
    /// </summary>
    public partial class TrackTreeControl : BasicSelectionControl, IBasicControlInfo
    {
        #region Public constructors

        public TrackTreeControl()
        {
            InitializeComponent();
        }
        #endregion //Public constructors



        #region Public methods               
        public FrameworkElement GetTrackControl(int trackIndex)
        {
            // Null if the index is out of range, the container is not yet generated, or it is not
            // a FrameworkElement.
            var trackItemPresenter = trackTree.ItemContainerGenerator.ContainerFromIndex( trackIndex ) as FrameworkElement;
            return trackItemPresenter;
        }
        #endregion

    }
}
