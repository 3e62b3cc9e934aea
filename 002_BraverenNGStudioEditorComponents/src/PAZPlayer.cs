/*
 * Drives a native pan-and-zoom preview player identified by a numeric handle and exposes its
 * state, time range, view and keyframes as bindable properties. InitTime derives the clip's source
 * range from a track, widened by its overlaps, and Open hands that range to the native player.
 * Transport calls (Play, Pause, Stop, Seek) move State and VisiblePosition together, and each
 * position change is forwarded, relative to RangeStart, to the shared KeyframedParametersList.
 * Keyframe edits go through PAZWrapper, after which UpdateKeyFrames rebuilds the list from the
 * four parameters of Property. Edits made during playback are flagged and handed to
 * SynchronizeLastkeyframe once playback pauses.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PAZPlayer : INotifyPropertyChanged
    {
        public bool IsClickPlay
        { get { return _isClickPlay; } set { _isClickPlay = value;} }
        private bool _isClickPlay;
        /// <summary>
        /// Starts Closed, so Play, Stop and Seek do nothing to the native player until Open
        /// succeeds.
        /// </summary>
        private PAZStates state = PAZStates.Closed;
        private PAZSettings settings = new PAZSettings();
        /// <summary>
        /// Handle returned by PAZCDC2Player.Create and passed to every native call; released by
        /// Destroy.
        /// </summary>
        private ulong id;
        public ulong ID
        {
            get
            {
                return id;
            }
        }
        /// <summary>
        /// Two linked inlays: the left one is the parent and receives parameter updates, the right
        /// one is its child and receives zoom.
        /// </summary>
        private PAZInlay leftInlay;
        private PAZInlay rightInlay;

        private double _visibleTimespanValue;
        private double _visiblePosition;
        private bool _isChanging;
        public bool IsChanging
        {
            get { return _isChanging; }
            set
            {
                if (_isChanging != value)
                {
                    _isChanging = value;
                    OnPropertyChanged("IsChanging");
                }
            }
        }

        public PAZStates State
        {
            get { return state; }
            // Leaving Playing raises a "StopPlaying" notification before "State", so listeners
            // learn that playback ended before they see the new state.
            set
            {
                if (state != value)
                {
                    bool oldValueStatePlaying = (state == PAZStates.Playing);

                    state = value;

                    if (oldValueStatePlaying)
                        OnPropertyChanged("StopPlaying");

                    OnPropertyChanged("State");
                }
            }
        }

        public double VisibleTimespanValue
        {
            get { return _visibleTimespanValue; }
            set
            {
                if (_visibleTimespanValue != value)
                {
                    _visibleTimespanValue = value;
                    OnPropertyChanged("VisibleTimespanValue");
                }
            }
        }
        public double VisiblePosition
        {
            get { return _visiblePosition; }
            set
            {
                if (_visiblePosition != value)
                {
                    _visiblePosition = value;
                    // The keyframe list takes the position relative to RangeStart, not the
                    // absolute source time.
                    _keyframes.PlayerPos = _visiblePosition - RangeStart;
                    OnPropertyChanged("VisiblePosition");
                    OnPropertyChanged("PosTime");
                }
            }
        }
        private double _keyframeVisibleStartTime;
        public double KeyframeVisibleStartTime
        {
            get { return _keyframeVisibleStartTime; }
            set
            {
                if (_keyframeVisibleStartTime != value)
                {
                    _keyframeVisibleStartTime = value;
                    OnPropertyChanged("KeyframeVisibleStartTime");
                }
            }
        }

        private double _visibleStartTimeValue;
        public double VisibleStartTimeValue
        {
            get { return _visibleStartTimeValue; }
            set
            {
                if (_visibleStartTimeValue != value)
                {
                    _visibleStartTimeValue = value;
                    // Keeps the keyframe view's start relative to RangeStart; with RangeStart 9
                    // and a value of 11, KeyframeVisibleStartTime becomes 2.
                    KeyframeVisibleStartTime = value - RangeStart;
                    OnPropertyChanged("VisibleStartTimeValue");
                }
            }
        }
        private double _position; // 全局位置
        public double Position
        {
            get { return _position; }
            // Maps the clip-local source time onto the timeline for the first selected clip and
            // moves the scrubber there. With value 12, RecIn 100 and MarkIn 10 the scrubber goes
            // to 102, aligned to FrameLength; with nothing selected only the field changes.
            set
            {
                if (_position != value)
                {
                    _position = value;
                    TimelineModel tlModel = TimelineModel as TimelineModel;
                    if (tlModel.SelectedClipList.Count > 0)
                    {
                        ITrack track = tlModel.Sequence.GetTrack(tlModel.SelectedClipList[0].TrackIndex);
                        double offsetTime = (double)((MTime)value + track.GetRecIn(tlModel.SelectedClipList[0].ClipIndex) - track.GetMarkIn(tlModel.SelectedClipList[0].ClipIndex));
                        TimelineModel.ScrubberTime = new MTime(offsetTime).Align(FrameLength);
                    }
                    OnPropertyChanged("Position");
                }
            }
        }

        private double _frameLength;

        public double FrameLength
        {
            get
            {
                return _frameLength;
            }
            set
            {
                if (_frameLength != value)
                {
                    _frameLength = value;
                    // The keyframe list needs the same frame length to align its positions, so
                    // both are kept in step here.
                    _keyframes.FrameLength = (MTime)value;
                    OnPropertyChanged("FrameLength");
                }

            }
        }
        private IOperatorProperty _property;
        public IOperatorProperty Property
        {
            get
            {
                return _property;
            }
            // Setting a new property re-seeks to the current visible position, rebuilds the
            // keyframe list unless playback is running, and pushes the interpolated values at that
            // position into the left inlay.
            set
            {
                if (_property != value)
                {
                    _property = value;
                    OnPropertyChanged("Property");
                    // 添加时候需要更新时间线
                    Seek(VisiblePosition);
                    if(state != PAZStates.Playing)
                        UpdateKeyFrames();
                    PAZParameter param = GetParameter(VisiblePosition);
                    leftInlay.UpdateView(param);
                }
            }
        }
        private ITimelineModel _timelineModel;
        /// <summary>
        /// TimelineModel
        /// </summary>
        public ITimelineModel TimelineModel
        {
            get { return _timelineModel; }
            set { _timelineModel = value; }
        }

        /// <summary>
        /// Interpolates parameters 0 to 3 at a time made relative to RangeStart and packs them as
        /// x, y, z and rotation. With no property set it returns a default PAZParameter; each
        /// parameter's value is cast to TypedParameterValue&lt;double&gt;, so a parameter of
        /// another type makes the cast yield null.
        /// </summary>
        public PAZParameter GetParameter(double time)
        {
            if (_property == null)
                return new PAZParameter();
            time -= RangeStart;
            double x = ((_property.GetParameter(0).InterpolatedValue((MTime)time) as TypedParameterValue<double>).Value);
            double y = ((_property.GetParameter(1).InterpolatedValue((MTime)time) as TypedParameterValue<double>).Value);
            double z = ((_property.GetParameter(2).InterpolatedValue((MTime)time) as TypedParameterValue<double>).Value);
            double r = ((_property.GetParameter(3).InterpolatedValue((MTime)time) as TypedParameterValue<double>).Value);
            return new PAZParameter(x, y, z, r);
        }
        /// <summary>
        /// Range values filled by InitTime; recIn, recOut and markIn are already widened by the
        /// overlaps, and RangeStart and RangeEnd are computed from them.
        /// </summary>
        double _recIn;
        double _recOut;
        double _markIn;
        double _markOut;
        double _fadeIn;
        double _fadeOut;
        double _overlapin;
        double _overlapout;

        /// <summary>
        /// True returns the right (child) inlay, false the left (parent) inlay.
        /// </summary>
        public PAZInlay GetInlay(bool bViewMode)
        {
            return bViewMode ? rightInlay : leftInlay;
            }

        public PAZPlayer()
        {
            // The native instance is created first, since every later call on this object passes
            // its id.
            id = PAZCDC2Player.Create();
            
            leftInlay = new PAZInlay(this, false);
            rightInlay = new PAZInlay(this, true);
            // Links the inlays as parent and child so each can reach the other.
            leftInlay.Child = rightInlay;
            rightInlay.Parent = leftInlay;

            _SeekCmd = new ModelCommand(SeekCommandExecute, null);

              // 关键帧命令
            _AddKeyframeCommand = new ModelCommand(AddKeyframeCommandExecute, null);
            _DelKeyframeCommand = new ModelCommand(DelKeyframeCommandExecute, null);
            _CopyKeyframeCommand = new ModelCommand(CopyKeyframeCommandExecute, CanCopyKeyframeCommandExecute);
            _PasteKeyframeCommand = new ModelCommand(PasteKeyframeCommandExecute, CanPasteKeyframeCommandExecute);
            _NextKeyframeCommand = new ModelCommand(NextKeyframeCommandExecute, null);
            _PrevKeyframeCommand = new ModelCommand(PrevKeyframeCommandExecute, null);
            _ToggleKeyframeCommand = new ModelCommand(ToggleKeyframeCommandExecute, null);

            // The keyframe list drives this player through the commands it is given, and it asks
            // for keyframe moves through ChangeRequest.
            _keyframes = new KeyframedParametersList();
            _keyframes.SeekCommand= SeekCommand;
            _keyframes.CreateKeyCommand = AddKeyframeCommand;
            _keyframes.DeleteKeyCommand = DelKeyframeCommand;
            _keyframes.CopyKeyCommand = _CopyKeyframeCommand;
            _keyframes.PasteKeyCommand = _PasteKeyframeCommand;
            _keyframes.ChangeRequest += OnKeyframeChangeRequest;
        }
        /// <summary>
        /// Stop returns early when already Closed, but the native handle is destroyed in every
        /// case, so this object must not be used afterwards.
        /// </summary>
        public void Destroy()
        {
            Stop();
            PAZCDC2Player.Destroy(id);
        }
        public int Open(string fileName)
        {
            // Times are passed as unsigned 64-bit values scaled by 10,000,000, so 1.5 becomes
            // 15000000; RangeStart and RangeEnd are read as they stand, so InitTime and
            // FrameLength should already be set.
            int rtVal = PAZCDC2Player.Open(id, fileName, (UInt64)(RangeStart * 10000000), (UInt64)(RangeEnd * 10000000));
            // A negative native result leaves the player Closed and is returned to the caller
            // unchanged; otherwise the result is 0.
            if (rtVal < 0)
            {
                State = PAZStates.Closed;
                return rtVal;
            }

            State = PAZStates.Stopped;
            // FrameRate is the reciprocal of FrameLength, so 0.04 gives 25.
            FrameRate = 1.0 / FrameLength;
            PAZWrapper.SetFrameLenth(FrameLength);
            return 0;
        }
        /// <summary>
        /// 初始化时间
        /// </summary>
        /// <param name="sequence"></param>
        /// <param name="uTrackIndex"></param>
        /// <param name="uClipIndex"></param>
        public void InitTime(ISequence sequence, uint uTrackIndex, uint uClipIndex)
        {
            ITrack track = sequence.GetTrack(uTrackIndex);
            _overlapin = track.GetOverlapIn(uClipIndex);
            _overlapout = track.GetOverlapOut(uClipIndex);

            // Mark and record points are widened by the incoming and outgoing overlaps so that the
            // range includes the overlapping material.
            MTime posMarkin = track.GetMarkIn(uClipIndex) - _overlapin;
            MTime posMarkout = track.GetMarkOut(uClipIndex) + _overlapout;
            MTime posRecin = track.GetRecIn(uClipIndex);
            MTime posRecout = track.GetRecIn(uClipIndex) + track.GetDuration(uClipIndex);
            MTime posTempRecin = posRecin - _overlapin;
            MTime posTempRecout = posRecout + _overlapout;

            MTime posFadein = track.GetRecFadeIn(uClipIndex) - _overlapin;
            MTime posFadeout = track.GetRecFadeOut(uClipIndex) + _overlapout;
            bool isOverlapin = _overlapin != MTime.Zero;
            bool isOverlapout = _overlapout != MTime.Zero;
            // When an overlap exists, the fade point falls back to the record in or out point
            // instead of the overlap-shifted fade point.
            _fadeIn = isOverlapin ? posRecin : posFadein;
            _fadeOut = isOverlapout ? posRecout : posFadeout;
            _recIn = posTempRecin;
            _recOut = posTempRecout;
            _markIn = posMarkin;
            _markOut = posMarkout;

            // These run after _markIn is assigned because they read RangeStart.
            // VisibleStartTimeValue is set before VisiblePosition, whose setter subtracts
            // RangeStart.
            Position = RangeStart;
            VisibleStartTimeValue = RangeStart;
            VisibleTimespanValue = RangeEnd - RangeStart;
            VisiblePosition = RangeStart;
            _keyframes.SeekOffset = (MTime)RangeStart;
            OnPropertyChanged("RangeStart");
            OnPropertyChanged("RangeEnd");
        }
        public void SetViewDim(int vwidth, int vheight)
        {
            PAZCDC2Player.SetViewDim(id, vwidth, vheight);
        }
        /// <summary>
        /// Ignored while already playing or closed; playback starts from VisiblePosition, scaled by
        /// 10,000,000.
        /// </summary>
        public void Play()
        {
            if (state == PAZStates.Playing || state == PAZStates.Closed)
                return;
            State = PAZStates.Playing;
            PAZCDC2Player.Play(id, (UInt64)(VisiblePosition * 10000000));
        }
        /// <summary>
        /// Even when not playing, a pending change from AddChange or a toggle made during playback
        /// is flushed once through SynchronizeLastkeyframe, and isChanged is cleared first so the
        /// flush happens only once.
        /// </summary>
        public void Pause()
        {
            if (state != PAZStates.Playing)
            {
                if (SynchronizeLastkeyframe != null)
                    if (isChanged)
                    {
                        isChanged = false;
                        SynchronizeLastkeyframe();
                    }
                return;
            }
            // State is set before the native pause, so listeners get "StopPlaying" and "State"
            // before the native call.
            State = PAZStates.Paused;
            PAZCDC2Player.Pause(id);
            if (SynchronizeLastkeyframe != null)
                if (isChanged)
                {
                    isChanged = false;
                    SynchronizeLastkeyframe();
                }
        }
        /// <summary>
        /// Only Closed is skipped, so Stop also applies from Paused, Seeking or Stopped.
        /// </summary>
        public void Stop()
        {
            if ( state == PAZStates.Closed)
                return;
            State = PAZStates.Stopped;
            PAZCDC2Player.Stop(id);
        }
        /// <summary>
        /// 拖动帧面板时左侧面板的更新操作
        /// </summary>
        /// <param name="pos"></param>
        public void Seek(double pos)
        {
            // 左侧播放列表
            VisiblePosition = pos;

            if (state == PAZStates.Closed)
                return;
            State = PAZStates.Seeking;
            // Moves the state to Seeking for any open player, including one that was playing.
            PAZCDC2Player.Seek(id, (UInt64)(pos * 10000000));
        }
        // 从头开始播放
        public void Rewind()
        {
            Seek(RangeStart);
        }
        public void Forward()
        {
            Seek(RangeEnd);
        }
        // 播放倒退一帧
        public void FrameBack()
        {
            // Steps back from _position and clamps at RangeStart. With 0.04 s frames and
            // RangeStart 0, 0.03 goes to 0.
            double pos = _position;
            if (pos < RangeStart + _frameLength)
                pos = RangeStart;
            else
                pos -= _frameLength;
            Seek(pos);
        }
        // 播放前进一帧
        public void FrameForward()
        {
            double pos = _position;
            pos += _frameLength;
            if (pos > RangeEnd)
                pos = RangeEnd;
            Seek(pos);
        }

        /// <summary>
        /// Both inlays are closed on every call, even when the native player is already closed.
        /// </summary>
        public void Close()
        {
            leftInlay.Close();
            rightInlay.Close();
            if (state == PAZStates.Closed)
                return;
            State = PAZStates.Closed;
            PAZCDC2Player.Close(id);
        }
        /// <summary>
        /// Records the zoom locally and raises "Zoom" only when it differs, then always sends all
        /// four values to the native player.
        /// </summary>
        public void SetView(PAZParameter param)
        {
            if (zoom != param.Zoom) 
            {
                zoom = param.Zoom;
                OnPropertyChanged("Zoom");
            }
            PAZCDC2Player.SetView(id, param.Zoom, param.PositionX, param.PositionY, param.Rotation);
        }
        public void StartPan()
        {
            PAZCDC2Player.StartPan(id);    
        }
        public void EndPan()
        {
            PAZCDC2Player.EndPan(id);
        }
        public void AddPan(double pan, double tilt)
        {
            PAZCDC2Player.AddPan(id, pan, tilt);
        }
        public void StartZoom()
        {
            PAZCDC2Player.StartZoom(id);
        }
        public void AddZoom(double fov)
        {
            PAZCDC2Player.AddZoom(id, fov);
        }
        public void EndZoom()
        {
            PAZCDC2Player.EndZoom(id);
        }
        private double zoom = 30;
        /// <summary>
        /// While a zoom tick is running, the setter only stores the value and the timer pushes it;
        /// otherwise the right inlay is zoomed at once.
        /// </summary>
        public double Fov
        {
            get
            {
                return zoom;
            }
            set
            {

                if (zoom != value)
                {
                    zoom = value;
                    OnPropertyChanged("Fov");
                    if (zooming)
                        return;
                    Zoom(zoom);
                }
            }
        }
        /// <summary>
        /// Ignored during a zoom tick, so outside updates cannot overwrite the value being driven
        /// by the timer.
        /// </summary>
        public void UpdateZoom(double zoom)
        {
            if (zooming)
                return;
            this.zoom = zoom;
            OnPropertyChanged("Zoom");
        }
        public void Zoom(double zoom)
        {
            rightInlay.Zoom(zoom);
        }
        private bool zooming;
        private System.Windows.Threading.DispatcherTimer ZoomTimer;
        /// <summary>
        /// During playback the tick interval is one frame in milliseconds plus one, so 25 fps gives
        /// 41 ms, and a native zoom session is opened; in other states the fixed interval is used.
        /// </summary>
        public void StartZoomTick()
        {
            zooming = true;
            ZoomTimer = new System.Windows.Threading.DispatcherTimer();
            int interval = 0;
            if (State == PAZStates.Playing)
            {
                interval = (int)((1.0 / FrameRate) * 1000) + 1;
                PAZCDC2Player.StartZoom(id);
            }
            else
            {
                // 构造模式
                interval = (51);
                
            }
            ZoomTimer = new System.Windows.Threading.DispatcherTimer();
            ZoomTimer.Interval = new TimeSpan(0, 0, 0, 0, interval);
            ZoomTimer.Tick += new EventHandler(ZoomTimer_Tick);
            ZoomTimer.Start();
        }
        /// <summary>
        /// Playing sends the current zoom to the native player; Stopped or Paused zooms the right
        /// inlay instead; any other state does nothing on this tick.
        /// </summary>
        void ZoomTimer_Tick(object sender, EventArgs e)
        {
            if (State == PAZStates.Playing)
                PAZCDC2Player.AddZoom(id, zoom);
            else
            {
                if (State == PAZStates.Stopped || State == PAZStates.Paused)
                {
                    Zoom(zoom);
                }
            }
        }
        /// <summary>
        /// Must follow StartZoomTick because it stops the timer created there; it applies the last
        /// zoom once more and then clears the zooming flag so Fov and UpdateZoom act directly
        /// again.
        /// </summary>
        public void EndZoomTick()
        {
            ZoomTimer.Stop();
            if (State == PAZStates.Playing)
                PAZCDC2Player.EndZoom(id);
            else
            {
                if (State == PAZStates.Stopped || State == PAZStates.Paused)
                {
                    Zoom(zoom);
                }
            }
            zooming = false;
        }
        public void StartChange()
        {
            PAZCDC2Player.StartChange(id);    
        }
        public void EndChange()
        {
            PAZCDC2Player.EndChange(id);
        }
        /// <summary>
        /// Marks a pending change so that a later Pause calls SynchronizeLastkeyframe.
        /// </summary>
        public void AddChange(double z, double x, double y, double r)
        {
            PAZCDC2Player.AddChangeParameter(id, z, x, y, r);
            isChanged = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private double frameRate;
        public double FrameRate
        {
            get
            {
                return frameRate;
            }
            set
            {
                if (frameRate != value)
                {
                    frameRate = value;
                    OnPropertyChanged("FrameRate");
                }
            }
        }

        /// <summary>
        /// RangeStart is the overlap-widened mark in, so setting it moves the stored mark in and
        /// shifts RangeEnd with it.
        /// </summary>
        public double RangeStart 
          { 
            get 
            {
                return _markIn;
            }
            set
            {
                _markIn = value;
            }
          }
        /// <summary>
        /// Equals RangeStart plus the clip duration, because recOut minus recIn includes both
        /// overlaps. With mark in 10, overlap in 1, overlap out 2 and duration 5, RangeStart is 9
        /// and RangeEnd is 9 + 8 - 1 - 2 = 14.
        /// </summary>
        public double RangeEnd 
          { 
            get
            {
                return _markIn + _recOut - _recIn - _overlapin - _overlapout;
            }
        }

        private float volume = 1.0f;

        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                if (volume != value)
                {
                    volume = value;
                    int vol;
                    // Zero maps to -10000; other values follow -1000 times 10 to the power of (0.5
                    // minus value), so 1.0 gives about -316 and 0.5 gives -1000.
                    if (value == 0.0f)
                        vol = -10000;
                    else
                        vol = (int)(-1000*Math.Pow(10, .5-value));
                    PAZCDC2Player.SetVolume(ID, vol);
                    OnPropertyChanged("Volume");
                }
            }
        }
        private int isMuted;
        private bool isChanged = false;
        public int IsMuted
        {
            get
            {
                return isMuted;
            }
            set
            {
                if (isMuted != value)
                {
                    isMuted = value;
                    // Any nonzero value mutes and zero unmutes.
                    PAZCDC2Player.Mute(ID, !(value == 0));
                    OnPropertyChanged("IsMuted");
                }
            }
        }

        public KeyframedParametersList _keyframes;
        public KeyframedParametersList Keyframes
        {
            get
            {
                return _keyframes;
            }
        }
        private int _keyframesEnabled;
        public int KeyframesEnabled
        {
            get { return _keyframesEnabled; }
            set
            {
                if (_keyframesEnabled != value)
                {
                    _keyframesEnabled = value;
                    OnPropertyChanged("KeyframesEnabled");
                }
            }
        }
        /// <summary>
        /// Sets KeyframesEnabled to 1 only if some enabled parameter has at least one keyframe,
        /// writing the field directly so that "KeyframesEnabled" is raised only on a real change.
        /// </summary>
        public void UpdateKeyFrames()
        {
            if (Property == null)
                return;
            // Parameters 0 to 3 are the same four that GetParameter reads as x, y, z and rotation.
            int[] indexs = { 0, 1, 2, 3 };

            bool bStart = false;
            foreach (IParameter param in Property.Parameters)
            {
                if (param.KeyframesEnabled)
                {
                    System.Collections.Generic.IList<Keyframe> keyframes = param.Keyframes;
                    if (keyframes != null && keyframes.Count != 0)
                    {
                        bStart = true;
                        break;
                    }
                }
            }
            
            if ((KeyframesEnabled > 0) != bStart)
            {
                _keyframesEnabled = bStart ? 1 : 0;
                OnPropertyChanged("KeyframesEnabled");
            }

            // All keyframes and their anchor points from the four parameters go into one combined
            // list, so the view shows a single white row rather than one row per parameter.
            KeyframedParametersList keyframesList = new KeyframedParametersList();
            KeyframeList keyframes1 = new KeyframeList();
            foreach (int index in indexs)
            {
                IParameter theParam = Property.Parameters[index];
                if (theParam == null)
                    continue;
                keyframesList.FrameLength = (MTime)FrameLength; // 这个值必须的设置
                keyframes1.Properties.ParameterColor = System.Windows.Media.Colors.White;

                foreach (Keyframe keyframe in theParam.Keyframes)
                {
                    KeyframeListItem newframe = new KeyframeListItem(keyframe);
                    keyframes1.Add(newframe);
                    if (keyframe.AnchorPoints != null)
                    {
                        foreach (ParameterPoint anchorPoint in keyframe.AnchorPoints)
                        {
                            KeyframeListItem newAnchorFrame = new KeyframeListItem(keyframe, anchorPoint);
                            keyframes1.Add(newAnchorFrame);
                        }
                    }
                }
            }

            // The shared list object is cleared and reloaded rather than replaced, so bindings and
            // commands set in the constructor stay attached.
            _keyframes.Clear();
            keyframesList.Add(keyframes1);
            _keyframes.LoadNewList(keyframesList);
            OnPropertyChanged("Keyframes");
        }
        #region Keyframe Command

        readonly ModelCommand _SeekCmd;
        public ICommand SeekCommand
        {
            get { return _SeekCmd; }
        }
        private void SeekCommandExecute(Object parameter)
        {
            double param = 0;
            if (parameter is string)
                param = System.Convert.ToDouble(parameter as string);
            else if (parameter is int || parameter is double)
                param = System.Convert.ToDouble(parameter);
            else
            {
                return;
            }
            Seek(param+RangeStart);
        }
        // 添加关键帧
        public ICommand AddKeyframeCommand
        {
            get { return _AddKeyframeCommand; }
        }
        ModelCommand _AddKeyframeCommand;
        private void AddKeyframeCommandExecute(Object Parameter)
        {
            // The key is added at the absolute visible position, and the player position, relative
            // to RangeStart, is re-aligned to a frame after the rebuild.
            PAZWrapper.AddKeyframe(_visiblePosition);
            UpdateKeyFrames();
            _keyframes.PlayerPos = new MTime(_visiblePosition - RangeStart).Align(FrameLength);
        }
        // 删除关键帧
        public ICommand DelKeyframeCommand
        {
            get { return _DelKeyframeCommand; }
        }
        ModelCommand _DelKeyframeCommand;
        /// <summary>
        /// Needs a selected keyframe in the selected list; its time is the one removed before the
        /// list is rebuilt.
        /// </summary>
        private void DelKeyframeCommandExecute(Object Parameter)
        {
            double time = Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time;
            PAZWrapper.RemoveKeyframe(time);
            UpdateKeyFrames();
        }
        // 复制关键帧
        public ICommand CopyKeyframeCommand
        {
            get { return _CopyKeyframeCommand; }
        }
        ModelCommand _CopyKeyframeCommand;
        private void CopyKeyframeCommandExecute(Object Parameter)
        {

        }
        private bool CanCopyKeyframeCommandExecute(Object Parameter)
        {
            return false;
        }
        // 粘贴关键帧
        public ICommand PasteKeyframeCommand
        {
            get { return _PasteKeyframeCommand; }
        }
        ModelCommand _PasteKeyframeCommand;
        private void PasteKeyframeCommandExecute(Object Parameter)
        {

        }
        private bool CanPasteKeyframeCommandExecute(Object Parameter)
        {
            return false;
        }

        ModelCommand _NextKeyframeCommand;
        public ICommand NextKeyframeCommand
        {
            get { return _NextKeyframeCommand; }
        }
        /// <summary>
        /// Delegates to the keyframe list, which moves to the nearest following keyframe by its own
        /// rules.
        /// </summary>
        private void NextKeyframeCommandExecute(Object Parameter)
        {
            _keyframes.NextNearestKeyframe();
        }
        ModelCommand _PrevKeyframeCommand;
        public ICommand PrevKeyframeCommand
        { 
            get { return _PrevKeyframeCommand; }
        }
        private void PrevKeyframeCommandExecute(Object Parameter)
        {
            _keyframes.PrevNearestKeyframe();
        }

        ModelCommand _ToggleKeyframeCommand;
        public ICommand ToggleKeyframeCommand
        {
            get { return _ToggleKeyframeCommand; }
        }
        /// <summary>
        /// Adds a key at the visible position when no keyframe is selected, otherwise deletes the
        /// selected one.
        /// </summary>
        private void ToggleKeyframeCommandExecute(Object parameter)
        {
            if (Keyframes.Properties.SelectedKeyframeList == null
                || Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe == null)
            {
                AddKeyframeCommandExecute(parameter);
            }
            else
            {
                DelKeyframeCommandExecute(parameter);
            }
            // During playback the sync is deferred by flagging isChanged, and Pause then performs
            // it; otherwise it runs immediately.
            if (SynchronizeLastkeyframe != null)
            {
                if (State == PAZStates.Playing)
                {
                    isChanged = true;
                    return;
                }
                SynchronizeLastkeyframe();
            }  
        }
        #endregion

        private void OnKeyframeChangeRequest(object sender, KeyframedParametersListChangeRequestArgs args)
        {
            // Empty requests are dropped, and so are moves of a keyframe that sits exactly at the
            // visible start or end, both taken relative to RangeStart.
            if (args.Items == null || args.Items.Count == 0)
                return;

            if (args.Items[0].Time == _keyframeVisibleStartTime || args.Items[0].Time == _keyframeVisibleStartTime + _visibleTimespanValue)
                return;

            // The third argument is the inverse of Commit. The list is rebuilt after every
            // request, and marking it Handled tells the list the move was applied.
            PAZWrapper.MoveKeyframe(args.Items[0].Time, args.MoveOffset, args.Commit == false ? true : false);
            UpdateKeyFrames();
            args.Handled = true;
        }
        /// <summary>
        /// Called after keyframe toggles, and from Pause for changes flagged during playback; null
        /// disables both.
        /// </summary>
        public PAZSynchronizeLastkeyframeEventHandler SynchronizeLastkeyframe;
    }
}
