/*
 * Drawing canvas for vector colour work that keeps graph objects in the inherited _graphicsList.
 * Callers can find the selected graph, remove one or all, and hide the canvas through Enabled.
 * RefreshVectorColorArea takes the brush graph at index 0 and allocates a 4-byte-per-pixel border
 * buffer matching the canvas size. It then passes the brush mask, the image size from the
 * TimelineMediaEditorModel and a packed brush description to GraphCalculate.dll, with the output
 * buffer and the all-erased flag passed by ref from the brush graph. It needs a ColorGradeView as
 * DataContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.X_ClipEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class VectorColorDrawingCanvas : DrawingCanvasBase, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler PropertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedHandler += value; }
            remove { PropertyChangedHandler -= value; }
        }

        protected void OnPropertyChanged(string property)
        {
            // Ensure that executing the handlers is thread-safe
            PropertyChangedEventHandler Handler = PropertyChangedHandler;

            if (Handler != null)
            {
                Handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion

        /// <summary>
        /// Opaque and half-alpha (128) forms of the same RGB, so only the alpha differs between the
        /// two border brushes.
        /// </summary>
        private SolidColorBrush _areaBorderBrush = new SolidColorBrush(Color.FromArgb(255, 248, 153, 0));
        private SolidColorBrush _translucentAreaBorderBrush = new SolidColorBrush(Color.FromArgb(128, 248, 153, 0));
        private bool _enabled = true;
        public bool _isShowTranslucentAreaBorderBrush;

        public VectorColorDrawingCanvas()
        {
        }

        /// <summary>
        /// The brush setters only store the value; unlike Enabled, they raise no PropertyChanged.
        /// </summary>
        public SolidColorBrush AreaBorderBrush
        {
            get { return _areaBorderBrush; }
            set
            {
                if (_areaBorderBrush != value)
                {
                    _areaBorderBrush = value;
                }
            }
        }

        public SolidColorBrush TranslucentAreaBorderBrush
        {
            get { return _translucentAreaBorderBrush; }
            set
            {
                if (_translucentAreaBorderBrush != value)
                {
                    _translucentAreaBorderBrush = value;
                }
            }
        }

        public bool IsShowTranslucentBrush
        {
            get { return _isShowTranslucentAreaBorderBrush; }
            set
            {
                if (_isShowTranslucentAreaBorderBrush != value)
                {
                    _isShowTranslucentAreaBorderBrush = value;
                }
            }
        }


        public GraphBase GetSelectGraph()
        {
            // Returns the first selected graph in list order, or null when none is selected; any
            // later selected graphs are ignored.
            foreach (GraphBase item in _graphicsList)
            {
                if (item.IsSelected)
                {
                    return item;
                }
            }
            return null;
        }

        public void RemoveGraphics(GraphBase g)
        {
            if (g != null)
                _graphicsList.Remove(g);
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                // CanvasVis is derived from Enabled, so both names are raised together.
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged("Enabled");
                    OnPropertyChanged("CanvasVis");
                }
            }
        }

        public Visibility CanvasVis
        {
            get
            {
                if (!Enabled)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public void RemoveAllGraph()
        {
            _graphicsList.Clear();
        }

        /// <summary>
        /// Only the graph at index 0 is examined; a brush graph elsewhere in the list gives false.
        /// </summary>
        public bool IsCanvasContainBrushGraph()
        {
            GraphBase Graph = base.GetGraph(0);
            if (Graph != null && Graph is VectorColorGraphBrush)
            {
                return true;
            }
            return false;
        }

        public void RefreshVectorColorArea()
        {
            ColorGradeView ColorGradeView = this.DataContext as ColorGradeView;
            TimelineMediaEditorModel Model = ColorGradeView.Model as TimelineMediaEditorModel;

            GraphBase Graph = base.GetGraph(0);
            if (Graph != null && Graph is VectorColorGraphBrush)
            {
                VectorColorGraphBrush BrushGraph = Graph as VectorColorGraphBrush;

                // Reallocated on every refresh at the current size, with each dimension truncated
                // first: 100.6 by 50.2 gives 100 * 50 * 4 = 20000 bytes.
                BrushGraph.AreaBorder = new byte[(int)this.ActualHeight * (int)this.ActualWidth * 4];

                // The first four entries stay -1; entry 4 is the brush diameter, 5 the packed
                // border colour, and 6 the translucent flag as 1 or 0.
                int[] BrushInfo = new int[] { -1, -1, -1, -1, 0, 0, 0 };
                // The cast binds before the multiply, so a radius of 7.5 gives 7 * 2 = 14, not 15.
                BrushInfo[4] = (int)BrushGraph.BrushRadius * 2;
                BrushInfo[5] = (int)ParseRGB(this.AreaBorderBrush.Color);
                BrushInfo[6] = IsShowTranslucentBrush ? 1 : 0;
                // Passing element 0 by ref hands the native call a pointer to each array's start.
                // The mask is described by the model's image size, the output by the canvas size,
                // and tool type 1 is passed.
                GraphCalculate_VideoVector_MaskAndBorder(ref BrushGraph.VectorColorBrushMask[0], Model.CurImageHeight, Model.CurImageWidth,
                                            BrushInfo, ref BrushGraph.AreaBorder[0], (int)this.ActualHeight, (int)this.ActualWidth, 1, ref BrushGraph.IsAllErased[0]);
            }
        }

        public UInt32 ParseRGB(System.Windows.Media.Color color)
        {
            // Packs R, G and B into the low 24 bits and drops alpha: the default border colour
            // 248, 153, 0 gives 0xF89900 = 16292096.
            return Convert.ToUInt32(color.R) << 16 | Convert.ToUInt32(color.G) << 8 | Convert.ToUInt32(color.B);
        }

        public ColorGradeView ColorGradeView
        {
            get { return this.DataContext as ColorGradeView; }
        }

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_VideoVector_MaskAndBorder(ref byte pMaskData, int nRows, int nCols, Int32[] brushInfo, ref byte pOutImgData, int nOutRows, int nOutCols, int toolType, ref int isAllErased);
    }
}
