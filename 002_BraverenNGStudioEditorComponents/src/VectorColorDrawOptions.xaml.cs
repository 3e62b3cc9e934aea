/*
 * Lets the user paint or erase a selection mask, one byte per image pixel, over the colour-grading
 * preview, then stores that mask on the edited clip. While loaded, the control listens to events
 * from the TimelineMediaEditorModel and keeps a brush graph on the VectorColorDrawingCanvas. It
 * passes the mask and a canvas-sized border buffer to a native routine that updates both for each
 * stroke. Pressing and dragging the mouse build strokes while a tool is selected, and releasing
 * the left button sends the mask to the sequence as a command. The model's IsDrawing flag is
 * shared between these paths: strokes set it, and refreshes from the stored mask are skipped while
 * it is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Base;
using Braveren.PinnacleServices.Commands.Sequence;
using System.Windows.Media;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class VectorColorDrawOptions : DrawingToolsBase, INotifyPropertyChanged
    {
        #region interfaces

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion  // interfaces

        public VectorColorDrawOptions()
        {
            InitializeComponent();
            // The order here matters: the brush must be at index 0 and the eraser at index 1,
            // because VectorColorTool_Click derives the index as the tool enum value minus one.
            InitTools();
        }        

        /// <summary>
        /// Subscribes to the model's four events, finds the draw target if none is set yet, and
        /// then rebuilds the canvas graph from the mask stored on the model.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            if (media != null)
            {
                media.ShowVectorColorCanvas += OnShowCanvas;
                media.RefreshVectorColorEvent += OnRefreshVectorColorArea;
                media.InitVectorColorEvent += OnInitVectorColorArea;
                media.ExitDrawingModeEvent += ExitDrawingMode;
            }
            // The tools draw on the colour-grading preview's canvas, which lies in the same window.
            if (DrawTarget == null)
                DrawTarget = VisualTree.FindChild<VectorColorDrawingCanvas>(Window.GetWindow(this));

            // This syncs the canvas with the mask already held by the model, so a clip that has a
            // saved area shows its border as soon as the control appears.
            OnRefreshVectorColorArea();
        }

        /// <summary>
        /// Mirrors the subscriptions made in UserControl_Loaded, so the model stops calling into a
        /// control that is no longer in the tree.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            if (media != null)
            {
                media.ShowVectorColorCanvas -= OnShowCanvas;
                media.RefreshVectorColorEvent -= OnRefreshVectorColorArea;
                media.InitVectorColorEvent -= OnInitVectorColorArea;
                media.ExitDrawingModeEvent -= ExitDrawingMode;
            }

            // Disables the canvas, so no drawing input reaches it while the control is not shown.
            OnShowCanvas(false);
        }

        #region Operating

        /// <summary>
        /// Rebuilds the brush graph from the stored mask, but only when no stroke is in progress.
        /// The default true for isForceUpdateOne asks the colour-grade view to update once after
        /// the refresh.
        /// </summary>
        public void OnRefreshVectorColorArea(bool isForceUpdateOne=true)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            // This is skipped while IsDrawing is true so that the stored mask cannot overwrite the
            // stroke the user is still drawing.
            if (media == null || canvas == null || media.IsDrawing == true)
                return;

            // A null mask means the clip has no area, which takes the else branch further down:
            // all graphs are cleared and HasArea is set to false.
            byte[] aryMask = media.VectorColorBrushMask;
            if (aryMask != null)
            {
                // The mask needs one byte per image pixel, for example 1920×1080 gives 2,073,600
                // bytes. Any other length returns early and leaves the canvas and the
                // ForceUpdateOne flag untouched.
                if (aryMask.Length != media.CurImageHeight * media.CurImageWidth)
                    return;

                // Only the first graph on the canvas is treated as the brush graph.
                GraphBase gb = canvas.GetGraph(0);
                if (gb != null && gb is VectorColorGraphBrush)
                {
                    VectorColorGraphBrush temp = gb as VectorColorGraphBrush;
                    // The border overlay has four bytes per canvas pixel, for example a 640×360
                    // canvas needs 921,600 bytes. It is reallocated on each call so that it
                    // matches the current canvas size.
                    temp.AreaBorder = new byte[(int)canvas.ActualHeight * (int)canvas.ActualWidth * 4];
                    temp.VectorColorBrushMask = aryMask;
                    // The four -1 values take the place of the stroke coordinates, because this
                    // call redraws the border from the existing mask and adds no stroke.
                    int[] brushInfo = new int[] { -1, -1,
                                       -1, -1,
                                       0,
                                       0,
                                       0 };
                    // The graph's own radius is doubled into a diameter, so a radius of 10 is sent
                    // as 20.
                    brushInfo[4] = (int)((VectorColorGraphBrush)temp).BrushRadius * 2;
                    brushInfo[5] = (int)canvas.ParseRGB(canvas.AreaBorderBrush.Color);
                    brushInfo[6] = canvas.IsShowTranslucentBrush == true ? 1 : 0;
                    // Passing element 0 by ref gives the native code a pointer to the start of
                    // each byte array. The array is pinned for the duration of the call.
                    GraphCalculate_VideoVector_MaskAndBorder(ref temp.VectorColorBrushMask[0], media.CurImageHeight,
                                                           media.CurImageWidth, brushInfo, ref temp.AreaBorder[0],
                                                           (int)canvas.ActualHeight, (int)canvas.ActualWidth, (int)VectorColorToolType.Brush, ref temp.IsAllErased[0]);

                    // The native routine writes 1 into IsAllErased when the mask holds no painted
                    // pixels, so HasArea follows that flag.
                    if (temp.IsAllErased[0] == 1)
                        media.HasArea = false;
                    else
                        media.HasArea = true;
                    ((VectorColorGraphBrush)temp).RefreshDrawing();
                }
                else
                {
                    // When there is no brush graph yet, a new one is created with the control's
                    // radius and selected. No border is computed for it in this pass.
                    VectorColorGraphBrush gbTmp = new VectorColorGraphBrush(canvas);
                    gbTmp.BrushRadius = BrushRadius;
                    canvas.AddGraph(gbTmp);
                    canvas.SelectGraph(canvas.GraphCount - 1);
                }
            }
            else
            {
                canvas.RemoveAllGraph();
                media.HasArea = false;
            }
            // This flag is set on every path that gets this far, including the path that clears
            // the area.
            canvas.ColorGradeView.ForceUpdateOne = isForceUpdateOne;
        }

        public void OnRefreshDrawing()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Enables or disables the canvas. It is reached from the model's event, from Unloaded and
        /// from the DrawTarget setter.
        /// </summary>
        public void OnShowCanvas(bool isShow)
        {
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (canvas == null)
                return;
            canvas.Enabled = isShow;
        }

        /// <summary>
        /// Resets the area on the model side only. Unlike ClearSelection_Click, it sends no command
        /// to the clip.
        /// </summary>
        public void OnInitVectorColorArea()
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            if (media == null)
                return;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (canvas == null)
                return;

            media.HasArea = false;
            media.TempVectorColorBrushMask = new byte[0];
            canvas.RemoveAllGraph();

            ExitDrawingMode();
        }

        /// <summary>
        /// See the note in the constructor: the list order has to match the tool enum values.
        /// </summary>
        private void InitTools()
        {
            _tools.Add(new VectorColorDrawToolBrush());
            _tools.Add(new VectorColorDrawToolEraser());
        }


        /// <summary>
        /// Toggles a tool button. State 0 selects the tool named by the button's CommandParameter,
        /// and any other state leaves drawing mode; both paths end with a refresh from the stored
        /// mask.
        /// </summary>
        private void VectorColorTool_Click(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            StateButton btn = sender as StateButton;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (btn.State == 0)
            {
                media.IsShowColorGradingPreview = true;
                VectorColorToolType curToolType = (VectorColorToolType)((Button)sender).CommandParameter;
                media.ToolSelector = curToolType;
                // This assumes the enum value minus one matches the list order from InitTools, for
                // example the second tool in the list lands on index 1.
                _curToolIndex = (int)curToolType - 1;
                SetToolRadius();
                _tools[_curToolIndex].SetCursor(this.DrawCanvas);
                // The translucent brush is turned off while a tool is active, and ExitDrawingMode
                // turns it back on.
                canvas.IsShowTranslucentBrush = false;
            }
            else
            {
                ExitDrawingMode();
            }
            OnRefreshVectorColorArea();
        }

        /// <summary>
        /// Setting ToolSelector to None makes the mouse handlers ignore input. Clearing IsDrawing
        /// lets refreshes run again, and an index of -1 makes SetToolRadius do nothing.
        /// </summary>
        private void ExitDrawingMode()
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (media == null || canvas == null)
                return;
            media.ToolSelector = VectorColorToolType.None;
            media.IsDrawing = false;
            _curToolIndex = -1;
            canvas.IsShowTranslucentBrush = true;
            canvas.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Clears the area on the canvas and on the model, then sends the empty mask to the clip so
        /// that the stored selection is cleared as well.
        /// </summary>
        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            media.HasArea = false;
            media.TempVectorColorBrushMask = new byte[0];
            canvas.RemoveAllGraph();
            ExitDrawingMode();
            canvas.ColorGradeView.ForceUpdateOne = true;
            AsynBrushMaskToClip();
        }

        /// <summary>
        /// The native routine takes the mask as rows by columns of the image, a seven-int brushInfo
        /// array, and a border buffer as rows by columns of the canvas. Both callers ignore the
        /// bool it returns.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_VideoVector_MaskAndBorder(ref byte pMaskData, int nRows, int nCols,
            int[] brushInfo, ref byte pOutImgData, int nOutRows, int nOutCols, int toolType, ref int isAllErased);


        /// <summary>
        /// Left-button presses stamp a single point. A right-button press leaves drawing mode and
        /// redraws the stored area.
        /// </summary>
        public override void OnTargetMouseDown(object sender, MouseButtonEventArgs e)
        {
            base.OnTargetMouseDown(sender, e);
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (media != null && media.ToolSelector != VectorColorToolType.None)
            {
                media.IsDrawing = true;
                if (e.ChangedButton == MouseButton.Left)
                {
                    // Passing true collapses the segment to the current point, so a new stroke
                    // does not join up with the last point of the previous one.
                    RefreshVectorColorSelectArea(true);
                }
                else if (e.ChangedButton == MouseButton.Right)
                {
                    // ExitDrawingMode clears the IsDrawing flag set just above, so the refresh on
                    // the next line is not skipped.
                    ExitDrawingMode();
                    OnRefreshVectorColorArea();
                }
            }
        }

        public override void OnTargetMouseMove(object sender, MouseEventArgs e)
        {
            base.OnTargetMouseMove(sender, e);
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            // Moves count only while the left button is held and a tool is selected. Each move
            // paints the segment between the last two recorded points.
            if (media != null && media.ToolSelector != VectorColorToolType.None && e.LeftButton == MouseButtonState.Pressed)
            {
                media.IsDrawing = true;
                RefreshVectorColorSelectArea();
            }
        }

        /// <summary>
        /// Releasing the left button commits the stroke: the mask is sent to the clip first, and
        /// only then is IsDrawing cleared.
        /// </summary>
        public override void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnTargetMouseUp(sender, e);
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            if (media != null && media.ToolSelector != VectorColorToolType.None && e.ChangedButton == MouseButton.Left)
            {
                AsynBrushMaskToClip();
                media.IsDrawing = false;
            }
        }

        /// <summary>
        /// Builds the clip brush-mask command from the command registry, addressing it by the
        /// model's track index, clip index, sequence and edit mode, and runs it through the model's
        /// command sequence.
        /// </summary>
        private void AsynBrushMaskToClip()
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            if (media == null)
                return;
            AppFramework.ICommandRegistry oRegistry = PublicInterface.Get<AppFramework.ICommandRegistry>();
            ISequenceSetClipVectorColorBrushMaskCommand command = oRegistry.CreateCommand<ISequenceSetClipVectorColorBrushMaskCommand>();
            command.TrackIndex = media.TrackIndex;
            command.ClipIndex = media.ClipIndex;
            // This sends the model's temporary mask, which RefreshVectorColorSelectArea updates
            // after each stroke that leaves some area painted.
            command.BrushMask = media.TempVectorColorBrushMask;
            command.SetSequence(media.Sequence.ObjectId);
            command.SetEditMode(media.TimelineModel.EditMode);
            media.CommandSequence.Execute(command);
        }

        /// <summary>
        /// Applies one brush or eraser segment to the mask held by the first graph, and updates
        /// both the border overlay and the model's area state.
        /// </summary>
        private void RefreshVectorColorSelectArea(bool isMouseDown = false)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            GraphBase gb = canvas.GetGraph(0);
            if (gb is VectorColorGraphBrush)
            {
                VectorColorGraphBrush temp = gb as VectorColorGraphBrush;
                temp.AreaBorder = new byte[(int)canvas.ActualHeight * (int)canvas.ActualWidth * 4];
                // A missing or empty mask is replaced with a zeroed array of image size, so
                // element 0 exists to pass by ref and the native code gets a buffer of the full
                // size.
                if (temp.VectorColorBrushMask == null || temp.VectorColorBrushMask.Length == 0)
                {
                    temp.VectorColorBrushMask = new byte[media.CurImageHeight * media.CurImageWidth];
                }

                System.Windows.Point start;
                System.Windows.Point end;
                // With only one recorded point, start and end are the same point, which makes a
                // dot.
                if (temp.PointList.Count > 1)
                {
                    start = ParsePoint(temp.PointList[temp.PointList.Count - 2]);
                    end = ParsePoint(temp.PointList[temp.PointList.Count - 1]);
                }
                else
                {
                    start = end = ParsePoint(temp.PointList[temp.PointList.Count - 1]);
                }

                if (isMouseDown == true)
                    start = end;
                
                int[] aryImgRect = new int[]{(int)start.X, (int)start.Y, ///< Top Left.
                            (int)end.X, (int)end.Y, ///< Bottom Right.
                            (int)((VectorColorGraphBrush)temp).BrushRadius * 2, ///< for brush rectangle.
                            (int)canvas.ParseRGB(canvas.AreaBorderBrush.Color), ///< color below the area.
                            canvas.IsShowTranslucentBrush == true ? 1 : 0};///< for translucent.

                // Any ToolSelector other than Brush or Eraser is sent as None.
                int nToolsType = (int)VectorColorToolType.None;
                if (media.ToolSelector == VectorColorToolType.Brush)
                {
                    nToolsType = (int)VectorColorToolType.Brush;
                }
                else if (media.ToolSelector == VectorColorToolType.Eraser)
                {
                    nToolsType = (int)VectorColorToolType.Eraser;
                }

                // The flag is reset before the call, so a 1 left over from an earlier call cannot
                // remove the area on its own.
                temp.IsAllErased[0] = 0;
                GraphCalculate_VideoVector_MaskAndBorder(ref temp.VectorColorBrushMask[0], media.CurImageHeight,
                    media.CurImageWidth, aryImgRect, ref temp.AreaBorder[0], (int)canvas.ActualHeight, (int)canvas.ActualWidth,
                    nToolsType, ref temp.IsAllErased[0]);

                // When the whole area has been erased, the graph is removed as well, so the next
                // brush stroke takes the branch that creates a new graph.
                if (temp.IsAllErased[0] == 1)
                {
                    media.HasArea = false;
                    canvas.RemoveAllGraph();
                }
                else
                {
                    media.TempVectorColorBrushMask = temp.VectorColorBrushMask;
                    media.HasArea = true;
                    ((VectorColorGraphBrush)temp).RefreshDrawing();
                }
            }
            // This is set even when the first graph is not a brush graph.
            canvas.ColorGradeView.ForceUpdateOne = true;
        }

        /// <summary>
        /// Scales a canvas point into image pixel coordinates. For example, (320, 180) on a 640×360
        /// canvas with a 1920×1080 image becomes (960, 540).
        /// </summary>
        private System.Windows.Point ParsePoint(System.Windows.Point p)
        {
            TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
            VectorColorDrawingCanvas canvas = this.DrawCanvas as VectorColorDrawingCanvas;
            return new System.Windows.Point(p.X / canvas.ActualWidth * media.CurImageWidth,
                                            p.Y / canvas.ActualHeight * media.CurImageHeight);
        }

        /// <summary>
        /// Expects _curToolIndex to index _tools, or to be negative when no tool is active.
        /// </summary>
        private void SetToolRadius()
        {
            if (_curToolIndex < 0)
                return;
            // Both tool types get the same radius, cut to an int (10.7 becomes 10). The cursor is
            // set again so that its size matches the new radius.
            if (_tools[_curToolIndex] is VectorColorDrawToolBrush)
            {
                (_tools[_curToolIndex] as VectorColorDrawToolBrush).BrushRadius = (int)this._brushRadius;
                (_tools[_curToolIndex] as VectorColorDrawToolBrush).SetCursor(this.DrawCanvas);
            }
            else if (_tools[_curToolIndex] is VectorColorDrawToolEraser)
            {
                (_tools[_curToolIndex] as VectorColorDrawToolEraser).BrushRadius = (int)this._brushRadius;
                (_tools[_curToolIndex] as VectorColorDrawToolEraser).SetCursor(this.DrawCanvas);
            }
        }
        #endregion
        #region properties

        public int CurToolIndex
        {
            get
            {
                return _curToolIndex;
            }
            set
            {
                if (_curToolIndex != value)
                {
                    _curToolIndex = value;
                }
            }
        }

        /// <summary>
        /// After the base target is stored, the canvas is enabled according to the model's
        /// IsVectorColorCanvas, but only when a model is already the DataContext.
        /// </summary>
        public override Braveren.AppFramework.WPF.IDrawSource DrawTarget
        {
            get
            {
                return base.DrawTarget;
            }
            set
            {
                base.DrawTarget = value;
                TimelineMediaEditorModel media = this.DataContext as TimelineMediaEditorModel;
                if (media != null)
                {
                    OnShowCanvas(media.IsVectorColorCanvas);
                }
            }
        }

        private double _brushRadius = 10.0;
        /// <summary>
        /// A change updates only the active tool, through SetToolRadius. Another tool receives the
        /// value when it is selected, and new brush graphs take it when they are created.
        /// </summary>
        public double BrushRadius
        {
            get
            {
                return _brushRadius;
            }
            set
            {
                if (_brushRadius != value)
                {
                    _brushRadius = value;
                    SetToolRadius();
                    OnPropertyChanged("BrushRadius");
                }
            }
        }

        #endregion
    }

}
