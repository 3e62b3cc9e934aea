/*
 * Code-behind for the navigator scroller control; the model becomes DataContext before
 * InitializeComponent, so XAML bindings resolve against it on load.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for NavigatorScrollerViewControl.xaml
	/// </summary>
	public partial class NavigatorScrollerViewControl : UserControl
	{
		public NavigatorScrollerViewControl(IModel model)
		{
			this.DataContext = model;
			InitializeComponent();
		}
	}
}
