/*
 * Keeps a list of mask graphs built from operator properties, and a MaskGraphCombination that
 * draws them in OnRender. It also tracks the mask control region so hit tests and normalized
 * coordinates can use it. The refresh methods walk a property list, map each ID to a graph type,
 * and reuse, replace or create the graph at each slot, then trim extra slots. RefreshGraphs and
 * RefreshBy3DProperty build into the inherited _graphicsList and then copy it into the
 * combination; RefreshGraphs_ResultOnly builds straight into the combination and leaves
 * _graphicsList empty. SetEffectTime pushes the effect position and duration into every graph and
 * sets visibility. RefreshMaskObjectRect rebuilds three corner lists from the preview view's
 * parameters, and the hit tests and GetRectBoundaryPts read those lists, so it must have run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.JohanssonTools;
using System.ComponentModel;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Canvas deriving from DrawingCanvasBase that raises PropertyChanged for Enabled and CanvasVis
    /// so bindings can follow its visibility.
    /// </summary>
    public class MaskDrawingCanvas : DrawingCanvasBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Default mask fill is red at alpha 100 of 255, roughly 39 percent opaque.
        /// </summary>
        private SolidColorBrush _maskAreaBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
        private SolidColorBrush _featherAreaBorderBrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Canvas offsets in percent of the preview content size; ResetRenderTransform turns them
        /// into pixels.
        /// </summary>
        private double _canvasPositionX = 0;
        private double _canvasPositionY = 0;

        /// <summary>
        /// Subscribes to SizeChanged so the translation and corner lists follow resizes, and
        /// creates the combination with this canvas as its owner before any refresh can fill it.
        /// </summary>
        public MaskDrawingCanvas()
        {
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            _graphCombination = new MaskGraphCombination(this);
        }

        /// <summary>
        /// Each resize recomputes the render translation and, through it, the mask corner lists.
        /// </summary>
        public void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetRenderTransform();
        }
        /// <summary>
        /// when size of videoframecanvas changed
        /// very important function
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void ResizeGraphClipOnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // when a size of videoframecanvas changed
            // all Graphics on the videoframecanvas needs
            // to re-calculate the geometry

            foreach (GraphBase gb in _graphicsList)
            {
                // Each graph recomputes its own geometry for the new size; the combination is not
                // touched here.
                gb.OnDrawCanvasSizeChanged(sizeInfo);
            }
        }

        /// <summary>
        /// The setter only swaps the brush reference; it neither raises PropertyChanged nor
        /// invalidates the visual, so a redraw must come from elsewhere.
        /// </summary>
        public SolidColorBrush MaskAreaBrush
        {
            get { return _maskAreaBrush; }
            set
            {
                if (_maskAreaBrush != value)
                {
                    _maskAreaBrush = value;
                }
            }
        }
        public SolidColorBrush FeatherAreaBorderBrush
        {
            get { return _featherAreaBorderBrush; }
            set
            {
                if (_featherAreaBorderBrush != value)
                {
                    _featherAreaBorderBrush = value;
                }
            }
        }
        /// <summary> 
        /// has any object in Canvas been selected
        /// </summary>
        public GraphBase GetSelectGraph()
        {
            foreach (GraphBase g in _graphicsList)
            {
                if (g.IsSelected)
                    return g;
            }
            return null;
        }

        /// <summary>
        /// 3d property
        /// </summary>
        /// <param name="iop"></param>
        public void RefreshBy3DProperty(IOperatorProperty iop)
        {
            // A null property clears every graph and empties the combination through
            // SyncGraphCombination.
            if (iop == null)
            {
                _graphicsList.Clear();
                SyncGraphCombination();
                return;
            }

            // Slot 0 becomes a quadrilateral graph: an existing quadrilateral there is updated in
            // place, anything else is removed first.
            Type t = typeof(MaskGraphQuadrilateral);
            RefreshGraph(iop, 0, t);

            // Everything after slot 0 is dropped so the quadrilateral is the only graph left
            // before the combination is rebuilt.
            while (_graphicsList.Count > 1)
                _graphicsList.RemoveAt(1);
            SyncGraphCombination();
        }

        /// <summary>
        /// rectangle, ellipse, vector - 1G only, no color
        /// </summary>
        public void RefreshGraphs_ResultOnly(IOperatorProperty[] list, IOperatorProperty tdProp, bool apply3d)
        {
            // Switching into this mode, or changing the 3D flag, empties the combination so graphs
            // built for the other mode are never reused.
            if (_graphCombination.IsFillColor || _graphCombination.Apply3DProperty != apply3d)
            {
                _graphCombination.IsFillColor = false;
                _graphCombination.Apply3DProperty = apply3d;
                _graphCombination.GraphList.Clear();
            }
            // The 3D property is stored on every call, even when the list is empty.
            _graphCombination.TdProp = tdProp;
            
            // In this mode graphs live only in the combination, so selection, hit tests and
            // PreviewSizeChanged see an empty _graphicsList.
            _graphicsList.Clear();

            // A null or empty list leaves nothing to draw; the combination is cleared and a redraw
            // is requested.
            if (list == null || list.Length == 0)
            {
                _graphCombination.GraphList.Clear();
                OnRefreshDrawing();
                return;
            }

            int i = 0;
            int nSlot = 0;
            for (i = 0; i < list.Length; i++)
            {
                IOperatorProperty iop = list[i];
                // Each property gets the canvas's current duration written into it before its
                // graph is built or updated.
                iop.Duration = _effectDuration;

                // Unknown IDs are skipped without using a slot, so slots stay packed; for example
                // [Rectangle, unknown, Circle] fills slots 0 and 1.
                Type targetType = GetGraphTypeByID(iop.ID);
                if (targetType == null)
                    continue;

                RefreshGraph_GraphCombination(iop, nSlot, targetType);
                nSlot++;
            }
            // Trims the combination to the graphs built in this pass.
            while (_graphCombination.GraphList.Count > nSlot)
                _graphCombination.GraphList.RemoveAt(nSlot);

            OnRefreshDrawing();
        }

        /// <summary>
        /// rectangle, ellipse, vector - 1G only, no color
        /// </summary>
        private void RefreshGraph_GraphCombination(IOperatorProperty iop, int nIndex, Type targetGraphType)
        {
            while (_graphCombination.GraphList.Count > nIndex && _graphCombination.GraphList[nIndex].GetType() != targetGraphType)
                _graphCombination.GraphList.RemoveAt(nIndex);

            if (_graphCombination.GraphList.Count <= nIndex)
            {
                MaskGraphBase mgb = CreateGraph(iop, targetGraphType);
                if (mgb != null)
                {
                    _graphCombination.GraphList.Add(mgb);
                }
            }
            else
            {
                if (_graphCombination.GraphList[nIndex] != null)
                {
                    MaskGraphBase mgb = _graphCombination.GraphList[nIndex];
                    bool bChanged = (mgb.IOP != iop || mgb.Position != _effectPosition || mgb.EffectDuration != _effectDuration);
                    // A reused graph takes the new property and the canvas's current position and
                    // duration.
                    mgb.SetEffect(iop, _effectPosition, _effectDuration); 
                }
            }

        }

        /// <summary>
        /// Only empties the combination; no redraw is requested, so the old drawing stays until the
        /// next invalidation.
        /// </summary>
        public void ClearCombinationGraphs()
        {
            _graphCombination.GraphList.Clear();
        }

        /// <summary>
        /// for text, paintbrush, multi-polygon, [tracking dot]
        /// refresh graph that shows on this canvas
        /// by a list of operatorproperty
        /// </summary>
        /// <param name="list"></param>
        public void RefreshGraphs(IOperatorProperty[] list)
        {
            // Switching into fill color mode from result-only or 3D mode empties the combination
            // so no stale graphs survive.
            if (!_graphCombination.IsFillColor || _graphCombination.Apply3DProperty)
            {
                _graphCombination.IsFillColor = true;
                _graphCombination.Apply3DProperty = false;
                _graphCombination.GraphList.Clear();
            }
            
            // With nothing to show, both lists are emptied and a redraw is requested.
            if (list == null || list.Length == 0)
            {
                _graphCombination.GraphList.Clear();
                _graphicsList.Clear();
                OnRefreshDrawing();
                return;
            }

            int i = 0;
            int nSlot = 0;
            for (i = 0; i < list.Length; i++)
            {
                IOperatorProperty iop = list[i];
                iop.Duration = _effectDuration;

                // Same ID-to-type mapping as the result-only path; unrecognized IDs do not use a
                // slot.
                Type targetType = GetGraphTypeByID(iop.ID);
                if (targetType == null)
                    continue;

                RefreshGraph(iop, nSlot, targetType);
                nSlot++;
            }
            // Leftover graphs from a longer earlier list are trimmed before the combination is
            // rebuilt from _graphicsList.
            while (_graphicsList.Count > nSlot)
                _graphicsList.RemoveAt(nSlot);

            SyncGraphCombination();
        }

        /// <summary>
        /// get shapetype from id
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        private Type GetGraphTypeByID(OperatorId ID)
        {
            if (ID == MaskShapeGuid.MaskShapeOperatorID_Rectangle)
                return typeof(MaskGraphRectangle);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Circle)
                return typeof(MaskGraphCircle);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Vector)
                return typeof(MaskGraphVector);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Gradient)
                return typeof(MaskGraphGradient);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Brush)
                return typeof(MaskGraphBrush);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Dropper)
                return typeof(MaskGraphDropper);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_MultiPolygon)
                return typeof(MaskGraphMultiPolygon);
            else if (ID == MaskShapeGuid.MaskShapeOperatorID_Text)
                return typeof(MaskGraphText);
            return null;
        }

        /// <summary>
        /// Returns true when a graph was removed or added at nIndex, or when the reused graph had a
        /// different property, position or duration. Callers in this class ignore the result.
        /// </summary>
        private bool RefreshGraph(IOperatorProperty iop, int nIndex, Type targetGraphType)
        {
            bool isChanged = false;
            while (_graphicsList.Count > nIndex && _graphicsList[nIndex].GetType() != targetGraphType )
            {
                _graphicsList.RemoveAt(nIndex);
                isChanged = true;
            }
            if (_graphicsList.Count <= nIndex)
            {
                MaskGraphBase mgb = CreateGraph(iop, targetGraphType);
                if (mgb != null)
                {
                    _graphicsList.Add(mgb);
                    isChanged = true;
                }
            }
            else 
            {
                if (_graphicsList[nIndex] is MaskGraphBase)
                {
                    MaskGraphBase mgb = _graphicsList[nIndex] as MaskGraphBase;
                    bool bChanged = (mgb.IOP != iop || mgb.Position != _effectPosition || mgb.EffectDuration != _effectDuration);
                    if (!isChanged)
                        isChanged = bChanged;
                    mgb.SetEffect(iop, _effectPosition, _effectDuration); 
                }
            }
            return isChanged;
        }

        /// <summary>
        /// Builds a graph of the requested type with zero geometry arguments and the current effect
        /// time, applies the effect, and requests a redraw. Returns null for any type not listed,
        /// and then no redraw happens.
        /// </summary>
        private MaskGraphBase CreateGraph(IOperatorProperty iop, Type targetGraphType)
        {
            MaskGraphBase gb =null;
            if(targetGraphType ==typeof(MaskGraphRectangle))
            {
               gb = new MaskGraphRectangle(this, 0, 0, 0, 0, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphCircle))
            {
               gb = new MaskGraphCircle(this, 0, 0, 0, 0, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphVector))
            {
               gb = new MaskGraphVector(this, 0, 0, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphGradient))
            {
                gb = new MaskGraphGradient(this, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphBrush))
            {
                gb = new MaskGraphBrush(this, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphDropper))
            {
               // The dropper graph starts with an empty byte array alongside zero numeric
               // arguments.
               gb = new MaskGraphDropper(this, iop, _effectPosition, _effectDuration, 0, 0, new byte[0], 0);
            }
            else if (targetGraphType == typeof(MaskGraphMultiPolygon))
            {
                gb = new MaskGraphMultiPolygon(this, iop, _effectPosition, _effectDuration);
            }
            else if (targetGraphType == typeof(MaskGraphText))
            {
                gb = new MaskGraphText(this, iop, _effectPosition, _effectDuration, true);
            }
            else if (targetGraphType == typeof(MaskGraphQuadrilateral))
            {
                gb = new MaskGraphQuadrilateral(this, iop, _effectPosition, _effectDuration);
            }
            if (gb != null)
            {
                // The effect is applied again after construction so every new graph goes through
                // the same SetEffect path as a reused one.
                gb.SetEffect(iop, _effectPosition, _effectDuration); 
                OnRefreshDrawing();
            }
            return gb;
        }

        /// <summary>
        /// Removes only from _graphicsList; the combination keeps drawing the graph until the next
        /// SyncGraphCombination.
        /// </summary>
        public void RemoveGraphics( GraphBase g)
        {
            if (g != null)
                _graphicsList.Remove(g);
        }



        /// <summary>
        /// Works only when RenderTransform is a TranslateTransform; otherwise nothing changes and
        /// the corner lists keep their old values. X is width × percent ÷ 100 and Y is negated, so
        /// a positive CanvasPositionY moves the canvas up. Example: a 640×360 preview with X 25 and
        /// Y 10 gives a translation of (160, -36).
        /// </summary>
        private void ResetRenderTransform()
        {
            if(this.RenderTransform is TranslateTransform)
            {
                (this.RenderTransform as TranslateTransform).X = PreviewView.PreviewContentWidth * _canvasPositionX / 100;
                (this.RenderTransform as TranslateTransform).Y = -PreviewView.PreviewContentHeight * _canvasPositionY / 100;
                // The corner lists depend on the translation just set, so they must be rebuilt
                // after it.
                RefreshMaskObjectRect();

            }
        }

        private bool _enabled = true;
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // A change raises both Enabled and CanvasVis, because visibility depends on it,
                // then applies the new visibility directly.
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                    OnPropertyChanged("CanvasVis");
                    Visibility = CanvasVis;
                }
            }
        }

        public double CanvasPositionX
        {
            get { return _canvasPositionX; }
            set
            {
                // Only an actual change recomputes the translation, so repeating the same value
                // costs nothing.
                if (_canvasPositionX != value)
                {
                    _canvasPositionX = value;
                    ResetRenderTransform();
                }
            }
        }

        public double CanvasPositionY
        {
            get { return _canvasPositionY; }
            set
            {
                if (_canvasPositionY != value)
                {
                    _canvasPositionY = value;
                    ResetRenderTransform();
                }
            }
        }


        /// <summary>
        /// Default effect time: duration 1.0 and position 0.0, so the canvas starts visible while
        /// enabled.
        /// </summary>
        MTime _effectDuration = new MTime(1.0);
        MTime _effectPosition = new MTime(0.0);

        /// <summary>
        /// Index into _graphicsList of the shape that MakeCurShapeHitTest checks; -1 means none.
        /// </summary>
        public int CurShapeIndex = -1;





        /* 用于和剪辑区比较，只在控制区内旋转范围有效 */
        public List<Point> _maskObjectPointList = new List<Point>(); //mask控制区边界在控制区内的位置

        /* 用于预览区贴图位置，旋转始终有效 */
        public List<Point> _maskPreviewPointList = new List<Point>();//mask控制区边界相对于canvas的位置（预览区贴附）

        /* 用于计算和判断控制区是否和剪辑区重叠 */
        public List<Point> _maskCanvasPointList = new List<Point>();//剪辑区边界位置（用于计算和判断控制区是否和剪辑区重叠）

        /// <summary>
        /// 以控制区中心为原点
        /// 将canvas当前坐标系的顶点坐标平移至控制区中心为新的坐标系
        /// </summary>
        public void RefreshMaskObjectRect()
        {
            // All three lists are cleared first. The preview list is always refilled; the object
            // and canvas lists are refilled only when IsMaskObjectSetContent is true, and
            // otherwise stay empty.
            _maskObjectPointList.Clear();
            _maskPreviewPointList.Clear();
            _maskCanvasPointList.Clear();

            // Column 2 of the parameter table is read. Rows 0 and 1 scale the preview rectangle,
            // rows 2 and 3 give the mask size in percent, rows 4 and 5 give the offset in percent,
            // and row 6 gives the rotation in degrees.
            double[,] pFactor = PreviewView.MaskModel.MaskObjectParameter;
            Size previewSize = new Size(PreviewView.PreviewContentWidth, PreviewView.PreviewContentHeight);
            
            //先按坐标系还原
            double previewWidth = previewSize.Width * pFactor[0, 2];
            double previewHeight = previewSize.Height * pFactor[1, 2];

            // Subtracting the translation puts the center in untranslated canvas coordinates, so
            // once rendering adds the translation back, the rectangle sits at the visible canvas
            // center.
            Point _previewCenterPoint = new Point(ActualWidth / 2, ActualHeight / 2);//canvas控件中心
            _previewCenterPoint.X -= ((RenderTransform as TranslateTransform).X);
            _previewCenterPoint.Y -= ((RenderTransform as TranslateTransform).Y);

            // Corners are stored as top-left, top-right, bottom-right, bottom-left. Example:
            // center (400,300) and a 640×360 preview with factors 1 give (80,120), (720,120),
            // (720,480), (80,480).
            Point pttmp = new Point(_previewCenterPoint.X - previewWidth / 2, _previewCenterPoint.Y - previewHeight / 2);
            _maskPreviewPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X + previewWidth / 2, _previewCenterPoint.Y - previewHeight / 2);
            _maskPreviewPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X + previewWidth / 2, _previewCenterPoint.Y + previewHeight / 2);
            _maskPreviewPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X - previewWidth / 2, _previewCenterPoint.Y + previewHeight / 2);
            _maskPreviewPointList.Add(pttmp);
            // Without mask content the object and canvas lists stay empty.
            if (!PreviewView.MaskModel.IsMaskObjectSetContent)
                return;         

            // Example: a 640-pixel preview with pFactor[2,2] = 50 gives maskWidth 320. Y is
            // negated to match the translation's upward sign, and 90 degrees becomes an angle of
            // -π/2 radians.
            double maskWidth = previewSize.Width * pFactor[2, 2] / 100.0;
            double maskHeight = previewSize.Height * pFactor[3, 2] / 100.0;         
            double maskX = previewSize.Width * pFactor[4, 2] / 100.0;
            double maskY = -previewSize.Height * pFactor[5, 2] / 100.0;
            double rotateAngle = -pFactor[6, 2]/ 180.0 * Math.PI;


            // The mask center is the canvas center moved by the mask offset and then shifted back
            // by the translation, the same way as the preview center.
            Point _maskCenterPoint = new Point(ActualWidth / 2, ActualHeight / 2);//mask控制区中心
            _maskCenterPoint.X += maskX - ((RenderTransform as TranslateTransform).X);
            _maskCenterPoint.Y += maskY - ((RenderTransform as TranslateTransform).Y);

            // Each corner of the axis-aligned mask rectangle is rotated about the mask center, so
            // the list holds a rotated quadrilateral in the same corner order.
            Point ptmp = new Point(_maskCenterPoint.X - maskWidth / 2, _maskCenterPoint.Y - maskHeight / 2);
            ptmp = GraphicsHelper.RotatePoint(ptmp, rotateAngle, _maskCenterPoint);
            _maskObjectPointList.Add(ptmp);
            ptmp = new Point(_maskCenterPoint.X + maskWidth / 2, _maskCenterPoint.Y - maskHeight / 2);
            ptmp = GraphicsHelper.RotatePoint(ptmp, rotateAngle, _maskCenterPoint);
            _maskObjectPointList.Add(ptmp);
            ptmp = new Point(_maskCenterPoint.X + maskWidth / 2, _maskCenterPoint.Y + maskHeight / 2);
            ptmp = GraphicsHelper.RotatePoint(ptmp, rotateAngle, _maskCenterPoint);
            _maskObjectPointList.Add(ptmp);
            ptmp = new Point(_maskCenterPoint.X - maskWidth / 2, _maskCenterPoint.Y + maskHeight / 2);
            ptmp = GraphicsHelper.RotatePoint(ptmp, rotateAngle, _maskCenterPoint);
            _maskObjectPointList.Add(ptmp);

            // The canvas list uses the unscaled preview size, unlike the preview list, which
            // applies the pFactor[0,2] and pFactor[1,2] scales.
            pttmp = new Point(_previewCenterPoint.X  - previewSize.Width/2, _previewCenterPoint.Y - previewSize.Height/2);
            _maskCanvasPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X + previewSize.Width / 2, _previewCenterPoint.Y - previewSize.Height / 2);
            _maskCanvasPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X + previewSize.Width / 2, _previewCenterPoint.Y + previewSize.Height / 2);
            _maskCanvasPointList.Add(pttmp);
            pttmp = new Point(_previewCenterPoint.X - previewSize.Width / 2, _previewCenterPoint.Y + previewSize.Height / 2);
            _maskCanvasPointList.Add(pttmp);
        }

        /// <summary>
        /// A point counts only when it lies inside both the rotated mask quadrilateral and the
        /// unscaled preview rectangle.
        /// </summary>
        public bool MouseInMaskObjectRect(Point point)
        {
            return GraphicsHelper.Containsfunc(_maskObjectPointList, point) && GraphicsHelper.Containsfunc(_maskCanvasPointList, point);
        }
        /// <summary>
        /// Tests only the scaled preview rectangle, which is filled on every rebuild.
        /// </summary>
        public bool MouseInMaskPreviewRect(Point point)
        {
            return GraphicsHelper.Containsfunc(_maskPreviewPointList, point);
        }

        /// <summary>
        /// The center is the midpoint of preview corners 0 and 2, so the preview list needs at
        /// least three entries or indexing throws. Each point becomes an x,y pair of floats offset
        /// by 0.5; for example, with center x 400 and width 640, x 80 gives 0 and x 720 gives 1.
        /// </summary>
        public List<float> GetRectBoundaryPts(List<Point> pointList)
        {
            Size previewSize = new Size(PreviewView.PreviewContentWidth, PreviewView.PreviewContentHeight);
            Point _previewCenterPoint = new Point((_maskPreviewPointList[0].X + _maskPreviewPointList[2].X) / 2, (_maskPreviewPointList[0].Y + _maskPreviewPointList[2].Y) / 2);
            List<float> _maskSetParam = new List<float>();
            foreach (Point pt in pointList)
            {
                _maskSetParam.Add((float)((pt.X - _previewCenterPoint.X) / previewSize.Width) + 0.5f);
                _maskSetParam.Add((float)((pt.Y - _previewCenterPoint.Y) / previewSize.Height) + 0.5f);
            }
            return _maskSetParam;
        }

        /// <summary>
        /// Normalized corners of the rotated mask; the result is empty when the object list is
        /// empty.
        /// </summary>
        public List<float> GetObjectRect()
        {
            return GetRectBoundaryPts(_maskObjectPointList);
        }

        /// <summary>
        /// Normalized corners of the scaled preview rectangle; with scale factors of 1 this yields
        /// 0,0 1,0 1,1 0,1.
        /// </summary>
        public List<float> GetCanvasRect()
        {
            return GetRectBoundaryPts(_maskPreviewPointList);
        }

        /// <summary>
        /// Null when DataContext is not a MaskPreviewView, in which case every member that reads
        /// PreviewContentWidth or MaskModel throws NullReferenceException.
        /// </summary>
        public MaskPreviewView PreviewView
        {
            get { return DataContext as MaskPreviewView; }
        }
        /// <summary>
        /// this mtehod is for same goal as ResizeGraphClipOnRenderSizeChanged
        /// but notify when evcontentsize has changed
        /// </summary>
        public void PreviewSizeChanged()
        {
            // Recomputes the translation and corner lists first; the foreach then casts every
            // graph to MaskGraphBase, so _graphicsList must hold only mask graphs.
            ResetRenderTransform();

            foreach (MaskGraphBase gb in _graphicsList)
            {
                gb.UpdateGraph();
            }
            OnRefreshDrawing();
        }
        public Visibility CanvasVis
        {
            get
            {
                // Collapsed when the position is before 0 or past the duration, with both ends
                // counted as visible, or when the canvas is disabled.
                if ((_effectPosition < 0.0) || (_effectPosition > _effectDuration))
                    return Visibility.Collapsed;
                if (!Enabled)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

        }

        /// <summary>
        /// The first argument is the duration and the second the position. Visibility is updated
        /// before the graphs so it reflects the new time even when no graph changes.
        /// </summary>
        public void SetEffectTime(MTime d, MTime p)
        {
            _effectDuration = d;
            _effectPosition = p;

            bool bChanged = false;

            OnPropertyChanged("CanvasVis");
            Visibility = CanvasVis;

            // After a SyncGraphCombination the same graphs sit in both lists and get SetEffect
            // twice; the second pass finds them unchanged.
            foreach (GraphBase g in _graphicsList)
            {
                if (g is MaskGraphBase)
                {
                    MaskGraphBase mgb = g as MaskGraphBase;
                    if (p != mgb.Position || d != mgb.EffectDuration)
                        bChanged = true;
                    mgb.SetEffect(mgb.IOP, p, d); 
                }
            }
            foreach (GraphBase g in _graphCombination.GraphList)
            {
                if (g is MaskGraphBase)
                {
                    MaskGraphBase mgb = g as MaskGraphBase;
                    if (p != mgb.Position || d != mgb.EffectDuration)
                        bChanged = true;
                    mgb.SetEffect(mgb.IOP, p, d);
                }
            }

            // A redraw is requested only when at least one graph had a different position or
            // duration.
            if (bChanged)
                OnRefreshDrawing();
        }

      
        /// <summary>
        /// Rebuilds the combination as a copy of _graphicsList in the same order; an entry that is
        /// not a MaskGraphBase becomes null instead of being skipped, so slots stay aligned.
        /// </summary>
        public void SyncGraphCombination()
        {
            _graphCombination.GraphList.Clear();
            for (int i = 0; i < _graphicsList.Count; i++)
            {
                _graphCombination.GraphList.Add(_graphicsList[i] as MaskGraphBase);
            }
            OnRefreshDrawing();
        }
        /// <summary>
        /// Invalidation makes WPF call OnRender again, which redraws from the combination.
        /// </summary>
        public void OnRefreshDrawing()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// The base content is drawn first and the combination on top, so the mask graphs always
        /// cover it.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (_graphCombination != null)
            {
                _graphCombination.Draw(dc);
            }
        }
        /// <summary>
        /// Hit-tests only the current shape. A nonzero Result counts as a hit and is returned with
        /// GraphIndex set from IndexOf, which equals CurShapeIndex unless the same graph appears
        /// earlier in the list.
        /// </summary>
        public BraverenDrawHitResultStruct MakeCurShapeHitTest(Point point)
        {
            // CurShapeIndex is -1 when no shape is current. Any index outside the list yields
            // HitResult.Nothing.
            if (CurShapeIndex >= 0 && CurShapeIndex < _graphicsList.Count)
            {
                if (_graphicsList[CurShapeIndex] is GraphBase)
                {
                    GraphBase curGraph = _graphicsList[CurShapeIndex] as GraphBase;
                    BraverenDrawHitResultStruct s = curGraph.MakeHitTest(point);
                    if (s.Result != 0)
                    {
                        s.GraphIndex = _graphicsList.IndexOf(curGraph);
                        return s;
                    }
                }
            }
            return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };
        }

        /// <summary>
        /// Reads the name parameter at time 0 and appends a number: GraphCount, plus one unless
        /// isMultiPolygon. For example, "Mask" with GraphCount 2 becomes "Mask 3", or "Mask 2" for
        /// a multi-polygon. The name is written back as a hold keyframe at time 0, and the property
        /// returned by ModifyOperator replaces the argument.
        /// </summary>
        public IOperatorProperty AsyncSubPropName(IOperatorProperty iop, bool isMultiPolygon =false)
        {
            ParameterValue pv = iop.GetParameter(EffectGuidParameterIDs.MaskParameterID_NameID).InterpolatedValue(new MTime(0));
            // If the parameter value is not a string value the as-cast gives null and the next
            // access throws.
            string name = (pv as TypedParameterValue<string>).Value;
            int nNum = GraphCount;
            if (!isMultiPolygon)
                nNum++;
            name = name + " " + nNum;

            IOperatorPropertyHelper iopHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            List<OperatorInterpolationAction> actionList = new List<OperatorInterpolationAction>();
            action.type = OperatorInterpolationActionType.Set;
            action.ParameterID = EffectGuidParameterIDs.MaskParameterID_NameID;
            action.key = new Keyframe(new ParameterPoint(new TypedParameterValue<string>(ParameterType.eParmType_String, name), new MTime(0.0)), null, InterpolationTypes.eInterp_Hold, TimeInterpolation.Default);
            actionList.Add(action);
            iop = iopHelper.ModifyOperator(iop, actionList.ToArray(), MTime.Zero);
            return iop;
        }

        /// <summary>
        /// get mask graph property of currentl selected graph
        /// </summary>
        public MaskShapeProperty CurrentGraphProeprty
        {
            // Null when nothing is selected or when the selected graph is not one of the three
            // types GetMaskGraphProperty handles.
            get
            {
                GraphBase g = GetSelectGraph();
                MaskShapeProperty curMaskProperty = GetMaskGraphProperty(g);
                return curMaskProperty;
            }
        }

        /// <summary>
        /// get mask graph property by graph
        /// </summary>
        public MaskShapeProperty GetMaskGraphProperty(GraphBase g)
        {
            // Only multi-polygon, brush and text graphs produce a property; every other graph
            // type, and null, returns null.
            MaskShapeProperty curMaskProperty = null;

            if (g == null)
                return null;

            if (g is MaskGraphMultiPolygon)
            {
                MaskGraphMultiPolygon tmp = (MaskGraphMultiPolygon)g;
                // Defaults of zero offset, unit scale and zero rotation are kept for any value the
                // graph does not set; the Y offset is negated when stored.
                double x_o = 0, y_o = 0, x_s = 1, y_s = 1, r_d = 0;
                tmp.GetGraphProperty(ref x_o, ref y_o, ref x_s, ref y_s, ref r_d);
                curMaskProperty = new MaskShapeProperty(x_o, -y_o, x_s, y_s, r_d);
            }
            else if (g is MaskGraphBrush)
            {
                MaskGraphBrush tmp = (MaskGraphBrush)g;
                double x_o = 0, y_o = 0, x_s = 1, y_s = 1, r_d = 0;
                tmp.GetGraphProperty(ref x_o, ref y_o, ref x_s, ref y_s, ref r_d);
                curMaskProperty = new MaskShapeProperty(x_o, -y_o, x_s, y_s, r_d);
            }
            else if (g is MaskGraphText)
            {
                MaskGraphText tmp = (MaskGraphText)g;
                double x_o = 0, y_o = 0, x_s = 1, y_s = 1, r_d = 0;
                tmp.GetGraphProperty(ref x_o, ref y_o, ref x_s, ref y_s, ref r_d);
                curMaskProperty = new MaskShapeProperty(x_o, -y_o, x_s, y_s, r_d);
            }
            return curMaskProperty;
        }

        /// <summary>
        /// The canvas offset is turned from percent to a fraction, so 25 becomes 0.25, with unit
        /// scale and no rotation; Y keeps its sign here, unlike the per-graph properties.
        /// </summary>
        public MaskShapeProperty GetMaskGraphProperty_Group()
        {
            return new MaskShapeProperty(CanvasPositionX / 100.0, CanvasPositionY / 100.0, 1, 1, 0);
        }
        /// <summary>
        /// time
        /// </summary>
        public MTime EffectDuraiont
        {
            // Returns the duration last set by SetEffectTime, or 1.0 before any call.
            get { return _effectDuration; }
        }
        public MTime EffectPosition
        {
            get { return _effectPosition; }
        }

        /// <summary>
        /// Holds the graphs OnRender draws; it is filled either from _graphicsList or directly by
        /// the result-only refresh.
        /// </summary>
        private MaskGraphCombination _graphCombination;
    }
}
