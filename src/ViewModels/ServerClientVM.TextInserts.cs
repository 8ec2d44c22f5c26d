/*
 * Builds the fixed lists of macro placeholders that editors offer for insertion. It also exposes
 * the server client's devices, actions, conditions and triggers, the drafts being added, and
 * several option view models. Each Init method fills a local list, adds some entries only when a
 * Capabilities flag is set, and freezes the result into a ReadOnlyCollection on the matching
 * property, so Capabilities must be set before those methods run. The shared SafeObservable
 * collections are read between Lock and Unlock, and the filtered views and ID lookups return
 * copies or single items taken from them. Property setters raise change notifications only when
 * the value actually changes, and some also notify properties that depend on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MoreLinq;
using NLog;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using PrideTo.IPRecord.Main.ViewModels.IPRWrappers;
using PrideTo.IPRecord.Main.ViewModels.Other;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;





namespace PrideTo.IPRecord.Main.ViewModels
{
    public partial class ServerClientVM : ServerClientBaseVM
    {

        /// <summary>
        /// Builds the macro list for COM port command text. Entries appear in the order they are
        /// added, and a conditional entry keeps its slot when present: with IsPlateRusMacro set,
        /// {PLATE_RUS} is third; otherwise {TIME} moves up to third. Insert texts here have no
        /// leading space, and several descriptions name raw enum values such as PD_IN or ALT_WHITE,
        /// where the content and export lists describe them in words.
        /// </summary>
        protected void InitTextInsertComPortCommandList()
        {
            var list = new List<TextInsertVM>();
            list.Add(new TextInsertVM("{ID}", "{ID} - Уникальный идентификатор номера"));
            list.Add(new TextInsertVM("{PLATE}", "{PLATE} - Распознанный номер (латиница, верхний регистр, например H877TA18)"));
            // Capabilities is read only while the list is built, so changing the flag later has no
            // effect on this list until the method runs again.
            if (Capabilities.IsPlateRusMacro)
                list.Add(new TextInsertVM("{PLATE_RUS}", "{PLATE_RUS} - Распознанный номер (кирилица, верхний регистр, например H877TA18)"));
            list.Add(new TextInsertVM("{TIME}", "{TIME} - Дата и время распознавания (формат 2016-04-26 14:45:16)"));
            list.Add(new TextInsertVM("{DIRECTION}", "{DIRECTION} - Направление движения (PD_IN - въезд, PD_OUT - выезд, PD_UNKNOWN - не определено)"));
            list.Add(new TextInsertVM("{AUTHENTIC}", "{AUTHENTIC} - Достоверность номера (true - номер достоверный, false - недостоверный)"));
            list.Add(new TextInsertVM("{TYPELIST}", "{TYPELIST} - Тип списка доступа (ALT_NONE - не в списке, ALT_WHITE - белый, ALT_VIP - VIP список, ALT_BLACK - черный)"));
            list.Add(new TextInsertVM("{CHANGETIME}", "{CHANGETIME} - Время последнего ручного редактирования номера (либо пустое значение (\") если номер не редактировался)"));
            list.Add(new TextInsertVM("{COMMENT}", "{COMMENT} - Комментарий по событию распознавания номера"));
            if (Capabilities.IsActionTypelistComment)
                list.Add(new TextInsertVM("{TYPELIST_COMMENT}", "{TYPELIST_COMMENT} - Комментарий для номера из списка доступа"));
            list.Add(new TextInsertVM("{CAMID}", "{CAMID} - Идентификатор камеры на которой был распознан номер"));
            list.Add(new TextInsertVM("{CAMNAME}", "{CAMNAME} - Имя камеры на которой был распознан номер"));
            list.Add(new TextInsertVM("{PERMISSION}", "{PERMISSION} - Проезд разрешен/запрещен (PP_UNKNOWN - не задано, PP_MANUAL_ALLOW - разрешено вручную, PP_MANUAL_DENY - запрещено вручную, PP_AUTO_ALLOW - разрешено автоматически, PP_AUTO_DENY - запрещено автоматически)"));
            list.Add(new TextInsertVM("{RECOGNIZEDCOUNT}", "{RECOGNIZEDCOUNT} - На скольких кадрах определился номер в основном распознавании"));
            list.Add(new TextInsertVM("{EXTRECOGNIZEDCOUNT}", "{EXTRECOGNIZEDCOUNT} - На скольких кадрах определился номер в дополнительном распознавании"));
            list.Add(new TextInsertVM("{DIFFINTRACK}", "{DIFFINTRACK} - Коэффициент разницы между номерами в треке (чем больше тем хуже)"));
            list.Add(new TextInsertVM("{PICTURE_FILE_PATH}", "{PICTURE_FILE_PATH} - Путь к снимку с номером (на сервере)"));
            list.Add(new TextInsertVM("{CUR_TIME}", "{CUR_TIME} - Текущее время на сервере (формат 2016-04-26 14:45:16)"));
            // Of the lists in this class, only this one offers [0D] and {PICTURE_BINARY}.
            list.Add(new TextInsertVM("[0D]", "[0D] - Перевод строки (бинарный формат)"));
            list.Add(new TextInsertVM("{PICTURE_BINARY}", "{PICTURE_BINARY} - Снимок с камеры"));
            // The wrapper stops callers from adding or removing entries, and the local list is not
            // stored anywhere else, so the result stays fixed until the method is called again.
            TextInsertComPortCommandList = new ReadOnlyCollection<TextInsertVM>(list);
        }

        /// <summary>
        /// Builds the macro list for content text. Every insert text starts with a space while its
        /// description names the bare macro, so choosing {ID} inserts " {ID}". The set matches the
        /// COM port list without [0D] and {PICTURE_BINARY}, with the same two entries gated by
        /// Capabilities.
        /// </summary>
        protected void InitTextInsertContentList()
        {
            var list = new List<TextInsertVM>();
            list.Add(new TextInsertVM(" {ID}", "{ID} - Уникальный идентификатор номера"));
            list.Add(new TextInsertVM(" {PLATE}", "{PLATE} - Распознанный номер (латиница, верхний регистр, например H877TA18)"));
            if (Capabilities.IsPlateRusMacro)
                list.Add(new TextInsertVM(" {PLATE_RUS}", "{PLATE_RUS} - Распознанный номер (кирилица, верхний регистр, например H877TA18)"));
            list.Add(new TextInsertVM(" {TIME}", "{TIME} - Дата и время распознавания (формат 2016-04-26 14:45:16)"));
            list.Add(new TextInsertVM(" {DIRECTION}", "{DIRECTION} - Направление движения (въезд, выезд, не определено)"));
            list.Add(new TextInsertVM(" {AUTHENTIC}", "{AUTHENTIC} - Достоверность номера (достоверный, недостоверный)"));
            list.Add(new TextInsertVM(" {TYPELIST}", "{TYPELIST} - Тип списка доступа (не в списке, белый, VIP, черный)"));
            list.Add(new TextInsertVM(" {CHANGETIME}", "{CHANGETIME} - Время последнего ручного редактирования номера (либо пустое значение (\") если номер не редактировался)"));
            list.Add(new TextInsertVM(" {COMMENT}", "{COMMENT} - Комментарий по событию распознавания номера"));
            if (Capabilities.IsActionTypelistComment)
                list.Add(new TextInsertVM(" {TYPELIST_COMMENT}", "{TYPELIST_COMMENT} - Комментарий для номера из списка доступа"));
            list.Add(new TextInsertVM(" {CAMID}", "{CAMID} - Идентификатор камеры на которой был распознан номер"));
            list.Add(new TextInsertVM(" {CAMNAME}", "{CAMNAME} - Имя камеры на которой был распознан номер"));
            list.Add(new TextInsertVM(" {PERMISSION}", "{PERMISSION} - Проезд разрешен/запрещен (не задано, разрешено вручную, запрещено вручную, разрешено автоматически, запрещено автоматически)"));
            list.Add(new TextInsertVM(" {RECOGNIZEDCOUNT}", "{RECOGNIZEDCOUNT} - На скольких кадрах определился номер в основном распознавании"));
            list.Add(new TextInsertVM(" {EXTRECOGNIZEDCOUNT}", "{EXTRECOGNIZEDCOUNT} - На скольких кадрах определился номер в дополнительном распознавании"));
            list.Add(new TextInsertVM(" {DIFFINTRACK}", "{DIFFINTRACK} - Коэффициент разницы между номерами в треке (чем больше тем хуже)"));
            list.Add(new TextInsertVM(" {PICTURE_FILE_PATH}", "{PICTURE_FILE_PATH} - Путь к снимку с номером (на сервере)"));
            list.Add(new TextInsertVM(" {CUR_TIME}", "{CUR_TIME} - Текущее время на сервере (формат 2016-04-26 14:45:16)"));
            TextInsertContentList = new ReadOnlyCollection<TextInsertVM>(list);
        }

        /// <summary>
        /// Builds the macros for duration attachments, where most fields come as _IN/_OUT pairs and
        /// {DURATION} is added. Only {TYPELIST_COMMENT} depends on Capabilities here, and this list
        /// has no {PLATE_RUS} entry even when IsPlateRusMacro is set.
        /// </summary>
        protected void InitTextInsertDurationAttachmentList()
        {
            var list = new List<TextInsertVM>();
            list.Add(new TextInsertVM(" {PLATE}", "{PLATE} - Распознанный номер (латиница, верхний регистр, например H877TA18)"));
            list.Add(new TextInsertVM(" {TIME_IN}", "{TIME_IN} - Дата и время распознавания (въезд) (формат 2016-04-26 14:45:16)"));
            list.Add(new TextInsertVM(" {TIME_OUT}", "{TIME_OUT} - Дата и время распознавания (выезд) (формат 2016-04-26 14:45:16)"));
            list.Add(new TextInsertVM(" {DURATION}", "{DURATION} - Длительность (формат 00.00:35:49)"));
            list.Add(new TextInsertVM(" {TYPELIST}", "{TYPELIST} - Тип списка доступа (не в списке, белый, VIP, черный)"));
            list.Add(new TextInsertVM(" {CHANGETIME_IN}", "{CHANGETIME_IN} - Время последнего ручного редактирования номера (въезд) (либо пустое значение (\") если номер не редактировался)"));
            list.Add(new TextInsertVM(" {CHANGETIME_OUT}", "{CHANGETIME_OUT} - Время последнего ручного редактирования номера (выезд) (либо пустое значение (\") если номер не редактировался)"));
            list.Add(new TextInsertVM(" {COMMENT_IN}", "{COMMENT_IN} - Комментарий по событию распознавания номера (въезд)"));
            list.Add(new TextInsertVM(" {COMMENT_OUT}", "{COMMENT_OUT} - Комментарий по событию распознавания номера (выезд)"));
            if (Capabilities.IsActionTypelistComment)
                list.Add(new TextInsertVM(" {TYPELIST_COMMENT}", "{TYPELIST_COMMENT} - Комментарий для номера из списка доступа"));
            list.Add(new TextInsertVM(" {CAMID_IN}", "{CAMID_IN} - Идентификатор камеры на которой был распознан номер (въезд)"));
            list.Add(new TextInsertVM(" {CAMID_OUT}", "{CAMID_OUT} - Идентификатор камеры на которой был распознан номер (выезд)"));
            list.Add(new TextInsertVM(" {CAMNAME_IN}", "{CAMNAME_IN} - Имя камеры на которой был распознан номер (въезд)"));
            list.Add(new TextInsertVM(" {CAMNAME_OUT}", "{CAMNAME_OUT} - Имя камеры на которой был распознан номер (выезд)"));
            TextInsertDurationAttachmentList = new ReadOnlyCollection<TextInsertVM>(list);
        }
        
        /// <summary>
        /// Builds a short list of four macros for gate-opened attachments, with no capability
        /// checks. As in the content and duration lists, every insert text has a leading space.
        /// </summary>
        protected void InitTextInsertGateOpenedAttachments()
        {
            var list = new List<TextInsertVM>();
            list.Add(new TextInsertVM(" {TIME}", "{TIME} - Дата и время события (формат 2016-04-26 14:45:16)"));
            list.Add(new TextInsertVM(" {TYPE}", "{TYPE} - Тип события (скриншот, открытие и т.д.)"));
            list.Add(new TextInsertVM(" {CAMID}", "{CAMID} - Идентификатор камеры на которой был распознан номер"));
            list.Add(new TextInsertVM(" {MESSSAGE}", "{MESSSAGE} - Сообщение"));
            TextInsertGateOpenedAttachments = new ReadOnlyCollection<TextInsertVM>(list);
        }

        /// <summary>
        /// Builds the macros for plate export with the same entries and capability checks as the
        /// content list. Like the COM port list, its insert texts have no leading space. Its {TIME}
        /// description states no format, unlike the other lists.
        /// </summary>
        protected void InitTextInsertExportPlateList()
        {
            var list = new List<TextInsertVM>();
            list.Add(new TextInsertVM("{ID}", "{ID} - Уникальный идентификатор номера"));
            list.Add(new TextInsertVM("{PLATE}", "{PLATE} - Распознанный номер (латиница, верхний регистр, например H877TA18)"));
            if (Capabilities.IsPlateRusMacro)
                list.Add(new TextInsertVM("{PLATE_RUS}", "{PLATE_RUS} - Распознанный номер (кирилица, верхний регистр, например H877TA18)"));
            list.Add(new TextInsertVM("{TIME}", "{TIME} - Дата и время распознавания"));
            list.Add(new TextInsertVM("{DIRECTION}", "{DIRECTION} - Направление движения (въезд, выезд, не определено)"));
            list.Add(new TextInsertVM("{AUTHENTIC}", "{AUTHENTIC} - Достоверность номера (достоверный, недостоверный)"));
            list.Add(new TextInsertVM("{TYPELIST}", "{TYPELIST} - Тип списка доступа (не в списке, белый, VIP, черный)"));
            list.Add(new TextInsertVM("{CHANGETIME}", "{CHANGETIME} - Время последнего ручного редактирования номера (либо пустое значение (\") если номер не редактировался)"));
            list.Add(new TextInsertVM("{COMMENT}", "{COMMENT} - Комментарий по событию распознавания номера"));
            if (Capabilities.IsActionTypelistComment)
                list.Add(new TextInsertVM("{TYPELIST_COMMENT}", "{TYPELIST_COMMENT} - Комментарий для номера из списка доступа"));
            list.Add(new TextInsertVM("{CAMID}", "{CAMID} - Идентификатор камеры на которой был распознан номер"));
            list.Add(new TextInsertVM("{CAMNAME}", "{CAMNAME} - Имя камеры на которой был распознан номер"));
            list.Add(new TextInsertVM("{PERMISSION}", "{PERMISSION} - Проезд разрешен/запрещен (не задано, разрешено вручную, запрещено вручную, разрешено автоматически, запрещено автоматически)"));
            list.Add(new TextInsertVM("{RECOGNIZEDCOUNT}", "{RECOGNIZEDCOUNT} - На скольких кадрах определился номер в основном распознавании"));
            list.Add(new TextInsertVM("{EXTRECOGNIZEDCOUNT}", "{EXTRECOGNIZEDCOUNT} - На скольких кадрах определился номер в дополнительном распознавании"));
            list.Add(new TextInsertVM("{DIFFINTRACK}", "{DIFFINTRACK} - Коэффициент разницы между номерами в треке (чем больше тем хуже)"));
            list.Add(new TextInsertVM("{PICTURE_FILE_PATH}", "{PICTURE_FILE_PATH} - Путь к снимку с номером (на сервере)"));
            list.Add(new TextInsertVM("{CUR_TIME}", "{CUR_TIME} - Текущее время на сервере (формат 2016-04-26 14:45:16)"));
            TextInsertExportPlateList = new ReadOnlyCollection<TextInsertVM>(list);
        }

        /// <summary>
        /// Draft device for the add-device form. As an auto-property, replacing it raises no change
        /// notification, unlike the two trigger drafts below.
        /// </summary>
        public ExecutingDeviceAddVM ExecutingDeviceToAdd { get; protected set; }

        /// <summary>
        /// Draft gate trigger being edited before it is added. TriggerGateList does not contain it,
        /// so the setter raises only its own notification.
        /// </summary>
        public TriggerGateVM TriggerGateToAdd
        {
            get
            {
                return _triggerGateToAdd;
            }
            protected set
            {
                if (value != _triggerGateToAdd)
                {
                    _triggerGateToAdd = value;
                    OnPropertyChanged(nameof(TriggerGateToAdd));
                }
            }
        }

        /// <summary>
        /// Draft general trigger being edited before it is added. TriggerGeneralList appends this
        /// draft, so the setter also notifies TriggerGeneralList, which makes bound views rebuild
        /// that list.
        /// </summary>
        public TriggerGeneralVM TriggerGeneralToAdd
        {
            get
            {
                return _triggerGeneralToAdd;
            }
            protected set
            {
                if (value != _triggerGeneralToAdd)
                {
                    _triggerGeneralToAdd = value;
                    OnPropertyChanged(nameof(TriggerGeneralToAdd));
                    OnPropertyChanged(nameof(TriggerGeneralList));
                }
            }
        }


        /// <summary>Список всех устройств IPRecord PrideTo.</summary>
        public SafeObservable<ExecutingDeviceBaseVM> ExecutingDeviceList { get; private set; }

        /// <summary>Список всех устройств IPRecord PrideTo - реле.</summary>
        public IEnumerable<ExecutingDeviceBaseVM> ExecutingDeviceReleList
        {
            // Yields the devices whose options carry a Rele object; the ?. check skips a device
            // whose OptionsVM is null. The iterator runs lazily, so every enumeration takes a new
            // copy of ExecutingDeviceList when it starts.
            get
            {
                // The loop walks this ToList copy, so changes to the live collection during an
                // enumeration already in progress do not affect the items it yields.
                var edList = ExecutingDeviceList.ToList();
                foreach (ExecutingDeviceBaseVM edvm in edList)
                {
                    if (edvm.OptionsVM?.Rele != null)
                        yield return edvm;
                }
            }
        }

        /// <summary>Список всех устройств IPRecord PrideTo - ComPort.</summary>
        public IEnumerable<ExecutingDeviceBaseVM> ExecutingComPortDeviceList
        {
            // Uses the same lazy copy pattern as ExecutingDeviceReleList but selects by runtime
            // type. ComPortDeviceVM and any class derived from it pass the is check.
            get
            {
                var edList = ExecutingDeviceList.ToList();
                foreach (ExecutingDeviceBaseVM edvm in edList)
                {
                    if (edvm is ComPortDeviceVM)
                        yield return edvm;
                }
            }
        }

        /// <summary>Список всех действий IPRecord PrideTo.</summary>
        public SafeObservable<ExecutingActionBaseVM> ExecutingActionList { get; private set; }

        /// <summary>Список всех условий IPRecord PrideTo.</summary>
        public SafeObservable<ExecutingConditionBaseVM> ExecutingConditionList { get; private set; }

        /// <summary>Список всех триггеров (как частных, так и общих) PrideTo.</summary>
        public SafeObservable<ExecutingTriggerVM> ExecutingTriggerList { get; private set; }

        /// <summary>Список только частных триггеров PrideTo.</summary>
        public List<TriggerGateVM> TriggerGateList
        {
            // Builds a new list of the gate triggers while the collection is locked and returns
            // it. Callers get a copy, so adding to or removing from it leaves ExecutingTriggerList
            // unchanged. OfType filters by runtime type and skips null entries. The finally block
            // releases the lock even if enumeration throws.
            get
            {
                ExecutingTriggerList.Lock();
                try
                {
                    return new List<TriggerGateVM>(ExecutingTriggerList.OfType<TriggerGateVM>());
                }
                finally
                {
                    ExecutingTriggerList.Unlock();
                }
            }
        }

        /// <summary>Список только общих триггеров PrideTo.</summary>
        public List<TriggerGeneralVM> TriggerGeneralList
        {
            // Returns the general triggers from ExecutingTriggerList followed by the
            // TriggerGeneralToAdd draft as the last element. For example, two stored general
            // triggers give a three-item list in which index 2 is the draft.
            get
            {
                List<TriggerGeneralVM> allList;
                ExecutingTriggerList.Lock();
                try
                {
                    allList = new List<TriggerGeneralVM>(ExecutingTriggerList.OfType<TriggerGeneralVM>());

                    // The draft is appended without any condition, so the count is always one more
                    // than the number of stored general triggers. Code that reads this list must
                    // allow for that extra last entry.
                    allList.Add(TriggerGeneralToAdd);

                }
                finally
                {
                    ExecutingTriggerList.Unlock();
                }
                return allList;
            }
        }

        public ActionSendEmailVM SendTestEmailAction { get; protected set; }
        /// <summary>
        /// Builds an e-mail action used for testing mail settings. It creates a Thrift
        /// IPR_ExecutingAction of type EAT_EMAIL, enabled, with a fixed name, subject and body and
        /// an empty recipient, then passes it to ExecutingActionFactory together with this view
        /// model. The as cast returns null if the factory produces anything other than an
        /// ActionSendEmailVM.
        /// </summary>
        protected ActionSendEmailVM CreateSendTestEmailAction()
        {
            IPR_ExecutingAction sendTestEmailExecutingAction = new IPR_ExecutingAction();
            // A new GUID string is generated on every call, so each test action created here has
            // its own ID.
            sendTestEmailExecutingAction.Id = Guid.NewGuid().ToString();
            sendTestEmailExecutingAction.Name = "Проверка настроек почты";
            sendTestEmailExecutingAction.Type = IPR_ExecutingActionType.EAT_EMAIL;
            sendTestEmailExecutingAction.IsEnabled = true;
            sendTestEmailExecutingAction.EmailSendStruct = new IPR_EAT_Email();
            sendTestEmailExecutingAction.EmailSendStruct.Recipient = "";
            sendTestEmailExecutingAction.EmailSendStruct.Subject = "Тестовое письмо";
            sendTestEmailExecutingAction.EmailSendStruct.Text = "Тест прошел удачно!";
            return ExecutingActionFactory.CreateAction(sendTestEmailExecutingAction, this, false) as ActionSendEmailVM;
        }

        /// <summary>
        /// The TriggerGateList getter builds a new copy on every read, so bound views only see
        /// changes to the collection when this notification is raised.
        /// RefreshTriggerGateToAddNewName is then called for the gate draft.
        /// </summary>
        public void RefreshTriggerGateList()
        {
            OnPropertyChanged(nameof(TriggerGateList));
            RefreshTriggerGateToAddNewName();
        }
        /// <summary>
        /// Same as RefreshTriggerGateList, but for the general list and the general draft, through
        /// RefreshTriggerGeneralToAddNewName.
        /// </summary>
        public void RefreshTriggerGeneralList()
        {
            OnPropertyChanged(nameof(TriggerGeneralList));
            RefreshTriggerGeneralToAddNewName();
        }

        /// <summary>
        /// Returns the first action whose ID equals id, or null when none matches. The == operator
        /// compares strings ordinally and case-sensitively, and if two actions share an ID, the one
        /// earlier in the collection wins. The condition, trigger and device lookups below use the
        /// same locked FirstOrDefault pattern.
        /// </summary>
        public ExecutingActionBaseVM GetExecutingActionByID(string id)
        {
            ExecutingActionList.Lock();
            try
            {
                return ExecutingActionList.FirstOrDefault(agvm => agvm.ID == id);
            }
            finally
            {
                ExecutingActionList.Unlock();
            }
        }

        public ExecutingConditionBaseVM GetExecutingConditionByID(string id)
        {
            ExecutingConditionList.Lock();
            try
            {
                return ExecutingConditionList.FirstOrDefault(vm => vm.ID == id);
            }
            finally
            {
                ExecutingConditionList.Unlock();
            }
        }

        public ExecutingTriggerVM GetExecutingTriggerByID(string id)
        {
            ExecutingTriggerList.Lock();
            try
            {
                return ExecutingTriggerList.FirstOrDefault(vm => vm.ID == id);
            }
            finally
            {
                ExecutingTriggerList.Unlock();
            }
        }

        public ExecutingDeviceBaseVM GetExecutingDeviceByID(string id)
        {
            ExecutingDeviceList.Lock();
            try
            {
                return ExecutingDeviceList.FirstOrDefault(edvm => edvm.ID == id);
            }
            finally
            {
                ExecutingDeviceList.Unlock();
            }
        }

        /// <summary>
        /// Returns the device at the given position while the collection is locked. A negative or
        /// out-of-range index gives null instead of throwing; for example, index 3 in a
        /// three-device list returns null.
        /// </summary>
        public ExecutingDeviceBaseVM GetExecutingDeviceByIndex(int index)
        {
            ExecutingDeviceList.Lock();
            try
            {
                return ExecutingDeviceList.ElementAtOrDefault(index);
            }
            finally
            {
                ExecutingDeviceList.Unlock();
            }
        }
        
        /// <summary>
        /// On a real change, the setter first stores the new value, then calls
        /// Main.SynchronizeGridTemplateListToDevices, which therefore already reads the new flag,
        /// and only then raises the notification. Setting the current value again does nothing.
        /// </summary>
        public bool IsSurveilanceEnable
        {
            get
            {
                return _isSurveilanceEnable;
            }
            set
            {
                if (value != _isSurveilanceEnable)
                {
                    _isSurveilanceEnable = value;
                    Main.SynchronizeGridTemplateListToDevices();
                    OnPropertyChanged(nameof(IsSurveilanceEnable));
                }
            }
        }

        /// <summary>
        /// This setter and the setters of the option view models below share one guard: the field
        /// changes and a notification is raised only when the new value differs by the != operator.
        /// The setters are protected, so only this class and classes derived from it can replace
        /// these values.
        /// </summary>
        public PlateReaderVM PlateReader
        {
            get
            {
                return _plateReader;
            }
            protected set
            {
                if (value != _plateReader)
                {
                    _plateReader = value;
                    OnPropertyChanged(nameof(PlateReader));
                }
            }
        }

        public IPR_PlateDetectorOptionsVM PlateDetectorOptionsVM
        {
            get
            {
                return _plateDetectorOptionsVM;
            }
            protected set
            {
                if (value != _plateDetectorOptionsVM)
                {
                    _plateDetectorOptionsVM = value;
                    OnPropertyChanged(nameof(PlateDetectorOptionsVM));
                }
            }
        }

        public IPR_StoringPeriodVM StoringPeriodVM
        {
            get
            {
                return _storingPeriodVM;
            }
            protected set
            {
                if (value != _storingPeriodVM)
                {
                    _storingPeriodVM = value;
                    OnPropertyChanged(nameof(StoringPeriodVM));
                }
            }
        }
        public IPR_HTTPApiServerOptionsVM HTTPApiServerOptionsVM
        {
            get
            {
                return _HTTPApiServerOptionsVM;
            }
            protected set
            {
                if (value != _HTTPApiServerOptionsVM)
                {
                    _HTTPApiServerOptionsVM = value;
                    OnPropertyChanged(nameof(HTTPApiServerOptionsVM));
                }
            }
        }
        public IPR_ApiCheckPlateOptionsVM ApiCheckPlateOptionsVM
        {
            get
            {
                return _apiCheckPlateOptionsVM;
            }
            protected set
            {
                if (value != _apiCheckPlateOptionsVM)
                {
                    _apiCheckPlateOptionsVM = value;
                    OnPropertyChanged(nameof(ApiCheckPlateOptionsVM));
                }
            }
        }
        /// <summary>
        /// Uses the same change guard with a protected setter, so bound views can read this flag
        /// but only this class and its derived classes can change it.
        /// </summary>
        public bool OBROMEX_IsShowWindowOnlyAccessDeny
        {
            get
            {
                return _OBROMEX_IsShowWindowOnlyAccessDeny;
            }
            protected set
            {
                if (value != _OBROMEX_IsShowWindowOnlyAccessDeny)
                {
                    _OBROMEX_IsShowWindowOnlyAccessDeny = value;
                    OnPropertyChanged(nameof(OBROMEX_IsShowWindowOnlyAccessDeny));
                }
            }
        }

        /// <summary>
        /// Unlike most properties here, this setter is public, so a two-way binding can change it
        /// directly. It only stores the flag and raises the notification on a real change.
        /// </summary>
        public bool IsShowAddDeviceButtonGeneral
        {
            get
            {
                return _isShowAddDeviceButtonGeneral;
            }
            set
            {
                if (value != _isShowAddDeviceButtonGeneral)
                {
                    _isShowAddDeviceButtonGeneral = value;
                    OnPropertyChanged(nameof(IsShowAddDeviceButtonGeneral));
                }
            }
        }
    }

}
