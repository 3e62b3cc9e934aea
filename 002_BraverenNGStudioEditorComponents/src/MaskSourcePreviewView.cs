/*
 * Shows a mask-source preview by placing a MaskSourcePreview control bound to this view and
 * exposing it as the view's UI element. After the base child views are built, it asks
 * ModelViewManager for an expert "Inlay" view and a "Slider" view of the same preview model and
 * nests whichever come back. A model change to IsAssetLoaded is raised again as IsSourceSelected,
 * which reads that flag from the model.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
       using Braveren.NGStudio.Api;
       using Braveren.AppFramework.WPF;
       using Braveren.NGStudio.EditorComponents.Util;
       using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
       using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
       using System.Windows;
       using System.ComponentModel;
       
       public class MaskSourcePreviewView : GenericPreviewView
       {
              protected MaskSourcePreview _maskPreviewControl;

              public  MaskSourcePreviewView():base()
              {
                     _maskPreviewControl = new MaskSourcePreview();
                     // Binding the control to this view lets its bindings reach properties such as
                     // IsSourceSelected and IsSourcePartsVisible.
                     _maskPreviewControl.DataContext = this;
                     
              }

              public override void Shutdown()
              {
                     base.Shutdown();
              }

              public override FrameworkElement UIElement
              {
                     get
                     {
                           return _maskPreviewControl;
                     }
              }

              public override string ViewName
              {
                     get
                     {
                           return "MaskSourcePreviewView";
                     }
              }

              public override void CreateChildViews()
              {
                     base.CreateChildViews();
                     IView view = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                     // When no Inlay view comes back, nothing is nested, InlayView keeps its
                     // earlier value and wave scrub zoom is left untouched.
                     if (view != null)
                     {
                           AddNestedView(view);
                           InlayView = view;
                           ((IPreviewMediaPlayerModel)GenericPreviewModel).EnableWavePreviewScrubZoom = false;
                     }
                     
                     // Looked up whether or not the Inlay lookup succeeded.
                     IView sliderView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Slider")); 
                     if (sliderView != null )
                     {
                           AddNestedView(sliderView);
                           TransportRulerView = sliderView;
                     }
              }

              public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
              {
                     base.OnModelPropertyChanged(sender, e);

                     switch (e.PropertyName)
                    {
                           // IsSourceSelected is derived from IsAssetLoaded and has no change
                           // event of its own, so this re-raise keeps bound controls up to date.
                           case "IsAssetLoaded": base.OnPropertyChanged("IsSourceSelected"); break;
                    }
              }

              public override bool IsSourcePartsVisible
              {
                     get { return true; }
              }

              public override bool IsDualModeButtonVisible
              {
                     get { return false; }
              }

              public override bool IsSourceSelected 
              { 
                     // The model must implement IPreviewMediaPlayerModel; otherwise the cast
                     // throws an InvalidCastException.
                     get { return ((IPreviewMediaPlayerModel)GenericPreviewModel).IsAssetLoaded; } 
              }
       }
}
