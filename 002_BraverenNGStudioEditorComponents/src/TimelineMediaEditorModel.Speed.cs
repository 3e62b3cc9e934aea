/*
 * Speed and time-remapping state for the timeline media editor: bindable flags, anchor, positions
 * and speed keyframes, where each user change is packaged as a SpeedSetCommand object and passed
 * to ExcuteSpeedCommand. Positions live in two coordinate systems, the timeline position and the
 * speed-panel position, and two converters map between them using _speed, stretch and reverse.
 * InitRemapping must run first to create the commands and hook list and property events.
 * RebuildTimeRemapping sets the panel range, and RebuildEffectEditor_TimeRemapping copies _speed
 * into the view state, or restores defaults when there is no _speed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands;
using Braveren.PinnacleServices.Commands.Sequence;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// Looks up the preset ID by exact name in ChannelMixer.GetRealPresets(), falling back to 1
        /// when the list is null or empty, the name is null or empty, or nothing matches. The loop
        /// has no break, so with duplicate names the last match wins. The correction is added only
        /// when _effects has no channel-mixer correction yet (negative index) or the first
        /// FxChannelMixer entry reports none before the change.
        /// </summary>
        private void AddChannelMixer(string presetName, OperatorInterpolationAction[] actions, bool commit)
        {
            int presetId = 1;

            var Cms = ChannelMixer.GetRealPresets();
            if (Cms != null && Cms.Count > 0 && !string.IsNullOrEmpty(presetName))
            {
                foreach (var c in Cms)
                {
                    if (c.PresetName.Equals(presetName))
                    {
                        presetId = c.PresetID;
                    }
                }
            }
            int index = _effects.GetIndex_Correction(SourceCategories.ChannelMixer, channelMixerID);
            if (index < 0 || !FxChannelMixer[0].HasChannelMixer_BeforeChange)
            {
                _effects.Add_Correction(channelMixerID, 0, presetId, commit,actions);

            }
        }

        /// <summary>
        /// The position at the range start can't toggle a keyframe; SpeedPosition's setter raises
        /// the change notification for this derived value.
        /// </summary>
        public bool CanToggleKeyframe
        {
            get
            {
                return _speedPosition != _speedRangeStart;
            }
        }
        /// <summary>
        /// Inverse view of IsStretch. The setter writes only when IsStretch equals the requested
        /// value, which is exactly when the request differs from the current getter; IsStretch's
        /// setter then notifies this property too.
        /// </summary>
        public bool BasedOnOriginalFrame
        {
            get
            {
                return !IsStretch;
            }
            set
            {
                if (IsStretch == value)
                    IsStretch = !value;
            }
        }

        /// <summary>
        /// A real change sends the keyframe or uniform speed commands through
        /// DealSpeedKeyframeEnableChanged before bindings are notified.
        /// </summary>
        public bool SpeedKeyframesEnabled
        {
            get
            {
                return _speedKeyframesEnabled;
            }
            set
            {
                if (_speedKeyframesEnabled != value)
                {
                    _speedKeyframesEnabled = value;
                    DealSpeedKeyframeEnableChanged();
                    OnPropertyChanged("SpeedKeyframesEnabled");
                }
            }
        }
        /// <summary>
        /// Each real change sends a Reverse bool-set command carrying the new value; setting the
        /// same value sends nothing.
        /// </summary>
        public bool IsReverse
        {
            get
            {
                return _isReverse;
            }
            set
            {
                if (_isReverse != value)
                {
                    _isReverse = value;
                    SpeedSetCommandBoolSet _bool = new SpeedSetCommandBoolSet();
                    _bool.Type = SpeedBoolSetType.Reverse;
                    _bool.value = value;
                    ExcuteSpeedCommand(_bool);
                    OnPropertyChanged("IsReverse");
                }
            }
        }
        /// <summary>
        /// IsSmooth and IsHoldPitch both go through DealSpeedOptionsChanged, which sends both flags
        /// in one value, so changing one resends the other's current state.
        /// </summary>
        public bool IsSmooth
        {
            get
            {
                return _isSmooth;
            }
            set
            {
                if (_isSmooth != value)
                {
                    _isSmooth = value;
                    DealSpeedOptionsChanged();
                    OnPropertyChanged("IsSmooth");

                }
            }
        }
        public bool IsHoldPitch
        {
            get
            {
                return _isHoldPitch;
            }
            set
            {
                if (_isHoldPitch != value)
                {
                    _isHoldPitch = value;
                    DealSpeedOptionsChanged();
                    OnPropertyChanged("IsHoldPitch");
                }
            }
        }

        /// <summary>
        /// The field is stored and notified before the command is built, so anything reading
        /// IsStretch during ExcuteSpeedCommand sees the new value.
        /// </summary>
        public bool IsStretch
        {
            get
            {
                return _isStretch;
            }
            set
            {
                if (_isStretch != value)
                {
                    _isStretch = value;
                    OnPropertyChanged("IsStretch");
                    SpeedSetCommandSpeedTypesSet speedTypeSet = new SpeedSetCommandSpeedTypesSet();
                    // Turning stretch off chooses Keyframe when _speed has at least one keyframe
                    // and Uniform otherwise; e.g. a clip with two speed keyframes returns to
                    // Keyframe mode.
                    if (value)
                        speedTypeSet.value = SpeedTypes.Stretch;
                    else if (_speed != null && _speed.Keyframes != null && _speed.Keyframes.Count > 0)
                        speedTypeSet.value = SpeedTypes.Keyframe;
                    else
                        speedTypeSet.value = SpeedTypes.Uniform;
                    ExcuteSpeedCommand(speedTypeSet);

                    OnPropertyChanged("BasedOnOriginalFrame");
                }
            }
        }
        public ViewKeyFrame SelectedSpeedKeyframe
        {
            get { return _selectedSpeedKeyframe; }
            set
            {
                if (_selectedSpeedKeyframe != value)
                {
                    _selectedSpeedKeyframe = value;
                    OnPropertyChanged("SelectedSpeedKeyframe");

                }
            }
        }

        public ICommand ToggleSpeedKeyframeCommand { get { return _toggleSpeedKeyframeCommand; } }
        /// <summary>
        /// Toggles by whether a keyframe sits exactly at the current speed position:
        /// SetSpeedPosition keeps SelectedSpeedKeyframe set to the keyframe whose Time equals that
        /// position, or null.
        /// </summary>
        private void ExcuteToggleSpeedKeyframe(Object parameter)
        {
            if (_selectedSpeedKeyframe == null)
            {
                AddCurPositionSpeedKeyframe();
            }
            else
            {
                RemoveCurPositionSpeedKeyframe();
            }
        }

        public ICommand NextSpeedKeyframeCommand { get { return _nextSpeedKeyframeCommand; } }

        /// <summary>
        /// Scans forward and jumps to the first keyframe later than SpeedPosition, which is the
        /// nearest later one when the list is in time order. Nothing happens when the list is empty
        /// or no keyframe is later.
        /// </summary>
        private void ExcuteNextSpeedKeyframe(Object parameter)
        {
            for (int i = 0; i < _speedKeyframeList.Count; ++i)
            {
                if (_speedKeyframeList[i].Time > SpeedPosition)
                {
                    // Assigning through the property clamps the value and also moves the timeline
                    // position.
                    SpeedPosition = (double)(_speedKeyframeList[i].Time);
                    return;
                }
            }
        }

        public ICommand PreSpeedKeyframeCommand { get { return _preSpeedKeyframeCommand; } }
        /// <summary>
        /// Mirror of the next-keyframe scan: walks backward and jumps to the first keyframe earlier
        /// than SpeedPosition, or stays put.
        /// </summary>
        private void ExcutePreSpeedKeyframe(Object parameter)
        {
            for (int i = _speedKeyframeList.Count - 1; i >= 0; --i)
            {
                if (_speedKeyframeList[i].Time < SpeedPosition)
                {
                    SpeedPosition = (double)(_speedKeyframeList[i].Time);
                    return;
                }
            }
        }

        public ValuePropertyDouble CurSpeedProperty { get { return _curSpeedProperty; } }
        public ViewKeyFrameList SpeedKeyframeList
        {
            get
            {
                return _speedKeyframeList;
            }
            set
            {
                if (_speedKeyframeList != value)
                {
                    _speedKeyframeList = value;
                    OnPropertyChanged("SpeedKeyframeList");
                }
            }
        }
        public double SpeedFrameLength
        {
            get
            {
                return _speedFrameLength;
            }
            set
            {
                if (_speedFrameLength != value)
                {
                    _speedFrameLength = value;
                    OnPropertyChanged("SpeedFrameLength");
                }
            }
        }
        public double SpeedVisibleStartTime
        {
            get
            {
                return _speedVisibleStartTime;
            }
            set
            {
                if (_speedVisibleStartTime != value)
                {
                    _speedVisibleStartTime = value;
                    OnPropertyChanged("SpeedVisibleStartTime");
                    OnPropertyChanged("SpeedVisibleStartMTime");
                }
            }
        }
        /// <summary>
        /// Explicit cast of the stored double; SpeedVisibleStartTime's setter raises this
        /// property's notification too.
        /// </summary>
        public MTime SpeedVisibleStartMTime
        {
            get
            {
                return (MTime)_speedVisibleStartTime;
            }
        }
        public double SpeedVisibleTimespan
        {
            get
            {
                return _speedVisibleTimespan;
            }
            set
            {
                if (_speedVisibleTimespan != value)
                {
                    _speedVisibleTimespan = value;
                    OnPropertyChanged("SpeedVisibleTimespan");
                }
            }
        }
        /// <summary>
        /// RebuildTimeRemapping sets this and SpeedRangeEnd from the clip's in and out times;
        /// SpeedPositionToTimelinePosition uses them as offset and total duration.
        /// </summary>
        public double SpeedRangeStart
        {
            get
            {
                return _speedRangeStart;
            }
            set
            {
                if (_speedRangeStart != value)
                {
                    _speedRangeStart = value;
                    OnPropertyChanged("SpeedRangeStart");
                }
            }
        }
        public double SpeedRangeEnd
        {
            get
            {
                return _speedRangeEnd;
            }
            set
            {
                if (_speedRangeEnd != value)
                {
                    _speedRangeEnd = value;
                    OnPropertyChanged("SpeedRangeEnd");
                }
            }
        }

        /// <summary>
        /// The change test uses the unclamped value. Order matters: SetSpeedPosition clamps and
        /// stores the value and refreshes speed and selected keyframe before
        /// SpeedPositionToTimelinePosition reads _speedPosition to move the timeline. E.g. 12 with
        /// a visible window of 0..10 stores 10.
        /// </summary>
        public double SpeedPosition
        {
            get
            {
                return _speedPosition;
            }
            set
            {
                if (_speedPosition != value)
                {
                    SetSpeedPosition(value);
                    SpeedPositionToTimelinePosition();
                    OnPropertyChanged("SpeedPosition");
                    OnPropertyChanged("CanToggleKeyframe");
                }
            }
        }

        public bool IsAnchorDragging
        {
            get
            {
                return _isAnchorDragging;
            }
            set
            {
                // When a drag ends, the anchor command is sent once more with the final
                // _anchorPosition and true as the second argument, while AnchorPosition's setter
                // passes false during a drag.
                if (_isAnchorDragging != value)
                {
                    _isAnchorDragging = value;
                    if (!_isAnchorDragging)
                    {
                        SpeedSetCommandDoubleSet doubleSet = new SpeedSetCommandDoubleSet();
                        doubleSet.Type = SpeedDoubleSetType.Anchor;
                        doubleSet.value = _anchorPosition;
                        ExcuteSpeedCommand(doubleSet, !_isAnchorDragging);
                    }
                    OnPropertyChanged("IsAnchorDragging");
                }
            }
        }
        public double AnchorPosition
        {
            get
            {
                return _anchorPosition;
            }
            set
            {
                // Clamped into the visible window: with start 2 and span 8, -1 becomes 2 and 15
                // becomes 10. The change test runs after clamping, so out-of-range repeats send
                // nothing.
                value = Math.Max(SpeedVisibleStartTime, value);
                value = Math.Min(SpeedVisibleStartTime + SpeedVisibleTimespan, value);
                if (_anchorPosition != value)
                {
                    _anchorPosition = value;
                    SpeedSetCommandDoubleSet doubleSet = new SpeedSetCommandDoubleSet();
                    doubleSet.Type = SpeedDoubleSetType.Anchor;
                    doubleSet.value = value;
                    ExcuteSpeedCommand(doubleSet, !_isAnchorDragging);
                    OnPropertyChanged("AnchorPosition");
                }
            }
        }

        public ICommand ResetSpeedCommand { get { return _resetSpeedCommand; } }
        /// <summary>
        /// Sends a single speed-reset command; local flags are not changed here.
        /// </summary>
        private void ExcuteResetSpeed(Object parameter)
        {
            SpeedSetCommandSpeedReset reset = new SpeedSetCommandSpeedReset();
            ExcuteSpeedCommand(reset);
        }
        public ICommand FirstFrameCommand { get { return _firstFrameCommand; } }
        /// <summary>
        /// Sets the anchor to the mark-in time; the AnchorPosition field is not updated here.
        /// </summary>
        private void ExcuteFirstFrame(Object parameter)
        {
            SpeedSetCommandDoubleSet doubleSet = new SpeedSetCommandDoubleSet();
            doubleSet.Type = SpeedDoubleSetType.Anchor;
            doubleSet.value = _markIn;
            ExcuteSpeedCommand(doubleSet);
        }
        public ICommand CurFrameCommand { get { return _curFrameCommand; } }
        /// <summary>
        /// Sets the anchor to the current speed position. Without _speed, _speedPosition is first
        /// shifted back by RecIn - MarkIn, e.g. RecIn 10, MarkIn 4 and position 13 give 7; the
        /// field is written directly, bypassing clamping and timeline sync.
        /// </summary>
        private void ExcuteCurFrame(Object parameter)
        {
            SpeedSetCommandDoubleSet doubleSet = new SpeedSetCommandDoubleSet();
            doubleSet.Type = SpeedDoubleSetType.Anchor;
            if (_speed == null)
            {
                double offset = RecIn - MarkIn;
                _speedPosition = _speedPosition - offset;
                OnPropertyChanged("SpeedPosition");
            }
            doubleSet.value = _speedPosition;
            ExcuteSpeedCommand(doubleSet);
        }
        public ICommand LastFrameCommand { get { return _lastFrameCommand; } }
        /// <summary>
        /// Sets the anchor to the mark-out time.
        /// </summary>
        private void ExcuteLastFrame(Object parameter)
        {
            SpeedSetCommandDoubleSet doubleSet = new SpeedSetCommandDoubleSet();
            doubleSet.Type = SpeedDoubleSetType.Anchor;
            doubleSet.value = _markOut;
            ExcuteSpeedCommand(doubleSet);
        }

        /// <summary>
        /// Maps the timeline _position into the speed panel, only while the time-remapping effect
        /// is edited and a source exists. Without _speed both coordinates coincide. With stretch,
        /// the time since _recIn is used, mirrored within RecOut - RecIn when reversed: _recIn 10,
        /// _position 14, span 20 give 4, reversed 16. Otherwise the lead RecIn - MarkIn and the
        /// speed offset are removed before reversing and tlposTosourcepos converts the result.
        /// </summary>
        private void TimelinePositionToSpeedPosition()
        {
            if (_curEditEffect != CurEditEffectType.TimeRemapping || _source == null)
            {
                return;
            }
            if (_speed == null)
            {
                SetSpeedPosition(_position);
                OnPropertyChanged("SpeedPosition");
                return;
            }
            double offset = 0;
            // The offset of 0 and the record duration are passed to GetOffsetAndDuration, which
            // fills speedOffset and speedDur; a false return leaves the speed position unchanged.
            double totalDurTime = (double)(_dbObj.Record.Duration);
            double speedOffset = 0;
            double speedDur = RecOut - RecIn;
            double souretime;
            if (IsStretch)
            {
                souretime = _position - _recIn;
                if (IsReverse)
                {
                    souretime = speedDur - souretime;
                }
            }
            else
            {
                double offsetBegin = RecIn - MarkIn;
                souretime = _position - offsetBegin;
                if (!_speed.GetOffsetAndDuration(offset, totalDurTime, ref speedOffset, ref speedDur))
                    return;
                souretime = souretime - speedOffset;
                if (IsReverse)
                {
                    // Reverse mirrors the time inside the speed duration, matching the inverse
                    // mapping.
                    souretime = speedDur - souretime;
                }
            }
            // tlposTosourcepos returns its input unchanged in stretch mode, so only the
            // non-stretch path is converted; SetSpeedPosition then clamps to the visible window.
            SetSpeedPosition(tlposTosourcepos(souretime));

            OnPropertyChanged("SpeedPosition");
        }
        /// <summary>
        /// Inverse of TimelinePositionToSpeedPosition, run from SpeedPosition's setter. Without
        /// _speed the panel position becomes the timeline position. It does nothing when _speed is
        /// invalid or another effect is being edited.
        /// </summary>
        private void SpeedPositionToTimelinePosition()
        {
            if (_speed == null)
            {
                SetPosition(_speedPosition);
                return;
            }
            if (!_speed.Valid || _curEditEffect != CurEditEffectType.TimeRemapping)
                return;
            double offset = _speedRangeStart;
            double totalDurTime = _speedRangeEnd;
            double speedOffset = 0;
            double speedDur = RecOut - RecIn;
            double time = _speedPosition;
            if (IsStretch)
            {
                // Stretch scales by the record span over _speedRangeEnd: range end 40, span 20 and
                // position 10 give 5, reversed 15, before _recIn is added.
                time = time * speedDur / totalDurTime;
                if (IsReverse)
                {
                    time = speedDur - time;
                }
                time = _recIn + time;
            }
            else
            {
                // The base offset adds the range start to the clip's lead RecIn - MarkIn.
                double offsetBegin = RecIn - MarkIn + offset;

                if (!_speed.GetOffsetAndDuration(offset, totalDurTime, ref speedOffset, ref speedDur))
                    return;
                // SourceTimeToTimelineTime gives a time relative to the range start; reverse
                // mirrors it within speedDur, then the speed offset and the base offset are added.
                time = _speed.SourceTimeToTimelineTime(_speedPosition, offset);
                if (IsReverse)
                {
                    time = speedDur - time;
                }
                time = speedOffset + time;
                time = offsetBegin + time;
            }
            SetPosition(time);
        }
        /// <summary>
        /// Clamps to the visible window and stores the field without notifying; callers raise the
        /// SpeedPosition notification. With _speed, _updateSpeedCount is raised around the write to
        /// _curSpeedProperty, and the keyframe at exactly this position, or null, becomes selected.
        /// </summary>
        private void SetSpeedPosition(double value)
        {
            value = Math.Max(value, SpeedVisibleStartTime);
            value = Math.Min(value, SpeedVisibleStartTime + SpeedVisibleTimespan);
            _speedPosition = value;
            if (_speed != null)
            {
                _updateSpeedCount++;
                _curSpeedProperty.Value = GetCurSpeed();
                _updateSpeedCount--;
                SelectedSpeedKeyframe = GetSpeedKeyframeByTime(_speedPosition);
            }
        }
        /// <summary>
        /// Creates every speed command with null as the second constructor argument and subscribes
        /// the keyframe list and current-speed property handlers; the commands above are null until
        /// this runs.
        /// </summary>
        private void InitRemapping()
        {
            _toggleSpeedKeyframeCommand = new ModelCommand(ExcuteToggleSpeedKeyframe, null);
            _nextSpeedKeyframeCommand = new ModelCommand(ExcuteNextSpeedKeyframe, null);
            _preSpeedKeyframeCommand = new ModelCommand(ExcutePreSpeedKeyframe, null);
            _resetSpeedCommand = new ModelCommand(ExcuteResetSpeed, null);
            _firstFrameCommand = new ModelCommand(ExcuteFirstFrame, null);
            _curFrameCommand = new ModelCommand(ExcuteCurFrame, null);
            _lastFrameCommand = new ModelCommand(ExcuteLastFrame, null);
            _speedKeyframeList.KeyFrameActionEvent += OnVolumeKeyFrameListAction;
            _speedKeyframeList.AskForFaderKeyTypeCallback += OnAskForFaderKeyCallback;
            _curSpeedProperty.ChangeEvent += ChangeEventHandler;
        }
        /// <summary>
        /// Restores defaults through the property setters with _updateSpeedCount raised: all flags
        /// off, speed 1.0, position 0, empty list, anchor 0. A ResetValue of 0.5 on the panel scale
        /// corresponds to _cenetrKeyValue. Setters whose value actually changes still send their
        /// own commands.
        /// </summary>
        private void ReSetRemapping()
        {
            ++_updateSpeedCount;
            SpeedKeyframesEnabled = false;
            IsReverse = false;
            IsSmooth = false;
            IsHoldPitch = false;
            IsStretch = false;
            _curSpeedProperty.Value = 1.0;
            _speedKeyframeList.ResetValue = 0.5;
            SpeedPosition = 0;
            _speedKeyframeList.Clear();
            AnchorPosition = 0;
            --_updateSpeedCount;
        }
        private void DealSpeedKeyframeEnableChanged()
        {

            // Enabling sends one batch: reset keyframes, switch to Keyframe, change the keyframe
            // at 0 from speed 1 to the current speed, and, when the position lies past the visible
            // start, add a keyframe there at the current speed. E.g. position 3 with start 0
            // requests keyframes at 0 and 3.
            if (_speedKeyframesEnabled)
            {
                List<SpeedSetCommandBase> speedList = new List<SpeedSetCommandBase>();
                speedList.Add(new SpeedSetCommandSpeedResetKeyframe());
                SpeedSetCommandSpeedTypesSet speedTypeSet = new SpeedSetCommandSpeedTypesSet();
                speedTypeSet.value = SpeedTypes.Keyframe;
                speedList.Add(speedTypeSet);
                ISpeedKeyframe key = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                key.TLPos = 0;
                key.Speed = 1;
                SpeedSetCommandKeyframeSet setKey = new SpeedSetCommandKeyframeSet();
                setKey.action = KeyframeSetAction.Modify;
                setKey.Key = key;
                key = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                key.TLPos = 0;
                key.Speed = _curSpeedProperty.Value;
                setKey.ModifyKey = key;
                speedList.Add(setKey);
                if (SpeedPosition - SpeedVisibleStartTime > 0)
                {
                    setKey = new SpeedSetCommandKeyframeSet();
                    key = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
                    key.TLPos = SpeedPosition;
                    key.Speed = _curSpeedProperty.Value;
                    setKey.action = KeyframeSetAction.Add;
                    setKey.Key = key;
                    speedList.Add(setKey);
                }
                ExcuteSpeedCommand(speedList);
            }
            else
            {
                // Disabling switches to uniform speed without touching the keyframe list.
                SpeedSetCommandSpeedTypesSet speedTypeSet = new SpeedSetCommandSpeedTypesSet();
                speedTypeSet.value = SpeedTypes.Uniform;
                ExcuteSpeedCommand(speedTypeSet);
            }
        }
        /// <summary>
        /// Combines both flags into one value: both on gives kSmoothMotion | kHoldPitch, both off
        /// gives None.
        /// </summary>
        private void DealSpeedOptionsChanged()
        {
            SpeedSetCommandSpeedOptionsSet opsSet = new SpeedSetCommandSpeedOptionsSet();
            SpeedOption ops = SpeedOption.None;
            if (IsSmooth)
                ops |= SpeedOption.kSmoothMotion;
            if (IsHoldPitch)
                ops |= SpeedOption.kHoldPitch;
            opsSet.value = ops;
            ExcuteSpeedCommand(opsSet);
        }

        /// <summary>
        /// Without _speed the range comes from the track's clip times for _clipIndex (arguments 0
        /// and 1); with it, from the clip's ClipIn and ClipOut. The visible window covers the whole
        /// range: ClipIn 2 and ClipOut 12 give a span of 10.
        /// </summary>
        private void RebuildTimeRemapping()
        {
            if (_speed == null)
            {
                SpeedRangeStart = _track.GetClipTime(_clipIndex, 0);
                SpeedVisibleStartTime = _track.GetClipTime(_clipIndex, 0);
                SpeedRangeEnd = _track.GetClipTime(_clipIndex, 1);
            }
            else
            {
                IBaseClip baseClip = _source.As<IBaseClip>();
                SpeedRangeStart = (double)baseClip.ClipIn;
                SpeedVisibleStartTime = (double)baseClip.ClipIn;
                SpeedRangeEnd = (double)baseClip.ClipOut;
            }
            SpeedVisibleTimespan = SpeedRangeEnd - SpeedRangeStart;
            SpeedFrameLength = FrameLength;
        }

        /// <summary>
        /// Without _speed, restores defaults and aligns the speed position to Position; with an
        /// invalid _speed, leaves everything as is. Otherwise copies type, anchor, reverse and
        /// options from _speed through the property setters with _updateSpeedCount raised, so
        /// differing values also pass through their command paths.
        /// </summary>
        private void RebuildEffectEditor_TimeRemapping()
        {
            if (_speed == null)
            {
                ReSetRemapping();
                SpeedPosition = Position;
                OnPropertyChanged("SpeedKeyframeList");
                return;
            }
            if (!_speed.Valid)
                return;
            ++_updateSpeedCount;
            IsStretch = (_speed.SpeedType == SpeedTypes.Stretch);
            SpeedKeyframesEnabled = (_speed.SpeedType == SpeedTypes.Keyframe);
            AnchorPosition = _speed.Anchor;
            IsReverse = _speed.Reverse;
            // Each option is on when its bit is set in _speed.SpeedOption.
            IsSmooth = (((uint)(_speed.SpeedOption) & (uint)(SpeedOption.kSmoothMotion)) == 0 ? false : true);
            IsHoldPitch = (((uint)(_speed.SpeedOption) & (uint)(SpeedOption.kHoldPitch)) == 0 ? false : true);

            // Keyframe mode rebuilds the view list from _speed, converting each speed to the panel
            // scale; uniform and stretch modes empty the list and set ResetValue from ConstSpeed,
            // and only uniform also sets the current speed.
            if (_speed.SpeedType == SpeedTypes.Keyframe)
            {
                _speedKeyframeList.Clear();
                foreach (ISpeedKeyframe key in _speed.Keyframes)
                {
                    ViewKeyFrame frame = new ViewKeyFrame(key.TLPos, keyvalueToPanelValue(key.Speed), "Speed");
                    _speedKeyframeList.Add(frame);
                }
            }
            else if (_speed.SpeedType == SpeedTypes.Uniform)
            {
                _curSpeedProperty.Value = _speed.ConstSpeed;
                _speedKeyframeList.ResetValue = keyvalueToPanelValue(_speed.ConstSpeed);
                _speedKeyframeList.Clear();
            }
            else if (_speed.SpeedType == SpeedTypes.Stretch)
            {
                _speedKeyframeList.ResetValue = keyvalueToPanelValue(_speed.ConstSpeed);
                _speedKeyframeList.Clear();
            }

            // Done after the list is rebuilt so the lookup and GetCurSpeed see the new keyframes
            // and flags.
            SelectedSpeedKeyframe = GetSpeedKeyframeByTime(_speedPosition);

            _curSpeedProperty.Value = GetCurSpeed();
            --_updateSpeedCount;
            OnPropertyChanged("SpeedKeyframeList");

        }

        /// <summary>
        /// Uses exact double equality, so a position even slightly off a keyframe time yields null;
        /// the first matching keyframe wins.
        /// </summary>
        private ViewKeyFrame GetSpeedKeyframeByTime(double time)
        {
            if (_speedKeyframeList.Count == 0)
                return null;
            foreach (ViewKeyFrame key in _speedKeyframeList)
            {
                if (key.Time == time)
                    return key;
            }
            return null;
        }
        /// <summary>
        /// Requests a keyframe at SpeedPosition with the current speed; the second argument is true
        /// unless _curSpeedProperty is mid-change.
        /// </summary>
        private void AddCurPositionSpeedKeyframe()
        {
            ISpeedKeyframe key = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
            key.TLPos = SpeedPosition;
            key.Speed = _curSpeedProperty.Value;
            SpeedSetCommandKeyframeSet setKey = new SpeedSetCommandKeyframeSet();
            setKey.action = KeyframeSetAction.Add;
            setKey.Key = key;
            ExcuteSpeedCommand(setKey, !_curSpeedProperty.Changing);
        }
        /// <summary>
        /// At the range start the keyframe is never removed; if it is the only one, the clip
        /// switches to uniform speed instead. Elsewhere a Remove request is sent for the keyframe
        /// at SpeedPosition.
        /// </summary>
        private void RemoveCurPositionSpeedKeyframe()
        {
            if (SpeedPosition == SpeedRangeStart)
            {
                if (_speed.Keyframes.Count == 1)
                {
                    SpeedSetCommandSpeedTypesSet speedTypeSet = new SpeedSetCommandSpeedTypesSet();
                    speedTypeSet.value = SpeedTypes.Uniform;
                    ExcuteSpeedCommand(speedTypeSet);
                }
                return;
            }
            ISpeedKeyframe key = ClassTypeImplementingInterface.CreateInstance<ISpeedKeyframe>();
            key.TLPos = SpeedPosition;
            key.Speed = _curSpeedProperty.Value;
            SpeedSetCommandKeyframeSet setKey = new SpeedSetCommandKeyframeSet();
            setKey.action = KeyframeSetAction.Remove;
            setKey.Key = key;
            ExcuteSpeedCommand(setKey, !_curSpeedProperty.Changing);
        }

        private double GetCurSpeed()
        {
            return GetSpeedByTime(SpeedPosition);
        }
        /// <summary>
        /// Without a valid _speed returns the property's own value. In keyframe mode the speed is
        /// held at the first keyframe before it, interpolated linearly between neighbours and held
        /// at the last after it: keyframes (0, 1) and (10, 3) give 1.8 at position 4. Otherwise
        /// ConstSpeed is returned.
        /// </summary>
        private double GetSpeedByTime(double pos)
        {
            if (_speed == null || !_speed.Valid)
            {
                return _curSpeedProperty.Value;
            }
            if (SpeedKeyframesEnabled && _speed.Keyframes.Count > 0)
            {
                if (pos <= _speed.Keyframes[0].TLPos)
                {
                    return _speed.Keyframes[0].Speed;
                }
                for (int i = 1; i < _speed.Keyframes.Count; ++i)
                {
                    if (pos <= _speed.Keyframes[i].TLPos)
                    {
                        return _speed.Keyframes[i - 1].Speed + (_speed.Keyframes[i].Speed - _speed.Keyframes[i - 1].Speed) / (_speed.Keyframes[i].TLPos - _speed.Keyframes[i - 1].TLPos) * (pos - _speed.Keyframes[i - 1].TLPos);
                    }
                }
                return _speed.Keyframes[_speed.Keyframes.Count - 1].Speed;
            }
            else
                return _speed.ConstSpeed;
        }

        /// <summary>
        /// Piecewise linear: _minKeyValue maps to 0, _cenetrKeyValue to 0.5, _maxKeyValue to 1,
        /// without clamping. With a minimum of 0.1, center 1 and maximum 10, a speed of 5.5 maps to
        /// 0.75.
        /// </summary>
        private double keyvalueToPanelValue(double v)
        {
            if (v <= _cenetrKeyValue)
            {
                return (0.5 / (_cenetrKeyValue - _minKeyValue) * (v - _minKeyValue));
            }
            else
            {
                return 0.5 + ((0.5 / (_maxKeyValue - _cenetrKeyValue)) * (v - _cenetrKeyValue));
            }
        }
        /// <summary>
        /// Inverse of keyvalueToPanelValue, clamped to the key range: with the same limits, 0.75
        /// maps back to 5.5.
        /// </summary>
        private double panelValueToKeyValue(double v)
        {
            if (v <= 0.5)
            {
                return Math.Max(_minKeyValue, Math.Min(_maxKeyValue, (_cenetrKeyValue - _minKeyValue) / 0.5 * v + _minKeyValue));
            }
            else
            {
                return Math.Max(_minKeyValue, Math.Min(_maxKeyValue, _cenetrKeyValue + (_maxKeyValue - _cenetrKeyValue) / 0.5 * (v - 0.5)));
            }
        }


        /// <summary>
        /// Identity when there is no valid _speed, no clip, or stretch is on. With no keyframes it
        /// scales by ConstSpeed: 4 at speed 2 gives 8. Otherwise it finds the first segment whose
        /// right keyframe, in timeline time from ClipIn, is at or after tlpos; speed varies
        /// linearly over that segment, so source advance is speed*dur + accel*dur²/2.
        /// </summary>
        private double tlposTosourcepos(double tlpos)
        {
            IBaseClip baseClip = _source == null ? null : _source.As<IBaseClip>();
            if (_speed == null || !_speed.Valid || IsStretch || baseClip == null)
                return tlpos;
            if (_speed.Keyframes.Count == 0)
                return tlpos * _speed.ConstSpeed;
            double time;
            for (int i = 1; i < _speed.Keyframes.Count; i++)
            {
                time = _speed.SourceTimeToTimelineTime(_speed.Keyframes[i].TLPos, (double)baseClip.ClipIn);
                if (time >= tlpos)
                {
                    double leftTime = _speed.SourceTimeToTimelineTime(_speed.Keyframes[i - 1].TLPos, (double)baseClip.ClipIn);
                    double accelerate = (_speed.Keyframes[i].Speed - _speed.Keyframes[i - 1].Speed) / (time - leftTime);
                    double speed = _speed.Keyframes[i - 1].Speed;
                    double dur = tlpos - leftTime;
                    // E.g. left speed 1 at timeline 0, right speed 3 at timeline 4 and tlpos 2:
                    // accel 0.5, advance 1*2 + 0.5*4/2 = 3, added to the left keyframe's TLPos.
                    return _speed.Keyframes[i - 1].TLPos + (speed * dur + accelerate * dur * dur / 2);
                }
            }
            // Past the last keyframe, or with a single keyframe, the last speed is held constant
            // from that keyframe's timeline time.
            time = _speed.SourceTimeToTimelineTime(_speed.Keyframes[_speed.Keyframes.Count - 1].TLPos, (double)baseClip.ClipIn);
            return _speed.Keyframes[_speed.Keyframes.Count - 1].TLPos + _speed.Keyframes[_speed.Keyframes.Count - 1].Speed * (tlpos - time);
        }
        /// <summary>
        /// Same shape as GetSpeedByTime but on the view list's panel values: empty gives
        /// ResetValue, and (0, 0.5) and (10, 0.7) give 0.6 at width 5.
        /// </summary>
        private double GetYValueByWidth(double width)
        {
            if (_speedKeyframeList.Count == 0)
                return _speedKeyframeList.ResetValue;
            if (width <= _speedKeyframeList[0].Time)
                return _speedKeyframeList[0].Value;
            for (int i = 1; i < _speedKeyframeList.Count; ++i)
            {
                if (width <= _speedKeyframeList[i].Time)
                {
                    return _speedKeyframeList[i - 1].Value + (width - _speedKeyframeList[i - 1].Time) * (_speedKeyframeList[i].Value - _speedKeyframeList[i - 1].Value) / (_speedKeyframeList[i].Time - _speedKeyframeList[i - 1].Time);
                }
            }

            return _speedKeyframeList[_speedKeyframeList.Count - 1].Value;
        }
    }

}
