/*
 * Presents the timeline media editor through a TimelineMediaEditorControl created together with
 * the view, so it exists before any model is assigned. Assigning a model sets the control's
 * DataContext and, for a TimelineMediaEditorModel, hands over the control's Dispatcher.
 * CreateChildViews asks ModelViewManager for a view of each nested model. A media library model
 * gets a Novice "horizontal" view hosted in ucEffectLib, while other nested views are only
 * registered. Setting IsFloat to true opens an undock window.
 */
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util.FloatWindow;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class TimelineMediaEditorView : View, IView
        , INotifyPropertyChanged
    {
		/// <summary>
		/// Holds the library view as ILowerLibraryView. It is null when the view does not implement
		/// that interface.
		/// </summary>
		public ILowerLibraryView V_LowerLibrary;

        protected TimelineMediaEditorControl userControl;
        public TimelineMediaEditorView()
        {
            userControl = new TimelineMediaEditorControl();
        }

		public override string ViewName
		{
			get { return "TimelineMediaEditorView"; }
		}

        public override void CreateChildViews()
        {
			foreach (Model nestedModel in Model.NestedModels)
			{
				#region Navigator
				if (nestedModel is IMediaLibraryModel)
				{
					// If this view is a horizontal navigator, centering and drag-and-drop are
					// switched off before it is hosted.
					IView nestedView = ModelViewManager.GetView(nestedModel, new MvViewHint(MvExpertLevel.Novice, "horizontal"));
					if (nestedView != null)
					{
						IHorizontalNavigatorView nav = nestedView as IHorizontalNavigatorView;
						if (nav != null)
						{
							nav.IsCenteringSelectedItem = false;
							nav.SupportDragAndDrop = false;
						}
						userControl.ucEffectLib.Child = nestedView.UIElement;
						V_LowerLibrary = nestedView as ILowerLibraryView;
						AddNestedView(nestedView);
					}
				}
				#endregion
				else
				{
					// Other nested models are requested with this view's own hint and are not
					// placed into the control here.
					IView nestedView = ModelViewManager.GetView(nestedModel, this.MvViewHint);
					if (nestedView != null)
						AddNestedView(nestedView);
				}
			}
        }

        override public void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }
        
        public override FrameworkElement UIElement
        {
            get { return userControl; }
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // For any other model type, no Dispatcher is handed over, but the DataContext is
                // still set.
                TimelineMediaEditorModel model = value as TimelineMediaEditorModel;
                if (model != null)
                    model.UIDispatcher = userControl.Dispatcher;
                userControl.DataContext = value;
                base.Model = value;
            }
        }

        public override bool IsFloat
        {
            get
            {
                return base.IsFloat;
            }
            set
            {
                // Change notifications are raised only on a real change. Setting the property to
                // false updates the flag and raises notifications but does not open or close a
                // window.
                if (this._isFloatMode != value)
                {
                    this.OnPropertyChanging("IsFloat");
                    this._isFloatMode = value;
                    if (this._isFloatMode)
                        FloatWindow.OpenUndockWindow(this, null);
                    this.OnPropertyChanged("IsFloat");
                }
            }
        }

		public override string FloatTitle
		{
			get { return StringTranslator.GetString("TimelineMediaEditor.FloatWindowTitle"); }
			// Assigned titles are discarded; the getter always returns the translated string.
			set { }
		}
	}
}
