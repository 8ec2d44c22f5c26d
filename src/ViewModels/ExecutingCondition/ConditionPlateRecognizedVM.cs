/*
 * Wraps a plate-recognition execution condition for editing. Each setting is held twice: as a
 * current value stored in _ipr_execcondition.PlateRecognizedStruct, and as a pending New value
 * that the view edits. A cached per-setting flag records whether the two differ. Load fills both
 * sides from an incoming struct, ToIPR builds an outgoing struct from the New side, and
 * CancelToCurrent copies the current side back. Camera IDs and access-type IDs are also mirrored
 * in observable collections of view models resolved through Server, whose change handlers turn
 * them back into ID strings and lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    public class ConditionPlateRecognizedVM : ExecutingConditionBaseVM
    {
        /// <summary>
        /// Cached result of IsCamIdEdit; it is refreshed by the CamId and NewCamId setters and by
        /// IsCamEditedUpdate, and is not recomputed when IsNotEqualPlateRecognizedStruct is read.
        /// </summary>
        protected bool _isCamIdEdited = false;
        protected string _newCamId;
        /// <summary>
        /// Raw ID list last assigned through CamList, including IDs the server could not resolve.
        /// </summary>
        protected List<string> _camList;

        /// <summary>
        /// Unresolved camera IDs collected by the CamList setter, each prefixed with a comma, e.g.
        /// ",9" or ",9,12"; IsCamIdEdit appends this to NewCamId so these IDs do not count as an
        /// edit.
        /// </summary>
        protected StringBuilder _removedCamId = new StringBuilder();

        /// <summary>
        /// Each flag below is true when its current and New values differ, and like _isCamIdEdited
        /// it changes only in the setters that touch either side.
        /// </summary>
        protected bool _isIsDirectionUnknownEdited = false;
        protected bool _newIsDirectionUnknown;
        protected bool _isIsDirectionInEdited = false;
        protected bool _newIsDirectionIn;
        protected bool _isIsDirectionOutEdited = false;
        protected bool _newIsDirectionOut;
        protected bool _isAccessTypeListEdited = false;
        protected List<string> _newAccessTypeList;

        public ConditionPlateRecognizedVM(IPR_ExecutingCondition execcondition, ServerClientVM server, bool isServerCreated)
            : base(execcondition, server, isServerCreated)
        {
            // The accessors below dereference PlateRecognizedStruct without checks, so a missing
            // struct is rejected here.
            if (execcondition.PlateRecognizedStruct == null)
                throw new ArgumentNullException("execcondition.PlateRecognizedStruct");

            DescriptionName = "Распознавание номера";
            // The handler is attached to the initial empty collection; UpdateAcceTypeListVM later
            // replaces that collection and attaches the handler to the new one.
            NewAccessTypeListVM.CollectionChanged += OnNewAcesstTypeListChanged;
        }

        #region INNER

        /// <summary>
        /// Fires on each Add or Remove in NewDeviceList and rebuilds NewCamId as the comma-joined
        /// IDs of the non-null devices; adding device 1 and then device 2 gives "1" and then "1,2".
        /// </summary>
        private void OnNewDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NewCamId = String.Join(",", from dev in NewDeviceList where dev != null select dev.ID);

            OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
            IsNotEqualRefresh();
        }

        #endregion      /*INNER*/


        /* Events:
        CAM ID events, CAM LIST events (for view camera ID), 
        DIRECTION UNKNOWN, DIRECTION IN, DIRECTION OUT, ACCESSTYPE LIST
        */
        #region CAM ID

        public string CamId
        {
            get
            {
                // Reads straight from the Thrift struct, so the protected setter mutates
                // _ipr_execcondition itself.
                return _ipr_execcondition.PlateRecognizedStruct.CamId;
            }
            protected set
            {
                if (_ipr_execcondition.PlateRecognizedStruct.CamId == value)
                    return;
                _ipr_execcondition.PlateRecognizedStruct.CamId = value;
                _isCamIdEdited = IsCamIdEdit();
                OnPropertyChanged("CamId");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        public string NewCamId
        {
            get
            {
                return _newCamId;
            }
            set
            {
                if (_newCamId == value)
                    return;
                _newCamId = value;
                _isCamIdEdited = IsCamIdEdit();
                OnPropertyChanged("NewCamId");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Splits CamId, and NewCamId plus _removedCamId, on commas and returns true when
        /// HelperFunc.ScrambledEquals rejects the pair; Distinct is applied to the new side only.
        /// Example: CamId "1,2,9" with camera 9 unknown to the server gives NewCamId "1,2" and
        /// _removedCamId ",9", so the new side becomes "1,2,9" and the result is false until the
        /// device list is changed. CamId must be non-null here.
        /// </summary>
        protected bool IsCamIdEdit()
        {
            return !Helpers.HelperFunc.ScrambledEquals(CamId.Split(',').ToList(), (NewCamId + _removedCamId).Split(',').Distinct().ToList());
        }

        /// <summary>
        /// Refreshes only the cached camera flag and its notification, without IsNotEqualRefresh;
        /// the CamList setter calls it while still filling the device list.
        /// </summary>
        protected void IsCamEditedUpdate()
        {
            _isCamIdEdited = IsCamIdEdit();
            OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
        }

        public List<string> CamList
        {
            get
            {
                return _camList;
            }
            // Rebuilds NewDeviceList from the given IDs. The handler is attached before the fill,
            // so each resolved device that is added rewrites NewCamId, while IDs that
            // Server.GetDeviceByID cannot resolve go into _removedCamId instead. _removedCamId is
            // cleared first so reassigning the same list does not accumulate IDs.
            protected set
            {
                _newDeviceList = new ObservableCollection<DeviceBaseVM>();
                _newDeviceList.CollectionChanged += OnNewDeviceListChanged;
                _removedCamId.Clear();
                foreach (string item in value)
                {
                    DeviceBaseVM dev = Server.GetDeviceByID(item);
                    if (dev != null)
                        _newDeviceList.Add(dev);
                    else
                    {
                        _removedCamId.Append("," + item);
                        IsCamEditedUpdate();
                    }    

                }
                // Raised by hand because the backing field was replaced without going through the
                // NewDeviceList setter.
                OnPropertyChanged("NewDeviceList");

                // Keeps the full list, unresolved IDs included, so CancelToCurrent can rebuild
                // from it.
                _camList = value;
                OnPropertyChanged("CamList");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion  /*CAM ID*/

        #region CAM LIST

        private ObservableCollection<DeviceBaseVM> _newDeviceList = new ObservableCollection<DeviceBaseVM>();

        public ObservableCollection<DeviceBaseVM> NewDeviceList
        {
            get
            {
                return _newDeviceList;
            }
            set
            {
                // Replacing the collection attaches OnNewDeviceListChanged to it but leaves
                // NewCamId as it is until the collection next changes.
                _newDeviceList = value;
                _newDeviceList.CollectionChanged += OnNewDeviceListChanged;
                OnPropertyChanged("NewDeviceList");
            }
        }
        #endregion  /*CAM LIST*/

        #region DIRECTION UNKNOWN

        public bool IsDirectionUnknown
        {
            get
            {
                return _ipr_execcondition.PlateRecognizedStruct.IsDirectionUnknown;
            }
            protected set
            {
                if (_ipr_execcondition.PlateRecognizedStruct.IsDirectionUnknown == value)
                    return;
                _ipr_execcondition.PlateRecognizedStruct.IsDirectionUnknown = value;
                // Plain bool comparison; setting both sides to the same value in
                // LoadPlateRecognizedStruct leaves this false.
                _isIsDirectionUnknownEdited = IsDirectionUnknown != NewIsDirectionUnknown;
                OnPropertyChanged("IsDirectionUnknown");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        public bool NewIsDirectionUnknown
        {
            get
            {
                return _newIsDirectionUnknown;
            }
            set
            {
                if (_newIsDirectionUnknown == value)
                    return;
                _newIsDirectionUnknown = value;
                _isIsDirectionUnknownEdited = IsDirectionUnknown != NewIsDirectionUnknown;
                OnPropertyChanged("NewIsDirectionUnknown");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion  /*DIRECTION UNKNOWN*/

        #region DIRECTION IN

        public bool IsDirectionIn
        {
            get
            {
                return _ipr_execcondition.PlateRecognizedStruct.IsDirectionIn;
            }
            protected set
            {
                if (_ipr_execcondition.PlateRecognizedStruct.IsDirectionIn == value)
                    return;
                _ipr_execcondition.PlateRecognizedStruct.IsDirectionIn = value;
                _isIsDirectionInEdited = IsDirectionIn != NewIsDirectionIn;
                OnPropertyChanged("IsDirectionIn");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        public bool NewIsDirectionIn
        {
            get
            {
                return _newIsDirectionIn;
            }
            set
            {
                if (_newIsDirectionIn == value)
                    return;
                _newIsDirectionIn = value;
                _isIsDirectionInEdited = IsDirectionIn != NewIsDirectionIn;
                OnPropertyChanged("NewIsDirectionIn");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion  /*DIRECTION IN*/

        #region DIRECTION OUT

        public bool IsDirectionOut
        {
            get
            {
                return _ipr_execcondition.PlateRecognizedStruct.IsDirectionOut;
            }
            protected set
            {
                if (_ipr_execcondition.PlateRecognizedStruct.IsDirectionOut == value)
                    return;
                _ipr_execcondition.PlateRecognizedStruct.IsDirectionOut = value;
                _isIsDirectionOutEdited = IsDirectionOut != NewIsDirectionOut;
                OnPropertyChanged("IsDirectionOut");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        public bool NewIsDirectionOut
        {
            get
            {
                return _newIsDirectionOut;
            }
            set
            {
                if (_newIsDirectionOut == value)
                    return;
                _newIsDirectionOut = value;
                _isIsDirectionOutEdited = IsDirectionOut != NewIsDirectionOut;
                OnPropertyChanged("NewIsDirectionOut");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }
        #endregion  /*DIRECTION OUT*/

        #region ACCESSTYPE LIST

        public List<string> AccessTypeList
        {
            get
            {
                return _ipr_execcondition.PlateRecognizedStruct.ListAccessType;
            }
            protected set
            {
                // Reference comparison only; a different list with the same contents still gets
                // stored and recomputes the flag.
                if (_ipr_execcondition.PlateRecognizedStruct.ListAccessType == value)
                    return;
                _ipr_execcondition.PlateRecognizedStruct.ListAccessType = value;
                // Compares the lists joined with commas, so order matters: current ["a","b"]
                // against new ["b","a"] gives "a,b" != "b,a" and marks an edit.
                _isAccessTypeListEdited = String.Join(",", AccessTypeList) != String.Join(",", NewAccessTypeList);
                OnPropertyChanged("AccessTypeList");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Fires on each change to NewAccessTypeListVM and replaces NewAccessTypeList with the
        /// TypeID values of the non-null items; ToList always makes a new instance, so the setter's
        /// reference check never short-circuits it.
        /// </summary>
        private void OnNewAcesstTypeListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NewAccessTypeList = (from type in NewAccessTypeListVM where type != null select type.TypeID).ToList<string>();

            OnPropertyChanged("NewAccessTypeList");
            OnPropertyChanged("NewAccessTypeListVM");

            OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
            IsNotEqualRefresh();
        }

        ObservableCollection<IPR_AccessTypeVM> _AccessTypeListVM = new ObservableCollection<IPR_AccessTypeVM>();

        public ObservableCollection<IPR_AccessTypeVM> AccessTypeListVM 
        {
            get
            {
                return _AccessTypeListVM;
            }
            set
            {
                if (_AccessTypeListVM == value)
                    return;
                _AccessTypeListVM = value;
                OnPropertyChanged("AccessTypeListVM");
            }
        }

        private ObservableCollection<IPR_AccessTypeVM> _newAccessTypeListVM = new ObservableCollection<IPR_AccessTypeVM>();

        public ObservableCollection<IPR_AccessTypeVM> NewAccessTypeListVM
        {
            get
            {
                return _newAccessTypeListVM;
            }
            set
            {
                if (_newAccessTypeListVM == value)
                    return;
                _newAccessTypeListVM = value;
                OnPropertyChanged("NewAccessTypeListVM");
            }
        }

        public List<string> NewAccessTypeList
        {
            get
            {
                return _newAccessTypeList;
            }
            set
            {
                // Reference check: LoadPlateRecognizedStruct and CancelToCurrent assign the same
                // list instance that AccessTypeList holds, so both sides share one list until the
                // change handler replaces it.
                if (_newAccessTypeList == value)
                    return;
                _newAccessTypeList = value;
                _isAccessTypeListEdited = String.Join(",", AccessTypeList) != String.Join(",", NewAccessTypeList);
                OnPropertyChanged("NewAccessTypeList");

                OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
                IsNotEqualRefresh();
            }
        }

        #endregion  /*ACCESSTYPE LIST*/


        #region Base

        /// <summary>
        /// A change counts if it comes from the base condition fields or from any of the cached
        /// flags in IsNotEqualPlateRecognizedStruct.
        /// </summary>
        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualPlateRecognizedStruct;
            }
        }

        public bool IsNotEqualPlateRecognizedStruct
        {
            get
            {
                return _isCamIdEdited || _isIsDirectionUnknownEdited || _isIsDirectionInEdited || _isIsDirectionOutEdited || _isAccessTypeListEdited;
            }
        }

        public override void Load(IPR_ExecutingCondition execcondition)
        {
            base.Load(execcondition);
            // Only a struct marked as set in the Thrift __isset flags is loaded; otherwise both
            // current and New values stay as they were.
            if (execcondition.__isset.plateRecognizedStruct)
            {
                LoadPlateRecognizedStruct(execcondition.PlateRecognizedStruct);
            }
        }

        public void LoadPlateRecognizedStruct(IPR_ECT_PlateRecognizedStruct PlateRecognizedStruct)
        {
            if (PlateRecognizedStruct.__isset.camId)
            {
                // The right-hand assignment runs first, so NewCamId is set before CamId. CamList
                // then rebuilds the device list, which rewrites NewCamId from the resolved cameras
                // only and collects unresolved IDs in _removedCamId.
                CamId = NewCamId = PlateRecognizedStruct.CamId;
                CamList = CamId.Split(',').ToList<string>();
            }
            if (PlateRecognizedStruct.__isset.isDirectionUnknown)
            {
                IsDirectionUnknown = NewIsDirectionUnknown = PlateRecognizedStruct.IsDirectionUnknown;
            }
            if (PlateRecognizedStruct.__isset.isDirectionIn)
            {
                IsDirectionIn = NewIsDirectionIn = PlateRecognizedStruct.IsDirectionIn;
            }
            if (PlateRecognizedStruct.__isset.isDirectionOut)
            {
                IsDirectionOut = NewIsDirectionOut = PlateRecognizedStruct.IsDirectionOut;
            }
            if (PlateRecognizedStruct.__isset.listAccessType)
            {
                // Both sides receive the same list instance, so the access-type flag comes out
                // false; UpdateAcceTypeListVM then builds the view-model collection from that
                // list.
                AccessTypeList = NewAccessTypeList = PlateRecognizedStruct.ListAccessType;
                UpdateAcceTypeListVM();
            }
        }

        /// <summary>
        /// Starts from the base conversion and attaches a fresh struct. With onlyChanges false,
        /// every field is copied from the New side; otherwise only fields whose values differ are
        /// assigned.
        /// </summary>
        public override IPR_ExecutingCondition ToIPR(bool onlyChanges)
        {
            IPR_ExecutingCondition ipr_ExedCondition = base.ToIPR(onlyChanges);

            ipr_ExedCondition.PlateRecognizedStruct = new IPR_ECT_PlateRecognizedStruct();

            // NewCamId holds only resolved cameras, so unresolved IDs are left out of the string
            // sent here. IsCamIdEdit is recomputed at this point rather than read from
            // _isCamIdEdited.
            if (!onlyChanges || IsCamIdEdit())
                ipr_ExedCondition.PlateRecognizedStruct.CamId = NewCamId;
            if (!onlyChanges || IsDirectionUnknown != NewIsDirectionUnknown)
                ipr_ExedCondition.PlateRecognizedStruct.IsDirectionUnknown = NewIsDirectionUnknown;
            if (!onlyChanges || IsDirectionIn != NewIsDirectionIn)
                ipr_ExedCondition.PlateRecognizedStruct.IsDirectionIn = NewIsDirectionIn;
            if (!onlyChanges || IsDirectionOut != NewIsDirectionOut)
                ipr_ExedCondition.PlateRecognizedStruct.IsDirectionOut = NewIsDirectionOut;
            // Reads the cached flag instead of comparing again, unlike the fields above.
            if (!onlyChanges || _isAccessTypeListEdited)
                ipr_ExedCondition.PlateRecognizedStruct.ListAccessType = NewAccessTypeList;

            return ipr_ExedCondition;
        }

        /// <summary>
        /// Restores every New value from its current counterpart and rebuilds both view-model
        /// collections; each setter recomputes its flag against the restored pair.
        /// </summary>
        public override void CancelToCurrent()
        {
            CancelToCurrentBase();

            // Set before CamList is reassigned; that reassignment then rewrites NewCamId again
            // from the resolvable cameras.
            NewCamId = CamId;
            // Reassigning the same list rebuilds NewDeviceList from the server camera IDs and
            // recomputes unresolved ones; a camera field never loaded leaves it null.
            if (CamList != null)
                CamList = CamList;
            NewIsDirectionUnknown = IsDirectionUnknown;
            NewIsDirectionIn = IsDirectionIn;
            NewIsDirectionOut = IsDirectionOut;
            // Shares the current list instance again, which clears the access-type flag before the
            // collection is rebuilt.
            NewAccessTypeList = AccessTypeList;
            UpdateAcceTypeListVM();

            OnPropertyChanged("IsNotEqualPlateRecognizedStruct");
            IsNotEqualRefresh();
        }

        private void UpdateAcceTypeListVM()
        {
            // The backing field is replaced and NewAccessTypeListVM raised at the end; the old
            // handler stays attached to the previous collection. The handler is attached after
            // the fill, so an ID the server cannot resolve stays in NewAccessTypeList.
            _newAccessTypeListVM = new ObservableCollection<IPR_AccessTypeVM>();
            // NewAccessTypeList must be non-null here; both callers assign it just before calling.
            foreach (string item in NewAccessTypeList)
            {
                IPR_AccessTypeVM vm = Server.PlateReader.GetAccessTypeByID(item);
                if (vm != null)
                    _newAccessTypeListVM.Add(vm);
            }
            _newAccessTypeListVM.CollectionChanged += OnNewAcesstTypeListChanged;
            OnPropertyChanged("NewAccessTypeListVM");
        }
        #endregion      /*Base*/
    }
}
