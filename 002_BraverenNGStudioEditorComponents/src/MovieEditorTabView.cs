/*
 * Hosts three panes in a MovieEditorTabControl: the library browser, the timeline/media editor and
 * the mask editor. It lays them out according to which panes float and whether dual mode is on.
 * Initialize builds each pane through ModelViewManager, places it in a content slot, subscribes to
 * its notifications and restores its float flag from ISettings; Shutdown unsubscribes and saves
 * the flags under the same keys. An IsFloat change runs in two steps: OnViewPropertyChanging
 * empties the slots, then OnViewPropertyChanged rebuilds them through RefreshView and sets CurTab.
 * RefreshView also mirrors float and layout flags into the model and updates
 * MediaEditorModel.IsActive.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MovieEditorTabView : View
    {
        /// <summary>
        /// userControl is created in the constructor because the Model setter and UIElement both
        /// use it, and Initialize fills its content slots.
        /// </summary>
        public MovieEditorTabView() : base()
        {
            userControl = new MovieEditorTabControl();
        }

        /// <summary>
        /// Only nested models that are neither library models nor timeline/media editor models get
        /// a view here, looked up with this view's own hint. Initialize builds those two panes
        /// itself with explicit hints. A model for which GetView returns null is skipped.
        /// </summary>
        public override void CreateChildViews()
        {
            foreach (Model m in this.Model.NestedModels) 
            {
                if (!(m is IRichLibraryModel) && !(m is TimelineMediaEditorModel))
                {
                    IView view = ModelViewManager.GetView((IModel) m, this.MvViewHint);
                    if (view != null)
                    {
                        AddNestedView(view);
                    }
                }
            }
        }

        /// <summary>
        /// All three panes are assigned before RefreshTimelineMediaEditorActive runs, because it
        /// reads the library and media editor float flags. The PropertyChanging/PropertyChanged
        /// handlers are attached before the float flags are restored at the end. Any IsFloat
        /// notification raised while restoring therefore reaches them.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            //
            // Setup the Library view
            //
            MovieEditorTabModel model = this.Model as MovieEditorTabModel;
            // The library pane is requested with the "compact" hint, while the editor panes use
            // only the default expert level. Later code casts this view to IRichLibraryView,
            // IFloatView and IView and dereferences the results, so the view returned here must
            // implement all three.
            IView viewLib = ModelViewManager.GetView(model.BrowserModel, new MvViewHint(MvExpertLevel.Default, "compact"));
            _libView = viewLib as IRichLibraryView;
            // Each pane comes initialized from GetView before its UIElement is placed into a
            // content slot and registered as a nested view.
            userControl.libContent.Content = viewLib.UIElement;
            AddNestedView(viewLib);
            (_libView as IFloatView).PropertyChanging += OnViewPropertyChanging;
            (_libView as IView).PropertyChanged += OnViewPropertyChanged;

            //
            // Setup the Media Editor view
            //
            IView viewMediaEditor = ModelViewManager.GetView(model.MediaEditorModel, new MvViewHint(MvExpertLevel.Default));
            _timelineMediaEditorView = viewMediaEditor;
            userControl.editorContent.Content = viewMediaEditor.UIElement;
            AddNestedView(viewMediaEditor);
            (_timelineMediaEditorView as IFloatView).PropertyChanging += OnViewPropertyChanging;
            _timelineMediaEditorView.PropertyChanged += OnViewPropertyChanged;

            //
            // Setup the Mask Editor view
            //
            IView viewMaskEditor = ModelViewManager.GetView(model.MaskEditorModel, new MvViewHint(MvExpertLevel.Default));
            _maskEditorView = viewMaskEditor;
            userControl.maskContent.Content = viewMaskEditor.UIElement;
            AddNestedView(viewMaskEditor);
            (_maskEditorView as IFloatView).PropertyChanging += OnViewPropertyChanging;
            _maskEditorView.PropertyChanged += OnViewPropertyChanged;

            //
            // Subscribe to events
            //
            userControl.UnDockClick += new EventHandler(OnUndockClick);
            // The swap button is not handled inside this view; its click is passed on through
            // SwapEvent.
            userControl.swapButton.Click += new RoutedEventHandler(OnSwapButton_Click);

            // Computed before the float flags are restored below, so it sees each pane's float
            // state as it was created.
            RefreshTimelineMediaEditorActive();

            //
            // Restore the floating state of   the media editor window and library and
            // mask editor. By default, all three are non-floating
            //
            ISettings settings = PublicInterface.Get<ISettings>();
            // Each pane's flag is read with this.ViewName plus the pane's ViewName as the first
            // argument, the same text plus "IsFloat" as the second, and false as the fallback.
            // Shutdown writes with the identical pair, so any change to either string must be made
            // in both places.
            if (settings != null)
            {
                if (_libView != null)
                    (_libView as IFloatView).IsFloat = settings.ReadSettingBool(this.ViewName + (_libView as IView).ViewName, this.ViewName + (_libView as IView).ViewName + "IsFloat", false);

                if (_timelineMediaEditorView != null)
                    (_timelineMediaEditorView as IFloatView).IsFloat = settings.ReadSettingBool(this.ViewName + _timelineMediaEditorView.ViewName, this.ViewName + _timelineMediaEditorView.ViewName + "IsFloat", false);
                
                if (_maskEditorView != null)
                    (_maskEditorView as IFloatView).IsFloat = settings.ReadSettingBool(this.ViewName + _maskEditorView.ViewName, this.ViewName + _maskEditorView.ViewName + "IsFloat", false);
            }
        }

        /// <summary>
        /// Handlers are detached first, then each float flag is written with the same argument pair
        /// Initialize reads. Removing with a new delegate works because delegates compare equal by
        /// target and method. base.Shutdown runs last, after the panes' state has been read.
        /// </summary>
        public override void Shutdown()
        {
            userControl.UnDockClick -= new EventHandler(OnUndockClick);
            userControl.swapButton.Click -= new RoutedEventHandler(OnSwapButton_Click);

            (_maskEditorView as IFloatView).PropertyChanging -= OnViewPropertyChanging;
            (_timelineMediaEditorView as IFloatView).PropertyChanging -= OnViewPropertyChanging;
            (_libView as IFloatView).PropertyChanging -= OnViewPropertyChanging;

            _maskEditorView.PropertyChanged -= OnViewPropertyChanged;
            _timelineMediaEditorView.PropertyChanged -= OnViewPropertyChanged;
            (_libView as IView).PropertyChanged -= OnViewPropertyChanged;

            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                if (_libView != null)
                    settings.WriteSettingBool(this.ViewName + (_libView as IView).ViewName, this.ViewName + (_libView as IView).ViewName + "IsFloat", (_libView as IFloatView).IsFloat);
                
                if (_timelineMediaEditorView != null)
                    settings.WriteSettingBool(this.ViewName + _timelineMediaEditorView.ViewName, this.ViewName + _timelineMediaEditorView.ViewName + "IsFloat", (_timelineMediaEditorView as IFloatView).IsFloat);
                
                if (_maskEditorView != null)
                    settings.WriteSettingBool(this.ViewName + _maskEditorView.ViewName, this.ViewName + _maskEditorView.ViewName + "IsFloat", (_maskEditorView as IFloatView).IsFloat);
            }

            base.Shutdown();
        }

        // Overrides
        public override string ViewName
        {
            // The runtime type's full name, which is the prefix of every settings key used for the
            // float flags. A subclass therefore gets its own stored flags.
            get { return this.GetType().ToString(); }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return userControl; }
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // DataContext is set before base.Model, so the control's bindings already point at
                // the new model when the base setter runs.
                userControl.DataContext = value;
                base.Model = value;
            }
        }

        public bool MaskFeatureEnable
        {
            get
            {
                // False unless the model, its media editor model and its timeline model all exist
                // and the timeline reports the mask feature as enabled.
                var model = Model as MovieEditorTabModel;
                return (model != null) && (model.MediaEditorModel != null) && (model.MediaEditorModel.TimelineModel != null) &&
                    (model.MediaEditorModel.TimelineModel.IsMaskFeatureEnable);
            }
        }

        // Event Handlers
        void OnSwapButton_Click(object sender, RoutedEventArgs e)
        {
            // SwapEvent is a plain delegate field that is null while nothing is assigned, hence
            // the check.
            if (SwapEvent != null)
                SwapEvent(sender, e);
        }

        /// <summary>
        /// The button name carried in FloatEventArgs decides which pane's float flag flips. Each
        /// branch only picks floatView and may move CurTab, and the single toggle happens at the
        /// end. An unmatched button name leaves floatView null, so nothing changes.
        /// </summary>
        public void OnUndockClick(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.Assert(userControl.DataContext != null);
            FloatEventArgs args = e as FloatEventArgs;
            MovieEditorTabModel model = this.Model as MovieEditorTabModel;
            IFloatView floatView = null;

            if (model == null)
            {
                return;
            }

            if (args.FloatButtonName == "floatModeButton")
            {
                // floatModeButton flips the current tab's pane and moves CurTab to another pane.
                // For example, with CurTab set to Library and the editor already floating, the
                // library is picked and CurTab becomes Mask. If the editor is docked instead,
                // CurTab becomes Editor.
                if (model.CurTab == CurTabType.Library)
                {
                    floatView = _libView as IFloatView;
                    if ((_timelineMediaEditorView as IFloatView).IsFloat)
                    {
                        model.CurTab = CurTabType.Mask;
                    }
                    else
                    {
                        model.CurTab = CurTabType.Editor;
                    }
                }
                else if (model.CurTab == CurTabType.Editor)
                {
                    floatView = _timelineMediaEditorView as IFloatView;
                    if ((_libView as IFloatView).IsFloat)
                    {
                        model.CurTab = CurTabType.Mask;
                    }
                    else
                    {
                        model.CurTab = CurTabType.Library;
                    }
                }
                else
                {
                    floatView = _maskEditorView as IFloatView;
                    if ((_libView as IFloatView).IsFloat)
                    {
                        model.CurTab = CurTabType.Editor;
                    }
                    else
                    {
                        model.CurTab = CurTabType.Library;
                    }
                }
            }
            else if (args.FloatButtonName == "leftFloatModeButton")
            {
                floatView = _libView as IFloatView;
            }
            else if (args.FloatButtonName == "rightFloatModeButton")
            {
                // From the Editor tab, the editor pane flips, and CurTab moves to Mask only when
                // the mask feature is enabled. From any other tab, the mask pane flips and CurTab
                // becomes Editor.
                if (model.CurTab == CurTabType.Editor)
                {
                    floatView = _timelineMediaEditorView as IFloatView;
                    if (MaskFeatureEnable)
                    {
                        model.CurTab = CurTabType.Mask;
                    }
                }
                else
                {
                    floatView = _maskEditorView as IFloatView;
                    model.CurTab = CurTabType.Editor;
                }
            }
            else if (args.FloatButtonName == "singleFloatModeButton")
            {
                // The choice depends on the library and editor flags. Traced: if both float, the
                // mask pane is picked. If only the library floats, the editor is picked. If the
                // library is docked, both remaining branches end at the library pane.
                if ((_libView as IFloatView).IsFloat)
                {
                    if ((_timelineMediaEditorView as IFloatView).IsFloat)
                    {
                        floatView = _maskEditorView as IFloatView;
                    }
                    else
                    {
                        floatView = _timelineMediaEditorView as IFloatView;
                    }
                }
                else if ((_timelineMediaEditorView as IFloatView).IsFloat)
                {
                    if ((_libView as IFloatView).IsFloat)
                    {
                        floatView = _maskEditorView as IFloatView;
                    }
                    else
                    {
                        floatView = _libView as IFloatView;
                    }
                }
                else 
                {
                    if ((_libView as IFloatView).IsFloat)
                    {
                        floatView = _timelineMediaEditorView as IFloatView;
                    }
                    else
                    {
                        floatView = _libView as IFloatView;
                    }
                }
            }

            // the last step is unFloat the selected one
            if (floatView != null)
            {
                // The flip comes after CurTab has already been changed above, so the new tab is in
                // the model before any IsFloat handlers run.
                floatView.IsFloat = !floatView.IsFloat;
            }
        }

        /// <summary>
        /// A dual-mode change rebuilds the whole layout, while a CurTab change only decides whether
        /// the media editor stays active.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MovieEditorTabModel model = Model as MovieEditorTabModel;
            if (e.PropertyName == "IsDualMode")
            {

                RefreshView();

                if (model.IsDualMode && model.CurTab == CurTabType.Library)
                {
                    // This is bulletproofing in case the IsDualMode property became
                    // true while the timeline/media editor was floating. This 
                    // way you won't get an empty dual window even if you attempt to 
                    // float the media editor.
                    //
                    model.CurTab = CurTabType.Editor;
                }
            }
            else if (e.PropertyName == "CurTab")
            {
                RefreshTimelineMediaEditorActive();
            }
        }

        // Public members
        public IRichLibraryView LibView { get { return _libView; } }
        public IView TimelineMediaEditorView { get { return _timelineMediaEditorView; } }
        public IView MaskEditorView { get { return _maskEditorView; } }

        // Private Members
        private void OnViewPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // Runs before a pane's IsFloat changes and empties all six docked and dual slots. This
            // leaves the pane's UIElement with no parent slot when it moves, since a WPF element
            // can be the content of only one parent at a time. OnViewPropertyChanged then places
            // the panes again.
            if (e.PropertyName != "IsFloat")
                return;

            userControl.libContent.Content = null;
            userControl.editorContent.Content = null;
            userControl.maskContent.Content = null;
            userControl.dualEditorContent.Content = null;
            userControl.dualMaskContent.Content = null;
            userControl.dualLibContent.Content = null;
        }

        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsFloat")
                return;

            // The layout is rebuilt first; then the pane that raised the change may become the
            // current tab.
            RefreshView();
            RefreshCurTab(sender);
        }

        // Timeline/MediaEditor is only active when visible. This property
        // controls when auto refresh is performed. Calling this clip 
        // viewer or beat-by-beat viewer is dependent on this property.
        //
        private void RefreshTimelineMediaEditorActive()
        {
            if (!(Model is MovieEditorTabModel))
            {
                return;
            }

            var model = Model as MovieEditorTabModel;

            bool libFloat = (_libView as IFloatView).IsFloat;
            bool mediaEditorFloat = (_timelineMediaEditorView as IFloatView).IsFloat;
            // MediaEditorModel.IsActive becomes false only when every condition holds: nothing
            // floats, single mode is on, another tab is current, and the tab is active.
            bool isMediaEditorHidden = !libFloat && !mediaEditorFloat && !model.IsDualMode && (model.CurTab != CurTabType.Editor) && model.IsActive;
            
            // Example: library and editor docked, single mode, CurTab set to Mask and the tab
            // active. isMediaEditorHidden is true, so IsActive becomes false. If the editor were
            // floating instead, IsActive would stay true.
            model.MediaEditorModel.IsActive = !isMediaEditorHidden;
        }

        /// <summary>
        /// A pane that has just been docked becomes the current tab, but the library does so only
        /// outside dual mode. A pane that has just floated leaves CurTab unchanged.
        /// </summary>
        private void RefreshCurTab(object sender)
        {
            if (!(Model is MovieEditorTabModel))
            {
                return;
            }
            var model = Model as MovieEditorTabModel;

            if ((sender == _libView) && !(sender as IFloatView).IsFloat && !model.IsDualMode)
            {
                model.CurTab = CurTabType.Library;
            }
            else if ((sender == _timelineMediaEditorView) && !(sender as IFloatView).IsFloat)
            {
                model.CurTab = CurTabType.Editor;
            }
            else if ((sender == _maskEditorView) && !(sender as IFloatView).IsFloat)
            {
                model.CurTab = CurTabType.Mask;
            }
        }

        /// <summary>
        /// Picks one of three layouts by how many panes count as floating. The real float flags are
        /// copied into the model before the mask flag is overridden, so IsMaskFloat reports the
        /// pane's actual state.
        /// </summary>
        private void RefreshView()
        {
            if (!(Model is MovieEditorTabModel))
            {
                return;
            }

            var model = Model as MovieEditorTabModel;

            bool libFloat = (_libView as IFloatView).IsFloat;
            bool editFloat = (_timelineMediaEditorView as IFloatView).IsFloat;
            bool maskFloat = (_maskEditorView as IFloatView).IsFloat;

            model.IsLibFloat = libFloat;
            model.IsEditorFloat = editFloat;
            model.IsMaskFloat = maskFloat;

            // With the mask feature off, the mask pane counts as floating and never takes a slot.
            // Example: library floating with the feature off gives floatCount 2, and the single
            // slot shows the editor.
            if (!MaskFeatureEnable)
                maskFloat = true;

            int floatCount = 0;

            if (libFloat) ++floatCount;
            if (editFloat) ++floatCount;
            if (maskFloat) ++floatCount;

            //
            // First check if all are floating, then they all become
            // hidden.
            //
            if (floatCount == 3)
            {
                userControl.libContent.Content = null;
                userControl.editorContent.Content = null;
                userControl.maskContent.Content = null;
                userControl.dualEditorContent.Content = null;
                userControl.dualMaskContent.Content = null;
                userControl.dualLibContent.Content = null;
                userControl.singleContent.Content = null;
                return;
            }
            else if (floatCount == 2)
            {
                //
                // Since two floating windows are open, the remaining unfloated controls will
                // be hidden. The "single" view will be shown, placing the remaining control in
                // the window and preventing the unfloat button from disappearing. 
                //
                userControl.libContent.Content = null;
                userControl.editorContent.Content = null;
                userControl.maskContent.Content = null;
                userControl.dualEditorContent.Content = null;
                userControl.dualMaskContent.Content = null;
                userControl.dualLibContent.Content = null;
                userControl.singleContent.Content = null;
                model.IsSingleContent = true;
                model.IsShowDual = false;


                // Exactly one pane counts as docked here, and it goes into singleContent, checked
                // in library, editor, mask order.
                if (!libFloat)
                {
                    userControl.singleContent.Content = (_libView as IView).UIElement;
                }
                else if (!editFloat)
                {
                    userControl.singleContent.Content = _timelineMediaEditorView.UIElement;
                }
                else if (!maskFloat)
                {
                    userControl.singleContent.Content = _maskEditorView.UIElement;
                }

                // Returning here skips the IsSingleContent reset and the
                // RefreshTimelineMediaEditorActive call at the end of the method.
                return;
            }
            else
            {
                // Zero or one pane floats in this branch, so the single slot is emptied and either
                // the dual or the docked layout is used.
                userControl.singleContent.Content = null;

                //
                // The dual mode layout is only used when the library is dual mode and
                // not floating.
                //  
                if (!libFloat && model.IsDualMode)
                {
                    userControl.libContent.Content = null;
                    userControl.editorContent.Content = null;
                    userControl.maskContent.Content = null;
                    if (!editFloat)
                    {
                        userControl.dualEditorContent.Content = _timelineMediaEditorView.UIElement;
                    }
                    if (!maskFloat)
                    {
                        userControl.dualMaskContent.Content = _maskEditorView.UIElement;
                    }
                    userControl.dualLibContent.Content = (_libView as IView).UIElement;
                    // In dual mode, column 1 gets the model's minimum editor width and the editor
                    // column copies the library column's width. The docked layout below resets
                    // both.
                    userControl.mainGrid.ColumnDefinitions[1].MinWidth = model.MinEditorColWidth;
                    model.EditorColWidth = model.LibraryColWidth;

                    model.IsShowDual = true;
                }
                else
                {
                    if (libFloat)
                    {
                        userControl.MediaEditorGrid.Margin = new Thickness();
                        userControl.MaskGrid.Margin = new Thickness();
                    }
                    else
                    {
                        // The 43-unit left margin on the editor and mask grids applies only while
                        // the library is docked; with the library floating, both grids use zero
                        // margin.
                        userControl.MediaEditorGrid.Margin = new Thickness(43, 0, 0, 0);
                        userControl.MaskGrid.Margin = new Thickness(43, 0, 0, 0);
                    }

                    userControl.dualEditorContent.Content = null;
                    userControl.dualMaskContent.Content = null;
                    userControl.dualLibContent.Content = null;

                    // Each docked slot holds its pane only while that pane is docked. The dual
                    // slots are cleared just above, so no UIElement sits in two slots.
                    userControl.editorContent.Content = (editFloat ? null : _timelineMediaEditorView.UIElement);
                    userControl.libContent.Content = (libFloat ? null : (_libView as IView).UIElement);
                    userControl.maskContent.Content = (maskFloat ? null : _maskEditorView.UIElement);

                    userControl.mainGrid.ColumnDefinitions[1].MinWidth = 0;
                    model.EditorColWidth = new GridLength(0, GridUnitType.Star);

                    model.IsShowDual = false;
                }
            }

            model.IsSingleContent = false;
            RefreshTimelineMediaEditorActive();
        }

        /// <summary>
        /// Created by the constructor; Initialize, Shutdown and RefreshView all work through its
        /// named slots, grids and buttons.
        /// </summary>
        protected MovieEditorTabControl userControl;

        /// <summary>
        /// A public delegate field rather than an event, raised with the swap button's sender and
        /// arguments.
        /// </summary>
        public EventHandler SwapEvent;

        /// <summary>
        /// Assigned in Initialize. RefreshView, OnUndockClick and Shutdown dereference these
        /// without null checks, so Initialize must have run before any of them.
        /// </summary>
        private IRichLibraryView _libView;
        private IView _timelineMediaEditorView;
        private IView _maskEditorView;
    }
}
