/*
 * Builds the timeline toolbar: a Grid control, the view that owns it, a factory that creates that
 * view, and two value converters for its XAML bindings. The factory offers the view only for an
 * IMovieEditorModel and the "ToolbarView" hint. The view passes its model to the control as
 * DataContext and hands the model to each PopupToolBarItem added to it. It also exposes a command
 * that opens the voice-over view, which it finds through the root view. A click that does not land
 * in a popup, a drop-down button or a text box sets DoFocusOnTimeline on the timeline model, and
 * Shutdown detaches every toolbar item from the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineToolBarViewControl.xaml
    /// </summary>
    public partial class TimelineToolBarViewControl : Grid
    {
        public TimelineToolBarViewControl()
        {
            InitializeComponent();
            // Registered with handledEventsToo set to true, so clicks that a child control has
            // already marked handled still reach OnMouseDown.
            AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks whose source sits inside a Popup leave focus where it is.
            if (VisualTree.FindAncestorOrSelf(e.OriginalSource as DependencyObject, typeof(Popup), typeof(TimelineToolBarViewControl)) != null) return;

            var tb = VisualTree.FindAncestorOrSelf<ToggleButton, TimelineToolBarViewControl>(e.OriginalSource as DependencyObject);
            var tbase = VisualTree.FindAncestorOrSelf<TextBoxBase, TimelineToolBarViewControl>(e.OriginalSource as DependencyObject);

            // The drop-down toggle and any text box keep the click for themselves; every other
            // click sets DoFocusOnTimeline when a timeline model is present.
            if (tb != null && tb.Name == "PART_DropDownButton") return;
            if (tbase != null) return;

            var movieEditorModel = DataContext as IMovieEditorModel;
            if (movieEditorModel != null && movieEditorModel.TimelineModel != null)
            {
                movieEditorModel.TimelineModel.DoFocusOnTimeline = true;
            }
        }
    }


    /// <summary>
    /// Represents a factory of <see cref="TimelineToolBarView"/>.
    /// </summary>
    public class TimelineToolBarViewFactory : IViewFactory
    {
        #region IViewFactory Members

        // Constructs a view
        public IView Create(IModel model, MvViewHint hint)
        {
            // Matches only the hint string and not the model; the model type is checked in
            // GetRanking.
            if (hint.config == "ToolbarView")
            {
                return new TimelineToolBarView();
            }

            return null;
        }

        // Obtains the ranking of the view
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Calls GetType on model, so model must not be null here.
            if (!typeof(IMovieEditorModel).IsAssignableFrom(model.GetType()))
                return MvRanking.None;

            if (hint.config == "ToolbarView")
            {
                return MvRanking.Good;
            }

            return MvRanking.None;
        }

        #endregion
    }   

    /// <summary>
    /// ToolBar Control
    /// </summary>
    public class TimelineToolBarView : View, IPublicInterface
    {
        private TimelineToolBarViewControl _userControl;
        private ICommand _showVoiceOverToolCommand;

        #region Constructors and Destructors

        public TimelineToolBarView()
        {
            _userControl = new TimelineToolBarViewControl();

            this._showVoiceOverToolCommand = new ModelCommand(this.ShowVoiceOverToolCommandExecute, null);
            // Stored in the control's resources under this key so the XAML can reach the command
            // by resource lookup.
            this._userControl.Resources.Add("ShowVoiceOverToolCommand", this._showVoiceOverToolCommand);

        }
        public string Description
        {
            get
            {
                return ("Timeline ToolBar View");
            }
        }

        public override string ViewName
        {
            get { return "TimelineToolBar"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Reads Model back through the getter, so the control's DataContext follows
                // whatever the base class stored.
                _userControl.DataContext = Model;
            }
        }

        #endregion

        #region Properties
        // Overloads of base property to handler casting
        public override System.Windows.FrameworkElement UIElement
        {
            get { return _userControl; }
        }


        public ICommand ShowVoiceOverToolCommand
        {
            get { return _showVoiceOverToolCommand; }
            // The constructor writes the field directly, so no change notification is raised at
            // construction.
            private set
            {
                _showVoiceOverToolCommand = value;
                OnPropertyChanged("ShowVoiceOverToolCommand");
            }
        }
        #endregion

        #region Methods
        private void ShowVoiceOverToolCommandExecute(object parameter)
        {
            // Looks the VoiceOverView up by name through the root view; if none is found, only a
            // trace entry is written.
            VoiceOverView movieVoiceOverView = (FindRootView().FindView("VoiceOverView", true) as VoiceOverView);
            if (movieVoiceOverView != null)
            {
                movieVoiceOverView.OpenModal();
            }
            else
            {
                AppFramework.DebugLog.Trace(912u, 0u, "VoiceOver: voice over view is null");
            }
            
        }
        #endregion


        public override void CreateChildViews()
        {
        }
       
        /// <summary>
        /// Each collection becomes one entry of ToolBarItemsCollection; its PopupToolBarItem
        /// entries take the Model current at the time of the call, and setting Model later does not
        /// revisit them.
        /// </summary>
        public void AddToolBarButtonsCollection(IEnumerable collection)
        {
            if (collection == null) return;

            SetModel2ToolbarItems(collection, Model);
            _userControl.ToolBarItemsCollection.Add(collection);
        }

        private void SetModel2ToolbarItems(IEnumerable collection, object model)
        {
            if (collection == null) return;

            foreach (var b in collection)
            {
                // Entries that are not PopupToolBarItem are skipped.
                var b2 = b as PopupToolBarItem;
                if (b2 != null)
                {
                    b2.DataContext = model;
                }
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();

            var ret = _userControl.ToolBarItemsCollection;

            // Detaches the items of every stored collection by setting their DataContext to null
            // before the list is cleared.
            foreach (var e in ret)
            {
                SetModel2ToolbarItems(e as IEnumerable, null);
            }

            _userControl.ToolBarItemsCollection.Clear();
            _userControl.DataContext = null;
            // Goes through the overridden setter, which clears the base model and then sets the
            // control's DataContext from it again.
            Model = null;
        }    
    }


    [ValueConversion(typeof(string), typeof(string), ParameterType = typeof(string))]
    public class SetPrefixConverter : IValueConverter
    {
        public string Prefix
        {
            get;
            set;
        }

        #region IValueConverter Members

        /// <summary>
        /// Null becomes DependencyProperty.UnsetValue. With no Prefix, the value is returned
        /// unchanged rather than as a string. Otherwise the translated prefix, a space and
        /// value.ToString() are joined, so if the prefix translates to "Zoom" and value is 50, the
        /// result is "Zoom 50".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            string s = value.ToString();
            if (string.IsNullOrEmpty(this.Prefix))
            {
                return value;    
            }

            return StringTranslator.GetString(this.Prefix) + " " + s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    [ValueConversion(typeof(string), typeof(bool), ParameterType = typeof(string))]
    public class IsViewCommandTemplatePresentConverter : System.Windows.Markup.MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning itself lets the converter be written inline in XAML markup without a resource
        /// entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        #region IValueConverter Members

        /// <summary>
        /// The bound value is ignored: the answer depends only on the converter parameter, and a
        /// null parameter yields UnsetValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            bool isPresent = CommandRegistry.IsViewCommandTemplatePresent(parameter.ToString());
            return isPresent;
        }

        /// <summary>
        /// One-way only; writing back always throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
    
}
