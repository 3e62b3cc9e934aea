using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The control of one storyline item, a clip or a gap, that the clip-control register makes
    /// for the "StorylineView" (BasicStorylineClipControlFactory). GenericStorylinePanel places it:
    /// it sets the storyline model, the item's storyline index and, through the panel's base, the
    /// track and the clip index; the rest is read from them.
    /// </summary>
    internal class BasicStorylineClipControl : BasicControl, ITimelineClipControl, IStorylineClipModel, IBasicControlInfo
    {
        private IStorylineModelInternal _storylineModel;
        private uint _storylineClipIndex = uint.MaxValue;

        /// <summary>The item is drawn again when its sequence model refreshes its views.</summary>
        public BasicStorylineClipControl()
        {
            IsWantRefreshHandler = true;
        }

        /// <summary>Draws the item again.</summary>
        public override void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Draws the item's clip as the timeline's clip control does; a gap draws nothing.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (HasClip)
            {
                RenderFull(dc, new Rect(RenderSize), ClipIndex);
            }
        }

        public IStorylineModelInternal StorylineModel
        {
            get { return _storylineModel; }
            set
            {
                if (_storylineModel != value)
                {
                    _storylineModel = value;
                    OnPropertyChanged("StorylineModel");
                }
            }
        }

        public uint StorylineClipIndex
        {
            get { return _storylineClipIndex; }
            set
            {
                if (_storylineClipIndex != value)
                {
                    _storylineClipIndex = value;
                    OnPropertyChanged("StorylineClipIndex");
                    OnPropertyChanged("IsGap");
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsGap
        {
            get { return StorylineModel != null && StorylineModel.IsGap(StorylineClipIndex); }
        }

        public bool IsSelected
        {
            get { return StorylineModel != null && StorylineModel.IsSelected(StorylineClipIndex); }
        }

        public uint TrackIndex
        {
            get { return TrackStructure == null ? uint.MaxValue : TrackStructure.TrackIndex; }
        }

        /// <summary>
        /// The clip of the item; null for a gap.
        /// </summary>
        public IBaseClip BaseClip
        {
            get { return HasClip ? Track.GetClip(ClipIndex) : null; }
        }

        public bool IsEffectAssigned
        {
            get { return HasClip && (SequenceHelper.IsClipEffectAssigned(Track, ClipIndex) | SequenceHelper.IsClipExternEffectAssigned(Track, ClipIndex)); }
        }

        public bool IsEditEffectAssigned
        {
            get { return HasClip && SequenceHelper.IsClipEffectAssigned(Track, ClipIndex); }
        }

        public bool IsCorrectionsAssigned
        {
            get { return SequenceHelper.IsClipCorrectionsAssigned(BaseClip); }
        }

        public bool IsColorAssigned
        {
            get { return SequenceHelper.IsClipColorAssignedExceptDefaultColor(BaseClip); }
        }

        public bool IsSpeedAssigned
        {
            get { return HasClip && Track.GetSpeedMode(ClipIndex) != SpeedMode.Normal; }
        }

        public bool IsLeftTransitionAssigned
        {
            get { return HasClip && Track.GetFadeIn(ClipIndex) != null; }
        }

        public bool IsRightTransitionAssigned
        {
            get { return HasClip && Track.GetFadeOut(ClipIndex) != null; }
        }

        /// <summary>
        /// Nothing tells whether a pan-and-zoom is assigned; the timeline's clip model leaves it
        /// false as well.
        /// </summary>
        public bool IsPanAndZoomAssigned
        {
            get { return false; }
        }

        /// <summary>
        /// Whether the clip holds a 360-degree (panorama) effect.
        /// </summary>
        public bool IsPanoramaAssigend
        {
            get { return HasClip && Track.GetClipPanoramaEffect(ClipIndex) != null; }
        }

        private bool HasClip
        {
            get { return !IsGap && Track != null && ClipIndex < Track.GetClipCount(); }
        }
    }
}
