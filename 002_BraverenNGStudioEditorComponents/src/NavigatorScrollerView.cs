using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// NavigatorScrollerView
	/// </summary>
	///
	/// Component displaying a projection overview of current editor.
	/// 
	/// <b>Model :</b> <see cref="Braveren.NGStudio.Api.INavigatorModel">Navigator Component</see>
	/// 
	/// \image html Navigator_Scroller_View3.png 
	///
	/// <hr>
	/// 
	/// \htmlonly
	/// <link rel="stylesheet" href="prettify.css" type="text/css"/>
	/// <script type="text/javascript" src="prettify.js"></script>
	/// <script type="text/javascript" src="lang-xaml.js"></script>
	/// <link rel="stylesheet" href="sh_braveren.css" type="text/css"/>
	/// <script type="text/javascript" src="sh_xml.min.js"></script>
	/// <script type="text/javascript">
	///  document.addEventListener('DOMContentLoaded', function(evt) {
	///    prettyPrint();
	///    highlight();
	///  })
	/// </script>
	/// \endhtmlonly
	/// 
	public class NavigatorScrollerView : View, IPublicInterface
	{
		/// <summary>
		/// Null once Shutdown has run. After that, UIElement returns null and the Model setter
		/// would dereference null, so the view cannot be reused.
		/// </summary>
		private NavigatorScrollerViewControl _UserControl; 

		/// <summary>
		/// Description
		/// </summary>
		public string Description
		{
			get
			{
				return "Navigator Scroller View";
			}
		}

		/// <summary>
		/// ViewName
		/// </summary>
		public override string ViewName
		{
			get
			{
				return "Navigator Scroller";
			}
		}

		/// <summary>
		/// Model
		/// </summary>
		public override IModel Model
		{
			set
			{
				// The base is set first, so reading Model on the next line returns the value just
				// stored.
				base.Model = value;
				_UserControl.DataContext = Model;
			}
		}

		/// <summary>
		/// UIElement
		/// </summary>
		public override FrameworkElement UIElement
		{
			get
			{
				return _UserControl;
			}
		}

		/// <summary>
		/// CreateChildViews
		/// </summary>
		public override void CreateChildViews()
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		public NavigatorScrollerView(IModel model)
		{
			_UserControl = new NavigatorScrollerViewControl(model);
		}

		/// <summary>
		/// Shutdown
		/// </summary>
		public override void Shutdown()
		{
			if (_UserControl != null)
			{
				// The model is detached and the bindings are cleared before the control is
				// dropped, so the control's own bindings stop referencing the model.
				_UserControl.DataContext = null;
				System.Windows.Data.BindingOperations.ClearAllBindings(_UserControl);
				_UserControl = null;
			}
			// Base shutdown runs last, after the control has been released.
			base.Shutdown();
		}
	}

}
