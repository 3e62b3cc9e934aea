/*
 * Sets up the timeline clip editor model and holds its bindable state. The constructor creates
 * nested effect, transition, channel-mixer and effect-library models and registers them with
 * AddNestedModel; the library is registered only when it was created. It also wires their events
 * to this model's handlers and builds the commands. The CommandSequence setter passes the sequence
 * on to the three nested editors so their edits share it. Most properties are change-notifying
 * flags that combine a stored value with the current category (video or audio), a feature check or
 * the tab being edited. Changing CurEditEffect or activating the model runs a chain of refresh
 * calls before the view is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

using System.Collections.ObjectModel;
using System.Windows.Threading;
using S_RTFx2Wrapper;
using System.Windows.Controls;
using System.Collections;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Util;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents.EnhanceEffects;
using Braveren.NGStudio.EditorComponents.Common;
using AssetDb = Braveren.PinnacleServices.AssetDb;
using System.Windows.Media;
using Braveren.NGStudio.JohanssonTools.AssetDb;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel  
    {
        #region Constructor
        /// <summary>
        /// Field initializers such as _fxEffect, _fxChannelMixer and _markers run before this body,
        /// so they already exist when their events are subscribed below.
        /// </summary>
        public TimelineMediaEditorModel()
        {

            // The instance comes from the interface and is narrowed with as, so the result is an
            // EffectModel or null.
            EffectEditor = ClassTypeImplementingInterface.CreateInstance<IEffectModel>() as
                EffectModel;

            // Registering it as a nested model ties the effect editor to this model before any of
            // its events are hooked up.
            this.AddNestedModel(EffectEditor);
            EffectEditor.ChangingProperties += new EventHandler(EffectEditor_ChangingProperties);
            // Preset application from the effect editor and from the transition editor (wired
            // further down) goes to the same handler.
            EffectEditor.EffectPresetApplying += new EventHandler<EffectPresetApplyingEventArgs>(M_EffectEditor_EffectPresetApplying);
            EffectEditor.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnEffectEditorPropertyChanged);
            this.EffectEditor.EffectColorSelectArea += new EffectColorSelectAreaEventHandler(EffectEditor_EffectColorSelectArea);
            this.EffectEditor.EffectColorBasicWhiteBalance += new EffectColorBasicWhiteBalanceEventHandler(EffectEditor_EffectColorBasicWhiteBalance);
            this.EffectEditor.ColorHSLAdjust += new ColorHSLAdjustEventHandler(EffectEditor_ColorHSLAdjust);
            this.EffectEditor.EffectSelectiveColor += new EffectSelectiveColorEventHandler(EffectEditor_SelectiveColorAdjust);
            // Keyframe syncing is switched off on the effect editor right after it is wired.
            this.EffectEditor.SyncKeyframes = false;

            // init M_TransitionEditor
            M_TransitionEditor = ClassTypeImplementingInterface.CreateInstance<ITransitionModel>() as
                TransitionModel;
            // The transition editor is nested and wired like the effect editor, but only its
            // ChangingProperties and preset events are hooked here.
            this.AddNestedModel(M_TransitionEditor);
            M_TransitionEditor.ChangingProperties += M_TransitionEditor_ChangingProperties;
            M_TransitionEditor.EffectPresetApplying += new EventHandler<EffectPresetApplyingEventArgs>(this.M_EffectEditor_EffectPresetApplying);

            // The effect library is optional; everything in the following block, including its
            // nesting, is skipped when no instance is returned.
            M_EffectLib = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
            if (M_EffectLib != null)
            {
                // The library is configured by hand rather than from stored settings: items are
                // grouped alphabetically, shown 64 units large with the name on top, and play is
                // disabled.
                M_EffectLib.UseStoredSettings = false;
                M_EffectLib.GroupKey = BrowserSortKey.Alphabetical;
                M_EffectLib.ItemDisplay = ItemDisplayStyle.NameTop;
                M_EffectLib.ItemDisplaySize = 64;
                M_EffectLib.IsItemPlayEnabled = false;

                // The view filter keeps only assets whose type id is Transition or Filter, so the
                // library lists effects and transitions only.
                M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] {
                    AssetDbHelper.GetTypeId("Transition"),
                    AssetDbHelper.GetTypeId("Filter") });

                // Only records carrying the Public status flag pass the filter.
                M_EffectLib.CurrentViewFilter.RequiredStatusFlags =
                    AssetDb.DbRecordStatusFlags.Public;

                this.AddNestedModel(M_EffectLib);

                // Taps, executes and property changes in the library are routed to this model so
                // that picking an item can apply it to the current clip.
                M_EffectLib.BrowserItemTapped += new EventHandler<BrowserItemTappedEventArgs>(EffectsLibrary_BrowserItemTapped);
                M_EffectLib.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(EffectsLibrary_PropertyChanged);
                M_EffectLib.BrowserItemExecute += new EventHandler<BrowserItemExecuteEventArgs>(EffectsLibrary_BrowserItemExecute);
                // The selection model is cached in a field and only watched when the library
                // provides one.
                M_EffectLib_SelectionModel = M_EffectLib.SelectionModel;
                if (M_EffectLib_SelectionModel != null)
                {
                    M_EffectLib_SelectionModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(EffectLibrary_SelectionModel_PropertyChanged);
                }
            }
            


            // Each command wraps one Execute handler; only the save-composition and normalize
            // commands also get a CanExecute check.
            _correctionCommand = new ModelCommand(new ModelCommandExecute(ExecuteCorrection));
            _colorCommand = new ModelCommand(new ModelCommandExecute(ExecuteColor));
            _SelectCategoryCommand = new StateModelCommand(new ModelCommandExecute(SelectCategoryCommandExecute));
            _seekCmd = new ModelCommand(new ModelCommandExecute(this.ExecuteSeek));
            // The marker seek command must exist before it is handed to the marker list further
            // down.
            _markSeekCmd = new ModelCommand(new ModelCommandExecute(this.ExecuteMarkSeek));
            _SaveEffectCompositionCommand = new ModelCommand(new ModelCommandExecute(this.SaveEffectCompositionCommandExecute), new ModelCommandCanExecute(this.SaveEffectCompositionCommandCanExecute));
            _panoramaCommand = new ModelCommand(new ModelCommandExecute(ExecutePanorama));
            // The channel-mixer collection reports when its active state changes so the model can
            // react to it being toggled.
            _fxChannelMixer.IsActiveChangedEvent += OnChannelMixerIsActiveChanged;
            // An item of the effect stack asks to be edited (its index; -1 for none).
            _fxEffect.EditEffect += idx => SelectedEffectIdx = idx;

            // The command registry is looked up once here and kept for later use.
            _cmdRegistry = PublicInterface.Get<ICommandRegistry>();
            _toggleMarkerCommand = new ModelCommand(new ModelCommandExecute(ExecuteToggleMarker));
            _toggleMarkerPanelCommand = new ModelCommand(new ModelCommandExecute(ExecuteToggleMarkerPanel));
            _prevMarkerCommand = new ModelCommand(new ModelCommandExecute(ExecutePrevMarker));
            _nextMarkerCommand = new ModelCommand(new ModelCommandExecute(ExecuteNextMarker));
            // Seeking from the marker list runs through the same mark-seek command built above;
            // edits and deletions of markers come back through the two events.
            _markers.SeekCommand = _markSeekCmd;
            _markers.ModifyMarker += Marker_ModifyMarker;
            _markers.DeleteMarker += Marker_DeleteMarker;

            if (EffectEditor != null)
            {
                // Property creation, queries and sets in the effect editor are handled by this
                // model, which lets it supply or intercept parameter values.
                EffectEditor.DefaultPropertyCreated += new PropertyCreatedHandler(this.OnEffectEditorDefaultPropCreated);
                EffectEditor.PropertyQueried += new PropertyQueriedHander(OnEffectEditorPropertyQueried);
                EffectEditor.PropertySetted += new PropertySettedHandler(OnEffectEditorPropertySetted);
                EffectEditor.QueryStabilize += OnEffectQueryStabilize;
                EffectEditor.QueryCustomUI += new EventHandler(OnEffectEditorQueryCustomUI);
            }
            // The transition editor gets the same property hooks as the effect editor, plus the
            // morphing-transition edit event, but not stabilize.
            if (TransitionEditor != null)
            {
                TransitionEditor.DefaultPropertyCreated += new PropertyCreatedHandler(this.OnEffectEditorDefaultPropCreated);
                TransitionEditor.PropertyQueried += new PropertyQueriedHander(OnEffectEditorPropertyQueried);
                TransitionEditor.PropertySetted += new PropertySettedHandler(OnEffectEditorPropertySetted);
                TransitionEditor.QueryCustomUI += new EventHandler(OnEffectEditorQueryCustomUI);
                TransitionEditor.MorphingTransitionEdit += new EventHandler(OnMorphingTransitionEdit);
            }

            _NormalizeCommand = new ModelCommand(new ModelCommandExecute(NormalizeCommandExecute), new ModelCommandCanExecute(NormalizeCommandCanExecute));

            // channel mixer
            M_ChannelMixer = ClassTypeImplementingInterface.CreateInstance<IEffectModel>() as
                EffectModel;
            // Parameter ID 12 is excluded from the channel mixer, and changing a parameter does
            // not reset its preset.
            M_ChannelMixer.IgnoreParameterIDs = new int[] { 12 };
            M_ChannelMixer.DisableResetPresetOnParamChange = true;
            if(EffectEditor != null)
                M_ChannelMixer.FrameLength = EffectEditor.FrameLength;
            this.AddNestedModel(M_ChannelMixer);
            M_ChannelMixer.ChangingProperties += M_ChannelMixer_ChangingProperties;
            M_ChannelMixer.VirtualPropertyChanged += M_ChannelMixer_ChangingVirtualProperties;
            // The preview and the remapping are set up last, once every nested editor and command
            // exists.
            CreatePreview();
            InitRemapping();
        }

        /// <summary>
        /// The editor's command sequence; the effect, transition and channel-mixer editors made
        /// above run their edits on it, so it is handed to them as it arrives.
        /// </summary>
        public override ICommandSequence CommandSequence
        {
            // Getting simply returns the base value; only setting does extra work.
            get { return base.CommandSequence; }
            set
            {
                // The base value is set first; then the same sequence is handed to the effect,
                // transition and channel-mixer editors, so all of their edits go into one
                // sequence.
                base.CommandSequence = value;
                EffectEditor.CommandSequence = value;
                M_TransitionEditor.CommandSequence = value;
                M_ChannelMixer.CommandSequence = value;
            }
        }
        #endregion  Constructor

        #region Properties
        /// <summary>
        /// Each of these panorama button flags starts enabled.
        /// </summary>
        private bool _isPanoramaCountDownOn = true;
        private bool _isInsertAs360ButtonEnable = true;
        private bool _is360ToStandardButtonEnable = true;
        private bool _isSingleFisheyeToStandardButtonEnable = true;
        private bool _isDoubleFisheyeToStandardButtonEnable = true;
        private bool _isSingleFisheyeToEquirectangularButtonEnable = true;
        private bool _isDoubleFisheyeToEquirectangularButtonEnable = true;
        private bool _isEquirectangularToSphericalPanoramaButtonEnable = true;

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public byte[] TempVectorColorBrushMask = new byte[0];

        /// <summary>
        /// Per-clip colour state, keyed by clip ID.
        /// </summary>
        private Dictionary<ID, ColorType> _clipEditColorDictionary = new Dictionary<ID, ColorType>();

        private byte[] pImageData = new byte[1];
        /// <summary>
        /// Starts at the largest uint value.
        /// </summary>
        private uint mLastSampleDisplayTime = uint.MaxValue;
        /// <summary>
        /// Four translated motion labels in this order: ease in, ease out, smooth, linear; a list
        /// index maps to that position.
        /// </summary>
        private string[] _motionSource = new string[] {
            StringTranslator.GetString("TimelineMediaEditorModel_PanAndZoom_Motion_EaseIn"),
            StringTranslator.GetString("TimelineMediaEditorModel_PanAndZoom_Motion_EaseOut"),
            StringTranslator.GetString("TimelineMediaEditorModel_PanAndZoom_Motion_Smooth"),
            StringTranslator.GetString("TimelineMediaEditorModel_PanAndZoom_Motion_Linear") };
        private Visibility _presetSizeVis = Visibility.Collapsed;
        private ObservableCollection<string> _presetSizeList = new ObservableCollection<string>();
        private bool _isPAZCountDownOn = true;
        private bool _isStayIn = true;
        private OperatorPropertyBag _formatOpBag = new OperatorPropertyBag();
        private PZParameter _FormatterParameter = default(PZParameter);
        /// <summary>
        /// Starts with the four IDs 0 to 3.
        /// </summary>
        private List<int> _syncIDs = new List<int>() { 0, 1, 2, 3 };
        public bool FirstSwitchTime = true;
        public IList<TimelineKeyframeControl> SelectKeyframeControl = new List<TimelineKeyframeControl>();
        public Rect SelectKeyframeRect = new Rect();
        /// <summary>
        /// Per-clip editing state, keyed by clip ID: the category (video or audio) and the tab last
        /// edited. It is updated in CurEditEffect.
        /// </summary>
        private Dictionary<ID, Tuple<SourceCategories, CurEditEffectType>> _clipEditStateDictonary = new Dictionary<ID, Tuple<SourceCategories, CurEditEffectType>>();
        /// <summary>
        /// The enhance and lens-correction operators appear in both the picture and the video
        /// correction lists; the audio list has six operators of its own.
        /// </summary>
        private List<OperatorId> _pictureCorrectionsOperatorIdList = new List<OperatorId>() { redEyeID, image2DID, enhanceID, lensCorrectionID };
        private List<OperatorId> _audioCorrectionsOperatorIdList = new List<OperatorId>() { channelMixerID, equalizerID, compressorID, expanderID, deEsserID, denoiseID };
        private List<OperatorId> _videoCorrectionsOperatorIdList = new List<OperatorId>() { stabilizeID, enhanceID, lensCorrectionID };
        private SequenceEditMode _SequenceEditMode = SequenceEditMode.Insert;
        private string _CurrentCategory = string.Empty;
        protected EffectsOperationsHandler _effects = new EffectsOperationsHandler();
        private TimelineFxCollection _fxEffect = new TimelineFxCollection();
        /// <summary>
        /// -1 means no effect is selected; the effect stack's edit request sets this index.
        /// </summary>
        private int _selectedEffectIdx = -1;
        private SourceCategories _effectCategories = SourceCategories.Video;
        private int _SelectedPropertyOverridesIdx = -1;
        /// <summary>
        /// The transition pre-clip duration starts at 12.5.
        /// </summary>
        private double _TransitionPreClipDuration = 12.5;
        private int _CurrentTransitionAlignmentIndex = -1;
        /// <summary>
        /// The level meter holds two values and the spectrum 32, each starting at zero.
        /// </summary>
        private AudioMeterLevels _AudioLevels = new AudioMeterLevels(new double[2]);
        private AudioMeterLevels _Spectrum = new AudioMeterLevels(new double[32]);
        private readonly MarkerList _markers = new MarkerList();
        /// <summary>
        /// The numbers 0.1, 5.0 and 1.0 passed here match _minKeyValue, _maxKeyValue and
        /// _cenetrKeyValue below, and 0.01 is the next value.
        /// </summary>
        private ValuePropertyDouble _curSpeedProperty = new ValuePropertyDouble("CurSpeedProperty", string.Empty, 0.1, 5.0, 1.0, 0.01, true, true, false, null, null);
        private ViewKeyFrameList _speedKeyframeList = new ViewKeyFrameList();
        private double _speedFrameLength = 0.04;
        /// <summary>
        /// The speed range end (40.0) is twice the visible timespan (20.0).
        /// </summary>
        private double _speedVisibleTimespan = 20.0;
        private double _speedRangeEnd = 40.0;
        private double _minKeyValue = 0.1;
        private double _cenetrKeyValue = 1.0;
        private double _maxKeyValue = 5.0;
        /// <summary>
        /// -1 means no speed keyframe is being moved.
        /// </summary>
        private int _moveKeyframeIndex = -1;

        /// <summary>
        /// Selects which tab of the editor is active and refreshes everything that depends on it;
        /// setting the same value again does nothing.
        /// </summary>
        public CurEditEffectType CurEditEffect
        {
            get { return _curEditEffect; }
            set
            {
                if (_curEditEffect != value)
                {
                    _curEditEffect = value;
                    // A transition tab edits the clip's fade-in (TransitionIn) or its fade-out
                    // (TransitionOut); the refresh calls below read which one.
                    if (_curEditEffect == CurEditEffectType.TransitionIn || _curEditEffect == CurEditEffectType.TransitionOut)
                    {
                        // IsEditTransIn is only updated when a transition tab is chosen, so on
                        // other tabs it keeps its last value.
                        IsEditTransIn = _curEditEffect == CurEditEffectType.TransitionIn;
                    }
                    if (_curEditEffect == CurEditEffectType.PanAndZoom)
                    {
                        // Pan-and-zoom is initialized each time its tab is entered.
                        InitPanAndZoom();
                    }
                    if (_curEditID != null && _clipEditStateDictonary.ContainsKey(_curEditID))
                    {
                        // The stored state is read after the field was set, so it records the new
                        // tab. Only an existing entry for the current clip is overwritten; this
                        // setter never adds one.
                        _clipEditStateDictonary[_curEditID] = new Tuple<SourceCategories, CurEditEffectType>(EffectCategories, CurEditEffect);
                    }
                    RebuildFxCategories();
                    RefreshFlag();
                    RefreshExpandState();
                    if (_curEditEffect == CurEditEffectType.Color)
                    {
                        // On the colour tab the position is clamped into the clip. For example,
                        // with _recIn 2.0, _recOut 10.0 and FrameLength 0.04, a scrubber at 12.0
                        // gives Min(9.96, 12.0) = 9.96, and a scrubber at 1.0 gives 2.0.
                        RefreshTime();
                        double curPositon = this.TimelineModel.ScrubberTime;
                        curPositon = Math.Max(_recIn, curPositon);
                        curPositon = Math.Min(_recOut - FrameLength, curPositon);
                        Position = curPositon;
                    }
                    // The editor, transition time and scrubber are refreshed before the library
                    // filters are reset and the view is notified, so bound values are read after
                    // they change.
                    RefreshEditor();
                    RefreshTransitionTime(true);
                    RefreshTransitionScrubberTime();
                    SetFXLibraryFilter(null);
                    SetEffectLibFilter();
                    // Visibility of the categories, the audio grid and the transition wave data
                    // depends on the tab, so those properties are announced along with
                    // CurEditEffect.
                    OnPropertyChanged("IsCategoriesVisible");
                    OnPropertyChanged("CurEditEffect");
                    OnPropertyChanged("IsAudioGridShow");
                    OnPropertyChanged("IsTransitionWavDataShow");
                }
            }
        }

        public SequenceEditMode SequenceEditMode
        {
            get { return _SequenceEditMode; }
            // A plain property with no change notification; it starts as Insert.
            set { _SequenceEditMode = value; }
        }

        public double ClipPhysDuration
        {
            get { return _clipPhysDuration; }
            set
            {
                // Notifies only when the value really changes.
                if (_clipPhysDuration != value)
                {
                    _clipPhysDuration = value;
                    OnPropertyChanged("ClipPhysDuration");
                }
            }
        }

        public bool IsOverlap
        {
            get
            {
                // Read from the project settings on every access; false when that panel model is
                // not available.
                var prefs = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                return prefs == null ? false : prefs.IsOverLapOrMaintainTimeline;
            }
        }

        private IPixieHelper _isFeatureEnabled = null;

        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                // Looked up lazily and cached; if the lookup returns null, it is tried again on
                // the next access.
                if(_isFeatureEnabled==null)
                    _isFeatureEnabled = PublicInterface.Get<IPixieHelper>();
                return _isFeatureEnabled;
            }
        }

        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                // Only a real change is handled; the base value is set before anything is
                // refreshed.
                if (IsActive != value)
                {
                    base.IsActive = value;
                    if (IsActive == true)
                    {
                        if (Document != null)
                        {
                            // On activation the document and the selected clip are refreshed
                            // first, because the steps below need the current _source.
                            Document.Refresh();
                        }
                        bool IsVideoDisplayFrozen = false;
                        RefreshCurSelectClip(out IsVideoDisplayFrozen);
                        // Without a source clip, none of the position and editor refreshes run.
                        if (_source != null)
                        {
                            // The colour tab clamps the scrubber time into the clip, as in
                            // CurEditEffect; other tabs take the scrubber time unchanged.
                            if (_curEditEffect == CurEditEffectType.Color)
                            {
                                RefreshTime();
                                double curPositon = this.TimelineModel.ScrubberTime;
                                curPositon = Math.Max(_recIn, curPositon);
                                curPositon = Math.Min(_recOut - FrameLength, curPositon);
                                Position = curPositon;
                            }
                            else
                            {
                                Position = this.TimelineModel.ScrubberTime;
                            }
                            // Remapping, formatter values, editor, transition time and markers are
                            // then reloaded for the clip.
                            ReSetRemapping();
                            InitFormatterMaths();
                            RefreshEditor();
                            RefreshTransitionTime(true);
                            Marker_Update();

                        }
                    }
                    // Raised on every real change of IsActive, whether activating or deactivating.
                    OnPropertyChanged("UpdateColorGradeView");
                }
            }
        }

        public bool EffectsActive
        {
            get { return _effects.EffectsActive; }
            // Delegates to the effects handler; this model keeps no copy of its own.
            set { _effects.EffectsActive = value; }
        }

        public bool HasEffect
        {
            // True once the effect stack holds at least one item.
            get { return _fxEffect.Count > 0; }
        }

        public bool FeatureMatrixSaveComposition
        {
            get
            {
                // True when no handler is available; otherwise the editor-timeline feature flag
                // decides.
                var ph = PublicInterface.Get<IPixieHandler>();
                if (ph == null)
                    return true;
                return ph.IsFeatureEnabled(PixieFeatureenum.cFeature_MSPZASM_EditorTimeline);
            }
        }

        public bool PanoramaVisible
        {
            get
            {
                IPixieHandler handler = PublicInterface.Get<IPixieHandler>();
                // Panorama shows only if the feature is enabled, the stored flag is set and the
                // category is Video.
                if (!handler.IsFeatureEnabled(PixieFeatureenum.cPanorama))
                    return false;
                return _panoramaVisible && EffectCategories == SourceCategories.Video;
            }
            set
            {
                if (_panoramaVisible != value)
                {
                    _panoramaVisible = value;
                    OnPropertyChanged("PanoramaVisible");
                }
            }
        }

        public bool PanAndZoomVisible
        {
            get
            {
                // Like PanoramaVisible, but without a feature check.
                return _panAndZoomVisible && EffectCategories == SourceCategories.Video;
            }
            set
            {
                if (_panAndZoomVisible != value)
                {
                    _panAndZoomVisible = value;
                    OnPropertyChanged("PanAndZoomVisible");
                }
            }
        }

        public bool IsCorrectionsVis
        {
            get { return _isCorrectionsVis; }
            set
            {
                if (_isCorrectionsVis != value)
                {
                    _isCorrectionsVis = value;
                    OnPropertyChanged("IsCorrectionsVis");
                }
            }
        }

        public bool IsPropertyVis
        {
            get
            {
                // The stored flag only counts in the Video category.
                return _isPropertyVis && EffectCategories == SourceCategories.Video;
            }
            set
            {
                if (value != _isPropertyVis)
                {
                    _isPropertyVis = value;
                    OnPropertyChanged("IsPropertyVis");
                }
            }
        }

        public bool IsChannelMixerVis
        {
            // The channel mixer counts only in the Audio category.
            get { return _isChannelMixerVis && EffectCategories == SourceCategories.Audio; }
            set
            {
                if (_isChannelMixerVis != value)
                {
                    _isChannelMixerVis = value;
                    OnPropertyChanged("IsChannelMixerVis");
                }
            }
        }

        private bool _IsEffectVis;
        public bool IsEffectVis
        {
            get { return _IsEffectVis; }
            set
            {
                if (_IsEffectVis != value)
                {
                    _IsEffectVis = value;
                    OnPropertyChanged("IsEffectVis");
                }
            }
        }

        public bool IsTransitionVis
        {
            get { return _IsTransitionVis; }
            set
            {
                if (_IsTransitionVis != value)
                {
                    _IsTransitionVis = value;
                    OnPropertyChanged("IsTransitionVis");
                }
            }
        }

        public bool IsColorVis
        {
            get
            {
                IPixieHandler handler = PublicInterface.Get<IPixieHandler>();

                // Needs the stored flag, the colour-manager feature and the Video category all
                // together.
                return _isColorVis && handler.IsFeatureEnabled(PixieFeatureenum.cColorManager)
                                    && EffectCategories == SourceCategories.Video;
            }
            set
            {
                if (_isColorVis != value)
                {
                    _isColorVis = value;
                    OnPropertyChanged("IsColorVis");
                }
            }
        }

        public bool CanDisplayPanAndZoom
        {
            get
            {
                var ph = PublicInterface.Get<IPixieHandler>();
                // True only for SKU codes A and B.
                return ph.SKU == PixieSKUCode.A || ph.SKU == PixieSKUCode.B;
            }
        }

        public bool VideoVisible
        {
            get { return _videoVisible; }
            set
            {
                if (_videoVisible != value)
                {
                    _videoVisible = value;
                    OnPropertyChanged("VideoVisible");
                }
            }
        }

        public bool AudioVisible
        {
            get { return _audioVisible; }
            set
            {
                if (_audioVisible != value)
                {
                    _audioVisible = value;
                    OnPropertyChanged("AudioVisible");
                }
            }
        }

     

        public bool IsEditClip
        {
            get { return _isEditClip; }
            set
            {
                if (_isEditClip != value)
                {
                    _isEditClip = value;
                    OnPropertyChanged("IsEditClip");
                }
            }
        }

        public bool IsEditTransIn
        {
            get { return _isEditTransIn; }
            set
            {
                if (_isEditTransIn != value)
                {
                    _isEditTransIn = value;
                    OnPropertyChanged("IsEditTransIn");
                }
            }
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
        }

        public uint ClipIndex
        {
            get { return _clipIndex; }
        }


        private bool _isSelectedEditorTab;
        public bool IsSelectedEditorTab
        {

            get { return _isSelectedEditorTab; }
            set
            {
                if (_isSelectedEditorTab != value)
                {
                    _isSelectedEditorTab = value;
                    OnPropertyChanged("IsSelectedEditorTab");
                }
            }
        }

        private bool _isEditorTabFloat;
        public bool IsEditorTabFloat
        {

            get { return _isEditorTabFloat; }
            set
            {
                if (_isEditorTabFloat != value)
                {
                    _isEditorTabFloat = value;
                    OnPropertyChanged("IsEditorTabFloat");
                }
            }
        }


        public IBaseClip Clip
        {
            // Null when there is no source; otherwise the source is viewed as an IBaseClip.
            get { return _source == null ? null : (IBaseClip)_source.As<IBaseClip>(); }
        }

        public bool ShowEffectLibrary
        {
            get
            {
                // An empty record view never shows the library. On the effect and transition tabs
                // it shows only while a search pattern is set; on other tabs it follows
                // ShowingQuickEffects.
                var show = M_EffectLib.AssetRecordView.Count > 0 &&
                    (IsEffectEditorMode || IsTransitionOutMode || IsTransitionInMode ?
                        M_EffectLib.CurrentViewFilter.SearchPattern != null : ShowingQuickEffects);
                return show;
            }
        }

        public bool IsCategoriesVisible
        {
            get
            {
                // Categories show on the effect tab in any category, and on the transition tabs
                // only in Video.
                if (IsEffectEditorMode)
                {
                    return true;
                }
                if(EffectCategories == SourceCategories.Video && (IsTransitionInMode || IsTransitionOutMode))
                {
                    return true;
                }
                return false;
            }
        }

        private string _CurretEffectName;
        public string CurretEffectName
        {
            get { return _CurretEffectName; }
            set { _CurretEffectName = value; OnPropertyChanged("CurretEffectName"); }
        }

        private string _CurretEffectDescription;
        public string CurretEffectDescription
        {
            get { return _CurretEffectDescription; }
            set { _CurretEffectDescription = value; OnPropertyChanged("CurretEffectDescription"); }
        }

        private FxCategoriesCollection _Categories;
        public FxCategoriesCollection Categories
        {
            get { return _Categories; }

            set
            {
                if (_Categories != value)
                {
                    _Categories = value;
                    OnPropertyChanged("Categories");
                }
            }
        }

        public double OpacityFadeIn
        {
            get
            {
                // The fade being edited is drawn at full opacity and the other one at 0.6.
                if (_curEditEffect == CurEditEffectType.TransitionIn)
                    return 1.0;
                else
                    return 0.6;
            }
        }

        public double OpacityFadeOut
        {
            get
            {
                if (_curEditEffect == CurEditEffectType.TransitionOut)
                    return 1.0;
                else
                    return 0.6;
            }
        }

        public bool AdjustFadeIn
        {
            get
            {
                // AdjustFadeIn and AdjustFadeOut are always opposites, both derived from
                // IsEditTransIn.
                return IsEditTransIn;
            }
        }

        public bool AdjustFadeOut
        {
            get
            {
                return !IsEditTransIn;
            }
        }

        public ICommand SeekCommand
        {
            get { return _seekCmd; }
        }

        // whether the media editor is in effect editor mode
        public bool IsEffectEditorMode
        {
            // True only on the Effect tab; the two transition checks below test their own tab the
            // same way.
            get { return _curEditEffect == CurEditEffectType.Effect; }
        }

        public bool IsTransitionOutMode
        {
            get
            {
                return _curEditEffect == CurEditEffectType.TransitionOut;
            }
        }
        public bool IsTransitionInMode
        {
            get
            {
                return _curEditEffect == CurEditEffectType.TransitionIn;
            }
        }

        private bool _isKeyframeExpand = true;
        public bool IsKeyframeExpand
        {
            get { return _isKeyframeExpand; }
            set
            {
                if (_isKeyframeExpand != value)
                {
                    // Expansion is pushed into the property bags of the effect editor, the
                    // formatter and the transition editor; both editors are cast to
                    // EffectPropertyModel to reach TheBag.
                    _isKeyframeExpand = value;
                    OnPropertyChanged("IsKeyframeExpand");
                    // The range control's visibility depends on this flag, so it is announced too.
                    OnPropertyChanged("IsRangeControlVis");
                    if (EffectEditor != null)
                        SetValuePropertyKeyframeExpand(((Braveren.NGStudio.EditorComponents.ClipEditorComponents.EffectPropertyModel)EffectEditor).TheBag, value);
                    RefreshExpandState();
                    SetValuePropertyKeyframeExpand(_formatOpBag.TheBag, IsKeyframeExpand);
                    SetValuePropertyKeyframeExpand(((Braveren.NGStudio.EditorComponents.ClipEditorComponents.EffectPropertyModel)M_TransitionEditor).TheBag, IsKeyframeExpand);
                }
            }
        }

        private bool _isExpandEnable = true;
        public bool IsExpandEnable
        {
            get { return _isExpandEnable; }
            set
            {
                if (_isExpandEnable != value)
                {
                    _isExpandEnable = value;
                    OnPropertyChanged("IsExpandEnable");
                    // The expand state is recomputed whenever expansion is enabled or disabled.
                    RefreshExpandState();
                }
            }
        }

        public Dispatcher UIDispatcher
        {
            get { return _uiDispatcher; }
            set { _uiDispatcher = value; }
        }

        // effects

        private TimelineFxCollection _fxProperty = new TimelineFxCollection();
        public TimelineFxCollection FxProperty
        {
            get { return _fxProperty; }
        }

        public int SelectedPropertyIdx
        {
            // Always reads 0; the setter ignores the value and only raises the change notice.
            get { return 0; }
            set
            {
                OnPropertyChanged("SelectedPropertyIdx");
            }
        }

        private TimelineFxCollection _fxCorrections = new TimelineFxCollection();
        public TimelineFxCollection FxCorrections
        {
            get { return _fxCorrections; }
        }

        private TimelineFxCollection _fxColor = new TimelineFxCollection();
        public TimelineFxCollection FxColor
        {
            get { return _fxColor; }
        }

        private TimelineFxCollection _fxPanorama = new TimelineFxCollection();
        public TimelineFxCollection FxPanorama
        {
            get { return _fxPanorama; }
        }

        public int SelectedColorsIdx
        {
            get { return _selectedColorsIdx; }
            set
            {
                // -1 is ignored, so clearing the selection keeps the last colour choice; a real
                // change rebuilds the effect editor after notifying.
                if (_selectedColorsIdx != value && value != -1)
                {
                    _selectedColorsIdx = value;
                    OnPropertyChanged("SelectedColorsIdx");
                    RebuildEffectEditor();
                }
            }
        }

        TimelineFxCollection _fxChannelMixer = new TimelineFxCollection();
        public TimelineFxCollection FxChannelMixer
        {
            get { return _fxChannelMixer; }
        }

        #endregion
    }

}
