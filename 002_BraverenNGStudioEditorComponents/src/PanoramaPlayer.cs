/*
 * Wraps a native panorama player, addressed by a numeric handle from CDC2Player.Create, so WPF can
 * bind to it: property setters raise PropertyChanged and pass changes on to the player, the
 * keyframe list and the timeline scrubber. Open loads a file range between StartPos and EndPos.
 * Play, Pause, Stop, Seek and the frame-step methods then drive the handle through PanoramaStates.
 * View changes from SetView, AddPan, AddZoom and the zoom timer set an update flag, which
 * UpdateKeyFrames consumes when it rebuilds the keyframe list from Property. UpdateEditor and a
 * one-second ApplyTimer send Property back as commands through a command sequence.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.PinnacleServices;

    /// <summary>
    /// Times are doubles on the source timeline; the "visible" values are measured from StartPos,
    /// so a visible time of 0 is the range start.
    /// </summary>
    public class PanoramaPlayer : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Handle from CDC2Player.Create that every CDC2Player call receives; ExecuteTimeFreeze
        /// destroys it and stores a new one.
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
        /// Raises PropertyChanged only on a real change; the playback methods set it before they
        /// call into the player.
        /// </summary>
        public PanoramaStates    State
        {
            get
            {
                return state;
            }
            set
            {
                if (state != value)
                {
                    state   = value;
                    OnPropertyChanged("State");
                }
            }
        }


        /// <summary>
        /// Starts Closed, so Play, Stop, Seek and Close return at once until Open succeeds.
        /// </summary>
        private         PanoramaStates  state    = PanoramaStates.Closed;
        /// <summary>
        /// Pre-keyframe options: Linear turns AddPreKeyframe off, and Duration is its lead time in
        /// VisiblePosition units. Loaded by the constructor, replaced by SettingsCommandExecute,
        /// saved by Destroy.
        /// </summary>
        private     PanoramaSettings    settings = new PanoramaSettings();


        /// <summary>
        /// Linked as parent and child by the constructor; Zoom drives the right one and
        /// UpdateInlayView pushes angles into the left one.
        /// </summary>
        private             PanoramaInlay       leftInlay;
        private             PanoramaInlay       rightInlay;

        /// <summary>
        /// Kept equal to endPos - startPos by the range setters, Open and ExecuteTimeFreeze.
        /// </summary>
        public  double       VisibleTimespanValue
        {
            get
            {
                return visibleTimespanValue;
            }
            set
            {
                if ( visibleTimespanValue    != value)
                {
                    visibleTimespanValue     = value;
                    OnPropertyChanged("VisibleTimespanValue");
                }
            }
        }
        /// <summary>
        /// These fields start at -1 until Open or a range change assigns them.
        /// </summary>
        private         double  visibleTimespanValue = -1;

        /// <summary>
        /// Position minus startPos. The setter also notifies PosTime, which is read from this
        /// value.
        /// </summary>
        public  double       VisiblePosition
        {
            get
            {
                return visiblePosition;
            }
            set
            {
                if (visiblePosition != value)
                {
                    visiblePosition  = value;
                    OnPropertyChanged("VisiblePosition");
                    OnPropertyChanged("PosTime");
                }
            }
        }
        private         double visiblePosition     = -1;

        /// <summary>
        /// Set to 0 by Open; nothing else in this class changes it.
        /// </summary>
        public double VisibleStartTimeValue
        {
            get
            {
                return visibleStartTimeValue;
            }
            set
            {
                if (visibleStartTimeValue != value)
                {
                    visibleStartTimeValue = value;
                    OnPropertyChanged("VisibleStartTimeValue");
                }
            }
        }
        private         double visibleStartTimeValue  = -1;

        /// <summary>
        /// Source-timeline position. The comparison goes through MTime, so only a change that MTime
        /// tells apart runs the update block.
        /// </summary>
        public double       Position
        {
            get
            {
                return position;
            }
            set
            {
                if (new MTime(position) != new MTime(value))
                {
                    position  = value;

                    // Maps the position onto the timeline through the first selected clip as
                    // position + recIn - markIn, aligned to a frame. Example: position 12, markIn
                    // 10, recIn 40 puts the scrubber at 42. With no selection the scrubber is left
                    // alone.
                    var model  = TimelineModel as TimelineModel;

                        if (model.SelectedClipList.Count > 0)
                        {
                            Braveren.PinnacleServices.ITrack track = model.Sequence.GetTrack(model.SelectedClipList[0].TrackIndex);
                            MTime pos2timeline = (MTime)position + track.GetRecIn(model.SelectedClipList[0].ClipIndex) - track.GetMarkIn(model.SelectedClipList[0].ClipIndex);

                            TimelineModel.ScrubberTime = new MTime(pos2timeline).Align(FrameLength);
                        }

                    // Example: position 12 with startPos 10 gives VisiblePosition 2, which also
                    // moves the keyframe list's player marker.
                    VisiblePosition  = position - startPos;
                    Keyframes.PlayerPos = visiblePosition;

                    OnPropertyChanged("Position");
                }
                // Runs on every assignment, changed or not: a selected key at time 0 hides the
                // delete button and clears KeyframeEnabled; any other case shows and enables them.
                if (Keyframes.Properties.SelectedKeyframeList != null
                    && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null
                    && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time == 0)
                     {
                        Keyframes.IsDeleteVisible = Visibility.Hidden;
                        KeyframeEnabled = false;
                     }
                else
                   {
                        Keyframes.IsDeleteVisible = Visibility.Visible;
                        KeyframeEnabled           = true;
                   } 
            }
        }
        private         double position = -1;

        public  double           StartPos
        {
            get
            {
                return startPos;
            }
            set
            {
                if (startPos != value)
                {
                    startPos  = value;

                    // Either end changing recomputes Duration, the visible span and the keyframe
                    // list's effect duration from endPos - startPos. Example: start 10 and end 25
                    // give 15.
                    Duration = endPos - startPos;

                    VisibleTimespanValue = endPos - startPos;
                    _keyframes.EffectDuration = endPos - startPos;

                    OnPropertyChanged("StartPos");
                }
            }
        }
        private         double startPos = -1;

        public  double           EndPos
        {
            get
            {
                return endPos;
            }
            set
            {
                if (endPos != value)
                {
                    endPos  = value;

                    Duration = endPos - startPos;

                    VisibleTimespanValue = endPos - startPos;
                    _keyframes.EffectDuration = endPos - startPos;

                    OnPropertyChanged("EndPos");
                }
            }
        }
        private         double endPos = -1;

        /// <summary>
        /// Forwarded to PanoramaWrapper on change. Seek, the frame steps and AddPreKeyframe use it
        /// for alignment and step size.
        /// </summary>
        public  double           FrameLength
        {
            get
            {
                return frameLength;
            }
            set
            {
                if (frameLength != value)
                {
                    frameLength = value;

                    PanoramaWrapper.SetFrameLength(value);

                    OnPropertyChanged("FrameLength");
                }
            }
        }
        private     double  frameLength;


        /// <summary>
        /// Position, SetView and UpdateEditor dereference this, cast to TimelineModel or IModel, so
        /// it has to be set before they run.
        /// </summary>
        private         ITimelineModel      _timelineModel;

        public     ITimelineModel           TimelineModel
        {
            get
            {
                return _timelineModel;
            }
            set
            {
                _timelineModel = value;
            }
        }

        private         ModelCommand           _timeFreezeCommand;
        public  System.Windows.Input.ICommand   TimeFreezeCommand
        {
            get
            {
                return _timeFreezeCommand;
            }
        }

        /// <summary>
        /// Inserts a time freeze at Position. It asks the dialog for a duration (default 3),
        /// registers the freeze with the player and with the timeline edit action, then rebuilds
        /// the player handle over the longer range and keeps every existing freeze.
        /// </summary>
        protected
        virtual void ExecuteTimeFreeze(Object parameter)
        {
            MTime duration = TimeFreezeControlDialog.GetDuration((MTime) 3.0, FrameRate);

            // When the duration is unassigned or there is no timeline model, only the freeze list
            // is refreshed.
            if (duration.IsAssigned && TimelineModel != null)
            {
                // The player takes freeze times scaled by 1000 and returns the start it used,
                // which is scaled back for the edit action. Example: Position 2.5 is sent as 2500.
                double startTime = Position*1000;
                startTime = CDC2Player.TimeFreeze(id, startTime, (double) duration*1000);
                TimelineModel.DoEditActionHandleErrors(EditActions.TIME_FREEZE, EditActionType.DoIt,
                    new EditActionParameterTimeFreezeTime(startTime/1000, duration, uint.MaxValue, uint.MaxValue));

                // A call with null arrays and 0 returns the count. The freezes are read out before
                // the handle is destroyed, so they can be put back on the new handle.
                int    count = CDC2Player.GetTimeFreeze(id, null, null, 0);
                double[]    startTimes    = null;
                double[]    durations     = null;
                if (count > 0)
                {
                    startTimes = new double[count];
                    durations  = new double[count];
                    CDC2Player.GetTimeFreeze(id, startTimes, durations, count);
                }

                Stop();

                CDC2Player.Destroy(id);

                id = CDC2Player.Create();

                // The end grows by the freeze length, and its setter also updates the visible span
                // and effect duration. Example: range 10 to 25 with a 3 freeze becomes 10 to 28.
                EndPos      = (MTime)EndPos + duration;
                Duration            = endPos - startPos;

                VisibleTimespanValue = endPos - startPos;

                State = PanoramaStates.Stopped;
                // Reopens with the file and index that Open stored, range ends scaled by
                // 10,000,000.
                CDC2Player.Open(id, FileName, (ulong)(startPos * 10000000), (ulong)(endPos * 10000000), Index);
                
                if (count > 0)
                {
                    // Puts the freezes read earlier onto the new handle.
                    CDC2Player.SetTimeFreeze(id, startTimes, durations, count);
                }
                
                _keyframes.EffectDuration = Duration;

                UpdateKeyFrames(true);
            }

            // Runs whichever branch was taken, so TimeFreezes matches the player's current
            // freezes.
            RefreshTimeFreeze();
        }

        private         IOperatorProperty _property;

        public  IOperatorProperty       Property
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
                    
                    // PanoramaWrapper receives the new property before listeners are notified.
                    PanoramaWrapper.SetPanoramaProperty(_property);

                    OnPropertyChanged("Property");  
                }
            }
        }

        /// <summary>
        /// True selects the right (child) inlay, false the left (parent).
        /// </summary>
        public PanoramaInlay GetInlay(bool bViewMode)
        {
            if (bViewMode)
            {
                return rightInlay;
            }
            else
            {
                return leftInlay;
            }
        }

        public PanoramaPlayer()
        {
            id = CDC2Player.Create();

            leftInlay   = new PanoramaInlay(this, false);
            rightInlay  = new PanoramaInlay(this, true);

            leftInlay.Child   = rightInlay;
            rightInlay.Parent = leftInlay;

            // The local settings is the ISettings store, and this.settings is the PanoramaSettings
            // field. Values are parsed with the invariant culture, as Destroy writes them.
            // Defaults: volume 1, unmuted, Linear false, Duration 0.5.
            ISettings    settings = PublicInterface.Get<ISettings>();

            if (this.settings != null)
            {
                Volume          = float.Parse (settings.ReadSettingString("PanoramaPlayer", "Volume", "1"), CultureInfo.InvariantCulture);
                IsMuted         = settings.ReadSettingInt("PanoramaPlayer", "IsMuted", 0);
                this.settings.Linear   = settings.ReadSettingBool("PanoramaPlayer", "Linear", false);
                this.settings.Duration = Double.Parse(settings.ReadSettingString("PanoramaPlayer", "Duration", "0.5"), CultureInfo.InvariantCulture);
            }
            else
            {
                this.settings.Linear = false;
                this.settings.Duration = 0.5;
            }

            // The seek, create and delete commands are handed to the keyframe list below, so its
            // UI calls back into this player.
            _SeekCmd                 = new ModelCommand(SeekCommandExecute                 );
            _AddKeyframeCommand      = new ModelCommand(AddKeyframeCommandExecute          );
            _DelKeyframeCommand      = new ModelCommand(DelKeyframeCommandExecute          );
            _CopyKeyframeCommand     = new ModelCommand(CopyKeyframeCommandExecute         , CanCopyKeyframeCommandExecute );
            _PasteKeyframeCommand    = new ModelCommand(PasteKeyframeCommandExecute        , CanPasteKeyframeCommandExecute);
            _NextKeyframeCommand     = new ModelCommand(NextKeyframeCommandExecute         );
            _PrevKeyframeCommand     = new ModelCommand(PrevKeyframeCommandExecute         );
            _ToggleKeyframeCommand   = new ModelCommand(ToggleKeyframeCommandExecute       );

            _timeFreezeCommand   = new ModelCommand(ExecuteTimeFreeze);

            _SettingsCommand         = new ModelCommand(SettingsCommandExecute);

            // Replaces the instance created by the field initializer before the commands are wired
            // in.
            _keyframes = new KeyframedParametersList();

            _keyframes.SeekCommand  = SeekCommand;
            _keyframes.CreateKeyCommand = AddKeyframeCommand;
            _keyframes.DeleteKeyCommand = DelKeyframeCommand;
            _keyframes.IsSyncKeyframes = false;

            // Checks the apply flag once a second until Destroy stops the timer.
            ApplyTimer = new DispatcherTimer();
            ApplyTimer.Interval = new TimeSpan(0, 0, 1);
            ApplyTimer.Tick += new EventHandler(ApplyTimer_Tick);
            ApplyTimer.Start();

        }

        /// <summary>
        /// Stops playback and the apply timer, releases the handle, then writes volume, mute and
        /// pre-keyframe settings with the invariant culture.
        /// </summary>
        public  void Destroy()
        {
            Stop();

            ApplyTimer.Stop();

            CDC2Player.Destroy(id);

            ISettings    settings = PublicInterface.Get<ISettings>();

            if (this.settings != null)
            {            
                settings.WriteSettingString("PanoramaPlayer", "Volume",   Volume.ToString(CultureInfo.InvariantCulture));
                settings.WriteSettingInt   ("PanoramaPlayer", "IsMuted",  IsMuted);
                settings.WriteSettingBool  ("PanoramaPlayer", "Linear",   this.settings.Linear);
                settings.WriteSettingString("PanoramaPlayer", "Duration", this.settings.Duration.ToString(CultureInfo.InvariantCulture));
            }
        }
        
        /// <summary>
        /// StartPos and EndPos have to be set first: the range sent to the player and Duration come
        /// from them. A negative player result leaves the state Closed and is returned; success
        /// returns 0.
        /// </summary>
        public  int Open(string fileName, ID effectId, ICommandSequence cs, int idx)
        {
            FileName            = fileName;
            Index               = idx;

            Duration            = endPos - startPos;

            VisibleStartTimeValue = 0;
            VisibleTimespanValue  = endPos - startPos;
            VisiblePosition       = 0;

            // Range ends scaled by 10,000,000; for example startPos 1.5 is sent as 15000000.
            int    ret = CDC2Player.Open(id, fileName, (ulong)(startPos * 10000000), (ulong)(endPos * 10000000), idx);
            if (ret < 0)
            {
                State   = PanoramaStates.Closed;
                return  ret;
            }

            FrameRate    = CDC2Player.GetFrameRate(id);

            State       = PanoramaStates.Stopped;

            // Assigning Position here updates the scrubber and the keyframe marker for the range
            // start.
            Position    = startPos;

            // Gives the keyframe list what ApplyTimer_Tick needs to build its command: effect,
            // duration and command sequence.
            _keyframes.EffectID       = effectId;
            _keyframes.EffectDuration = Duration;
            _keyframes.CommandSequence = cs;
            _keyframes.FrameLength = FrameLength;

            UpdateKeyFrames(true);

            return 0;
        }
        
        /// <summary>
        /// Arrays go straight to the player in its scaled units, which TimeFreezes divides by 1000.
        /// </summary>
        public  void SetTimeFreeze(double[] startTime, double[] duration, int count)
        {
            CDC2Player.SetTimeFreeze(id, startTime, duration, count);
            RefreshTimeFreeze();
        }
        

        public  void SetViewDim(int vwidth, int vheight)
        {
            CDC2Player.SetViewDim(id, vwidth, vheight);
        }

        /// <summary>
        /// Ignored while playing or closed; playback starts at Position scaled by 10,000,000.
        /// </summary>
        public  void Play()
        {
            if (state == PanoramaStates.Playing || state == PanoramaStates.Closed)
            {
                return;
            }

            State = PanoramaStates.Playing;

            CDC2Player.Play(id, (ulong) (Position*10000000));
        }

        /// <summary>
        /// Acts only while playing. After pausing it rebuilds keyframes only if a view change set
        /// the update flag, and always sends Property to the editor.
        /// </summary>
        public  void Pause()
        {
            if (state != PanoramaStates.Playing)
            {
                return;
            }

            State = PanoramaStates.Paused;

            CDC2Player.Pause(id);

            UpdateKeyFrames();

            UpdateEditor();
        }

        /// <summary>
        /// Works from any open state, so a seek or pause also ends in Stopped.
        /// </summary>
        public  void Stop()
        {
            if (state == PanoramaStates.Closed)
            {
                return;
            }
            
            State = PanoramaStates.Stopped;

            CDC2Player.Stop(id);
        }
        
        /// <summary>
        /// Position is frame-aligned, but the player gets the unaligned pos. Setting Position first
        /// moves the scrubber, then the state becomes Seeking.
        /// </summary>
        public  void Seek(double pos)
        {
            if (state == PanoramaStates.Closed)
            {
                return;
            }

            Position = new MTime(pos).Align(FrameLength);

            State = PanoramaStates.Seeking;

            CDC2Player.Seek(id, (ulong)(pos*10000000));
        }

        /// <summary>
        /// Rewind and Forward seek to the range ends.
        /// </summary>
        public  void Rewind()
        {
            Seek(startPos);
        }

        public  void Forward()
        {
            Seek(endPos);
        }

        public  void FrameBack()
        {
            double    pos = position;
            // Steps back one frame. A position less than one frame past startPos is clamped to startPos.
            if (pos < startPos + frameLength)
            {
                pos = startPos;
            }
            else
            {
                pos -= frameLength;
            }
            Seek(pos);
        }

        /// <summary>
        /// Clamped to endPos; for example 24.98 + 0.04 with end 25 seeks to 25.
        /// </summary>
        public  void FrameForward()
        {
            double pos = position;
            pos += frameLength;
            if (pos > endPos)
            {
                pos = endPos;
            }
            Seek(pos);
        }

        /// <summary>
        /// Ignored when already closed; the handle stays allocated until Destroy.
        /// </summary>
        public  void Close()
        {
            if (state == PanoramaStates.Closed)
            {
                return;
            }
            
            State = PanoramaStates.Closed;
            
            CDC2Player.Close(id);
        }

        /// <summary>
        /// Stored by Open so ExecuteTimeFreeze can reopen the same source.
        /// </summary>
        private         string  FileName { get; set; }
        private         int     Index    { get; set; }

        /// <summary>
        /// Rebuilt by RefreshTimeFreeze in seconds-scale units, the player values divided by 1000.
        /// </summary>
        private    List<TimeFreezeItem>      _timeFreezes    = new List<TimeFreezeItem>();
        public     List<TimeFreezeItem>      TimeFreezes
        {
            get
            {
                return _timeFreezes;
            }
        }

        /// <summary>
        /// Queries the count, then reads the arrays, looping over the count the second call
        /// returns. Example: start 2500 and duration 3000 become Start 2.5 and Duration 3.
        /// </summary>
        private void RefreshTimeFreeze()
        {
            int    count = CDC2Player.GetTimeFreeze(id, null, null, 0);
            _timeFreezes.Clear();
            if (count != 0)
            {
                double[]    startTimes    = new double[count];
                double[]    durations     = new double[count];
                count = CDC2Player.GetTimeFreeze(id, startTimes, durations, count);
                for (int i = 0; i < count; i++)
                {
                    _timeFreezes.Add(new TimeFreezeItem()
                    {
                        Start    = startTimes[i]/1000,
                        Duration = durations[i]/1000
                    });
                }
            }
            OnPropertyChanged("TimeFreezes");
        }

        /// <summary>
        /// duration backs PosMaxTime and only the Duration setter writes it.
        /// </summary>
        private         double  fov = 30;
        private          MTime  duration = 0;

        /// <summary>
        /// Adds a key settings.Duration before VisiblePosition unless Linear is on, no list is
        /// selected, or a key already lies between that time and VisiblePosition. Example:
        /// VisiblePosition 4 and Duration 0.5 give 3.5; a key at 3.7 stops it, one at 3.2 does not.
        /// </summary>
        private         void AddPreKeyframe()
        {
            if (settings.Linear)
                return;

            // Duration must be positive and smaller than VisiblePosition, so the new key lands
            // after 0.
            if (Keyframes.Properties.SelectedKeyframeList != null &&
                settings.Duration < visiblePosition &&
                settings.Duration > 0)
            {
                bool createNewKey = true;
                double pos = visiblePosition - settings.Duration;
                // Scanning stops at the first key at or after VisiblePosition, so the list order
                // is taken as time order.
                for (int i = 0; i < Keyframes.Properties.SelectedKeyframeList.Count; i++)
                {
                    if (Keyframes.Properties.SelectedKeyframeList[i].Time >= visiblePosition)
                        break;
                    if (Keyframes.Properties.SelectedKeyframeList[i].Time >= pos)
                    {
                        createNewKey = false;
                        break;
                    }
                }
                if (createNewKey)
                    PanoramaWrapper.AddKeyframe(new MTime(pos).Align(FrameLength));
            }
        }

        /// <summary>
        /// Applies a view angle only when the player's current time is within one frame of the
        /// scrubber time. Otherwise it reposts itself at ApplicationIdle priority and keeps
        /// retrying. It returns at once when no clip is selected.
        /// </summary>
        public  void SetView(PanoramaAngle angle)
        {
            var model = TimelineModel as Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineModel;

            ulong    curTime = 0;
            ulong    scrubberTime = 0;
            if (model.SelectedClipList.Count > 0)
            {
                Braveren.PinnacleServices.ITrack track = model.Sequence.GetTrack(model.SelectedClipList[0].TrackIndex);
                curTime = CDC2Player.GetCurrentPlayTime(id);
                // Scrubber minus the clip's rec-in, scaled by 10,000,000 to match
                // GetCurrentPlayTime. Example: scrubber 42 and rec-in 40 give 20000000.
                scrubberTime = (ulong)(
                    ((MTime)model.ScrubberTime - track.GetRecIn(model.SelectedClipList[0].ClipIndex))
                    *
                    (MTime) 10000000);
            }
            else
                return;

            ulong timeDistance = 0;
            // Subtracting the smaller from the larger keeps the unsigned difference from wrapping.
            if (curTime > scrubberTime)
                timeDistance = curTime - scrubberTime;
            else
                timeDistance = scrubberTime - curTime;
        
            // Example: with frameLength 0.04, a gap of 500000 scales to 0.05 and the call is
            // reposted.
            if ((float)timeDistance/10000000 > frameLength)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, (Action<PanoramaAngle>)delegate(PanoramaAngle args) { SetView(args); }, angle);
                return;
            }

            // While updateView is set by UpdateInlayView, no pre-keyframe is added.
            if (State != PanoramaStates.Playing && !updateView)
            {
                AddPreKeyframe();
            }

            if (fov != angle.Fov)
            {
                fov = angle.Fov;
                OnPropertyChanged("Fov");
            }

            CDC2Player.SetView(id, angle.Pan, angle.Tilt, angle.Fov);

            // Makes the next non-forced UpdateKeyFrames, such as the one in Pause, rebuild the
            // list.
            update = true;
        }

        /// <summary>
        /// Set by SetView, AddPan and AddZoom; cleared by UpdateKeyFrames.
        /// </summary>
        private     bool    update;

        /// <summary>
        /// Pan gestures go to the handle in StartPan, AddPan, EndPan order; zoom uses the same
        /// pattern below.
        /// </summary>
        public  void StartPan()
        {
            CDC2Player.StartPan(id);
        }

        public  void    EndPan()
        {
            CDC2Player.EndPan(id);
        }
    
        public  void    AddPan(double pan, double tilt)
        {
            CDC2Player.AddPan(id, pan, tilt);

            update = true;
        }

        public  void    StartZoom()
        {
            CDC2Player.StartZoom(id);
        }
        
        public  void    AddZoom(double fov)
        {
            CDC2Player.AddZoom(id, fov);

            update = true;
        }
        
        public  void    EndZoom()
        {
            CDC2Player.EndZoom(id);
        }

        /// <summary>
        /// True between StartZoomTick and EndZoomTick. While it is set, the Fov setter only stores
        /// and notifies, and UpdateFov is ignored.
        /// </summary>
        private     bool zooming;

        public  double   Fov
        {
            get
            {
                return fov;
            }
            set
            {
                // Outside a zoom tick, a new value zooms the right inlay, rebuilds keyframes and
                // sends Property to the editor.
                if (fov != value)
                {
                    fov = value;

                    OnPropertyChanged("Fov");

                    if (zooming)
                    {
                        return;
                    }

                    Zoom(fov);

                    UpdateKeyFrames(true);

                    UpdateEditor();
                }
            }
        }

        /// <summary>
        /// Sets fov and notifies without zooming or rebuilding keyframes; ignored during a zoom
        /// tick so it cannot overwrite the value being zoomed to.
        /// </summary>
        public  void    UpdateFov(double fov)
        {
            if (zooming)
            {
                return;
            }

            this.fov = fov;
            OnPropertyChanged("Fov");
        }

        public  void    Zoom(double fov)
        {
            rightInlay.Zoom(fov);
        }
        
        private         DispatcherTimer ZoomTimer;

        /// <summary>
        /// While playing, the tick interval in milliseconds is one frame plus one (25 fps gives 41)
        /// and the player's zoom is started; otherwise ticks are 51 ms apart.
        /// </summary>
        public  void    StartZoomTick()
        {
            zooming = true;

            ZoomTimer = new DispatcherTimer();

            int fps = 0;
            if (State == PanoramaStates.Playing)
            {
                fps = (int)((1 / FrameRate * 1000) + 1);
                CDC2Player.StartZoom(id);
            }
            else
            {
                fps = 51;
            }

            ZoomTimer = new DispatcherTimer();
            ZoomTimer.Interval = new TimeSpan(0, 0, 0, 0, fps);
            ZoomTimer.Tick += new EventHandler(ZoomTimer_Tick);
            ZoomTimer.Start();
        }

        /// <summary>
        /// Playing feeds the current fov to the player's zoom, Stopped or Paused zooms the inlay,
        /// and Seeking or Closed does nothing.
        /// </summary>
        private         void    ZoomTimer_Tick(object sender, EventArgs e)
        {
            if (State == PanoramaStates.Playing)
            {
                CDC2Player.AddZoom(id, fov);
            }
            else if (State == PanoramaStates.Stopped || State == PanoramaStates.Paused)
            {
                Zoom(fov);
            }
        }

        /// <summary>
        /// Stops the timer that StartZoomTick created, applies the final fov, rebuilds keyframes
        /// and updates the editor before zooming is cleared.
        /// </summary>
        public  void    EndZoomTick()
        {
            ZoomTimer.Stop();
            if (State == PanoramaStates.Playing)
            {
                CDC2Player.EndZoom(id);
            }
            else if (State == PanoramaStates.Stopped || State == PanoramaStates.Paused)
            {
                Zoom(fov);
            }

            UpdateKeyFrames(true);

            UpdateEditor();

            zooming = false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler  PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private             double frameRate;

        public  double       FrameRate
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
        /// Range in visible time, from 0 to the span length.
        /// </summary>
        public  double       RangeStart
        {
            get
            {
                return 0;
            }
        }

        public  double       RangeEnd
        {
            get
            {
                return endPos - startPos;
            }
        }

        /// <summary>
        /// The getter always computes endPos - startPos. The setter stores into duration, which
        /// PosMaxTime returns, and notifies Duration, PosMaxTime and RangeEnd.
        /// </summary>
        public MTime              Duration
        {
            get
            {
                return endPos - startPos;
            }
            set
            {
                if (duration != value)
                {
                    duration = value;

                    OnPropertyChanged("Duration");
                    OnPropertyChanged("PosMaxTime");
                    OnPropertyChanged("RangeEnd");
                }
            }
        }

        public  MTime   PosTime
        {
            get
            {
                return (MTime)visiblePosition;
            }
        }
            
        public  MTime   PosMinTime
        {
            get
            {
                return 0;
            }
        }

        public  MTime   PosMaxTime
        {
            get
            {
                return duration;
            }
        }

        /// <summary>
        /// Public field that the Keyframes property also exposes.
        /// </summary>
        public KeyframedParametersList _keyframes = new KeyframedParametersList();

        public KeyframedParametersList Keyframes
        {
            get
            {
                return _keyframes;
            }
        }

        /// <summary>
        /// Nonzero means keyframes are on.
        /// </summary>
        private     int     keyframesEnabled;

        public  int          KeyframesEnabled
        {
            get
            {
                return keyframesEnabled;
            }
            set
            {
                // A change from outside turns keyframes on or off in PanoramaWrapper and sets
                // apply, so the next ApplyTimer tick sends Property. UpdateKeyFrames writes the
                // field directly to avoid both.
                if (keyframesEnabled != value)
                {
                    keyframesEnabled   = value;
                    OnPropertyChanged("KeyframesEnabled");
                    
                    PanoramaWrapper.EnableKeyframes(keyframesEnabled > 0 ? true : false);

                    apply = true;
                }
            }
        }

        /// <summary>
        /// Set by the Position setter from the selected key's time.
        /// </summary>
        private  bool _keyframeEnabled = true;
        public bool KeyframeEnabled
        {
            get { return _keyframeEnabled; }
            set
            {
                if (_keyframeEnabled != value)
                {
                _keyframeEnabled = value;
                OnPropertyChanged("KeyframeEnabled");
            }
            }
        }


        /// <summary>
        /// Without force it runs only when update was set. It syncs KeyframesEnabled from Property,
        /// rebuilds one KeyframeList with an item per key and per anchor point, and loads it into
        /// _keyframes. The default bApply clears any pending apply.
        /// </summary>
        public  void UpdateKeyFrames(bool force = false, bool bApply = false)
        {
            if (!update && force == false)
            {
                return;
            }

            // Cleared before the Property check, so a null Property still consumes the flag.
            update = false;

            if (Property == null)
            {
                return;
            }

            //check keyframe enabled
            bool    useKeyframes = false;
            // Keyframes count as in use when any parameter has them enabled and holds at least one
            // key.
            foreach (IParameter param in Property.Parameters)
            {
                if (param.KeyframesEnabled == true)
                {
                    IList<Keyframe> keyframes = param.Keyframes;
                    if (keyframes != null)
                    {
                        if (keyframes.Count > 0)
                        {
                            useKeyframes = true;
                            break;
                        }
                    }
                }
            }

            // Written to the field, not the property, so PanoramaWrapper and apply are left
            // untouched.
            if ((KeyframesEnabled > 0) != useKeyframes)
            {
                keyframesEnabled = useKeyframes ? 1 : 0;
                OnPropertyChanged("KeyframesEnabled");
            }

            _keyframes.Property = Property;
            _keyframes.QueryParameterIdFromProperty = true;

            KeyframedParametersList    newKfs = new KeyframedParametersList();
            newKfs.FrameLength = FrameLength;

            // Items from every parameter go into this one list.
            KeyframeList list = new KeyframeList();
            list.Properties.ParameterColor = Colors.White;

            for (int idx = 0; idx < Property.Parameters.Count; idx++)
            {
                IParameter param = Property.Parameters[idx];
                if (param == null)
                {
                    continue;
                }

                newKfs.FrameLength = FrameLength;
                list.Properties.ParameterColor = Colors.White;

                foreach (Keyframe kf in param.Keyframes)
                {
                    // Each key adds one item for itself, then one for each anchor point.
                    KeyframeListItem    kfsItem = new KeyframeListItem(kf);
                    list.Add(kfsItem);

                    ParameterPoint[]            points = kf.AnchorPoints;
                    if (points != null)
                    {
                        foreach (ParameterPoint point in points)
                        {
                            kfsItem = new KeyframeListItem(kf, point);
                            list.Add(kfsItem);
                        }
                    }
                }
            }

            newKfs.Add(list);
            _keyframes.LoadNewList(newKfs);

            apply = bApply;

            OnPropertyChanged("Keyframes");
        }

        private readonly ModelCommand           _SeekCmd;
        public           System.Windows.Input.ICommand SeekCommand
        {
            get
            {
                return _SeekCmd; 
            }
        }

        private         void    SeekCommandExecute(Object parameter)
        {
            double    pos = 0;

            if (parameter is string)
            {
                pos = Convert.ToDouble(parameter as string);
            }
            else if (parameter is int || parameter is double)
            {
                pos = Convert.ToDouble(parameter);
            }
            else
            {
                return;
            }

            Seek(pos + StartPos);
        }

        private         ModelCommand    _AddKeyframeCommand;
        public          System.Windows.Input.ICommand AddKeyframeCommand
        {
            get
            {
                return _AddKeyframeCommand;
            }
        }

        /// <summary>
        /// Adds the optional pre-key, then a key at VisiblePosition as it stands, then rebuilds the
        /// list and updates the editor.
        /// </summary>
        private         void    AddKeyframeCommandExecute(Object Parameter)
        {
            AddPreKeyframe();
            PanoramaWrapper.AddKeyframe(visiblePosition);

            UpdateKeyFrames(true);
            UpdateEditor();
        }

        private         ModelCommand    _DelKeyframeCommand;
        public          System.Windows.Input.ICommand DelKeyframeCommand
        {
            get
            {
                return _DelKeyframeCommand;
            }
        }

        /// <summary>
        /// Removes the key at the selected key's time; does nothing without a selection.
        /// </summary>
        private         void    DelKeyframeCommandExecute(Object Parameter)
        {
            if (Keyframes.Properties.SelectedKeyframeList != null
                && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null)
            {
                double    pos = Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time;

                PanoramaWrapper.RemoveKeyframe(pos);

                UpdateKeyFrames(true);

                UpdateEditor();
            }
        }

        private         ModelCommand    _CopyKeyframeCommand;
        public          System.Windows.Input.ICommand CopyKeyframeCommand
        {
            get
            {
                return _CopyKeyframeCommand;
            }
        }

        private         void    CopyKeyframeCommandExecute(Object Parameter)
        {

        }

        private         bool    CanCopyKeyframeCommandExecute(Object Parameter)
        {
            return false;
        }

        private         ModelCommand    _PasteKeyframeCommand;
        public          System.Windows.Input.ICommand PasteKeyframeCommand
        {
            get
            {
                return _PasteKeyframeCommand;
            }
        }

        private         void    PasteKeyframeCommandExecute(Object Parameter)
        {

        }

        private         bool    CanPasteKeyframeCommandExecute(Object Parameter)
        {
            return false;
        }

        private         ModelCommand    _NextKeyframeCommand;
        public          System.Windows.Input.ICommand NextKeyframeCommand
        {
            get
            {
                return _NextKeyframeCommand;
            }
        }

        private         void NextKeyframeCommandExecute(Object Parameter)
        {
            _keyframes.NextNearestKeyframe();
        }

        private         ModelCommand    _PrevKeyframeCommand;
        public          System.Windows.Input.ICommand PrevKeyframeCommand
        {
            get
            {
                return _PrevKeyframeCommand;
            }
        }

        private         void PrevKeyframeCommandExecute(Object Parameter)
        {
            _keyframes.PrevNearestKeyframe();
        }

        private         ModelCommand    _ToggleKeyframeCommand;
        public          System.Windows.Input.ICommand ToggleKeyframeCommand
        {
            get
            {
                return _ToggleKeyframeCommand;
            }
        }

        /// <summary>
        /// Deletes the selected key if there is one, otherwise adds a key at the current position.
        /// </summary>
        private         void    ToggleKeyframeCommandExecute(Object parameter)
        {
            if (Keyframes.Properties.SelectedKeyframeList != null
                && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null)
            {
                DelKeyframeCommandExecute(parameter);
            }
            else
            {
                AddKeyframeCommandExecute(parameter);
            }
        }

        private         ModelCommand    _SettingsCommand;
        public          System.Windows.Input.ICommand SettingsCommand
        {
            get
            {
                return _SettingsCommand;
            }
        }

        /// <summary>
        /// The dialog's result replaces the settings that AddPreKeyframe uses and Destroy saves.
        /// </summary>
        private         void    SettingsCommandExecute(Object parameter)
        {
            settings = PanoramaSettingsDialog.RunDialog(settings);
        }

        DispatcherTimer ApplyTimer;

        /// <summary>
        /// Set by KeyframesEnabled and by UpdateKeyFrames with bApply; ApplyTimer_Tick sends one
        /// command and clears it.
        /// </summary>
        bool apply;

        /// <summary>
        /// Sends at most one property command per tick, and only after Open has set a command
        /// sequence. If the command cannot be created, apply stays set and the next tick retries;
        /// once one is created, apply is cleared even if the lock fails.
        /// </summary>
        void ApplyTimer_Tick(object sender, EventArgs e)
        {
            if (!apply || _keyframes.CommandSequence == null)
            {
                return;
            }

            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            IPanoramaPropertySetCommand cmd = registry.CreateCommand<IPanoramaPropertySetCommand>();
            if (cmd == null)
            {
                return;
            }

            cmd.EffectId = _keyframes.EffectID;
            cmd.Simulate = false;
            cmd.EffectDuration = _keyframes.EffectDuration;

            cmd.SetNewProp(Property);

            // Executed only if the context lock for cmd is obtained.
            if (_keyframes.CommandSequence != null
                && _keyframes.CommandSequence.TryLockContext(cmd, 0))
            {
                _keyframes.CommandSequence.Execute(cmd);
            }

            apply = false;
        }

        /// <summary>
        /// Finds the root movie editor model through the timeline model and sends Property as an
        /// effect command for its panorama sub-model, with that sub-model's EndPos - StartPos as
        /// duration. ChangePresetToCustom is notified even when no command is sent.
        /// </summary>
        public  void    UpdateEditor()
        {
            IMovieEditorModel model = (((IModel) _timelineModel).FindRootModel()) as IMovieEditorModel;
            if (model != null)
            {
                ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
                IEffectPropertySetCommand cmd = registry.CreateCommand<IEffectPropertySetCommand>();
                if (cmd == null)
                {
                    return;
                }
                cmd.EffectId = model.PanoramaSubModel.EffectId;

                cmd.Simulate = false;
                cmd.EffectDuration = model.PanoramaSubModel.EndPos - model.PanoramaSubModel.StartPos;
                cmd.SetNewProp(Property);


                if (model.CommandSequence.TryLockContext(cmd, 0))
                {
                    model.CommandSequence.Execute(cmd);
                }
            }

            OnPropertyChanged("ChangePresetToCustom");
        }


        private float volume = 1.0f;
        public  float   Volume
        {
            get
            {
                return volume;
            }
            set
            {
                // Zero maps to -10000; any other value maps to -1000 times 10 to the power (0.5 -
                // value), truncated. Example: 1 gives -316 and 0.5 gives -1000.
                if (volume != value)
                {
                    volume = value;
                    int    v;
                    if (value == 0.0f)
                    {
                        v = -10000;
                    }
                    else
                    {
                        v = (int)(-1000 * Math.Pow(10.0, (0.5 - value)));
                    }
                    CDC2Player.SetVolume(ID, v);

                    OnPropertyChanged("Volume");
                }
            }
        }


        /// <summary>
        /// Reads the keys at exactly VisiblePosition. Parameters 0, 1 and 2 are taken as x, y and z, and
        /// any without a key there stay 0.
        /// </summary>
        public void UpdateInlayView(IOperatorProperty property)
        {
            double x = 0, y = 0, z = 0;
            // Stays true while the left inlay is updated, so any SetView call in that time adds no
            // pre-keyframe; fov is then synced without zooming.
            updateView = true;
            for (int cnt = 0; cnt < property.Parameters.Count; cnt++)
            {
                IParameter param = property.Parameters[cnt];
                if (param == null)
                {
                    continue;
                }

                foreach (Braveren.PinnacleServices.Keyframe k in param.Keyframes)
                {
                    if (k.key.Time == visiblePosition)
                    {
                        switch (cnt)
                        {
                            case 0: x = (k.key.Value as TypedParameterValue<double>).Value; break;
                            case 1: y = (k.key.Value as TypedParameterValue<double>).Value; break;
                            case 2: z = (k.key.Value as TypedParameterValue<double>).Value; break;
                        }
                    }
                }
            }

            PanoramaAngle n = new PanoramaAngle(x, y, z);
            leftInlay.UpdateNewView(ref n);
            UpdateFov(n.Fov);
            updateView = false;
        }

        private bool updateView = false;


        /// <summary>
        /// Nonzero means muted; the player is told on each change. The constructor loads it from
        /// settings and Destroy saves it.
        /// </summary>
        private int             isMuted;
        public  int IsMuted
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
                    if (value == 0)
                    {
                        CDC2Player.Mute(ID, false);
                    }
                    else
                    {
                        CDC2Player.Mute(ID, true);
                    }

                    OnPropertyChanged("IsMuted");
                }
            }
        }
    }
}
