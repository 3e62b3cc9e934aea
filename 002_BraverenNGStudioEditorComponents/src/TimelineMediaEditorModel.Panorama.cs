/*
 * Handles the panorama and 360 conversions of the timeline media editor. PanoramaCommand sends a
 * string to ExecutePanorama, which calls TogglePanorama with the matching operator ID and type.
 * TogglePanorama adds the effect through an IPanoramaAddEffect command when the clip's panorama
 * effect differs. When the effect already matches, it switches CurPanorama and rebuilds.
 * RebuildPanorama reads the clip's panorama effect back into CurPanorama and the single-item
 * _fxPanorama list. RebuildEffectEditor_Panorama loads that effect into EffectEditor. Several
 * visibility and enable flags are derived from CurPanorama or from the source clip's object type,
 * and are raised again when those change.
 */
using System;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents.Commands;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;
using PRCFixedPoint = System.Double;
using PRCTimeInt = System.Int64;
using PRCTime = System.Double;
using PRCVideoFrame = System.Int64;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineMediaEditorModel : EditorModel, IMediaEditorKeyframeContentModel
    {
        /// <summary>
        /// True only for the four fisheye conversions, single or double, to standard or
        /// equirectangular.
        /// </summary>
        public bool IsShowFishEyeCaptrueButton
        {
            get
            {
                if (CurPanorama == PanoramaType.SingleFisheyeToStandard ||
                    CurPanorama == PanoramaType.SingleFisheyeToEquirectangular ||
                    CurPanorama == PanoramaType.DoubleFisheyeToStandard ||
                    CurPanorama == PanoramaType.DoubleFisheyeToEquirectangular)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True only for the three conversions whose output is standard video.
        /// </summary>
        public bool IsShowCountDownRadioButton
        {
            get
            {
                if (CurPanorama == PanoramaType.Convert360ToStandard ||
                    CurPanorama == PanoramaType.SingleFisheyeToStandard ||
                    CurPanorama == PanoramaType.DoubleFisheyeToStandard)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Stored flag that raises a notification only when the value actually changes.
        /// </summary>
        public bool IsPanoramaCountDownOn
        {
            get { return _isPanoramaCountDownOn; }
            set
            {
                if (_isPanoramaCountDownOn != value)
                {
                    _isPanoramaCountDownOn = value;
                    OnPropertyChanged("IsPanoramaCountDownOn");
                }
            }
        }

        /// <summary>
        /// Raises IsEditFishEye as well, so bindings for fisheye editing re-read their state
        /// whenever capture visibility changes.
        /// </summary>
        private bool _IsShowCapture = false;
        public bool IsShowCapture
        {
            get
            {
                return _IsShowCapture;
            }

            set
            {
                if (_IsShowCapture != value)
                {
                    _IsShowCapture = value;
                    OnPropertyChanged("IsShowCapture");
                    OnPropertyChanged("IsEditFishEye");
                }
            }
        }

        /// <summary>
        /// The setter ignores -1, so once an index is chosen the property cannot be set back to -1.
        /// Each accepted change rebuilds the effect editor.
        /// </summary>
        private int _selectedPanoramaIdx = -1;
        public int SelectedPanoramaIdx
        {
            get { return _selectedPanoramaIdx; }
            set
            {
                if (_selectedPanoramaIdx != value && value != -1)
                {
                    _selectedPanoramaIdx = value;
                    OnPropertyChanged("SelectedPanoramaIdx");
                    RebuildEffectEditor();
                }
            }
        }

        /// <summary>
        /// The fisheye capture button and countdown visibility are derived from this value, so both
        /// are raised with it.
        /// </summary>
        private PanoramaType _curPanorama = PanoramaType.None;
        public PanoramaType CurPanorama
        {
            get { return _curPanorama; }
            set
            {
                if (_curPanorama != value)
                {
                    _curPanorama = value;
                    OnPropertyChanged("CurPanorama");
                    OnPropertyChanged("IsShowFishEyeCaptrueButton");
                    OnPropertyChanged("IsShowCountDownRadioButton");
                }
            }
        }

        // Show former UI when the panorama is off
        private bool _isPresetVisible = false;
        public bool IsPresetVisible
        {
            get
            {
                return _isPresetVisible;
            }

            set
            {
                if (_isPresetVisible != value)
                {
                    _isPresetVisible = value;
                    OnPropertyChanged("IsPresetVisible");
                }
            }
        }

        /// <summary>
        /// Raises all seven enable flags. For the five flags computed from the source clip, this
        /// makes bindings re-evaluate against the current clip.
        /// </summary>
        public void Refresh360ButtonIsEnable()
        {
            OnPropertyChanged("IsInsertAs360ButtonEnable");
            OnPropertyChanged("Is360ToStandardButtonEnable");
            OnPropertyChanged("IsSingleFisheyeToStandardButtonEnable");
            OnPropertyChanged("IsDoubleFisheyeToStandardButtonEnable");
            OnPropertyChanged("IsSingleFisheyeToEquirectangularButtonEnable");
            OnPropertyChanged("IsDoubleFisheyeToEquirectangularButtonEnable");
            OnPropertyChanged("IsEquirectangularToSphericalPanoramaButtonEnable");
        }

        /// <summary>
        /// Stored flag that is returned unchanged by the getter.
        /// </summary>
        public bool IsInsertAs360ButtonEnable
        {
            get
            {
                return _isInsertAs360ButtonEnable;
            }

            set
            {
                if (_isInsertAs360ButtonEnable != value)
                {
                    _isInsertAs360ButtonEnable = value;
                    OnPropertyChanged("IsInsertAs360ButtonEnable");
                }
            }
        }

        /// <summary>
        /// The getter is computed: true when a source exists and its clip type is neither GT_Video
        /// nor GT_MotionVideo, and false otherwise. The setter stores the field and notifies, but
        /// the getter does not read that field.
        /// </summary>
        public bool Is360ToStandardButtonEnable
        {
            get
            {
                if (_source != null)
                {
                    IBaseClip baseClip = _source.As<IBaseClip>();
                    ObjectType objectType = baseClip.ObjectType;
                    if (objectType != ObjectType.GT_Video && objectType != ObjectType.GT_MotionVideo)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                if (_is360ToStandardButtonEnable != value)
                {
                    _is360ToStandardButtonEnable = value;
                    OnPropertyChanged("Is360ToStandardButtonEnable");
                }
            }
        }

        /// <summary>
        /// Same rule as Is360ToStandardButtonEnable: enabled only for a source whose clip type is
        /// not GT_Video or GT_MotionVideo.
        /// </summary>
        public bool IsSingleFisheyeToStandardButtonEnable
        {
            get
            {
                if (_source != null)
                {
                    IBaseClip baseClip = _source.As<IBaseClip>();
                    ObjectType objectType = baseClip.ObjectType;
                    if (objectType != ObjectType.GT_Video && objectType != ObjectType.GT_MotionVideo)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                if (_isSingleFisheyeToStandardButtonEnable != value)
                {
                    _isSingleFisheyeToStandardButtonEnable = value;
                    OnPropertyChanged("IsSingleFisheyeToStandardButtonEnable");
                }
            }
        }

        /// <summary>
        /// Same clip-type rule as the other fisheye and 360 enable flags.
        /// </summary>
        public bool IsDoubleFisheyeToStandardButtonEnable
        {
            get
            {
                if (_source != null)
                {
                    IBaseClip baseClip = _source.As<IBaseClip>();
                    ObjectType objectType = baseClip.ObjectType;
                    if (objectType != ObjectType.GT_Video && objectType != ObjectType.GT_MotionVideo)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                if (_isDoubleFisheyeToStandardButtonEnable != value)
                {
                    _isDoubleFisheyeToStandardButtonEnable = value;
                    OnPropertyChanged("IsDoubleFisheyeToStandardButtonEnable");
                }
            }
        }

        /// <summary>
        /// Same clip-type rule as the other fisheye and 360 enable flags.
        /// </summary>
        public bool IsSingleFisheyeToEquirectangularButtonEnable
        {
            get
            {
                if (_source != null)
                {
                    IBaseClip baseClip = _source.As<IBaseClip>();
                    ObjectType objectType = baseClip.ObjectType;
                    if (objectType != ObjectType.GT_Video && objectType != ObjectType.GT_MotionVideo)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                if (_isSingleFisheyeToEquirectangularButtonEnable != value)
                {
                    _isSingleFisheyeToEquirectangularButtonEnable = value;
                    OnPropertyChanged("IsSingleFisheyeToEquirectangularButtonEnable");
                }
            }
        }

        /// <summary>
        /// Same clip-type rule as the other fisheye and 360 enable flags.
        /// </summary>
        public bool IsDoubleFisheyeToEquirectangularButtonEnable
        {
            get
            {
                if (_source != null)
                {
                    IBaseClip baseClip = _source.As<IBaseClip>();
                    ObjectType objectType = baseClip.ObjectType;
                    if (objectType != ObjectType.GT_Video && objectType != ObjectType.GT_MotionVideo)
                    {
                        return true;
                    }
                }

                return false;
            }

            set
            {
                if (_isDoubleFisheyeToEquirectangularButtonEnable != value)
                {
                    _isDoubleFisheyeToEquirectangularButtonEnable = value;
                    OnPropertyChanged("IsDoubleFisheyeToEquirectangularButtonEnable");
                }
            }
        }

        /// <summary>
        /// Stored flag, like IsInsertAs360ButtonEnable, rather than one computed from the clip.
        /// </summary>
        public bool IsEquirectangularToSphericalPanoramaButtonEnable
        {
            get
            {
                return _isEquirectangularToSphericalPanoramaButtonEnable;
            }

            set
            {
                if (_isEquirectangularToSphericalPanoramaButtonEnable != value)
                {
                    _isEquirectangularToSphericalPanoramaButtonEnable = value;
                    OnPropertyChanged("IsEquirectangularToSphericalPanoramaButtonEnable");
                }
            }
        }

        public ICommand PanoramaCommand { get { return _panoramaCommand; } }

        /// <summary>
        /// Ignores non-string parameters and calls made outside Panorama mode. Unknown strings
        /// match no case and do nothing.
        /// </summary>
        private void ExecutePanorama(object parameter)
        {
            if (!(parameter is String))
                return;

            if (CurEditEffect != CurEditEffectType.Panorama)
                return;

            string strValue = parameter as String;

            // Declared outside the switch but used only by the EquirectangularToSphericalPanorama
            // case.
            UInt32 uiTrackCount, uiClipCount, uiTrackIndex;
            switch (strValue)
            {
                case "InsertAs360":
                    TogglePanorama(InsertAs360ID, SourceCategories.Video, PanoramaType.InsertAs360);
                    break;
                case "Convert360ToStandard":
                    TogglePanorama(Convert360ToStandardID, SourceCategories.Video, PanoramaType.Convert360ToStandard);
                    break;
                case "SingleFisheyeToStandard":
                    TogglePanorama(SingleFisheyeToStandardID, SourceCategories.Video, PanoramaType.SingleFisheyeToStandard);
                    break;
                case "DoubleFisheyeToStandard":
                    TogglePanorama(DoubleFisheyeToStandardID, SourceCategories.Video, PanoramaType.DoubleFisheyeToStandard);
                    break;
                case "SingleFisheyeToEquirectangular":
                    TogglePanorama(SingleFisheyeToEquirectangularID, SourceCategories.Video, PanoramaType.SingleFisheyeToEquirectangular);
                    break;
                case "DoubleFisheyeToEquirectangular":
                    TogglePanorama(DoubleFisheyeToEquirectangularID, SourceCategories.Video, PanoramaType.DoubleFisheyeToEquirectangular);
                    break;
                case "EquirectangularToSphericalPanorama":
                    // Purge the video format change command when undo
                    _equirectangularToSphericalPanoramaBeginDocumentVersion = _timelineModel.Document.DocumentVersion;
                    // The document version at entry is recorded and protected. The format change
                    // and effect add below can then be purged as one span.
                    _timelineModel.Document.SetVersionProtection(_equirectangularToSphericalPanoramaBeginDocumentVersion, true);

                    // Counts clips across every track. The format is changed to square only when
                    // the whole sequence holds exactly one clip. For example, tracks holding 1 and
                    // 0 clips give 1, so the format changes, while 1 and 1 give 2, so it does not.
                    uiTrackCount = _timelineModel.Sequence.GetTrackCount();
                    uiClipCount = 0;
                    for (uiTrackIndex = 0; uiTrackIndex < uiTrackCount; ++uiTrackIndex)
                    {
                        uiClipCount += _timelineModel.Sequence.GetTrack(uiTrackIndex).GetClipCount();
                    }
                    if (uiClipCount == 1)
                    {
                        SetVideoFormat(VideoFormatType.SQUARE_ASPECT_RATIO);
                    }

                    TogglePanorama(EquirectangularToSphericalPanoramaID, SourceCategories.Video, PanoramaType.EquirectangularToSphericalPanorama);

                    // The purge runs first and the protection is lifted afterwards, using the same
                    // starting version for both calls.
                    _timelineModel.Document.PurgeBetween(_equirectangularToSphericalPanoramaBeginDocumentVersion, _timelineModel.Document.DocumentVersion);
                    _timelineModel.Document.SetVersionProtection(_equirectangularToSphericalPanoramaBeginDocumentVersion, false);
                    break;
            }
        }

        /// <summary>
        /// Chooses a preset of the requested aspect and applies it as a single edit action. The
        /// first matching preset seeds the target. A later match replaces it only when its PixelY
        /// is at most the current PixelY and above the target's. For example, with current PixelY
        /// 1080 and square presets 720, 1080 and 2160 in that order, 720 is seeded, 1080 replaces
        /// it, and 2160 is skipped.
        /// </summary>
        private void SetVideoFormat(VideoFormatType type)
        {
            // Get current clip
            IBaseClip clip = _track.GetClip(_clipIndex);

            // Get current video format and target format
            VideoSourceInfo info;
            IResolution resolution = clip.As<IResolution>();
            resolution.GetVideoSourceInfo(clip.ClipIn, out info);

            VideoFormat currentFormat = info.VideoFormat;
            VideoFormat targetFormat = new VideoFormat();
            bool isFirst = true;
            int count = VideoFormatPresets.Presets.Count;
            for (int i = 0; i < count; ++i)
            {
                VideoFormat tempFormat = VideoFormatPresets.Presets[i].VideoSourceInfo.VideoFormat;
                // Because && binds tighter than ||, this reads as (square and square requested) or
                // (21 widescreen and widescreen requested).
                if (VideoFormatPresets.IsSuqare(tempFormat) && type == VideoFormatType.SQUARE_ASPECT_RATIO ||
                    VideoFormatPresets.IsWideScreen21(tempFormat) && type == VideoFormatType.WIDESCREEN21_ASPECT_RATIO)
                {
                    if (isFirst)
                    {
                        // If no preset matches, targetFormat stays as the default-constructed
                        // VideoFormat and is still passed to the edit action.
                        targetFormat = tempFormat;
                    }
                    isFirst = false;
                    if (tempFormat.PixelY <= currentFormat.PixelY && tempFormat.PixelY > targetFormat.PixelY)
                    {
                        targetFormat = tempFormat;
                    }
                }
            }

            // Do video format change action
            _timelineModel.DoEditAction(EditActions.ActionSetVideoFormat, EditActionType.DoIt, new EditActionParameterVideoFormat(targetFormat));
        }

        /// <summary>
        /// Compares the clip's current panorama effect ID with EffId. A different or missing effect
        /// leads to an add through the command sequence. A matching effect only switches the UI
        /// state.
        /// </summary>
        protected void TogglePanorama(OperatorId EffId, SourceCategories category, PanoramaType type)
        {
            // Not has effect exist
            bool bNeedAdd = true;

            // Check 360 is exist or not
            IEffect effect = _track.GetClipPanoramaEffect(_clipIndex);
            if (effect != null)
            {
                IOperatorProperty prop = effect.GetProperty(effect.Categories);
                if (prop.ID == EffId)
                {
                    bNeedAdd = false;
                }
            }

            if (bNeedAdd)
            {
                CurPanorama = type;

                // Add command
                IPanoramaAddEffect cmd = _cmdRegistry.CreateCommand<IPanoramaAddEffect>();
                // The command targets this model's sequence, track and clip in multi-track movie
                // mode. Simulate false makes it a real edit.
                cmd.SetEditMode(SequenceEditMode.EM_MultiTrackMovie);
                cmd.SetSequence(_seq.ObjectId);
                cmd.TrackIndex = TrackIndex;
                cmd.ClipIndex = ClipIndex;
                cmd.Simulate = false;
                cmd.EffectOperatorId = EffId;

                // If the command context cannot be locked, the method returns without executing
                // the command or raising "Add360".
                if (!CommandSequence.TryLockContext(cmd))
                    return;

                CommandSequence.Execute(cmd);

                OnPropertyChanged("Add360");
            }
            // Not need to add, Check toggle error
            else
            {
                // The effect is already on the clip. If it is also the current type, nothing
                // changes. Otherwise the type is synced and the color and effect editors are
                // rebuilt.
                if (type == CurPanorama)
                    return;

                CurPanorama = type;
                RebuildColor();
                RebuildEffectEditor();
                return;
            }
        }

        /// <summary>
        /// Clears the panorama type and refreshes every button enable flag for the newly bound
        /// source.
        /// </summary>
        private void InitPanorama()
        {
            CurPanorama = PanoramaType.None;
            Refresh360ButtonIsEnable();
        }

        /// <summary>
        /// Maps the clip's panorama effect ID to its PanoramaType. With no effect, or an
        /// unrecognized ID, the type becomes None and _fxPanorama is emptied. Otherwise _fxPanorama
        /// is kept as a single item for that effect.
        /// </summary>
        private void RebuildPanorama()
        {
            IEffect effect = _track.GetClipPanoramaEffect(_clipIndex);
            if (effect == null)
            {
                CurPanorama = PanoramaType.None;
                _fxPanorama.Clear();
                return;
            }

            IOperatorProperty prop = effect.GetProperty(effect.Categories);
            if (prop.ID == InsertAs360ID)
                CurPanorama = PanoramaType.InsertAs360;
            else if (prop.ID == Convert360ToStandardID)
                CurPanorama = PanoramaType.Convert360ToStandard;
            else if (prop.ID == SingleFisheyeToStandardID)
                CurPanorama = PanoramaType.SingleFisheyeToStandard;
            else if (prop.ID == SingleFisheyeToEquirectangularID)
                CurPanorama = PanoramaType.SingleFisheyeToEquirectangular;
            else if (prop.ID == DoubleFisheyeToStandardID)
                CurPanorama = PanoramaType.DoubleFisheyeToStandard;
            else if (prop.ID == DoubleFisheyeToEquirectangularID)
                CurPanorama = PanoramaType.DoubleFisheyeToEquirectangular;
            else if (prop.ID == EquirectangularToSphericalPanoramaID)
                CurPanorama = PanoramaType.EquirectangularToSphericalPanorama;
            else
            {
                _fxPanorama.Clear();
                CurPanorama = PanoramaType.None;
                return;
            }

            // Rebuild FxPanorama
            EffectUsage usage = EffectUsage.EU_MovieEditorEffectList;
            string name = GetCorrectionEffectName(prop);
            // When the list already holds one item for the same effect, the item is updated in
            // place and PanoramaUpdate is true. Any other case rebuilds the list with a new item
            // and sets PanoramaUpdate to false.
            if (_fxPanorama.Count == 1 && _fxPanorama[0].EffectId == prop.ID)
            {
                _fxPanorama[0].Update(_fxPanorama, _source, _seq, _track, _source.As<IBaseClip>(), effect.ObjectId, CommandSequence, prop.ID, usage, SourceCategories.Video, name, true, true, false, false, null, false);
                _fxPanorama[0].NotifyPropertyChanged("IsActive");
                EffectEditor.PanoramaUpdate = true;
            }
            else
            {
                _fxPanorama.Clear();
                var item2 = new TimelineFxItem(_fxPanorama, _source, _seq, _track, _source.As<IBaseClip>(), effect.ObjectId, CommandSequence, prop.ID, usage, SourceCategories.Video, name, true, true, false, false, null, false);
                // The new item copies the model's current keyframe expand settings so the stack
                // shows it in the same expand state.
                item2.IsKeyframeExpand = IsKeyframeExpand;
                item2.IsExpandEnable = IsExpandEnable;
                _fxPanorama.Add(item2);
                EffectEditor.PanoramaUpdate = false;
            }

            // "UpdatePanorama" is raised only for the three conversions that output standard
            // video.
            if (prop.ID == Convert360ToStandardID || prop.ID == SingleFisheyeToStandardID || prop.ID == DoubleFisheyeToStandardID)
                OnPropertyChanged("UpdatePanorama");

            if (EffectEditor != null)
                EffectEditor.NotifyUpdatePreset();
        }

        /// <summary>
        /// Returns with fisheye editing off when there is no panorama type or no editor.
        /// IsEditFishEye and IsPresetVisible are true only when the clip's effect is one of the
        /// four fisheye conversions.
        /// </summary>
        protected void RebuildEffectEditor_Panorama()
        {
            if (CurPanorama == PanoramaType.None)
            {
                IsEditFishEye = false;
                return;
            }

            if (EffectEditor == null)
            {
                IsEditFishEye = false;
                return;
            }

            bool bDemo = false;

            IEffect fisheye = _track.GetClipPanoramaEffect(_clipIndex);
            IOperatorProperty prop = fisheye == null ? null : fisheye.GetProperty(fisheye.Categories);

            if (null != prop)
            {
                if (prop.ID == SingleFisheyeToStandardID || prop.ID == SingleFisheyeToEquirectangularID ||
                    prop.ID == DoubleFisheyeToStandardID || prop.ID == DoubleFisheyeToEquirectangularID)
                {
                    IsEditFishEye = true;
                    IsPresetVisible = true;
                }
                else
                {
                    IsEditFishEye = false;
                    IsPresetVisible = false;
                }
            }
            else
            {
                IsEditFishEye = false;
                IsPresetVisible = false;
            }

            // Runs after the fisheye flags are set, so it sees the mode that was just decided.
            EditFishEye();

            // Passing null first clears the editor's effect state, so the panorama effect is then
            // loaded from a clean editor.
            EditEffect(null, EffectEditor, bDemo, true);    // Clear effect state
            EditEffect(fisheye, EffectEditor, bDemo, true);
            RefreshFxStack(FxPanorama, EffectEditor);
        }
    }
}
