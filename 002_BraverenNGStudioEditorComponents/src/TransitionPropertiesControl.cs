/*
 * A WPF panel that exposes a transition's edit mode, frame rate, duration, image source and two
 * commands as dependency properties for its XAML to bind. Each time the panel becomes visible it
 * increments a counter, and bindings can watch that counter to reload the thumbnail. Mouse events
 * routed through a dummy command run the bound EditTransitionCommand only on a double click.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TransitionPropertiesControl.xaml
	/// </summary>
	public partial class TransitionPropertiesControl : SmartStackPanel
	{
		#region Properties
        /// <summary>
        /// Only changes to this value matter, not the number itself. It starts at the int default
        /// of 0, and only this class can raise it, through its private setter.
        /// </summary>
        public static DependencyProperty ThumbnailReloadTriggerProperty = DependencyProperty.Register("ThumbnailReloadTrigger", typeof(int), typeof(TransitionPropertiesControl));
		public int ThumbnailReloadTrigger
        {
			get { return (int)GetValue( ThumbnailReloadTriggerProperty ); }
			private set { SetValue(ThumbnailReloadTriggerProperty, value); }
		}

		public static readonly DependencyProperty IsInEditModeProperty =
			DependencyProperty.Register("IsInEditMode", typeof(Boolean), typeof(TransitionPropertiesControl));
		public Boolean IsInEditMode
		{
			get { return (Boolean)GetValue( IsInEditModeProperty ); }
			set { SetValue(IsInEditModeProperty, value ); }
		}

		public static readonly DependencyProperty FrameRateProperty =
			DependencyProperty.Register("FrameRate", typeof(double), typeof(TransitionPropertiesControl));
		public double FrameRate
		{
			get { return (double)GetValue( FrameRateProperty ); }
			set { SetValue(FrameRateProperty, value ); }
		}

		public static readonly DependencyProperty TransitionDurationProperty =
			DependencyProperty.Register("TransitionDuration", typeof(MTime), typeof(TransitionPropertiesControl));
		public MTime TransitionDuration
		{
			get { return (MTime)GetValue( TransitionDurationProperty ); }
			set { SetValue(TransitionDurationProperty, value ); }
		}

		public static readonly DependencyProperty TransitionSourceProperty =
			DependencyProperty.Register("TransitionSource", typeof(IImageSource), typeof(TransitionPropertiesControl));
		public IImageSource TransitionSource
		{
			get { return (IImageSource)GetValue( TransitionSourceProperty ); }
			set { SetValue(TransitionSourceProperty, value ); }
		}

		public static readonly DependencyProperty EditTransitionCommandProperty =
			DependencyProperty.Register("EditTransitionCommand", typeof(ICommand), typeof(TransitionPropertiesControl));
		public ICommand EditTransitionCommand
		{
			get { return (ICommand)GetValue(EditTransitionCommandProperty); }
			set { SetValue(EditTransitionCommandProperty, value); }
		}

		public static readonly DependencyProperty EditDurationCommandProperty =
			DependencyProperty.Register("EditDurationCommand", typeof(ICommand), typeof(TransitionPropertiesControl));
		public ICommand EditDurationCommand
		{
			get { return (ICommand)GetValue(EditDurationCommandProperty); }
			set { SetValue(EditDurationCommandProperty, value); }
		}

		#endregion Properties

		/// <summary>
		/// Constructor for class.
		/// </summary>
		public TransitionPropertiesControl() : base()
		{
            // The command is created before InitializeComponent, so EditTransitionDummyCommand
            // already returns it while the XAML loads.
            _editTransitionDummyCommand = new ModelCommand(ExecuteEditTransitionDummy, null);
			this.InitializeComponent();
            // The handler fires on both show and hide, and it acts only when the panel has just
            // become visible.
            this.IsVisibleChanged += OnIsVisibleChanged;
		}

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // For example, the counter goes from 0 to 1 on first show, stays at 1 while
                // hidden, and becomes 2 when shown again. Each show is a new value that bindings
                // can react to.
                ThumbnailReloadTrigger += 1;
            }
        }

        #region ICommand Stuff
        public ICommand EditTransitionDummyCommand
        {
            get
            {
                return _editTransitionDummyCommand;
            }
        }

		/// <summary>
		/// The parameter is cast to a mouse-button event wrapper. A click count of 1 or 3 is
		/// ignored. When the count is exactly 2 and a command is bound, EditTransitionCommand runs
		/// with a null parameter, and its CanExecute is not checked here.
		/// </summary>
		private void ExecuteEditTransitionDummy(Object parameter)
		{
			EventCommandParameter<object, MouseButtonEventArgs> parameters = EventCommandParameter<object, MouseButtonEventArgs>.Cast( parameter );
            if ((null != parameters) && (2 == parameters.EventArgs.ClickCount) && ( EditTransitionCommand != null ))
			{
				EditTransitionCommand.Execute( null );
			}
		}
        #endregion ICommand Stuff

        #region Member Variables
        /// <summary>
        /// Holds the command returned by EditTransitionDummyCommand. It is set once in the
        /// constructor.
        /// </summary>
        private ModelCommand _editTransitionDummyCommand;
        #endregion Member Variables
	}
}
