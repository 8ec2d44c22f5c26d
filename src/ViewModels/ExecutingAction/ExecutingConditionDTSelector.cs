/*
 * Chooses the XAML DataTemplate for an action view model by its Type, looking the resource up from
 * the container element. NONE, a null item, a non-action item or a non-element container all fall
 * back to the base selector.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    public class ExecutingConditionDTSelector : DataTemplateSelector
    {
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			FrameworkElement element = container as FrameworkElement;

			if (element != null && item != null)
			{
				// For an item that is not ExecutingActionBaseVM, ?. yields null, which matches no
				// case and reaches the base call.
				switch ((item as ExecutingActionBaseVM)?.Type)
				{
					case IPR_ExecutingActionType.NONE:
						break;
					case IPR_ExecutingActionType.GATE:
						// FindResource throws if the key is missing. The as cast returns null if
						// the resource is not a DataTemplate.
						return element.FindResource("ActionGateVMDT") as DataTemplate;

					case IPR_ExecutingActionType.SCRIPT_RUN:
                        return element.FindResource("ActionScriptRunVMDT") as DataTemplate;

					case IPR_ExecutingActionType.SEND_EMAIL:
                        return element.FindResource("ActionSendEmailVMDT") as DataTemplate;

					case IPR_ExecutingActionType.RELE_SWITCH:
						return element.FindResource("ActionReleSwitchVMDT") as DataTemplate;

					case IPR_ExecutingActionType.COM_PORT_SEND:
						return element.FindResource("ActionComPortSendVMDT") as DataTemplate;

					case IPR_ExecutingActionType.EXPORT_IN_XML:
						return element.FindResource("ActionExportPlateListVMDT") as DataTemplate;

					case IPR_ExecutingActionType.SET_CAM_PICTURE:
						return element.FindResource("ActionGetCamPictureDT") as DataTemplate;
				}
			}
			return base.SelectTemplate(item, container);
		}

	}
}
