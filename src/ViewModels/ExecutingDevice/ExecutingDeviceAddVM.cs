/*
 * Builds a new executing device in an add form and sends it to the server. The constructor fills
 * one IPR_ExecutingDeviceBase draft with both a network part and a COM port part. It wraps each
 * part's Param in a parameter view model with initial entries, so switching Type keeps both sets
 * of entries. Edits in either parameter view model raise IsNotEqualChanged, which re-raises
 * IsReadyToConnect so the form can update. The add command starts a worker thread. That thread
 * checks the DEVICE_ADD privilege, and then GetIPRToAdd builds the request holding only the part
 * that matches Type.
 */
using System;
using System.Windows.Input;

using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Controls;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Params;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice
{
    /// <summary>
    /// Holds the draft device the user is editing. Nothing reaches the server until
    /// AddExecutingDeviceOnServer runs.
    /// </summary>
    public class ExecutingDeviceAddVM : ViewModelBaseNoDisposable
    {
        ServerClientVM _server;
        /// <summary>
        /// The draft read and written by Type, NetworkModel and ComPortModel. It keeps both the
        /// Network and Comport parts set; only the copy built in GetIPRToAdd drops one of them.
        /// </summary>
        protected IPR_ExecutingDeviceBase _ipr_addexecdevice;

        private DelegateCommand _asyncAddExecutingDeviceOnServerCommand;

        public ExecutingDeviceAddVM(ServerClientVM server)
            :base()
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;

            _ipr_addexecdevice = new IPR_ExecutingDeviceBase();
            _ipr_addexecdevice.Id = "";
            _ipr_addexecdevice.Type = IPR_ExecutingDeviceType.Network;
            _ipr_addexecdevice.IsEnabled = true;

            // Both parts are created before the parameter view models, because each view model is
            // built around that part's Param object.
            _ipr_addexecdevice.Comport = GetCOMPort();
            ComPortParamVM = new IPR_ComPortDeviceParamVM(_ipr_addexecdevice.Comport.Param);
            // Initial COM port entries: 115200 baud, 8 data bits, no parity and one stop bit.
            ComPortParamVM.NewBaudRate = IPR_ComPortBaudRate.Baud_115200;
            ComPortParamVM.NewDataBits = IPR_ComPortDataBits.Data_8;
            ComPortParamVM.NewParity = IPR_ComPortParity.None;
            ComPortParamVM.NewStopBits = IPR_ComPortStopBits.One;
            // Both parameter view models share this handler, so an edit in either one re-evaluates
            // IsReadyToConnect.
            ComPortParamVM.IsNotEqualChanged += new EventHandler(OnIsNotEqualParamChange);

            _ipr_addexecdevice.Network = GetNetwork();
            NetworkParamVM = new IPR_NetworkDeviceParamVM(_ipr_addexecdevice.Network.Param);
            // Because NewIPAddress starts non-blank and Type starts as Network, IsReadyToConnect
            // is true as soon as the form opens.
            NetworkParamVM.NewIPAddress = "192.168.0.101";
            NetworkParamVM.NewPort = 2424;
            NetworkParamVM.NewLogin = "admin";
            NetworkParamVM.NewPassword = "Laurent";
            NetworkParamVM.IsNotEqualChanged += new EventHandler(OnIsNotEqualParamChange);
        }


        public ServerClientVM Server { get { return _server; } }

        /// <summary>
        /// Reads and writes the model of the draft's network part, even while Type is Comport. The
        /// setter raises only NetworkModel, not Model.
        /// </summary>
        public IPR_EDNetworkModel NetworkModel
        {
            get { return _ipr_addexecdevice.Network.Model; }
            set
            {
                if (_ipr_addexecdevice.Network.Model == value)
                    return;

                _ipr_addexecdevice.Network.Model = value;
                OnPropertyChanged("NetworkModel");     
            }
        }
        public IPR_EDCOMPortModel ComPortModel
        {
            get { return _ipr_addexecdevice.Comport.Model; }
            set
            {
                if (_ipr_addexecdevice.Comport.Model == value)
                    return;

                _ipr_addexecdevice.Comport.Model = value;
                OnPropertyChanged("ComPortModel");
            }
        }
        /// <summary>
        /// Changing the type also changes IsNetwork, IsComPort, IsReadyToConnect and Model, so all four are raised
        /// with it.
        /// </summary>
        public IPR_ExecutingDeviceType Type
        {
            get { return _ipr_addexecdevice.Type; }
            set
            {
                if (_ipr_addexecdevice.Type == value)
                    return;

                _ipr_addexecdevice.Type = value;
                OnPropertyChanged("Type");
                OnPropertyChanged("IsNetwork");
                OnPropertyChanged("IsComPort");
                OnPropertyChanged("IsReadyToConnect");
                OnPropertyChanged("Model");
            }
        }

        public bool IsNetwork { get { return (Type == IPR_ExecutingDeviceType.Network); } }
        public bool IsComPort { get { return (Type == IPR_ExecutingDeviceType.Comport); } }

        /// <summary>
        /// Returns the model enum of the part that matches Type, boxed as object. For example, Type
        /// = Comport gives ComPortModel. Any other Type value gives null.
        /// </summary>
        public object Model {
            get {
                switch (Type)
                {
                    case IPR_ExecutingDeviceType.Network:
                        return NetworkModel;

                    case IPR_ExecutingDeviceType.Comport:
                        return ComPortModel;
                }
                return null;
            }
        }


        public IPR_NetworkDeviceParamVM NetworkParamVM { get; protected set; }
        public IPR_ComPortDeviceParamVM ComPortParamVM { get; protected set; }

        protected void OnIsNotEqualParamChange(object sender, EventArgs e)
        {
            OnPropertyChanged("IsReadyToConnect");
        }
        /// <summary>
        /// A network device needs a non-blank NewIPAddress, and a COM port device needs a non-blank
        /// NewSystemLocation. For example, a COM port whose NewSystemLocation was never entered
        /// gives false. Any other Type gives false.
        /// </summary>
        public bool IsReadyToConnect
        {
            get {
                if (IsNetwork)
                    return !String.IsNullOrWhiteSpace(NetworkParamVM.NewIPAddress);
                else if (IsComPort)
                    return !String.IsNullOrWhiteSpace(ComPortParamVM.NewSystemLocation);
                
                return false;
            }
        }

        /// <summary>
        /// Creates a network part with a fixed default model and empty Info and Param objects.
        /// Param must be non-null here because the constructor passes it straight to
        /// IPR_NetworkDeviceParamVM.
        /// </summary>
        public IPR_NetworkDevice GetNetwork()
        {
            IPR_NetworkDevice network = new IPR_NetworkDevice();
            network.Model = IPR_EDNetworkModel.Laurent;
            network.Info = new IPR_NetworkDeviceInfo();
            network.Param = new IPR_NetworkDeviceParam();
            return network;
        }
        /// <summary>
        /// Creates a COM port part the same way, with the Simple model and empty Info and Param
        /// objects for IPR_ComPortDeviceParamVM to wrap.
        /// </summary>
        public IPR_ComPortDevice GetCOMPort()
        {
            IPR_ComPortDevice comport = new IPR_ComPortDevice();
            comport.Model = IPR_EDCOMPortModel.Simple;
            comport.Info = new IPR_ComPortDeviceInfo();
            comport.Param = new IPR_ComPortDeviceParam();
            return comport;
        }

        /// <summary>
        /// Starts from HelperFunc.CloneObj of the draft. For the chosen Type it drops the other
        /// part and that part's Info, and replaces Param with the view model's full values
        /// (ToIPR(false)). For Network with a blank NewIPAddress it returns null instead. For any
        /// Type other than Network or Comport, the clone is returned unchanged.
        /// </summary>
        protected IPR_ExecutingDeviceBase GetIPRToAdd()
        {
            var ipr = (IPR_ExecutingDeviceBase)HelperFunc.CloneObj(_ipr_addexecdevice);

            switch (Type)
            {
                case IPR_ExecutingDeviceType.Network:
                    if (String.IsNullOrWhiteSpace(NetworkParamVM.NewIPAddress))
                        return null;

                    // Each field is nulled and its Thrift __isset flag is cleared together. The
                    // flag, not the null, decides whether the field is written into the request.
                    ipr.Comport = null; ipr.__isset.comport = false;

                    ipr.Network.Info = null; ipr.Network.__isset.info = false;
                    ipr.Network.Param = NetworkParamVM.ToIPR(false);
                    break;

                case IPR_ExecutingDeviceType.Comport:
                    ipr.Network = null; ipr.__isset.network = false;

                    ipr.Comport.Info = null; ipr.Comport.__isset.info = false;
                    ipr.Comport.Param = ComPortParamVM.ToIPR(false);
                    break;
            }

            return ipr;
        }


        /// <summary>
        /// Created on first read and then reused, so every binding gets the same command instance.
        /// </summary>
        public ICommand AsyncAddExecutingDeviceOnServerCommand {
            get {
                if (_asyncAddExecutingDeviceOnServerCommand == null) {
                    _asyncAddExecutingDeviceOnServerCommand = new DelegateCommand(AsyncAddExecutingDeviceOnServer);
                }

                return _asyncAddExecutingDeviceOnServerCommand;
            }
        }
        /// <summary>
        /// Runs the add on a new thread so the caller is not blocked. The method returns at once;
        /// progress shows only through IsBusy and the journal.
        /// </summary>
        public void AsyncAddExecutingDeviceOnServer()
        {
            System.Threading.Thread t = new System.Threading.Thread(AddExecutingDeviceOnServer);
            t.Start();
        }

        protected bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == _isBusy)
                    return;

                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Without DEVICE_ADD it logs a warning to the log and the journal, then returns before
        /// IsBusy is set. Otherwise IsBusy stays true until the finally block. A server
        /// IPR_Exception is journaled at the level it carries, and any other exception is logged as
        /// an error. Nothing is rethrown to the thread.
        /// </summary>
        public void AddExecutingDeviceOnServer()
        {
            try
            {
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.DEVICE_ADD)
                {
                    Log.Warn("Не хватает прав для добавления устройства");
                    JournalList.Warning("Не хватает прав для добавления устройства", true);
                    return;
                }
                IsBusy = true;

                var service = Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    // GetIPRToAdd runs inside the session call, so the request reflects the form's
                    // values at send time.
                    service.AddExecutingDevice(GetIPRToAdd());
                });
            }
            catch (IPRThrift.IPRecordErrors.IPR_Exception ex)
            {
                Log.Warn("Ошибка во время добавления устройства. Server: " + ex.Mymessage);
                JournalList.LevelLog(ex.Level, "Ошибка во время добавления устройства. Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время добавления устройства. " + ex.Message);
                JournalList.Error("Ошибка во время добавления устройства. " + ex.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
