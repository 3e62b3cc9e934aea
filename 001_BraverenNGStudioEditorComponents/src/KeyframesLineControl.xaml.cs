/*
 * A keyframe line list whose items are wrapped in KeyframeListBoxItem containers, so pressing a
 * keyframe reaches this control's StartDragKeyframe.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for KeyframesLineControl.xaml
    /// </summary>
    public partial class KeyframesLineControl : KeyframesLineControlBase
    {
        public ListBox ParentListbox;

        #region ctor
        /// <summary>
        /// Initializes a new instance of the KeyframesLineControl class.
        /// </summary>
        public KeyframesLineControl()
        {
            InitializeComponent();
        }

        #endregion // ctor

        #region Override KeyframesLineControlBase

        /// <summary>
        /// WPF calls this for each item that is not already its own container, so every keyframe
        /// gets the drag handling and ParameterColor property.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            KeyframeListBoxItem lcontainer = new KeyframeListBoxItem();

            return lcontainer;
        }
        #endregion // Override KeyframesLineControlBase





    }
}
