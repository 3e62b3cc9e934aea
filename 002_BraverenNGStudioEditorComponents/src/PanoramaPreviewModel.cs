/*
 * Drives a panorama preview for one clip by wrapping a PanoramaPlayer and the PanoramaInlay it
 * hands out, and exposes both to WPF bindings through property-change notifications. The
 * constructor wires the player, the inlay and a static countdown event together. SetClip is
 * reached through the PanoramaClip setter: it closes the player, reopens it on the clip's media
 * path with EffectId, CommandSequence and Idx, pushes time-freeze points and picks a view size.
 * Those properties, plus Sequence, TrackIndex, ClipIndex and VideoFormat, therefore need their
 * values before a clip is assigned. StartPos, EndPos and Property write straight through to the
 * player, and the play, seek and scrub commands call into the same player.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.PluginSDK;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Core;
using Braveren.PinnacleServices.Interfaces;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PanoramaPreviewModel : Model, IPanoramaPreviewModel
    {
        private PanoramaInlay _inlayView;
        private PanoramaPlayer _player;
        /// <summary>
        /// Fixed in the constructor. True selects the single-window inlay, hooks the inlay's
        /// Unloaded handler and skips the countdown on play. It also lets a null PanoramaClip pass
        /// on into SetClip.
        /// </summary>
        private bool _isViewMode;
        private bool _isPanoramaSourceView;
        /// <summary>
        /// Set when StartPos or EndPos really changes, so the next PanoramaClip assignment reopens
        /// the player even for the same clip; every PanoramaClip assignment clears it again.
        /// </summary>
        private bool _posChanged;
        private IBaseClip _panoramaClip;
        private IOperatorProperty _property;

        private double _pan = 0.0;
        private double _tilt = 0.0;
        private double _fov = 120.0;

        //ViewMode:单窗口还是双窗口
        private bool _isDualMode = true;
        private VideoFormat _videoFormat = new VideoFormat();
        /// <summary>
        /// Defaults to true and changes only through IsCountDownOnTrue. While it is true and the
        /// model is not in view mode, the play command starts the inlay's countdown instead of
        /// playing, and playback begins when OnCountdownComplete runs.
        /// </summary>
        private bool _isCountDownOnTrue = true;

        public PanoramaInlay InlayView
        {
            get
            {
                return _inlayView;
            }
            set
            {
                _inlayView = value;
                OnPropertyChanged("InlayView");
            }
        }

        public PanoramaPlayer Player
        {
            get
            {
                return _player;
            }
        }

        public bool IsViewMode
        {
            get
            {
                return _isViewMode;
            }
        }

        public bool IsPanoramaSourceView
        {
            get
            {
                return _isPanoramaSourceView;
            }
        }
        //Playback Mode
        public PanoramaPreviewModel(PanoramaPlayer player, bool isViewMode, bool isPanoramaSourceView)
        {
            _isViewMode = isViewMode;
            _isPanoramaSourceView = isPanoramaSourceView;

            _player = player;

            // The handler is removed in Shutdown, as is the static countdown event subscribed
            // below.
            _player.PropertyChanged += OnPlayerPropertyChanged;

            // The inlay comes from the player, which is given the same isViewMode flag, so both
            // agree on single- or dual-window layout. Loaded is hooked in both modes, but Unloaded
            // only in view mode.
            _inlayView = _player.GetInlay(isViewMode);//ture 为单窗口
            _inlayView.Loaded += _inlayView_Loaded;
            if (_isViewMode)
            {//单窗口
                _inlayView.Unloaded += _inlayView_Unloaded;
            }

            // Because the event is static, every model still subscribed runs OnCountdownComplete
            // when it is raised, whichever inlay started the countdown.
            CountdownControl.PanoramaCountdownCallBackEvent += OnCountdownComplete;


            // The backing fields are declared in the commands region; each command calls the
            // matching Execute method with the binding's parameter.
            _playCmd = new ModelCommand(ExecuteTogglePlay);
            _seekCmd = new ModelCommand(ExecuteSeek);
            _scrubbeCmd = new ModelCommand(ExecuteScrubbe);
        }

        public override bool Shutdown()
        {
            _player.PropertyChanged -= OnPlayerPropertyChanged;
            CountdownControl.PanoramaCountdownCallBackEvent -= OnCountdownComplete;

            return base.Shutdown();
        }

        private void OnCountdownComplete()
        {
            _player.Play();
        }

        /// <summary>
        /// Reseeks the player to CurTime when the inlay loads, but returns early when the inlay's
        /// Parent or Child is already loaded. SetClip sets CurTime to StartPos after a successful
        /// open.
        /// </summary>
        private void _inlayView_Loaded(object sender, RoutedEventArgs e)
        {
            if ((_inlayView.Parent != null) && _inlayView.Parent.IsLoaded)
                return;

            if ((_inlayView.Child != null) && _inlayView.Child.IsLoaded)
                return;

            _player.Seek(CurTime);
        }

        /// <summary>
        /// Hooked only in view mode. Reports the current Property through the PanoramaEffectChanged
        /// delegate, and is skipped when no delegate is set, the player is closed or no property is
        /// assigned.
        /// </summary>
        private void _inlayView_Unloaded(object sender, RoutedEventArgs e)
        {
            if ((PanoramaEffectChanged != null) && (_player.State != PanoramaStates.Closed) && (Property != null))
            {
                PanoramaEffectChanged(Property);
            }
        }

        /// <summary>
        /// Every call closes the player first. A clip that lacks ICategories or IMediaExtern, or
        /// whose Open fails, therefore leaves the player closed; a null clip also resets the inlay
        /// bitmap.
        /// </summary>
        public void SetClip(IBaseClip Clip)
        {
            _player.Close();//先关闭播放
            if (Clip == null)
            {
                _inlayView.InitIopBitmap();
                return;
            }

            IMediaObject mediaObject = null;

            ICategories target = Clip.As<ICategories>();
            if (target != null)
            {
                IMediaExtern mediaExtern = Clip.As<IMediaExtern>();
                if (mediaExtern != null && target != null)
                {
                    SourceCategories categories = target.Categories;
                    // If the COMPOSITE bit is among the clip's categories, the other bits are
                    // dropped, so the media object is requested for COMPOSITE alone; COMPOSITE
                    // combined with any other flag becomes plain COMPOSITE.
                    if ((categories & SourceCategories.COMPOSITE) > 0)
                        categories = SourceCategories.COMPOSITE;

                    mediaObject = mediaExtern.GetMediaObject(categories);

                    // A negative result from Open returns before the time-freeze points, the view
                    // size and CurTime are updated.
                    int ret = _player.Open(mediaObject.TargetPath, EffectId, CommandSequence, Idx);
                    if(ret < 0)
                        return ;

                    RefreshTimefreeze();

                    // The view size follows the format: a standard format gives 320x240, one
                    // matched by IsWideScreen21 gives 480x240, and any other gives 320x180.
                    if (VideoFormatPresets.IsStandard(VideoFormat))
                        _player.SetViewDim(320, 240);
                    else if (VideoFormatPresets.IsWideScreen21(VideoFormat))
                        _player.SetViewDim(480, 240);
                    else
                        _player.SetViewDim(320, 180);

                    // Resetting CurTime to the player's StartPos makes the Loaded handler seek to
                    // the clip's start.
                    CurTime = StartPos;
                }
               
            }

    
        }

        /// <summary>
        /// Also notifies DualModeButtonVisibility, which is computed from this value; assigning the
        /// current value raises nothing.
        /// </summary>
        public bool IsDualMode
        {
            get
            {
                return _isDualMode;
            }
            set
            {
                if (_isDualMode != value)
                {
                    _isDualMode = value;
                    OnPropertyChanged("IsDualMode");
                    OnPropertyChanged("DualModeButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Collapsed only in dual mode outside view mode; in view mode the button is always
        /// visible.
        /// </summary>
        public Visibility DualModeButtonVisibility
        {
            get
            {
                if (!IsViewMode && IsDualMode)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public Visibility TimeFreezeButtonVisibility
        {
            //Time Freeze buttons are enabled with PixieFeatureenum feature 173
            get
            {
                // The handler is fetched on every read. The button is collapsed when the
                // SQ_LOCAL_4ZONE_PREVIEW feature is off or in panorama source view, and visible
                // otherwise.
                IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();

                if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.SQ_LOCAL_4ZONE_PREVIEW))
                    return Visibility.Collapsed;

                if (!IsPanoramaSourceView)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns without touching the player when Sequence is null or not Valid. Otherwise it
        /// reads the time-freeze items of the clip at ClipIndex on the track at TrackIndex.
        /// </summary>
        public void RefreshTimefreeze()
        {
            if (Sequence == null || !Sequence.Valid)
                return;

            ITrack targetTrack = Sequence.GetTrack(TrackIndex);
            TimeFreezeItem[] items = SequenceHelper.GetTimeFreeze(targetTrack, ClipIndex);

            List<double> CloseTimeList = new List<double>();
            List<double> DurationList = new List<double>();

            if (items != null)
            {
                foreach (TimeFreezeItem item in items)
                {
                    // Starts and durations are multiplied by 1000 before they reach the player; an
                    // item with start 2.5 and duration 1 becomes 2500 and 1000.
                    CloseTimeList.Add(item.Start * 1000);//毫秒
                    DurationList.Add(item.Duration * 1000);//毫秒
                }
            }


            // With no items, the player still gets two empty arrays and a count of zero.
            _player.SetTimeFreeze(CloseTimeList.ToArray(), DurationList.ToArray(), CloseTimeList.Count);
        }

        /// <summary>
        /// Stored on the player itself, not on the model; only a real change sets _posChanged.
        /// </summary>
        public double StartPos
        {
            get 
            {
                return _player.StartPos;
            }
            set 
            {
                if (_player.StartPos != value)
                {
                    _player.StartPos = value;
                    _posChanged = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as StartPos: the value lives on the player, and a change forces the next
        /// PanoramaClip assignment to reopen the clip.
        /// </summary>
        public double EndPos
        {
            get
            {
                return _player.EndPos;
            }
            set
            {
                if (_player.EndPos != value)
                {
                    _player.EndPos = value;
                    _posChanged = true;
                }
            }
        }

        /// <summary>
        /// Outside view mode, a null clip only resets the inlay bitmap and keeps the previous clip
        /// reference. Otherwise a different clip, or the same clip after a StartPos or EndPos
        /// change, is stored and reopened through SetClip. Assigning the same clip with no position
        /// change only clears the flag.
        /// </summary>
        public IBaseClip PanoramaClip
        {
            get 
            { 
                return _panoramaClip; 
            }
            set
            {
                if( ( value == null ) && !_isViewMode )
                {
                    _inlayView.InitIopBitmap();
                }
                else if( _panoramaClip != value || _posChanged )
                {
                    _panoramaClip = value;
                    SetClip(_panoramaClip);
                    OnPropertyChanged("PanoramaClip");
                }
 
                _posChanged = false;
            }
        }

        public ISequence Sequence
        {
            get;
            set;
        }

        public double CurTime
        {
            get;
            set;
        }

        public uint TrackIndex
        {
            get;
            set;
        }

        public uint ClipIndex
        {
            get;
            set;
        }

        /// <summary>
        /// FrameLength reaches the player even while it is closed. The view size changes only for
        /// an open player, and this setter distinguishes only standard (320x240) from every other
        /// format (320x180).
        /// </summary>
        public VideoFormat VideoFormat
        {
            get 
            { 
                return _videoFormat; 
            }
            set
            {
                _videoFormat = value;
                _player.FrameLength = (double)_videoFormat.FrameLength;
                if (_player.State == PanoramaStates.Closed)
                    return;

                if (VideoFormatPresets.IsStandard(VideoFormat))
                    _player.SetViewDim(320, 240);
                else
                    _player.SetViewDim(320, 180);
            }
        }

        /// <summary>
        /// Only a real change is forwarded to the player and announced to bindings; UpdateProperty
        /// also goes through this setter.
        /// </summary>
        public IOperatorProperty Property 
        {
            get
            {
                return _property;
            }
            set
            {
                if (_property != value)
                {
                    _property = value;
                    _player.Property = value;
                    OnPropertyChanged("Property");
                }
            }
            
        }

        public ICommandSequence CommandSequence
        {
            get;
            set;
        }

        public ID EffectId
        {
            get;
            set;
        }

        public int Idx
        {
            get;
            set;
        }

        /// <summary>
        /// A single delegate slot, not an event, so assigning it replaces any earlier handler.
        /// Within this class it is invoked only from the inlay's Unloaded handler.
        /// </summary>
        public PanoramaEffectChangedEventHandler PanoramaEffectChanged
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds the keyframes unless a keyframe drag is in progress, then refreshes the inlay.
        /// A player that is not Playing is then reseeked to its own Position so the frame is drawn
        /// again.
        /// </summary>
        public void UpdateProperty(IOperatorProperty property)
        {
            Property = property;
            if( !_player.Keyframes.IsDraging )
                _player.UpdateKeyFrames(true, false);

            _player.UpdateInlayView(property);
            if (_player.State != PanoramaStates.Playing)
                _player.Seek(_player.Position);
        }

        /// <summary>
        /// Hands the given property and the currently held Property, in that order, to the
        /// ICustomFormatterSupport service; the model's own state is not changed here.
        /// </summary>
        public void UpdatePropertyFormat(IOperatorProperty property)
        {
            ICustomFormatterSupport formatSupport = PublicInterface.Get<ICustomFormatterSupport>();
            formatSupport.Update360EffectVideoFormat(property, Property);
        }

        /// <summary>
        /// Does nothing unless the player is Playing.
        /// </summary>
        public void Stop()
        {
            if (_player.State == PanoramaStates.Playing)
                _player.Stop();
        }

        /// <summary>
        /// The only way to change the countdown flag; the new setting takes effect on the next play
        /// command.
        /// </summary>
        public void IsCountDownOnTrue(bool isOn)
        {
            _isCountDownOnTrue = isOn;
        }

        /// <summary>
        /// Pan, Tilt and Fov only hold values on the model: their setters do not forward anything
        /// to the player or notify bindings.
        /// </summary>
        public double Pan
        {
            get
            {
                return _pan;
            }
            set
            {
                if (_pan != value)
                {
                    _pan = value;
                }
            }
        }
        public double Tilt
        {
            get
            {
                return _tilt;
            }
            set
            {
                if (_tilt != value)
                {
                    _tilt = value;
                }
            }
        }
        public double Fov
        {
            get
            {
                return _fov;
            }
            set
            {
                if (_fov != value)
                {
                    _fov = value;
                }
            }
        }

        /// <summary>
        /// Relays only the TimeFreezes and ChangePresetToCustom notifications from the player,
        /// under the same names; other player changes are ignored here.
        /// </summary>
        public void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TimeFreezes")
            {
                OnPropertyChanged("TimeFreezes");
            }
            else if (e.PropertyName == "ChangePresetToCustom")
            {
                OnPropertyChanged("ChangePresetToCustom");
            }
        }
        #region commands

        private ModelCommand _playCmd;
        public System.Windows.Input.ICommand PlayCommand
        {
            get
            {
                return _playCmd;
            }
        }

        /// <summary>
        /// Pauses when the player is playing. Otherwise, with the countdown flag on and outside
        /// view mode, it starts the inlay countdown and leaves playback to OnCountdownComplete; in
        /// the other cases it plays at once.
        /// </summary>
        protected virtual void ExecuteTogglePlay(object parameter)
        {
            if (_player.State == PanoramaStates.Playing)
            {
                _player.Pause();
            }
            else
            {
                if( _isCountDownOnTrue && !_isViewMode )
                    InlayView.CountDownStart();
                else
                    _player.Play();
            }
        }

        private ModelCommand _seekCmd;
        public System.Windows.Input.ICommand SeekCommand
        {
            get
            {
                return _seekCmd;
            }
        }

        /// <summary>
        /// Codes 1 to 4 map to rewind, frame back, frame forward and forward, and any other code
        /// does nothing. A string such as "3" is parsed, and a double is rounded, so 2.6 becomes 3.
        /// A non-numeric string throws from Convert.ToInt32, and other types leave direction at 0.
        /// </summary>
        protected virtual void ExecuteSeek(object parameter)
        {
            int direction = 0;
            if (parameter is string)
                direction = Convert.ToInt32(parameter);
            else if (parameter is int || parameter is double)
                direction = Convert.ToInt32(parameter);

            switch (direction)
            {
                case 1:
                    _player.Rewind();
                    break;

                case 2:
                    _player.FrameBack();
                    break;

                case 3:
                    _player.FrameForward();
                    break;

                case 4:
                    _player.Forward();
                    break;
            }

            return;
        }

        private ModelCommand _scrubbeCmd;
        public System.Windows.Input.ICommand ScrubbeCommand
        {
            get
            {
                return _scrubbeCmd;
            }
        }

        /// <summary>
        /// The parameter is an offset from StartPos, not an absolute time: with StartPos 10 and
        /// parameter 2.5 the player seeks to 12.5. Types other than string, int or double are
        /// ignored.
        /// </summary>
        protected virtual void ExecuteScrubbe(object parameter)
        {
            double pos = 0.0;

            if (parameter is string)
                pos = Convert.ToDouble(parameter as string);
            else if (parameter is int || parameter is double)
                pos = Convert.ToDouble(parameter);
            else
                return;

            _player.Seek(pos + StartPos);
        }

        /// <summary>
        /// These two calls bracket a slider drag, so each StartZoomTick is expected to be followed
        /// by an EndZoomTick.
        /// </summary>
        public void OnSliderDragStarted()
        {
            _player.StartZoomTick();
        }

        public void OnSliderDragCompleted()
        {
            _player.EndZoomTick();
        }

        #endregion
    }
}
