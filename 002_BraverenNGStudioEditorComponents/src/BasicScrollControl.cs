using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// A control that exposes scrolling and zooming with a number of attached timestamps,
	/// which may or may not influence each other.  Derive from this class to
	/// create a class that uses scrolling information and which has a visible representation.
	/// </summary>
	public class BasicScrollControl : BasicControl, IBasicControlScrollInfo
	{
		#region Properties

		/// <summary>
		/// The absolute start time (in seconds) of the navigator this control is connected to
		/// </summary>
		public static readonly DependencyProperty NavigatorStartTimeProperty =
			  DependencyProperty.Register( "NavigatorStartTime", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnNavigatorStartTimeChanged ) ) );

		/// <summary>
		/// Visible time span of the navigator this control is connected to
		/// </summary>
		public static readonly DependencyProperty NavigatorTimespanProperty =
			  DependencyProperty.Register( "NavigatorTimespan", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 60.0, new PropertyChangedCallback( OnNavigatorTimespanChanged ) ) );

		/// <summary>
		/// The absolute time (in seconds) that this control is visually starting with
		/// </summary>
		public static readonly DependencyProperty VisibleStartTimeProperty =
			  DependencyProperty.Register( "VisibleStartTime", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnStartTimeChanged ) ) );

		/// <summary>
		/// The visible time span (in seconds) of this particular control
		/// </summary>
		public static readonly DependencyProperty VisibleTimespanProperty =
			  DependencyProperty.Register( "VisibleTimespan", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 60.0, new PropertyChangedCallback( OnTimeSpanChanged ) ) );

		/// <summary>
		/// Property controls where the scrubber is set
		/// </summary>
		public static readonly DependencyProperty ScrubberTimeProperty =
			  DependencyProperty.Register( "ScrubberTime", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnScrubberTimeChanged ) ) );

		/// <summary>
		/// Property controls where the Mark In is shown
		/// </summary>
		public static readonly DependencyProperty MarkInProperty =
			  DependencyProperty.Register( "MarkIn", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnScrubberTimeChanged ) ) );

		/// <summary>
		/// Property controls where the Mark Out is shown
		/// </summary>
		public static readonly DependencyProperty MarkOutProperty =
			  DependencyProperty.Register( "MarkOut", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnScrubberTimeChanged ) ) );

		/// <summary>
		/// Property controls the root scrolling instance that gives update about auto-scrolling
		/// </summary>
		public static readonly DependencyProperty AutoScrollProperty =
			  DependencyProperty.Register( "AutoScroll", typeof( double ), typeof( BasicScrollControl ),
			  new FrameworkPropertyMetadata( 0.0, new PropertyChangedCallback( OnAutoScrollChanged ) ) );

		/// <summary>
		/// Property controls the root scrolling instance for dynamic updates
		/// </summary>
		public static readonly DependencyProperty AutoScrollInfoProperty = 
				  DependencyProperty.Register( "AutoScrollInfo", typeof( IBasicControlScrollInfo ), typeof( BasicScrollControl ) );


		/// <summary>
		/// The absolute start time (in seconds) of the navigator this control is connected to
		/// </summary>
		public double NavigatorStartTime
		{
			get { return (double)GetValue( NavigatorStartTimeProperty ); }
			set { SetValue( NavigatorStartTimeProperty, value ); }
		}

		/// <summary>
		/// Visible time span of the navigator this control is connected to
		/// </summary>
		public double NavigatorTimespan
		{
			get { return (double)GetValue( NavigatorTimespanProperty ); }
			set { SetValue( NavigatorTimespanProperty, value ); }
		}

		/// <summary>
		/// The absolute time (in seconds) that this control is visually starting with
		/// </summary>
		public double VisibleStartTime
		{
			get { return (double)GetValue( VisibleStartTimeProperty ); }
			set { SetValue( VisibleStartTimeProperty, value ); }
		}

		/// <summary>
		/// The visible time span (in seconds) of this particular control
		/// </summary>
		public double VisibleTimespan
		{
			get { return (double)GetValue( VisibleTimespanProperty ); }
			set { SetValue( VisibleTimespanProperty, value ); }
		}

		/// <summary>
		/// Sets positions where the scrubber is shown
		/// </summary>
		public double ScrubberTime
		{
			get { return (double)GetValue( ScrubberTimeProperty ); }
			set { SetValue( ScrubberTimeProperty, value ); }
		}

		/// <summary>
		/// Sets positions where the Mark In is shown
		/// </summary>
		public double MarkIn
		{
			get { return (double)GetValue( MarkInProperty ); }
			set { SetValue( MarkInProperty, value ); }
		}

		/// <summary>
		/// Sets positions where the Mark Out is shown
		/// </summary>
		public double MarkOut
		{
			get { return (double)GetValue( MarkOutProperty ); }
			set { SetValue( MarkOutProperty, value ); }
		}

		/// <summary>
		/// Sets the root scrolling instance that gives update about auto-scrolling
		/// </summary>
		public double AutoScroll
		{
			get { return (double)GetValue( AutoScrollProperty ); }
			set { SetValue( AutoScrollProperty, value ); }
		}

		/// <summary>
		/// Sets the root scrolling instance for dynamic updates
		/// </summary>
		public IBasicControlScrollInfo AutoScrollInfo
		{
			get { return (IBasicControlScrollInfo)GetValue( AutoScrollInfoProperty ); }
			set { SetValue( AutoScrollInfoProperty, value ); }
		}

		/// <summary>
		/// Dealing with a change in the dependency property AutoScroll
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Argument used for updating the auto-scroll</param>
		static void OnAutoScrollChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			// The cast uses "as" because this callback is registered only on this type, yet the
			// null check still keeps a non-BasicScrollControl sender from throwing.
			BasicScrollControl Control = d as BasicScrollControl;
			if( null != Control )
			{
				// Update the root control
				if( Control.AutoScrollInfo != null )
				{
					// Each change is copied to the shared root so that sibling controls bound to
					// it follow the same auto-scroll; when no root is set, only this control is
					// notified.
					Control.AutoScrollInfo.AutoScroll = Control.AutoScroll;
				}

				// The root is updated before the virtual hook runs, so an override already sees
				// the root holding the new value.
				Control.OnAutoScrollChanged();
			}
		}

		/// <summary>
		/// Dealing with a change in the dependency property ScrubberTime, MarkIn or MarkOut
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Arguments for the event that updates the scrubber time</param>
		static void OnScrubberTimeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (BasicScrollControl)d ).OnScrubberTimeChanged();
		}

		/// <summary>
		/// Dealing with a change in the dependency property VisibleStartTime
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Arguments for an event that updates the start time</param>
		static void OnStartTimeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (BasicScrollControl)d ).OnStartTimeChanged();
		}

		/// <summary>
		/// Dealing with a change in the dependency property VisibleTimespan
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Arguments for an event that updates the time span</param>
		static void OnTimeSpanChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (BasicScrollControl)d ).OnTimeSpanChanged();
		}

		/// <summary>
		/// Dealing with a change in the dependency property NavigatorStartTime
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Arguments for an event that updates the navigator start time</param>
		static void OnNavigatorStartTimeChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (BasicScrollControl)d ).OnNavigatorStartTimeChanged();
		}

		/// <summary>
		/// Implement to get updates on the navigator start time
		/// </summary>
		protected virtual void OnNavigatorStartTimeChanged()
		{
		}

		/// <summary>
		/// Dealing with a change in the dependency property NavigatorTimespan
		/// </summary>
		/// <param name="d">Dependency object</param>
		/// <param name="e">Arguments for an event that updates the time span</param>
		static void OnNavigatorTimespanChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			( (BasicScrollControl)d ).OnNavigatorTimespanChanged();
		}

		/// <summary>
		/// Implement to get updates on the navigator time span
		/// </summary>
		protected virtual void OnNavigatorTimespanChanged()
		{
		}

		/// <summary>
		/// Implement to get updates of changes in auto-scroll
		/// </summary>
		protected virtual void OnAutoScrollChanged()
		{
		}

		/// <summary>
		/// Implement to get updates on scrubber time changes
		/// </summary>
		protected virtual void OnScrubberTimeChanged()
		{
		}

		/// <summary>
		/// Implement to get updates on the scrubber time automatically updated
		/// when these controls aren't active.
		/// </summary>
		protected virtual void OnGoToScrubberTimeChanged()
		{
		}

		/// <summary>
		/// Implement to get updates on the start time
		/// </summary>
		protected virtual void OnStartTimeChanged()
		{
		}

		/// <summary>
		/// Implement to get updates on the time span
		/// </summary>
		protected virtual void OnTimeSpanChanged()
		{
		}

		/// <summary>
		/// The end of the visible range, derived and never stored; with a start of 10 and a span of
		/// 60 it is 70.
		/// </summary>
		public double VisibleEndTime
		{
			get { return VisibleStartTime + VisibleTimespan; }
		}

		/// <summary>
		/// The middle of the visible range; with a start of 10 and a span of 60 it is 40. Useful
		/// for keeping the view centred when zooming.
		/// </summary>
		public double VisibleCenterTime
		{
			get { return VisibleStartTime + VisibleTimespan / 2.0; }
		}

		#endregion

		/// <summary>
		/// Maps a horizontal pixel offset to an absolute time in seconds. With a start of 10, a
		/// span of 60 and a width of 600, x = 150 gives 10 + 150 * 60 / 600 = 25.
		/// </summary>
		public virtual double GetTimeFromX( double x )
		{
			// Before layout, or when collapsed, the width is zero, and dividing by it would give
			// infinity or NaN. In that case the result falls back to 0 and not to the visible
			// start.
			if( ActualWidth > 0 )
				return VisibleStartTime + x * VisibleTimespan / ActualWidth;

			return 0.0;
		}

		/// <summary>
		/// This is the inverse of GetTimeFromX. A time before the visible start gives a negative x,
		/// and one past the end gives an x beyond the width; neither is clamped. With a start of
		/// 10, a span of 60 and a width of 600, time 25 maps to 150.
		/// </summary>
		public virtual double GetXFromTime( double time )
		{
			// A zero or negative span would divide by zero or flip the axis, so both yield 0.
			if( VisibleTimespan > 0 )
				return ( ( time - VisibleStartTime ) / VisibleTimespan ) * ActualWidth;

			return 0.0;
		}

		/// <summary>
		/// Converts a length of time into a pixel length without the start offset, for sizing clips
		/// rather than placing them. With a span of 60 and a width of 600, 3 seconds gives 30
		/// pixels.
		/// </summary>
		public virtual double GetDurationFromTime( double time )
		{
			if( VisibleTimespan > 0 )
				return ( time / VisibleTimespan ) * ActualWidth;

			return 0.0;
		}
	}
}
