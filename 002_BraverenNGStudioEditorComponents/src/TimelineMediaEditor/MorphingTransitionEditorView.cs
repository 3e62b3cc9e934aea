/*
 * Builds the editor view for a morphing transition, which owns a MorphingTransitionEditorControl,
 * keeps it bound to the current model and hosts nested views inside it. Setting Model rewires the
 * control's change subscription and data context. Initialize then adds a transport view for the
 * preview, sets pan/zoom fit margins and gives the control a back-reference to this view.
 * CreateChildViews places views built from the model's nested models, and Shutdown clears these
 * references before the base teardown.
 */
#region -- using --
using System.Windows;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.Utilities;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Commands;
using System.Windows.Controls;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Msg.Common;
using Braveren.PinnacleServices.Msg.AssetWatcher;
using Braveren.AppFramework.WPF.Native;
using Braveren.PinnacleServices.Client;
using AppFramework.WPF.Windows.Layout;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices.Assets;
using Braveren.PinnacleServices.ProjectServices;
using Microsoft.Win32;
#endregion

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineMediaEditor
{
    class MorphingTransitionEditorView : EditorView
    {
        /// <summary>
        /// Filled during Initialize and cleared in Shutdown, so it is null before initialization
        /// and after shutdown.
        /// </summary>
        IProjectSettingsInspectorControlPanelModel _projectsettings;
        public IProjectSettingsInspectorControlPanelModel ProjectSettings
        {
            get { return _projectsettings; }
        }

        public MorphingTransitionEditorView()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorView::MorphingTransitionEditorView ()"))
            {
                // Created here so the control exists before the Model setter and the later setup
                // methods use it.
                _uiElement = new MorphingTransitionEditorControl();
            }
        }

        #region -- Model --

        public override IModel Model
        {
            set
            {
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorView::Model::set ()"))
                {
                    // The base setter runs first and _model is then re-read through the Model
                    // getter. The old model is unsubscribed before it is replaced, so the control
                    // stops hearing it. A model of another type leaves _model null with no
                    // subscription, while DataContext is still set.
                    base.Model = value;
                    if (_model != null)
                    {
                        _model.PropertyChanged -= new PropertyChangedEventHandler(_uiElement.OnModelPropertyChanged);
                    }
                    _model = Model as MorphingTransitionEditorModel;
                    if (_model != null)
                    {
                        _model.PropertyChanged += new PropertyChangedEventHandler(_uiElement.OnModelPropertyChanged);
                    }
                    _uiElement.DataContext = Model;
                }
            }
        }

        #endregion -- Model --

        #region -- UIElement --

        private MorphingTransitionEditorControl _uiElement;
        public override FrameworkElement UIElement
        {
            get { return _uiElement; }
        }

        #endregion -- UIElement --

        #region -- Event Handlers --

        private MorphingTransitionEditorModel _model;

        #endregion -- Event Handlers --

        #region -- Methods --

        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorView::Initialize"))
            {
                // Base initialization runs first because the nested transport view is initialized
                // with this view's MVCInfo.
                base.Initialize(info);

                if ((Model as MorphingTransitionEditorModel).PreviewModel!=null)
                {
                    IModel transportModel = (Model as MorphingTransitionEditorModel).PreviewModel.M_Transport;
                    IView transportView = ModelViewManager.GetView(transportModel, new MvViewHint(MvExpertLevel.Default, "TransportControls"));
                    if (transportView != null)
                    {
                        transportView.Initialize(this.MVCInfo);
                        AddNestedView(transportView);

                        if (transportView is ITransportView)
                        {
                            ITransportView tv = transportView as ITransportView;
                            // The transport view gets the result of Inverse() on edit buttons,
                            // next/previous and shuttle, not that combination itself.
                            tv.Elements = (TransportElements.EditButtons | TransportElements.NextAndPrev | TransportElements.Shuttle).Inverse();
                        }

                        FrameworkElement fe = transportView.UIElement;
                        if (fe != null)
                        {
                            // The element goes into ButtonsHolder only when there is one; the
                            // transport view stays nested either way.
                            _uiElement.ButtonsHolder.Child = fe;
                        }
                    }
                }

                if (_model.PanZoomModel != null)
                {
                    _model.PanZoomModel.PnZCal.FitMargin = new Thickness(10, 10, 10, 20);
                }

                _projectsettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();

                // Set last, after the transport view and project settings are in place; Shutdown
                // sets it back to null.
                _uiElement.View = this;

            }
        }

        public override void Shutdown()
        {
            _projectsettings = null;
            _uiElement.View = null;
            // Detaches the bottom-bar element placed by CreateChildViews before base.Shutdown
            // runs.
            _uiElement.EditorBottomBar.Child = null;

            base.Shutdown();
        }

        public override void CreateChildViews()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MorphingTransitionEditorView::CreateChildViews"))
            {
                MorphingTransitionEditorModel model = Model as MorphingTransitionEditorModel;
                if (model == null)
                {
                    return;
                }

                // Only bottom-bar and preview media player models get views; null entries and
                // other models are skipped. With several bottom-bar models only the last stays in
                // EditorBottomBar, while each preview model adds an element to InlayGrid.
                foreach (Model m in Model.NestedModels)
                {
                    if (m == null)
                    {
                        continue;
                    }

                    if (m is IEditorBottomBarModel)
                    {
                        IView view = ModelViewManager.GetView(m);
                        AddNestedView(view);
                        _uiElement.EditorBottomBar.Child = view.UIElement;
                    }
                    else if (m is PreviewMediaPlayerModel)
                    {
                        // Uses an Expert "Inlay" hint and a default MVCInfo, whereas the
                        // bottom-bar view is not initialized here.
                        IView view = ModelViewManager.GetView(m, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                        view.Initialize(default(MVCInfo));
                        AddNestedView(view);
                        _uiElement.InlayGrid.Children.Add(view.UIElement);
                    }
                }
            }
        }

        #endregion -- Methods --

        public override string ViewName
        {
            get { return @"Morphing Transition Editor"; }
        }
    }
}
