#region Using directives

using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.CommandSystem;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// This class contains the inspector panel of the enhance effects application right on the right side of the UI.
    /// </summary>
    public partial class EffectSettingsPanel
    {
        #region Dependency Property Definitions

        // Using a DependencyProperty as the backing store for RegisterContainers.
        public static DependencyProperty RegisterContainersProperty =
            DependencyProperty.Register("RegisterContainers", typeof (InspectorRegisterContainerList),
                                        typeof (EffectSettingsPanel),
                                        new PropertyMetadata(
                                            Application.Current.TryFindResource("InspectorRegisterContainerList")));

        #endregion Dependency Property Definitions

        #region ctor
        /// <summary>
        /// The RegisterContainers default is looked up in the application resources once, when the
        /// type is first initialized, not per instance.
        /// </summary>
        public EffectSettingsPanel()
        {
            InitializeComponent();
        }

        #endregion ctor

        #region Public C#/.NET Properties (Properties)

        /// <summary>
        /// The available register containers in this inspector panel.
        /// </summary>
        public InspectorRegisterContainerList RegisterContainers
        {
            // Returns the shared resource instance unless a value was set on this panel; if the
            // resource was missing, the default is null.
            get { return (InspectorRegisterContainerList) GetValue(RegisterContainersProperty); }
            set { SetValue(RegisterContainersProperty, value); }
        }

        #endregion Public C#/.NET Properties (Properties)
    }
}
