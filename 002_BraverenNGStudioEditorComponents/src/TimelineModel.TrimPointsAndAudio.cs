/*
 * Holds the timeline's editing-mode state, trim point lookup, follow-up work after clip inserts,
 * master volume and two byte-level audio helpers. Mode flags such as the magnetic mode,
 * SmartEditingMode, AltMode, InsMode and IsStaticTrimMode combine into the EditMode the sequence
 * uses. Trim points come from each track's Trim_GetSelection and feed CurrentTrimPointPosition.
 * Pending inserted clip ids in _insertedClips become a ClipInserted event, and OnClipInserted
 * reacts to that event by scrolling and moving the scrubber. Volume, IsMuted, simulate mode and
 * SequenceLevelProperty are kept in step and send SET_MASTER_VOLUME edit actions to the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using Braveren.AppFramework;
using Braveren.AppFramework.Tools;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices;
using System.Windows;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Braveren.NGStudio.Mb;
using System.Xml.Serialization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineModel : SequenceModel, ITimelineModel, IVolumeOperator
    {
        /// <summary>
        /// Snap distance in frames: 1.5% of the visible timespan, converted with the frame rate (25
        /// unless VideoFormat.FrameLength is positive). Example: FrameLength 0.04 gives 25 fps, and
        /// VisibleTimespan 100 gives 1.5, so 37 frames after truncating 37.5. The result is 0
        /// whenever the effective magnetic mode is off.
        /// </summary>
        public int MagneticFrames
        {
            get
            {
                if (IsMagneticMode)
                {
                    double FrameRate = 25;
                    if (VideoFormat.FrameLength > 0)
                        FrameRate = 1 / ((double)VideoFormat.FrameLength);
                    // The snap window scales with zoom, so it covers the same fraction of the view
                    // whatever the zoom level.
                    double sec = VisibleTimespan * 0.015;
                    return (int)(sec * FrameRate);
                }
                else
                    return 0;

            }
        }

        /// <summary>
        /// The effective mode is the stored flag inverted while ShiftMode is held, so Shift
        /// temporarily toggles magnetism.
        /// </summary>
        public bool IsMagneticMode
        {
            get
            {
                if (ShiftMode)
                    return !_magneticMode;
                else
                    return _magneticMode;
            }

            set
            {
                // The change test compares the stored flag, not the Shift-adjusted value the
                // getter returns.
                if (_magneticMode != value)
                {
                    _magneticMode = value;
                    // MagneticFrames reads the effective mode, so while ShiftMode is held it
                    // returns 0 here and the snap uses a zero window.
                    if (_magneticMode)
                        // Snap ScrubberTime to grid
                        ScrubberTime = Sequence.SnapToMagnetic(ScrubberTime, MagneticFrames);
                    OnPropertyChanged("IsMagneticMode");
                }
            }
        }

        public PipEditMode PipEditMode
        {
            get { return _pipEditMode; }
            set
            {
                if (_pipEditMode != value)
                {
                    // Playback is paused through PauseBR for any PIP edit mode other than PMM_NONE
                    // and resumed when it returns to PMM_NONE. This happens before the new value
                    // is stored and is skipped if no IRuntime is registered.
                    IRuntime runTime = PublicInterface.Get<IRuntime>();
                    if (runTime != null) 
                        runTime.PauseBR(value != PipEditMode.PMM_NONE);
                    
                    _pipEditMode = value;
                    OnPropertyChanged("PipEditMode");
                }
            }
        }

        public bool IsMagneticToolMode
        {
            get { return _isMagneticToolMode; }
            set
            {
                if (_isMagneticToolMode != value)
                {
                    _isMagneticToolMode = value;
                    // Turning the magnetic tool on or off also sets the stored magnetic flag, and
                    // that setter snaps the scrubber when magnetism is turned on.
                    IsMagneticMode = _isMagneticToolMode;
                    OnPropertyChanged("IsMagneticToolMode");
                }
            }
        }

        /// <summary>
        /// Is dynamic transition tool active?
        /// </summary>
        public bool IsDynamicTransitionToolMode
        {
            get { return _isDynamicTransitionToolMode; }
            set
            {
                if (_isDynamicTransitionToolMode != value)
                {
                    _isDynamicTransitionToolMode = value;
                    OnPropertyChanged("IsDynamicTransitionToolMode");
                }
            }
        }

        /// <summary>
        /// Inverts the audio scrubbing flag each time it runs, and ignores the command parameter.
        /// </summary>
        void ExecuteAudioScrubbingToggle(Object parameter)
        {
            IsAudioScrubbing = !IsAudioScrubbing;
        }

        /// <summary>
        /// These four setters raise PropertyChanged even when the value is unchanged, so a
        /// drag-selection rectangle can push every update to bindings.
        /// </summary>
        public double SelectionRectStartTime
        {
            get { return _selectionRectStartTime; }
            set { _selectionRectStartTime = value; OnPropertyChanged("SelectionRectStartTime"); }
        }

        public double SelectionRectEndTime
        {
            get { return _selectionRectEndTime; }
            set { _selectionRectEndTime = value; OnPropertyChanged("SelectionRectEndTime"); }
        }

        public double SelectionRectTopPercent
        {
            get { return _selectionRectTopPercent; }
            set { _selectionRectTopPercent = value; OnPropertyChanged("SelectionRectTopPercent"); }
        }

        public double SelectionRectBottomPercent
        {
            get { return _selectionRectBottomPercent; }
            set { _selectionRectBottomPercent = value; OnPropertyChanged("SelectionRectBottomPercent"); }
        }

        public bool SelectionRectVisible
        {
            get { return _selectionRectVisible; }
            set
            {
                if (_selectionRectVisible != value)
                {
                    _selectionRectVisible = value;
                    OnPropertyChanged("SelectionRectVisible");
                }
            }
        }
        /// <summary>
        /// When nothing handles GetMarkInMarkOut, the out parameter gets a default-constructed
        /// MarkInMarkOutStruct, so callers always receive an assigned value.
        /// </summary>
        void OnGetMarkInMarkOut(out MarkInMarkOutStruct param)
        {
            if (GetMarkInMarkOut != null)
            {

                GetMarkInMarkOut(out param);
            }
            else
                param = new MarkInMarkOutStruct();
        }

        /// <summary>
        /// Replacing the dictionary raises PropertyChanged. Changes made inside the existing
        /// dictionary do not.
        /// </summary>
        public Dictionary<int, float[]> PeakList
        {
            get { return _peakList; }
            set
            {
                _peakList = value;
                OnPropertyChanged("PeakList");
            }
        }

        /// <summary>
        /// 5.0/5.1/7.1/7.1 Surround
        /// </summary>
        public bool IsSurroundPanelActivated
        {
            get { return _isSurroundPanelActivated; }
            set
            {
                _isSurroundPanelActivated = value;
                OnPropertyChanged("IsSurroundPanelActivated");
            }
        }
        public uint SurroundPanelTrackIndex
        {
            get { return _surroundPanelTrackIndex; }
            // Only this class sets the index, from the attached ISurroundTrackData.
            private set
            {
                _surroundPanelTrackIndex = value;
                OnPropertyChanged("SurroundPanelTrackIndex");
            }
        }
        public ISurroundTrackData SurroundTrackData
        {
            get { return _surroundTrackData; }
            set
            {
                // Detaching from the old object first keeps a replaced track data object from
                // pushing TrackIndex changes into this model. Setting null leaves
                // SurroundPanelTrackIndex at its last value.
                if (_surroundTrackData != null)
                    _surroundTrackData.PropertyChanged -= OnSurroundTrackDataPropertyChanged;

                _surroundTrackData = value;

                if (_surroundTrackData != null)
                {
                    _surroundTrackData.PropertyChanged += OnSurroundTrackDataPropertyChanged;
                    SurroundPanelTrackIndex = _surroundTrackData.TrackIndex;	// to prevent the crash on inconstant value
                }
                OnPropertyChanged("SurroundTrackData");
            }
        }

        /// <summary>
        /// Mirrors later TrackIndex changes of the attached surround data into
        /// SurroundPanelTrackIndex. Other property names are ignored.
        /// </summary>
        protected void OnSurroundTrackDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TrackIndex":
                    SurroundPanelTrackIndex = _surroundTrackData.TrackIndex;
                    break;
            }
        }


        /// <summary>
        /// Maps the smart button mode plus the Alt, Ins and static-trim modifiers to a sequence
        /// edit mode. The static-trim flag always picks the Focus variant of the chosen mode.
        /// </summary>
        override public SequenceEditMode EditMode
        {
            get
            {
                switch (SmartEditingMode)
                {
                    case SmartButtonModes.FocusMode:
                        // In focus mode only Alt matters: without it, editing is smart trim.
                        if (AltMode)
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeStaticTrimFocus;
                            else
                                return SequenceEditMode.SequenceEditModeFocus;
                        }
                        else
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeSmartTrimFocus;
                            else
                                return SequenceEditMode.SequenceEditModeSmartTrim;
                        }
                    case SmartButtonModes.FrontFillMode:
                        // FrontFillMode gives front fill when Alt or Ins is held and back fill
                        // otherwise. BackFillMode and ThreeOrFourPointsMode below use the mirror
                        // image of this mapping.
                        if (AltMode || InsMode)
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeFrontFillFocus;
                            else
                                return SequenceEditMode.SequenceEditModeFrontFill;
                        }
                        else
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeBackFillFocus;
                            else
                                return SequenceEditMode.SequenceEditModeBackFill;
                        }

                    case SmartButtonModes.BackFillMode:
                    case SmartButtonModes.ThreeOrFourPointsMode:
                        if (AltMode || InsMode)
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeBackFillFocus;
                            else
                                return SequenceEditMode.SequenceEditModeBackFill; ;
                        }
                        else
                        {
                            if (IsStaticTrimMode)
                                return SequenceEditMode.SequenceEditModeFrontFillFocus;
                            else
                                return SequenceEditMode.SequenceEditModeFrontFill;
                        }
                    case SmartButtonModes.TrimMode:
                        return SequenceEditMode.SequenceEditModeTrim;

                    // Any other mode falls back to smart trim. Undefined cannot be stored, because
                    // the SmartEditingMode setter ignores it.
                    default:
                        return SequenceEditMode.SequenceEditModeSmartTrim;
                }
            }
        }

        public SmartButtonModes SmartEditingMode
        {
            get { return _smartEditingMode; }
            set
            {
                // Undefined is rejected, so the previous mode stays in effect.
                if (value != SmartButtonModes.Undefined)
                {
                    if (_smartEditingMode != value)
                    {
                        _smartEditingMode = value;
                        // Entering three- or four-point mode switches the parent movie editor
                        // model to dual mode when one is found. Leaving this mode does not switch
                        // dual mode back off.
                        if (_smartEditingMode == SmartButtonModes.ThreeOrFourPointsMode)
                        {
                            // In four points editmode, set dual mode
                            IMovieEditorModel meModel = this.FindParentModel(typeof(IMovieEditorModel)) as IMovieEditorModel;
                            if (meModel != null)
                                meModel.IsDualMode = true;
                        }
                        // Mark icons, soft mark visibility and IsThreeOrFourPointsMode depend on
                        // the smart mode, so they are announced together to refresh their
                        // bindings.
                        OnPropertyChanged("SmartEditingMode");
                        OnPropertyChanged("IsThreeOrFourPointsMode");
                        OnPropertyChanged("SoftMarkInVis");
                        OnPropertyChanged("SoftMarkOutVis");
                        OnPropertyChanged("MarkInIcon");
                        OnPropertyChanged("MarkOutIcon");
                        OnPropertyChanged("ResetMarkInIcon");
                        OnPropertyChanged("ResetMarkOutIcon");
                        OnPropertyChanged("RemoveMarkIcon");

                    }
                }
            }
        }

        public bool IsThreeOrFourPointsMode
        {
            get
            {
                if (_smartEditingMode == SmartButtonModes.ThreeOrFourPointsMode)
                    return true;
                else
                    return false;
            }
        }

        public bool IsStorylineActive
        {
            get { return _isStorylineActive; }
            set
            {
                if (_isStorylineActive != value)
                {
                    _isStorylineActive = value;

                    OnPropertyChanged("IsStorylineActive");
                }
            }
        }

        public AudioMeterLevels MasterAudioLevels
        {
            get
            {
                return _masterAudioLevels;
            }
            set
            {
                _masterAudioLevels = value;
                OnPropertyChanged("MasterAudioLevels");
            }
        }

        public TimelineFeatures Features
        {
            get { return _features; }
            set
            {
                if (_features != value)
                {
                    _features = value;
                    OnPropertyChanged("Features");
                }
            }
        }

        /// <summary>
        /// When scrubbing starts, any special timeline edit mode is dropped back to Normal.
        /// Stopping scrubbing changes nothing.
        /// </summary>
        protected override void OnIsScrubbingChanged(bool isScrubbing)
        {
            if (isScrubbing)
                TimelineEditModes = TimelineEditModes.Normal;

        }

        public TimelineEditModes TimelineEditModes
        {
            get { return _timelineEditModes; }
            set
            {
                if (_timelineEditModes != value)
                {
                    _timelineEditModes = value;
                    OnPropertyChanged("TimelineEditModes");
                }
            }
        }

        /// <summary>
        /// Returns the trim point nearest to the scrubber across all tracks, or ScrubberTime when
        /// no track has a trim selection. Example: scrubber at 10 with points 4, 12 and 9 gives
        /// distances 6, 2 and 1, so 9 is returned. For equal distances, List.Sort gives no fixed
        /// winner.
        /// </summary>
        public double CurrentTrimPointPosition
        {
            get
            {
                var trimPoints = GetTrimPoints();
                if (trimPoints.Count == 0)
                    return ScrubberTime;
                if (trimPoints.Count > 1)
                    trimPoints.Sort((a, b) => Math.Abs(ScrubberTime - a).CompareTo(Math.Abs(ScrubberTime - b)));
                return trimPoints[0];
            }
        }

        /// <summary>
        /// Turns one track's trim selection into at most two times. The bool is true for the point
        /// from the start side and false for the point from the end side. The list is empty when
        /// Trim_GetSelection returns false.
        /// </summary>
        public List<KeyValuePair<double, bool>> GetTrimPoints(ITrack track)
        {
            uint startClipIndex, endClipIndex;
            TrimType startTrimType, endTrimType;
            List<KeyValuePair<double, bool>> lstTrimPoints = new List<KeyValuePair<double, bool>>();
            if (track.Trim_GetSelection(out startClipIndex, out startTrimType, out endClipIndex, out endTrimType))
            {
                // A gap start sits at the end of the start clip. Example: RecIn 5 and duration 3
                // give 8. A fade start uses the fade-in position, and any other non-None type uses
                // the clip's RecIn.
                if (startTrimType == TrimType.TrimTypeGap)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClipIndex) + track.GetDuration(startClipIndex), true));
                else
                {
                    if (startTrimType == TrimType.TrimTypeFade)
                        lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecFadeIn(startClipIndex), true));
                    else if (startTrimType != TrimType.TrimTypeNone)
                        lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClipIndex), true));
                }
                // The end side mirrors this: a fade uses the fade-out position, a gap uses the end
                // clip's RecIn, and any other non-None type uses the end clip's out point (RecIn
                // plus duration).
                if (endTrimType == TrimType.TrimTypeFade)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecFadeOut(endClipIndex), false));
                else if (endTrimType == TrimType.TrimTypeGap)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClipIndex), false));
                else if (endTrimType != TrimType.TrimTypeNone)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClipIndex)+track.GetDuration(endClipIndex), false));
            }
            return lstTrimPoints;
        }

        /// <summary>
        /// Flattens the trim points of all tracks in track order and keeps only the times. The
        /// start/end flags are dropped.
        /// </summary>
        private List<double> GetTrimPoints()
        {
            List<double> lstTrimPoints = new List<double>();
            var trackCount = Sequence.GetTrackCount();
            for (uint trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                var track = Sequence.GetTrack(trackIndex);
                lstTrimPoints.AddRange(from trimPoint in GetTrimPoints(track) select trimPoint.Key);
            }
            return lstTrimPoints;
        }

        public int GetTrimPointsCount()
        {
            return GetTrimPoints().Count;
        }


        /// <summary>
        /// Same selection reading as GetTrimPoints(ITrack), but only gap boundaries are kept. Fade
        /// and clip trims add nothing.
        /// </summary>
        public List<KeyValuePair<double, bool>> GetGapTrimPoints(ITrack track)
        {
            uint startClipIndex, endClipIndex;
            TrimType startTrimType, endTrimType;
            List<KeyValuePair<double, bool>> lstTrimPoints = new List<KeyValuePair<double, bool>>();
            if (track.Trim_GetSelection(out startClipIndex, out startTrimType, out endClipIndex, out endTrimType))
            {
                if (startTrimType == TrimType.TrimTypeGap)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(startClipIndex) + track.GetDuration(startClipIndex), true));
                if (endTrimType == TrimType.TrimTypeGap)
                    lstTrimPoints.Add(new KeyValuePair<double, bool>(track.GetRecIn(endClipIndex), false));
            }
            return lstTrimPoints;
        }

        public event TimelineInsertMenuItemHandler InsertMenu;
        /// <summary>
        /// Hides the base OnInsertMenu and raises this class's InsertMenu event, so callers holding
        /// the base type do not reach it.
        /// </summary>
        new public void OnInsertMenu(IDbObject obj)
        {
            if (InsertMenu != null)
            {
                InsertMenu(obj);
            }
        }

        public void ShowEditClipErrorMessage()
        {
            // A missing IErrorHandler is treated as a setup error and throws, instead of failing
            // silently.
            IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
                throw (new InvalidOperationException("IErrorHandler implementation is not found"));
            string caption = StringTranslator.GetString("MECNS.BasicTimelineControl.ErrorCaption");
            string text = StringTranslator.GetString("MECNS.BasicTimelineControl.TrackMonitoringVideo");
            // The error is shown modally over the application's main window with translated
            // caption and text.
            errorHandler.ReportModalError(Application.Current.MainWindow, "MovieEditor", text, caption);
        }

        /// <summary>
        /// Consumes the pending inserted clip ids once. The list is cleared even when the core step
        /// returns early, so they are never processed twice.
        /// </summary>
        private void ProcessInsertedClips()
        {
            if (_insertedClips == null)
                return;
            ProcessInsertedClipsCore(_insertedClips);
            _insertedClips = null;
        }

        private void ProcessInsertedClipsCore(IList<ID> objs)
        {
            // With no document or no ClipInserted subscriber there is nothing to report.
            if (Document == null)
                return;
            if (ClipInserted == null)
                return;

            bool isFirst = true;
            // The loop stops at the first id whose object is missing, and also right after the
            // first base clip it finds. So at most one ClipInserted event is raised per call, and
            // isFirst is true when it is.
            foreach (var id in _insertedClips)
            {
                var snapshot = Document.GetObject(id);
                if (snapshot == null)
                    break;
                if (snapshot.Is<IBaseClip>())
                {
                    uint trackIndex, clipIndex;
                    if (Sequence.GetTrackAndIndex(id, out trackIndex, out clipIndex))
                    {
                        var args = new ClipInsertedEventArgs(IsDocumentSimulating, isFirst, id, trackIndex, clipIndex);
                        ClipInserted(this, args);
                        // A subscriber can set Handled to stop further processing.
                        if (args.Handled)
                            break;
                    }
                    isFirst = false;
                    break;
                }
            }
        }

        /// <summary>
        /// Acts only on the event marking the start of an insertion. It brings the inserted clip
        /// into view and, for a real (not simulated) edit, moves the scrubber to it.
        /// </summary>
        void OnClipInserted(object sender, ClipInsertedEventArgs e)
        {
            if (e.IsInsertionStart)
            {
                var track = Sequence.GetTrack(e.TrackIndex);
                // The clip's record-in is the target, unless a new-mark insert is aligned at its
                // in point. In that case the clip time at index 1 is used instead.
                MTime start = track.GetRecIn(e.ClipIndex);

                if (_isNewMarkClipInsert && !_isNewMarkClipInsertAlignOut)
                    start = track.GetClipTime(e.ClipIndex, 1);

                // Both new-mark flags are one-shot and reset here, so the next insert starts from
                // the default target.
                _isNewMarkClipInsert = false;
                _isNewMarkClipInsertAlignOut = false;
                if (!IsAutoScrolling)
                {
                    // The view moves only when the target lies outside the visible window and auto
                    // scrolling is not already driving it.
                    if (VisibleStartTime > start || VisibleStartTime + VisibleTimespan < start)
                        MoveView(start);
                }

                if (!e.IsSimulating)
                {
                    // The scrubber move is wrapped in IsScrubbing true/false so it goes through
                    // the same path as a user scrub.
                    IsScrubbing = true;
                    ScrubberTime = start;
                    IsScrubbing = false;
                }
            }
        }

        /// <summary>
        /// When false, the Volume setter updates local state without sending an edit action back to
        /// the sequence.
        /// </summary>
        private bool _forceUpdateSourceVolume = true;
        /// <summary>
        /// Pulls the sequence's source volume into Volume without echoing it back as an edit, by
        /// turning off _forceUpdateSourceVolume around the assignment. It is skipped while muted,
        /// when IsMuted has sent 0.0 as the master volume, so the remembered level is kept.
        /// </summary>
        private void UpdateVolume()
        {
            if (!IsMuted && Sequence != null)
            {
                _forceUpdateSourceVolume = false;
                Volume = Sequence.As<ISource>().Volume;
                _forceUpdateSourceVolume = true;
            }
        }

        public bool IsSimulateVolumeMode
        {
            get { return _isSimulateVolumeMode; }
            set
            {
                if (_isSimulateVolumeMode != value)
                {
                    _isSimulateVolumeMode = value;
                    OnPropertyChanged("IsSimulateVolumeMode");
                    // Entering simulate mode remembers the current volume. On leaving, one
                    // committed SET_MASTER_VOLUME is sent only if the volume moved during
                    // simulation.
                    if (_isSimulateVolumeMode)
                        _preSimulateVolume = Volume;
                    else if (Volume != _preSimulateVolume)
                        DoEditAction(EditActions.SET_MASTER_VOLUME, EditActionType.DoIt, new EditActionParameterDouble(Volume));
                }
            }
        }

        public double Volume
        {
            get { return _volume; }
            set
            {
                if (_volume != value)
                {
                    _volume = value;
                    // While simulating, changes are sent as Simulate actions, so a slider drag
                    // does not commit every step. No action is sent without a sequence or during
                    // UpdateVolume.
                    if (Sequence != null && _forceUpdateSourceVolume)
                        DoEditAction(EditActions.SET_MASTER_VOLUME, IsSimulateVolumeMode ? EditActionType.Simulate : EditActionType.DoIt, new EditActionParameterDouble(_volume));
                    OnPropertyChanged("Volume");
                }
                // The level property is synced even when _volume did not change. Its ChangeEvent
                // is detached around the write so the handler does not call back into this setter.
                if (_sequenceLevelProperty.Value != value)
                {
                    _sequenceLevelProperty.ChangeEvent -= SequenceLevelProperty_ChangeEvent;
                    _sequenceLevelProperty.Value = value;
                    _sequenceLevelProperty.ChangeEvent += SequenceLevelProperty_ChangeEvent;
                }
            }
        }

        public ValuePropertyDouble SequenceLevelProperty
        {
            get { return _sequenceLevelProperty; }
        }

        /// <summary>
        /// Edits made through SequenceLevelProperty flow back into Volume, which sends the edit
        /// action.
        /// </summary>
        void SequenceLevelProperty_ChangeEvent(ValuePropertyBase sender, string propertyName)
        {
            Volume = _sequenceLevelProperty.Value;
        }

        public bool IsMuted
        {
            get { return _isMuted; }
            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    // Muting sends 0.0 but leaves Volume untouched, so unmuting sends the kept
                    // level again.
                    DoEditAction(EditActions.SET_MASTER_VOLUME, EditActionType.DoIt, new EditActionParameterDouble(_isMuted ? 0.0 : Volume));
                    OnPropertyChanged("IsMuted");
                }
            }
        }

        /// <summary>
        /// Goes through the Volume setter, so the edit action and the level property sync both
        /// happen.
        /// </summary>
        void ExecuteResetVolume(Object parameter)
        {
            Volume = 1.0;
        }

        /// <summary>
        /// Forwards the same parameter to each track header's own size command, so every track
        /// takes one size.
        /// </summary>
        void ExecuteSetAllTracksSize(Object parameter)
        {
            foreach (TrackHeaderModel trackModel in TrackHeaderModels)
                trackModel.SetTrackSizeCommand.Execute(parameter);
        }

        void ExecuteInsertFirstTrack(Object parameter)
        {
            // Inserts a new track at index 0, at the top of the track list.
            DoEditAction(EditActions.TRACK_INSERT, EditActionType.DoIt, new EditActionParameterTrackIndex(0));
        }

        /// <summary>
        /// Disabled without a sequence, or once the track count reaches MaxAllowedTracks.
        /// </summary>
        bool CanExecuteInsertFirstTrack(Object parameter)
        {
            if (Sequence == null)
                return false;
            return Sequence.GetTrackCount() < MaxAllowedTracks;
        }

        /// <summary>
        /// Finds stretches of non-silent audio between markin and markout and appends them to
        /// AudioDuckingTimeList as time ranges. Each range is widened by Attack and StartShift
        /// before it and by Decay and EndShift after it. Ranges that overlap the previous entry are
        /// merged into it.
        /// </summary>
        private void GetAudioDuckingTimeItemFromSamples(byte[][] pSamples, MTime bgtm, List<AudioDuckingTimeItem> AudioDuckingTimeList, WaveFormat waveformat, double markin, double markout, double clipout, double Attack, double Decay, double StartShift, double EndShift)
        {
            // Both marks are clamped to clipout, so the byte offsets below stay within the sample
            // data.
            if (markout > clipout)
            {
                markout = clipout;
            }
            if (markin > clipout)
            {
                markin = clipout;
            }
            //Clip Information
            double samplesPerSec = waveformat.nSamplesPerSec;
            int nChannels = waveformat.nChannels;
            int lenSample = 0;
            for (int i = 0; i < nChannels; i++)
            {

                // Uses the longest channel buffer as the byte length that markin and markout are
                // scaled against.
                lenSample = pSamples[i].Count() > lenSample ? pSamples[i].Count() : lenSample;
            }
            //Byte -> Sample
            int IS = (int)(lenSample * markin / clipout);
            int OS = (int)(lenSample * markout / clipout);

            //In order to work more effectively with Noise, should compute from Mark In & Out
            int wBitsPerSample = waveformat.wBitsPerSample;
            // incr is the number of bytes per sample. The offsets are divided by it to get sample
            // indexes, and len is the count of samples between the marks.
            int incr = wBitsPerSample / 8;
            int len = OS / incr - IS / incr;
            int islen = IS / incr;
            int oslen = OS / incr;
            bool[] noise = new bool[len];
            // A silent run must last at least samplesPerSec samples (one second) to count, and a
            // sound run needs twice that.
            double minNoiseLen = samplesPerSec;
            double minContLen = samplesPerSec * 2.0;
            double setStart = -1;
            double setEnd = -1;
            for (int i = 0; i < len; i++)
            {
                // A sample counts as silent only if every byte of it is zero in every channel.
                noise[i] = true;
                for (int j = 0; j < incr; j++)
                {
                    for (int k = 0; k < nChannels; k++)
                    {
                        if (pSamples[k][(i + islen) * incr + j] != 0)
                        {
                            noise[i] = false;
                            break;
                        }
                    }
                    if (noise[i] == false)
                        break;
                }
            }
            int beg = -1;
            int end = -1;
            // Silent runs shorter than minNoiseLen that are followed by sound are turned back into
            // sound, so short pauses do not split a ducking range. A silent run that lasts until
            // the end is left as it is.
            for (int i = 0; i < len; i++)
            {
                if (noise[i])
                {
                    if (beg == -1)
                        beg = i;
                }
                else if (beg != -1 && end == -1)
                {
                    end = i;
                    if (end - beg < minNoiseLen)
                    {
                        for (int j = beg; j < end; j++)
                            noise[j] = false;
                    }
                    beg = end = -1;
                }
            }
            // Collects sound runs. A run closes on the next silent sample or at the last sample,
            // and the last sample itself is included when it is sound.
            for (int i = 0; i < len; i++)
            {
                if (noise[i] == false && setStart == -1)
                    setStart = i;
                else if ((noise[i] == true || i + 1 == len))
                {
                    if (setStart != -1 && setEnd == -1)
                    {
                        setEnd = i;
                        if (noise[i] == false)
                            setEnd = i + 1;
                        // Runs shorter than minContLen are dropped. Example at 48000 Hz: a run of
                        // 60000 samples (1.25 s) is under 96000 and gives no range.
                        if (setEnd - setStart < minContLen)
                        {
                            setStart = setEnd = -1;
                        }
                        else
                        {
                            // Sample indexes are converted to seconds from bgtm. Example at 48000
                            // Hz: samples 48000 to 192000 with Attack 0.5, Decay 1 and no shifts
                            // give bgtm+0.5 to bgtm+5.
                            var t = new AudioDuckingTimeItem((bgtm + (MTime)(setStart / samplesPerSec)) - (MTime)(Attack) + (MTime)(StartShift), (bgtm + (MTime)(setEnd / samplesPerSec)) + (MTime)(Decay) + (MTime)(EndShift));

                            if (AudioDuckingTimeList.Count == 0)
                            {
                                AudioDuckingTimeList.Add(t);
                            }
                            else if (t.tmbg - AudioDuckingTimeList[AudioDuckingTimeList.Count - 1].tmed < (MTime)(0))
                            {
                                AudioDuckingTimeList[AudioDuckingTimeList.Count - 1] = new AudioDuckingTimeItem(AudioDuckingTimeList[AudioDuckingTimeList.Count - 1].tmbg, t.tmed);
                            }
                            else
                            {
                                AudioDuckingTimeList.Add(t);
                            }

                            setStart = setEnd = -1;

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Zeroes every sample position where no channel's value falls inside a band around the
        /// middle point. The band is Sensitivity percent of the middle point wide on each side. It
        /// returns false for sample sizes other than 1 to 3 bytes or for channel buffers of unequal
        /// length.
        /// </summary>
        private bool RemoveNoise(ref byte[][] pSamples, int nChannels, int nBytesperSample, int Sensitivity)
        {
            int MiddlePoint;
            if (nBytesperSample == 1)
                MiddlePoint = 127;
            else if (nBytesperSample == 2)
                MiddlePoint = 32767;
            else if (nBytesperSample == 3)
                MiddlePoint = 8388607;
            else return false;


            int pointL, pointU;
            int range = Sensitivity;
            // Example for 16-bit audio with Sensitivity 10: the range is 3276, so the band is
            // 29492 to 36044. The long cast keeps range times MiddlePoint from overflowing int for
            // 24-bit samples.
            range = (int)((long)range * MiddlePoint / 100);

            pointL = (-1) * range + MiddlePoint + 1;
            pointU = range + MiddlePoint + 1;

            int len = pSamples[0].Count();
            for (int i = 0; i < pSamples.Count(); i++)
            {
                if (len != pSamples[i].Count())
                    return false;
            }


            len /= nBytesperSample;

            int Cur = 0;
            for (int i = 0; i < len; i++)
            {
                bool clear = false;
                for (int j = 0; j < nChannels; j++)
                {
                    Cur = 0;
                    // Bytes are combined first byte most significant, as an unsigned value.
                    for (int k = 0; k < nBytesperSample; k++)
                    {
                        Cur *= 256;
                        Cur += pSamples[j][i * nBytesperSample + k];
                    }
                    // One channel inside the band is enough to keep the sample position in all
                    // channels.
                    if (pointL <= Cur && Cur <= pointU)
                    {
                        clear = true;
                        break;
                    }
                }
                if (clear == false)
                {
                    // Positions with no channel inside the band are zeroed in every channel, and
                    // GetAudioDuckingTimeItemFromSamples treats zero bytes as silence.
                    for (int j = 0; j < nChannels; j++)
                    {
                        for (int k = 0; k < nBytesperSample; k++)
                        {
                            pSamples[j][i * nBytesperSample + k] = 0;
                        }
                    }
                }

            }
            return true;
        }
    }
}
