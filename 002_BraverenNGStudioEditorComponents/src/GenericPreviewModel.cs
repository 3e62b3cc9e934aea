/*
 * Wraps an inherited media player (M_Player) and transport (M_Transport) as a bindable preview
 * model. Most properties read or write straight through to one of those two objects. The
 * overridden PlayerPropertyChanged and TransportPropertyChanged handlers re-raise a chosen set of
 * their change notices under the same names, so bindings on this model refresh. Its own state is a
 * handful of flags for trim focus, dual mode, dirty clip and the color-corrector and HSL overlays;
 * the notifying ones raise PropertyChanged only on a real change. The effect handlers store the
 * incoming value first and then set the matching flag, and Speed turns the transport's jog/shuttle
 * speed into a translated label.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class GenericPreviewModel : PreviewMediaPlayerModel, IGenericPreviewModel, IPreviewModelAssetInfo, IFeatureService
    {
 
        // Variables
        #region Variables  
        private Visibility _isSpeedShow = Visibility.Collapsed;
        /// <summary>
        /// Write-only: the delegate is handed straight to M_Transport and this model keeps no copy,
        /// so it cannot be read back here.
        /// </summary>
        public ExecuteJumpDelegate OnExecuteJump { set { M_Transport.OnExecuteJump = value; } }
        private bool _isClipDirty;
        private bool _isFocusedTrimPoint;
        private bool _isDualMode;
        /// <summary>
        /// Cache for IsFeatureEnabled; null until the first successful lookup.
        /// </summary>
        private IPixieHelper _isFeatureEnabled;      

        private bool _isColorSelectArea;
        private bool _isColorBasicWhiteBalance;
        private bool _isHSLAdjust;
        private bool _isFloat;
        #endregion
        // Events 
        #region Events
        public event TransPortGetStartEndEventHandler GetStartEnd
        {
            // Handlers are attached to and removed from M_Transport itself; this model holds no
            // invocation list of its own for this event.
            add { this.M_Transport.GetStartEnd += value; }
            remove { this.M_Transport.GetStartEnd -= value; }
        }

        /// <summary>
        /// Raised only through NotifyClipPropertyChanged.
        /// </summary>
        public virtual event ClipPropertyChangedEventHandler ClipPropertyChanged;
        #endregion
        // PropertyChanged   
        #region PropertyChanged
        protected override void PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base handling runs first; the switch then re-raises only these four names, because
            // Player, IsVideo, HasAudio and VideoMode here are pass-through getters with no notice
            // of their own. Any other name stops at the base.
            base.PlayerPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "Player":
                    OnPropertyChanged("Player");
                    break;
                case "IsVideo":
                    OnPropertyChanged("IsVideo");
                    break;
                case "HasAudio":
                    OnPropertyChanged("HasAudio");
                    break;
                case "VideoMode":
                    OnPropertyChanged("VideoMode");
                    break;
            }
        }
        protected override void TransportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same pattern as PlayerPropertyChanged, applied to the transport's notices.
            base.TransportPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case "Peaks":
                    OnPropertyChanged("Peaks");
                    break;
                case "WantSeekPosition":
                    OnPropertyChanged("WantSeekPosition");
                    break;
                case "JogShuttleSpeed":
                    // Raising IsSpeedShow twice, first as Collapsed and then as Visible, means
                    // every speed change shows listeners a hide-then-show transition even when the
                    // indicator is already visible. Speed is raised last, so the new label is read
                    // after the indicator becomes visible.
                    _isSpeedShow = Visibility.Collapsed;
                    OnPropertyChanged("IsSpeedShow");
                    _isSpeedShow = Visibility.Visible;
                    OnPropertyChanged("IsSpeedShow");
                    OnPropertyChanged("Speed");
                    break;
            }
        }
        #endregion
        //  Properties
        #region Properties
        public Visibility IsSpeedShow { get { return _isSpeedShow; } }
        /// <summary>
        /// Maps JogShuttleSpeed to a translation key by testing thresholds in ascending order, each
        /// with 0.0001 added so a value exactly on a step, or a hair above it, still picks that
        /// step. Positive speeds between steps take the next step up: 3.0 fails &lt; 2.0001, passes
        /// &lt; 4.0001 and gives Speed_Four. Negative speeds take the step nearer zero, so -3.0
        /// gives Speed_Negative_Two.
        /// </summary>
        public string Speed
        {
            get
            {
                if (M_Transport.JogShuttleSpeed < (-8.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_Eight");
                }
                else if (M_Transport.JogShuttleSpeed < (-4.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_Four");
                }
                else if (M_Transport.JogShuttleSpeed < (-2.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_Two");
                }
                else if (M_Transport.JogShuttleSpeed < (-1.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_One");
                }
                else if (M_Transport.JogShuttleSpeed < (-0.5 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_A_Half");
                }
                else if (M_Transport.JogShuttleSpeed < (-0.25 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_One_Fourth");
                }
                else if (M_Transport.JogShuttleSpeed < (-0.125 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Negative_One_Eighth");
                }
                else if (M_Transport.JogShuttleSpeed < (0.0 + 0.0001))
                {
                    // Reached for speed 0 and for any negative speed above -0.1249, e.g. -0.1, so
                    // very slow reverse shows no label.
                    return "";
                }
                else if (M_Transport.JogShuttleSpeed < (0.125 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_One_Eighth");
                }
                else if (M_Transport.JogShuttleSpeed < (0.25 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_One_Fourth");
                }
                else if (M_Transport.JogShuttleSpeed < (0.5 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_A_Half");
                }
                else if (M_Transport.JogShuttleSpeed < (1.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_One");
                }
                else if (M_Transport.JogShuttleSpeed < (2.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Two");
                }
                else if (M_Transport.JogShuttleSpeed < (4.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Four");
                }
                else if (M_Transport.JogShuttleSpeed < (8.0 + 0.0001))
                {
                    return StringTranslator.GetString("TimelineEditorPreview.Speed_Eight");
                }
                else
                {
                    // Speeds of 8.0001 or more fall through every step and also show no label.
                    return "";
                }
            }
        }
        
        public bool IsClipDirty
        {
            get { return _isClipDirty; }
            // Notifies only on a real change, so setting the same value again is silent.
            set { if (_isClipDirty != value) { _isClipDirty = value; OnPropertyChanged("IsClipDirty"); } }
        }
        /// <summary>
        /// Each read walks the parents again through FindParentModel, and the as-cast yields null
        /// when nothing of that type comes back; the same holds for the next two properties.
        /// </summary>
        public TimelineModel TimelineModel { get { return FindParentModel(typeof(TimelineModel), true) as TimelineModel; } }
        public MaskEditorModel MaskModel { get { return FindParentModel(typeof(MaskEditorModel), true) as MaskEditorModel; } }
        public TimelineMediaEditorModel TimelineMediaModel { get { return FindParentModel(typeof(TimelineMediaEditorModel), true) as TimelineMediaEditorModel; } }
        public bool IsTrimMode
        {
            get
            {
                return M_Transport.IsTrimMode;
            }
            set
            {
                // The value lives in M_Transport. ShowTrimModeFrame is raised too because its
                // default getter derives from IsTrimMode, and an override still receives that
                // notice.
                if (M_Transport.IsTrimMode != value)
                {
                    M_Transport.IsTrimMode = value;
                    OnPropertyChanged("IsTrimMode");
                    OnPropertyChanged("ShowTrimModeFrame");
                }
            }
        }

        public bool IsFocusedTrimPoint
        {
            get
            {
                return this._isFocusedTrimPoint;
            }
            set
            {
                if (this._isFocusedTrimPoint != value)
                {
                    this._isFocusedTrimPoint = value;
                    this.OnPropertyChanged("IsFocusedTrimPoint");
                }
            }
        }

        public virtual bool ShowTrimModeFrame
        {
            get
            {
                return this.IsTrimMode;
            }
        }

        /// <summary>
        /// These two notify only through the forwarding in PlayerPropertyChanged.
        /// </summary>
        public bool IsVideo { get { return M_Player.IsVideo; } }
        public bool HasAudio { get { return M_Player.HasAudio; } }

        public bool VideoMode
        {
            get { return M_Player.VideoMode; }
            // The setter raises nothing itself; bindings learn of the change only when M_Player
            // reports "VideoMode" through PlayerPropertyChanged.
            set { M_Player.VideoMode = value; }
        }

        public bool IsDualMode
        {
            get { return _isDualMode; }
            set
            {
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                }
            }
        }
        public IPlayer Player { get { return M_Player.Player; } }
        #endregion
        // Method 
        #region Method
        public void SuspendClose()
        {
            M_Player.SuspendClose();
        }
        public void Unload()
        {
            // The document is closed before the player is unloaded.
            CloseDocument();
            M_Player.Unload();
        }
        public void Suspend()
        {
            M_Player.Suspend();
        }

        public void Resume()
        {
            M_Player.Resume();
        }
        public void SetSeekMonitor(eSeekMonitor seekMonitor)
        {
            // Writes to the IPlayer returned by the Player property, not to M_Player;
            // SetSimulateMode below does the same.
            this.Player.SeekMonitor = seekMonitor;
        }

        public void SetSimulateMode(eSimulateMode simulateMode)
        {
            this.Player.SimulateMode = simulateMode;
        }
        #endregion
        // IGenericPreussModle register
        #region IGenericPreussModle register
        string IPreviewModelAssetInfo.DBAssetTypeName
        {
            // Explicit implementation that returns the inherited DBAssetTypeName, reachable only
            // through IPreviewModelAssetInfo.
            get { return base.DBAssetTypeName; }
        }
        public IBaseClip Clip { get { return M_Player.Clip; } }
        
        /// <summary>
        /// Casts the transport's WantSeekPosition to double; its change notice arrives through
        /// TransportPropertyChanged.
        /// </summary>
        public double WantSeekPosition { get { return (double)M_Transport.WantSeekPosition; } }
        public PlaybackQuality PlaybackQualityMode
        {
            get { return M_Player.PlaybackQualityMode; }
            set { M_Player.PlaybackQualityMode = value; }
        }
        public bool EnableDoubleClick
        {
            get { return M_Player.EnableDoubleClick; }
            set { M_Player.EnableDoubleClick = value; }
        }
        public virtual VideoFormat VideoFormat
        {
            get { return M_Transport.VideoFormat; }
            set
            {
                // Unlike the flag setters, this raises VideoFormat on every set, even when the
                // value is unchanged.
                M_Transport.VideoFormat = value;
                OnPropertyChanged("VideoFormat");
            }
        }
        public float[] Peaks
        {
            // The value comes from Player, while its "Peaks" notice is forwarded from the
            // transport in TransportPropertyChanged.
            get { return Player.Peaks; }
        }
        #endregion

        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                // Resolves IPixieHelper through PublicInterface on first read and caches it. If
                // the lookup returns null, nothing is cached and the next read tries again.
                return this._isFeatureEnabled ?? (this._isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }


        public void NotifyClipPropertyChanged(UInt32 uTrackIndex, UInt32 uClipIndex, OperatorInterpolationAction[] actions, bool commit)
        {
            // With no subscribers the call does nothing; otherwise the arguments are passed on
            // unchanged.
            if (this.ClipPropertyChanged != null)
            {
                this.ClipPropertyChanged.Invoke(uTrackIndex, uClipIndex, actions, commit);
            }
        }

        #region Effect

        #region Color Correctors
        public bool IsColorSelect
        {
            // Derived from the two flags below and has no field of its own, so both of their
            // setters also raise IsColorSelect.
            get { return this.IsColorSelectArea || this.IsColorBasicWhiteBalance; }
        }

        #region Select Area
        public bool IsColorSelectArea
        {
            get { return this._isColorSelectArea; }
            set
            {
                if (this._isColorSelectArea != value)
                {
                    this._isColorSelectArea = value;
                    this.OnPropertyChanged("IsColorSelectArea");
                    this.OnPropertyChanged("IsColorSelect");
                }
            }
        }

        /// <summary>
        /// Plain auto-property; setting it raises no notice.
        /// </summary>
        public ValuePropertyBinary ColorValue { get; set; }
        public void EffectColorSelectArea(object sender, EffectColorSelectAreaEventArgs args)
        {
            // The value is stored before the flag, so a listener reacting to IsColorSelectArea
            // reads the new ColorValue. If the flag is already true, only the value changes and no
            // notice is raised.
            this.ColorValue = args.Value;
            this.IsColorSelectArea = true;
        }
        public void ResetIsColorSelectArea()
        {
            // Changes no field; it only re-raises the flag notices so bindings re-read the current
            // values.
            this.OnPropertyChanged("IsColorSelectArea");
            this.OnPropertyChanged("IsColorSelect");
        }
        #endregion

        #region White Balance

        public bool IsColorBasicWhiteBalance
        {
            get { return this._isColorBasicWhiteBalance; }

            set
            {


                if (this._isColorBasicWhiteBalance != value)
                {
                    this._isColorBasicWhiteBalance = value;
                    this.OnPropertyChanged("IsColorBasicWhiteBalance");
                    this.OnPropertyChanged("IsColorSelect");
                }
            }
        }

        public WhiteBalanceSelectorValueProperty WhiteBalanceValue { get; set; }
        public void EffectColorBasicWhiteBalance(object sender, EffectColorBasicWhiteBalanceEventArgs args)
        {
            // Same order as EffectColorSelectArea: value first, then flag, with no notice when the
            // flag was already set.
            this.WhiteBalanceValue = args.Value;
            this.IsColorBasicWhiteBalance = true;
        }
        public void ResetIsColorBasicWhiteBalance()
        {
            // As in ResetIsColorSelectArea, no state changes here.
            this.OnPropertyChanged("IsColorBasicWhiteBalance");
            this.OnPropertyChanged("IsColorSelect");
        }
        #endregion

        /// <summary>
        /// Not part of IsColorSelect, so its setter raises only its own name.
        /// </summary>
        public bool IsHSLAdjust
        {
            get { return this._isHSLAdjust; }
            set
            {
                if (this._isHSLAdjust != value)
                {
                    this._isHSLAdjust = value;
                    this.OnPropertyChanged("IsHSLAdjust");
                }
            }
        }

        public ValuePropertyBinary HSLValue { get; set; }
        public void ColorHSLAdjust(object sender, ColorHSLAdjustEventArgs args)
        {
            // Value first, then flag, as in the color-corrector handlers.
            this.HSLValue = args.Value;
            this.IsHSLAdjust = true;
        }
        public void ResetIsHSLAdjust()
        {
            this.OnPropertyChanged("IsHSLAdjust");
        }

        #endregion
        #endregion

        public bool IsFloat
        {
            get
            {
                return this._isFloat;
            }
            set
            {
                // Stored without any change notice, so bindings will not see updates.
                this._isFloat = value;
            }
        }
    } 
}
