/*
 * Keeps this control's preview panes in step with the TFPEditorModel behind its data context. The
 * control subscribes to the model's property changes on load and when the data context changes,
 * and unsubscribes from the old model and on unload, so only the current model drives updates.
 * Those changes either place the left and right images and inlay elements into the normal or the
 * quad-view slots, or size the drag-preview borders to the video format's aspect ratio. Both
 * refresh methods read the data context each time and return early when no model is present.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;


using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.IMediaManager;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.IEditCommands;
using Braveren.NGStudio.ElrenoTypes;
using Braveren.NGStudio.JohanssonTools;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TFPEditorControl.xaml
    /// </summary>
    public partial class TFPEditorControl : UserControl
    {
        public TFPEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The drag-preview borders are fitted to the ActualWidth and ActualHeight of bgL and bgR,
        /// so they must be recomputed whenever the control's size changes.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshDragPreviewSize();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TFPEditorView view = this.DataContext as TFPEditorView;
            TFPEditorModel model = view?.Model as TFPEditorModel;
            if (model != null)
            {
                // Removing before adding keeps exactly one subscription when Loaded runs again
                // after an Unloaded and Loaded cycle, or after DataContextChanged has already
                // subscribed.
                model.PropertyChanged -= OnModelPropertyChanged;
                model.PropertyChanged += OnModelPropertyChanged;
            }

            RefreshDragPreviewSize();
            RefreshDataSource();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old model stops a replaced data context from still refreshing
            // this control.
            TFPEditorView view = e.OldValue as TFPEditorView;
            TFPEditorModel model = view?.Model as TFPEditorModel;
            if (model != null)
                model.PropertyChanged -= OnModelPropertyChanged;

            view = e.NewValue as TFPEditorView;
            model = view?.Model as TFPEditorModel;
            if (model != null)
                model.PropertyChanged += OnModelPropertyChanged;

            RefreshDragPreviewSize();
            RefreshDataSource();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            TFPEditorView view = this.DataContext as TFPEditorView;
            TFPEditorModel model = view?.Model as TFPEditorModel;
            if (model != null)
                model.PropertyChanged -= OnModelPropertyChanged;
        }

        /// <summary>
        /// Property names are matched as literal strings. A VideoFormat change resizes the drag
        /// previews, quad-view toggles and image changes reassign the slots, and any other property
        /// is ignored.
        /// </summary>
        public void OnModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VideoFormat")
            {
                RefreshDragPreviewSize();
            }
            else if (e.PropertyName == "IsShowQuadView")
            {
                RefreshDataSource();
            }
            else if (e.PropertyName == "ImageSource")
            {
                RefreshDataSource();
            }
        }

        private void RefreshDataSource()
        {
            TFPEditorView view = this.DataContext as TFPEditorView;
            TFPEditorModel model = view?.Model as TFPEditorModel;

            if (model is null)
                return;

            // Each source goes into one slot of a pair, and the other slot is cleared before it is
            // set. A WPF element can have only one logical parent, so the inlay element must leave
            // its previous host before it is placed in the new one.
            if (model.IsShowQuadView)
            {
                LeftImage.Source = null;
                QuadLeftImage.Source = model.LeftImage;
                RightImage.Source = null;
                QuadRightImage.Source = model.RightImage;
                LeftContent.Content = null;
                QuadLeftContnet.Content = (view.LeftPreviewView as TimelinePreviewView).InlayView.UIElement;
                RightContent.Content = null;
                QuadRightContent.Content = (view.RightPreviewView as TimelinePreviewView).InlayView.UIElement;
            }
            else
            {
                QuadLeftImage.Source = null;
                LeftImage.Source = model.LeftImage;
                QuadRightImage.Source = null;
                RightImage.Source = model.RightImage;
                QuadLeftContnet.Content = null;
                LeftContent.Content = (view.LeftPreviewView as TimelinePreviewView).InlayView.UIElement;
                QuadRightContent.Content = null;
                RightContent.Content = (view.RightPreviewView as TimelinePreviewView).InlayView.UIElement;
            }
        }

        private void RefreshDragPreviewSize()
        {
            TFPEditorView view = this.DataContext as TFPEditorView;
            if (view is null)
                return;

            TFPEditorModel model = view.Model as TFPEditorModel;
            // A VideoFormat without PixelX has no usable size, so sizing is skipped.
            if (model is null || model.VideoFormat.PixelX is null)
                return;

            Boolean isStandard = VideoFormatPresets.IsStandard(model.VideoFormat);
            Boolean isWideScreen21 = VideoFormatPresets.IsWideScreen21(model.VideoFormat);
            Boolean isSuqare = VideoFormatPresets.IsSuqare(model.VideoFormat);
            // Any format that matches none of the three presets is treated as 16:9.
            Boolean isWideScreen169 = !isStandard && !isWideScreen21 && !isSuqare;

            // Defaults to 4:3, which applies when the format is standard.
            Double inX = 4;
            Double inY = 3;

            if (isWideScreen21)
            {
                inX = 2;
                inY = 1;
            }

            if (isSuqare)
            {
                inX = 1;
                inY = 1;
            }

            if (isWideScreen169)
            {
                inX = 16;
                inY = 9;
            }

            // t is the largest scale at which an inX by inY box fits inside bgL. For example, with
            // bgL at 800x600 and a 16:9 format, outX is 50 and outY is about 66.7, so t is 50 and
            // the border becomes 800x450.
            Double outX = this.bgL.ActualWidth / inX;
            Double outY = this.bgL.ActualHeight / inY;
            Double t = Math.Min(outX, outY);

            this.leftDragPreviewBorder.Width = inX * t;
            this.leftDragPreviewBorder.Height = inY * t;

            // The right pane is fitted separately against bgR, because its size can differ from
            // bgL.
            outX = this.bgR.ActualWidth / inX;
            outY = this.bgR.ActualHeight / inY;
            t = Math.Min(outX, outY);

            this.rightDragPreviewBorder.Width = inX * t;
            this.rightDragPreviewBorder.Height = inY * t;
        }
    }


}
