/*
 * Shows a clip's volume and transparency keyframes on a timeline track and turns user edits on
 * them into sequence edit actions. Refresh and the model's RefreshItems event run the same pass.
 * It updates the clip durations, then mark-in and mark-out, then rebuilds the transparency and
 * volume keyframe lists from the track and its clip effects, publishing each change through
 * OnPropertyChanged. Each keyframe list's setter wires the list's action event and key-type
 * callback to this control, so edits and add-or-remove queries flow back to the SequenceModel. The
 * RefreshItems subscription follows SequenceModel changes and is dropped on unload. Transparency
 * positions are shifted by the clip's mark-in on the way out and shifted back on the way in, while
 * volume positions pass through unshifted.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public partial class ViewKeyframeControl : BasicControl, ITimelineClipControl, IBasicControlInfo, IBasicClipRenderInfo
    {
		public ViewKeyframeControl()
            : base()
        {
            InitializeComponent();
        }


		//
		// ITimelineClipControl Memberr
		//
		#region ITimelineClipControl

		public UInt32 TrackIndex
		{
			// Falls back to track 0 while no TrackStructure is assigned.
			get { return this.TrackStructure == null ? 0 : this.TrackStructure.TrackIndex; }
		}

		#endregion

		// IBasicClipRenderInfo
		#region ClipDuration

		private double _clipDuration = 0; // Standard-Dauer
		private double _clipOverallDuration = 0; // incl. Temporary Files
		private double _clipPhysDuration = 0; // Physische Dauer ohne Temporary Files

		/// <summary>
		/// Changed only by Refresh_ClipDuration, which raises the notification when the value
		/// differs.
		/// </summary>
		public double ClipDuration {
			get { return _clipDuration; }
		}

		public double ClipOverallDuration {
			get { return _clipOverallDuration; }
		}

		public double ClipPhysDuration {
			get { return _clipPhysDuration; }
		}

		#endregion

		#region MarkIn/MarkOut

		private MTime _markIn = new MTime(0.0);		
		/// <summary>
		/// Notifies only on a differing value; Refresh_MarkInOut assigns both marks on every
		/// refresh pass.
		/// </summary>
		public MTime MarkIn {
			get { return _markIn; }
			set {
				if (_markIn != value) {
					_markIn = value;
					OnPropertyChanged("MarkIn");
				}
			}
		}
		private MTime _markOut = new MTime(0.0);
		public MTime MarkOut {
			get { return _markOut; }
			set {
				if (_markOut != value) {
					_markOut = value;
					OnPropertyChanged("MarkOut");
				}
			}
		}

		#endregion
                
        #region ToolTip

        /// <summary>
        /// Defaults to true; the change callback routes to IsToolTipEnabledChanged on the instance
        /// whose value changed.
        /// </summary>
        public static readonly DependencyProperty IsToolTipEnabledProperty = DependencyProperty.Register("IsToolTipEnabled", typeof(bool), typeof(ViewKeyframeControl), new UIPropertyMetadata(true, (d, e) => ((ViewKeyframeControl)d).IsToolTipEnabledChanged(e)));
        public bool IsToolTipEnabled
        {
            get { return (bool)GetValue(IsToolTipEnabledProperty); }
            set { SetValue(IsToolTipEnabledProperty, value); }
        }

        private ToolTip _intToolTip;

        /// <summary>
        /// Caches the control's ToolTip only once it is a ToolTip object; while it is null or
        /// something else, each access looks again.
        /// </summary>
        private ToolTip IntToolTip
        {
            get
            {
                if (this._intToolTip == null)
                {
                    ToolTip t = this.ToolTip as ToolTip;
                    if (t != null)
                        this._intToolTip = t;
                }
                return this._intToolTip;
            }
        }

        /// <summary>
        /// Only an already open tooltip is touched: disabling closes it, enabling leaves it open,
        /// and a closed tooltip stays closed.
        /// </summary>
        private void IsToolTipEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.IntToolTip != null)
            {
                if (this.IntToolTip.IsOpen)
                    this.IntToolTip.IsOpen = (bool)e.NewValue;
            }
        }

        #endregion

        #region Keyframes
        
		#region VolumeKeyframeVis--------------

		private Visibility _volumeKeyframeVis = Visibility.Collapsed;

		/// <summary>
		/// Starts collapsed; Refresh_Volume shows it only when the audio mixer is expanded and view
		/// keyframes are switched on.
		/// </summary>
		public Visibility VolumeKeyframeVis
		{
			get { return _volumeKeyframeVis; }
			set {
				if (_volumeKeyframeVis != value) {
					_volumeKeyframeVis = value;
					OnPropertyChanged("VolumeKeyframeVis");
				}
			}
		}

		#endregion

		#region VolumeKeyFrameList-------------

		private ViewKeyFrameList _volumeKeyFrameList;
		/// <summary>
		/// Moves the action and key-type handlers from the old list to the new one, so only the
		/// current list can issue edits; without the unsubscribe a replaced list would still send
		/// actions.
		/// </summary>
		public ViewKeyFrameList VolumeKeyFrameList {
			get {
				return this._volumeKeyFrameList;
			}
			set {
				if (this._volumeKeyFrameList != value) {

					if (this._volumeKeyFrameList != null)
					{
						this._volumeKeyFrameList.KeyFrameActionEvent -= OnVolumeKeyFrameListAction;
						this._volumeKeyFrameList.AskForFaderKeyTypeCallback -= OnAskForFaderKeyCallback;
					}

					this._volumeKeyFrameList = value;

					if (this._volumeKeyFrameList != null)
					{
						this._volumeKeyFrameList.KeyFrameActionEvent += OnVolumeKeyFrameListAction;
						this._volumeKeyFrameList.AskForFaderKeyTypeCallback += OnAskForFaderKeyCallback;
					}
					OnPropertyChanged("VolumeKeyFrameList");
				}
			}
		}

		/// <summary>
		/// Forwards a volume keyframe edit with its position unchanged, tagged with this clip's
		/// track and clip index; TrackStructure and SequenceModel must be set by the time the list
		/// raises it.
		/// </summary>
		private void OnVolumeKeyFrameListAction(ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
		{
            this.SequenceModel.DoEditAction(EditActions.VOLUME_KEYFRAME, actionType, new EditActionParameterVolumeKeyFrame(action, position, shift, value, this.TrackStructure.TrackIndex, this.ClipIndex, new MTime(0.0)));
        }

		/// <summary>
		/// Decides whether a click at position adds or removes a key: no track, no fader keys or a
		/// None type gives Add, any other type gives RemoveSingleKeyFrame.
		/// </summary>
		private ViewKeyFrameListAction OnAskForFaderKeyCallback(ref MTime position, MTime snap)
		{
			if (this.Track == null)
				return ViewKeyFrameListAction.Add;

			IFaderKeyFrameList faderKeys = this.Track.GetFaderKeys(this.ClipIndex);
			if (faderKeys != null)
			{
				// GetType takes position by ref, so any change it makes reaches the list through
				// this callback's ref parameter.
				switch (faderKeys.GetType(ref position, snap))
				{
					case FaderKeyType.FadeOut:
						return ViewKeyFrameListAction.RemoveSingleKeyFrame;
					case FaderKeyType.None:
						return ViewKeyFrameListAction.Add;
					case FaderKeyType.Value: 
					default:
						return ViewKeyFrameListAction.RemoveSingleKeyFrame;
				}
			}
			return ViewKeyFrameListAction.Add;
		}



		#endregion

		#region TransparencyKeyframeVis

		private Visibility _transparencyKeyframeVis = Visibility.Collapsed;

		public Visibility TransparencyKeyframeVis
		{
			get { return _transparencyKeyframeVis; }
			set {
				if (_transparencyKeyframeVis != value) {
					_transparencyKeyframeVis = value;
					OnPropertyChanged("TransparencyKeyframeVis");
				}
			}
		}

		#endregion

		#region TransparencyKeyFrameList-------

		private ViewKeyFrameList _transparencyKeyFrameList;

		/// <summary>
		/// Same rewiring as the volume list, but bound to the transparency handlers that offset
		/// positions by the mark-in.
		/// </summary>
		public ViewKeyFrameList TransparencyKeyFrameList
		{
			get { return _transparencyKeyFrameList; }
			set {
				if (_transparencyKeyFrameList != value) {

					if (this._transparencyKeyFrameList != null)
					{
						this._transparencyKeyFrameList.KeyFrameActionEvent -= OnTranspanrencyKeyFrameListAction;
						this._transparencyKeyFrameList.AskForFaderKeyTypeCallback -= OnAskForEffectKeyCallback;
					}

					_transparencyKeyFrameList = value;

					if (this._transparencyKeyFrameList != null)
					{
						this._transparencyKeyFrameList.KeyFrameActionEvent += OnTranspanrencyKeyFrameListAction;
						this._transparencyKeyFrameList.AskForFaderKeyTypeCallback += OnAskForEffectKeyCallback;
					}
					OnPropertyChanged("TransparencyKeyFrameList");
				}
			}
		}

		/// <summary>
		/// Returns the clip's mark-in as a double, or 0 when the sequence, track structure or track
		/// is missing; used to convert between list positions and effect key times.
		/// </summary>
		private double GetMarkIn()
		{
			if (Sequence == null || TrackStructure == null)
				return 0.0;

			ITrack track = Sequence.GetTrack(TrackStructure.TrackIndex);

			return track == null ? (MTime)0.0 : track.GetMarkIn(ClipIndex);
		}

		/// <summary>
		/// List positions carry the mark-in, so it is subtracted before sending: with a mark-in of
		/// 2.0, a key shown at 3.5 is sent as 1.5.
		/// </summary>
		private void OnTranspanrencyKeyFrameListAction(ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
		{
			this.SequenceModel.DoEditAction(EditActions.TRANSPARENCY_KEYFRAMES, actionType, new EditActionParameterVolumeKeyFrame(action, position - this.GetMarkIn(), shift, value, this.TrackStructure.TrackIndex, this.ClipIndex, new MTime(0.0)));
        }
        
		/// <summary>
		/// Queries SequenceHelper at the same mark-in-relative time the action handler uses;
		/// position itself is not written back.
		/// </summary>
		private ViewKeyFrameListAction OnAskForEffectKeyCallback(ref MTime position, MTime snap)
		{
			return SequenceHelper.GetTransparencyEffectKey(this.Sequence, this.TrackIndex, this.ClipIndex, (position - this.GetMarkIn()));
		}

		private IParameter GetTranspanrency()
		{
			// Hidden transparency lanes or a missing model skip the effect scan entirely.
			if (this._transparencyKeyframeVis != Visibility.Visible || this.SequenceModel == null)
				return null;

			ITrack track = this.SequenceModel.Sequence.GetTrack(this.TrackIndex);
			if (track == null)
				return null;

			IEffectCollection effectCollection = track.GetClipEffects(this.ClipIndex);
			if (effectCollection == null)
				return null;

			// suche den Effekt
			foreach (IEffect effect in effectCollection)
			{
				IOperatorProperty operatorProperty = effect.GetProperty(effect.Categories);
				// The first clip effect whose operator ID equals this GUID is used; later effects
				// are not examined.
				if (operatorProperty.ID.Operator.Equals(new Guid("1AA2AED0-17F4-460C-B1B8-E71DC489EC7D")))
				{
					// The operator's duration is set to the clip's duration before its parameter
					// is read.
					operatorProperty.Duration = track.GetDuration(this.ClipIndex);

					IParameter parameter = operatorProperty.Parameters[6];

					return parameter;
				}
			}
			return null;
		}

		#endregion
        #endregion
        
	    /// <summary>
	    /// Without a track the list is cleared and hidden; otherwise visibility follows the mixer
	    /// and view-keyframe flags, and the list is rebuilt whenever the mixer is expanded, even
	    /// while view keyframes are off.
	    /// </summary>
	    private void Refresh_Volume()
	    {
			if (this.Track == null) 
            {
				this.VolumeKeyFrameList = null;
				this.VolumeKeyframeVis = Visibility.Collapsed;
				return;
			}

            // Without a TimelineModel the current list and visibility stay as they are.
            TimelineModel timelineModel = this.SequenceModel as TimelineModel;
            if (timelineModel == null)
                return;

            this.VolumeKeyframeVis = this.SequenceModel == null ? Visibility.Collapsed : timelineModel.IsAudioMixerExpanded && timelineModel.IsShowViewkeyframes ? Visibility.Visible : Visibility.Collapsed;

            if (!timelineModel.IsAudioMixerExpanded)
                return;

			IFaderKeyFrameList faderKeys = this.Track.GetFaderKeys(this.ClipIndex);

			ViewKeyFrameList newViewKeyFrameList = new ViewKeyFrameList();
            // Stays 1.0 when the clip has no fader keys; otherwise it becomes the fader value at
            // the clip's rec-in.
            newViewKeyFrameList.ResetValue = 1.0;
   
			if (faderKeys != null)
			{

				newViewKeyFrameList.ResetValue = faderKeys.GetValue(this.Track.GetRecIn(this.ClipIndex));

				foreach (IKeyFrame keyFrame in faderKeys)
				{
					MTime position = keyFrame.Position;
					// The value comes from the fader list at the key's position, not from the key
					// object.
					double value   = faderKeys.GetValue(position);
					string name    = keyFrame.Property;

					ViewKeyFrame frameView = new ViewKeyFrame(position, value, name); 
					
					newViewKeyFrameList.Add(frameView);
				}
			}
			// Assigning only when the lists differ avoids a property change and handler rewiring
			// on every pass.
			if (!newViewKeyFrameList.Equals(this.VolumeKeyFrameList))
				this.VolumeKeyFrameList = newViewKeyFrameList;
		}

		/// <summary>
		/// Skips while the timeline player records; when no matching effect exists, the previous
		/// list stays in place.
		/// </summary>
		private void Refresh_Transparency()
		{
			try
			{
                TimelineModel timelineModel = this.SequenceModel as TimelineModel;
                if (timelineModel == null)
                    return;

				double markIn = this.GetMarkIn();

                if (timelineModel.TimelinePlayer.State == PlayerStates.Record)
                    return;

                this.TransparencyKeyframeVis = this.SequenceModel == null ? Visibility.Collapsed : timelineModel.IsTransparencyExpanded && timelineModel.IsShowViewkeyframes ? Visibility.Visible : Visibility.Collapsed;
                
                if (!timelineModel.IsTransparencyExpanded)
                    return;
                
                IParameter parameter = this.GetTranspanrency();

				if (parameter == null)
					return;

				ViewKeyFrameList frameList = new ViewKeyFrameList();

				double value = 0d;
				// If the value at time 0 is not a double, value stays 0 and so does the reset
				// value.
				this.GetDoubleValue(0, parameter, ref value);

				// Parameter values are scaled down by 100 for the list: 50 becomes 0.5.
				frameList.ResetValue = value / 100.0;

				foreach (Keyframe key in parameter.Keyframes)
				{
					// A failed read keeps the previous key's value, so that key repeats it.
					this.GetDoubleValue(key.key.Time, parameter, ref value);
					// Key times are clip-relative, so the mark-in is added: a key at 1.5 with a
					// mark-in of 2.0 is shown at 3.5.
					frameList.Add(new ViewKeyFrame(key.key.Time + markIn, value / 100.0, "Transparency"));
				}

				this.TransparencyKeyFrameList = frameList;
			}
			catch (Exception ex)
			{
				// A failure during the rebuild is only printed to the debug output, and the list
				// is not replaced.
				System.Diagnostics.Debug.Print(ex.Message);
			}
        }

        /// <summary>
        /// Drops the RefreshItems subscription so the model no longer calls into an unloaded
        /// control.
        /// </summary>
        protected override void OnSingleUnloaded()
        {
            if (this.SequenceModel != null)
                this.SequenceModel.RefreshItems -= this.OnRefreshItems;

            base.OnSingleUnloaded();
        }

        /// <summary>
        /// Moves the RefreshItems subscription from the old model to the new one, so only the
        /// current model triggers refreshes.
        /// </summary>
        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);
            SequenceModel oldModel = e.OldValue as SequenceModel;
            if (oldModel != null)
                oldModel.RefreshItems -= this.OnRefreshItems;
            
            SequenceModel newModel = e.NewValue as SequenceModel;
            if (newModel != null)
                newModel.RefreshItems += this.OnRefreshItems;
        }

		/// <summary>
		/// Ignores its arguments and always runs the full pass; the overall duration must be stored
		/// before the physical duration can fall back to it.
		/// </summary>
		public override void Refresh(System.Collections.Generic.IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
		{
            this.Refresh_ClipDuration();
            this.Refresh_MarkInOut();
            this.Refresh_Transparency();
            this.Refresh_Volume();
        }

        /// <summary>
        /// Only the view-keyframe toggle and the track-structure selection are handled here.
        /// </summary>
        protected override void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsShowViewkeyframes")
            {
                this.Refresh_Volume();
                this.Refresh_Transparency();
            }
            else if(e.PropertyName == "ViewKeyframesTrackStructure")
                this.TrackStructure = this.SequenceModel.ViewKeyframesTrackStructure;
        }

        /// <summary>
        /// Runs the same pass as Refresh when the model signals; the changed IDs are not consulted.
        /// </summary>
        private void OnRefreshItems(System.Collections.Generic.IList<uint> changedIds)
        {
            this.Refresh_ClipDuration();
            this.Refresh_MarkInOut();
            this.Refresh_Transparency();
            this.Refresh_Volume();
        }

        /// <summary>
        /// Returns false and leaves refvalue untouched when the interpolated value is not
        /// double-typed.
        /// </summary>
        private bool GetDoubleValue(MTime time, IParameter param, ref double refvalue)
        {
            TypedParameterValue<double> value = param.InterpolatedValue(time) as TypedParameterValue<double>;
            if (value == null)
                return false;

            refvalue = value.Value;
            return true;
        }

        #region Helper Methods

        /// <summary>
        /// The physical duration is recomputed only when the overall duration changed, and only
        /// after it is stored, because Get_ClipPhysDuration falls back to the stored overall
        /// duration.
        /// </summary>
        private void Refresh_ClipDuration()
        {
            Double newClipDuration = this.Get_ClipDuration();
            if (newClipDuration != this._clipDuration)
            {
                this._clipDuration = newClipDuration;
                this.OnPropertyChanged("ClipDuration");
            }

            newClipDuration = this.Get_ClipOverallDuration();
            if (newClipDuration != this._clipOverallDuration)
            {
                this._clipOverallDuration = newClipDuration;
                this.OnPropertyChanged("ClipOverallDuration");
                this.Refresh_ClipPhysDuration();    
            }
        }
        
        private void Refresh_ClipPhysDuration()
        {
            Double newClipPhysDuration = this.Get_ClipPhysDuration();
            if (newClipPhysDuration != this._clipPhysDuration)
            {
                this._clipPhysDuration = newClipPhysDuration;
                this.OnPropertyChanged("ClipPhysDuration");
            }
        }

        private Double Get_ClipPhysDuration()
        {
            if (this.Track == null)
                return 0;

            Double physIn  = this.Track.GetPhysIn(this.ClipIndex);
            Double physOut = this.Track.GetPhysOut(this.ClipIndex);
            // Infinite or NaN bounds fall back to the overall duration; otherwise physIn 4.0 and
            // physOut 12.0 give 8.0.
            if (Double.IsInfinity(physIn) || Double.IsInfinity(physOut) || Double.IsNaN(physIn) || Double.IsNaN(physOut))
                return this._clipOverallDuration;

            return physOut - physIn;
        }

        private Double Get_ClipOverallDuration()
        {
            // Duration plus both overlaps: 10 + 1 + 0.5 gives 11.5; 0 without a track.
            return (Double)(this.Track == null ? (MTime)0 : this.Track.GetDuration(this.ClipIndex) + this.Track.GetOverlapIn(this.ClipIndex) + this.Track.GetOverlapOut(this.ClipIndex));
        }

        private Double Get_ClipDuration()
        {
            return (Double)(this.Track == null ? (MTime)0 : this.Track.GetDuration(this.ClipIndex));
        }

        private void Refresh_MarkInOut()
        {
            this.MarkIn  = this.Get_MarkIn();
            this.MarkOut = this.Get_MarkOut();
        }

        private MTime Get_MarkIn()
        {
            if (this.Track != null)
                return this.Track.GetMarkIn(this.ClipIndex);
            else
                return (MTime)0;
        }

        /// <summary>
        /// Pulls the mark-out back by one frame: at 25 fps, 1/25 = 0.04, so 10.0 becomes 9.96; a
        /// frame rate of 0 or less subtracts nothing. SequenceModel must be set whenever a track
        /// exists.
        /// </summary>
        private MTime Get_MarkOut()
        {
            if (this.Track == null)
                return (MTime)0;

            double newFrameDuration = 0;
            if (this.SequenceModel.FrameRate > 0)
                newFrameDuration = 1 / this.SequenceModel.FrameRate;
 
            return this.Track.GetMarkOut(this.ClipIndex) - newFrameDuration;
        }
        #endregion

    }
}
