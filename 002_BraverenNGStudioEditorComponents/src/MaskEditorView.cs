/*
 * Hosts the mask editor's WPF control and plugs child views into it. When the framework sets a
 * MaskEditorModel as the Model, the setter gives the model the control's dispatcher and makes the
 * model the control's DataContext. CreateChildViews then walks the model's nested models and asks
 * ModelViewManager for a view for each one. Each view's UIElement either goes into a named host in
 * the control or is only registered as a nested view. "IsActive" changes on the model are passed
 * on to the control, and switching float mode on opens an undocked window for this view.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Braveren;
using Braveren.AppFramework.WPF;
using Braveren.EditUI.Core;
using Braveren.EditUI.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util.FloatWindow;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal class MaskEditorView : Braveren.AppFramework.WPF.View
  {
    /// <summary>
    /// Created in the constructor, so UIElement is non-null before any model or child view is set.
    /// </summary>
    protected MaskEditorControl userControl = null;
    /// <summary>
    /// Set from the horizontal library view in CreateChildViews. It stays null when no media
    /// library model is nested or that view doesn't implement ILowerLibraryView.
    /// </summary>
    public ILowerLibraryView V_LowerLibrary;
    public MaskEditorView()
    {
      userControl = new MaskEditorControl();
    }

    public override string ViewName
    {
      get { return "MaskEditorView"; }
    }

    public override void CreateChildViews()
    {
      foreach (AppFramework.WPF.Model m in Model.NestedModels)
      {
        if (m is IMediaLibraryModel)
        {
          // The horizontal view fills the effect library host. When the view supports it,
          // centering of the selected item and drag-and-drop are turned off.
          IView v = ModelViewManager.GetView(m, new MvViewHint(MvExpertLevel.Default, "horizontal"));
          if (v != null)
          {
            IHorizontalNavigatorView h = v as IHorizontalNavigatorView;

            if (h != null)
            {
              h.IsCenteringSelectedItem = false;
              h.SupportDragAndDrop = false;
            }
            this.userControl.ucEffectLib.Child = v.UIElement;
            this.V_LowerLibrary = v as ILowerLibraryView;
            AddNestedView(v);
          }
          // This vertical view fills ucAssetLib and shows the recent-library control at its top.
          v = ModelViewManager.GetView(m, new MvViewHint(MvExpertLevel.Default, "vertical"));
          if (v != null)
          {
            IMediaEditorView mav = v as IMediaEditorView;
            if (mav != null)
            {
              mav.TopControlType = MediaEditor_TopControlType.ShowRecentLibabryControl;
            }
            this.userControl.ucAssetLib.Child = v.UIElement;
            AddNestedView(v);
          }

          // The same hint is requested again for the import control's asset host, because one WPF
          // element can't be the child of two hosts at once.
          v = ModelViewManager.GetView(m, new MvViewHint(MvExpertLevel.Default, "vertical"));
          if (v != null)
          {
            IMediaEditorView mav = v as IMediaEditorView;
            if (mav != null)
            {
              mav.TopControlType = MediaEditor_TopControlType.ShowRecentLibabryControl;
            }
            this.userControl.importMediaControl.ucAssetLib.Child = v.UIElement;
            AddNestedView(v);
          }
        }
        else if (m == MaskModel.SourcePreviewModel)
        {
          // The branch is chosen by model identity, and a media library model is matched first. A
          // model that is the mask's SourcePreviewModel gets the MaskSourcePreviewView hint, and
          // its element becomes the control's SourceElement.
          IView v = ModelViewManager.GetView(MaskModel.SourcePreviewModel, new MvViewHint(MvExpertLevel.Default, "MaskSourcePreviewView"));
          if (v != null)
          {
            AddNestedView(v);
            this.userControl.SourceElement = v.UIElement;
          }
        }
        else if (m == MaskModel.MaskObjectSourcePreviewModel)
        {
          // Uses the same hint as the source preview, but the element goes to
          // MaskObjectSourceElement.
          IView v = ModelViewManager.GetView(MaskModel.MaskObjectSourcePreviewModel, new MvViewHint(MvExpertLevel.Default, "MaskSourcePreviewView"));
          if (v != null)
          {
            AddNestedView(v);
            this.userControl.MaskObjectSourceElement = v.UIElement;
          }
        }
        else if (m == MaskModel.PreviewModel)
        {
          // The mask clip with the drawing canvas and tools over it.
          IView v = ModelViewManager.GetView(MaskModel.PreviewModel, new MvViewHint(MvExpertLevel.Default, "MaskPreviewView"));
          if (v != null)
          {
            // Only registered as nested; its element isn't placed in the control here.
            this.AddNestedView(v);
          }
        }
        else
        {
          // Any other nested model is resolved with this view's own hint.
          IView v = ModelViewManager.GetView(m, this.MvViewHint);
          if (v != null)
          {
            this.AddNestedView(v);
          }
        }
      }
    }

    public override void Initialize(MVCInfo info)
    {
      base.Initialize(info);
    }

    public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The control reacts before the base class handles the change.
      if (e.PropertyName == "IsActive")
      {
        this.userControl.OnModelActiveChanged();
      }
      base.OnModelPropertyChanged(sender, e);
    }

    public override FrameworkElement UIElement
    {
      get
      {
        return userControl;
      }
    }

    public override IModel Model
    {
      get
      {
        return base.Model;
      }

      set
      {
        // The dispatcher is handed over before DataContext and base.Model change. A value that
        // isn't a MaskEditorModel still becomes DataContext and Model, but MaskModel then yields
        // null.
        MaskEditorModel mm = value as MaskEditorModel;
        if (mm != null)
        {
          mm.UiDispatcher = this.userControl.Dispatcher;
        }
        this.userControl.DataContext = value;
        base.Model = value;
      }
    }

    private MaskEditorModel MaskModel
    {
      get { return this.Model as MaskEditorModel; }
    }

    public override bool IsFloat
    {
      get { return base.IsFloat; }
      set
      {
        // An unchanged value does nothing. Drawing-end is turned off on the model before the
        // change is announced, and only a switch to true opens the undocked window.
        if (_isFloatMode != value)
        {
          if (MaskModel != null)
          {
            MaskModel.CanDrawEnd = false;
          }
          this.OnPropertyChanging("IsFloat");
          _isFloatMode = value;
          if (_isFloatMode)
          {
            Util.FloatWindow.FloatWindow.OpenUndockWindow(this);
          }
          this.OnPropertyChanged("IsFloat");
        }
      }
    }

    public override string FloatTitle
    {
      // Looked up on every read, so it follows the current translation.
      get { return StringTranslator.GetString("MaskEditor.FloatWindowTitle"); }
    }
  }
}
