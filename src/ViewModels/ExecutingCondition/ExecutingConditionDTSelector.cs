/*
 * Chooses the WPF data template for an execution condition from its Type, looking up the template
 * by resource key through the container element.
 */
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    /// <summary>
    /// Выбор шаблона отображения условия по его типу
    /// </summary>
    public class ExecutingConditionDTSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;

            // A null container or item, an item that is not an ExecutingConditionBaseVM, NOTHING,
            // or any unlisted type falls through to the base selector, which returns null.
            if (element != null && item != null)
            {
                switch ((item as ExecutingConditionBaseVM)?.Type)
                {
                    case IPR_ExecutingConditionType.NOTHING:
                        break;
                    case IPR_ExecutingConditionType.PLATE_RECOGNIZED:
                        // FindResource searches the element's own resources and its ancestors, and
                        // throws if the key is missing.
                        return element.FindResource("ConditionPlateRecognizedVMDT") as DataTemplate;
                    case IPR_ExecutingConditionType.TIMEOUT:
                        return element.FindResource("ConditionTimeoutVMDT") as DataTemplate;
                    case IPR_ExecutingConditionType.COM_PORT_RECEIVED:
                        return element.FindResource("ConditionComPortReceivedVMDT") as DataTemplate;
                    case IPR_ExecutingConditionType.CALL_TO_ED:
                        return element.FindResource("ConditionCallToEDVMDT") as DataTemplate;
                }
            }

            return base.SelectTemplate(item, container);
        }
    }
}
