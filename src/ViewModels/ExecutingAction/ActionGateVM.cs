using System;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    /// <summary>
    /// Класс ViewModel для работы с объектом действия открытия шлагбаума IPR_ExecutingAction
    /// </summary>
    public class ActionGateVM : ExecutingActionBaseVM
    {
        #region Поля
        /// <summary>
        /// Идентификатор устройства который было изменено
        /// </summary>
        protected bool _isDeviceIDEdited;
        /// <summary>
        /// Устройство было найдено для идентификатора устройства
        /// </summary>
        private WeakReference _device = new WeakReference(null);
        /// <summary>
        /// Новое идентификатор устройства
        /// </summary>
        protected string _newDeviceID;
        /// <summary>
        /// Новое устройство для найденного идентификатора устройства
        /// </summary>
        private WeakReference _newDevice = new WeakReference(null);
        /// <summary>
        /// Реле открытия которое было отредактировано
        /// </summary>
        protected bool _isOpenReleEdited;
        /// <summary>
        /// Новое реле открытия
        /// </summary>
        protected int _newOpenRele;
        /// <summary>
        /// Длительность открытия в милисекундах которое было изменено
        /// </summary>
        protected bool _isMsOpenDurationEdited;
        /// <summary>
        /// Новое Длительность открытия в милисекундах
        /// </summary>
        protected int _newMsOpenDuration;
        /// <summary>
        /// Условие открытия было изменено
        /// </summary>
        protected bool _isInputOpenEdited;
        /// <summary>
        /// Новое условие открытия
        /// </summary>
        protected int _newInputOpen = 1;
        /// <summary>
        /// Запись лога при открытии (да/нет) было изменено
        /// </summary>
        protected bool _isIsTraceInputOpenEdited;
        /// <summary>
        /// Новая Запись лога при открытии (да/нет)
        /// </summary>
        protected bool _newIsTraceInputOpen;
        #endregion


        #region Конструктор
        /// <summary>
        /// Конструктор ActionGateVM
        /// </summary>
        /// <param name="server">Объект сервер</param>
        public ActionGateVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            // This check runs after the base constructor has already called Load.
            if (execaction.GateOpenStruct == null) throw new ArgumentNullException("execaction.GateOpenStruct");

            DescriptionName = "Открыть шлагбаум";
        }
        #endregion


        #region Публичные свойства
        /// <summary>
        /// Слабая ссылка на устройство <see cref="DeviceID"/>
        /// </summary>
        public WeakReference Device
        {
            // Consumers must check the reference's Target, which is null if no device was found or
            // it was collected.
            get { return _device; }
            set
            {
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// Слабая ссылка на устройство <see cref="NewDeviceID"/>
        /// </summary>
        public WeakReference NewDevice
        {
            get { return _newDevice; }
            set
            {
                _newDevice = value;
                OnPropertyChanged(nameof(NewDevice));
            }
        }

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        public string DeviceID
        {
            get { return _ipr_execaction.GateOpenStruct.DeviceId; }
            protected set
            {
                // The device lookup runs before the equality check, so Device is refreshed even
                // when the ID is unchanged, as happens during Load.
                Device = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_ipr_execaction.GateOpenStruct.DeviceId == value) return;
                _ipr_execaction.GateOpenStruct.DeviceId = value;
                // This flag compares strings, so a null pending ID and an empty accepted ID count
                // as an edit.
                _isDeviceIDEdited = (DeviceID != NewDeviceID);
                OnPropertyChanged(nameof(DeviceID));
                // IsNotEqualGateOpenStruct has no setter, so its notification is raised by hand
                // from every gate field setter.
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новый идентификатор устройства
        /// </summary>
        public string NewDeviceID
        {
            get { return _newDeviceID; }
            set
            {
                // NewDevice is resolved before the equality check for the same reason as in
                // DeviceID.
                NewDevice = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_newDeviceID == value) return;
                _newDeviceID = value;
                _isDeviceIDEdited = (DeviceID != NewDeviceID);
                OnPropertyChanged(nameof(NewDeviceID));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Реле открытия
        /// </summary>
        public int OpenRele
        {
            get { return _ipr_execaction.GateOpenStruct.OpenRele; }
            protected set
            {
                if (_ipr_execaction.GateOpenStruct.OpenRele == value) return;
                _ipr_execaction.GateOpenStruct.OpenRele = value;
                // The edit flag is true while the accepted and pending relay numbers differ.
                _isOpenReleEdited = (OpenRele != NewOpenRele);
                OnPropertyChanged(nameof(OpenRele));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новое реле открытия
        /// </summary>
        public int NewOpenRele
        {
            get { return _newOpenRele; }
            set
            {
                if (_newOpenRele == value) return;
                _newOpenRele = value;
                _isOpenReleEdited = (OpenRele != NewOpenRele);
                OnPropertyChanged(nameof(NewOpenRele));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Длительность открытия в милисекундах
        /// </summary>
        public int MsOpenDuration
        {
            get { return _ipr_execaction.GateOpenStruct.MsOpenDuration; }
            protected set
            {
                if (_ipr_execaction.GateOpenStruct.MsOpenDuration == value) return;
                _ipr_execaction.GateOpenStruct.MsOpenDuration = value;
                _isMsOpenDurationEdited = (MsOpenDuration != NewMsOpenDuration);
                OnPropertyChanged(nameof(MsOpenDuration));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новая Длительность открытия в милисекундах
        /// </summary>
        public int NewMsOpenDuration
        {
            get { return _newMsOpenDuration; }
            set
            {
                if (_newMsOpenDuration == value) return;
                _newMsOpenDuration = value;
                _isMsOpenDurationEdited = (MsOpenDuration != NewMsOpenDuration);
                OnPropertyChanged(nameof(NewMsOpenDuration));
                // NewSecOpenDuration is derived from this value, so its binding is notified here
                // too.
                OnPropertyChanged(nameof(NewSecOpenDuration));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новая длительность открытия в секундах для привязки
        /// </summary>
        public int NewSecOpenDuration
        {
            // Integer division truncates. For example, 2500 ms reads as 2 s, and setting 3 s
            // stores 3000 ms.
            get { return NewMsOpenDuration / 1000; }
            // Setting seconds goes through NewMsOpenDuration, so flags and notifications follow
            // from there.
            set { NewMsOpenDuration = value * 1000; }
        }

        /// <summary>
        /// Условие открытия
        /// </summary>
        public int InputOpen
        {
            get { return _ipr_execaction.GateOpenStruct.InputOpen; }
            protected set
            {
                if (_ipr_execaction.GateOpenStruct.InputOpen == value) return;
                _ipr_execaction.GateOpenStruct.InputOpen = value;
                _isInputOpenEdited = (InputOpen != NewInputOpen);
                OnPropertyChanged(nameof(InputOpen));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новое условие открытия, отрицательные значения не принимаются
        /// </summary>
        public int NewInputOpen
        {
            get { return _newInputOpen; }
            set
            {
                // Negative values are silently ignored: the old value stays and no notification is
                // raised.
                if (value < 0) return;
                if (_newInputOpen == value) return;
                _newInputOpen = value;
                _isInputOpenEdited = (InputOpen != NewInputOpen);
                OnPropertyChanged(nameof(NewInputOpen));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Запись лога при открытии (да/нет)
        /// </summary>
        public bool IsTraceInputOpen
        {
            get { return _ipr_execaction.GateOpenStruct.IsTraceInputOpen; }
            protected set
            {
                if (_ipr_execaction.GateOpenStruct.IsTraceInputOpen == value) return;
                _ipr_execaction.GateOpenStruct.IsTraceInputOpen = value;
                _isIsTraceInputOpenEdited = (IsTraceInputOpen != NewIsTraceInputOpen);
                OnPropertyChanged(nameof(IsTraceInputOpen));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }
        /// <summary>
        /// Новая Запись лога при открытии (да/нет)
        /// </summary>
        public bool NewIsTraceInputOpen
        {
            get { return _newIsTraceInputOpen; }
            set
            {
                if (_newIsTraceInputOpen == value) return;
                _newIsTraceInputOpen = value;
                _isIsTraceInputOpenEdited = (IsTraceInputOpen != NewIsTraceInputOpen);
                OnPropertyChanged(nameof(NewIsTraceInputOpen));
                OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Одинаковы ли значения стеклянных полей и не стеклянных
        /// </summary>
        /// <returns>true - да, false - нет</returns>
        public override bool IsNotEqual { get { return (base.IsNotEqual || IsNotEqualGateOpenStruct); } }
        /// <summary>
        /// Изменены ли параметры открытия шлагбаума
        /// </summary>
        public bool IsNotEqualGateOpenStruct =>
            (_isDeviceIDEdited || _isMsOpenDurationEdited || _isOpenReleEdited ||
            _isInputOpenEdited || _isIsTraceInputOpenEdited);

        #endregion


        #region Публичные методы
        /// <summary>
        /// Заполняет объект класса ActionGateVM из объекта IPR_ExecutingAction
        /// </summary>
        /// <param name="execaction">Объект IPR_ExecutingAction</param>
        public override void Load(IPR_ExecutingAction execaction)
        {
            // The base fields are loaded first, and the gate struct is read only if it is marked
            // as set.
            base.Load(execaction);

            if (execaction.__isset.gateOpenStruct == true)
                LoadGateOpenStruct(execaction.GateOpenStruct);
        }
        /// <summary>
        /// Метод заполняет свойства класса ActionGateVM полями объекта IPR_EAT_GateOpenStruct
        /// </summary>
        /// <param name="gateopenstruct">Объект IPR_EAT_GateOpenStruct</param>
        public void LoadGateOpenStruct(IPR_EAT_GateOpenStruct gateopenstruct)
        {
            // Each gate field is loaded only if it is marked as set. The chained assignment sets
            // the pending value first, so the edit flag ends false.
            if (gateopenstruct.__isset.deviceId == true)
                DeviceID = NewDeviceID = gateopenstruct.DeviceId;
            if (gateopenstruct.__isset.openRele == true)
                OpenRele = NewOpenRele = gateopenstruct.OpenRele;
            if (gateopenstruct.__isset.msOpenDuration == true)
                MsOpenDuration = NewMsOpenDuration = gateopenstruct.MsOpenDuration;
            if (gateopenstruct.__isset.inputOpen == true)
                InputOpen = NewInputOpen = gateopenstruct.InputOpen;
            if (gateopenstruct.__isset.isTraceInputOpen == true)
                IsTraceInputOpen = NewIsTraceInputOpen = gateopenstruct.IsTraceInputOpen;
        }


        /// <summary>
        /// Собирает объект IPR_ExecutingAction для отправки на сервер
        /// </summary>
        /// <param name="onlyChanges">В результирующий список включать только изменения (true) или нет</param>
        /// <returns>Объект IPR_ExecutingAction</returns>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            IPR_ExecutingAction gate = base.ToIPR(onlyChanges);

            // A gate struct is always attached, even when onlyChanges leaves it empty because no
            // gate field changed.
            gate.GateOpenStruct = new IPR_EAT_GateOpenStruct();
            // The same rule as the base applies: the pending value is sent when onlyChanges is
            // false or when it differs from the accepted value.
            if (onlyChanges == false || DeviceID != NewDeviceID)
                gate.GateOpenStruct.DeviceId = NewDeviceID;
            if (onlyChanges == false || OpenRele != NewOpenRele)
                gate.GateOpenStruct.OpenRele = NewOpenRele;
            if (onlyChanges == false || MsOpenDuration != NewMsOpenDuration)
                gate.GateOpenStruct.MsOpenDuration = NewMsOpenDuration;
            if (onlyChanges == false || InputOpen != NewInputOpen)
                gate.GateOpenStruct.InputOpen = NewInputOpen;
            if (onlyChanges == false || IsTraceInputOpen != NewIsTraceInputOpen)
                gate.GateOpenStruct.IsTraceInputOpen = NewIsTraceInputOpen;

            return gate;
        }
        #endregion


        #region Команды для VM
        /// <summary>
        /// Метод возвращает значения до редактирования
        /// </summary>
        public override void CancelToCurrent()
        {
            // The base reset runs first (name, enabled, removal mark), then the gate pending
            // values are reset to the accepted ones.
            CancelToCurrentBase();
            NewDeviceID = DeviceID;
            NewMsOpenDuration = MsOpenDuration;
            NewOpenRele = OpenRele;
            NewInputOpen = InputOpen;
            NewIsTraceInputOpen = IsTraceInputOpen;
            // Both notifications are raised explicitly because no setter fires when nothing was
            // edited.
            OnPropertyChanged(nameof(IsNotEqualGateOpenStruct));
            IsNotEqualRefresh();
        }
        #endregion
    }
}
