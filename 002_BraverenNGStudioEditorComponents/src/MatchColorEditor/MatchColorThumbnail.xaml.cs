/*
 * Hosts a thumbnail whose buttons mark the bound input as the reference or the target of a color
 * match. A click on a StateButton reaches Button_Click, which reads the InputValueProperty from
 * DataContext and passes true for the button named ReferenceBtn or false for TargetBtn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using Braveren.NGStudio.Editor.EditorControls;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.MessageInfo;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.PinnacleServicesUtil.ThreadingTool;
using Braveren.PinnacleServices;
using Braveren.NGStudio.PinnacleServicesUtil;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    public partial class MatchColorThumbnail : UserControl
    {
        public MatchColorThumbnail()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Braveren.AppFramework.WPF.StateButton button = sender as Braveren.AppFramework.WPF.StateButton;
            // Clicks from anything other than a StateButton, or while DataContext is not an
            // InputValueProperty, do nothing.
            if (button == null)
                return;
            if (!(this.DataContext is InputValueProperty))
                return;
            InputValueProperty inputValue = this.DataContext as InputValueProperty;
            // Names are compared exactly, with case, so any other button name does nothing.
            if (button.Name.Equals("ReferenceBtn"))
                inputValue.SetAsReferenceOrTarget(true);
            else if (button.Name.Equals("TargetBtn"))
                inputValue.SetAsReferenceOrTarget(false);
        }
    }
}
