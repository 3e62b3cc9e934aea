/*
 * Builds a read-only snapshot of one clip in a sequence track for binding. The public constructor
 * sets the sequence model, then the track index, then the clip index; each index setter resolves
 * its object, so the track must be resolved before the clip, and the Sequence getter needs the
 * sequence model already set. UpdateClipProperties then reads selection, grouping, effect, colour,
 * speed, panorama and transition state from the track once; apart from IsGrouped and IsUngrouped,
 * whose getters ask the track each time, the flags are not refreshed later here. Shutdown puts
 * both indexes back to the uint.MaxValue sentinel and drops the track, clip and transition
 * references.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class TimelineClipModel : Model, ISequenceClipModel
    {
        private SequenceModel _sequenceModel;

        private ITrack _track;
        
        private IBaseClip _baseClip;

        private uint _trackIndex;
        
        private uint _clipIndex;
        
        private ITransition _leftTransitionSource;

        private ITransition _rightTransitionSource;
        
        private bool _isSelected;

        private bool _isGrouped;

        private bool _isUngrouped;

        private bool _isEffectAssigned;

        private bool _isEditEffectAssigned;

        private bool _isCorrectionsAssigned;

        private bool _isColorAssigned;

        private bool _isSpeedAssigned;

        private bool _isPanAndZoomAssigned;
        
        private bool _isPanoramaAssigend;

        protected TimelineClipModel()
        {
            // uint.MaxValue means no track or clip; a real index passed to the public constructor
            // then differs from it and makes the setters resolve objects.
            _trackIndex = uint.MaxValue;
            _clipIndex  = uint.MaxValue;
        }

        public TimelineClipModel(SequenceModel sequenceModel, uint trackIndex, uint clipIndex)
            : this()
        {
            // The order matters: TrackIndex reads Sequence, and ClipIndex needs the track
            // resolved; passing uint.MaxValue as trackIndex leaves Track null, which
            // UpdateClipProperties requires.
            SequenceModel = sequenceModel;
            TrackIndex    = trackIndex;
            ClipIndex     = clipIndex;

            UpdateClipProperties();
        }

        public override bool Shutdown()
        {
            // The fields are cleared directly, bypassing the setters, so no change notifications
            // are raised on shutdown.
            _trackIndex = uint.MaxValue;
            _clipIndex  = uint.MaxValue;

            _track = null;
            _baseClip = null;

            _leftTransitionSource = null;
            _rightTransitionSource = null;

            return base.Shutdown();
        }

        public SequenceModel SequenceModel
        {
            get { return _sequenceModel; }
            private set
            {
                if (_sequenceModel != value)
                {
                    _sequenceModel = value;
                    OnPropertyChanged("SequenceModel");
                    OnPropertyChanged("Sequence");
                }
            }
        }

        public ISequence Sequence
        {
            // Reads through SequenceModel, so it requires a sequence model to be set.
            get { return SequenceModel.Sequence; }
        }

        public ITrack Track
        {
            get { return _track; }
            private set
            {
                if (_track != value)
                {
                    _track = value;
                    OnPropertyChanged("Track");
                }
            }
        }

        public IBaseClip BaseClip
        {
            get { return _baseClip; }
            private set
            {
                if (_baseClip != value)
                {
                    _baseClip = value;
                    OnPropertyChanged("BaseClip");
                }
            }
        }

        public uint TrackIndex
        {
            get { return _trackIndex; }
            private set
            {
                if(_trackIndex != value) 
                {
                    _trackIndex = value;
                    // Resolves the track object from the sequence; the sentinel index yields null.
                    Track = (_trackIndex != uint.MaxValue) ? Sequence.GetTrack(_trackIndex) : null;
                    OnPropertyChanged("TrackIndex");
                }
            }
        }

        public uint ClipIndex
        {
            get { return _clipIndex;  }
            private set
            {
                if (_clipIndex != value)
                {
                    _clipIndex = value;
                    // Needs _track to be resolved first; with no track or the sentinel index
                    // BaseClip becomes null.
                    BaseClip = (_clipIndex != uint.MaxValue) && (_track != null) ? Track.GetClip(_clipIndex) : null;
                    OnPropertyChanged("ClipIndex");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            private set
            {
                if(_isSelected != value) 
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsGrouped
        {
            // The getter asks the track each time, so _isGrouped only decides whether the setter
            // raises a notification.
            get { return Track.IsGroupSelected(ClipIndex); }
            private set
            {
                if (_isGrouped != value)
                {
                    _isGrouped = value;
                    OnPropertyChanged("IsGrouped");
                }
            }
        }

        public bool IsUngrouped
        {
            // Always the inverse of IsGrouped, read live from the track in the same way.
            get { return !Track.IsGroupSelected(ClipIndex); }
            private set
            {
                if (_isUngrouped != value)
                {
                    _isUngrouped = value;
                    OnPropertyChanged("IsUngrouped");
                }
            }
        }

        public bool IsCorrectionsAssigned
        {
            get { return _isCorrectionsAssigned; }
            private set
            {
                if (_isCorrectionsAssigned != value)
                {
                    _isCorrectionsAssigned = value;
                    OnPropertyChanged("IsCorrectionsAssigned");
                }
            }
        }

        public bool IsColorAssigned
        {
            get { return _isColorAssigned; }
            private set
            {
                if (_isColorAssigned != value)
                {
                    _isColorAssigned = value;
                    OnPropertyChanged("IsColorAssigned");
                }
            }
        }

        public bool IsEffectAssigned
        {
            get { return _isEffectAssigned; }
            private set
            {
                if (_isEffectAssigned != value)
                {
                    _isEffectAssigned = value;
                    OnPropertyChanged("IsEffectAssigned");
                }
            }
        }

        public bool IsEditEffectAssigned
        {
            get { return _isEditEffectAssigned; }
            // Unlike the other flags this setter raises no change notification.
            private set { _isEditEffectAssigned = value; }
        }

        public bool IsPanAndZoomAssigned
        {
            get { return _isPanAndZoomAssigned; }
            private set
            {
                if (_isPanAndZoomAssigned != value)
                {
                    _isPanAndZoomAssigned = value;
                    OnPropertyChanged("IsPanAndZoomAssigned");
                }
            }
        }

        public bool IsPanoramaAssigend
        {
            get { return _isPanoramaAssigend; }
            // Public setter, unlike the other flags, so outside code can change this value after
            // UpdateClipProperties ran.
            set 
            { 
                if (_isPanoramaAssigend != value)
                {
                    _isPanoramaAssigend = value;
                    OnPropertyChanged("IsPanoramaAssigend");
                }
            }
        }

        public bool IsSpeedAssigned
        {
            get { return _isSpeedAssigned; }
            private set
            {
                if (_isSpeedAssigned != value)
                {
                    _isSpeedAssigned = value;
                    OnPropertyChanged("IsSpeedAssigned");
                }
            }
        }

        public ITransition LeftTransitionSource
        {
            get { return _leftTransitionSource; }
            private set
            {
                if (_leftTransitionSource != value)
                {
                    _leftTransitionSource = value;
                    OnPropertyChanged("LeftTransitionSource");
                    // The derived assigned flag is notified together, since it depends only on
                    // this source.
                    OnPropertyChanged("IsLeftTransitionAssigned");
                }
            }
        }

        public bool IsLeftTransitionAssigned
        {
            get { return (LeftTransitionSource != null); }
        }

        public ITransition RightTransitionSource
        {
            get { return _rightTransitionSource; }
            private set
            {
                if (_rightTransitionSource != value)
                {
                    _rightTransitionSource = value;
                    OnPropertyChanged("RightTransitionSource");
                    OnPropertyChanged("IsRightTransitionAssigned");
                }
            }
        }

        public bool IsRightTransitionAssigned
        {
            get { return (RightTransitionSource != null); }
        }

        private void UpdateClipProperties()
        {
            // Called only from the public constructor; Track and ClipIndex must already be
            // resolved, as every line reads from them.
            IsSelected                 = Track.IsSelected(ClipIndex);
            IsGrouped                  = Track.IsGroupSelected(ClipIndex);
            IsUngrouped                = !Track.IsGroupSelected(ClipIndex);
            // The non-short-circuit | calls both helpers; the flag is true if either a normal or
            // an extern effect is found.
            IsEffectAssigned           = SequenceHelper.IsClipEffectAssigned(Track, ClipIndex) | SequenceHelper.IsClipExternEffectAssigned(Track, ClipIndex);
            // Counts only the normal effect, so a clip with just an extern effect gets
            // IsEffectAssigned true and IsEditEffectAssigned false.
            IsEditEffectAssigned       = (SequenceHelper.IsClipEffectAssigned(Track, ClipIndex));
            // Corrections and colour are checked on the clip object rather than by track and
            // index.
            IsCorrectionsAssigned      = SequenceHelper.IsClipCorrectionsAssigned(BaseClip);
            IsColorAssigned            = SequenceHelper.IsClipColorAssignedExceptDefaultColor(BaseClip);
            // Any speed mode other than Normal counts as a speed change.
            IsSpeedAssigned            = Track.GetSpeedMode(ClipIndex) != SpeedMode.Normal;
            // A clip holds one 360-degree effect at most; SequenceHelper's panorama checks tell which.
            IsPanoramaAssigend         = Track.GetClipPanoramaEffect(ClipIndex) != null;

            // The fade-in becomes the left transition and the fade-out the right one; a null
            // result leaves the matching assigned flag false.
            LeftTransitionSource       = Track.GetFadeIn(ClipIndex);
            RightTransitionSource      = Track.GetFadeOut(ClipIndex);
        }
    }
}
