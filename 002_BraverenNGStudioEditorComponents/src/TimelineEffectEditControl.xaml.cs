/*
 * Lets the user reorder an effect stack by dragging its items within a SettingsAccordion.
 * BeginDrag stores the dragged item's index in a data object under the "FxStackEffect" format.
 * CanDrop reads that index back and allows only drops that would change the order. Dropped turns
 * the target index into the effect's final position and asks the TimelineMediaEditorModel in
 * DataContext to move it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineEffectEditControl.xaml
    /// </summary>
    public partial class TimelineEffectEditControl : UserControl
    {
        public TimelineEffectEditControl()
        {
            InitializeComponent();
        }

        private void effectsLB_BeginDrag(object sender, Braveren.AppFramework.WPF.DraggingEventArgs e)
        {
            int index = (sender as Braveren.AppFramework.WPF.SettingsAccordion).ItemContainerGenerator.IndexFromContainer(e.RelatedSource as DependencyObject);

            // The index travels as a one-element list, and both drop handlers read only its first
            // entry.
            IList<int> indices = new List<int>();
            indices.Add(index);

            e.DataObject = new System.Windows.DataObject("FxStackEffect", indices);
            e.AllowedEffects = System.Windows.DragDropEffects.All;
        }

        private void effectsLB_CanDrop(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            DragDropEffects result = DragDropEffects.None;

            if (e.DragEventArgs.Data.GetDataPresent("FxStackEffect"))
            {
                int destination = (sender as Braveren.AppFramework.WPF.SettingsAccordion).ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                object d = e.DragEventArgs.Data.GetData("FxStackEffect");
                int source = (d as IList<int>)[0];

                if (e.DropFlags == Braveren.AppFramework.WPF.DropFlags.DropOnTarget)
                {
                    // A drop onto a target places the effect after it. Dropping it on itself, or
                    // on the item just above it (source 3 onto 2), would leave the order
                    // unchanged, so it is refused.
                    if ((destination > source) || (destination < (source - 1)))
                    {
                        result = DragDropEffects.All;
                    }
                }
                
                if (e.DropFlags == Braveren.AppFramework.WPF.DropFlags.InsertBefore)
                {
                    // Inserting before itself, or before the next item (source 3 before 4), is
                    // likewise a no-op and is refused.
                    if ((destination > (source + 1)) || (destination < source))
                    {
                        result = DragDropEffects.All;
                    }
                }
            }

            e.DragEventArgs.Effects = result;
        }

        private void effectsLB_Dropped(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            if (e.DragEventArgs.Data.GetDataPresent("FxStackEffect"))
            {
                object o = e.DragEventArgs.Data.GetData("FxStackEffect");
                int source = (o as IList<int>)[0];

                int destination = (sender as Braveren.AppFramework.WPF.SettingsAccordion).ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                // Turn the target index into the index the effect ends at. Dropped on an earlier
                // item, it lands one after that item, so source 4 onto 1 gives 2. Inserted before
                // a later item, removing the source shifts that item up by one, so source 1 before
                // 4 gives 3.
                if ((e.DropFlags == Braveren.AppFramework.WPF.DropFlags.DropOnTarget) && (destination < source))
                {
                    destination++;
                }
                else if ((e.DropFlags == Braveren.AppFramework.WPF.DropFlags.InsertBefore) && (destination > source))
                {
                    destination--;
                }
                
                // When the adjusted index equals the source there is nothing to move, and the
                // model is not called.
                if (destination != source)
                {                       
                    TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;

                    model.MoveFxStackEffect((sender as Braveren.AppFramework.WPF.SettingsAccordion).ItemsSource as TimelineFxCollection, source, destination);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled stops the routed event from bubbling to ancestor elements.
            e.Handled = true;
        }
    }
}
