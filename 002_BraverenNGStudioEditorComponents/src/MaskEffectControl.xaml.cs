/*
 * Code-behind for a user control whose layout and bindings are defined in the matching XAML. The
 * constructor only calls InitializeComponent, which loads that markup and has to run before any
 * named element from it can be used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Resources;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Player;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.PinnacleUI.ServicesWPF.Controls;
using Braveren.NGStudio.PinnacleUI.ServicesWPF.Controls.VectorPathGeometryLib;
using Braveren.NGStudio.Tools.Graphics;
using Braveren.NGStudio.Tools.Graphics.BasicShape;
using Braveren.NGStudio.Tools.Graphics.BasicShape.KeyFrames;
using Braveren.NGStudio.Asset;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF.DragDrop;
using Debug=System.Diagnostics.Debug;
using Braveren.AppFramework.SL;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskEffectControl : UserControl
    {
        public MaskEffectControl()
        {
            InitializeComponent();
        }
    }
}
