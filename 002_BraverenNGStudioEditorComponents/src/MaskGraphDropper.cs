/*
 * Builds and edits a single-channel picker mask for a mask layer by sampling the preview image at
 * clicked points and merging each sampled region into the stored mask with native
 * GraphCalculate.dll routines. Clicks go through GetShapeMask, then AddPoint or RemovePoint, and
 * eraser strokes go through AddEraserPoint, DrawEraser and GetEraserImage. All of them change the
 * shared _data buffer, whose size is kept in _dataWidth and _dataHeight. While Shift is held,
 * HighLightDrop queues a preview that CompositionTarget_Rendering builds at most once per frame
 * and that Draw paints. AsynToProperty writes tolerance, completion, display and group position to
 * the operator together with a small path record. GetStaticSource supplies the compressed mask
 * under _dataId, and ArrayToPath reads the record back and reloads the mask.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    // MaskGraphDropper 类用于处理遮罩的取色器应用. 
    // MaskGraphDropper extends from MaskGraphBase such as MaskGraphBezier MaskGraphRectangle and so on.   
    internal class MaskGraphDropper : MaskGraphBase
    {
        /// <summary>
        /// Width and height of _data, in pixels; _data holds one byte per pixel in rows, so its
        /// length must equal _dataWidth * _dataHeight for the native calls and for
        /// IsErasedWholeImage.
        /// </summary>
        private int _dataWidth;
        private int _dataHeight;
        /// <summary>
        /// Set only once a highlight bitmap has been built, and cleared when Shift is released;
        /// DrawDropper paints _highLightImg only while this is true.
        /// </summary>
        private bool _isHighLight;
        private BitmapSource _highLightImg;
        /// <summary>
        /// Group position captured when the mask is created or loaded from the operator; later
        /// drawing offsets by the difference between the current group position and this anchor.
        /// </summary>
        private double _imageGroupX;
        private double _imageGroupY;
        /// <summary>
        /// Key under which the compressed mask is stored as a static source; the path record
        /// carries it, and ArrayToPath2 compares it to skip reloading.
        /// </summary>
        private Guid _dataId;
        private byte[] _data = new byte[0];
        /// <summary>
        /// Taken from the parent canvas DataContext in the constructor and left null when the
        /// parent is not a MaskDrawingCanvas.
        /// </summary>
        private MaskPreviewView _MaskPreviewView;
        /// <summary>
        /// Last point passed to HighLightDrop; RefreshHL samples here on the next rendered frame.
        /// </summary>
        private Point _hlPoint;

        /// <summary>
        /// Colour tolerance passed to the native picker after rounding to int; AddPoint and
        /// RemovePoint overwrite it with the value of each call.
        /// </summary>
        private double _tolerance = 10.0;
        public double Tolerance
        {
            set { _tolerance = value; }
            get { return _tolerance; }
        }

        //橡皮
        private List<double> _eraserAxisXList = new List<double>();
        /// <summary>
        /// One eraser radius per stroke, in preview pixels: GetEraserImage reads index i for stroke
        /// i, so callers must add an X and a Y entry for each stroke before it is drawn.
        /// </summary>
        public List<double> EraserAxisXList { get { return _eraserAxisXList; } }
        private List<double> _eraserAxisYList = new List<double>();
        public List<double> EraserAxisYList { get { return _eraserAxisYList; } }
        /// <summary>
        /// Eraser radii divided by the preview width and height, rebuilt from the pixel lists
        /// before each eraser image.
        /// </summary>
        private List<double> _eraserAxisXPercentList = new List<double>();
        private List<double> _eraserAxisYPercentList = new List<double>();
        /// <summary>
        /// Eraser strokes in canvas coordinates, one inner list per stroke; AddEraserPoint begins a
        /// new inner list when isNew is true.
        /// </summary>
        private List<List<Point>> _actualPointList = new List<List<Point>>();
        /// <summary>
        /// The same strokes in percent coordinates of the preview with the group offset added, as
        /// packed into the eraser parameter block.
        /// </summary>
        private List<List<Point>> _pathPointList = new List<List<Point>>();

        //Dll导出函数
        #region MaskTools

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_SurroundFeather(
            int nRows,
            int nCols,
            int nObjType,
            byte[] pObjData,
            byte[] pFeatherZoneData,
            bool isFilled,
            int nImageRows,
            int nImageCols,
            byte[] pInImageData,
            byte[] pOutData,
            byte[] pDropperRegion
            );

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_GetDropper(
            int nRows,
            int nCols,
            byte[] pObjData,
            int nObjType,
            double x,
            double y,
            int tolerance,
            byte[] pOutData,
            float[] boundary);

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_UnionMask(
            byte[] refMask,
            byte[] srcMask,
            int nRows,
            int nCols,
            int unionType,
            byte[] maskUnion);

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_Resize(
            int nRows,
            int nCols,
            byte[] pObjData,
            int tRows,
            int tCols,
            byte[] pOutData);

        /// <summary>
        /// The compress and decompress entry points are each called twice here: first with a null
        /// output and a one-element length array set to -1, after which the code reads the needed
        /// size from it, then with an output array of that size.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskUtils_CompressData(
            int inLen,
            byte[] inData,
            int[] outLen,
            byte[] outData);

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskUtils_DecompressData(
           int inLen,
           byte[] inData,
           int[] outLen,
           byte[] outData);

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_InvertMask(
            int nRows,
            int nCols,
            byte[] maskData,
            float[] boundary);

        [DllImport("GraphCalculate.dll")]
        public static extern bool GraphCalculate_MaskTools_GetAlphaChannels(
            int nRows,
            int nCols,
            byte[] pInData,
            byte[] pOutData);

        #endregion
        //Dll导出函数


        #region Constructor
        public MaskGraphDropper(
            DrawingCanvasBase parent,
            Braveren.PinnacleServices.IOperatorProperty iop,
            Braveren.PinnacleServices.MTime position,
            Braveren.PinnacleServices.MTime duration,
            int width,
            int height,
            byte[] data,
            double tolerance)
            : base(parent)
        {
            // The operator takes the effect duration before anything is written to it.
            _iop = iop;
            _iop.Duration = duration;
            _position = position;
            _effectDuration = duration;
            _dataWidth = width;
            _dataHeight = height;
            _data = data;
            _tolerance = tolerance;

            // Captures the current group position as the anchor before AsynToProperty stores it,
            // so the first highlight and image have zero offset.
            GetSelectedGroupPosXY(ref _imageGroupX, ref _imageGroupY);
            AsynToProperty();

            // The handler unsubscribes itself on the first frame with no highlight request, so
            // construction alone leaves no lasting per-frame work.
            System.Windows.Media.CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
            MaskDrawingCanvas drawCanvas = ParentDrawingCanvas as MaskDrawingCanvas;
            if (drawCanvas != null)
            {
                _MaskPreviewView = drawCanvas.DataContext as MaskPreviewView;
            }
        }
        #endregion

        #region Refresh Highlight Dropper

        //高亮之前选择到的Graph
        private void RefreshHL()
        {
            // Copies the pending point first so a mouse move during the recompute does not change
            // the sample.
            Point pt = _hlPoint;

            System.Windows.Size previewSize = GetPreviewContentSize();
            int previewWidth = (int)previewSize.Width;
            int previewHeight = (int)previewSize.Height;
            // A zero-sized preview would give empty bitmaps and native buffers, so no highlight is
            // built.
            if (previewWidth == 0 || previewHeight == 0)
            {
                return;
            }

            //Calc the Drop Image
            int width = 0, height = 0;
            // The sample comes back at the pixel size of the dropper image, which may differ from
            // the stored mask; width and height are filled in by GetShapeMask.
            byte[] temp = GetShapeMask(pt, ref width, ref height);
            if (temp == null || temp.Length != width * height)
                return;

            byte[] rs = _data;
            // A mask whose width or height differs is resized before it is passed to the union.
            if (_dataWidth != width || _dataHeight != height)
            {
                rs = new byte[width * height];
                // The native routine takes rows then columns, that is height before width, for
                // both the source and the target size.
                if (!GraphCalculate_MaskTools_Resize(_dataHeight, _dataWidth, _data, height, width, rs))
                {
                    return;
                }
            }

            //Union
            if (!GraphCalculate_MaskTools_UnionMask(rs, temp, height, width, 2, temp))
            {
                return;
            }

            //Resize to Canvas Size
            if (width != previewWidth || height != previewHeight)
            {
                byte[] results = new byte[previewWidth * previewHeight];
                if (!GraphCalculate_MaskTools_Resize(height, width, temp, previewHeight, previewWidth, results))
                {
                    return;
                }
                temp = results;
            }

            byte[] pOutData = new byte[previewWidth * previewHeight * 4];

            List<byte> param = new List<byte>();
            double imageGraphX = 0, imageGraphY = 0;
            GetSelectedGroupPosXY(ref imageGraphX, ref imageGraphY);
            // Offset in hundredths of the preview size. Example: the group moved from 0.10 to 0.15
            // of the width since the anchor was taken, giving (0.15 - 0.10) * 100 = 5.0f.
            param.AddRange(BitConverter.GetBytes((float)((imageGraphX - _imageGroupX) * 100)));
            param.AddRange(BitConverter.GetBytes((float)((imageGraphY - _imageGroupY) * 100)));
            if (!GraphCalculate_MaskTools_SurroundFeather(previewHeight, previewWidth, 4, param.ToArray(), pOutData, true, previewHeight, previewWidth, temp, null, null))
            {
                return;
            }

            // Runs on the UI thread because the bitmap and the drawing refresh belong to it; the
            // stride is 4 bytes per Bgra32 pixel.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                _highLightImg = BitmapSource.Create(previewWidth, previewHeight, 96, 96, PixelFormats.Bgra32, null, pOutData, previewWidth * 4);
                _isHighLight = true;
                base.RefreshDrawing();
            }));
        }

        private bool _RefreshHighlightImgRequire = false;
        private bool _RefreshHighlightImging = false;
        /// <summary>
        /// Runs once per rendered frame while subscribed; HighLightDrop sets a flag and subscribes,
        /// so repeated mouse moves between frames produce at most one recompute.
        /// </summary>
        public void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Guards against re-entry while a recompute is still running, for example if
            // Dispatcher.Invoke pumps another frame.
            if (_RefreshHighlightImging)
                return;
            if (_RefreshHighlightImgRequire)
            {
                // The flag is cleared before RefreshHL, so a HighLightDrop made during the
                // recompute asks for one more pass on a later frame.
                _RefreshHighlightImgRequire = false;
                _RefreshHighlightImging = true;
                RefreshHL();
                _RefreshHighlightImging = false;
            }
            else
            {
                // Removing a new delegate works because delegates compare equal by target and
                // method.
                System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            }
        }
        #endregion


        //和IOperatorProperty的属性进行同步
        public void AsynToProperty()
        {
            // Builds six keyframe edits at _position, each relative to the operator, and applies
            // them in one ModifyOperator call.
            IOperatorPropertyHelper opHelper = PublicInterface.Get<IOperatorPropertyHelper>();
            List<Braveren.PinnacleServices.OperatorInterpolationAction> modifyActions = new List<Braveren.PinnacleServices.OperatorInterpolationAction>();

            //Set Tolerance parameter
            Braveren.PinnacleServices.OperatorInterpolationAction modifyAction = new Braveren.PinnacleServices.OperatorInterpolationAction();
            modifyAction.type = Braveren.PinnacleServices.OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_ToleranceID;
            modifyAction.key = new Braveren.PinnacleServices.Keyframe(
                new Braveren.PinnacleServices.ParameterPoint(
                    new Braveren.PinnacleServices.TypedParameterValue<int>(Braveren.PinnacleServices.ParameterType.eParmType_Int32, Convert.ToInt32(_tolerance)),
                    new Braveren.PinnacleServices.MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                Braveren.PinnacleServices.InterpolationTypes.eInterp_Hold,
                Braveren.PinnacleServices.TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            //Set Path parameter
            modifyAction = new OperatorInterpolationAction();
            modifyAction.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_PathID;
            modifyAction.key = new Keyframe(new ParameterPoint(
                new TypedParameterValue<byte[]>(ParameterType.eParmType_Binary, PathToArray()),
                new MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                InterpolationTypes.eInterp_Hold,
                TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            //Set IsCompleteGraph parameter
            modifyAction = new OperatorInterpolationAction();
            modifyAction.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_CompleteID;
            modifyAction.key = new Keyframe(new ParameterPoint(
                new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsCompleteGraph)),
                new MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                InterpolationTypes.eInterp_Hold,
                TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            //Set IsDisplayEffect
            modifyAction = new OperatorInterpolationAction();
            modifyAction.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_IsDisplayEffect;
            modifyAction.key = new Keyframe(new ParameterPoint(
                new TypedParameterValue<int>(ParameterType.eParmType_Int32, Convert.ToInt32(IsDisplayEffect)),
                new MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                InterpolationTypes.eInterp_Hold,
                TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            //Set ImageGroupX
            modifyAction = new OperatorInterpolationAction();
            modifyAction.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_ImageGroupX;
            modifyAction.key = new Keyframe(new ParameterPoint(
                new TypedParameterValue<double>(ParameterType.eParmType_Double, _imageGroupX * 100),
                new MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                InterpolationTypes.eInterp_Linear,
                TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            //Set ImageGroupY
            modifyAction = new OperatorInterpolationAction();
            modifyAction.type = OperatorInterpolationActionType.AddOrModifyKeyAndAnchorables;
            modifyAction.ParameterID = Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_ImageGroupY;
            modifyAction.key = new Keyframe(new ParameterPoint(
                new TypedParameterValue<double>(ParameterType.eParmType_Double, _imageGroupY * 100),
                new MTime(_position))
                { ParameterPointTimeType = Braveren.PinnacleServices.ParameterPointTimeTypes.RelativeOperatorPosition },
                null,
                InterpolationTypes.eInterp_Linear,
                TimeInterpolation.Default);
            modifyActions.Add(modifyAction);

            // ModifyOperator returns the operator to use from now on, so _iop is replaced.
            _iop = opHelper.ModifyOperator(IOP, modifyActions.ToArray(), MTime.Zero);
        }

        #region MaskGraphBase Virtual Functions

        //Draw the Mask Dropper Highlight Image
        public override void Draw(DrawingContext drawingContext)
        {
            // Only the shift-hover highlight is drawn; the committed mask has no drawing of its
            // own here.
            DrawDropper(drawingContext);
        }

        public override void OnDrawCanvasSizeChanged(SizeChangedInfo sizeInfo)
        {
            // A canvas resize only redraws; the highlight bitmap keeps the preview size it was
            // built at.
            UpdateGraph();
        }

        public override void UpdateGraph()
        {
            base.RefreshDrawing();
        }

        protected override void GetParameterFromIOP()
        {
            // Reads back the values AsynToProperty wrote, with tolerance defaulting to 10 and the
            // group position defaulting to 0.
            _tolerance = GetValue<int>(Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_ToleranceID, 10, null);
            IsCompleteGraph = Convert.ToBoolean(GetValue<int>(Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_CompleteID, 0, null));
            IsDisplayEffect = GetValue<bool>(Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_IsDisplayEffect, true, null);
            _imageGroupX = GetValue<double>(Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_ImageGroupX, 0, null) / 100.0;
            _imageGroupY = GetValue<double>(Braveren.PinnacleServices.OperatorIDs.MaskGraphCommonID_ImageGroupY, 0, null) / 100.0;

            byte[] arr = GetValue<byte[]>(Braveren.NGStudio.JohanssonTools.EffectGuidParameterIDs.MaskParameterID_PathID, null, null);
            // Loads the stored mask from the path record, or keeps the current mask if the record
            // cannot be read.
            ArrayToPath(arr);
        }

        //Mask Dropper just ignore this ops
        public override bool Contains(Point point)
        {
            // Reports every point as inside.
            return true;
        }

        /// <summary>
        /// Has no edit handles, so the handle and hit-test members below return empty values.
        /// </summary>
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
            return new BraverenDrawHitResultStruct();
        }

        public override void Move(double deltaX, double deltaY)
        {
            //Do Nothing For Now
        }

        public override GraphBase MoveHandleTo(Point point, ref int handleNumber)
        {
            //Do Nothing For Now
            return null;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return null;
        }
        #endregion

        //鼠标高亮的时候绘制的工具
        private void DrawDropper(DrawingContext drawingContext)
        {
            MaskDrawingCanvas drawCanvas = ParentDrawingCanvas as MaskDrawingCanvas;
            // Nothing is drawn when display of the effect is off, even if a highlight is ready.
            if (drawCanvas == null || !IsDisplayEffect)
            {
                return;
            }

            if (_isHighLight)
            {
                double imageGroupX = 0, imageGroupY = 0;
                GetSelectedGroupPosXY(ref imageGroupX, ref imageGroupY);

                Size previewSize = GetPreviewContentSize();

                // Centres the preview in the canvas, then shifts by the group offset in pixels.
                // Example: canvas 1000 wide, preview 800, group X 0.1 gives (1000 - 800) / 2 - 0.1
                // * 800 = 20.
                double offsetX = (MaskCanvas.ActualWidth - previewSize.Width) / 2.0f - imageGroupX * previewSize.Width;
                double offsetY = (MaskCanvas.ActualHeight - previewSize.Height) / 2.0f - imageGroupY * previewSize.Height;

                drawingContext.DrawImage(_highLightImg, new Rect(offsetX, offsetY, previewSize.Width, previewSize.Height));
            }
        }

        #region Handle The Dropper Mask

        //独立跨进程后使用的从Resource中转化为遮罩mask的函数
        private bool ArrayToPath2(byte[] arr)
        {
            // Reads the record from PathToArray: byte 0, total length at 1, checksum at 5, height
            // at 6, width at 10, id from 14, and a closing 0xEF. A short or mismatched record
            // returns false so ArrayToPath tries the older layout.
            int structMinLen = 7;
            if (arr == null || arr.Length < structMinLen)
            {
                return false;
            }

            int offset = 1; //First Byte

            int sourceLen = BitConverter.ToInt32(arr, offset);
            if (sourceLen <= 0)
            {
                return false;
            }
            offset += 4;

            // A record that claims more bytes than the array holds is rejected before any index
            // uses that length.
            if (arr.Length < sourceLen)
            {
                //This is a risk. It will keep old data.
                return false;
            }

            if (arr[sourceLen - 1] != 0xEF)
            {
                return false;
            }

            //check
            byte checkByte = 0;
            // The checksum is the byte sum, wrapping at 256, of the bytes between the checksum and
            // the closing marker, the same range PathToArray sums.
            for (int i = 6; i < sourceLen - 1; i++)
            {
                checkByte += arr[i];
            }
            if (arr[5] != checkByte)
            {
                return false;
            }

            // Moves past the checksum byte, so height is read from offset 6.
            offset += 1;
            int actureHeight = BitConverter.ToInt32(arr, offset);
            offset += 4;
            int actureWidth = BitConverter.ToInt32(arr, offset);
            offset += 4;

            // The id takes the remaining bytes except the closing marker, 16 for the record
            // PathToArray writes: 31 - 15 = 16.
            byte[] bytes = new byte[sourceLen - 15];
            Array.Copy(arr, offset, bytes, 0, sourceLen - 15);
            Guid id = new Guid(bytes);
            // Same id and size means _data already holds this mask, so the static source is not
            // fetched or decompressed again.
            if (_dataId == id && _dataWidth == actureWidth && _dataHeight == actureHeight)
            {
                return true;
            }

            _dataId = id;

            IStaticSourceHelper helper = PublicInterface.Get<IStaticSourceHelper>();
            byte[] compressData = helper.GetStaticSource(_dataId);
            if (compressData != null)
            {
                int[] len = new int[1] { -1 };
                GraphCalculate_MaskUtils_DecompressData(compressData.Length, compressData, len, null);

                int expectLen = actureWidth * actureHeight;
                // A decoded length shorter than width * height returns false, leaving _data and
                // its size as they were.
                if (len[0] < expectLen)
                {
                    return false;
                }

                byte[] tempout = new byte[len[0]];
                GraphCalculate_MaskUtils_DecompressData(compressData.Length, compressData, len, tempout);

                if (_data.Length != expectLen)
                {
                    _data = new byte[expectLen];
                }
                // Only the first width * height bytes are kept; _data is reused when its length
                // already fits.
                Array.Copy(tempout, _data, expectLen);

                _dataWidth = actureWidth;
                _dataHeight = actureHeight;

                return true;
            }
            return true;
        }


        //兼容旧版本，支持压缩和非压缩格式
        private void ArrayToPath(byte[] arr)
        {
            // A null record leaves the current mask as it is.
            if (arr == null)
                return;

            if (ArrayToPath2(arr))
                return;

            // Older layout: int height, int width, then the compressed mask bytes with no marker
            // or id.
            if (arr.Length < 8)
                return; //This is a risk. It will keep old data.

            int offset = 0;

            int actureHeight = BitConverter.ToInt32(arr, offset);
            offset += 4;
            int actureWidth = BitConverter.ToInt32(arr, offset);
            offset += 4;

            int length = arr.Length - 8;
            byte[] source = new byte[length];
            for (int i = 0; i < length; i++)
            {
                source[i] = arr[offset + i];
            }

            //decompress code start ---------------
            int[] len = new int[1] { -1 };
            GraphCalculate_MaskUtils_DecompressData(length, source, len, null);

            int maxLen = actureWidth * actureHeight;
            // Too little decoded data leaves _data and its size as they were.
            if (len[0] < maxLen)
            {
                return;
            }

            byte[] tempout = new byte[len[0]];
            GraphCalculate_MaskUtils_DecompressData(length, source, len, tempout);
            //decompress code end -----------------

            if (_data.Length != maxLen)
            {
                _data = new byte[maxLen];
            }

            for (int i = 0; i < maxLen; i++)
            {
                _data[i] = tempout[i];
            }

            // Size is taken from the record only after decompression succeeds, so it stays in
            // step with _data.
            _dataWidth = actureWidth;
            _dataHeight = actureHeight;
            return;
        }

        //拷贝到Iop的属性中以便实时预览
        private byte[] PathToArray()
        {
            // Returns an empty array when the size is zero or _data does not match it, and
            // AsynToProperty stores that as the path value.
            int height = _dataHeight;
            int width = _dataWidth;
            int maxLen = width * height;
            if (_data == null || _data.Length != maxLen || maxLen == 0)
            {
                return new byte[0];
            }

            List<byte> results = new List<byte>();
            //proxy effect
            float ratio = 800.0f / Math.Min(_dataHeight, _dataWidth);
            if (ratio < 1)
            {
                //用于显示pip的时候加速播放,压缩图像的大小
                width = (int)(_dataWidth * ratio);
                height = (int)(_dataHeight * ratio);

                maxLen = width * height;
            }


            // Writes the same scaled size that GetStaticSource resizes to, so on reload the
            // decompressed data matches the record.
            results.AddRange(BitConverter.GetBytes(height));
            results.AddRange(BitConverter.GetBytes(width));
            results.AddRange(_dataId.ToByteArray());

            // Byte sum wrapping at 256 over height, width and id, which is the range ArrayToPath2
            // checks.
            byte checkByte = 0;
            for (int i = 0; i < results.Count; i++)
            {
                checkByte += results[i];
            }

            // Seven bytes of framing around the 24 payload bytes, giving a 31-byte record whose
            // total length is stored at offset 1.
            int totalLen = results.Count + 7;
            byte[] arr = new byte[totalLen];
            arr[0] = 0xEE;

            byte[] byt = BitConverter.GetBytes(totalLen);
            Array.Copy(byt, 0, arr, 1, 4);

            arr[5] = checkByte;

            Array.Copy(results.ToArray(), 0, arr, 6, results.Count);

            arr[totalLen - 1] = 0xEF;

            return arr;
        }
        #endregion

        /// <summary>
        /// Returns true at once if the mask is already complete; otherwise it completes and syncs
        /// the mask only when some byte of _data is not zero.
        /// </summary>
        public bool DrawEnd()
        {
            //Check Empty
            if (IsCompleteGraph)
                return true;

            if (_data == null || _data.Length == 0)
                return false;

            int i = 0;
            for (; i < _data.Length; i++)
            {
                if (_data[i] != 0)
                    break;
            }
            if (i >= _data.Length)
                return false;

            IsCompleteGraph = true;
            // Saves the completed flag to the operator so it survives a reload from the operator.
            AsynToProperty();

            return true;
        }

        public void AddPoint(Point point, bool isReset, double tolerance)
        {
            _tolerance = tolerance;

            int width = 0, height = 0;
            // A null sample, for example when no dropper image is available, leaves the mask
            // unchanged.
            byte[] temp = GetShapeMask(point, ref width, ref height);

            if (temp == null)
                return;

            // A reset replaces the mask and its size with the sample.
            if (isReset)
            {
                _dataWidth = width;
                _dataHeight = height;

                _data = temp;
            }
            else
            {
                // The stored mask is resized to the sample size first, because the native union
                // expects both masks at one size; _data then takes the sample resolution.
                if (_dataWidth != width || _dataHeight != height)
                {
                    byte[] rs = new byte[width * height];
                    if (!GraphCalculate_MaskTools_Resize(_dataHeight, _dataWidth, _data, height, width, rs))
                    {
                        return;
                    }

                    _dataWidth = width;
                    _dataHeight = height;
                    _data = rs;
                }
                // Merges the sample into _data in place, with union type 0; RemovePoint uses 1 on
                // the same path.
                if (!GraphCalculate_MaskTools_UnionMask(_data, temp, height, width, 0, _data))
                {
                    return;
                }
            }

            base.RefreshDrawing();
        }

        public void RemovePoint(Point point, double tolerance)
        {
            _tolerance = tolerance;

            // With no mask there is nothing to take from, so the call is ignored before any
            // sampling.
            if (_dataWidth == 0 || _dataHeight == 0 || _data == null || _data.Length == 0)
            {
                return;
            }

            int width = 0, height = 0;
            byte[] temp = GetShapeMask(point, ref width, ref height);

            if (temp == null)
                return;


            // As in AddPoint, the stored mask takes the sample resolution before the merge.
            if (_dataWidth != width || _dataHeight != height)
            {
                byte[] rs = new byte[width * height];
                if (!GraphCalculate_MaskTools_Resize(_dataHeight, _dataWidth, _data, height, width, rs))
                {
                    return;
                }

                _dataWidth = width;
                _dataHeight = height;
                _data = rs;
            }

            if (!GraphCalculate_MaskTools_UnionMask(_data, temp, height, width, 1, _data))
            {
                return;
            }

            base.RefreshDrawing();
        }

        public void HighLightDrop(Point point, bool isShiftDown)
        {
            //如果已经结束，写入，不是在绘制状态，不支持Dropper功能
            if (IsCompleteGraph)
                return;

            if (isShiftDown == false)
            {
                // Releasing Shift drops any queued recompute and clears the highlight, with one
                // redraw only if a highlight was showing.
                if (_isHighLight)
                {
                    _isHighLight = false;
                    _RefreshHighlightImgRequire = false;
                    base.RefreshDrawing();
                }

                return;
            }

            // Only records the request; the render handler does the costly sampling once per frame
            // however many moves come in between.
            _RefreshHighlightImgRequire = true;
            _hlPoint = point;
            // Removing before adding keeps a single subscription even when HighLightDrop is called
            // many times.
            System.Windows.Media.CompositionTarget.Rendering -= new EventHandler(CompositionTarget_Rendering);
            System.Windows.Media.CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
        }

        //返回一个ShapeMask, And you must remmeber to update the width/height
        private byte[] GetShapeMask(Point pt, ref int width, ref int height)
        {
            byte[] imageBytes;
            //取得画布像素数据
            {
                BitmapSource img = null;

                IImageSource MaskShapeObjetcDropperImageSource = null;

                // The image source is fetched on the UI thread, and the model fallback below is
                // used when no image comes back.
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        MaskShapeObjetcDropperImageSource = _MaskPreviewView.GetMaskShapeObjetcDropperImageSource();
                    }));
                if (MaskShapeObjetcDropperImageSource != null)
                {
                    img = _MaskPreviewView.GetMaskShapeObjetcDropperImage(MaskShapeObjetcDropperImageSource);
                }

                if (img == null)
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        if (_MaskPreviewView != null && _MaskPreviewView.MaskModel != null && img == null)
                            _MaskPreviewView.MaskModel.OnGetGetDropperImage(ref img);
                    }));
                }

                if (img == null)
                    return null;

                width = img.PixelWidth;
                height = img.PixelHeight;

                // Copies pixels at 4 bytes each, so the dropper image is read as a 32-bit format.
                imageBytes = new byte[width * height * 4];
                img.CopyPixels(imageBytes, width * 4, 0);
            }
            //点转化为真实画布大小
            pt = ConvertCanvasToPreviewContent(false, pt);

            System.Windows.Size previewSize = GetPreviewContentSize();
            double imageGroupX = 0, imageGroupY = 0;
            GetSelectedGroupPosXY(ref imageGroupX, ref imageGroupY);
            pt.X += imageGroupX * previewSize.Width;
            pt.Y += imageGroupY * previewSize.Height;

            pt.X /= previewSize.Width;
            pt.Y /= previewSize.Height;

            List<float> rect = new List<float>();
            //判断是否启用，视频预览且选择遮罩物体是否可用（手绘生效）
            if (_MaskPreviewView != null && _MaskPreviewView.MaskModel.IsMaskObjectSetContent && _MaskPreviewView.MaskModel.IsObjectPreviewEnable)
                rect = MaskCanvas.GetObjectRect();
            else
                rect = MaskCanvas.GetCanvasRect();

            //Get Result;
            byte[] result = new byte[width * height];
            // Output is one byte per pixel at the dropper image size, which is the size the
            // callers take from width and height.
            if (!GraphCalculate_MaskTools_GetDropper(height, width, imageBytes, 24, pt.X, pt.Y, Convert.ToInt32(_tolerance), result, rect.ToArray()))
            {
                return null;
            }

            return result;
        }

        //这个函数供外部进行Dropper模式的保存
        public BitmapSource GetDropperImage(bool isFilled = true)
        {
            // Returns null when there is no mask, when display of the effect is off, or when the
            // preview has no size.
            if (_dataWidth == 0 || _dataHeight == 0 || _data == null || _data.Length == 0 || !IsDisplayEffect)
            {
                return null;
            }
            System.Windows.Size previewSize = GetPreviewContentSize();

            int width = (int)previewSize.Width;
            int height = (int)previewSize.Height;

            if (width == 0 || height == 0)
            {
                return null;
            }

            byte[] temp = _data;
            // Resized to the preview size so the feathered image covers the preview when its
            // width or height differs.
            if (_dataWidth != width || _dataHeight != height)
            {
                byte[] rs = new byte[width * height];
                if (!GraphCalculate_MaskTools_Resize(_dataHeight, _dataWidth, _data, height, width, rs))
                {
                    return null;
                }
                temp = rs;
            }

            List<byte> param = new List<byte>();
            double imageGraphX = 0, imageGraphY = 0;
            GetSelectedGroupPosXY(ref imageGraphX, ref imageGraphY);
            // Same offset from the anchor as in RefreshHL, so the image lines up with the current
            // group position.
            param.AddRange(BitConverter.GetBytes((float)((imageGraphX - _imageGroupX) * 100)));
            param.AddRange(BitConverter.GetBytes((float)((imageGraphY - _imageGroupY) * 100)));
            byte[] pOutData = new byte[width * height * 4];

            // Unlike RefreshHL, the stored mask is not merged with a sample, and isFilled is
            // passed through from the caller.
            if (!GraphCalculate_MaskTools_SurroundFeather(height, width, 4, param.ToArray(), pOutData, isFilled, height, width, temp, null, null))
            {
                return null;
            }

            BitmapSource img = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pOutData, width * 4);

            return img;
        }

        public void InvertDropperMask()
        {
            // Uses the same object or canvas rectangle rule as GetShapeMask, then inverts _data in
            // place without a redraw or a sync.
            List<float> rect = new List<float>();
            //判断是否启用，视频预览且选择遮罩物体是否可用（手绘生效）
            if (_MaskPreviewView != null && _MaskPreviewView.MaskModel.IsMaskObjectSetContent && _MaskPreviewView.MaskModel.IsObjectPreviewEnable)
                rect = MaskCanvas.GetObjectRect();
            else
                rect = MaskCanvas.GetCanvasRect();

            GraphCalculate_MaskTools_InvertMask(_dataHeight, _dataWidth, _data, rect.ToArray());
        }

        #region Eraser
        public void AddEraserPoint(Point point, bool isNew)
        {
            // A new stroke starts its own point list; a continuing point is dropped if no stroke
            // has been started.
            if (isNew)
            {
                List<Point> tempPoint = new List<Point>();
                tempPoint.Add(point);
                _actualPointList.Add(tempPoint);
            }
            else
            {
                if (_actualPointList.Count > 0)
                    _actualPointList[_actualPointList.Count - 1].Add(point);
            }

            DrawEraser();
        }

        public void RefreshGraph()
        {
            // Clears the strokes and radii but leaves the mask as it is.
            _actualPointList.Clear();
            _eraserAxisXList.Clear();
            _eraserAxisYList.Clear();
        }

        //刷新橡皮
        public void DrawEraser()
        {
            MaskDrawingCanvas drawCanvas = ParentDrawingCanvas as MaskDrawingCanvas;
            if (drawCanvas == null)
                return;

            // Each call rebuilds the eraser image from every stroke and applies it to _data in
            // place; no redraw is requested here.
            if (_actualPointList.Count == 0)
                return;

            BitmapSource image = GetEraserImage();
            if (image == null)
                return;
            int width = image.PixelWidth;
            int height = image.PixelHeight;
            byte[] erasedMask = new byte[width * height];
            // Copies with a stride of width because the eraser image is Gray8, one byte per pixel.
            image.CopyPixels(erasedMask, width, 0);

            byte[] dataArray = new byte[_dataWidth * _dataHeight];

            if (width != _dataWidth || height != _dataHeight)
            {
                // Resizes the eraser mask to the stored mask size so the union can work at one
                // size.
                GraphCalculate_MaskTools_Resize(height, width, erasedMask, _dataHeight, _dataWidth, dataArray);
            }
            else
                dataArray = erasedMask;

            // Union type 1 is the same operation RemovePoint uses.
            GraphCalculate_MaskTools_UnionMask(_data, dataArray, _dataHeight, _dataWidth, 1, _data);
        }

        public void GetStaticSource(ref Guid id, ref byte[] data)
        {
            int height = _dataHeight;
            int width = _dataWidth;
            int maxLen = width * height;
            // Leaves id and data unchanged when there is no valid mask, so callers should set them
            // first.
            if (_data == null || _data.Length != maxLen || maxLen == 0)
            {
                return;
            }

            //proxy effect
            float ratio = 800.0f / Math.Min(_dataHeight, _dataWidth);
            if (ratio < 1)
            {
                //用于显示pip的时候加速播放,压缩图像的大小
                width = (int)(_dataWidth * ratio);
                height = (int)(_dataHeight * ratio);

                maxLen = width * height;
            }

            byte[] temp = new byte[width * height];
            // Resizes even when the ratio is at least 1, in which case the target size equals the
            // source size.
            GraphCalculate_MaskTools_Resize(_dataHeight, _dataWidth, _data, height, width, temp);

            //compress code start -------------------
            int[] nLen = new int[1] { -1 };
            GraphCalculate_MaskUtils_CompressData(maxLen, temp, nLen, null);

            byte[] compressData = new byte[nLen[0]];
            GraphCalculate_MaskUtils_CompressData(maxLen, temp, nLen, compressData);
            //compress code end ---------------------

            //Save Static
            id = _dataId;
            data = compressData;
        }

        public void SetGuid(Guid id)
        {
            // Syncs at once so the path record in the operator carries the new id.
            _dataId = id;
            AsynToProperty();
        }

        private void GetPathPoint()
        {
            _pathPointList.Clear();

            // Applies the same mapping as GetShapeMask to each stroke point: preview content, plus
            // the group offset, then percent of the preview size.
            for (int i = 0; i < _actualPointList.Count; i++)
            {
                List<Point> tempPointList = new List<Point>();
                for (int j = 0; j < _actualPointList[i].Count; j++)
                {
                    System.Windows.Size previewSize = GetPreviewContentSize();
                    Point temp = ConvertCanvasToPreviewContent(false, _actualPointList[i][j]);

                    //selected Image Group Position
                    double imageGroupX = 0, imageGroupY = 0;
                    GetSelectedGroupPosXY(ref imageGroupX, ref imageGroupY);
                    temp.X += imageGroupX * previewSize.Width;
                    temp.Y += imageGroupY * previewSize.Height;

                    Point graphPoint = GraphicsHelper.ConvertToPercentPoint(temp, 0.0, 0.0, 1.0, 1.0, previewSize.Width, previewSize.Height);
                    tempPointList.Add(graphPoint);
                }
                _pathPointList.Add(tempPointList);
            }
        }

        /// <summary>
        /// Inverse of GetPathPoint: percent points back to canvas points, returning early when
        /// there are no path points.
        /// </summary>
        private void GetActualPoint()
        {
            if (_pathPointList.Count == 0)
            {
                return;
            }

            _actualPointList.Clear();
            for (int i = 0; i < _pathPointList.Count; i++)
            {
                List<Point> tempPointList = new List<Point>();
                for (int j = 0; j < _pathPointList[i].Count; j++)
                {
                    System.Windows.Size previewSize = GetPreviewContentSize();

                    double imageGroupX = 0, imageGroupY = 0;
                    GetSelectedGroupPosXY(ref imageGroupX, ref imageGroupY);

                    Point temp = GraphicsHelper.ConvertToAxisPoint(_pathPointList[i][j], 0.0, 0.0, 1.0, 1.0, previewSize.Width, previewSize.Height);
                    temp.X -= imageGroupX * previewSize.Width;
                    temp.Y -= imageGroupY * previewSize.Height;
                    //picture zoom
                    temp = ConvertCanvasToPreviewContent(true, temp);
                    tempPointList.Add(temp);
                }
                _actualPointList.Add(tempPointList);
            }
        }

        /// <summary>
        /// Keeps the radii in step with the preview size so GetEraserImage can pack them as
        /// fractions.
        /// </summary>
        private void CalcEraserRadiusPercentList()
        {
            Size previewSize = GetPreviewContentSize();
            double width = previewSize.Width;
            double height = previewSize.Height;

            _eraserAxisXPercentList.Clear();
            _eraserAxisYPercentList.Clear();
            for (int i = 0; i < _eraserAxisXList.Count; i++)
            {
                _eraserAxisXPercentList.Add(_eraserAxisXList[i] / width);
                _eraserAxisYPercentList.Add(_eraserAxisYList[i] / height);
            }
        }

        /// <summary>
        /// Inverse of CalcEraserRadiusPercentList, rebuilding pixel radii for the current preview
        /// size.
        /// </summary>
        private void CalcEraserRadiusActualList()
        {
            Size previewSize = GetPreviewContentSize();
            double width = previewSize.Width;
            double height = previewSize.Height;

            _eraserAxisXList.Clear();
            _eraserAxisYList.Clear();
            for (int i = 0; i < _eraserAxisXPercentList.Count; i++)
            {
                _eraserAxisXList.Add(_eraserAxisXPercentList[i] * width);
                _eraserAxisYList.Add(_eraserAxisYPercentList[i] * height);
            }
        }

        public BitmapSource GetEraserImage()
        {
            System.Windows.Size previewSize = GetPreviewContentSize();

            int width = (int)previewSize.Width;
            int height = (int)previewSize.Height;

            if (width == 0 || height == 0)
            {
                return null;
            }

            List<byte> param = new List<byte>();
            // Recomputes the percent points and radii from the current strokes before packing, so
            // the image follows the current preview size.
            GetPathPoint();
            CalcEraserRadiusPercentList();

            double imageGraphX = 0, imageGraphY = 0;
            GetSelectedGroupPosXY(ref imageGraphX, ref imageGraphY);

            param.AddRange(BitConverter.GetBytes((float)0));
            param.AddRange(BitConverter.GetBytes((float)0));
            param.AddRange(BitConverter.GetBytes((float)100));
            param.AddRange(BitConverter.GetBytes((float)100));
            param.AddRange(BitConverter.GetBytes(0));
            param.AddRange(BitConverter.GetBytes(0));
            param.AddRange(BitConverter.GetBytes(width));
            param.AddRange(BitConverter.GetBytes(height));
            param.AddRange(BitConverter.GetBytes((float)0));
            param.AddRange(BitConverter.GetBytes((float)0));
            // The offset here is anchor minus current group position, the opposite sign to
            // RefreshHL and GetDropperImage.
            param.AddRange(BitConverter.GetBytes((float)((_imageGroupX - imageGraphX) * 100)));
            param.AddRange(BitConverter.GetBytes((float)((_imageGroupY - imageGraphY) * 100)));
            param.AddRange(BitConverter.GetBytes(0));
            // Stroke count, then for each stroke its two radius fractions, its point count and its
            // point pairs as floats.
            param.AddRange(BitConverter.GetBytes(_pathPointList.Count));

            for (int i = 0; i < _pathPointList.Count; i++)
            {
                param.AddRange(BitConverter.GetBytes((float)_eraserAxisXPercentList[i]));
                param.AddRange(BitConverter.GetBytes((float)_eraserAxisYPercentList[i]));
                param.AddRange(BitConverter.GetBytes(_pathPointList[i].Count));

                for (int j = 0; j < _pathPointList[i].Count; j++)
                {
                    param.AddRange(BitConverter.GetBytes((float)_pathPointList[i][j].X));
                    param.AddRange(BitConverter.GetBytes((float)_pathPointList[i][j].Y));
                }
            }

            byte[] pOutData = new byte[width * height * 4];
            // The BGRA output of the native call is reduced to its alpha channel below, giving a
            // one-byte-per-pixel eraser mask at the preview size.
            GraphCalculate_MaskTools_SurroundFeather(height, width, 2, param.ToArray(), pOutData, true, 0, 0, null, null, null);

            byte[] temp = new byte[width * height];
            GraphCalculate_MaskTools_GetAlphaChannels(height, width, pOutData, temp);
            BitmapSource img = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray8, null, temp, width);

            return img;
        }

        /// <summary>
        /// True only if every byte of the mask is zero, and also true when the stored width or
        /// height is zero.
        /// </summary>
        public bool IsErasedWholeImage()
        {
            for (int y = 0; y < _dataHeight; y++)
            {
                int line = y * _dataWidth;
                for (int x = 0; x < _dataWidth; x++)
                {
                    if (_data[line + x] > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

    }
}
