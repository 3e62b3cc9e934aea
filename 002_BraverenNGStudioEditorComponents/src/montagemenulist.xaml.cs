/*
 * Code-behind for a user control whose content comes entirely from its XAML. The constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for MontageMenuList.xaml
    /// </summary>
    public partial class MontageMenuList : UserControl
    {
        public MontageMenuList()
        {
            InitializeComponent();
            
        }
    }
}
