using System.Windows;
using Braveren.PinnacleServices;
using Braveren.AFFExtend;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AFFExtend.Utility;
using DL = Braveren.NGStudio.EditorComponents.MovieEditorComponents.DL;
using RD = Braveren.NGStudio.EditorComponents.MovieEditorComponents.RD;
using System.Windows.Controls;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TrimArrowsControl.xaml
    /// </summary>
    public partial class TrimArrowsControl
    {
    }
}
