/*
 * Base WPF control for clip and track views in the movie editor, which subclasses extend by
 * overriding its virtual hooks. Loaded and Unloaded are collapsed into one
 * OnSingleLoaded/OnSingleUnloaded pair per cycle. These hooks subscribe to and unsubscribe from
 * the track structure's ChangeEvent and the sequence model's PropertyChanged. Refresh and
 * SimulateRefresh are attached to the model's view-refresh events only when a subclass sets
 * IsWantRefreshHandler and the track structure is active. Clip drawing picks one of three detail
 * levels by width and uses brushes held in dependency properties.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.Api;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Derived views override Refresh, the render methods and the On... hooks; the base versions
	/// are empty or draw plain rectangles.
	/// </summary>
	public class BasicControl : ContentControl, INotifyPropertyChanged
	{
		#region public events
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the given property name.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region private variables
		/// <summary>
		/// Guards against Loaded or Unloaded arriving twice in a row, so each single-load hook runs
		/// once per load/unload cycle.
		/// </summary>
		bool _loaded = false;
		uint _clipIndex;
		/// <summary>
		/// Opt-in flag for subclasses; it only says refresh handlers are wanted, and whether they
		/// are attached also depends on load state and TrackStructure.IsActive.
		/// </summary>
		bool _isWantRefreshHandler = false;
		bool _isUsed = false;
		/// <summary>
		/// Explicit sequence that, when set, takes precedence over SequenceModel.Sequence in the
		/// Sequence getter.
		/// </summary>
		ISequence _sequence;
		#endregion

		#region constructors

		public BasicControl()
		{
			this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnIsVisibleChanged);
			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.Unloaded += new RoutedEventHandler(OnUnloaded);
		}
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			// A second Loaded without an Unloaded in between is ignored because _loaded is already
			// true.
			if (_loaded == false)
			{
				_loaded = true;
				OnSingleLoaded();
			}
		}
		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (_loaded == true)
			{
				_loaded = false;
				OnSingleUnloaded();
			}
		}
		protected virtual void OnSingleLoaded()
		{
			// Restores the refresh handlers that OnSingleUnloaded removed, but only if the
			// structure is active and they are wanted.
			CheckRefreshHandler();
			if (this.TrackStructure != null)
			{
				// The handler is removed before it is added so a subscription already made by
				// OnTrackStructureChanged is not doubled.
				this.TrackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
				this.TrackStructure.ChangeEvent += OnTrackStructurePropertyChanged;
			}
			if (this.SequenceModel != null)
			{
				this.SequenceModel.PropertyChanged -= OnSequenceModelPropertyChanged;
				this.SequenceModel.PropertyChanged += OnSequenceModelPropertyChanged;
			}

		}
		protected virtual void OnSingleUnloaded()
		{
			// Detaches unconditionally but leaves _isWantRefreshHandler untouched, so the next
			// OnSingleLoaded can reattach through CheckRefreshHandler.
			DetachRefreshHandler(this.SequenceModel);
			if (this.TrackStructure != null)
			{
				this.TrackStructure.ChangeEvent -= OnTrackStructurePropertyChanged;
			}
			if (this.SequenceModel != null)
			{
				this.SequenceModel.PropertyChanged -= OnSequenceModelPropertyChanged;
			}
		}
		#endregion

		#region ClipIndex
		/// <summary>
		/// ClipIndex property
		/// </summary>
		public uint ClipIndex
		{
			get { return _clipIndex; }
			set
			{
				// The hook runs on every set, even when the new value equals the old one.
				uint old = _clipIndex;
				_clipIndex = value;
				OnClipIndexChanged(old, _clipIndex);
			}
		}
		/// <summary>
		/// This delegate was used to do notify when ClipIndex is changed;
		/// </summary>
		protected virtual void OnClipIndexChanged(uint oldClipIndex, uint newClipIndex) { }
		#endregion

		#region ObjectId
		/// <summary>
		/// Object Id property
		/// </summary>
		public ID ObjectId
		{
			get;
			set;
		}

		#endregion

		#region RefreshHandler Handling
		protected bool IsWantRefreshHandler
		{
			get { return _isWantRefreshHandler; }
			set 
			{
				// Only a real change attaches or detaches; setting true attaches immediately
				// without checking TrackStructure.IsActive.
				if (value != _isWantRefreshHandler)
				{
					_isWantRefreshHandler = value;
					if (_isWantRefreshHandler == true)
						AttachRefreshHandler(this.SequenceModel);
					else
						DetachRefreshHandler(this.SequenceModel);
				}
			}
		}
		protected void AttachRefreshHandler(SequenceModel model)
		{
			if (model != null)
			{
				// Removing before adding keeps at most one subscription; a new delegate instance
				// still removes the old one because delegates compare by target and method.
				model.ViewRefreshEvent -= new ViewRefreshEventHandler(Refresh);
				model.ViewRefreshEvent += new ViewRefreshEventHandler(Refresh);
				model.SimulateViewRefreshEvent -= new ViewRefreshEventHandler(SimulateRefresh);
				model.SimulateViewRefreshEvent += new ViewRefreshEventHandler(SimulateRefresh);
			}
		}
		protected void DetachRefreshHandler(SequenceModel model)
		{
			if (model != null)
			{
				model.ViewRefreshEvent -= new ViewRefreshEventHandler(Refresh);
				model.SimulateViewRefreshEvent -= new ViewRefreshEventHandler(SimulateRefresh);
			}
		}
		/// <summary>
		/// SimulateRefreshAlongEffectChain
		/// </summary>
		public virtual void SimulateRefresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
		{
		}

		/// <summary>
		/// RefreshAlongEffectChain 
		/// </summary>
		public virtual void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
		{

		}

		/// <summary>
		/// The next clip if Transition 
		/// </summary>
		public virtual bool GetOnTopNextClip()
		{
			// Base answer is false; subclasses decide for transitions.
			return false;
		}

		#endregion

		#region Used Methods
		/// <summary>
		/// The view was using when this property is true;
		/// </summary>
		public bool IsUsed
		{
			get
			{
				return _isUsed;
			}
			set
			{
				// OnIsUsedChanged fires only when the value actually changes.
				if (value != _isUsed)
				{
					_isUsed = value;
					OnIsUsedChanged();
				}
			}
		}
		protected virtual void OnIsUsedChanged()
		{
		}
		#endregion

		#region View Detail Returns
		/// <summary>
		/// Thresholds are strict: w = 4.9 gives block, w = 5 or 19.9 gives simple, and w = 20 gives
		/// fullcontrol.
		/// </summary>
		public virtual ViewDetail GetViewDetail(double w)
		{
			if (w < 5)
				return ViewDetail.block;
			if (w < 20)
				return ViewDetail.simple;
			return ViewDetail.fullcontrol;
		}

		public virtual ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track)
		{
			// The base returns none; subclasses can override it to force a level for a given clip
			// index and track.
			return ViewDetail.none;
		}
		#endregion

		#region Clip rendering

		public virtual void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected)
		{
			// Ignores track, clipIndex and isSelected, and always draws the background fill with a
			// 1.0-wide foreground outline.
			dc.DrawRectangle(ClipBackGround, new Pen(ClipForeGround, 1.0), rect);
		}

		public virtual void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected)
		{
			// When selected, both the fill and the outline use the selection brush.
			dc.DrawRectangle(isSelected ? ClipSelectionBrush : ClipBackGround,
				 isSelected ? new Pen(ClipSelectionBrush, 1.0) : new Pen(ClipForeGround, 1.0), rect);
		}

		public virtual void RenderFull(DrawingContext dc, Rect rect, uint clipIndex)
		{
			// Selection is read from the Track property, so this needs a set sequence, a non-null
			// active TrackStructure and a TrackIndex within the track count.
			dc.DrawRectangle(Track.IsSelected(clipIndex) ? ClipSelectionBrush : ClipBackGround,
				new Pen(ClipForeGround, 1.0), rect);
		}
		#endregion

		#region TrackStructure Property

		/// <summary>
		/// Defaults to a start of 0.0 and, below, a timespan of 1.0.
		/// </summary>
		public static readonly DependencyProperty ParentVisibleStartTimeProperty =
			DependencyProperty.Register("ParentVisibleStartTime", typeof(Double), typeof(BasicControl),
			 new UIPropertyMetadata(0.0));

		public static readonly DependencyProperty ParentVisibleTimespanProperty =
			DependencyProperty.Register("ParentVisibleTimespan", typeof(Double), typeof(BasicControl),
			 new UIPropertyMetadata(1.0));

		public double ParentVisibleStartTime
		{
			get { return (Double)GetValue(ParentVisibleStartTimeProperty); }
			set { SetValue(ParentVisibleStartTimeProperty, value); }
		}

		public double ParentVisibleTimespan
		{
			get { return (Double)GetValue(ParentVisibleTimespanProperty); }
			set { SetValue(ParentVisibleTimespanProperty, value); }
		}

		public static readonly DependencyProperty TrackStructureProperty =
			DependencyProperty.Register("TrackStructure", typeof(ITrackViewStructure), typeof(BasicControl),
				new FrameworkPropertyMetadata(null,
					FrameworkPropertyMetadataOptions.None,
					new PropertyChangedCallback(OnTrackStructureChanged)));

		public ITrackViewStructure TrackStructure
		{
			get { return (ITrackViewStructure)GetValue(TrackStructureProperty); }
			set { SetValue(TrackStructureProperty, value); }
		}

		static void OnTrackStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BasicControl tgt = d as BasicControl;
			tgt.OnTrackStructureChanged(e);
		}

		protected virtual void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
		{
			// Unhooks from the previous structure so it stops calling into this control.
			if (e.OldValue != null)
			{
				ITrackViewStructure model = e.OldValue as ITrackViewStructure;
				model.ChangeEvent -= OnTrackStructurePropertyChanged;
			}
			if (e.NewValue != null)
			{
				ITrackViewStructure model = e.NewValue as ITrackViewStructure;
				model.ChangeEvent += OnTrackStructurePropertyChanged;
				// Calls the handler once with the name "TrackStructure". The base handler ignores
				// that name, so this lets subclasses react to the new structure.
				OnTrackStructurePropertyChanged(TrackStructure, "TrackStructure");
				// Brings refresh-handler attachment in line with the new structure's IsActive.
				CheckRefreshHandler();
			}
		}

		/// <summary>
		/// With no structure, nothing changes. An inactive structure detaches the handlers. An
		/// active one attaches them only if IsWantRefreshHandler is true and otherwise leaves them
		/// as they are.
		/// </summary>
		private void CheckRefreshHandler()
		{
			if (TrackStructure == null)
				return;
			if (TrackStructure.IsActive == false)
				DetachRefreshHandler(this.SequenceModel);
			else
			{
				if (IsWantRefreshHandler == true)
					AttachRefreshHandler(this.SequenceModel);
			}
		}

		protected virtual void OnTrackStructurePropertyChanged(ITrackViewStructure sender, string propertyName)
		{
			// Only IsActive changes matter here, because they decide whether refresh handlers
			// should be attached.
			if (propertyName == "IsActive")
			{
				CheckRefreshHandler();
			}
		}
		#endregion

		#region ClipFont Property 

		/// <summary>
		/// Clip styling defaults are Verdana text, a gray foreground, a black background and a blue
		/// selection. These properties are marked AffectsRender, so a change triggers a redraw.
		/// </summary>
		public static readonly DependencyProperty ClipFontProperty =
			DependencyProperty.Register("ClipFont", typeof(Typeface), typeof(BasicControl),
				new FrameworkPropertyMetadata(new Typeface("Verdana"),
					FrameworkPropertyMetadataOptions.AffectsRender, null));

		public Typeface ClipFont
		{
			get { return (Typeface)GetValue(ClipFontProperty); }
			set { SetValue(ClipFontProperty, value); }
		}
		#endregion

		#region ClipForeground Property
		public static readonly DependencyProperty ClipForeGroundProperty =
			DependencyProperty.Register("ClipForeGround", typeof(Brush), typeof(BasicControl),
				new FrameworkPropertyMetadata(Brushes.Gray,
					FrameworkPropertyMetadataOptions.AffectsRender, null));

		public Brush ClipForeGround
		{
			get { return (Brush)GetValue(ClipForeGroundProperty); }
			set { SetValue(ClipForeGroundProperty, value); }
		}

		#endregion

		#region Clipbackground Property
		public static readonly DependencyProperty ClipBackGroundProperty =
			DependencyProperty.Register("ClipBackGround", typeof(Brush), typeof(BasicControl),
				new FrameworkPropertyMetadata(Brushes.Black,
					FrameworkPropertyMetadataOptions.AffectsRender, null));

		public Brush ClipBackGround
		{
			get { return (Brush)GetValue(ClipBackGroundProperty); }
			set { SetValue(ClipBackGroundProperty, value); }
		}
		#endregion

		#region Clip Selection BackGroudn property
		/// <summary>
		/// Registered under the name "ClipSelectionBrush", which matches the CLR property below
		/// rather than this field's name.
		/// </summary>
		public static readonly DependencyProperty ClipSelectionBackGroundProperty =
			DependencyProperty.Register("ClipSelectionBrush", typeof(Brush), typeof(BasicControl),
				new FrameworkPropertyMetadata(Brushes.Blue,
					FrameworkPropertyMetadataOptions.AffectsRender, null));

		public Brush ClipSelectionBrush
		{
			get { return (Brush)GetValue(ClipSelectionBackGroundProperty); }
			set { SetValue(ClipSelectionBackGroundProperty, value); }
		}
		#endregion

		#region GenericViewID


		public static readonly DependencyProperty GenericViewIDProperty =
		DependencyProperty.Register("GenericViewID", typeof(string), typeof(BasicControl),
		new UIPropertyMetadata(string.Empty));

		public string GenericViewID
		{
			get { return (string)GetValue(GenericViewIDProperty); }
			set { SetValue(GenericViewIDProperty, value); }
		}
		#endregion

		#region TrackView StartTime Change Event
		public virtual ITrack Track
		{
			get
			{
				// Example: with TrackIndex 3 and a track count of 3 the index is out of range, so
				// null is returned.
				if (this.Sequence != null
					&& TrackStructure != null
					&& TrackStructure.IsActive
					&& (TrackStructure.TrackIndex < Sequence.GetTrackCount()))
					return Sequence.GetTrack(TrackStructure.TrackIndex);
				return null;
			}
			// Assignments are discarded; the value is always derived from Sequence and
			// TrackStructure.
			set { }
		}

		#endregion

		#region IsVisible Change
		protected virtual void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{

		}
		#endregion

		#region PresentationLayer Property
		public static readonly DependencyProperty SequenceModelProperty =
			DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(BasicControl),
			new UIPropertyMetadata(null, new PropertyChangedCallback(OnSequenceModelChanged)));

		public SequenceModel SequenceModel
		{
			get { return (SequenceModel)GetValue(SequenceModelProperty); }
			set { SetValue(SequenceModelProperty, value); }
		}

		protected virtual void OnSequenceModelChanged(System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Removes both the property subscription and the refresh handlers from the old model
			// before the new one is wired.
			if (e.OldValue != null)
			{
				((e.OldValue as SequenceModel)).PropertyChanged -= new PropertyChangedEventHandler(OnSequenceModelPropertyChanged);
				DetachRefreshHandler(e.OldValue as SequenceModel);
			}
			if (e.NewValue != null)
			{
				((e.NewValue as SequenceModel)).PropertyChanged += new PropertyChangedEventHandler(OnSequenceModelPropertyChanged);
				// The new model gets refresh handlers only when they are wanted, without checking
				// TrackStructure.IsActive.
				if (IsWantRefreshHandler == true)
					AttachRefreshHandler(e.NewValue as SequenceModel);
			}
		}

		private static void OnSequenceModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BasicControl tgt = d as BasicControl;
			tgt.OnSequenceModelChanged(e);
		}

		public ISequence Sequence
		{
			get
			{
				//_sequence can be null
				if (SequenceModel != null && _sequence == null)
					return SequenceModel.Sequence;
				return _sequence;
			}
			set
			{
				_sequence = value;
				// Sequence is the only property here that raises PropertyChanged.
				OnPropertyChanged("Sequence");
			}
		}
		protected virtual void OnSequenceModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{

		}
		#endregion

		#region events Handling 
		/// <summary>
		/// Two bubbling routed events are registered here and can be raised by derived controls.
		/// </summary>
		public static readonly RoutedEvent FadeInEvent =
			EventManager.RegisterRoutedEvent("FadeInEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicControl));
		public static readonly RoutedEvent FadeOutEvent =
			EventManager.RegisterRoutedEvent("FadeOutEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicControl));
		#endregion

		#region shutdown
		/// <summary>
		///  all kinds of clean ups
		/// </summary>
		public void Shutdown()
		{
			// Clearing both properties runs their change callbacks, which unsubscribe from the old
			// structure's ChangeEvent and detach the old model's PropertyChanged and refresh
			// handlers.
			TrackStructure = null;
			SequenceModel = null;
		}
		#endregion

    }  // class
}  // namespace
