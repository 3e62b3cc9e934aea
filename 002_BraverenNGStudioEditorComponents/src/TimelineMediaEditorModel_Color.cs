/*
 * Keeps the clip editor's color-correction state and its video scope display. RebuildColor maps
 * CurEditColor to an operator id, finds the matching effect in _effects.Colors, and keeps _fxColor
 * holding at most one TimelineFxItem for it, resetting to ColorType.None when nothing matches.
 * RebuildEffectEditor_Color then hands that effect to EffectEditor. For scopes,
 * CompositionTarget_Rendering pulls the current media sample from the native preview at most once
 * per render pass and copies its pixels into pImageData. CalcCurrentVideoScope turns those pixels
 * into a waveform, vector, histogram or parade bitmap stored in oldBmpResult and exposed through
 * VideoScopeImage. RenderScopeImage feeds the same path while grading preview is shown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.ClipFunctions;
using Braveren.PinnacleServices.Commands.CommandHelpers;
using Braveren.PinnacleServices.Commands.Format;
using Braveren.PinnacleServices.Commands.Frame;
using Braveren.PinnacleServices.Commands.Markers;
using Braveren.PinnacleServices.Commands.Sequence;
using Braveren.PinnacleServices.Commands.Utility;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.PluginManager;
using Braveren.NGStudio.EditorComponents.UserControls.Behaviors;
using Braveren.NGStudio.EditorComponents.JohanssonTools.ControlTools;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Keeps _fxColor in step with the effect collection. When the list already holds exactly
        /// the matching effect, that item is updated in place so bound UI keeps the same object;
        /// otherwise the list is replaced with a fresh item. Every path that finds no match ends
        /// with _fxColor empty and CurEditColor None.
        /// </summary>
        private void RebuildColor()
        {
            // Only a None state is re-derived here. A type that is already set is kept even if its
            // effect is gone, and the search below then clears it.
            if (CurEditColor == ColorType.None)
            {
                // Both _curEditID and _effects must be non-null. GetIndex_Colors gives a negative
                // index when enhanceID is not among the video color effects, which leaves the
                // state at None.
                if (_curEditID != null && _effects != null &&
                    _effects.GetIndex_Colors(SourceCategories.Video, enhanceID) >= 0)
                {
                    CurEditColor = ColorType.Basic_Video;
                }
                else
                {
                    _fxColor.Clear();
                    CurEditColor = ColorType.None;
                    return;
                }
            }

            OperatorId curColorId = GetCurColorID();
            // GetCurColorColloction returns null for None, so this check also covers the case
            // where no color type is chosen.
            IEffectCollection Colors = GetCurColorColloction();
            if (Colors == null || Colors.Count == 0)
            {
                _fxColor.Clear();
                CurEditColor = ColorType.None;
                return;
            }
            for (int i = 0; i < Colors.Count; ++i)
            {
                IEffect fx = Colors[i];
                // Each effect's property is read with that effect's own Categories, and its ID is
                // compared with the id chosen for the current color type. The first match wins and
                // ends the method.
                IOperatorProperty theProp = ((IAccessProperty)fx).GetProperty(fx.Categories);
                if (theProp.ID == curColorId)
                {
                    // The effect manager is asked whether an editor description exists for this
                    // operator; the answer is passed to the item as hasEditor.
                    IEffectManager effectManager = (IEffectManager)PublicInterface.Get< IEffectManager>();
                    bool hasEditor = effectManager.GetEditorDescription(theProp.ID) != null;
                    bool isOn = Colors.IsActive(i);
                    // Any effect with the Video flag set counts as video, even if other flags are
                    // present; everything else is passed on as audio.
                    SourceCategories categories = (fx.Categories & SourceCategories.Video) != 0
                                                      ? SourceCategories.Video
                                                      : SourceCategories.Audio;
                    string name = GetCorrectionEffectName(theProp);
                    EffectUsage fxUsage = EffectUsage.All;
                    // Update receives the same arguments the constructor would. The explicit
                    // IsActive notification pushes the on/off state read from Colors.IsActive to
                    // the UI.
                    if (_fxColor.Count == 1 && _fxColor[0].EffectId == curColorId)
                    {
                        _fxColor[0].Update(_fxColor, _source, _seq, _track, _source.As<IBaseClip>(),
                            fx.ObjectId, CommandSequence, theProp.ID,
                            fxUsage, categories, name, isOn, hasEditor, false, false, null, true);
                        _fxColor[0].NotifyPropertyChanged("IsActive");
                    }
                    else
                    {
                        _fxColor.Clear();
                        TimelineFxItem tmpFxItem = new TimelineFxItem(_fxColor, _source, _seq, _track, _source.As<IBaseClip>(),
                            fx.ObjectId, CommandSequence, theProp.ID,
                            fxUsage, categories, name, isOn, hasEditor, false, false, null, true);
                        // A new item inherits the model's current keyframe expand settings, so the
                        // panel keeps its expanded state across a rebuild.
                        tmpFxItem.IsKeyframeExpand = IsKeyframeExpand;
                        tmpFxItem.IsExpandEnable = IsExpandEnable;
                        _fxColor.Add(tmpFxItem);
                    }
                    return;
                }
            }
            // Reached when no effect in the collection carries the operator id for the current
            // type.
            _fxColor.Clear();
            CurEditColor = ColorType.None;
        }

        /// <summary>
        /// Maps the color type to the operator id that RebuildColor searches for. None and any
        /// unlisted value give a new default OperatorId.
        /// </summary>
        private OperatorId GetCurColorID()
        {
            switch (CurEditColor)
            {
                case ColorType.Basic_Video:
                    return enhanceID;
                case ColorType.ToneCurve_Video:
                    return ToneCurveID;
                case ColorType.HSLTuning:
                    return HSLTuningID;
                case ColorType.ColorWheel:
                    return ColorWheelID;
                case ColorType.None:
                default:
                    return new OperatorId();
            }
        }

        /// <summary>
        /// All four editable color types share the single _effects.Colors collection and differ
        /// only in operator id; None gives null.
        /// </summary>
        private IEffectCollection GetCurColorColloction()
        {
            switch (CurEditColor)
            {
                case ColorType.Basic_Video:
                case ColorType.ToneCurve_Video:
                case ColorType.HSLTuning:
                case ColorType.ColorWheel:
                    return _effects.Colors;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns _effects.Colors whatever CurEditColor is, unlike GetCurColorColloction.
        /// </summary>
        public IEffectCollection Get_effects_Colors()
        {
            return _effects.Colors;
        }

        protected void RebuildEffectEditor_Color()
        {
            // With no color type chosen and no undo/redo in progress, this queues
            // ExecuteColor("Basic_Video") at Normal priority on the main window dispatcher and
            // returns at once, so the switch runs after the current call finishes. During
            // undo/redo the None state is left as it is.
            if (CurEditColor == ColorType.None && !_isUndoRedo)
            {
                Application.Current.MainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ExecuteColor("Basic_Video")));
                return;
            }

            // Without an editor, only the RebuildColor notification is raised and the stack is not
            // refreshed.
            if (EffectEditor == null)
            {
                OnPropertyChanged("RebuildColor");
                return;
            }
            bool isEditAladdin = false;
            bool isFixNameWhileSearchingFx = true;
            IEffectCollection Colors = GetCurColorColloction();

            // An out-of-range SelectedColorsIdx, including -1 or an empty FxColor, clears the
            // editor by passing a null effect.
            if (SelectedColorsIdx >= FxColor.Count || SelectedColorsIdx < 0)
            {
                EditEffect(null, EffectEditor, isEditAladdin, isFixNameWhileSearchingFx);
                OnPropertyChanged("RebuildColor");
            }
            else
            {
                int fxIdx = -1;
                switch (CurEditColor)
                {
                    case ColorType.Basic_Video:
                    case ColorType.ToneCurve_Video:
                    case ColorType.HSLTuning:
                    case ColorType.ColorWheel:
                        // The index is looked up by the selected item's EffectId under
                        // _effectCategories and then used to index Colors; both refer to
                        // _effects.Colors.
                        fxIdx = _effects.GetIndex_Colors(_effectCategories, FxColor[SelectedColorsIdx].EffectId);
                        break;
                    case ColorType.None:
                    default:
                        break;
                }
                // If the effect has vanished from the collection, the method returns before
                // RefreshFxStack.
                if (fxIdx < 0)
                {
                    return;
                }
                EditEffect(Colors[fxIdx], EffectEditor, isEditAladdin, isFixNameWhileSearchingFx);
                OnPropertyChanged("RebuildColor");
            }
            // Runs after either branch that reached EditEffect.
            RefreshFxStack(FxColor, EffectEditor);
        }

        /// <summary>
        /// Looks up a color effect by operator id within _effectCategories and returns its property
        /// with Duration set to this clip's Duration. Returns null when the id is absent.
        /// </summary>
        public IOperatorProperty GetColorProperty(OperatorId ID)
        {
            IEffectCollection Colors = GetCurColorColloction();
            int fxIndex = _effects.GetIndex_Colors(_effectCategories, ID);
            if (fxIndex < 0)
            {
                return null;
            }

            IOperatorProperty prop = ((IAccessProperty)(Colors[fxIndex])).GetProperty(Colors[fxIndex].Categories);
            prop.Duration = Duration;
            return prop;
        }

        /// <summary>
        /// Works like GetColorProperty but for FxColor[0], the single current item that
        /// RebuildColor maintains. Returns null when FxColor is empty, the type is None, or the
        /// effect is not in the collection.
        /// </summary>
        public IOperatorProperty GetCurColorProperty()
        {
            if (FxColor.Count == 0)
            {
                return null;
            }
            IEffectCollection Colors = GetCurColorColloction();
            int fxIndex = -1;
            switch (CurEditColor)
            {
                case ColorType.Basic_Video:
                case ColorType.ToneCurve_Video:
                case ColorType.HSLTuning:
                case ColorType.ColorWheel:
                    fxIndex = _effects.GetIndex_Colors(_effectCategories, FxColor[0].EffectId);
                    break;
                case ColorType.None:
                default:
                    break;
            }
            if (fxIndex < 0)
            {
                return null;
            }

            IOperatorProperty prop = ((IAccessProperty)(Colors[fxIndex])).GetProperty(Colors[fxIndex].Categories);
            prop.Duration = Duration;
            return prop;
        }

        /// <summary>
        /// Restores the color type remembered for the edited clip id in _clipEditColorDictionary. A
        /// null or unknown id starts at None, which RebuildColor may then turn into Basic_Video.
        /// </summary>
        private void InitColor()
        {
            if (_curEditID != null && _clipEditColorDictionary.ContainsKey(_curEditID))
            {
                CurEditColor = _clipEditColorDictionary[_curEditID];
            }
            else
            {
                CurEditColor = ColorType.None;
            }
        }

        #region Video Scope
        #region Member

        /// <summary>
        /// Copies every pixel into a tightly packed array, with stride equal to width times bytes
        /// per pixel. For example, 1920 px at 32 bpp gives 7680 bytes per row, and 1080 rows give
        /// 8,294,400 bytes.
        /// </summary>
        private static byte[] ConvertBitmapSourceToByteArray(BitmapSource bitmapSource)
        {
            int stride = bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel / 8;
            byte[] bits = new byte[bitmapSource.PixelHeight * stride];
            bitmapSource.CopyPixels(bits, stride, 0);
            return bits;
        }

        /// <summary>
        /// Requests a frame at the model's track, clip and position from the sequence's image
        /// source. Only a request already in Loaded state on return yields a bitmap; any other
        /// state returns null without waiting.
        /// </summary>
        private BitmapSource GetClipImage()
        {
            ISequence Seq = SequenceHelper.GetSequence(Document);
            IImageSource ImageSource = Seq.As<IImageSource>();
            if (ImageSource == null)
                return null;

            ImageParameters ip = new ImageParameters();
            ip.TrackIndex = TrackIndex;
            ip.Position = Position;
            ip.ClipIndex = ClipIndex;

            DelayLoadedMrThumbnail holder = new DelayLoadedMrThumbnail();
            ICacheRequest request = ImageSource.GetImage(holder, ip, ThumbnailRequestOptions.None, null);

            if (request.State == CacheRequestState.Loaded)
            {
                return holder.BitmapSource;
            }

            return null;
        }
        #endregion

        //OpenMedia窗口句柄
        public IntPtr hWnd { get; set; }

        /// <summary>
        /// Per-frame rendering handler. It does nothing while the scope is hidden or while grading
        /// preview feeds the scope instead. A sample whose display tick count is unchanged is
        /// skipped unless ForceUpdateOneFrame is set, and that flag is cleared after one use.
        /// Pixels are copied into pImageData at 4 bytes per pixel, the buffer is released, and then
        /// the scope is computed.
        /// </summary>
        public void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // The handle is read once, so the whole pass uses a single value.
            IntPtr _hWnd = hWnd;

            if (!IsShowVideoScope || IsShowColorGradingPreview)
            {
                return;
            }

            //每帧只绘制一次
            TimeSpan rendertime = (e != null) ? ((RenderingEventArgs)e).RenderingTime : new TimeSpan(0);

            // WPF can raise Rendering more than once with the same RenderingTime, so a repeat is
            // skipped. A null e maps to zero, so repeated calls with null are skipped after the
            // first.
            if (this.mLastWPFRender == rendertime)
                return;

            ulong bufferPtr;
            int bufferWidth = 0, bufferHeight = 0;

            uint resultCode;
            // A zero result code means no sample was obtained, so there is nothing to release.
            resultCode = InlayOAPI_GetCurrentMediaSample(_hWnd, out bufferPtr);
            if (resultCode == 0)
                return;

            uint displayTickCount = InlayOAPI_IInlayBuffer_GetDisplayTickCount(bufferPtr);
            // Every early return after a sample has been obtained releases bufferPtr first.
            if (this.mLastSampleDisplayTime == displayTickCount)
            {
                if (this.ForceUpdateOneFrame == false)
                {
                    InlayOAPI_IInlayBuffer_Release(bufferPtr);
                    return;
                }
                else
                {
                    this.ForceUpdateOneFrame = false;
                }
            }

            // Mode1 buffers hold a GPU display surface that must be copied into CPU memory. Mode2
            // buffers are read directly with a row stride of width times 4. Any other type leaves
            // width and height at 0.
            BufferType bufferType = (BufferType)(InlayOAPI_IInlayBuffer_GetType(bufferPtr));

            if (bufferType == BufferType.BufferTypeMode1)
            {
                IntPtr GPUSurface = InlayOAPI_IInlayBuffer_GetD3DDisplaySurface(bufferPtr);
                if (GPUSurface == IntPtr.Zero)
                {
                    InlayOAPI_IInlayBuffer_Release(bufferPtr);
                    return;
                }

                //Get snapshot width and height
                GetSurfaceDesc(GPUSurface, ref bufferWidth, ref bufferHeight);
                //Init buffer and copy surface's pixels to buffer
                if (pImageData.GetLength(0) != bufferWidth * bufferHeight * 4)
                {
                    // The array is reallocated only when the byte count changes; for example,
                    // 1280x720 needs 3,686,400 bytes. Reusing it across frames avoids a new
                    // allocation while the size stays the same.
                    Array.Resize(ref pImageData, bufferWidth * bufferHeight * 4);
                }

                // The native copy receives a reference to the first element of the buffer sized
                // above.
                GpuSurfaceToCpuBuffer(GPUSurface, ref pImageData[0]);
            }
            else if (bufferType == BufferType.BufferTypeMode2)
            {
                bufferWidth = (int)(InlayOAPI_IInlayBuffer_GetWidth(bufferPtr));
                bufferHeight = (int)(InlayOAPI_IInlayBuffer_GetHeight(bufferPtr));

                //Init buffer and copy surface's pixels to buffer
                if (pImageData.GetLength(0) != bufferWidth * bufferHeight * 4)
                {
                    Array.Resize(ref pImageData, bufferWidth * bufferHeight * 4);
                }

                InlayOAPI_IInlayBuffer_ReadBuffer(bufferPtr,
                    ref pImageData[0],
                    bufferWidth,
                    bufferHeight,
                    bufferWidth * 4);
            }

            // The sample is released before scope work, so it is not held during the conversion.
            InlayOAPI_IInlayBuffer_Release(bufferPtr);

            if (pImageData != null)
            {
                CalcCurrentVideoScope(ref pImageData, bufferWidth, bufferHeight);
            }

            // Both markers are updated only after a full pass, so an early return leaves them
            // unchanged and the next call tries again.
            mLastWPFRender = rendertime;
            mLastSampleDisplayTime = displayTickCount;
        }
        #endregion
        
        /// <summary>
        /// Entry point for frames supplied by the grading preview. It runs only when both the scope
        /// and the preview are shown, the reverse of CompositionTarget_Rendering's condition, so
        /// one source at a time feeds the scope.
        /// </summary>
        public void RenderScopeImage(byte[] data, int width, int height)
        {
            if (!IsShowColorGradingPreview || !IsShowVideoScope)
            {
                return;
            }
            if (data != null)
            {
                CalcCurrentVideoScope(ref data, width, height);
            }
        }
        /// <summary>
        /// Converts a 4-bytes-per-pixel frame into the selected scope image. The first true flag
        /// among waveform, vector, histogram and parade wins; with none set, oldBmpResult is
        /// cleared without a notification. Output sizes in Bgr32 are: waveform nWidth x 256, vector
        /// 512x512, histogram 256 x 3*nHeight, parade 3*nWidth x 256.
        /// </summary>
        public void CalcCurrentVideoScope(ref byte[] pImageData, int nWidth, int nHeight)
        {
            if (IsWaveFormType)
            {
                int wwidth = 256;
                int len = nWidth * wwidth * 4;
                byte[] waveData = new byte[len];
                int[] result = new int[1];
                // The result buffer is nWidth columns by 256 rows at 4 bytes each; a width of 1920
                // gives 1,966,080 bytes.
                int hr = GraphCalculate_RGBWaveform_Transform(pImageData, nHeight, nWidth, 24, 10, ref waveData[0], len, result);

                // A return value of 1 keeps the previous image and sends no notification; any
                // other value publishes the new waveform.
                if (hr != 1)
                {
                    int pWidth = nWidth;
                    int stride = pWidth * 4;
                    //Scaled result -> BitmapSource 
                    BitmapSource waveBit = System.Windows.Media.Imaging.BitmapSource.Create(
                        pWidth, wwidth,
                        96, 96, PixelFormats.Bgr32,
                        null, waveData, stride);

                    //add to calc
                    oldBmpResult = waveBit;
                    this.OnPropertyChanged("VideoScopeImage");
                    return;
                }

            }
            else if (IsVectorColorType)
            {
                int pWidth = 512;
                int pHeigth = 512;

                int len = pHeigth * pWidth * 4;
                byte[] gpuResult = new byte[len];

                // While an area is selected during grading preview, pixels outside the mask are
                // blacked out in pImageData itself before the vector scope is computed.
                // TempVectorColorBrushMask is used while drawing, VectorColorBrushMask otherwise.
                if (HasArea && IsShowColorGradingPreview)
                {
                    if (IsDrawing)
                    {
                        if (TempVectorColorBrushMask != null && TempVectorColorBrushMask.Length != 0)
                        {
                            ImageDoSpecialMask(ref pImageData, nWidth, nHeight, TempVectorColorBrushMask);
                        }
                    }
                    else
                    {
                        byte[] mask = VectorColorBrushMask;
                        if (mask != null && mask.Length != 0)
                        {
                            ImageDoSpecialMask(ref pImageData, nWidth, nHeight, mask);
                        }
                    }
                }

                // The return value is not checked here; the vector image is published in every
                // case.
                int hr = GraphCalculate_VectorColor_Transform(pImageData, nHeight, nWidth, 24, 10, ref gpuResult[0]);

                int stride = pHeigth * 4;

                BitmapSource vBit = System.Windows.Media.Imaging.BitmapSource.Create(
                        pHeigth, pWidth,
                        96, 96, PixelFormats.Bgr32,
                        null, gpuResult, stride);
                //add to calc
                oldBmpResult = vBit;
                this.OnPropertyChanged("VideoScopeImage");
                return;

            }
            else if (IsHistogramType)
            {
                // The histogram image is 256 wide and three times the frame height tall; 1080 rows
                // give 3240 rows and 3,317,760 bytes.
                int height = nHeight * 3;
                int hWidth = 256; 
                int len = hWidth * height * 4;

                byte[] gpuResult = new byte[len];
                GraphCalculate_Histogram_Transform(pImageData, nHeight, nWidth, 24, 10, ref gpuResult[0]);

                int stride = hWidth * 4;

                BitmapSource hBit = System.Windows.Media.Imaging.BitmapSource.Create(
                        hWidth, height,
                        96, 96, PixelFormats.Bgr32,
                        null, gpuResult, stride);
                //add to calc
                oldBmpResult = hBit;
                this.OnPropertyChanged("VideoScopeImage");                
            }
            else if (IsRGBParadeType)
            {
                // The parade places three channels side by side, 3*nWidth columns by 256 rows; a
                // width of 1920 gives 5760 x 256 and 5,898,240 bytes.
                int len = nWidth * 3 * 256 * 4;
                int height = 256;
                byte[] gpuResult = new byte[len];
                GraphCalculate_RGBParade_Transform(pImageData, nHeight, nWidth, 24, 10, ref gpuResult[0]);

                int stride = nWidth * 3 * 4;

                BitmapSource hBit = System.Windows.Media.Imaging.BitmapSource.Create(
                        nWidth * 3, height,
                        96, 96, PixelFormats.Bgr32,
                        null, gpuResult, stride);
                //add to calc
                oldBmpResult = hBit;
                this.OnPropertyChanged("VideoScopeImage");
            }
            else
            {
                oldBmpResult = null;
            }
        }

        /// <summary>
        /// Zeroes all four bytes of each pixel whose mask byte is not exactly 1. The mask holds one
        /// byte per pixel, so it needs at least nWidth*nHeight entries.
        /// </summary>
        private void ImageDoSpecialMask(ref byte[] pImageData, int nWidth, int nHeight, byte[] pMask)
        {
            int len = nHeight * nWidth * 4;
            for (int i = 0; i < len; i += 4)
            {
                if (pMask[i / 4] != 1)
                {
                    pImageData[i] = 0;
                    pImageData[i + 1] = 0;
                    pImageData[i + 2] = 0;
                    pImageData[i + 3] = 0;

                }
            }

        }

        /// <summary>
        /// Returns the last computed scope bitmap only while the scope is shown; oldBmpResult
        /// itself is kept while the scope is hidden.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        public BitmapSource VideoScopeImage
        {
            get
            {
                if (IsShowVideoScope)
                {
                    return oldBmpResult;
                }
                else
                {
                    return null;
                }
            }
        }
        #region Preview
        public bool NotChangeColor
        {
            get { return _notChangeColor; }
            set
            {
                if (_notChangeColor != value)
                {
                    _notChangeColor = value;
                    this.OnPropertyChanged("NotChangeColor");
                }
            }
        }
        /// <summary>
        /// Switches grading preview on when a document change touches the current color effect's
        /// object, unless NotChangeColor suppresses it or no color effect is current. Only
        /// FxColor[0] is compared.
        /// </summary>
        private void CheckChangeColor(DocumentChangedEventArgs e)
        {
            if (FxColor.Count == 0 || _notChangeColor)
                return;
            foreach (var item in e.ChangedInfos)
            {
                if (item.ObjectId == FxColor[0].ObjectID)
                {
                    IsShowColorGradingPreview = true;
                    return;
                }
            }
        }


        #endregion

        public string[] MotionSource
        {
            get { return _motionSource; }
        }

        /// <summary>
        /// A real change notifies first and then recomputes time interpolation; setting the same
        /// value does nothing.
        /// </summary>
        public int MotionSelectIndex
        {
            get { return _motionSelectIndex; }
            set
            {
                if (_motionSelectIndex != value)
                {
                    _motionSelectIndex = value;
                    this.OnPropertyChanged("MotionSelectIndex");
                    UpdateTimeInterpolation();
                }
            }
        }
    }
}
