/*
 * Maps execution condition types to their view models, either by wrapping a record already
 * received or by building a new one with default settings. CreateConditionToAdd and
 * CreateTempPlateRecognizedCondition give every new record a fresh GUID, the matching description
 * constant as its name and IsEnabled true, and pass isServerCreated false. CreateCondition passes
 * the caller's flag through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    public static class ExecutingConditionFactory
    {
        public const string DescriptionNamePlateRecognized = "Распознавание номера";
        public const string DescriptionNameTimeout = "По расписанию";
        public const string DescriptionNameComPortRecieved = "Прием команды от COM порта";
        public const string DescriptionNameCallToED = "Звонок на ИУ";

        /// <summary>
        /// Builds the view model that matches an existing condition record. NOTHING and unknown
        /// types yield null, which callers must handle. A null server is not checked here but is
        /// rejected by the base constructor.
        /// </summary>
        public static ExecutingConditionBaseVM CreateCondition(IPR_ExecutingCondition execcond, ServerClientVM server, bool isServerCreated)
        {
            if (execcond == null)
                throw new ArgumentNullException("execcond");

            switch (execcond.Type)
            {
                case IPR_ExecutingConditionType.NOTHING:
                    return null;
                case IPR_ExecutingConditionType.PLATE_RECOGNIZED:
                    return new ConditionPlateRecognizedVM(execcond, server, isServerCreated);
                case IPR_ExecutingConditionType.TIMEOUT:
                    return new ConditionTimeoutVM(execcond, server, isServerCreated);
                case IPR_ExecutingConditionType.COM_PORT_RECEIVED:
                    return new ConditionComPortReceivedVM(execcond, server, isServerCreated);
                case IPR_ExecutingConditionType.CALL_TO_ED:
                    return new ConditionCallToEDVM(execcond, server, isServerCreated);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Wraps a caller-supplied plate structure in a new enabled condition, marked as not
        /// created by the server.
        /// </summary>
        public static ConditionPlateRecognizedVM CreateTempPlateRecognizedCondition(
            ServerClientVM server, IPR_ECT_PlateRecognizedStruct prstruct)
        {
            var ipr_execcond = new IPR_ExecutingCondition()
            {
                Id = Guid.NewGuid().ToString(),
                Type = IPR_ExecutingConditionType.PLATE_RECOGNIZED,
                Name = ExecutingConditionFactory.DescriptionNamePlateRecognized,
                IsEnabled = true,
                PlateRecognizedStruct = prstruct
            };

            return new ConditionPlateRecognizedVM(ipr_execcond, server, false);
        }

        /// <summary>
        /// Creates a new condition of the chosen type with default settings, ready to be sent by
        /// AddToServer. NOTHING and unknown types yield null.
        /// </summary>
        public static ExecutingConditionBaseVM CreateConditionToAdd(IPR_ExecutingConditionType type, ServerClientVM server)
        {
            switch (type)
            {
                case IPR_ExecutingConditionType.NOTHING:
                    return null;
                case IPR_ExecutingConditionType.PLATE_RECOGNIZED:
                    // CamId lists the IDs of every DeviceVM in DeviceList separated by commas, so
                    // devices "1" and "2" give "1,2", and no devices give an empty string. All
                    // directions are accepted and the access-type list starts empty.
                    var prstruct = new IPR_ECT_PlateRecognizedStruct()
                    {
                        CamId = string.Join(",", server.DeviceList.ToList().OfType<DeviceVM>().Select(dev => dev.ID)),
                        IsDirectionIn = true,
                        IsDirectionOut = true,
                        IsDirectionUnknown = true,
                        ListAccessType = new List<string>(),
                    };
                    return new ConditionPlateRecognizedVM(new IPR_ExecutingCondition()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Type = IPR_ExecutingConditionType.PLATE_RECOGNIZED,
                        Name = ExecutingConditionFactory.DescriptionNamePlateRecognized,
                        IsEnabled = true,
                        PlateRecognizedStruct = prstruct
                    }, server, false);
                case IPR_ExecutingConditionType.TIMEOUT:
                    // The defaults are the DAY_IN_WEEK interval, hour 20, minute 0, Sunday as the
                    // only weekday, and day of month 1.
                    var timestruct = new IPR_ECT_TimeoutStruct()
                    {
                        Interval = IPR_TimeInterval.DAY_IN_WEEK,
                        Hour_in_day = 20,
                        Min_in_day = 0,
                        Day_in_month = 1,
                        Weekdays = new List<IPR_WeekDay>()
                        {
                            IPR_WeekDay.SUNDAY
                        }
                    };
                    return new ConditionTimeoutVM(new IPR_ExecutingCondition()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Type = IPR_ExecutingConditionType.TIMEOUT,
                        Name = ExecutingConditionFactory.DescriptionNameTimeout,
                        IsEnabled = true,
                        TimeoutStruct = timestruct
                    }, server, false);
                case IPR_ExecutingConditionType.COM_PORT_RECEIVED:
                    // Uses the first executing COM port device, or a null DeviceID when that list
                    // is empty. The expected message starts as empty ASCI bytes.
                    var comportrecevstruct = new IPR_ECT_ComPortReceived()
                    {
                        DeviceID = server.ExecutingComPortDeviceList.FirstOrDefault()?.ID,
                        Message = new IPR_ComPortCommand()
                        {
                            Type = IPR_ComPortCommandType.ASCI,
                            Data = new byte[0]
                        }
                    };
                    return new ConditionComPortReceivedVM(new IPR_ExecutingCondition()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Type = IPR_ExecutingConditionType.COM_PORT_RECEIVED,
                        Name = ExecutingConditionFactory.DescriptionNameComPortRecieved,
                        IsEnabled = true,
                        ComPortRecievedStruct = comportrecevstruct
                    }, server, false);
                case IPR_ExecutingConditionType.CALL_TO_ED:
                    // The call structure starts with its default field values.
                    var calltoedstruct = new IPR_ECT_CallToEDStruct();
                    return new ConditionCallToEDVM(new IPR_ExecutingCondition()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Type = IPR_ExecutingConditionType.CALL_TO_ED,
                        Name = ExecutingConditionFactory.DescriptionNameCallToED,
                        IsEnabled = true,
                        CallToEDStruct = calltoedstruct
                    }, server, false);
                default:
                    return null;
            }
        }
    }
}
