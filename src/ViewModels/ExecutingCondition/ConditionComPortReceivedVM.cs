/*
 * Presents a condition that waits for a command from a COM port, pairing a device ID with a
 * command view model. The loaded device ID lives in the base's _ipr_execcondition structure as
 * DeviceID, and NewDeviceID holds the edited value. Each ID setter looks up the matching executing
 * device through Server and keeps it as a weak reference. The nested Message view model reports
 * its own edits through IsNotEqualChanged, which this class forwards into IsNotEqualRefresh.
 * IsNotEqual, ToIPR and CancelToCurrent rely on the DeviceID/NewDeviceID pair and
 * Message.IsNotEqual to tell edited data from loaded data.
 */
using System;
using System.Windows.Controls;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    /// <summary>
    /// Описывает представление условия выполнения - Команда получена от порта
    /// </summary>
    public class ConditionComPortReceivedVM : ExecutingConditionBaseVM, ILoadToIPRInterface<IPR_ExecutingCondition>
    {
        #region Свойства

        /// <summary>
        /// Cached result of DeviceID != NewDeviceID. Both ID setters recompute it, and
        /// IsNotEqualComPortRecievedStruct reads it.
        /// </summary>
        protected bool _isDeviceIDEdited;
        protected string _newDeviceID;
        /// <summary>
        /// These start as weak references to null until an ID is assigned.
        /// </summary>
        WeakReference _device = new WeakReference( null);
        WeakReference _newDevice = new WeakReference( null);
        /// <summary>
        /// Starts from an empty command so Message is not null before loading; the constructor
        /// subscribes to its change event.
        /// </summary>
        protected IPR_ComPortCommandVM _message = new IPR_ComPortCommandVM(new IPR_ComPortCommand()) ;


        #endregion
        /// <summary>
        /// Создает новый экземпляр представления условия выполнения
        /// </summary>
        /// <param name="execcondition">Условие выполнения для отображения</param>
        public ConditionComPortReceivedVM(IPR_ExecutingCondition execcondition, ServerClientVM server, bool isServerCreated)
            : base(execcondition, server, isServerCreated)
        {
            if (execcondition.ComPortRecievedStruct == null) throw new ArgumentNullException("execcondition.ComPortRecievedStruct");
                       
            DescriptionName = "Прием команды от COM порта";


            _message.IsNotEqualChanged+=OnIsNotEqualChange;
        }



        #region Свойства для отображения

        /// <summary>
        /// Признак ошибки проверки данных
        /// </summary>
        public override bool IsError
        {
            get
            {
                // Validation errors come only from the message's data string.
                return Message.IsDataStringErrorMessage;
            }
        }


        public WeakReference Device
        {
            get { return _device; }
            set
            {
                _device = value;
                OnPropertyChanged("Device");
            }
        }
        public WeakReference NewDevice
        {
            get { return _newDevice; }
            set
            {
                _newDevice = value;
                OnPropertyChanged("NewDevice");
            }
        }

        /// <summary>
        /// Устанавливает и получает идентификатор устройства, на котором должно происходить ожидание получения значения
        /// </summary>
        public string DeviceID
        {
            get { return _ipr_execcondition.ComPortRecievedStruct.DeviceID; }
            protected set
            {
                // The device lookup runs before the equality check, so it is refreshed even when
                // the ID is unchanged. Server must be set before any ID is assigned.
                Device = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_ipr_execcondition.ComPortRecievedStruct.DeviceID == value) return;
                _ipr_execcondition.ComPortRecievedStruct.DeviceID = value;
                // Both ID setters recompute the flag, so it stays in step whichever side changes.
                this._isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged("DeviceID");
                // IsNotEqualComPortRecievedStruct is computed, so its change is raised by hand
                // alongside the ID.
                OnPropertyChanged("IsNotEqualComPortRecievedStruct");
                IsNotEqualRefresh();
            }
        }
        public string NewDeviceID
        {
            get { return _newDeviceID; }
            set
            {
                NewDevice = new WeakReference(Server.GetExecutingDeviceByID(value));
                if (_newDeviceID == value) return;
                _newDeviceID = value;
                this._isDeviceIDEdited = DeviceID != NewDeviceID;
                OnPropertyChanged("NewDeviceID");OnPropertyChanged("IsNotEqualComPortRecievedStruct"); 
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Обработчик изменения признака отличия сообщения
        /// </summary>
        protected void OnIsNotEqualChange(object sender,EventArgs e)
        {
            IsNotEqualRefresh();
        }

        /// <summary>
        /// Устанавливает и получает сообщения от COM-порта
        /// </summary>
        public IPR_ComPortCommandVM Message
        {
            get { return _message; }
            protected set
            {
                if (_message == value) return;
                
                // Unsubscribing the old message keeps its later edits from refreshing this
                // condition.
                if (_message != null)
                    _message.IsNotEqualChanged -= OnIsNotEqualChange;
                
                _message = value;

                if (_message != null)
                    _message.IsNotEqualChanged += OnIsNotEqualChange;

                OnPropertyChanged("Message");
                OnPropertyChanged("IsNotEqualComPortRecievedStruct"); 
                IsNotEqualRefresh();
            }

        }

        #endregion
        /// <summary>
        /// Загружает с интерфейсной структуры данные о условии выполнения
        /// </summary>
        /// <param name="execcond"></param>
        public override void Load(IPR_ExecutingCondition execcond)
        {
            base.Load(execcond);
            if (execcond.__isset.comPortRecievedStruct == true )
                LoadComPortRecievedStruct(execcond.ComPortRecievedStruct);
        }

        /// <summary>
        /// Загружает с интерфейсной структуры данные об условии ожидания команды с COM-порта
        /// </summary>
        /// <param name="comPortRecievedStruct"></param>
        public void LoadComPortRecievedStruct(IPR_ECT_ComPortReceived comPortRecievedStruct)
        {
            // The chained assignment runs the NewDeviceID setter first, then the DeviceID setter
            // with the same value. For example, with old ID "1" and loaded "2", NewDeviceID sets
            // the flag true, then DeviceID changes and recomputes it as false, so a load leaves
            // the ID unedited.
            if (comPortRecievedStruct.__isset.deviceID == true) DeviceID = NewDeviceID = comPortRecievedStruct.DeviceID;
            // The message is loaded into the existing view model, so its event subscription stays
            // in place.
            if (comPortRecievedStruct.__isset.message == true) Message.Load(comPortRecievedStruct.Message);
        }

        public override IPR_ExecutingCondition ToIPR(bool onlyChanges)
        {
           var execCond = base.ToIPR(onlyChanges);
           // A new nested structure is built on each call. With onlyChanges true, fields that
           // match the loaded values are left unassigned.
           execCond.ComPortRecievedStruct = new IPR_ECT_ComPortReceived();
           if (!onlyChanges || DeviceID != NewDeviceID) execCond.ComPortRecievedStruct.DeviceID = NewDeviceID;
           if (!onlyChanges || Message.IsNotEqual == true)execCond.ComPortRecievedStruct.Message = Message.ToIPR(onlyChanges);
           return execCond;
        }

        public override void CancelToCurrent()
        {
            // Copying DeviceID back clears the edited flag through the NewDeviceID setter.
            NewDeviceID = DeviceID;
            Message.CancelToCurrent();
            OnPropertyChanged("IsNotEqualComPortRecievedStruct");
            base.CancelToCurrent();
        }

        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualComPortRecievedStruct;
            }
        }

        public bool IsNotEqualComPortRecievedStruct
        {
            get
            {
                return _isDeviceIDEdited || Message.IsNotEqual;
            }
        }
    }
}
