/*
 * Implements the audio channel mixer, audio normalization and the corrections toggles of a
 * timeline media editor model, and declares the state fields and native imports the editor uses.
 * InitChannelMixer binds the mixer once when the clip has audio. It does this through
 * UpdateChannelMixerEffect, which attaches an existing channel mixer correction from
 * _effects.Corrections or marks the mixer virtual, then narrows presets to the source's channel
 * count. NormalizeCommandExecute turns MarkIn/MarkOut into a sample range and requests wave data,
 * and EndNormalize clamps a gain into the audio level property's range. ExecuteCorrection maps a
 * string parameter to a toggle that adds an effect or switches CurEditCorrections;
 * RebuildCorrections then rebuilds the single _fxCorrections item from the helpers that map
 * CurEditCorrections to usage, operator ID and collection.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using System.Windows.Interop;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.Api.UMD;
using System.Windows.Input.StylusPlugIns;
using Braveren.NGStudio.Api.LocTool;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Becomes true only after UpdateChannelMixerEffect has run on a clip with audio, so
        /// InitChannelMixer binds the mixer once; on a clip without audio it stays false and a
        /// later call tries again.
        /// </summary>
        private bool _ChannelMixerInitialized;

        /// <summary>
        ///  The underling effect we edit
        /// </summary>
        protected EffectModel M_ChannelMixer;
        /// <summary>
        /// Backing field for NormalizeCommand, which exposes it only as an ICommand.
        /// </summary>
        private ModelCommand _NormalizeCommand;

        /// <summary>
        /// Correction type whose item is shown in _fxCorrections; None means no correction is being
        /// edited. Write it through CurEditCorrections so bindings get a change notification.
        /// </summary>
        private CorrectionsType _curEditCorrections = CorrectionsType.None;
        private ModelCommand _correctionCommand;

        private ModelCommand _panoramaCommand;

        private uint _equirectangularToSphericalPanoramaBeginDocumentVersion;

        #region ColorGrading member
        public event ShowVectorColorCanvasEventHandler ShowVectorColorCanvasEvent;


        private bool _isVectorColorCanvas = false;

        public RefreshVectorColorHandler RefreshVectorColorEvent;

        public event InitVectorColorHandler InitVectorColorEvent;

        public ExitDrawingModeHandler ExitDrawingModeEvent;

        private ModelCommand _colorCommand;

        private BitmapSource oldBmpResult;

        private TimeSpan mLastWPFRender = new TimeSpan(0);

        private bool ForceUpdateOneFrame = true;

        #endregion ColorGrading member
       
        
        private bool _notChangeColor = true;
        private ICustomFormatterSupport iCFS = null;

        private int _motionSelectIndex;
        private IOperatorPreset _CurrentFormatterPreset = null;
        private PanAndZoomEditMode _editMode;

        private Visibility _presetVis = Visibility.Collapsed;
        private string _currentPresetSize;

        private bool _isInitFormatOpBag = false;

        private IOperatorProperty _staticFormat;
        private IOperatorProperty _animatedFormat;
        private IOperatorProperty _onTheFlyFormat;

        private IOperatorProperty _FormatterProperty;
        private bool Dragging;

        public static CreateAction PAZCreateActionEvent;
        private bool isFromAlignment = false;

        private ICommandRegistry _cmdRegistry;
        private CurEditEffectType _curEditEffect = CurEditEffectType.None;

        private bool _panoramaVisible = true;
        private bool _panAndZoomVisible = true;
        private bool _isCorrectionsVis = true;
        private bool _isPropertyVis = false;
        private bool _isChannelMixerVis = false;
        private bool _IsTransitionVis = false;
        private bool _isColorVis = false;

        private bool _videoVisible = true;

        private bool _audioVisible = true;

        private bool _isEditClip = true;

        private bool _isEditTransIn = false;

        private double _clipPhysDuration = 0.0;

        /// <summary>
        /// Untyped lists of effects and categories, each null until assigned elsewhere; callers
        /// must check for null before enumerating.
        /// </summary>
        public ArrayList FxTransitionsList = null;
        public ArrayList FxTransitionsAddon = null;
        public ArrayList FxCategoriesList = null;
        public ArrayList FxCategoriesAddon = null;
        public ArrayList FxCategoriesMyEffectCompositions = null;

        private ModelCommand _seekCmd;
        private ModelCommand _markSeekCmd;

        private Dispatcher _uiDispatcher;

        private int _selectedColorsIdx;
        private int _selectedCorrectionsIdx;

        // By Sync
        private IDocument _doc;
        private ISequence _seq;
        private ITrack _track;
        private ISource _source;
        private ISpeed _speed;
        private ID _curEditID;
        private uint _trackIndex;
        private uint _clipIndex;
        private IDbObject _dbObj;

        public IMediaLibraryModel M_EffectLib;

        SelectionModel<uint> M_EffectLib_SelectionModel;
        DispatcherTimer _hoverTimer;
        IMediaLibraryModel _hoverLibrary;

        /// <summary>
        ///  The underling effect we edit
        /// </summary>
        public EffectModel EffectEditor;
        private TimelineModel _timelineModel;
        protected TransitionModel M_TransitionEditor;
        private bool _isShowVideoScope = false;
        private int _currentVideoScope = -1;
        private bool _isEditSeamlessTransition = false;
        private bool _isEditFishEye = false;
        private bool _timeRemappingEnable = false;
        private double _recIn;
        private double _recOut;
        private double _markIn;
        private double _markOut;
        private double _position;

        private double _fadeIn;
        private double _fadeOut;

        private bool _isScrubbing = false;
        private bool _isUpdate = false;

        #region Timeline Members

        private double _visibleStartTime;
        private double _VisibleTimespan;

        private bool _pauseRefreshTime = true;
        private double _transitionWaveStartTime;

        //transition timeline
        private double _TransitionPreClipRecIn = 0.0;
        private double _TransitionPreClipRecOut = 0.0;
        private double _TransitionPreClipTransitionStartTime = 0.0;
        private double _TransitionPreClipStillStartOrEndMoment = 0.0;
        private double _TransitionThumbDuration = 0d;
        private double _TransitionIn;
        private double _TransitionOut;

        private double _TransitionNextClipDuration = 0.0;
        private double _TransitionNextClipRecIn = 0.0;
        private double _TransitionNextClipRecOut = 0.0;
        private double _TransitionNextClipTransitionEndTime = 0.0;
        private double _TransitionNextClipStillStartOrEndMoment = 0.0;

        //Cut Transition
        private double _TransitionCTDuration = 0.0;
        private double _TransitionCTIn = 0.0;

        #endregion

        ITransportModel M_Transport;
        IWaveData _WavData;

        private bool _isDualMode = false;

        StateModelCommand _SelectCategoryCommand;

        #region marker
        /// <summary>
        /// Toggles on and off markers in the current source.
        /// </summary>
        private ModelCommand _toggleMarkerCommand;

        /// <summary>
        /// Toggles on and off markers panel in the timeline.
        /// </summary>
        private ModelCommand _toggleMarkerPanelCommand;

        /// <summary>
        /// Seeks to the previous marker in the current source
        /// </summary>
        private ModelCommand _prevMarkerCommand;

        /// <summary>
        /// Seeks to the next marker in the current source.
        /// </summary>
        private ModelCommand _nextMarkerCommand;
        #endregion marker

        private bool _ShowingQuickEffects = false;

        ModelCommand _SaveEffectCompositionCommand;

        protected bool _SimulatingAddEffect = false;
        protected bool _UserInvokedAddEffect = false;

        private bool _isUpdated = false;
        private bool _isUndoRedo = false;

        public DelegateEvent delegateEvent;
        private uint _colorBeginDocumentVersion;

        private EffectColorSelectAreaEventHandler _colorSelectAreaHandler;
        private EffectColorBasicWhiteBalanceEventHandler _colorBasicWhiteBalanceHandler;
        private ColorHSLAdjustEventHandler _colorHSLAdjustHandler;
        private uint _addAnotherColorAndDeleteBeginDocumentVersion;

        #region Speed
        private bool _speedKeyframesEnabled;
        private bool _isReverse;
        private bool _isSmooth;
        private bool _isHoldPitch;
        private bool _isStretch;
        private ViewKeyFrame _selectedSpeedKeyframe;
        public ModelCommand _toggleSpeedKeyframeCommand;
        public ModelCommand _nextSpeedKeyframeCommand;
        public ModelCommand _preSpeedKeyframeCommand;
        private double _speedVisibleStartTime;
        private double _speedRangeStart;
        private double _speedPosition;
        private bool _isAnchorDragging;
        private double _anchorPosition;
        public ModelCommand _resetSpeedCommand;
        public ModelCommand _firstFrameCommand;
        public ModelCommand _curFrameCommand;
        public ModelCommand _lastFrameCommand;
        private int _updateSpeedCount;
        private ISpeedKeyframe _moveKeyframe;
        #endregion Speed

        #region Color Grading Member

        /// <summary>
        /// Native scope calculation: the frame is passed as a byte array with its row and column
        /// counts. Because ref Byte passes the address of one array element, the native side writes
        /// the result starting at that element, so the output array must be large enough for it.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern int GraphCalculate_RGBWaveform_Transform(Byte[] pInData, int nRows, int nCols, 
          int type, long intensity, ref Byte pOutData, int nOutSize, int[] pSize);

        /// <summary>
        /// Same input layout as the waveform transform, but with no output size or size array; the
        /// result is written from the referenced output byte onward.
        /// </summary>
        [DllImport("GraphCalculate.dll")]
        public static extern int GraphCalculate_RGBParade_Transform(Byte[] pInData, int nRows, int nCols, 
          int type, long intensity, ref Byte pOutData);

        [DllImport("GraphCalculate.dll")]
        public static extern int GraphCalculate_Histogram_Transform(Byte[] pInData, int nRows, int nCols, 
          int type, long intensity, ref Byte pOutData);


        [DllImport("GraphCalculate.dll")]
        public static extern int GraphCalculate_VectorColor_Transform(Byte[] pInData, int nRows, int nCols, 
          int type, long intensity, ref Byte pOutData);
        #endregion ColorGrading Member

        #region surface dll
        // OAPI_strd.dll
        [DllImport("OAPI_strd.dll")]
        static extern UInt32 InlayOAPI_GetCurrentMediaSample(IntPtr hWnd, out ulong pBuf);

        /// <summary>
        /// Takes the ulong sample handle returned through the out parameter of
        /// InlayOAPI_GetCurrentMediaSample and returns a native display surface pointer.
        /// </summary>
        [DllImport("OAPI_strd.dll")]
        static extern IntPtr InlayOAPI_IInlayBuffer_GetD3DDisplaySurface(ulong pSample);

        [DllImport("OAPI_strd.dll")]
        static extern UInt32 InlayOAPI_IInlayBuffer_Release(ulong pSample);

        [DllImport("OAPI_strd.dll")]
        static extern Int32 InlayOAPI_IInlayBuffer_GetType(ulong pSample);

        [DllImport("OAPI_strd.dll")]
        static extern UInt32 InlayOAPI_IInlayBuffer_GetWidth(ulong pSample);

        [DllImport("OAPI_strd.dll")]
        static extern UInt32 InlayOAPI_IInlayBuffer_GetHeight(ulong pSample);

        /// <summary>
        /// The ref Byte argument hands the native side the address of the first element of the
        /// destination array, so that array must hold at least the bytes written for the given
        /// width, height and stride.
        /// </summary>
        [DllImport("OAPI_strd.dll")]
        static extern bool InlayOAPI_IInlayBuffer_ReadBuffer(ulong pSample, ref Byte outbuffer, Int32 width, Int32 height, Int32 stride);

        [DllImport("OAPI_strd.dll")]
        static extern UInt32 InlayOAPI_IInlayBuffer_GetDisplayTickCount(ulong pSample);

        // NemoRenderDirectX.dll
        [DllImport("NemoRenderDirectX.dll")]
        static extern bool GetSurfaceDesc(IntPtr surface, ref Int32 width, ref Int32 height);

        /// <summary>
        /// Like ReadBuffer, the destination is a reference to the first byte of a managed array;
        /// width and height for sizing it can be read first with GetSurfaceDesc.
        /// </summary>
        [DllImport("NemoRenderDirectX.dll")]
        static extern bool GpuSurfaceToCpuBuffer(IntPtr surface, ref Byte outbuffer);
        #endregion surface dll

        #region Channel Mixer
        /// <summary>
        ///  Performs initialization to be done after the first activattion.
        /// </summary>
        ///
        private void InitChannelMixer()
        {
            // TheEffect is cleared first because UpdateChannelMixerEffect only proceeds when
            // TheEffect is null, which forces a fresh lookup of the timeline effect.
            if (ChannelMixer != null && !_ChannelMixerInitialized)
            {
                ChannelMixer.TheEffect = null;
                if (HasAudio)
                {
                    UpdateChannelMixerEffect(); //Generate an effect that sits in the timeline if none exists.
                    // Set only inside the audio branch, so a clip without audio leaves the mixer
                    // unbound and uninitialized.
                    _ChannelMixerInitialized = true;
                }
            }


        }

        /// <summary>
        /// Returns ChannelMixer.TheBag[0][0], the first value of the first sub-bag. It yields null
        /// when the mixer or its bag is missing, the bag is empty, its first entry is not a
        /// ValuePropertyBag, or that sub-bag is empty. EndNormalize writes the normalized level
        /// through this property.
        /// </summary>
        public ValuePropertyBase AudioLevelValueProperty
        {
            get
            {
                if (ChannelMixer != null && ChannelMixer.TheBag != null && ChannelMixer.TheBag.Count > 0)
                {
                    ValuePropertyBag levelBag = ChannelMixer.TheBag[0] as ValuePropertyBag;
                    if (levelBag != null)
                    {
                        if (levelBag.Count > 0)
                        {
                            return levelBag[0];
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Binds ChannelMixer to a real or virtual effect, then restricts its preset list to
        /// presets whose channel range fits the source.
        /// </summary>
        private void UpdateChannelMixerEffect()
        {
            // Runs only while no effect is bound and the clip has audio; otherwise the method does
            // nothing.
            if (ChannelMixer != null && ChannelMixer.TheEffect == null && HasAudio)
            {
                // Keyframes and extended parameters are turned off and the duration set to the
                // clip's before the effect is attached.
                ChannelMixer.AllowKeyframes = EffectModelKeyframeMode.Disabled;
                ChannelMixer.ExtendedParameters = false;
                ChannelMixer.Duration = (MTime)Duration;

                // The index comes from the source's audio corrections, but it is used against
                // _effects.Corrections only after Document.Refresh. The bounds check rejects a
                // negative result or an index past the collection's end.
                int pos = EffectCollectionHandler.FindCorrectionPos(_source, channelMixerID, SourceCategories.Audio);

                Document.Refresh();

                // Found: the mixer edits the existing correction effect and is not virtual.
                if (pos >= 0 && pos < _effects.Corrections.Count)
                {
                    IEffect channelMixer = _effects.Corrections[pos];
                    ChannelMixer.TheEffect = channelMixer;
                    ChannelMixer.IsVirtual = false;
                }
                else
                if (FxChannelMixer != null && FxChannelMixer.Count == 1)
                {
                    ChannelMixer.TheEffect = null;
                    ChannelMixer.IsVirtual = true;
                }
                else
                    return;

                List<int> presetIds = new List<int>();

                if (_source != null)
                {
                    // Only sources that implement IWavform are matched against presets; for other
                    // sources the list stays empty.
                    IWavform waveForm = _source as IWavform;

                    if (waveForm != null)
                    {
                        IList<IOperatorPreset> presets = ChannelMixer.GetRealPresets();
                        int minChannels, maxChannels;

                        foreach (IOperatorPreset preset in presets)
                        {
                            minChannels = 0;
                            maxChannels = 0;

                            // Preset parameters 9 and 10 are parsed as the minimum and maximum
                            // channel counts, and presets whose values don't parse are dropped.
                            // For example, a source with 2 channels keeps a preset with range 1..2
                            // and drops one with range 6..8.
                            if (int.TryParse(preset.GetParameterValue(9), out minChannels) &&
                                int.TryParse(preset.GetParameterValue(10), out maxChannels))
                            {
                                if (AudioSourceInfo.Channels >= minChannels && AudioSourceInfo.Channels <= maxChannels)
                                {
                                    presetIds.Add(preset.PresetID);
                                }
                            }
                        }
                    }
                }

                // An empty match list is passed as null rather than as an empty list. The level
                // property is then re-announced because the bag behind it may now come from a
                // different effect.
                ChannelMixer.SetRealPresetsFilter(presetIds.Count > 0 ? presetIds : null);
                OnPropertyChanged("AudioLevelValueProperty");
            }
        }

        /// <summary>
        /// For a real mixer, a property change activates its effect in the collection for
        /// EffectCategories; a virtual mixer (TheEffect null) is skipped here.
        /// </summary>
        private void M_ChannelMixer_ChangingProperties(object sender, EventArgs e)
        {
            if (M_ChannelMixer.TheEffect != null)
            {
                _effects.Activate_AnyEffect(EffectCategories, M_ChannelMixer.TheEffect, true, true);
            }
        }

        /// <summary>
        ///  Occurs when changing properties on a virtual effect
        /// </summary>
        private void M_ChannelMixer_ChangingVirtualProperties(string presetName, OperatorInterpolationAction[] actions, bool commit)
        {
            // Preset name, interpolation actions and the commit flag are passed unchanged to
            // AddChannelMixer.
            AddChannelMixer(presetName, actions, commit);
        }

        /// <summary>
        /// Exposes the protected M_ChannelMixer field through the IEffectModel interface.
        /// </summary>
        public IEffectModel ChannelMixer
        {
            get { return M_ChannelMixer; }
        }

        #endregion Channel Mixer

        #region Normalize

        public ICommand NormalizeCommand
        {
            get { return _NormalizeCommand; }
        }

        /// <summary>
        /// Converts the marked range from seconds to samples and requests that slice of the
        /// waveform. Sources that are null or not IWavform are ignored.
        /// </summary>
        public void NormalizeCommandExecute(object Parameter)
        {
            if (_source != null)
            {
                IWavform wav = _source as IWavform;

                if (wav != null)
                {
                    Wavform WavformData = new Wavform();
                    // GetWavInfo fills WavformData; its SamplesPerSec drives the
                    // seconds-to-samples conversion below.
                    wav.GetWavInfo(300.0f, out WavformData);                    

                    double fThumbInsetIn = MarkIn;
                    double fThumbInsetOut = MarkOut;           
                   
                    int firstSample = 0;

                    // firstSample stays 0 when MarkIn is zero or negative.
                    if (fThumbInsetIn > 0)    
                    {
                        firstSample = (int)Math.Floor(fThumbInsetIn * WavformData.SamplesPerSec);
                    }
                    // Example: MarkIn 1.5 s and MarkOut 4.0 s at 48000 samples/sec give
                    // firstSample 72000 and sampleCount 120000. Both values are floored.
                    int sampleCount = (int)Math.Floor((fThumbInsetOut - fThumbInsetIn) * WavformData.SamplesPerSec);
                   
                    WavformData.FirstSample = firstSample;
                    WavformData.SampleCount = sampleCount;
                    

                    // The same sampleCount is given to the WaveformCacheDataTarget and written
                    // into WavformData, and the request is made with the WaveDiskClear option.
                    wav.GetWav(new WaveformCacheDataTarget(this, sampleCount), WavformData, ThumbnailRequestOptions.WaveDiskClear, null);
                  
                }
            }
        }       

        /// <summary>
        /// The command is enabled when no IPixieHandler is registered, or when the registered one
        /// reports the NORMALIZE feature as enabled.
        /// </summary>
        public bool NormalizeCommandCanExecute(object Parameter)
        {
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();

            return pixieHandler == null || pixieHandler.IsFeatureEnabled(PixieFeatureenum.NORMALIZE);
        }
       
        /// <summary>
        /// Clamps k into [MinRange, MaxRange] of the audio level property and assigns it. For
        /// example, with a range of 0..2, k = 3.5 stores 2 and k = -1 stores 0.
        /// </summary>
        public void EndNormalize(double k)
        {
            // The getter walks the mixer bag on each access; when no level property exists, the
            // call does nothing.
            if (AudioLevelValueProperty != null)
            {
                // The same property object is read once as its typed value and once as its numeric
                // range.
                ValueProperty<double> property = (ValueProperty<double>)AudioLevelValueProperty;
                ValuePropertyRange<double, double> range = (ValuePropertyRange<double, double>)AudioLevelValueProperty;

                if (property != null && range != null)
                {
                    double value = Math.Min(k, range.MaxRange);
                    value = Math.Max(value, range.MinRange);

                    property.Value = value;
                }
            }
        }


        #endregion

        #region Corrections

        /// <summary>
        /// The notification is raised only when the value actually changes; setting the same type
        /// again is silent.
        /// </summary>
        public CorrectionsType CurEditCorrections
        {
            get
            {
                return _curEditCorrections;
            }
            set
            {
                if (_curEditCorrections != value)
                {
                    _curEditCorrections = value;
                    this.OnPropertyChanged("CurEditCorrections");
                }
            }
        }

        public ICommand CorrectionCommand
        {
            get
            {
                return _correctionCommand;
            }
        }

        /// <summary>
        /// Non-string parameters and unknown strings are ignored. The two Adjustments entries, Crop
        /// and Straighten go through property overrides; every other entry goes through the
        /// corrections collection.
        /// </summary>
        private void ExecuteCorrection(object parameter)
        {
            if(!(parameter is string))
            {
                return;
            }

            string str = parameter as string;

            switch (str)
            {
                case "Enhance_Video":
                    ToggleCorrection(enhanceID, SourceCategories.Video,CorrectionsType.Enhance_Video);
                    break;
                case "Adjustments_Video":
                    TogglePropertyOverrides(m_AdjustmentsID, SourceCategories.Video, CorrectionsType.Adjustments_Video);
                    break;
                case "Stabilize":
                    ToggleCorrection(stabilizeID, SourceCategories.Video,CorrectionsType.Stabilize);
                    break;
                case "LensCorrection":
                    ToggleCorrection(LesID, SourceCategories.Video, CorrectionsType.LensCorrection);
                    break;
                case "Equalize":
                    ToggleCorrection(equalizerID, SourceCategories.Audio,CorrectionsType.Equalize);
                    break;
                case "Adjustments_Audio":
                    TogglePropertyOverrides(m_AudioAdjustmentsID, SourceCategories.Audio, CorrectionsType.Adjustments_Audio);
                    break;
                case "Compressor":
                    ToggleCorrection(compressorID, SourceCategories.Audio,CorrectionsType.Compressor);
                    break;
                case "Expander":
                    ToggleCorrection(expanderID, SourceCategories.Audio, CorrectionsType.Expander);
                    break;
                case "DeEsser":
                    ToggleCorrection(deEsserID, SourceCategories.Audio, CorrectionsType.DeEsser);
                    break;
                case "NoiseReduction":
                    ToggleCorrection(denoiseID, SourceCategories.Audio, CorrectionsType.NoiseReduction);
                    break;
                case "Crop":
                    TogglePropertyOverrides(ImageOperator.CropID, SourceCategories.Video, CorrectionsType.Crop);
                    break;
                case "Straighten":
                    TogglePropertyOverrides(ImageOperator.StraightenID, SourceCategories.Video, CorrectionsType.Straighten);
                    break;
                case "RedEye":
                    ToggleCorrection(ImageOperator.RedEyeID, SourceCategories.Video, CorrectionsType.RedEye);
                    break;
            }
        }


        /// <summary>
        /// Three outcomes. If the override is absent, the type is selected and the override added.
        /// If it is present and already selected, the selection goes back to None and the item list
        /// is cleared. If it is present under another type, that type is selected and the list
        /// rebuilt. RebuildEffectEditor runs only in the two present-branches.
        /// </summary>
        protected void TogglePropertyOverrides(OperatorId EffId, SourceCategories category, CorrectionsType type)
        {
            int pos = _effects.GetIndex_PropertyOverrides(category, EffId);
            if (pos < 0)
            {
                CurEditCorrections = type;
                _effects.Add_PropertyOverrides(EffId, 0, 1);
            }
            else
            {
                if (type == _curEditCorrections)
                {
                    CurEditCorrections = CorrectionsType.None;
                    _fxCorrections.Clear();
                }
                else
                {
                    CurEditCorrections = type;
                    RebuildCorrections();
                }

                RebuildEffectEditor();
            }
        }

        /// <summary>
        /// Same three-way toggle as TogglePropertyOverrides, but it looks up and adds the effect in
        /// the corrections collection; Add_Correction takes the extra arguments true and null.
        /// </summary>
        protected void ToggleCorrection(OperatorId EffId, SourceCategories category, CorrectionsType type)
        {
            int pos = _effects.GetIndex_Correction(category, EffId);
            if (pos < 0)
            {
                CurEditCorrections = type;
                _effects.Add_Correction(EffId, 0, 1, true, null);
            }
            else
            {
                if (type == _curEditCorrections)
                {
                    CurEditCorrections = CorrectionsType.None;
                    _fxCorrections.Clear();
                }
                else
                {
                    CurEditCorrections = type;
                    RebuildCorrections();
                }

                RebuildEffectEditor();
            }
        }

        /// <summary>
        /// Leaves _fxCorrections holding at most one TimelineFxItem, for the effect matching
        /// CurEditCorrections. Each dead end (no selection, missing or empty collection, no
        /// matching effect) clears the list and resets the selection to None.
        /// </summary>
        private void RebuildCorrections()
        {
            if (CurEditCorrections == CorrectionsType.None)
            {
                _fxCorrections.Clear();
                CurEditCorrections = CorrectionsType.None;
                return;
            }

            // The ID and the collection come from two separate switches below, so a correction
            // type must appear in both for a match to be found.
            OperatorId colorId = GetCurCorrectionID();
            IEffectCollection col = GetCurCorrectionColloction();

            if (col == null || col.Count == 0)
            {
                _fxCorrections.Clear();
                CurEditCorrections = CorrectionsType.None;
                return;
            }

            // Linear search; the first effect whose operator property ID matches is used, and any
            // later match is ignored.
            for (int i = 0; i < col.Count; i++)
            {
                IEffect cEffect = col[i];
                IOperatorProperty opProp = cEffect.GetProperty(cEffect.Categories);

                if (opProp.ID == colorId)
                {

                    IEffectManager effManager = PublicInterface.Get<IEffectManager>();
                    // HasEditorDescription is true when the effect manager returns a non-null
                    // editor description for the operator.
                    bool HasEditorDescription = (null == effManager.GetEditorDescription(opProp.ID)) ? false : true;

                    bool isActive = col.IsActive(i);
                    // Any effect with the Video flag counts as video; every other effect is
                    // treated as audio.
                    SourceCategories cat = ((cEffect.Categories & SourceCategories.Video) == SourceCategories.Video) ? SourceCategories.Video : SourceCategories.Audio;

                    string effectName = GetCorrectionEffectName(opProp);
                    EffectUsage usage = GetUsage();

                    // If the single existing item already belongs to this operator, it is updated
                    // in place and IsActive re-notified, so the same item object stays bound.
                    // Otherwise the list is replaced with a new item that copies the current
                    // keyframe-expand settings.
                    if (_fxCorrections.Count == 1 && _fxCorrections[0].EffectId == colorId)
                    {
                        _fxCorrections[0].Update(_fxCorrections, this._source, this._seq, this._track, _source.As<IBaseClip>(), cEffect.ObjectId, CommandSequence, opProp.ID, usage, cat, effectName, isActive, HasEditorDescription, true, false);
                        _fxCorrections[0].NotifyPropertyChanged("IsActive");
                    }
                    else
                    {
                        _fxCorrections.Clear();
                        var item = new TimelineFxItem(_fxCorrections, this._source, this._seq, this._track, _source.As<IBaseClip>(), cEffect.ObjectId, CommandSequence, opProp.ID, usage, cat, effectName, isActive, HasEditorDescription, true, false);
                        item.IsKeyframeExpand = IsKeyframeExpand;
                        item.IsExpandEnable = IsExpandEnable;
                        _fxCorrections.Add(item);
                    }

                    return;
                }
            }

            // The collection had entries but none matched the current correction's operator.
            _fxCorrections.Clear();
            CurEditCorrections = CorrectionsType.None;
        }

        /// <summary>
        ///  Gets the usage needed when toggling a correction
        /// </summary>
        private EffectUsage GetUsage()
        {
            // The property-override types (both Adjustments, Crop and Straighten) map to
            // PropertyOverride; every other type, None included, maps to Default.
            switch (CurEditCorrections)
            {
                case CorrectionsType.Enhance_Video:
                    return EffectUsage.Default;
                case CorrectionsType.Adjustments_Video:
                    return EffectUsage.PropertyOverride;
                case CorrectionsType.Stabilize:
                    return EffectUsage.Default;
                case CorrectionsType.LensCorrection:
                    return EffectUsage.Default;
                case CorrectionsType.Equalize:
                    return EffectUsage.Default;
                case CorrectionsType.Adjustments_Audio:
                    return EffectUsage.PropertyOverride;
                case CorrectionsType.Compressor:
                    return EffectUsage.Default;
                case CorrectionsType.Expander:
                    return EffectUsage.Default;
                case CorrectionsType.DeEsser:
                    return EffectUsage.Default;
                case CorrectionsType.NoiseReduction:
                    return EffectUsage.Default;
                case CorrectionsType.Crop:
                    return EffectUsage.PropertyOverride;
                case CorrectionsType.Straighten:
                    return EffectUsage.PropertyOverride;
                case CorrectionsType.RedEye:
                    return EffectUsage.Default;
            }

            return EffectUsage.Default;
        }

        /// <summary>
        ///  Gets the effect for the current correction type
        /// </summary>
        private OperatorId GetCurCorrectionID()
        {
            // None and unlisted values return default(OperatorId); RebuildCorrections returns
            // early on None before calling this.
            switch (CurEditCorrections)
            {
                case CorrectionsType.LensCorrection:
                    return lensCorrectionID;
                case CorrectionsType.Enhance_Video:
                    return enhanceID;
                case CorrectionsType.Stabilize:
                    return stabilizeID;
                case CorrectionsType.Adjustments_Video:
                    return m_AdjustmentsID;
                case CorrectionsType.Equalize:
                    return equalizerID;
                case CorrectionsType.Compressor:
                    return compressorID;
                case CorrectionsType.Expander:
                    return expanderID;
                case CorrectionsType.DeEsser:
                    return deEsserID;
                case CorrectionsType.NoiseReduction:
                    return denoiseID;
                case CorrectionsType.Adjustments_Audio:
                    return m_AudioAdjustmentsID;
                case CorrectionsType.Crop:
                    return ImageOperator.CropID;
                case CorrectionsType.Straighten:
                    return ImageOperator.StraightenID;
                case CorrectionsType.RedEye:
                    return ImageOperator.RedEyeID;
            }

            return default(OperatorId);
        }

        /// <summary>
        /// Groups the types exactly as ExecuteCorrection does. None yields null, which
        /// RebuildCorrections treats like an empty collection.
        /// </summary>
        private IEffectCollection GetCurCorrectionColloction()
        {
            switch(CurEditCorrections)
            {
                case CorrectionsType.Enhance_Video:
                case CorrectionsType.Stabilize:
                case CorrectionsType.LensCorrection:
                case CorrectionsType.Equalize:
                case CorrectionsType.Compressor:
                case CorrectionsType.Expander:
                case CorrectionsType.DeEsser:
                case CorrectionsType.NoiseReduction:
                case CorrectionsType.RedEye:
                    return _effects.Corrections;
                case CorrectionsType.Adjustments_Video:
                case CorrectionsType.Adjustments_Audio:
                case CorrectionsType.Crop:
                case CorrectionsType.Straighten:
                    return _effects.PropertyOverrides;
            }
            return null;
        }
        #endregion
    }
}
