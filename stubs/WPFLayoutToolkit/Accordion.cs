// Stand-in for the WPF layout toolkit's accordion (WPFLayoutToolkit), which no served package
// holds: an items control of expandable items.
namespace System.Windows.Controls
{
    public class Accordion : ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AccordionItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AccordionItem;
        }
    }

    public class AccordionItem : Expander { }
}
