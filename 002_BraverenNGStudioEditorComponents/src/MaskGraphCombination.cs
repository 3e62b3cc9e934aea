/*
 * Merges several mask graphs into one preview bitmap and draws it on the mask canvas. Draw asks
 * GetUnionImage for a BGRA32 bitmap the size of the preview content. GetUnionImageData builds it
 * by rendering each graph in GraphList in turn and merging it into an accumulator buffer through a
 * native union call that takes the graph's mix type. It can then apply a 3D rotation and
 * translation read from TdProp and reduce the mask to its outline. The 3D step also stores the
 * pivot values that Draw uses right afterwards for the pivot marker. The graph offers no handles
 * and answers every hit test as empty.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class MaskGraphCombination : MaskGraphBase
    {
        public List<MaskGraphBase> GraphList
        {
            get { return _graphList; }
        }
        private List<MaskGraphBase> _graphList = new List<MaskGraphBase>();
        private bool _isFillColor = true;
        /// <summary>
        /// The native routines work on pixel buffers described by row and column counts; callers
        /// pass the preview height as rows and the width as columns, and the output buffer may be
        /// the same array as an input.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_UnionPreview")]
        public static extern bool GraphCalculate_MaskTools_UnionPreview(int nRows, int nCols, int unionType, byte[] prevRegion, byte[] currRegion, byte[] unionRegion);
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_MaskTools_Getboundary")]
        public static extern bool GraphCalculate_MaskTools_Getboundary(int nRows, int nCols, byte[] inIMG, byte[] outIMG, byte[] highLightIMG = null);

        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_Mask3DProperty_ApplyRotationAndTranslation")]
        public static extern bool GraphCalculate_Mask3DProperty_ApplyRotationAndTranslation(int nRows, int nCols, int nType, byte[] pData,
            byte[] pRotation, byte[] pTrans, byte[] pOutData);
        /// <summary>
        /// Refreshed by GetUnionImageData whenever the 3D step runs, and read by Draw for the pivot
        /// marker.
        /// </summary>
        private float _pivotX;
        private float _pivotY;
        private float _pivotZ;
        public MaskGraphCombination(DrawingCanvasBase parent) : base(parent)
        {

        }      
        public override void Draw(DrawingContext dc)
        {
            BitmapSource unionImg = this.GetUnionImage();
            double x = 0, y = 0;
            GetSelectedGroupPosXY(ref x, ref y);
            double contentW = MaskCanvas.PreviewView.PreviewContentWidth;
            double contentH = MaskCanvas.PreviewView.PreviewContentHeight;
            // The image is centred in the canvas and then shifted back by the group offset,
            // measured in content sizes: a 1000-wide canvas, 800-wide content and x = 0.1 give
            // (1000 - 800) / 2 - 80 = 20.
            double posX = (this.ParentDrawingCanvas.ActualWidth - contentW) / 2- x*MaskCanvas.PreviewView.PreviewContentWidth;
            double posY = (this.ParentDrawingCanvas.ActualHeight - contentH) / 2- y* MaskCanvas.PreviewView.PreviewContentHeight;
            dc.DrawImage(unionImg, new Rect(posX, posY, contentW, contentH));
            //draw 3d pivot
            if (this.Apply3DProperty)
            {
                // The pivot values are scaled by 0.01 around the content centre, so pivot 0,0
                // lands in the middle and pivotX 50 lands on the right edge; Y is negated so that
                // positive values move the marker up.
                Point center = new Point((_pivotX * 0.01 + 0.5) * contentW + posX, (-_pivotY * 0.01 + 0.5) * contentH + posY);
                // A pivot Z of 0 gives a radius of 9 pixels, and each 100 of Z makes it 1 pixel
                // smaller; the inner circle is half this radius and the four tick lines run from
                // one radius to two radii out.
                double radius = (-_pivotZ * 0.01f) + 9.0f;
                Pen pen1 = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 217, 178)), 2);
                dc.DrawEllipse(null, pen1, center, radius, radius);
                Pen pen2 = new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 128, 0)), 2);
                dc.DrawEllipse(null, pen2, center, radius *0.5,radius * 0.5);
                dc.DrawLine(pen2, new Point(center.X, center.Y- radius), new Point(center.X, center.Y - 2 * radius));
                dc.DrawLine(pen2, new Point(center.X, center.Y + radius), new Point(center.X, center.Y + 2 * radius));
                dc.DrawLine(pen2, new Point(center.X - radius, center.Y), new Point(center.X - 2 * radius, center.Y));
                dc.DrawLine(pen2, new Point(center.X + radius, center.Y ), new Point(center.X + 2 * radius, center.Y));

            }
        }

        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            
        }

        /// <summary>
        /// Together with HandleCount 0 and the Nothing hit result below, this leaves the combined
        /// image with nothing a pointer can pick, resize or move.
        /// </summary>
        public override bool Contains(Point point)
        {
            return false;
        }

        public override int HandleCount
        {
            get { return 0; }
        }

        public override Point GetHandle(int handleNumber)
        {
            return new Point(0, 0);
        }

        public override BraverenDrawHitResultStruct MakeHitTest(Point point)
        {
            return new BraverenDrawHitResultStruct() { Result = HitResult.Nothing };
        }

        public override void Move(double deltaX, double deltaY)
        {
        }

        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            return null;
        }

        public override System.Windows.Input.Cursor GetHandleCursor(int handleNumber)
        {
            return null;
        }

        /// <summary>
        /// Each supported graph type renders its own image and passes true to its render method;
        /// other types return null and are left out of the union. For a brush, the new image is
        /// also stored in BrushImg.
        /// </summary>
        private BitmapSource GetGraphImage(MaskGraphBase graph)
        {
            if (graph is MaskGraphMultiPolygon)
            {
                return (graph as MaskGraphMultiPolygon).GetFeatherImage(true);
            }
            else if (graph is MaskGraphBrush)
            {
                MaskGraphBrush brush = (graph as MaskGraphBrush);
                BitmapSource rect = brush.GetFeatherImage(true);
                brush.BrushImg = rect;
                return rect;
            }
            else if (graph is MaskGraphDropper)
            {
                return (graph as MaskGraphDropper).GetDropperImage(true);
            }
            else if(graph is MaskGraphText)
            {
                return (graph as MaskGraphText).GetTextImage(true);
            }
            return null;
        }

        private byte[] GetUnionImageData()
        {
            Size contentSize = GetPreviewContentSize();
            int width = (int)contentSize.Width;
            int height = (int)contentSize.Height;
            if (width == 0 || height == 0)
            {
                return null;
            }

            BitmapSource pFeatherRectImage = null;
            // Each buffer holds width * height pixels at four bytes each, matching the Bgra32
            // format GetUnionImage uses. outBufImg collects the union, prevBufImg receives the
            // image of the graph being added, and currBufImg keeps the mask to highlight.
            byte[] prevBufImg = new byte[width * height * 4];
            byte[] outBufImg = new byte[width * height * 4];
            byte[] currBufImg = new byte[width * height * 4];
            bool firstImage = false;
            for (int i = 0; i < _graphList.Count; i++)
            {
                int mixType = _graphList[i].GetMixType();
                pFeatherRectImage = GetGraphImage(_graphList[i]);
                {
                    if (pFeatherRectImage == null)
                    {
                        continue;
                    }
                    // This is the row stride of the graph image, for example 640 pixels at 32 bits
                    // gives 2560 bytes. CopyPixels throws if the image does not fit in a buffer
                    // sized from the preview content.
                    int graphBufferSize = pFeatherRectImage.PixelWidth * pFeatherRectImage.Format.BitsPerPixel / 8;
                    if (!firstImage)
                    {
                        // The first graph that yields an image becomes the starting union, so its
                        // mix type is not applied; a null image is skipped and leaves the flag
                        // unset for the next graph.
                        firstImage = true;
                        pFeatherRectImage.CopyPixels(outBufImg, graphBufferSize, 0);
                        outBufImg.CopyTo(currBufImg, 0);
                    }
                    else
                    {
                        pFeatherRectImage.CopyPixels(prevBufImg, graphBufferSize, 0);
                        //保存当前就的mask，用于高亮显示
                        if (MaskCanvas != null
                          && MaskCanvas.PreviewView != null
                          && MaskCanvas.PreviewView.MaskModel != null
                          && (MaskCanvas.PreviewView.MaskModel.LinkAssetModeComboBoxIndex - 2) == i)
                        {
                            // Selector index i + 2 marks graph i for highlighting (index 3 picks
                            // graph 1); otherwise currBufImg keeps the first graph's image.
                            prevBufImg.CopyTo(currBufImg, 0);
                        }
                        GraphCalculate_MaskTools_UnionPreview(height, width, mixType, outBufImg, prevBufImg, outBufImg);
                    }
                }

            }
            if (Apply3DProperty && TdProp != null)
            {
                // Rotations X, Y and Z and pivots X, Y and Z go in fParam, and translations X, Y
                // and Z go in fTransAndRot. Each value is interpolated at the canvas's
                // EffectPosition with 0 as the default.
                float[] fParam = new float[6];
                float[] fTransAndRot = new float[3];
                fParam[0] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_RotateX, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fParam[1] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_RotateY, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fParam[2] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_RotateZ, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fParam[3] = _pivotX = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotX, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fParam[4] = _pivotY = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotY, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fParam[5] = _pivotZ = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_PivotZ, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));

                fTransAndRot[0] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_X, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fTransAndRot[1] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_Y, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));
                fTransAndRot[2] = Convert.ToSingle(TdProp.InterpolatePositions<double>(OperatorIDs.Mask3DParameterID_Z, (ParentDrawingCanvas as MaskDrawingCanvas).EffectPosition, 0d));


                List<byte> paramBytes = new List<byte>();
                List<byte> transAndRotBytes = new List<byte>();
                // BitConverter writes each float as four bytes in the machine's byte order, giving
                // 24 parameter bytes and 12 translation bytes for the native call.
                for (int i = 0; i < 6; i++)
                {
                    paramBytes.AddRange(BitConverter.GetBytes(fParam[i]));
                }
                for (int i = 0; i < 3; i++)
                {
                    transAndRotBytes.AddRange(BitConverter.GetBytes(fTransAndRot[i]));
                }

                GraphCalculate_Mask3DProperty_ApplyRotationAndTranslation(height, width,
                 (int)RotateOrder.TDROTATEORDER_XYZ, outBufImg, paramBytes.ToArray(), transAndRotBytes.ToArray(), outBufImg);
            }
            //计算边缘，并与原Mask做高亮显示，
            if (IsFillColor == false && MaskCanvas != null
                && MaskCanvas.PreviewView != null
                && MaskCanvas.PreviewView.MaskModel != null)
            {

                // The highlighted outline uses currBufImg only when the selector points at a graph
                // and no 3D transform was applied; otherwise only the plain boundary is computed.
                if (MaskCanvas.PreviewView.MaskModel.LinkAssetModeComboBoxIndex > 1 && Apply3DProperty == false)
                {
                    GraphCalculate_MaskTools_Getboundary(height, width, outBufImg, outBufImg, currBufImg);
                }
                else
                {
                    GraphCalculate_MaskTools_Getboundary(height, width, outBufImg, outBufImg);
                }
            }
            return outBufImg;
        }
        private BitmapSource GetUnionImage()
        {
            Size contentSize = GetPreviewContentSize();
            int width = (int)contentSize.Width;
            int height = (int)contentSize.Height;
            if (width == 0 || height == 0)
            {
                return null;
            }
            // Four bytes per pixel in Bgra32 give a stride of width * 4. Both methods read the
            // same content size, so when this one gets past the zero check the data method returns
            // a full buffer.
            int stride = width * 4;
            byte[] unionBytes = GetUnionImageData();

            // 用字节数组后的数据创建一个图像
            BitmapSource myImage = BitmapSource.Create(width, height, 96d, 96d, PixelFormats.Bgra32, null, unionBytes, stride);
            return myImage;
        }
        public bool IsFillColor
        {
            get { return _isFillColor; }
            set { _isFillColor = value; }
        }

        public bool Apply3DProperty { get; set; }
        public IOperatorProperty TdProp { get; set; }
    }
}
