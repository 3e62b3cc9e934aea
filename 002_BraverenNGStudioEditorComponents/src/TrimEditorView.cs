using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using API = Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.TimelineUI;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    #region TrimEditorView

    /// <summary>
    /// Defines the trim editor view.
    /// </summary>
	internal class TrimEditorView : Braveren.AppFramework.WPF.View
    {
		private readonly System.Windows.FrameworkElement _userControl;
		private TimelinePreviewView _leftPreviewView;
        private TimelinePreviewView _rightPreviewView;
        private TrimEditorTransportView _uniTransportView;

        private bool _isTrimming;
        private bool _isTrimmingLeftMode;
        private Point _trimStartPoint;
		private readonly ModelCommand _enterTrimLeftCommand;
		private readonly ModelCommand _enterTrimRightCommand;
		private readonly ModelCommand _leaveTrimCommand;
		private readonly ModelCommand _doTrimCommand;
		private readonly ModelCommand _dualModeCommand;

		public TrimEditorView()
		{
			this._enterTrimLeftCommand = new ModelCommand(ExecuteEnterTrimLeft, null);
			this._enterTrimRightCommand = new ModelCommand(ExecuteEnterTrimRight, null);
			this._leaveTrimCommand = new ModelCommand(ExecuteLeaveTrim, null);
			this._doTrimCommand = new ModelCommand(ExecuteDoTrim, null);
			this._dualModeCommand = new ModelCommand(ExecuteDualMode, null);

			// The control's DataContext is this view, so bindings in the control resolve against
			// the commands and preview view properties here, not against the model.
			this._userControl = new TrimEditorControl() {DataContext = this};
		}

		public override string ViewName
        {
			get { return "TrimEditorView"; }
        }

        /// <summary>
        /// set IModel to this MVC's view
        /// </summary>
		public override Braveren.AppFramework.WPF.IModel Model
        {
			get { return base.Model; }
			set
			{
                base.Model = value;

				// TrimEditorModel is null unless the new model is an ITrimEditorModelInternal, so
				// only such a model is given the dispatcher of the control built in the
				// constructor.
				if (this.TrimEditorModel != null)
					this.TrimEditorModel.UIDispatcher = this._userControl.Dispatcher;
			}
        }

        /// <summary>
        /// Gets the model as the trim editor model.
        /// </summary>
        protected ITrimEditorModelInternal TrimEditorModel
        {
            get
            {
                return this.Model as ITrimEditorModelInternal;
            }
        }

		public override FrameworkElement UIElement
        {
			get { return this._userControl; }
        }


        /// <summary>
        /// create child views: the left and right previews and the transport view
        /// </summary>
        public override void CreateChildViews()
        {
			// All three views must be assigned before InitializeViews, which dereferences both
			// preview fields. The model must already be an ITrimEditorModelInternal here, or
			// TrimEditorModel is null.
			this.LeftPreviewView = ModelViewManager.GetView(this.TrimEditorModel.LeftPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview"));
            AddNestedView(this.LeftPreviewView);
			this.RightPreviewView = ModelViewManager.GetView(this.TrimEditorModel.RightPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview"));
            AddNestedView(this.RightPreviewView);
			// The transport view is built from the trim model itself, not from one of the preview
			// models.
			this.UniTransportView = ModelViewManager.GetView(this.TrimEditorModel, new MvViewHint(MvExpertLevel.Expert, "TrimEditorTransport"));
            AddNestedView(this.UniTransportView);
				
            InitializeViews();
        }
        
        /// <summary>
        /// Gets/sets Left Preview View
        /// </summary>
        public IView LeftPreviewView
        {
            get
            {
                return this._leftPreviewView;
            }
            private set
            {
				// Kept as a TimelinePreviewView so InitializeViews can set its display flags; any
				// other view type is stored as null.
				this._leftPreviewView = value as TimelinePreviewView;
                OnPropertyChanged("LeftPreviewView");
            }
        }

        /// <summary>
        /// Gets/sets Right Preview View
        /// </summary>
        public IView RightPreviewView
        {
            get
            {
                return this._rightPreviewView;
            }
            private set
            {
                this._rightPreviewView = value as TimelinePreviewView;
                OnPropertyChanged("RightPreviewView");
            }
        }


        /// <summary>
        /// Gets/sets UniTransportView
        /// </summary>
        public IView UniTransportView
        {
            get
            {
                return this._uniTransportView;
            }
            private set
            {
                this._uniTransportView = value as TrimEditorTransportView;
                OnPropertyChanged("UniTransportView");
            }
        }

		/// <summary>
		/// initialize Left/Right previews
		/// </summary>
        private void InitializeViews()
        {
            // Both previews hide their transport parts and player bar; only the right preview
            // shows the dual-mode button.
            this._leftPreviewView.IsTransportPartsVisible = false;
			this._leftPreviewView.IsPlayerBarVisible = false;

            this._rightPreviewView.IsTransportPartsVisible = false;
            this._rightPreviewView.IsDualModeButtonVisible = true; // right view has DualMode button
            this._rightPreviewView.IsPlayerBarVisible = false;

        }

        /// <summary>
        /// Gets/sets a value indicating whether a trimming operation is performed or not. 
        /// If true, a trimming operation is performed.
        /// </summary>
        public bool IsTrimming
        {
            get
            {
                return this._isTrimming;
            }

            set
            {
                // The change is raised only when the value actually changes, so repeated clears
                // during LeaveTrim notify once.
                if (this._isTrimming != value)
                {
                    this._isTrimming = value;
                    OnPropertyChanged("IsTrimming");
                }
            }
        }

		/// <summary>
		/// Start trimming. In this method, the model enters trim mode, the mouse is captured,
		/// then the IsTrimming property is set to true.
		/// </summary>
		/// <param name="e">The event argument.</param>
		/// <param name="targetView">The target view.</param>
		/// <param name="bLeftTrimming">If true, left trimming.</param>
		private void StartTrimmingCore(MouseEventArgs e, IView targetView, bool bLeftTrimming)
		{
			// If the model refuses trim mode, nothing is captured and IsTrimming stays as it was.
			if (false == this.TrimEditorModel.EnterTrim(bLeftTrimming))
				return;

			// Capture keeps mouse events coming after the pointer leaves the preview. The start
			// point is taken in the captured element's coordinates, matching the later
			// GetPosition(Mouse.Captured) calls.
			Mouse.Capture(targetView.UIElement);
			this._trimStartPoint = e.GetPosition(targetView.UIElement);
			IsTrimming = true;

			// update trimming direction
			this._isTrimmingLeftMode = bLeftTrimming;
		}

		/// <summary>
		/// Do trimming with the specified mouse position.
		/// </summary>
		/// <param name="p">The mouse position.</param>
		/// <param name="actionType">Type of the action.</param>
		/// <returns>
		/// Returns true if the trimming operation is performed.
		/// </returns>
		private bool DoTrimCore(Point p, EditActionType actionType)
		{
			// Moves shorter than the system drag threshold are ignored, so a plain click never
			// trims. For example, with a threshold of 4 and a start X of 100, X = 103 does nothing
			// and X = 110 trims.
			if (Math.Abs(p.X - this._trimStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance)
				return false;

			// The delta is the total offset from the drag start, not from the last move. The cast
			// truncates toward zero, so -10.7 becomes -10.
			int delta = (int)(p.X - this._trimStartPoint.X);
			this.TrimEditorModel.DoTrim(delta, this._isTrimmingLeftMode, actionType);
			return true;

		}

		#region EnterTrimLeft Command
		/// <summary>
		/// Gets the enter trim left command.
		/// </summary>
		public ICommand EnterTrimLeftCommand
		{
			get { return this._enterTrimLeftCommand; }
		}

		/// <summary>
		/// Use the EventCommandParameter to access the mouse event args.
		/// A mouse event argument is used to do a trimming.
		/// </summary>
		private void ExecuteEnterTrimLeft(object parameter)
		{
			EventCommandParameter<object, MouseEventArgs> param = EventCommandParameter<object, MouseEventArgs>.Cast(parameter);

			// When the parameter does not carry mouse event args, no trimming starts.
			if (param != null)
				StartTrimmingCore(param.EventArgs, this._leftPreviewView, true);
		}
		#endregion //EnterTrimLeft Command


		#region EnterTrimRight Command
		/// <summary>
		/// Gets the enter trim right command.
		/// </summary>
		public ICommand EnterTrimRightCommand
		{
			get { return this._enterTrimRightCommand; }
		}

		/// <summary>
		/// Use the EventCommandParameter to access the mouse event args.
		/// A mouse event argument is used to do a trimming.
		/// </summary>
		private void ExecuteEnterTrimRight(object parameter)
		{
			EventCommandParameter<object, MouseEventArgs> param = EventCommandParameter<object, MouseEventArgs>.Cast(parameter);

			if (param != null)
				StartTrimmingCore(param.EventArgs, this._rightPreviewView, false);
		}
		#endregion //EnterTrimRight Command


		#region LeaveTrim Command

		/// <summary>
		/// Gets the leave trim command.
		/// </summary>
		public ICommand LeaveTrimCommand
		{
			get { return this._leaveTrimCommand; }
		}

		/// <summary>
		/// Use the EventCommandParameter to access the mouse event args.
		/// A mouse event argument is used to stop trimming.
		/// </summary>
		private void ExecuteLeaveTrim(object parameter)
		{
			// Do trim with Commit mode
			if (IsTrimming && Mouse.Captured != null)
			{
				// Cleared before the final trim, so DoTrim commands arriving afterwards no longer
				// send previews.
				IsTrimming = false;

				EventCommandParameter<object, MouseEventArgs> param = EventCommandParameter<object, MouseEventArgs>.Cast(parameter);
				if (param != null)
				{
					// The commit is sent, and the event marked handled, only when the drag passed
					// the threshold; otherwise a Cancel undoes any preview trim sent during the
					// drag, and the event stays unhandled.
					if (DoTrimCore(param.EventArgs.GetPosition(Mouse.Captured), EditActionType.DoIt))
						param.EventArgs.Handled = true;
					else
						this.TrimEditorModel.DoTrim(0, this._isTrimmingLeftMode, EditActionType.Cancel);
				}

				// Released only after the commit, because the final position is read relative to
				// the captured element.
				Mouse.Captured.ReleaseMouseCapture();
			}

			// Always cleared, even when there is no capture, so the trimming state cannot outlive
			// a lost capture.
			IsTrimming = false;
		}
		#endregion //LeaveTrim Command


		#region DoTrim Command

		/// <summary>
		/// Gets the do trim command.
		/// </summary>
		public ICommand DoTrimCommand
		{
			get { return this._doTrimCommand; }
		}

		/// <summary>
		/// Use the EventCommandParameter to access the mouse event args.
		/// A mouse event argument is used to do a trimming.
		/// </summary>
		private void ExecuteDoTrim(object parameter)
		{
			if (IsTrimming)
			{
				EventCommandParameter<object, MouseEventArgs> param = EventCommandParameter<object, MouseEventArgs>.Cast(parameter);
				if (param == null)
					return;

				MouseEventArgs e = param.EventArgs;
				// Each move sends a Preview trim with the full offset since the drag start; the
				// final offset is sent as Commit on leave.
				DoTrimCore(e.GetPosition(Mouse.Captured), EditActionType.Simulate);
			}
		}
		#endregion //DoTrim Command


		#region DualMode Command

		/// <summary>
		/// Gets the command of the dual-mode button, which switches the model between one and two
		/// trim monitors.
		/// </summary>
		public ICommand DualModeCommand
		{
			get { return this._dualModeCommand; }
		}

		private void ExecuteDualMode(object parameter)
		{
			this.TrimEditorModel.IsDualMode = !this.TrimEditorModel.IsDualMode;
		}
		#endregion //DualMode Command

	}
	#endregion //TrimEditorView
}
