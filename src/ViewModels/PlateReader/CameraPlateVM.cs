/*
 * Wraps one plate-recognition camera record (IPR_PlateCam) for the UI. BoxNumber, CamID and
 * DeviceDisplayName read and write that record directly and raise change notifications. A device
 * view model, held only through a WeakReference, pushes its display name into the camera through
 * its DisplayNameChanged event. Plates recognised live are kept in a bounded OnlinePlateList,
 * while GetPlateList fetches stored plates for this camera over a Thrift service, subject to the
 * current user's PLATE_RECOG_VIEW privilege. ConfirmRemoveCommand asks the user before requesting
 * server-side removal of the camera's plates.
 */
using System;
using System.Collections.Generic;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels;
using System.Collections.ObjectModel;
using NLog;
using System.Linq;
using PrideTo.IPRecord.Main.Controls.Device;
using System.Windows;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    //---------------------------------------------------------
    public class CameraPlateVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Starts as an empty weak reference so the Device setter can read _device.Target on its
        /// first call.
        /// </summary>
        protected WeakReference _device = new WeakReference(null);
        protected IPR_PlateCam _ipr_PlateCam;
        private bool _isSelectedForOnline;
        private bool _isSelectedForSearch;
        protected ServerClientVM _server;

        //---------------------------------------------------------
        public CameraPlateVM(IPR_PlateCam plateCam, ServerClientVM server, DeviceBaseVM device = null)
        {
            // server is checked and stored before plateCam is validated; the privilege lookups at
            // the end of the constructor go through Server, so it must already be set.
            if (server == null)
                throw new ArgumentNullException("server");
            _server = server;
            if (plateCam == null)
                throw new ArgumentNullException("plateCam");
            _ipr_PlateCam = plateCam;
            // CamID reads and writes _ipr_PlateCam.Camid, so this assignment hits the setter's
            // equality check and returns without raising a change notification.
            CamID = plateCam.Camid;
            // Assigning through the property subscribes to the device's DisplayNameChanged and
            // overwrites the camera name with the device's DisplayName; a null device gives a
            // reference whose Target is null, so nothing is subscribed.
            Device = new WeakReference(device);
            OnlinePlateList = new ObservableCollection<PlateItemVM>();


            IsSelectedForSearch = Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_VIEW;
            // A WeakReference over null reports IsAlive false, so a camera built without a device
            // is not preselected for online display even when the user may view plates.
            IsSelectedForOnline = Device.IsAlive && Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_VIEW;

        }

        //---------------------------------------------------------

        public void Load(IPR_PlateCam plateCam)
        {
            // Only fields flagged in the Thrift __isset structure are copied, so a partial record
            // leaves the current name or box number unchanged.
            if (plateCam.__isset.name)
                DeviceDisplayName = plateCam.Name;
            if (plateCam.__isset.boxNumber)
                BoxNumber = plateCam.BoxNumber;
        }

        //---------------------------------------------------------

        public bool IsSelectedForOnline
        {
            get { return _isSelectedForOnline; }
            set
            {
                if (value == _isSelectedForOnline)
                    return;
                _isSelectedForOnline = value;
                OnPropertyChanged("IsSelectedForOnline");
            }
        }

        //---------------------------------------------------------

        public bool IsSelectedForSearch
        {
            get { return _isSelectedForSearch; }
            set
            {
                if (value == _isSelectedForSearch)
                    return;
                _isSelectedForSearch = value;
                OnPropertyChanged("IsSelectedForSearch");
            }
        }
        
        //---------------------------------------------------------

        public int BoxNumber
        {
            get { return _ipr_PlateCam.BoxNumber; }
            protected set
            {
                if (value == _ipr_PlateCam.BoxNumber)
                    return;

                _ipr_PlateCam.BoxNumber = value;
                OnPropertyChanged("BoxNumber");
            }
        }

        //---------------------------------------------------------

        public string CamID
        {
            get { return _ipr_PlateCam.Camid; }
            protected set
            {
                if (value == _ipr_PlateCam.Camid)
                    return;

                _ipr_PlateCam.Camid = value;
                OnPropertyChanged("CamID");
            }
        }

        //---------------------------------------------------------

        public string DeviceDisplayName
        {
            // Falls back to the camera ID when the stored name is an empty string: Name "" and
            // Camid "cam7" display as "cam7". The setter compares against the raw Name, not this
            // fallback.
            get { return _ipr_PlateCam.Name == "" ? _ipr_PlateCam.Camid : _ipr_PlateCam.Name; }
            set
            {
                if (value == _ipr_PlateCam.Name)
                    return;

                _ipr_PlateCam.Name = value;
                OnPropertyChanged("DeviceDisplayName");
            }
        }

        //---------------------------------------------------------

        void OnDeviceDisplayNameChange(object sender, StringEventArgs e)
        {
            // Keeps the camera name in step with the linked device for as long as the subscription
            // made in the Device setter lasts.
            DeviceDisplayName = e.Str;
        }

        //---------------------------------------------------------

        public WeakReference Device
        {
            get { return _device; }
            set
            {

                // Detaches from the previous device first so a replaced device no longer pushes
                // its name here; if the old target has already been collected there is nothing to
                // detach.
                if (_device.Target != null)
                    ((DeviceBaseVM)_device.Target).DisplayNameChanged -= OnDeviceDisplayNameChange;

                _device = value;

                if (_device.Target != null)
                {
                    DeviceBaseVM device = ((DeviceBaseVM)_device.Target);
                    DeviceDisplayName = device.DisplayName;
                    device.DisplayNameChanged += OnDeviceDisplayNameChange;
                }
                OnPropertyChanged("Device");
            }
        }


        //---------------------------------------------------------

        public ServerClientVM Server
        {
            get { return _server; }
        }

        //---------------------------------------------------------

        #region OnlinePlateList

        //---------------------------------------------------------

        public ObservableCollection<PlateItemVM> OnlinePlateList { get; private set; }

        public AccessControlChecker AccessControlChecker { get; } = new AccessControlChecker();

        //---------------------------------------------------------

        public void AddOnlinePlate(PlateItemVM pltvm)
        {
            // The list is capped at 500 entries: the 501st add drops the entry at index 0, which
            // is the earliest one added.
            OnlinePlateList.Add(pltvm);
            if (OnlinePlateList.Count > 500)
                OnlinePlateList.RemoveAt(0);
        }

        //---------------------------------------------------------

        public PlateItemVM GetOnlinePlateByID(long id)
        {
            // Linear search; returns null when no live plate has that ID.
            return OnlinePlateList.FirstOrDefault(plate => plate.ID == id);
        }

        //---------------------------------------------------------

        public void CheckChangeOnlineAccessNumber(IPR_AccessNumber accnum)
        {
            if (accnum == null) return ;

            // The access number is upper-cased and passed through Rus2Lat so it can be compared
            // with the text each plate returns from GetPlate(false, true). Every matching plate
            // reloads its access data, not just the first.
            string newnum = PlateTransliteration.Rus2Lat(accnum.Number.ToUpper());
            foreach (PlateItemVM p in OnlinePlateList)
            {
                if(p.GetPlate(false, true) == newnum)
                    p.AccessNumber.Load(accnum, true);
            }
        }

        #endregion OnlinePlateList

        //---------------------------------------------------------

        public List<IPR_PlateItem> GetPlateList(ThriftService service, IPR_GetPlateListParam param, bool isLoadNotAuthentic, bool logprivilege)
        {
            try
            {

                if (service == null)
                {
                    Log.Error("service == null");
                    return null;
                }
                // Without PLATE_RECOG_VIEW the call returns null. logprivilege decides whether the
                // refusal is also logged and written to the journal, which lets callers poll
                // silently.
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_VIEW)
                {
                    if (logprivilege == false) return null;
                    Log.Warn("Не хватает прав для получения списка распознанных номеров с камеры " + DeviceDisplayName);
                    JournalList.Warning("Не хватает прав для получения списка распознанных номеров с камеры " + DeviceDisplayName,true);
                    return null;
                }
                if (param == null)
                    return null;
                // Camid and IsLoadNotAuthentic are written to the object returned by CloneObj, and
                // that object is what gets sent to the server.
                IPR_GetPlateListParam localparam = (IPR_GetPlateListParam)HelperFunc.CloneObj(param);
                localparam.Camid = CamID;
                localparam.IsLoadNotAuthentic = isLoadNotAuthentic;
                List<IPR_PlateItem> result = null;
                // The server reply is captured in result by the lambda passed to service.Execute
                // and returned as it stands.
                service.Execute(() => {result = service.GetPlateList(localparam);} );
                return result;
            }
            catch (IPR_Exception irex)
            {
                // Server-side errors carry their own Level, which picks the journal severity; any
                // other exception is journaled as an error. Either way the caller only gets null.
                Log.Warn("Ошибка во время получения списка распознанных номеров " + DeviceDisplayName + ". Server: " + irex.Mymessage);
                JournalList.LevelLog(irex.Level,"Ошибка во время получения списка распознанных номеров " + DeviceDisplayName + ". Server: " + irex.Mymessage,true);
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Ошибка во время получения списка распознанных номеров " + DeviceDisplayName + ". " + ex.Message);
                JournalList.Error("Ошибка во время получения списка распознанных номеров " + DeviceDisplayName + ". " + ex.Message,true);
                return null;
            }
        }
        

        //---------------------------------------------------------

        #region ConfirmRemoveCommand

        //---------------------------------------------------------

        private DelegateCommand _confirmRemoveCommand;

        //---------------------------------------------------------

        public System.Windows.Input.ICommand ConfirmRemoveCommand
        {
            get
            {
                if (_confirmRemoveCommand == null)
                {
                    _confirmRemoveCommand = new DelegateCommand(ConfirmRemove);
                }
                return _confirmRemoveCommand;
            }
        }
        

        //---------------------------------------------------------

        public void ConfirmRemove()
        {
            var result1 = ConfirmCheckBoxWindow.Show("Внимание распознанные номера на камере " + DeviceDisplayName + " будут удалены из базы данных!", "Подтверждение", " ", isShowCheckBox: false, isChecked: false, isModal: false);
            // Only an OK answer sends the removal request, which carries just this camera's CamID.
            if (result1.Result == MessageBoxResult.OK)
            {
                Server.AsyncRemovePlateCamOnServer(new IPR_RemovePlateCamParam() { CamID = CamID });
            }
        }

        #endregion ConfirmRemoveCommand
    }
}
