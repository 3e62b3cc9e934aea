/*
 * Runs the mask drawing tools and keeps them in step with the MaskEditorModel held in DataContext
 * and with the MaskDrawingCanvas. Model changes come in through OnRefreshShapes, which reads the
 * current area's shape list and redraws the canvas graphs. User edits go back out through
 * AsynGraphToEffect, which collects every graph's operator property into an interpolation command
 * and runs it on the timeline's command sequence. Loaded and Unloaded attach and detach the model
 * events and the main window key events. The _mouseDownOnCanvas flag pairs a press with its
 * release, so only drags that began on the canvas commit changes. Unfinished vector, brush and
 * dropper graphs are closed by OnDrawEnd before a tool change, an Escape or right-click cancel,
 * hiding the mask, or unload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.PinnacleNotifications;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.Localization;
using Braveren.PinnacleServices.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// MaskDrawTools.xaml 的交互逻辑
	/// </summary>
	public partial class MaskDrawTools : DrawingToolsBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing delegate behind the PropertyChanged accessors. Only code inside this class
		/// invokes it, through OnPropertyChanged.
		/// </summary>
		private PropertyChangedEventHandler PropertyChangedHandler;

		/// <summary>
		/// Set to true in OnTargetMouseDown and cleared in OnTargetMouseUp. While a button is held,
		/// it tells a drag that started on the canvas apart from one that started elsewhere.
		/// </summary>
		private bool _mouseDownOnCanvas;

		/// <summary>
		/// Raises PropertyChanged with the given name. Nothing is raised when no handler is
		/// attached.
		/// </summary>
		private void OnPropertyChanged(string PropertyName)
		{
			if (this.PropertyChangedHandler != null)
				this.PropertyChangedHandler(this, new PropertyChangedEventArgs(PropertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				/// <summary>
				/// This is a public event. Just relay it to the internal handler.
				/// This is done so that the PropertyChanged event is not explicitly exposed
				/// thus preventing external clients from raising it.
				/// </summary>
				PropertyChangedEventHandler originalHandler, willBeHandler;
				// Lock-free add. CompareExchange stores the combined delegate only if the field
				// still holds the delegate read at the top of the loop. If another thread changed
				// it in between, the loop reads the field again and retries, so no subscription is
				// lost.
				do
				{
					originalHandler = this.PropertyChangedHandler;
					willBeHandler = (PropertyChangedEventHandler)Delegate.Combine(originalHandler, value);
				} while (originalHandler != System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedHandler, willBeHandler, originalHandler));
			}
			remove
			{
				PropertyChangedEventHandler originalHandler, willBeHandler;
				// Same retry pattern as add. Delegate.Remove drops the last matching occurrence of
				// the handler, and the result is null when none remain.
				do
				{
					originalHandler = this.PropertyChangedHandler;
					willBeHandler = (PropertyChangedEventHandler)Delegate.Remove(originalHandler, value);
				} while (originalHandler != System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedHandler, willBeHandler, originalHandler));
			}
		}
        
		/// <summary>
		/// InitTools must run before anything looks up _tools, because tools are fetched by index.
		/// The visibility handler is attached after both steps.
		/// </summary>
		public MaskDrawTools()
		{
			InitializeComponent();
			InitTools();
            IsVisibleChanged += OnIsVisibleChanged;
		}

        /////////////////////////////////////////////////
        // public definition
        /////////////////////////////////////////////////
        #region public definition

        public override IDrawSource DrawTarget
        {
            get
            {
                return base.DrawTarget;
            }
            set
            {
                // The base setter runs first. The time sync, mask visibility and shape refresh
                // that follow then act on the canvas as it stands after the change.
                base.DrawTarget = value;

                SyncTime();

                MaskEditorModel model = DataContext as MaskEditorModel;
                if (model != null)
                {
                    OnShowMask(model.IsShowMask);
                }
                this.OnRefreshShapes();
            }
        }

        /// <summary>
        /// Typed view of the base DrawCanvas. It is null when the canvas is not a
        /// MaskDrawingCanvas, which is why most callers check it before use.
        /// </summary>
        protected MaskDrawingCanvas DrawingCanvas
        {
            get { return DrawCanvas as MaskDrawingCanvas; }
        }

        /// <summary>
        /// Read-only view of the press-on-canvas flag. Only the mouse handlers in this class change
        /// it.
        /// </summary>
        public bool MouseDownOnCanvas
        {
            get { return _mouseDownOnCanvas; }
        }
        #endregion

        #region OnIsVisibleChanged
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /////////////////////////////////////////////////
        // common event
        /////////////////////////////////////////////////
        #region common event

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // IsLoaded is true inside Loaded, so this call takes the subscribe branch and also
            // syncs the effect time.
            AttachOrDeattachEvent();

            MaskEditorModel mModel = this.DataContext as MaskEditorModel;
            if (mModel != null)
            {
                // OnDrawEnd returns early while CanDrawEnd is false. Setting it here lets graphs
                // be finished from this point on.
                mModel.CanDrawEnd = true;

                // Each handler is removed before it is added, so a repeated Loaded does not stack
                // duplicate subscriptions and duplicate calls.
                mModel.ShowMask -= new MaskEditorModel.ShowMaskEventHandler(OnShowMask);
                mModel.ShowMask += new MaskEditorModel.ShowMaskEventHandler(OnShowMask);

                mModel.DrawEnd -= new MaskEditorModel.DrawEndEventHandler(OnDrawEnd);
                mModel.DrawEnd += new MaskEditorModel.DrawEndEventHandler(OnDrawEnd);

                mModel.InitTool -= new MaskEditorModel.InitToolSelectorEventHandler(OnInitTool);
                mModel.InitTool += new MaskEditorModel.InitToolSelectorEventHandler(OnInitTool);
            }


            if (mModel != null)
                OnShowMask(mModel.IsShowMask);

            // The key hooks go on the main window's preview events, so Escape, Ctrl and Shift
            // reach the tools even when this control does not have keyboard focus.
            Application.Current.MainWindow.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);
            Application.Current.MainWindow.PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);

            // The refresh runs last, after the subscriptions and mask visibility are set, so the
            // canvas reflects the model's current shapes.
            OnRefreshShapes();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // This relies on IsLoaded reading false during Unloaded, so the shared routine takes
            // its detach branch.
            AttachOrDeattachEvent();

            // The tool is reset to None before graphs are finished. This way no tool stays armed
            // on a canvas that is going away, and half-drawn graphs are committed or discarded.
            InitToolSelector();

            OnDrawEnd();

            MaskEditorModel mModel = this.DataContext as MaskEditorModel;
            if (mModel != null)
            {
                // Removes the ShowMask and DrawEnd handlers added in Loaded.
                mModel.ShowMask -= new MaskEditorModel.ShowMaskEventHandler(OnShowMask);
                mModel.DrawEnd -= new MaskEditorModel.DrawEndEventHandler(OnDrawEnd);
            }

            // MainWindow can be null while the application is closing, so the key unhooking is
            // guarded.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown -= new KeyEventHandler(OnPreviewKeyDown);
                Application.Current.MainWindow.PreviewKeyUp -= new KeyEventHandler(OnPreviewKeyUp);
            }
        }

        /// <summary>
        /// Chooses between subscribing and unsubscribing from IsLoaded instead of a parameter, so
        /// both Loaded and Unloaded can call it. Either way it ends by reapplying the model's mask
        /// visibility. Nothing happens without a MaskEditorModel.
        /// </summary>
        private void AttachOrDeattachEvent()
        {
            bool bAttachEvent = this.IsLoaded;

            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;

            if (bAttachEvent)
            {
                editorModel.RefreshShapeEvent -= new MaskEditorModel.RefreshShapeHandler(OnRefreshShapes);
                editorModel.RefreshShapeEvent += new MaskEditorModel.RefreshShapeHandler(OnRefreshShapes);

                editorModel.PropertyChanged -= new PropertyChangedEventHandler(OnMaskModelPropertyChanged);
                editorModel.PropertyChanged += new PropertyChangedEventHandler(OnMaskModelPropertyChanged);

                SyncTime();
            }
            else
            {
                editorModel.RefreshShapeEvent -= new MaskEditorModel.RefreshShapeHandler(OnRefreshShapes);

                editorModel.PropertyChanged -= new PropertyChangedEventHandler(OnMaskModelPropertyChanged);
            }

            OnShowMask(editorModel.IsShowMask);
        }

        /// <summary>
        /// Pushes the model's effect duration and position into the canvas, then reads the canvas
        /// origin from the current area's position parameters. SetEffectTime must come first,
        /// because GetCanvasParamValue interpolates at the canvas's EffectPosition. A missing
        /// model, canvas or area stops the method partway through.
        /// </summary>
        private void SyncTime()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;


            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (maskCanvas == null)
                return;
            maskCanvas.SetEffectTime(editorModel.EffectDuration, editorModel.EffectPosition);

            IOperatorProperty areaProperty = editorModel.GetCurAreaProperty();
            if (areaProperty == null)
                return;

            // A missing or non-double position parameter falls back to 0, which puts the canvas
            // origin at zero on that axis.
            DrawingCanvas.CanvasPositionX = GetCanvasParamValue(areaProperty, EffectGuidParameterIDs.MaskParameterID_PositionXID, 0);
            DrawingCanvas.CanvasPositionY = GetCanvasParamValue(areaProperty, EffectGuidParameterIDs.MaskParameterID_PositionYID, 0);
        }

        /// <summary>
        /// Routes model property names to the matching canvas or tool update. Unknown names are
        /// ignored.
        /// </summary>
        public void OnMaskModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            if (e.PropertyName == "EffectTime")
            {
                SyncTime();
            }
            else if (e.PropertyName == "CurMaskTab")
            {
                // Leaving the Shape tab drops any armed tool. The refresh then redraws the canvas
                // for the new tab.
                if (maskModel.CurMaskTab != CurMaskTabType.Shape)
                {
                    this.InitToolSelector(MaskShapeToolType.None);
                }
                this.OnRefreshShapes();
            }
            else if (e.PropertyName == "CurEditID")
            {
                if (DrawingCanvas != null)
                {
                    // Switching the edited item clears the canvas's combination graphs.
                    DrawingCanvas.ClearCombinationGraphs();
                }
            }
            //brush property
            else if (e.PropertyName == "BrushRadius")
            {
                this.SetBrushToolRadius();
            }
            //drop property
            else if (e.PropertyName == "DropTolerance")
            {
                this.SetDropToolTolerance();
            }
            else if (e.PropertyName == "IsMagicWandInvertMask")
            {
                this.InvertMagicWandMask();
            }
            else if (e.PropertyName == "IsBrushInvertMask")
            {
                this.InvertBrushMask();
            }
            else if (e.PropertyName == "Aspect")
            {
                this.SetToolAspect();
            }
            else if (e.PropertyName == "EraserRadius")
            {
                this.SetEraserToolRadius();
            }
        }

        /// <summary>
        /// Rebuilds the canvas graphs from the model, then restores the editing state. In the Shape
        /// tab the graphs are editable and the model's current shape is selected; other tabs get a
        /// result-only view. It then looks for a graph still being drawn and re-arms its tool, and
        /// finally updates the group button state. It does nothing without both a model and a mask
        /// canvas.
        /// </summary>
        private void OnRefreshShapes()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null || DrawingCanvas == null)
                return;

            IOperatorProperty iopProperty3D = editorModel.Get3DProeprty();
            IOperatorProperty areaProperty = editorModel.GetCurAreaProperty();
            IOperatorProperty[] iopArray = null;
            if (areaProperty != null)
            {
                DrawingCanvas.CanvasPositionX = GetCanvasParamValue(areaProperty, EffectGuidParameterIDs.MaskParameterID_PositionXID, 0);
                DrawingCanvas.CanvasPositionY = GetCanvasParamValue(areaProperty, EffectGuidParameterIDs.MaskParameterID_PositionYID, 0);

                // The shape list is read at time 0. iopArray stays null when the area, the value
                // or the list is missing, and also when the list is empty.
                IParameter iopParameterModel = areaProperty.GetParameter(OperatorIDs.MaskShapeGroupID_Shapes);
                TypedParameterValue<IOperatorProperty[]> paraValue = iopParameterModel.InterpolatedValue(0) as TypedParameterValue<IOperatorProperty[]>;
                if (paraValue != null && paraValue.Value != null && paraValue.Value.Length > 0)
                {
                    iopArray = paraValue.Value;
                }
            }
            //鉴于绘制出来的图形坐标和外边边框坐标不一致，重新生成外边边框
            DrawingCanvas.RefreshMaskObjectRect();

            // Only the Shape tab gets selectable graphs. Other tabs get the combined result, with
            // the 3D property active only on the Property3D tab.
            if (editorModel.CurMaskTab == CurMaskTabType.Shape)
            {
                DrawingCanvas.RefreshGraphs(iopArray);

                DrawingCanvas.SelectGraph(editorModel.GetCurShapeIndex());

                GraphBase graphBase = DrawingCanvas.GetSelectGraph();
                // The eraser works only on dropper and brush graphs. With any other graph
                // selected, the eraser is disabled, and an armed eraser falls back to no tool.
                if (graphBase is MaskGraphDropper || graphBase is MaskGraphBrush)
                    editorModel.IsEraserEnable = true;
                else
                {
                    editorModel.IsEraserEnable = false;
                    if (editorModel.ToolSelector == MaskShapeToolType.Eraser)
                    {
                        InitToolSelector(MaskShapeToolType.None);
                    }
                }
            }
            else
            {
                DrawingCanvas.RefreshGraphs_ResultOnly(iopArray, iopProperty3D, editorModel.CurMaskTab == CurMaskTabType.Property3D);
            }

            // 根据图形是否完成，设置为该图形的Tool状态
            int unValid;
            // Scans from the last graph backwards and stops at the first brush, dropper or vector
            // graph that is not complete. For example, with graphs [rectangle, complete brush,
            // incomplete vector], the scan stops at index 2 with Vector. If none is found, the
            // loop ends with unValid at -1 and the selection is left alone.
            int index = DrawCanvas.GraphCount - 1;
            MaskShapeToolType curToolSelector = MaskShapeToolType.None;

            for (unValid = index; unValid >= 0; unValid--)
            {
                MaskGraphBrush gBrush = DrawingCanvas.GetGraph(unValid) as MaskGraphBrush;
                MaskGraphDropper gDropper = DrawingCanvas.GetGraph(unValid) as MaskGraphDropper;
                MaskGraphVector gVector = DrawingCanvas.GetGraph(unValid) as MaskGraphVector;

                if (gBrush != null && !gBrush.IsCompleteGraph)
                {
                    curToolSelector = MaskShapeToolType.Brush;
                    break;
                }

                if (gDropper != null && !gDropper.IsCompleteGraph)
                {
                    curToolSelector = MaskShapeToolType.Dropper;
                    break;
                }

                if (gVector != null && !gVector.IsCompleteGraph)
                {
                    curToolSelector = MaskShapeToolType.Vector;
                    break;
                }
            }

            // Res:找到了正在编辑中的图形，保持它的编辑状态，而不是我们保存的最后一次的状态
            if (unValid >= 0)
            {
                // Selects the unfinished graph and re-arms its tool, so drawing continues where it
                // stopped instead of from the last saved state.
                DrawingCanvas.SelectGraph(unValid);

                InitToolSelector(curToolSelector);
            }

            // Runs after selection and tool changes, because it reads both the selected graph and
            // the current tool index.
            RefreshGroupState();
        }

        /// <summary>
        /// Hiding the mask, or showing it outside the Shape tab, first disarms the tool and
        /// finishes open graphs. Only then is the canvas enabled or disabled. It needs both a mask
        /// canvas and a model.
        /// </summary>
        public void OnShowMask(bool isShow)
        {
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (maskCanvas == null)
                return;

            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            if (maskModel == null)
                return;

            if (!isShow || maskModel.CurMaskTab != CurMaskTabType.Shape)
            {
                InitToolSelector();
                OnDrawEnd();
            }

            maskCanvas.Enabled = isShow;
        }

        /// <summary>
        /// Each step acts only when the currently selected graph is of its own type. The vector
        /// step can replace the selection, so later steps see the selection it leaves behind. When
        /// the model has CanDrawEnd set to false, nothing is finished.
        /// </summary>
        public void OnDrawEnd()
        {
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;

            if (maskModel != null && !maskModel.CanDrawEnd)
                return;

            VectorDrawEnd();

            BrushDrawEnd();

            DropDrawEnd();
        }

        /// <summary>
        /// Elsewhere tools are fetched as _tools[(int)MaskShapeToolType], and SetToolAspect uses
        /// fixed indices 1 and 2 for the rectangle and circle. Those lookups depend on this
        /// insertion order.
        /// </summary>
        private void InitTools()
        {
            _tools.Add(new MaskDrawToolPointer());
            _tools.Add(new MaskDrawToolRectangle());
            _tools.Add(new MaskDrawToolCircle());
            _tools.Add(new MaskDrawToolVector());
            _tools.Add(new MaskDrawToolBrush());
            _tools.Add(new MaskDrawToolGradient());
            _tools.Add(new MaskDrawToolDropper());
            _tools.Add(new MaskDrawToolText());
            _tools.Add(new MaskDrawToolMagic());
            _tools.Add(new MaskDrawToolImport());
            _tools.Add(new MaskDrawToolEraser());
        }

        /// <summary>
        /// click事件，单击之后画面出现相应的图形
        /// </summary>
        private void MaskShape_Click(object sender, RoutedEventArgs e)
        {
            // Acts only when the button becomes Active. Before switching away from a vector, brush
            // or dropper graph in progress, that graph is finished. Text is created at once and
            // pushed to the effect with the tool reset. Import toggles the import panel. Any other
            // type simply arms that tool.
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            StateButton button = sender as StateButton;
            MaskDrawingCanvas maskCanvans = DrawCanvas as MaskDrawingCanvas;
            if (button == null || maskModel == null || maskCanvans == null)
                return;

            if (button.State == StateButton.States.Active)
            {
                GraphBase curGraph = maskCanvans.GetSelectGraph();
                // The button's CommandParameter carries the tool type that this click selects.
                MaskShapeToolType shapeType = (MaskShapeToolType)(sender as Button).CommandParameter;

                if (shapeType != MaskShapeToolType.Vector && curGraph is MaskGraphVector)
                {
                    VectorDrawEnd();
                }

                if (shapeType != MaskShapeToolType.Brush && curGraph is MaskGraphBrush)
                {
                    BrushDrawEnd();
                }

                if (shapeType != MaskShapeToolType.Dropper && curGraph is MaskGraphDropper)
                {
                    DropDrawEnd();
                }

                if (shapeType == MaskShapeToolType.Text)
                {
                    MaskDrawToolText tool = _tools[(int)shapeType] as MaskDrawToolText;
                    if (tool != null)
                    {
                        tool.CreateText(maskCanvans);
                        InitToolSelector();
                        AsynGraphToEffect();
                    }
                }
                else if (shapeType == MaskShapeToolType.Import)
                {
                    maskModel.IsMaskImportMediaControlVisible = !maskModel.IsMaskImportMediaControlVisible;
                }
                else
                {
                    this.InitToolSelector(shapeType);
                }
            }
        }

        #endregion

        /////////////////////////////////////////////////
        // Override event
        /////////////////////////////////////////////////
        #region Override event

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels only while a tool is armed: it disarms the tool and finishes open
            // graphs.
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            if (maskModel != null && maskModel.ToolSelector != MaskShapeToolType.None && e.Key == Key.Escape)
            {
                InitToolSelector();
                OnDrawEnd();
            }

            // With the dropper armed, Ctrl refreshes its cursor. Shift also turns on the highlight
            // of the picked color at the mouse position.
            if (maskModel != null && maskModel.ToolSelector == MaskShapeToolType.Dropper)
            {
                MaskDrawToolDropper dropper = _tools[(int)maskModel.ToolSelector] as MaskDrawToolDropper;
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    dropper.SetCursor(DrawCanvas);
                }
                if (e.Key == Key.LeftShift || e.Key == Key.RightShift)//按住Shift后高亮显示吸取的颜色
                {
                    dropper.SetCursor(DrawCanvas);
                    DropHighLight(true);
                }
            }
        }

        /// <summary>
        /// Mirrors the key-down handling: releasing Ctrl refreshes the cursor, and releasing Shift
        /// turns the dropper highlight off again.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            if (maskModel != null && maskModel.ToolSelector == MaskShapeToolType.Dropper)
            {
                MaskDrawToolDropper dropper = _tools[(int)maskModel.ToolSelector] as MaskDrawToolDropper;
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
                {
                    dropper.SetCursor(DrawCanvas);
                }
                if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
                {
                    dropper.SetCursor(DrawCanvas);
                    DropHighLight(false);
                }
            }
        }
        /// <summary>
        /// Ignored while hidden, and while the left button is held for a press that did not start
        /// on the canvas. With no tool armed, the canvas's current shape index is synced to the
        /// model's before the base handler runs.
        /// </summary>
        public override void OnTargetMouseMove(object sender, MouseEventArgs e)
        {
            if (Visibility != System.Windows.Visibility.Visible)
                return;

            if (Mouse.LeftButton == MouseButtonState.Pressed && !_mouseDownOnCanvas)
                return;

            if (CurTool != null)
                CurTool.SetCursor(DrawCanvas);
            MaskEditorModel model = this.DataContext as MaskEditorModel;
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (model.ToolSelector == MaskShapeToolType.None)
                maskCanvas.CurShapeIndex = model.GetCurShapeIndex();
            base.OnTargetMouseMove(sender, e);
        }

        /// <summary>
        /// The flag is set before the base handler so the following moves and release are accepted.
        /// A right click while a tool is armed cancels it.
        /// </summary>
        public override void OnTargetMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Visibility != System.Windows.Visibility.Visible)
                return;

            _mouseDownOnCanvas = true;

            MaskEditorModel model = this.DataContext as MaskEditorModel;
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (model.ToolSelector == MaskShapeToolType.None)
                maskCanvas.CurShapeIndex = model.GetCurShapeIndex();

            // A right click cancels the tool only after the base handler has already processed the
            // press.
            base.OnTargetMouseDown(sender, e);

            if (model != null && model.ToolSelector != MaskShapeToolType.None && e.ChangedButton == MouseButton.Right)
            {
                InitToolSelector();
                OnDrawEnd();
            }

            GraphBase graphBase = maskCanvas.GetSelectGraph();
            if (graphBase != null)
            {
                // Snapshots the selected graph, group, asset and object properties from before the
                // edit. They stay on the model for the length of the drag and are cleared on
                // mouse-up.
                model.PreviousMaskShapeProperty = maskCanvas.GetMaskGraphProperty(graphBase);
                model.PreviousMaskGroupProperty = maskCanvas.GetMaskGraphProperty_Group();
                model.PreviousMaskAssetProperty = model.GetMaskAssetProperty();
                model.PreviousMaskObjectProperty = model.GetMaskObjectProperty();
            }
        }

        /// <summary>
        /// Commits the edit on release. Releases without a matching canvas press, or while hidden,
        /// are ignored.
        /// </summary>
        public override void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Visibility != System.Windows.Visibility.Visible)
                return;

            if (!_mouseDownOnCanvas)
                return;

            _mouseDownOnCanvas = false;

            base.OnTargetMouseUp(sender, e);

            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            var base_graph = maskCanvas.GetSelectGraph();
            MaskGraphDropper dropper = base_graph as MaskGraphDropper;
            MaskDrawToolDropper curtool = CurTool as MaskDrawToolDropper;
            MaskDrawToolEraser eraser = CurTool as MaskDrawToolEraser;
            bool mouse_up_process_flag = false;

            // A dropper graph under an effective dropper click, or under the eraser, has changed
            // pixel data. That data is uploaded as a static source before the push. Any other
            // selected graph is just pushed. With nothing selected, nothing is sent.
            if (((curtool != null && curtool.IsEffectivePoint) || eraser != null) && dropper != null)
            {
                Guid id = Guid.Empty;
                byte[] data = null;
                dropper.GetStaticSource(ref id, ref data);
                SetStaticSource(dropper, id, data);
                mouse_up_process_flag = true;
            }
            else if (base_graph != null)
            {
                mouse_up_process_flag = true;
            }
            if (mouse_up_process_flag)
            {
                AsynGraphToEffect();
            }

            // The pre-edit snapshots are cleared after the commit, so the next press starts fresh.
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;

            if (maskModel != null)
            {
                maskModel.PreviousMaskShapeProperty = null;
                maskModel.PreviousMaskGroupProperty = null;
                maskModel.PreviousMaskAssetProperty = null;
                maskModel.PreviousMaskObjectProperty = null;
            }
        }

        #endregion

        /// <summary>
        /// Encodes the bytes as uppercase hex, two characters per byte; for example, bytes {0x0A,
        /// 0xFF} become "0AFF". A new Guid replaces the incoming id and is given to both the
        /// dropper and the command, so graph and source share it. The command runs as a sub-command
        /// on the clip's sequence, and the document is then refreshed. Null data sends nothing.
        /// </summary>
        private void SetStaticSource(MaskGraphDropper dropper, Guid id, byte[] data)
        {
            if (data == null)
                return;

            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;


            int length = data.Length;
            StringBuilder builder = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                string charData = string.Format("{0:X2}", data[i]);
                builder.Append(charData);
            }
            string curdata = builder.ToString();

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            id = System.Guid.NewGuid();
            dropper.SetGuid(id);
            var command = commandRegistry.CreateCommand<ISequenceAddStaticSource>();
            command.ID = id;
            command.Data = curdata;
            command.TrackIndex = maskModel.TrackIndex;// track index
            command.ClipIndex = maskModel.ClipIndex;// clip index
            command.SubCommand = true;
            command.SetSequence(maskModel.Sequence.ObjectId);
            command.SetEditMode(SequenceEditMode.SequenceEditReadOnly);

            maskModel.TimelineModel.CommandSequence.Execute(command);
            maskModel.Document.Refresh();
        }

        /// <summary>
        /// Turns every canvas graph back into operator properties and writes them as the area's
        /// shape list at time 0. The display-effect flag is updated too when it changed. The model
        /// then converts the result into a select-area action, plus a size link action when one
        /// applies. These run as one effect interpolation command. Without a current area, or when
        /// the model returns no select-area action, nothing runs.
        /// </summary>
        private void AsynGraphToEffect()
        {
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;
            IOperatorManager IOM = PublicInterface.Get<IOperatorManager>();
            IOperatorProperty curAreaProperty = maskModel.GetCurAreaProperty();
            if (curAreaProperty == null)
                return;

            List<IOperatorProperty> listIOP = new List<IOperatorProperty>();

            bool isDisplayEffect = false;
            for (int i = 0; i < DrawCanvas.GraphCount; i++)
            {
                GraphBase g = DrawCanvas.GetGraph(i);
                if (g != null)
                {
                    // Any single graph showing the effect makes the area's display flag true.
                    isDisplayEffect |= (g as MaskGraphBase).IsDisplayEffect;
                    IOperatorProperty iop = GraphToProperty(g as MaskGraphBase, IOM);
                    if (iop != null)
                        listIOP.Add(iop);
                }
            }

            OperatorInterpolationAction modifyShapeList = new OperatorInterpolationAction();
            modifyShapeList.type = OperatorInterpolationActionType.Set;
            modifyShapeList.ParameterID = OperatorIDs.MaskShapeGroupID_Shapes;
            // The whole shape array is written as a single keyframe at time 0.
            modifyShapeList.key = new Keyframe(new ParameterPoint(new TypedParameterValue<IOperatorProperty[]>(ParameterType.eParmType_OperatorBagList, listIOP.ToArray()), 0));

            List<OperatorInterpolationAction> iopInterpolationActions = new List<OperatorInterpolationAction>() { modifyShapeList };

            // The stored flag is an int holding 0 or 1. A Set action is added only when it differs
            // from the value computed from the graphs.
            IParameter originalParamModel = curAreaProperty.GetParameter(OperatorIDs.MaskGraphCommonID_IsDisplayEffect);
            if (originalParamModel != null)
            {
                ParameterValue originalValue = originalParamModel.InterpolatedValue(0);
                if (originalValue != null)
                {
                    bool isShow = Convert.ToBoolean((originalValue as TypedParameterValue<int>).Value);
                    if (isShow != isDisplayEffect)
                    {
                        OperatorInterpolationAction isDisplayAction = new OperatorInterpolationAction();
                        isDisplayAction.type = OperatorInterpolationActionType.Set;
                        isDisplayAction.ParameterID = OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
                        isDisplayAction.key = new Keyframe(new ParameterPoint(new TypedParameterValue<int>(ParameterType.eParmType_Bool, Convert.ToInt32(isDisplayEffect)), 0));
                        iopInterpolationActions.Add(isDisplayAction);
                    }
                }
            }

            IOperatorPropertyHelper opPropertyHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            // The actions are applied to a copy to get the resulting area property. The model
            // turns that into the action actually sent.
            IOperatorProperty logicAreaProperty = opPropertyHelper.ModifyOperator(curAreaProperty, iopInterpolationActions.ToArray(), 0);

            OperatorInterpolationAction linkAssetStartAction = modifyShapeList;
            if (!maskModel.GetModifySelectAreaAction(logicAreaProperty, ref linkAssetStartAction))
                return;

            // The list starts over here. Only the model-built action, and the optional link
            // action, go into the executed command.
            iopInterpolationActions = new List<OperatorInterpolationAction>() { linkAssetStartAction };

            MaskDrawingCanvas maskDrawingCanvas = DrawCanvas as MaskDrawingCanvas;

            // The size X and Y parameters are the ones passed to the link-asset action.
            List<int> ids = new List<int>() { EffectGuidParameterIDs.MaskParameterID_SizeXID, EffectGuidParameterIDs.MaskParameterID_SizeYID };
            OperatorInterpolationAction linkAssetAction = new OperatorInterpolationAction();
            if (maskModel.GetModifyLinkAssetAction_Shape(maskDrawingCanvas.CurrentGraphProeprty, ref linkAssetAction, ids))
            {
                iopInterpolationActions.Add(linkAssetAction);
            }

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
            var command = commandRegistry.CreateCommand<IEffectInterpolationCommand>();
            command.EffectId = maskModel.EffectEditor.TheEffect.ObjectId;
            command.SetActions(iopInterpolationActions.ToArray());
            command.Simulate = false;

            command.EffectDuration = maskModel.EffectEditor.Duration;
            // Keys snap to within one frame length of the timeline's video format.
            command.KeySnapTolerance = maskModel.TimelineModel.VideoFormat.FrameLength;//key时自动对齐的容差

            maskModel.TimelineModel.CommandSequence.Execute(command);
        }

        /// <summary>
        /// Returns the graph's own operator property. The manager is only checked for null.
        /// </summary>
        private IOperatorProperty GraphToProperty(MaskGraphBase g, IOperatorManager iOM)
        {
            if (g == null || iOM == null)
                return null;

            return g.IOP;
        }

        /// <summary>
        /// Sets the model's tool, points _curToolIndex at the matching tool and applies its cursor.
        /// It shows the radius, tolerance, aspect and eraser panels only for their tools, and
        /// resets the aspect to free every time. Without a model, nothing changes.
        /// </summary>
        private void InitToolSelector(MaskShapeToolType type = MaskShapeToolType.None)
        {
            MaskEditorModel maskModel = this.DataContext as MaskEditorModel;

            if (maskModel == null)
                return;

            maskModel.ToolSelector = type;

            _curToolIndex = (int)maskModel.ToolSelector;
            _tools[_curToolIndex].SetCursor(DrawCanvas);

            maskModel.IsRadiusVis = type == MaskShapeToolType.Brush;
            maskModel.IsToleranceVis = type == MaskShapeToolType.Dropper;

            maskModel.IsAspectVis = (type == MaskShapeToolType.Rectangle || type == MaskShapeToolType.Circle);
            // Every tool change resets the aspect. If the model reports this as an Aspect change,
            // SetToolAspect pushes it to the rectangle and circle tools.
            maskModel.Aspect = ShapeAspect.Aspect_Free;

            maskModel.IsEraserVis = (type == MaskShapeToolType.Eraser);
        }

        /// <summary>
        /// When the mask dialogue opens, init the ToolSelector and set cursor
        /// </summary>
        public void OnInitTool()
        {
            InitToolSelector();
        }


        #region  end draw shape

        /// <summary>
        /// Closes an open vector graph. More than two points become a multi-polygon that replaces
        /// the vector and is selected. Two points or fewer are discarded; for example, three points
        /// make a triangle, while two are removed. Either way the result is pushed to the effect.
        /// </summary>
        private void VectorDrawEnd()
        {
            if (DrawingCanvas == null)
                return;

            GraphBase gBase = DrawingCanvas.GetSelectGraph();
            MaskDrawingCanvas maskCanvas = DrawingCanvas;

            if (maskCanvas == null)
                return;
            MaskGraphVector gVector = gBase as MaskGraphVector;

            if (gVector != null)
            {

                if (gVector.ActualVectorPointList.Count > 2)
                {
                    IOperatorPropertyHelper opPropertyHelper = PublicInterface.Get<IOperatorPropertyHelper>();
                    IOperatorProperty IOP = opPropertyHelper.GetOperatorByID(MaskShapeGuid.MaskShapeOperatorID_MultiPolygon);
                    IOP = maskCanvas.AsyncSubPropName(IOP, true);
                    MaskGraphMultiPolygon g = new MaskGraphMultiPolygon(maskCanvas, IOP, maskCanvas.EffectPosition, maskCanvas.EffectDuraiont);
                    g.IsDrawRectOnPoint = true;
                    g.AddGraphics(gVector.ActualVectorPointList);

                    maskCanvas.RemoveGraphics(gVector);

                    maskCanvas.AddGraph(g);
                    // The new polygon was appended, so it sits at the last index.
                    maskCanvas.SelectGraph(maskCanvas.GraphCount - 1);
                }
                else
                {
                    maskCanvas.RemoveGraphics(gVector);
                }
                AsynGraphToEffect();
            }

        }

        /// <summary>
        /// Finishes the selected brush stroke and pushes it. Nothing happens when the selection is
        /// not a brush.
        /// </summary>
        private void BrushDrawEnd()
        {
            if (DrawingCanvas == null)
                return;

            GraphBase gBase = DrawingCanvas.GetSelectGraph();
            MaskGraphBrush gBrush = gBase as MaskGraphBrush;

            if (gBrush != null)
            {
                gBrush.DrawEnd();
                AsynGraphToEffect();
            }
        }

        /// <summary>
        /// A complete dropper graph is left as it is and not pushed again. When finishing fails,
        /// the graph is removed. Either way the canvas is then pushed.
        /// </summary>
        private void DropDrawEnd()
        {
            if (DrawingCanvas == null)
                return;

            GraphBase gBase = DrawingCanvas.GetSelectGraph();
            MaskGraphDropper gDrop = gBase as MaskGraphDropper;

            if (gDrop != null)
            {
                if (gDrop.IsCompleteGraph)
                {
                    return;
                }

                if (!gDrop.DrawEnd())
                {
                    MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
                    canvas.RemoveGraphics(gDrop);
                }

                AsynGraphToEffect();
            }
        }

        /// <summary>
        /// Highlights the selected dropper's picked region at the current mouse position over the
        /// canvas, or turns the highlight off.
        /// </summary>
        private void DropHighLight(bool isShiftDown)
        {
            MaskDrawingCanvas canvas = DrawCanvas as MaskDrawingCanvas;
            GraphBase gBase = canvas.GetSelectGraph();
            MaskGraphDropper gDrop = gBase as MaskGraphDropper;
            if (gDrop != null)
            {
                Point p = Mouse.GetPosition(canvas);
                gDrop.HighLightDrop(p, isShiftDown);
            }
        }
        #endregion

        #region Disable Group
        /// <summary>
        /// Disables the group buttons while a brush or dropper is mid-stroke, meaning its tool is
        /// current and its selected graph is incomplete. Otherwise the buttons are enabled.
        /// </summary>
        private void RefreshGroupState()
        {
            // Res: 屏蔽图标遮罩里Brush图形和Dropper图形编辑的时候使用3D按钮
            MaskGraphDropper gDrop = DrawingCanvas.GetSelectGraph() as MaskGraphDropper;
            MaskGraphBrush gBrush = DrawingCanvas.GetSelectGraph() as MaskGraphBrush;

            MaskEditorModel model = this.DataContext as MaskEditorModel;
            if (model == null)
            {
                return;
            }

            // Res: 找到了正在编辑中的图形，屏蔽按钮
            if (CurToolIndex == (int)MaskShapeToolType.Brush && gBrush != null && !gBrush.IsCompleteGraph)
            {
                model.EnableGroup(false);
                return;
            }

            if (CurToolIndex == (int)MaskShapeToolType.Dropper && gDrop != null && !gDrop.IsCompleteGraph)
            {
                model.EnableGroup(false);
                return;
            }

            model.EnableGroup(true);
        }

        private void DisableGroup()
        {
        }
        #endregion

        /// <summary>
        /// Index into _tools of the current tool. InitToolSelector sets it from the tool type.
        /// </summary>
        public int CurToolIndex
        {
            get { return _curToolIndex; }
            set
            {
                if (_curToolIndex != value)
                {
                    _curToolIndex = value;
                }
            }
        }

        #region brush and dropper event
        /// <summary>
        /// Acts only when the current tool is the brush. The model radius is truncated to an int
        /// and the cursor is redrawn to match.
        /// </summary>
        private void SetBrushToolRadius()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;

            MaskDrawToolBrush brush = _tools[_curToolIndex] as MaskDrawToolBrush;
            if (brush != null)
            {
                brush.BrushRadius = (int)editorModel.BrushRadius;
                brush.SetCursor(DrawCanvas);
            }
        }
        private void SetEraserToolRadius()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;

            MaskDrawToolEraser eraser = _tools[_curToolIndex] as MaskDrawToolEraser;
            if (eraser != null)
            {
                // The tool gets half the model's eraser radius, truncated; for example, 25 gives
                // 12.
                eraser.EraserRadius = (int)(editorModel.EraserRadius / 2);
                eraser.SetCursor(DrawCanvas);
            }
        }
        private void SetDropToolTolerance()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;

            // Acts only when the current tool is the dropper. The tolerance is truncated to an
            // int.
            MaskDrawToolDropper dropper = _tools[_curToolIndex] as MaskDrawToolDropper;
            if (dropper != null)
            {
                dropper.DropTolerance = (int)editorModel.DropTolerance;
            }
        }

        /// <summary>
        /// Inverts the selected dropper graph's mask, uploads its new pixel data as a static
        /// source, then pushes the graphs. Nothing happens when the selection is not a dropper
        /// graph.
        /// </summary>
        private void InvertMagicWandMask()
        {
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (maskCanvas == null)
                return;

            GraphBase gBase = maskCanvas.GetSelectGraph();
            MaskGraphDropper dropper = gBase as MaskGraphDropper;
            if (dropper != null)
            {
                dropper.InvertDropperMask();
                Guid id = Guid.Empty;
                byte[] data = null;
                dropper.GetStaticSource(ref id, ref data);
                SetStaticSource(dropper, id, data);
                AsynGraphToEffect();
            }
        }

        /// <summary>
        /// Inverts the selected brush graph's mask and pushes the graphs. Nothing happens when the
        /// selection is not a brush graph.
        /// </summary>
        private void InvertBrushMask()
        {
            MaskDrawingCanvas maskCanvas = DrawCanvas as MaskDrawingCanvas;
            if (maskCanvas == null)
                return;

            GraphBase gBase = maskCanvas.GetSelectGraph();
            MaskGraphBrush brush = gBase as MaskGraphBrush;
            if (brush != null)
            {
                brush.InvertBrushMask();
                AsynGraphToEffect();
            }
        }
        #endregion

        /// <summary>
        /// The aspect goes to both the rectangle and circle tools, whichever tool is current,
        /// through fixed positions in _tools.
        /// </summary>
        private void SetToolAspect()
        {
            MaskEditorModel editorModel = this.DataContext as MaskEditorModel;
            if (editorModel == null)
                return;

            int rectIndex = 1;
            int circleIndex = 2;
            MaskDrawToolRectangle drawToolRect = _tools[rectIndex] as MaskDrawToolRectangle;
            if (drawToolRect != null)
            {
                drawToolRect.RectangleAspect = editorModel.Aspect;
            }
            MaskDrawToolCircle drawToolCircle = _tools[circleIndex] as MaskDrawToolCircle;
            if (drawToolCircle != null)
            {
                drawToolCircle.CircleAspect = editorModel.Aspect;
            }
        }

        /// <summary>
        /// Sets the property's Duration to the canvas duration before interpolating at the canvas
        /// position. This changes the passed property. Only double values are returned; a null
        /// property, a missing parameter, a null value or another type all give defaultV.
        /// </summary>
        private double GetCanvasParamValue(IOperatorProperty iop, int id, double defaultV)
        {
            if (iop == null)
                return defaultV;

            iop.Duration = DrawingCanvas.EffectDuraiont;

            IParameter parameterModel = iop.GetParameter(id);
            if (parameterModel == null)
                return defaultV;

            ParameterValue value = parameterModel.InterpolatedValue(DrawingCanvas.EffectPosition);
            if (value == null)
                return defaultV;

            if (value.ValueType == ParameterType.eParmType_Double)
                return (value as TypedParameterValue<double>).Value;

            return defaultV;
        }
    }
}
