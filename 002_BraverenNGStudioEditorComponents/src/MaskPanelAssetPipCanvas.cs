/*
 * A WPF canvas that hosts a single DrawingVisual and passes mouse input and drawing to a
 * MaskPanelAssetPipItem, which is created with a reference to the canvas. Size changes and
 * external RefreshPipInfo calls update the item's state and then re-render the visual. Mouse moves
 * re-render only when the event comes back marked handled. Property writes and link-mode reads go
 * through the DataContext, but only when it is a MaskPreviewView that has a MaskModel.
 */
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MaskPanelAssetPipCanvas : DrawingCanvasBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        private DrawingVisual _drawingVisaul = new DrawingVisual();
        public MaskPanelAssetPipCanvas()
        {
            _maskPanelAssetPipItem = new MaskPanelAssetPipItem(this);
            // The visual is registered as both a visual and a logical child. Together with
            // VisualChildrenCount and GetVisualChild, this is how WPF finds and renders it.
            AddVisualChild(_drawingVisaul);
            AddLogicalChild(_drawingVisaul);
            FocusVisualStyle = null;
            this.SizeChanged += OnSizeChanged;
        }
        public void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            _maskPanelAssetPipItem.RefreshPipInfo();
            RefreshDrawing();
        }
        protected override void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Focus();
            // Focus is taken on any press. Only a press with the left button down and the middle
            // and right buttons released reaches the item, so button chords are ignored.
            if (e.LeftButton != MouseButtonState.Pressed ||
                e.MiddleButton != MouseButtonState.Released ||
                e.RightButton != MouseButtonState.Released ||
                _maskPanelAssetPipItem == null)
            {
                return;
            }
            _maskPanelAssetPipItem.OnMouseDown(e);
        }
        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_maskPanelAssetPipItem != null)
            {
                _maskPanelAssetPipItem.OnMouseMove(e);
            }
            // The canvas redraws only when the item's handler marked the move as handled, so plain
            // hovering does not re-render the visual.
            if (e.Handled)
            {
                RefreshDrawing();
            }
        }
        protected override void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases of the middle and right buttons are dropped. Releases of any other button,
            // including the left, are forwarded to the item.
            if (e.ChangedButton == MouseButton.Middle ||
                e.ChangedButton == MouseButton.Right ||
                _maskPanelAssetPipItem == null)
            {
                return;
            }
            _maskPanelAssetPipItem.OnMouseUp(e);
        }
        private MaskPanelAssetPipItem _maskPanelAssetPipItem;

        public void RefreshPipInfo(ISequence sequence
            , IMaskPanelSource source
            , IOperatorProperty assetIOP
            , IOperatorProperty linkGroupIOP
            , IOperatorProperty linkShapeIOP
            , double position)
        {
            if (_maskPanelAssetPipItem == null)
            {
                return;
            }
            _maskPanelAssetPipItem.RefreshPipInfo(sequence, source, assetIOP, linkGroupIOP, linkShapeIOP, position);
            RefreshDrawing();
        }

        #region override function for Visual

        /// <summary>
        /// There is always exactly one child. GetVisualChild returns the drawing visual whatever
        /// index it is given.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            return _drawingVisaul;
        }
        #endregion
        private void RefreshDrawing()
        {
            if (_drawingVisaul == null)
            {
                return;
            }
            // RenderOpen replaces the visual's previous content, so each call redraws the whole
            // item from scratch. The drawing is committed to the visual only when Close runs.
            DrawingContext dc = _drawingVisaul.RenderOpen();
            Draw(dc);
            dc.Close();
        }

        private void Draw(DrawingContext dc)
        {
            if (dc == null)
            {
                return;
            }
            _maskPanelAssetPipItem.Draw(dc);
        }

        public void SetPanelAssetProperty(double sizeX, double sizeY, double positionX, double positionY, double rotateDegree)
        {
            MaskPreviewView maskPreview = this.DataContext as MaskPreviewView;
            if (maskPreview == null || maskPreview.MaskModel == null)
            {
                return;
            }
            maskPreview.MaskModel.SetPanelAssetProeprty(sizeX, sizeY, positionX, positionY, rotateDegree, true);
        }

        public int GetLinkMode()
        {
            MaskPreviewView maskPreview = this.DataContext as MaskPreviewView;
            if (maskPreview == null || maskPreview.MaskModel == null)
            {
                // A value of -1 means no MaskPreviewView or MaskModel was found. Otherwise the
                // caller gets the model's current link mode.
                return -1;
            }
            return maskPreview.MaskModel.CurLinkAssetMode;
        }
    }
}
