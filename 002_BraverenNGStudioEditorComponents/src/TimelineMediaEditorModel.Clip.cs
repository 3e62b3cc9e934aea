using System;
using System.ComponentModel;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The clip the media editor edits and its times: the document and sequence it is given, the
    /// focused (or first selected) clip of the sequence, the clip's place on the timeline and the
    /// playhead; the effect library's category filter, the markers of the clip's source and the
    /// state the other pieces read.
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
        #region Document, sequence and clip

        /// <summary>The timeline this editor belongs to: a parent of the tab that nests it.</summary>
        public TimelineModel TimelineModel
        {
            get
            {
                if (_timelineModel == null)
                {
                    _timelineModel = FindParentModel(typeof(TimelineModel), true) as TimelineModel;
                    if (_timelineModel != null)
                        _timelineModel.PropertyChanged += TimelineModelPropertyChanged;
                }
                return _timelineModel;
            }
        }

        public IDocument Document
        {
            get { return _doc; }
        }

        public ISequence Sequence
        {
            get { return _seq; }
        }

        /// <summary>The transport of the preview; its meters feed the audio levels.</summary>
        public ITransportModel Transport
        {
            get { return M_Transport; }
            set
            {
                if (M_Transport == value)
                    return;
                if (M_Transport != null)
                    M_Transport.PropertyChanged -= TransportChanged;
                M_Transport = value;
                if (M_Transport != null)
                    M_Transport.PropertyChanged += TransportChanged;
                // The colour-grading preview seeks and plays through this transport.
                ColorGradingSeekCommand = M_Transport == null ? null : M_Transport.SeekCommand;
                ColorGradingPlayCommand = M_Transport is TransportModel ? ((TransportModel)M_Transport).TogglePlayCommand : null;
            }
        }

        /// <summary>Takes the document and its sequence; the clip is looked up again while active.</summary>
        public void SetDocumentAndSequence(IDocument document, ISequence sequence)
        {
            if (_doc != null)
                _doc.DocumentChanged -= OnDocumentChanged;
            _doc = document;
            _seq = sequence;
            if (_doc != null)
                _doc.DocumentChanged += OnDocumentChanged;
            if (IsActive)
            {
                bool isVideoDisplayFrozen;
                RefreshCurSelectClip(out isVideoDisplayFrozen);
                RefreshEditor();
            }
        }

        /// <summary>A change of the document (an edit, undo or redo) is shown while the editor is active.</summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (!IsActive || e.IsSimulating)
                return;
            _isUndoRedo = e.ChangeType == DocumentChangeType.Undo || e.ChangeType == DocumentChangeType.Undone;
            CheckChangeColor(e);
            bool isVideoDisplayFrozen;
            RefreshCurSelectClip(out isVideoDisplayFrozen);
            RefreshEditor();
            _isUndoRedo = false;
        }

        /// <summary>
        /// Finds the clip to edit, the focused clip of the sequence or else its first selected
        /// clip, and takes its track, source, asset and speed. When the clip changes, the editors
        /// and the tabs are set up for it. isVideoDisplayFrozen tells whether the clip has time
        /// freezes, where the video display stands still.
        /// </summary>
        private void RefreshCurSelectClip(out bool isVideoDisplayFrozen)
        {
            isVideoDisplayFrozen = false;
            uint trackIndex = 0, clipIndex = 0;
            bool found = _seq != null && _seq.GetFocus(out trackIndex, out clipIndex) && trackIndex < _seq.GetTrackCount();
            for (uint t = 0; !found && _seq != null && t < _seq.GetTrackCount(); t++)
            {
                ITrack track = _seq.GetTrack(t);
                for (uint c = 0; c < track.GetClipCount(); c++)
                {
                    if (track.IsSelected(c))
                    {
                        trackIndex = t;
                        clipIndex = c;
                        found = true;
                        break;
                    }
                }
            }

            IBaseClip clip = null;
            if (found)
            {
                _track = _seq.GetTrack(trackIndex);
                clip = clipIndex < _track.GetClipCount() ? _track.GetClip(clipIndex) : null;
            }
            if (clip == null)
            {
                _track = null;
                _source = null;
                _speed = null;
                _dbObj = null;
                // The clip went away: the tabs let go of the one they show.
                if (_curEditID != null)
                {
                    _curEditID = null;
                    OnPropertyChanged("Clip");
                    OnPropertyChanged("CurEditID");
                    OnPropertyChanged("AudioSourceInfo");
                    OnPropertyChanged("VideoFormat");
                }
                return;
            }

            _trackIndex = trackIndex;
            _clipIndex = clipIndex;
            _source = clip.As<ISource>();
            _speed = _track.GetClipSpeed(clipIndex);
            _dbObj = clip.GetClipDbObject();
            TimeFreezeItem[] freezes = _track.GetTimeFreezes(clipIndex);
            isVideoDisplayFrozen = freezes != null && freezes.Length > 0;
            // The transition tabs show while the clip has a fade-in or a fade-out, also one added
            // or removed while the clip stays open.
            IsTransitionVis = _track.GetFadeIn(clipIndex) != null || _track.GetFadeOut(clipIndex) != null;

            ID editId = _source == null ? clip.ObjectId : _source.ObjectId;
            if (editId != _curEditID)
            {
                _curEditID = editId;
                if (_source != null)
                {
                    RefreshVisible_Clip();
                    InitCorrections();
                    InitColor();
                    InitPanorama();
                }
                OnPropertyChanged("Clip");
                OnPropertyChanged("CurEditID");
                OnPropertyChanged("AudioSourceInfo");
                OnPropertyChanged("VideoFormat");
            }
        }

        /// <summary>The audio format of the clip's source; null without a source or audio.</summary>
        public AudioSourceInfo AudioSourceInfo
        {
            get
            {
                AudioSourceInfo info;
                if (_source == null || !_source.GetAudioSourceInfo(MTime.Zero, out info))
                    return null;
                return info;
            }
        }

        public bool HasAudio
        {
            get
            {
                AudioSourceInfo info = AudioSourceInfo;
                return info != null && info.Channels > 0;
            }
        }

        /// <summary>The video format of the clip's source, else that of the sequence.</summary>
        public VideoFormat VideoFormat
        {
            get
            {
                IResolution resolution = _source == null ? null : _source.As<IResolution>();
                VideoSourceInfo info;
                if (resolution != null && resolution.GetVideoSourceInfo(MTime.Zero, out info) && info.VideoFormat != null)
                    return info.VideoFormat;
                return _seq == null ? new VideoFormat() : _seq.VideoFormat;
            }
        }

        /// <summary>Which category of effects the editor shows for the clip.</summary>
        public SourceCategories EffectCategories
        {
            get { return _effectCategories; }
            set
            {
                if (_effectCategories != value)
                {
                    _effectCategories = value;
                    OnPropertyChanged("EffectCategories");
                    OnPropertyChanged("PanoramaVisible");
                    OnPropertyChanged("PanAndZoomVisible");
                    OnPropertyChanged("IsPropertyVis");
                    OnPropertyChanged("IsChannelMixerVis");
                    OnPropertyChanged("IsColorVis");
                    OnPropertyChanged("CurCorrectionButtons");
                }
            }
        }

        #endregion

        #region Times

        public double RecOut
        {
            get { return _recOut; }
        }

        /// <summary>The clip's in point in its source.</summary>
        public double MarkIn
        {
            get { return _markIn; }
        }

        public double MarkOut
        {
            get { return _markOut; }
        }

        /// <summary>The playhead on the timeline; setting it moves the timeline's scrubber and the editors' time.</summary>
        public double Position
        {
            get { return _position; }
            set
            {
                if (_position == value)
                    return;
                _position = value;
                if (EffectEditor != null)
                    EffectEditor.CurrentPos = (MTime)(_position - _recIn);
                _markers.PlayheadTime = GetPosInClip((MTime)_position);
                if (!_isScrubbing && TimelineModel != null)
                {
                    _isScrubbing = true;
                    TimelineModel.ScrubberTime = _position;
                    _isScrubbing = false;
                }
                OnPropertyChanged("Position");
            }
        }

        public void SetPosition(double position)
        {
            Position = position;
        }

        public double VisibleStartTime
        {
            get { return _visibleStartTime; }
            set
            {
                if (_visibleStartTime != value)
                {
                    _visibleStartTime = value;
                    OnPropertyChanged("VisibleStartTime");
                }
            }
        }

        public double VisibleTimespan
        {
            get { return _VisibleTimespan; }
            set
            {
                if (_VisibleTimespan != value)
                {
                    _VisibleTimespan = value;
                    OnPropertyChanged("VisibleTimespan");
                }
            }
        }

        /// <summary>Reads the clip's place on the timeline and in its source, and its fades.</summary>
        private void RefreshTime()
        {
            if (_track == null || _clipIndex >= _track.GetClipCount())
                return;
            _recIn = (double)_track.GetRecIn(_clipIndex);
            _recOut = _recIn + (double)_track.GetDuration(_clipIndex);
            _markIn = (double)_track.GetMarkIn(_clipIndex);
            _markOut = (double)_track.GetMarkOut(_clipIndex);
            _fadeIn = (double)_track.GetRecFadeIn(_clipIndex);
            _fadeOut = (double)_track.GetRecFadeOut(_clipIndex);
            IBaseClip clip = _track.GetClip(_clipIndex);
            ClipPhysDuration = clip == null ? 0 : (double)clip.ClipDuration;
            // The strips show the whole clip.
            VisibleStartTime = _recIn;
            VisibleTimespan = _recOut - _recIn;
        }

        /// <summary>
        /// Reads the transition being edited, the fade-in or the fade-out of the clip, from the
        /// track; notify tells the transition tab to show the new times.
        /// </summary>
        private void RefreshTransitionTime(bool notify)
        {
            if (_track == null || _clipIndex >= _track.GetClipCount())
                return;
            double cutTime, outPos, duration;
            bool hemidemisemiOn;
            if (IsEditTransIn)
            {
                _track.GetClipTransitionIn(_clipIndex, out cutTime, out outPos, out duration, out hemidemisemiOn);
                _TransitionIn = _recIn;
                _TransitionOut = _recIn + duration;
            }
            else
            {
                _track.GetClipTransitionOut(_clipIndex, out cutTime, out outPos, out duration, out hemidemisemiOn);
                _TransitionIn = _recOut - duration;
                _TransitionOut = _recOut;
            }
            _TransitionCTIn = cutTime;
            _TransitionCTDuration = duration;
            if (notify)
                UpdateTransitionProperties();
        }

        /// <summary>While a transition is edited, the playhead is kept within it.</summary>
        private void RefreshTransitionScrubberTime()
        {
            if (CurEditEffect != CurEditEffectType.TransitionIn && CurEditEffect != CurEditEffectType.TransitionOut)
                return;
            if (_TransitionOut <= _TransitionIn)
                return;
            Position = Math.Max(_TransitionIn, Math.Min(_TransitionOut - FrameLength, _position));
        }

        /// <summary>The clip's sound as a waveform.</summary>
        private void RefreshWaveform()
        {
            GetWaveData(_source as IWavform);
        }

        public IWaveData WavData
        {
            get { return _WavData; }
            set
            {
                _WavData = value;
                OnPropertyChanged("WavData");
            }
        }

        public AudioMeterLevels AudioLevels
        {
            get { return _AudioLevels; }
            set
            {
                _AudioLevels = value;
                OnPropertyChanged("AudioLevels");
            }
        }

        public AudioMeterLevels Spectrum
        {
            get { return _Spectrum; }
            set
            {
                _Spectrum = value;
                OnPropertyChanged("Spectrum");
            }
        }

        #endregion

        #region Editors and tabs

        /// <summary>The editor of the clip's transitions.</summary>
        public TransitionModel TransitionEditor
        {
            get { return M_TransitionEditor; }
        }

        public TimelineFxCollection FxEffect
        {
            get { return _fxEffect; }
        }

        public int SelectedEffectIdx
        {
            get { return _selectedEffectIdx; }
            set
            {
                if (_selectedEffectIdx != value)
                {
                    _selectedEffectIdx = value;
                    OnPropertyChanged("SelectedEffectIdx");
                    RebuildEffectEditor();
                }
            }
        }

        public int SelectedCorrectionsIdx
        {
            get { return _selectedCorrectionsIdx; }
            set
            {
                if (_selectedCorrectionsIdx != value)
                {
                    _selectedCorrectionsIdx = value;
                    OnPropertyChanged("SelectedCorrectionsIdx");
                    RebuildEffectEditor();
                }
            }
        }

        /// <summary>The selected property override (adjustments); -1 for none.</summary>
        public int SelectedPropertyOverridesIdx
        {
            get { return _SelectedPropertyOverridesIdx; }
            set
            {
                if (_SelectedPropertyOverridesIdx != value)
                {
                    _SelectedPropertyOverridesIdx = value;
                    OnPropertyChanged("SelectedPropertyOverridesIdx");
                }
            }
        }

        public bool TimeRemappingEnable
        {
            get { return _timeRemappingEnable; }
            set
            {
                if (_timeRemappingEnable != value)
                {
                    _timeRemappingEnable = value;
                    OnPropertyChanged("TimeRemappingEnable");
                }
            }
        }

        public bool IsEditSeamlessTransition
        {
            get { return _isEditSeamlessTransition; }
            set
            {
                if (_isEditSeamlessTransition != value)
                {
                    _isEditSeamlessTransition = value;
                    OnPropertyChanged("IsEditSeamlessTransition");
                }
            }
        }

        public bool IsEditFishEye
        {
            get { return _isEditFishEye; }
            set
            {
                if (_isEditFishEye != value)
                {
                    _isEditFishEye = value;
                    OnPropertyChanged("IsEditFishEye");
                }
            }
        }

        /// <summary>Whether the video scope (of the colour editor) is shown.</summary>
        public bool IsShowVideoScope
        {
            get { return _isShowVideoScope; }
            set
            {
                if (_isShowVideoScope != value)
                {
                    _isShowVideoScope = value;
                    OnPropertyChanged("IsShowVideoScope");
                    OnPropertyChanged("VideoScopeImage");
                }
            }
        }

        /// <summary>The scope shown: 0 waveform, 1 vector scope, 2 histogram, 3 RGB parade; -1 none.</summary>
        public int CurrentVideoScope
        {
            get { return _currentVideoScope; }
            set
            {
                if (_currentVideoScope != value)
                {
                    _currentVideoScope = value;
                    OnPropertyChanged("CurrentVideoScope");
                    OnPropertyChanged("VideoScopeSelectChange");
                }
            }
        }

        public bool IsWaveFormType
        {
            get { return _currentVideoScope == 0; }
        }

        public bool IsVectorColorType
        {
            get { return _currentVideoScope == 1; }
        }

        public bool IsHistogramType
        {
            get { return _currentVideoScope == 2; }
        }

        public bool IsRGBParadeType
        {
            get { return _currentVideoScope == 3; }
        }

        /// <summary>Tells the views that the flags that follow the edit mode changed.</summary>
        private void RefreshFlag()
        {
            OnPropertyChanged("IsEffectEditorMode");
            OnPropertyChanged("IsTransitionInMode");
            OnPropertyChanged("IsTransitionOutMode");
            OnPropertyChanged("OpacityFadeIn");
            OnPropertyChanged("OpacityFadeOut");
            OnPropertyChanged("ShowEffectLibrary");
        }

        /// <summary>Opens or closes the keyframe strip of every parameter in the bag and its inner bags.</summary>
        private void SetValuePropertyKeyframeExpand(ValuePropertyBag bag, bool expand)
        {
            if (bag == null)
                return;
            foreach (ValuePropertyBase property in bag.ValuePropertyList)
            {
                if (property is ValuePropertyBag)
                    SetValuePropertyKeyframeExpand((ValuePropertyBag)property, expand);
                else if (property is ExtendedParameterValueProperty)
                    ((ExtendedParameterValueProperty)property).IsKeyframeExpand = expand;
            }
        }

        private void M_TransitionEditor_ChangingProperties(object sender, EventArgs e)
        {
            UpdateTransitionProperties();
        }

        #endregion

        #region Effect library

        public ICommand SelectCategoryCommand
        {
            get { return _SelectCategoryCommand; }
        }

        /// <summary>Whether the library shows the quick effects (outside the effect and transition modes).</summary>
        public bool ShowingQuickEffects
        {
            get { return _ShowingQuickEffects; }
            set
            {
                if (_ShowingQuickEffects != value)
                {
                    _ShowingQuickEffects = value;
                    OnPropertyChanged("ShowingQuickEffects");
                    OnPropertyChanged("ShowEffectLibrary");
                }
            }
        }

        /// <summary>A category of the categories list was chosen: the library lists its effects.</summary>
        public void SelectCategoryCommandExecute(object parameter)
        {
            // SetFXLibraryFilter reads SelectedSubCategory, so the toggle must come before it.
            if (Categories == null)
                return;
            Categories.ToggleSubCategory(parameter as string);
            SetFXLibraryFilter(Categories.SelectedSubCategory);

            _CurrentCategory = parameter as string;
            ResetEffectDescription();
        }

        /// <summary>
        /// Lets the library list the effects (or transitions) of the category and of those below
        /// it, down the chain of selected sub-categories, or the saved compositions; null, or the
        /// category already listed, clears the filter.
        /// </summary>
        public void SetFXLibraryFilter(EffectCategory effectCategory)
        {
            if (M_EffectLib == null)
                return;
            if (effectCategory == null)
            {
                M_EffectLib.CurrentViewFilter.SearchPattern = null;
            }
            else if (effectCategory.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
            {
                // An empty pattern rather than null keeps ShowEffectLibrary true.
                M_EffectLib.CurrentViewFilter.SearchPattern = string.Empty;
                M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] { effectCategory.AssetType });
                M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.None;
            }
            else
            {
                string filterCategory = effectCategory.Path;
                for (EffectCategory sub = effectCategory; sub.SelectedSubCategory != null && sub.IsSubCategorySelected; sub = sub.SelectedSubCategory)
                    filterCategory = sub.SelectedSubCategory.Path;

                string searchString = "\"effectgroup:exact:" + filterCategory + "\" OR \"effectgroup:starts:" + filterCategory + "/\"";
                // Choosing the category already listed clears the filter.
                if (searchString == M_EffectLib.CurrentViewFilter.SearchPattern || string.IsNullOrEmpty(filterCategory))
                {
                    SetFXLibraryFilter(null);
                    return;
                }
                M_EffectLib.CurrentViewFilter.SearchPattern = searchString;
                M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(new uint[] { effectCategory.AssetType });
                M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.Public;
            }
            OnPropertyChanged("ShowEffectLibrary");
        }

        /// <summary>Saves the clip's effects as a composition of the user's.</summary>
        private void SaveEffectCompositionCommandExecute(object parameter)
        {
            EffectCompositionModel composition = new EffectCompositionModel(string.Empty, _effects.Effects);
            composition.BagFromEffects(EffectCategories);
            EffectCompositionSaveDialog.RunDialog(composition);
        }

        private bool SaveEffectCompositionCommandCanExecute(object parameter)
        {
            return FeatureMatrixSaveComposition && HasEffect;
        }

        public ICommand SaveEffectCompositionCommand
        {
            get { return _SaveEffectCompositionCommand; }
        }

        #endregion

        #region Markers of the clip's source

        public MarkerList Markers
        {
            get { return _markers; }
        }

        public ICommand ToggleMarkerCommand
        {
            get { return _toggleMarkerCommand; }
        }

        public ICommand ToggleMarkerPanelCommand
        {
            get { return _toggleMarkerPanelCommand; }
        }

        public ICommand PrevMarkerCommand
        {
            get { return _prevMarkerCommand; }
        }

        public ICommand NextMarkerCommand
        {
            get { return _nextMarkerCommand; }
        }

        /// <summary>Reads the markers of the clip's source; the list's times are source times.</summary>
        private void Marker_Update()
        {
            IObjectSnapshot snapshot = _source == null ? null : _source.As<IObjectSnapshot>();
            if (snapshot == null)
                return;
            MarkersCommandsHandler.UpdateList(snapshot, _markers);
            _markers.PlayheadTime = GetPosInClip((MTime)_position);
        }

        private void Marker_ModifyMarker(int index, string title, MTime position, MTime duration, string comment, int color, bool commit)
        {
            IObjectSnapshot snapshot = _source == null ? null : _source.As<IObjectSnapshot>();
            if (snapshot == null || index < 0 || index >= _markers.Count)
                return;
            MarkersCommandsHandler.ModifyMarker(CommandSequence, snapshot, _markers[index], title, position.Aligned(FrameLength), duration.Aligned(FrameLength), comment, color, commit);
        }

        private void Marker_DeleteMarker(int index)
        {
            IObjectSnapshot snapshot = _source == null ? null : _source.As<IObjectSnapshot>();
            if (snapshot == null)
                return;
            MarkersCommandsHandler.DeleteMarker(CommandSequence, snapshot, index);
        }

        /// <summary>Deletes the marker under the playhead, or adds one there.</summary>
        private void ExecuteToggleMarker(object parameter)
        {
            IObjectSnapshot snapshot = _source == null ? null : _source.As<IObjectSnapshot>();
            if (snapshot == null)
                return;
            _markers.PlayheadTime = GetPosInClip((MTime)_position);
            if (_markers.Properties.IsMarkerUnderPlayhead)
            {
                _markers.DeleteMarkerUnderPlayhead();
                return;
            }
            string title = StringTranslator.GetString("MECNS.MarkerTitle") + (_markers.NextInsertMarkerIdx++);
            MarkersCommandsHandler.AddMarker(CommandSequence, snapshot, title, _markers.PlayheadTime, new MTime(0.0), _markers.Properties.CurrentMarkerColorIdx);
        }

        private void ExecuteToggleMarkerPanel(object parameter)
        {
            _markers.Properties.IsListPanelActivated = !_markers.Properties.IsListPanelActivated;
        }

        private void ExecutePrevMarker(object parameter)
        {
            GoToMarker(false);
        }

        private void ExecuteNextMarker(object parameter)
        {
            GoToMarker(true);
        }

        /// <summary>Moves the playhead to the next (or previous) marker of the source, if there is one.</summary>
        private void GoToMarker(bool next)
        {
            _markers.PlayheadTime = GetPosInClip((MTime)_position);
            MTime before = _markers.SeekToTime;
            if (next)
                _markers.GoToNext();
            else
                _markers.GoToPrevious();
            if (_markers.SeekToTime != before)
                SetPosition((double)_markers.SeekToTime + _recIn - _markIn);
        }

        #endregion
    }
}
