/*
 * Drives an editor for the fisheye-to-360 panorama effect on one timeline clip. SetTarget binds a
 * document, track and clip, and RefreshFishParam then reads the clip's timeline range and mark-in
 * and the effect's operator property. It pushes the fisheye centres and radius sampled at the
 * playhead into a frame model for display. When the frame model reports edited values, they become
 * Set interpolation actions keyed at the current frame and run as an effect interpolation command
 * through CommandSequence. Keyframe add, delete, toggle and navigation work through
 * KeyframedParametersList instances built from the operator's parameters. Document change events
 * reach the UI thread only once UIDispatcher is set; until then they are dropped.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.ResourceResolver;
using Braveren.AppFramework.Serialization;
using Braveren.AppFramework.Serialization.Transfer;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.MediaManager;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.MonitorEngine.Api;
using Braveren.NGStudio.PersistentStorage;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.SSDFramework.Wrappers;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Three time bases meet here: clip-relative time (keyframes, operator sampling), timeline time
    /// (CurPosition, Range_Start, Range_End) and transport time, which is timeline time minus
    /// Range_Start plus the clip's mark-in.
    /// </summary>
    public class FishEyeEditModel : GenericPreviewModel, IVideo360Model
    {
        #region 360 operator begin
        /// <summary>
        /// Backing commands for the keyframe buttons; each is created once in the constructor and
        /// wraps one private Execute method below.
        /// </summary>
        private ModelCommand _NextKeyframeCommand;    
        private ModelCommand _PrevKeyframeCommand;
        private ModelCommand _AddKeyframeCommand;
        private ModelCommand _DelKeyframeCommand;
        private ModelCommand _ToggleKeyframeCommand;
        /// <summary>
        /// Created in the constructor from whatever class implements the interface, and registered
        /// as a nested model; SetTarget sets its OriginalContentSize from the clip's video format.
        /// </summary>
        private IPanZoomModel _panZoomModel;

        /// <summary>
        /// Builds the seek, play and keyframe commands, sets pan/zoom to fit with no margin and no
        /// enlargement, and wires a fresh keyframe list to this model's commands.
        /// </summary>
        public FishEyeEditModel()
        {
            using (GBMess perfMess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "FishEyeEditModel()"))
            {
                _seekCmd = new ModelCommand(ExecuteSeek, null);
                _keyframeSeekCmd = new ModelCommand(ExecuteKeyframeSeek, null);
                _typeSeekCmd = new ModelCommand(ExecuteTypeSeek, null);
                _playCmd = new ModelCommand(ExecutePlay, null);

                _panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
                AddNestedModel(_panZoomModel);
                _panZoomModel.PnZCal.FitMargin = new Thickness(0);
                _panZoomModel.PnZCal.ZoomMode = ZoomModes.FitNoGrow;
                // Kept for ModifyPanoramaInterpolationPCLE, which creates its commands from this
                // registry and returns false when it is null.
                _cmdRegistry = PublicInterface.Get<ICommandRegistry>();

                _AddKeyframeCommand = new ModelCommand(AddKeyframeCommandExecute, null);
                _DelKeyframeCommand = new ModelCommand(DelKeyframeCommandExecute, null);
                _NextKeyframeCommand = new ModelCommand(NextKeyframeCommandExecute, null);
                _PrevKeyframeCommand = new ModelCommand(PrevKeyframeCommandExecute, null);
                _ToggleKeyframeCommand = new ModelCommand(ToggleKeyframeCommandExecute, null);
                // Replaces the list made by the field initializer, so the wiring below applies to
                // the instance the rest of the model uses.
                _keyframes = new KeyframedParametersList();
                // KeyframeSeekCommand returns _keyframeSeekCmd, so this must stay after that
                // command's creation above or the list would get null; list seeks then pass
                // through ExecuteKeyframeSeek, which adds Range_Start.
                _keyframes.SeekCommand = KeyframeSeekCommand;
                    
                // Lets the keyframe list's own controls add and delete keys through the same
                // handlers as the toolbar buttons.
                _keyframes.CreateKeyCommand = AddKeyframeCommand;
                _keyframes.DeleteKeyCommand = DelKeyframeCommand;
                _keyframes.IsSyncKeyframes = false;
            }
        }
        #endregion

        #region EditorModelBase Members

        /// <summary>
        /// Detaches from the bound document so it stops raising OnDocChanged into this model;
        /// reports true whatever the base call does.
        /// </summary>
        public override bool Shutdown()
        {
            if (_doc != null) _doc.DocumentChanged -= OnDocChanged;
            base.Shutdown();
            return true;
        }

        #endregion
        public System.Windows.Input.ICommand NextKeyframeCommand
        {
            get { return _NextKeyframeCommand; }
        }
        /// <summary>
        /// The list moves its selection and seeks through its SeekCommand, which the constructor
        /// set to KeyframeSeekCommand.
        /// </summary>
        private void NextKeyframeCommandExecute(object Parameter)
        {
            _keyframes.NextNearestKeyframe();
        }

        public System.Windows.Input.ICommand PrevKeyframeCommand
        {
            get { return _PrevKeyframeCommand; }
        }
        private void PrevKeyframeCommandExecute(object Parameter)
        {
            _keyframes.PrevNearestKeyframe();
        }

        public System.Windows.Input.ICommand AddKeyframeCommand
        {
            get { return _AddKeyframeCommand; }
        }
        /// <summary>
        /// Adds a key at the list's PlayerPos, which is clip-relative (set in
        /// TransportPropertyChanged), for every operator parameter. The edit goes through a new
        /// per-parameter list, not _keyframes, which RefreshFishParam fills as one merged list for
        /// the timeline display.
        /// </summary>
        private void AddKeyframeCommandExecute(object Parameter)
        {
            KeyframedParametersList newKeyframeList = GetTempKFPList();
            RefreshKeyframeList(ref newKeyframeList, false);

            newKeyframeList.AddKeyframeAtPosForAll(_keyframes.PlayerPos, _iop, false);

            OnPropertyChanged("ChangePresetToCustom");
        }

        public System.Windows.Input.ICommand DelKeyframeCommand
        {
            get { return _DelKeyframeCommand; }
        }
        /// <summary>
        /// Deletes at the time of the key selected in _keyframes, across all parameters. It expects
        /// a selected keyframe list and keyframe; ToggleKeyframeCommandExecute checks both before
        /// calling here.
        /// </summary>
        private void DelKeyframeCommandExecute(object Parameter)
        {
            KeyframedParametersList newKeyframeList = GetTempKFPList();
            RefreshKeyframeList(ref newKeyframeList, false);

            newKeyframeList.DeleteKeyframeAtPosForAll(_keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time,false);

            OnPropertyChanged("ChangePresetToCustom");
        }

        public System.Windows.Input.ICommand ToggleKeyframeCommand
        {
            get { return _ToggleKeyframeCommand; }
        }

        /// <summary>
        /// Deletes when a key is selected in _keyframes and adds one at the player position
        /// otherwise, so one button both sets and clears a key.
        /// </summary>
        private void ToggleKeyframeCommandExecute(object parameter)
        {
            if (Keyframes.Properties.SelectedKeyframeList != null && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null)
            {
                DelKeyframeCommandExecute(parameter);
            }
            else
            {
                AddKeyframeCommandExecute(parameter);
            }
        }

        /// <summary>
        /// Copies the seek command, seek offset and frame length from Keyframes and ties the list
        /// to the current effect; needs _panorama to be set. EffectDuration is the clip length,
        /// e.g. Range_Start 10 and Range_End 25 give 15, matching _iop.Duration set in
        /// RefreshFishParam.
        /// </summary>
        private KeyframedParametersList GetTempKFPList()
        {
            KeyframedParametersList tempKeyframesNew = new KeyframedParametersList()
            {
                EffectID = _panorama.ObjectId,
                EffectDuration = Range_End - Range_Start,
                CommandSequence = CommandSequence,
                SeekCommand = Keyframes.SeekCommand,
                SeekOffset = Keyframes.SeekOffset,
                FrameLength = Keyframes.FrameLength           
            };
           
            return tempKeyframesNew;
        }

        /// <summary>
        /// Builds one white KeyframeList per operator parameter, tagged with its ParameterID. Each
        /// list holds an item per keyframe followed by one item per anchor point of that key. Items
        /// wrap the parameter's keyframes as stored, so their times stay clip-relative. Only the
        /// contents of the passed list change, through LoadNewList.
        /// </summary>
        private void RefreshKeyframeList(ref KeyframedParametersList list, bool onlyFirstParameter)
        {
            KeyframedParametersList newKeyframesList = new KeyframedParametersList();
            newKeyframesList.FrameLength = M_Player.FrameLength;

            foreach (IParameter param in _iop.Parameters)
            {
                KeyframeList keyframeList = new KeyframeList();
                keyframeList.Properties.ParameterColor = Colors.White;
                keyframeList.ParameterID = param.ID;

                foreach (Keyframe key in param.Keyframes)
                {
                    var parameterPoint = key.key;
                    Keyframe keyFrame = new Keyframe(new ParameterPoint(parameterPoint.Value, key.key.Time + Range_Start), key.AnchorPoints, key.Interpolation, key.TimeInterpolation);
                    KeyframeListItem item = new KeyframeListItem(key);
                    keyframeList.Add(item);

                    var anchorList = key.AnchorPoints;
                    if (anchorList != null)
                    {
                        foreach (var anchorPoint in anchorList)
                        {
                           item = new KeyframeListItem(key, anchorPoint);
                            keyframeList.Add(item);
                        }
                    }
                }

                newKeyframesList.Add(keyframeList);

                // With onlyFirstParameter set, only the first parameter's list is built.
                if (onlyFirstParameter == true) break;
            }

            list.LoadNewList(newKeyframesList);
        }

        /// <summary>
        /// Merges every parameter's keyframes and anchor points into a single KeyframeList with no
        /// ParameterID. RefreshFishParam uses this to show all key positions on one track.
        /// </summary>
        private void RefreshKeyframeList(ref KeyframedParametersList list)
        {
            KeyframedParametersList newKeyframesList = new KeyframedParametersList();
            newKeyframesList.FrameLength = M_Player.FrameLength;

            KeyframeList keyframeList = new KeyframeList();
            keyframeList.Properties.ParameterColor = Colors.White;

            KeyframeListItem item;
            foreach (IParameter param in _iop.Parameters)
            {
                foreach (Keyframe key in param.Keyframes)
                {
                    var parameterPoint = key.key;
                    Keyframe keyFrame = new Keyframe(new ParameterPoint(parameterPoint.Value, key.key.Time + Range_Start), key.AnchorPoints, key.Interpolation, key.TimeInterpolation);
                    item = new KeyframeListItem(key);
                    keyframeList.Add(item);

                    var anchorList = key.AnchorPoints;
                    if (anchorList != null)
                    {
                        foreach (var anchorPoint in anchorList)
                        {
                            item = new KeyframeListItem(key, anchorPoint);
                            keyframeList.Add(item);
                        }
                    }
                }
            }

            newKeyframesList.Add(keyframeList);
            list.LoadNewList(newKeyframesList);
        }

        /// <summary>
        /// On a Position change, this keeps the keyframe list, the timeline scrubber, the
        /// delete/toggle controls and the frame view in step with the transport.
        /// </summary>
        protected override void TransportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.TransportPropertyChanged(sender, e);
            if (e.PropertyName == "Position")
            {
                // Converts timeline time to clip-relative time aligned to the frame grid, e.g.
                // CurPosition 12.5 with Range_Start 10 gives 2.5, aligned to the timeline's frame
                // length.
                _keyframes.PlayerPos = (new MTime(CurPosition - Range_Start)).Align(TimelineModel.FrameLength);

                // While the player is cueing, the scrubber is left alone.
                if (M_Player.Player.State != PlayerStates.Cue)
                {
                    TimelineModel.ScrubberTime = (double)((new MTime(CurPosition)).Align(TimelineModel.FrameLength));
                }

                // A selected key at clip time 0 hides delete and disables toggle, so the key at
                // the clip start cannot be removed from here; any other case, including no
                // selection, re-enables both.
                if (Keyframes.Properties.SelectedKeyframeList != null && Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null && (double)Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time == 0)
                {
                    Keyframes.IsDeleteVisible = System.Windows.Visibility.Collapsed;
                    ToggleKeyframeEnabled = false;
                }
                else
                {
                    Keyframes.IsDeleteVisible = System.Windows.Visibility.Visible;
                    ToggleKeyframeEnabled = true;
                }

                OnPropertyChanged("CurPosition");
                // Resamples the operator at the new position so the frame overlay follows
                // interpolated values.
                RefreshFrame();
            }
        }

        public KeyframedParametersList Keyframes
        {
            get
            {
                return _keyframes;
            }
        }

        /// <summary>
        /// The constructor replaces this initial instance before any use.
        /// </summary>
        public KeyframedParametersList _keyframes = new KeyframedParametersList();

        
        
        
        private void BasePlayerChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Position":
                case "StartPos":
                case "EndPos":
                case "IsPlaying":
                case "IsFullScreen":
                    break;
            }

        }

        #region IVideo360Model
        public IPanZoomModel M_PanZoomModel
        {
            get { return _panZoomModel; }
        }

        private ModelCommand _seekCmd;
        private ModelCommand _keyframeSeekCmd;
        private ModelCommand _typeSeekCmd;
        double _rangeEnd;
        double _rangeStart;
        private ModelCommand _playCmd;
        double _visibleStart;
        double _visibleSpan;
        int _keyframeEnabled;
        double _markIn;
        bool _toggleKeyframeEnabled = true;

        /// <summary>
        /// Maps transport time to timeline time. With mark-in 4, Range_Start 10 and transport 6,
        /// the getter gives 6 - 4 + 10 = 12, and setting 12 writes 12 - 10 + 4 = 6 back to the
        /// transport.
        /// </summary>
        public double CurPosition
        {
            get { return (double)(M_Transport.Position - (MTime)_markIn + (MTime)Range_Start); }
            set
            {
                M_Transport.Position = (MTime)(value - Range_Start + _markIn);
            }
        }

        public System.Windows.Input.ICommand KeyframeSeekCommand
        {
            get { return _keyframeSeekCmd; }
        }
        private void ExecuteKeyframeSeek(object parameter)
        {
            double position = 0;
            if (parameter is string)
            {
                position = System.Convert.ToDouble(parameter as string);
            }
            else if (parameter is Int32 || parameter is double)
            {
                position = System.Convert.ToDouble(parameter);
            }
            else
            {
                return;
            }
            position = position + Range_Start;
            ExecuteSeek(position);
        }

        public System.Windows.Input.ICommand SeekCommand
        {
            get { return _seekCmd; }
        }
        /// <summary>
        /// Takes timeline time and seeks the transport to the matching source time, e.g. 12.5 with
        /// Range_Start 10 and mark-in 4 seeks to 6.5.
        /// </summary>
        private void ExecuteSeek(object parameter)
        {
            double position = 0;
            if (parameter is string)
            {
                position = System.Convert.ToDouble(parameter as string);
            }
            else if (parameter is Int32 || parameter is double)
            {
                position = System.Convert.ToDouble(parameter);
            }
            else
            {
                return;
            }
            position = (position - Range_Start + _markIn);
            M_Transport.SeekCommand.Execute(position);
        }

        public System.Windows.Input.ICommand TypeSeekCommand
        {
            get { return _typeSeekCmd; }
        }
        /// <summary>
        /// Accepts a string or int code, not a double: 1 goes to Range_Start, 2 back one frame, 3
        /// forward one frame, 4 to Range_End. Any other value does nothing. The one-frame steps are
        /// not clamped to the clip range.
        /// </summary>
        private void ExecuteTypeSeek(object parameter)
        {
            int type = 0;
            if (parameter is string)
            {
                type = System.Convert.ToInt32(parameter as string);
            }
            else if (parameter is Int32)
            {
                type = (int)parameter;
            }
            else
            {
                return;
            }
            switch (type)
            {
                case 1:
                    {
                        CurPosition = Range_Start;
                        break;
                    }
                case 2:
                    {
                        CurPosition = (double)((MTime)CurPosition - M_Player.FrameLength);
                        break;
                    }
                case 3:
                    {
                        CurPosition = (double)((MTime)CurPosition + M_Player.FrameLength);
                        break;
                    }
                case 4:
                    {
                        CurPosition = Range_End;
                        break;
                    }
                default: break;

            }
        }

        public System.Windows.Input.ICommand PlayCommand
        {
            get { return _playCmd; }
        }
        /// <summary>
        /// Plays when stopped and pauses when playing, so one button toggles both.
        /// </summary>
        private void ExecutePlay(object parameter)
        {
            if (!M_Player.IsPlaying)
            {
                this.M_Player.Play();
            }
            else
            {
                this.M_Player.Player.Pause();
            }
        }

        /// <summary>
        /// Timeline end of the clip, set by RefreshFishParam from the track; notifies only when the
        /// value changes.
        /// </summary>
        public double Range_End
        {
            get { return _rangeEnd; }
            set
            {
                if (_rangeEnd != value)
                {
                    _rangeEnd = value;
                    OnPropertyChanged("Range_End");
                }
            }
        }

        /// <summary>
        /// Timeline start of the clip; most conversions between timeline and clip-relative time
        /// subtract this value.
        /// </summary>
        public double Range_Start
        {
            get { return _rangeStart; }
            set
            {
                if (_rangeStart != value)
                {
                    _rangeStart = value;
                    OnPropertyChanged("Range_Start");
                }
            }
        }

        /// <summary>
        /// Also raises KeyframeVisibleStart, because that value is derived from this one.
        /// </summary>
        public double VisibleStart
        {
            get { return _visibleStart; }
            set
            {
                if (_visibleStart != value)
                {
                    _visibleStart = value;
                    this.OnPropertyChanged("VisibleStart");
                    this.OnPropertyChanged("KeyframeVisibleStart");

                }
            }
        }
        /// <summary>
        /// VisibleStart in clip-relative time; RefreshFishParam sets VisibleStart to Range_Start,
        /// so this is 0 after a refresh.
        /// </summary>
        public double KeyframeVisibleStart
        {
            get
            {
                return _visibleStart - Range_Start;
            }
        }
        public double VisibleSpan
        {
            get { return _visibleSpan; }
            set
            {
                if (_visibleSpan != value)
                {
                    _visibleSpan = value;
                    this.OnPropertyChanged("VisibleSpan");
                }
            }

        }

        /// <summary>
        /// 1 when any parameter has keyframes enabled and at least one key, else 0.
        /// RefreshFishParam writes the field directly without notifying, and SetTarget and document
        /// changes raise KeyframesEnabled afterwards.
        /// </summary>
        public int KeyframesEnabled
        {
            get { return _keyframeEnabled; }
            set
            {
                if (_keyframeEnabled != value)
                {
                    _keyframeEnabled = value;
                    OnPropertyChanged("KeyframesEnabled");
                }
            }
        }
        public bool ToggleKeyframeEnabled
        {
            get
            {
                return _toggleKeyframeEnabled;
            }
            set
            {
                if (_toggleKeyframeEnabled != value)
                {
                    _toggleKeyframeEnabled = value;
                    OnPropertyChanged("ToggleKeyframeEnabled");
                }
            }
        }
        public System.Windows.Media.Brush StaticBrush
        {
            get
            {
                // The resource is looked up as a WPF brush, and White is used when it is missing or
                // of another type.
                System.Windows.Media.Brush brush = System.Windows.Application.Current.Resources["Skin02_panoramaFrameColor_Brush"] as System.Windows.Media.Brush; 
                if (brush != null)
                    return brush;
                else
                    return System.Windows.Media.Brushes.White;
            }
        }
        #endregion

        /// <summary>
        /// Rebinds to a document, track and clip, then reloads ranges, effect parameters and
        /// keyframes. SetClip runs and the playhead is clamped only when the target actually
        /// changes, so a repeat call with the same objects keeps the position.
        /// </summary>
        public void SetTarget(IDocument doc, ITrack track, IBaseClip clip)
        {
            using (GBMess perfMess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "FishEyeEditModel.SetTarget()"))
            {
                // Computed before the fields are overwritten, because afterwards the comparison
                // would always be true.
                bool _bSame = (_doc == doc) && (_track == track) && (_clip == clip);

                IDocumentManager docManager = PublicInterface.Get<IDocumentManager>();
                if (_doc != null)
                {
                    _doc.DocumentChanged -= OnDocChanged;
                }
                if (doc != null)
                {
                    // Binds to the document the manager holds for that id, not to the passed
                    // instance, and listens for its changes.
                    _doc = docManager.GetDocument(doc.DocumentId);
                    if (_doc != null) _doc.DocumentChanged += OnDocChanged;
                }
                else
                {
                    _doc = null;
                }


                _track = track;
                _clip = clip;
                if (!_bSame)
                {
                    SetClip(clip);
                }
                IResolution resolutionClip = (clip == null) ? null : clip.As<IResolution>();
                VideoSourceInfo info;
                // Source format at time 0 sets the pan/zoom content size, with width scaled by
                // pixel aspect, e.g. 1440 pixels at aspect 1.5 give width 2160.
                if (resolutionClip != null && resolutionClip.GetVideoSourceInfo((MTime)0, out info))
                {
                    M_PanZoomModel.OriginalContentSize = new System.Windows.Size((double)(info.VideoFormat.PixelX * info.VideoFormat.PixelAspect), (double)info.VideoFormat.PixelY);
                }

                // Must run before the clamp below so VisibleStart and VisibleSpan describe the new
                // clip.
                RefreshFishParam();
                if (_track != null && _clip != null)
                {
                    if (!_bSame)
                    {
                        // Keeps the playhead inside the visible window, e.g. VisibleStart 10 and
                        // span 15 turn 30 into 25 and 4 into 10.
                        CurPosition = Math.Max(VisibleStart, CurPosition);
                        CurPosition = Math.Min(VisibleStart + VisibleSpan, CurPosition);
                    }
                }
                _keyframes.FrameLength = (MTime)this.TimelineModel.FrameLength;
                OnPropertyChanged("IsShowLeftFishEye");
                OnPropertyChanged("IsShowRightFishEye");
                OnPropertyChanged("StaticBrush");
                OnPropertyChanged("LeftCaptureModel");
                OnPropertyChanged("KeyframesEnabled");
            }
        }

        #region 360 prop begin
        
        private ICommandRegistry _cmdRegistry;
        
        IBaseClip _clip;
        ITrack _track;
        IDocument _doc;
        Dispatcher _uiDispatcher;
        /// <summary>
        /// Drops the event when no dispatcher has been set. On the UI thread it handles the change
        /// at once; otherwise it posts at Send priority.
        /// </summary>
        public void OnDocChanged(object sender, DocumentChangedEventArgs changedArgs)
        {
            if (_uiDispatcher == null)
            {
                return;
            }

            if (_uiDispatcher.CheckAccess())
            {
                OnDocumentChangedUIThread(changedArgs);
            }
            else
            {
                _uiDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<DocumentChangedEventArgs>(OnDocumentChangedUIThread), changedArgs);
            }
        }

        /// <summary>
        /// For Unknown, DetailsChanged, ReplaceDoc or null args, refreshes the document and
        /// re-resolves the track and clip by ObjectId. Either can become null if it vanished, and
        /// RefreshFishParam then resets the ranges to 0. Save and other change types do nothing.
        /// </summary>
        private void OnDocumentChangedUIThread(DocumentChangedEventArgs changedArgs)
        {
            if (_doc == null) return;
            DocumentChangeType changeType = (changedArgs != null) ? changedArgs.ChangeType : DocumentChangeType.Unknown;
            switch (changeType)
            {
                case DocumentChangeType.Unknown:
                case DocumentChangeType.DetailsChanged:
                case DocumentChangeType.ReplaceDoc:
                    {
                        _doc.Refresh();
                        if (_track != null)
                        {
                            IObjectSnapshot trackObject = _doc.GetObject(_track.ObjectId);
                            _track = (trackObject == null) ? null : trackObject.As<ITrack>();
                        }
                        if (_clip != null)
                        {
                            IObjectSnapshot clipObject = _doc.GetObject(_clip.ObjectId);
                            _clip = (clipObject == null) ? null : clipObject.As<IBaseClip>();
                        }
                        RefreshFishParam();

                        OnPropertyChanged("IsShowLeftFishEye");
                        OnPropertyChanged("IsShowRightFishEye");
                        OnPropertyChanged("StaticBrush");
                        OnPropertyChanged("LeftCaptureModel");
                        OnPropertyChanged("KeyframesEnabled");
                    }
                    break;

                case DocumentChangeType.Save:
                    break;
            }
        }

        public Dispatcher UIDispatcher
        {
            get
            {
                return _uiDispatcher;
            }
            set
            {
                _uiDispatcher = value;
            }
        }
        protected ICommandSequence _CommandSequence;

        /// <summary>
        /// Used for executing and locking in ModifyPanoramaInterpolationPCLE and copied into the
        /// keyframe lists; RefreshFishParam copies the value current at that time, so set it before
        /// SetTarget.
        /// </summary>
        public ICommandSequence CommandSequence
        {
            get
            {
                return _CommandSequence;
            }
            set
            {
                _CommandSequence = value;
            }
        }

        protected bool DoCommandExecute(Braveren.PinnacleServices.Commands.ICommand cmd)
        {
            return DoCommandExecute(cmd, false);
        }

        /// <summary>
        /// In async mode the result is unknown, so true is returned as soon as the command is
        /// queued.
        /// </summary>
        protected bool DoCommandExecute(Braveren.PinnacleServices.Commands.ICommand cmd, bool bAsync)
        {
            if (bAsync)
            {
                CommandSequence.ExecuteAsync(cmd, null, null);
                return true;
            }
            else
            {
                return CommandSequence.Execute(cmd);
            }
        }

        #region refresh operator param
        
        /// <summary>
        /// Effect and operator property of the bound clip, reset on each RefreshFishParam; when
        /// either is null, parameter reads and edits do nothing.
        /// </summary>
        IEffect _panorama = null;
        IOperatorProperty _iop = null;
        
        bool _isShowLeftFishEye = false;
        bool _isShowRightFishEye = false;
        

        /// <summary>
        /// Recomputes everything taken from the track: range, visible window, mark-in, the effect,
        /// which eyes to show, the keyframe list and the frame overlay. Without a track and clip,
        /// or without a panorama effect or operator property, it returns early with both eye flags
        /// false and an empty frame.
        /// </summary>
        private void RefreshFishParam()
        {
            uint clipIndex;
            if (_track != null && _clip != null)
            {
                clipIndex = _track.GetClipIndex(_clip.ObjectId);
                // Clip times 0 and 1 give the clip's start and end on the timeline.
                Range_Start = _track.GetClipTime(clipIndex, 0);
                Range_End = _track.GetClipTime(clipIndex, 1);
                VisibleStart = Range_Start;
                VisibleSpan = Range_End - Range_Start;
                _markIn = (double)_track.GetMarkIn(clipIndex);
            }
            else
            {
                _markIn = 0;
                Range_Start = 0;
                Range_End = 0;
            }
      
            _leftCaptureModel.Init(this);
            // Removing before adding keeps a single subscription across repeated refreshes.
            _leftCaptureModel.PropertyChanged -= OnFrameModelPropertyChanged;
            _leftCaptureModel.PropertyChanged += OnFrameModelPropertyChanged;
            // Clears the overlay first so an early return below leaves nothing stale on screen.
            _leftCaptureModel.SetParameters(new FrameControlDescribe_360(), false);

            _keyframeEnabled = 0;

            _panorama = null;
            _iop = null;
            _isShowLeftFishEye = false;
            _isShowRightFishEye = false;
            if (_clip == null || _track == null) return;
            clipIndex = _track.GetClipIndex(_clip.ObjectId);
            _panorama = _track.GetClipPanoramaEffect(clipIndex);
            if (_panorama == null) return;
            _iop = _panorama.GetProperty(_panorama.Categories);
            if (_iop == null) return;
            // Operator duration is the clip length, the same value used as EffectDuration for the
            // keyframe commands.
            _iop.Duration = Range_End - Range_Start;
            // Single-fisheye operators show one eye and double-fisheye operators show both; any
            // other operator shows none.
            if (_iop.ID == TimelineMediaEditorModel.SingleFisheyeToStandardID || _iop.ID == TimelineMediaEditorModel.SingleFisheyeToEquirectangularID)
                _isShowLeftFishEye = true;

            if (_iop.ID == TimelineMediaEditorModel.DoubleFisheyeToStandardID || _iop.ID == TimelineMediaEditorModel.DoubleFisheyeToEquirectangularID)
            {
                _isShowLeftFishEye = true;
                _isShowRightFishEye = true;
            }

            _keyframes.QueryParameterIdFromProperty = true;    
            _keyframes.Property = _iop;                                   //发送关键帧的指令的时候要显示指明参数属性是我们传入的，否则默认是从剪切属性中查找的。
            
            //刷新以后生成一份keyframes，给进度条显示对应关键帧位置用
            RefreshKeyframeList(ref _keyframes);

            //这两个设置属性需要排在RefreshKeyframeList后
            _keyframes.CommandSequence = CommandSequence;
            _keyframes.EffectID = _panorama.ObjectId;
            _keyframes.EffectDuration = Range_End - Range_Start;
            _keyframes.IsSyncKeyframes = false;

            // Samples the operator now that _iop is set, replacing the blank overlay pushed above.
            RefreshFrame();

            //是否显示关键帧
            bool bKeyFrame = false;
            // Stops at the first parameter with keyframes enabled and a non-empty key collection.
            foreach (var prop in _iop.Parameters)
            {
                if (prop.KeyframesEnabled == true)
                {
                    var keys = prop.Keyframes;
                    if (keys != null)
                    {
                        if (keys.Count > 0)
                        {
                            bKeyFrame = true;
                            break;
                        }
                    }
                }
            }
            _keyframeEnabled = (bKeyFrame == true) ? 1 : 0;
        }

        /// <summary>
        /// Samples the operator at the playhead and hands the result to the left frame model.
        /// </summary>
        private void RefreshFrame()
        {
            FrameControlDescribe_360 describe = ParameterFromIOperatorProperty();
            _leftCaptureModel.SetParameters(describe, false);
        }
        /// <summary>
        /// OnFrameModelPropertyChanged skips a frame model whose Describe equals this value.
        /// </summary>
        private FrameControlDescribe_360 _panoramaParameter = new FrameControlDescribe_360();
        public FrameControlDescribe_360 PanoramaParameter
        {
            get
            {
                return _panoramaParameter;
            }
            set
            {
                if (_panoramaParameter != value)
                {
                    _panoramaParameter = value;
                    OnPropertyChanged("PanoramaParameter");
                }
            }
        }

        private Video360FrameModel _leftCaptureModel = new Video360FrameModel();
        public Video360FrameModel LeftCaptureModel
        {
            get { return _leftCaptureModel; }
        }
      
        /// <summary>
        /// Turns a "Parameters" change from the frame model into a keyframe edit at the current
        /// frame. An unknown operator or null _iop yields no actions and nothing happens. The frame
        /// model's Dragging state is copied here and passed as the simulate flag, so drags run
        /// simulated and asynchronous while other edits run for real and synchronously.
        /// </summary>
        private void OnFrameModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Parameters"://点击修
                    Video360FrameModel frameModel = sender as Video360FrameModel;
                    if (frameModel == null || frameModel.Describe == PanoramaParameter)
                        return;

                    List<ActionParameter> actionList = CreateActionParametersForDescribe(frameModel.Describe);
                    if (actionList.Count > 0)
                    {
                        OperatorInterpolationAction[] action = CreateActionArray(actionList, TimeInterpolation.CurrentFrame);
                        Dragging = frameModel.Dragging;

                        ModifyPanoramaInterpolationPCLE(action, Dragging);
                        OnPropertyChanged("ChangePresetToCustom");
                    }
                    break;
            }
        }
        /// <summary>
        /// Changing it re-raises StaticBrush.
        /// </summary>
        bool _Dragging = false;
        public bool Dragging
        {
            get { return _Dragging; }
            set
            {
                if (_Dragging != value)
                {
                    _Dragging = value;
                    OnPropertyChanged("StaticBrush");
                }
            }
        }

        /// <summary>
        /// Sends the actions as an effect interpolation command on the clip's panorama effect,
        /// looked up again from the track by clip index. It returns false when the registry, track
        /// or command sequence is missing, or when the context lock fails. Keys snap within one
        /// frame. Simulated commands run asynchronously and report true at once.
        /// </summary>
        public bool ModifyPanoramaInterpolationPCLE(OperatorInterpolationAction[] actions, bool IsSimulate)
        {
            if (_cmdRegistry == null || _track == null || CommandSequence == null)
                return false;

            uint selected = _track.GetClipIndex(_clip.ObjectId);
            IEffect pan = _track.GetClipPanoramaEffect(selected);
            IEffectInterpolationCommand cmd = _cmdRegistry.CreateCommand<IEffectInterpolationCommand>();

            cmd.EffectId = pan.ObjectId;
            cmd.KeySnapTolerance = M_Player.FrameLength;
            cmd.SetActions( actions);
            cmd.EffectDuration = Range_End - Range_Start;
            cmd.Simulate = IsSimulate;
            cmd.SyncKeyframes = false;//全局的是否自动同步修改关键帧

            if (CommandSequence.TryLockContext(cmd, 0) != true) return false;

            return DoCommandExecute(cmd, IsSimulate);
        }

        #endregion

        #region set fish param to topaz operator
        /// <summary>
        /// Makes one Set action per parameter, in list order, all with the same time interpolation.
        /// </summary>
        OperatorInterpolationAction[] CreateActionArray(List<ActionParameter> parameters, TimeInterpolation ti)
        {
            List<OperatorInterpolationAction> list = new List<OperatorInterpolationAction>();
          
            for (int i = 0; i < parameters.Count; i++)
            {
                list.Add(CreateAction(parameters[i].paramID, parameters[i].value, ti));
            }
            
            return list.ToArray();
        }

        /// <summary>
        /// The key time is clip-relative and frame-aligned, e.g. CurPosition 12.52 with
        /// VisibleStart 10 gives 2.52 snapped to the frame grid. It relies on VisibleStart
        /// equalling Range_Start, which RefreshFishParam ensures. Values use linear interpolation
        /// and no anchor points.
        /// </summary>
        OperatorInterpolationAction CreateAction(int paramID, double value, TimeInterpolation ti)
        {
            return new OperatorInterpolationAction()
            {
                type = OperatorInterpolationActionType.Set,
                ParameterID = paramID,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.eParmType_Double, value), new MTime(CurPosition - VisibleStart).Align(TimelineModel.FrameLength)),
                    null, InterpolationTypes.eInterp_Linear,
                    ti)
            };
        }

        /// <summary>
        /// Maps the frame description to operator parameter IDs; each case must use the same IDs as
        /// the matching case in ParameterFromIOperatorProperty, or edits would land on other
        /// parameters than the ones displayed. Single-eye operators take eye 0 and the radius;
        /// double-eye operators also take eye 1.
        /// </summary>
        List<ActionParameter> CreateActionParametersForDescribe(FrameControlDescribe_360 Describe)
        {
            List<ActionParameter> list = new List<ActionParameter>();
 
            if (_iop == null) return list;
            if (_iop.ID == TimelineMediaEditorModel.SingleFisheyeToStandardID)
            {
                list.Add(new ActionParameter(6, Describe.CenterPoint[0].X));
                list.Add(new ActionParameter(5, Describe.CenterPoint[0].Y));
                list.Add(new ActionParameter(7, Describe.Radius));
            }
            else if (_iop.ID == TimelineMediaEditorModel.SingleFisheyeToEquirectangularID)
            {
                list.Add(new ActionParameter(2, Describe.CenterPoint[0].X));
                list.Add(new ActionParameter(1, Describe.CenterPoint[0].Y));
                list.Add(new ActionParameter(3, Describe.Radius));
            }
            else if (_iop.ID == TimelineMediaEditorModel.DoubleFisheyeToStandardID)
            {
                list.Add(new ActionParameter(5, Describe.CenterPoint[0].X));
                list.Add(new ActionParameter(4, Describe.CenterPoint[0].Y));

                list.Add(new ActionParameter(7, Describe.CenterPoint[1].X));
                list.Add(new ActionParameter(6, Describe.CenterPoint[1].Y));

                list.Add(new ActionParameter(8, Describe.Radius));
            }
            else if (_iop.ID == TimelineMediaEditorModel.DoubleFisheyeToEquirectangularID)
            {
                list.Add(new ActionParameter(2, Describe.CenterPoint[0].X));
                list.Add(new ActionParameter(1, Describe.CenterPoint[0].Y));

                list.Add(new ActionParameter(4, Describe.CenterPoint[1].X));
                list.Add(new ActionParameter(3, Describe.CenterPoint[1].Y));

                list.Add(new ActionParameter(5, Describe.Radius));
            }

            return list;
        }
        #endregion

        /// <summary>
        /// Reads each parameter's interpolated value at clip time CurPosition - VisibleStart,
        /// which, unlike CreateAction, is not frame-aligned. It uses the same per-operator IDs as
        /// CreateActionParametersForDescribe. An unknown operator gives EyeCount 0, and a null _iop
        /// returns a new default description.
        /// </summary>
        private FrameControlDescribe_360 ParameterFromIOperatorProperty()
        {
            FrameControlDescribe_360 describe = new FrameControlDescribe_360();

            if (_iop == null) return describe;

            if (_iop.ID == TimelineMediaEditorModel.SingleFisheyeToStandardID)
            {             
                describe.EyeCount = 1;
                
                describe.CenterPoint[0].X = (_iop.GetParameter(6).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;
                describe.CenterPoint[0].Y = (_iop.GetParameter(5).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;
                describe.Radius = (_iop.GetParameter(7).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;

            }
            else if (_iop.ID == TimelineMediaEditorModel.DoubleFisheyeToStandardID)
            {
                describe.EyeCount = 2;

                describe.CenterPoint[0].X = ((TypedParameterValue<double>)_iop.GetParameter(5).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[0].Y = ((TypedParameterValue<double>)_iop.GetParameter(4).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[1].X = ((TypedParameterValue<double>)_iop.GetParameter(7).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[1].Y = ((TypedParameterValue<double>)_iop.GetParameter(6).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;

                describe.Radius = ((TypedParameterValue<double>)_iop.GetParameter(8).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
            }
            else if (_iop.ID == TimelineMediaEditorModel.SingleFisheyeToEquirectangularID)
            {
                describe.EyeCount = 1;

                describe.CenterPoint[0].X = (_iop.GetParameter(2).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;
                describe.CenterPoint[0].Y = (_iop.GetParameter(1).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;
                describe.Radius = (_iop.GetParameter(3).InterpolatedValue(new MTime(CurPosition - VisibleStart)) as TypedParameterValue<double>).Value;
            }
            else if (_iop.ID == TimelineMediaEditorModel.DoubleFisheyeToEquirectangularID)
            {
                describe.EyeCount = 2;

                describe.CenterPoint[0].X = ((TypedParameterValue<double>)_iop.GetParameter(2).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[0].Y = ((TypedParameterValue<double>)_iop.GetParameter(1).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[1].X = ((TypedParameterValue<double>)_iop.GetParameter(4).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
                describe.CenterPoint[1].Y = ((TypedParameterValue<double>)_iop.GetParameter(3).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;

                describe.Radius = ((TypedParameterValue<double>)_iop.GetParameter(5).InterpolatedValue(new MTime(CurPosition - VisibleStart))).Value;
            }
            else
            {
                describe.EyeCount = 0;
            }
            return describe;
        }

        /// <summary>
        /// Recomputed by RefreshFishParam; SetTarget and document changes raise the change
        /// notifications for both eye flags.
        /// </summary>
        public bool IsShowLeftFishEye
        {
            get { return _isShowLeftFishEye; }
        }
        public bool IsShowRightFishEye
        {
            get { return _isShowRightFishEye; }
        }
        #endregion
    }
}
