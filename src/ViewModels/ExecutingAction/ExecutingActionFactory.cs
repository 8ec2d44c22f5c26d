/*
 * Maps IPR_ExecutingActionType values to action view models. CreateAction wraps an existing action
 * received with its server flag. CreateActionToAdd builds a new action with a fresh Guid id,
 * enabled state, a default Name from the description constants and type-specific defaults, and
 * marks it as not server-created. Both return null when no view model applies.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
	public static class ExecutingActionFactory
	{
		public const string DescriptionNameActionGate           = "Открыть шлагбаум";
        public const string DescriptionNameActionScriptRun      = "Запуск приложения";
        public const string DescriptionNameActionSendEmail      = "Отправить e-mail";
        public const string DescriptionNameActionReleSwitch     = "Переключение реле";
        public const string DescriptionNameActionComPortSend    = "Отправка данных в COM порт";
        public const string DescriptionNameActionExportPlateList = "Экспорт в xml";
        public const string DescriptionNameActionGetCamPicture = "Создать снимок с камеры";

		/// <summary>
		/// NONE and any type without a case return null. Callers must handle a null view model.
		/// </summary>
		public static ExecutingActionBaseVM CreateAction(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
		{
			if (execaction == null)
				throw new ArgumentNullException("execaction");

			switch (execaction.Type)
			{
                case IPR_ExecutingActionType.NONE:
                    return null;

                case IPR_ExecutingActionType.GATE:
                    return new ActionGateVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.SCRIPT_RUN:
                    return new ActionScriptRunVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.SEND_EMAIL:
                    return new ActionSendEmailVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.RELE_SWITCH:
                    return new ActionReleSwitchVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.COM_PORT_SEND:
                    return new ActionComPortSendVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.EXPORT_IN_XML:
                    return new ActionExportPlateListVM(execaction, server, isServerCreated);

                case IPR_ExecutingActionType.SET_CAM_PICTURE:
                    return new ActionGetCamPicture(execaction, server, isServerCreated);

                default:
					return null;
			}

		}

		/// <summary>
		/// GATE has no case here, so like NONE and unlisted types it falls through to return null.
		/// </summary>
		public static ExecutingActionBaseVM CreateActionToAdd(IPR_ExecutingActionType type, ServerClientVM server)
		{
			switch (type)
			{
				case IPR_ExecutingActionType.NONE:
					return null;

				case IPR_ExecutingActionType.SCRIPT_RUN:
                {
						var scriptAction = new IPR_EAT_ScriptRunStruct()
						{
							Path = "",
							Arguments = "{PLATE} \"{TIME}\" {DIRECTION}"
						};

						return new ActionScriptRunVM(new IPR_ExecutingAction()
						{
							Id = Guid.NewGuid().ToString(),
							Type = type,
							Name = DescriptionNameActionScriptRun,
							IsEnabled = true,
							ScriptRunStruct = scriptAction
						}, server, false);
					}

				case IPR_ExecutingActionType.SEND_EMAIL:
					{
						var mailAction = new IPR_EAT_Email()
						{
							Recipient   = "",
							Subject     = "",
							Text        = "",
							Attachments = new List<IPR_EmailAttachment>()
						};

						return new ActionSendEmailVM(new IPR_ExecutingAction()
						{
							Id            = Guid.NewGuid().ToString(),
							Type          = type,
							Name          = DescriptionNameActionSendEmail,
							IsEnabled     = true,
							EmailSendStruct = mailAction
						}, server, false);
					}

				case IPR_ExecutingActionType.RELE_SWITCH:
					{
						
						var Reles = new IPR_EAT_ReleSwitchStruct()
						{
							DeviceId  = server.ExecutingDeviceReleList.ElementAtOrDefault(0)?.ID,
							StateList = new List<IPR_Rele>()
						};

						return new ActionReleSwitchVM(new IPR_ExecutingAction()
						{
							Id              = Guid.NewGuid().ToString(),
							Type            = type,
							Name            = DescriptionNameActionReleSwitch,
							IsEnabled       = true,
							ReleSwitchStruct = Reles
						}, server, false);

					}

				case IPR_ExecutingActionType.COM_PORT_SEND:
				{

						var DeviceCommands = new IPR_EAT_ComPortSendStruct()
						{
							DeviceID = server.ExecutingComPortDeviceList.ElementAtOrDefault(0)?.ID,
							DataList = new List<IPR_ComPortCommand>()
						};

						return new ActionComPortSendVM(new IPR_ExecutingAction()
						{
							Id = Guid.NewGuid().ToString(),
							Type = type,
							Name = DescriptionNameActionComPortSend,
							IsEnabled = true,
							ComPortSendStruct = DeviceCommands
						}, server, false);
					}

				case IPR_ExecutingActionType.EXPORT_IN_XML:
					{

						var action = new IPR_EAT_ExportPlateList()
						{
							Path = "",
							Format = "<rec plate=\"{PLATE}\" time=\"{TIME}\" dir=\"{DIRECTION}\" />",
							FilterParam = new IPR_GetPlateListParam()
							{
								Camid = string.Join(",",server.DeviceList.ToList().OfType<DeviceVM>().Select((dev) => dev.ID)),
								Period = new TimeSpan(1,0,0,0).Ticks,
								Limit = 100
							},
							PrintOptions = new IPR_PlateNumberPrintOptions()
							{
								IsCyrilic = true,
								TimeFormat = "dd.MM.yyyy HH:mm:ss"
							}
						};

						return new ActionExportPlateListVM(new IPR_ExecutingAction()
						{
							Id = Guid.NewGuid().ToString(),
							Type = type,
							Name = DescriptionNameActionExportPlateList,
							IsEnabled = true,
							ExportPlateList = action
						}, server, false);
					}

				case IPR_ExecutingActionType.SET_CAM_PICTURE:
					{

						var action = new IPR_EAT_GetCamPicture()
						{
							Camid = string.Join(",", server.DeviceList.ToList().OfType<DeviceVM>().Select((dev) => dev.ID)),
						};

						return new ActionGetCamPicture(new IPR_ExecutingAction()
						{
							Id            = Guid.NewGuid().ToString(),
							Type          = type,
							Name          = DescriptionNameActionGetCamPicture,
							IsEnabled     = true,
							GetCamPicture = action
						}, server, false);
					}
			}

			return null;
		}
	}
}
