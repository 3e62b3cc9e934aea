namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
       using System;
       using System.ComponentModel;
       using System.Windows;
       using System.Windows.Controls;
       using System.Windows.Controls.Primitives;
       using System.Windows.Media.Imaging;
       using Braveren.AppFramework;
       using Braveren.AppFramework.WPF;
       using Braveren.NGStudio.Api;
       using Braveren.PinnacleServices;

       /// <summary>
       /// The mask editor's preview: the clip's picture with the mask drawing canvas over it. The
       /// canvas and its graphs place themselves by the size the picture is shown at
       /// (PreviewContentWidth/Height), which RefreshPreviewSize fits into the preview area.
       /// </summary>
       public class MaskPreviewView : GenericPreviewView
       {
              protected MaskPreviewControl _maskPreviewControl;
              private double _previewContentWidth;
              private double _previewContentHeight;

              public MaskPreviewView() : base()
              {
                     _maskPreviewControl = new MaskPreviewControl();
                     // The control's handlers and the canvases find this view as their DataContext.
                     _maskPreviewControl.DataContext = this;
                     _maskPreviewControl.tools.DrawTarget = _maskPreviewControl._drawCancas;
              }

              public override FrameworkElement UIElement
              {
                     get { return _maskPreviewControl; }
              }

              public override string ViewName
              {
                     get { return "MaskPreviewView"; }
              }

              public override void CreateChildViews()
              {
                     base.CreateChildViews();
                     // The picture under the canvas; without an inlay view the preview stays empty.
                     IView view = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                     if (view != null)
                     {
                           AddNestedView(view);
                           InlayView = view;
                     }
              }

              public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
              {
                     base.OnModelPropertyChanged(sender, e);
                     // A new picture size changes the fitted size as a resize does.
                     if (e.PropertyName == "OriginalSize")
                     {
                           RefreshPreviewSize();
                     }
              }

              /// <summary>The mask editor that nests this preview's model; null when none does.</summary>
              public MaskEditorModel MaskModel
              {
                     get
                     {
                           GenericPreviewModel gpm = Model as GenericPreviewModel;
                           return gpm != null ? gpm.MaskModel : null;
                     }
              }

              /// <summary>Width of the picture as shown, centred in the drawing canvas.</summary>
              public double PreviewContentWidth
              {
                     get { return _previewContentWidth; }
              }

              public double PreviewContentHeight
              {
                     get { return _previewContentHeight; }
              }

              /// <summary>
              /// Fits the picture into the preview area keeping its aspect (the smaller ratio, so all
              /// of it shows), in whole pixels, and has the drawing canvas follow. Example: 1920x1080
              /// into 800x600 gives 800x450. With no picture size yet the last size stays.
              /// </summary>
              public void RefreshPreviewSize()
              {
                     Size original = GenericPreviewModel != null ? GenericPreviewModel.OriginalSize : new Size();
                     if (original.Width <= 0 || original.Height <= 0)
                           return;

                     FrameworkElement area = _maskPreviewControl.contentGrid;
                     double zoom = Math.Min(area.ActualWidth / original.Width, area.ActualHeight / original.Height);
                     _previewContentWidth = (int)(original.Width * zoom);
                     _previewContentHeight = (int)(original.Height * zoom);
                     OnPropertyChanged("PreviewContentWidth");
                     OnPropertyChanged("PreviewContentHeight");
                     _maskPreviewControl._drawCancas.PreviewSizeChanged();
              }

              /// <summary>
              /// The base looks up from its own preview control, which this view does not make; this
              /// one looks up from the mask preview control.
              /// </summary>
              public new void SetTabPanelHeightFromTabControl()
              {
                     TabControl tabControl = VisualTree.FindParent<TabControl>(_maskPreviewControl);
                     if (tabControl != null)
                     {
                           TabPanel tabPanel = tabControl.Template.FindName("HeaderPanel", tabControl) as TabPanel;
                           if (tabPanel != null)
                           {
                                  TabPanelHeight = tabPanel.ActualHeight;
                           }
                     }
              }

              /// <summary>
              /// The picture of the selected shape's object when the dropper picks from it (the object
              /// has content and its preview is on); null otherwise, and the dropper then asks the mask
              /// model for the preview's picture.
              /// </summary>
              public IImageSource GetMaskShapeObjetcDropperImageSource()
              {
                     MaskEditorModel maskModel = MaskModel;
                     if (maskModel == null || !maskModel.IsMaskObjectSetContent || !maskModel.IsObjectPreviewEnable)
                           return null;

                     IEffectSource effectSource = maskModel.Source == null ? null : maskModel.Source.As<IEffectSource>();
                     IMaskPanelSource panel = effectSource == null ? null : effectSource.GetMaskPanel(MaskEditorModel.PanelShapeSelectIndex);
                     IBaseClip clip = panel == null ? null : panel.GetClip();
                     return clip != null && clip.Valid ? clip.As<IImageSource>() : null;
              }

              /// <summary>
              /// The source's frame at the mask effect's position. The dropper calls this off the
              /// dispatcher, so the request waits for the renderer; null unless the frame loaded.
              /// </summary>
              public BitmapSource GetMaskShapeObjetcDropperImage(IImageSource source)
              {
                     ImageParameters parameters = new ImageParameters();
                     MaskEditorModel maskModel = MaskModel;
                     if (maskModel != null)
                           parameters.Position = maskModel.EffectPosition;

                     DelayLoadedMrThumbnail thumbnail = new DelayLoadedMrThumbnail();
                     ICacheRequest request = source.GetImage(thumbnail, parameters, ThumbnailRequestOptions.WaitForMediaRecorder, null);
                     return request.State == CacheRequestState.Loaded ? thumbnail.BitmapSource : null;
              }
       }
}
