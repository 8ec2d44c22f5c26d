/*
 * Edits the camera selection of an action described as taking a camera snapshot. LoadGetCamPicture
 * sorts the Camid list and keeps a client clone for edits and a server clone as the baseline. An
 * observable device collection mirrors the client Camid and rewrites it when the collection
 * changes. Pending changes are found by comparing the ToString text of the two clones, and
 * CancelToCurrent clones the baseline again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    using IPRThrift.IPRecordTypes;
    using IPRecord.Main.Helpers;
    using IPRecord.Main.ViewModels.IPRThriftInterfaces;

    public class ActionGetCamPicture : ExecutingActionBaseVM
    {
        #region private fields
        /// <summary>
        /// Both stay null until LoadGetCamPicture runs. The client copy receives edits, and the
        /// server copy is the baseline.
        /// </summary>
        protected IPR_EAT_GetCamPicture _clientGetCamPicture;
        protected IPR_EAT_GetCamPicture _serverGetCamPicture;

        #endregion

        #region ctor, init
        public ActionGetCamPicture(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            if (execaction.GetCamPicture == null)
                throw new ArgumentNullException(nameof(execaction.GetCamPicture));

            DescriptionName = "Создать снимок с камеры";
        }

        #endregion

        #region public properties

        ObservableCollection<DeviceBaseVM> _newDeviceList;
        /// <summary>
        /// Camera ID's which capture event.
        /// </summary>
        public ObservableCollection<DeviceBaseVM> NewDeviceList
        {
            get { return _newDeviceList; }
            set
            {
                _newDeviceList = value;
                // Subscribing to each new collection routes item additions and removals into Camid
                // through OnNewDeviceListChanged. The value must not be null.
                _newDeviceList.CollectionChanged += OnNewDeviceListChanged;
                OnPropertyChanged(nameof(NewDeviceList));
            }
        }

        private void OnNewDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _clientGetCamPicture.Camid = ListToCamID(NewDeviceList);
            OnPropertyChanged(nameof(IsNotEqualGetCamPicture));
            IsNotEqualRefresh();
        }
        #endregion

        #region public functions

        public override void Load(IPR_ExecutingAction execaction)
        {
            base.Load(execaction);

            if (execaction.__isset.getCamPicture)
            {
                LoadGetCamPicture(execaction.GetCamPicture);
            }
        }

        public void LoadGetCamPicture(IPR_EAT_GetCamPicture getCamPicture)
        {
            // Sorting matches the order that ListToCamID produces, so the ToString comparison does
            // not flag a reordered but equal selection. Camid is rewritten on the passed-in
            // struct.
            List<string> list = getCamPicture.Camid.Split(',').ToList();
            list.Sort();
            getCamPicture.Camid = String.Join(",", list);

            _clientGetCamPicture = getCamPicture.CloneNew();
            _serverGetCamPicture = getCamPicture.CloneNew();

            NewDeviceList = CamIDToList(_clientGetCamPicture.Camid);
        }

        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            var result = base.ToIPR(onlyChanges);

            // The client object is attached by reference, whatever onlyChanges says.
            result.GetCamPicture = _clientGetCamPicture;

            return result;
        }

        public override void CancelToCurrent()
        {
            // The base part is cancelled first. The client copy is then cloned again from the
            // baseline, which itself stays unchanged.
            base.CancelToCurrent();
            // NewDeviceList is rebuilt here, so the device selection shown matches the restored
            // Camid.
            _clientGetCamPicture = _serverGetCamPicture.CloneNew();
            NewDeviceList = CamIDToList(_clientGetCamPicture.Camid);
            IsNotEqualRefresh();
        }

        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualGetCamPicture;
            }
        }

        private bool IsNotEqualGetCamPicture
        {
            get
            {
                string f1 = _clientGetCamPicture.ToString();
                string t1 = _serverGetCamPicture.ToString();
                
                return f1 != t1;
            }
        }

        private string ListToCamID(ObservableCollection<DeviceBaseVM> list)
        {
            // Null devices are skipped and the IDs sorted, so devices 5 and 2 yield "2,5".
            List<string> camids = list.Where(dev => dev != null).Select(dev => dev.ID).ToList();
            camids.Sort();

            return String.Join(",", camids);
        }
        private ObservableCollection<DeviceBaseVM> CamIDToList(string camid)
        {
            List<string> ids = camid.Split(',').ToList();
            ObservableCollection<DeviceBaseVM> list = new ObservableCollection<DeviceBaseVM>();

            foreach (var id in ids)
            {
                // IDs with no matching device are dropped, so they vanish from Camid at the next
                // collection change.
                var dev = Server.GetDeviceByID(id);
                if (dev != null)
                {
                    list.Add(dev);
                }
            }

            return list;
        }
        #endregion
    }
}
