/*
 * Code-behind for the transport user control. InitializeComponent builds the XAML layout. A mouse
 * press on the element wired to RT_DR_Switch_MouseDown flips ShowDuration on a
 * PreviewMediaPlayerModel context; any other DataContext is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for PreviewMediaPlayerTransport.xaml
    /// </summary>
    public partial class PreviewMediaPlayerTransportControl : System.Windows.Controls.UserControl
    {
		public PreviewMediaPlayerTransportControl()
		{
			this.InitializeComponent();
		}


		private void RT_DR_Switch_MouseDown(object sender, MouseButtonEventArgs e)
		{
			PreviewMediaPlayerModel mdr = ViewModelContext.DataContext as PreviewMediaPlayerModel;
			if (null != mdr)
			{
				mdr.ShowDuration = !mdr.ShowDuration;
			}
		}
	}
}
