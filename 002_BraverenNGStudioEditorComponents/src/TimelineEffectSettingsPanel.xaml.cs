/*
 * User control for timeline effect settings. Its only code-behind state is RegisterContainers, a
 * dependency property holding an InspectorRegisterContainerList.
 */
using Braveren.NGStudio.ApplicationServices;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework.WPF.CommandSystem;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditCommands;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// TimelineEffectSettingsPanel.xaml 的交互逻辑
    /// </summary>
    public partial class TimelineEffectSettingsPanel : UserControl
    {
        /// <summary>
        /// The default comes from FindResource when the type is initialised, so Application.Current
        /// and that resource key must exist by then, or FindResource throws. Every panel shares
        /// that one default object unless RegisterContainers is set.
        /// </summary>
        public static DependencyProperty RegisterContainersProperty = DependencyProperty.Register("RegisterContainers", typeof(InspectorRegisterContainerList), typeof(TimelineEffectSettingsPanel), new PropertyMetadata(Application.Current.FindResource("TimelineMediaEditorInspectorRegisterContainerList")));

        public TimelineEffectSettingsPanel()
        {
            this.InitializeComponent();
        }

        public InspectorRegisterContainerList RegisterContainers
        {
            get
            {
                return (InspectorRegisterContainerList)GetValue(RegisterContainersProperty);
            }
            set
            {
                SetValue(RegisterContainersProperty, value);
            }
        }
    }
}
