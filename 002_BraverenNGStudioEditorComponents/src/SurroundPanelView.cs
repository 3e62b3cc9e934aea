using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// The surround panner panel's view: a SurroundCustomPanel over an ISurroundPanelModel, which
	/// the panel reaches through View.Model.
	/// </summary>
	public class SurroundPanelView : View
	{
		private SurroundCustomPanel _UserControl;

		public SurroundPanelView(IModel model)
		{
			_UserControl = new SurroundCustomPanel();
			_UserControl.View = this;
			Model = model;
			_UserControl.DataContext = model;
		}

		public override string ViewName
		{
			get { return "Surround Panel"; }
		}

		public override FrameworkElement UIElement
		{
			get { return _UserControl; }
		}
	}
}
