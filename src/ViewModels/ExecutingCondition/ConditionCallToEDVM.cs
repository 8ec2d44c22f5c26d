/*
 * Keeps two copies of a call-to-executing-device condition structure: serverStruct holds what was
 * last loaded, and clientStruct holds the edits. Assigning clientStruct rebuilds the two
 * observable collections the view binds to. It picks from the Server's device list and plate
 * access type list the entries whose IDs the structure names. Edits to either collection flow back
 * through the change handlers, which rewrite the matching ID list in clientStruct and refresh the
 * difference flag. Load, CancelToCurrent and ToIPR move data between the thrift structure and
 * these copies, and IsNotEqual compares the two ID lists pair by pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingCondition
{
    /// <summary>
    /// Описывает представление условия выполнения - Вызова ИУ
    /// </summary>
    /// 
    public class ConditionCallToEDVM : ExecutingConditionBaseVM, ILoadToIPRInterface<IPR_ExecutingCondition>
    {
        #region member vars
        /// <summary>
        /// Baseline for IsNotEqual. Only LoadCallToEDStruct replaces it, and CancelToCurrent
        /// restores clientStruct from it.
        /// </summary>
        IPR_ECT_CallToEDStruct serverStruct = new IPR_ECT_CallToEDStruct();
        IPR_ECT_CallToEDStruct _clientStruct = new IPR_ECT_CallToEDStruct();

        ObservableCollection<IPR_AccessTypeVM> _accessTypeListVM = new ObservableCollection<IPR_AccessTypeVM>();
        ObservableCollection<ExecutingDeviceBaseVM> _executingDeviceListVM = new ObservableCollection<ExecutingDeviceBaseVM>();
        #endregion

        #region constructors and overrided

        /// <summary>
        /// Создает новый экземпляр представления условия выполнения
        /// </summary>
        /// <param name="execcondition">Условие выполнения для отображения</param>
        public ConditionCallToEDVM(IPR_ExecutingCondition execcondition, ServerClientVM server, bool isServerCreated)
            : base(execcondition, server, isServerCreated)
        {
            if (execcondition.CallToEDStruct == null) throw new ArgumentNullException("execcondition.CallToEDStruct");
                       
            DescriptionName = "Звонок на ИУ";

            // These subscriptions cover only the initial empty collections; the clientStruct
            // setter attaches the same handlers to each replacement collection.
            _accessTypeListVM.CollectionChanged += OnNewAcesstTypeListChanged;
            _executingDeviceListVM.CollectionChanged += OnExecutingDeviceListChanged;
        }

        IPR_ECT_CallToEDStruct clientStruct
        {
            get { return _clientStruct; }
            set
            {
                // Reference comparison: assigning the same instance again leaves both collections
                // as they are.
                if (_clientStruct == value) return;
                _clientStruct = value;

                // Without a Server or its device list, neither collection is rebuilt; a missing
                // plate reader or access type list further down skips only the second rebuild.
                if (Server == null) return;
                            if (Server.ExecutingDeviceReleList == null) return;
#region ExecutingDeviceReleList
                // A fresh collection is built and assigned to the field directly, then the view is
                // told, so its bindings move to the new instance.
                var _executingDeviceListTemp = new ObservableCollection<ExecutingDeviceBaseVM>();
                // Entries come in the Server list's order, not the order of ListEDID, and an ID
                // with no matching device does not appear in the view. If the list is not flagged
                // as set, the collection stays empty.
                if (_clientStruct.__isset.listEDID == true)
                {
                    foreach (var device in Server.ExecutingDeviceReleList)
                    {
                        if (_clientStruct.ListEDID.Contains(device.ID) == true)
                        { _executingDeviceListTemp.Add(device); ;}
                    }
                }
                _executingDeviceListVM = _executingDeviceListTemp;
                // The handler is subscribed only after the collection is filled, so the Adds above
                // do not fire it and ListEDID is not rewritten during the rebuild.
                _executingDeviceListVM.CollectionChanged += OnExecutingDeviceListChanged;
                OnPropertyChanged("ExecutingDeviceListVM");
#endregion ExecutingDeviceReleList
                if (Server.PlateReader == null) return;
                if (Server.PlateReader.PlateAccessTypeList == null)  return;
#region PlateAccessTypeList
                var _accessTypeListTemp = new ObservableCollection<IPR_AccessTypeVM>();
                if (_clientStruct.__isset.listAccessType == true)
                {
                    foreach (var accessType in Server.PlateReader.PlateAccessTypeList)
                    {
                        if (_clientStruct.ListAccessType.Contains(accessType.TypeID) == true)
                        { _accessTypeListTemp.Add(accessType); ;}
                    }
                }
                _accessTypeListVM = _accessTypeListTemp;                
                _accessTypeListVM.CollectionChanged += OnNewAcesstTypeListChanged;
                OnPropertyChanged("AccessTypeListVM");
                #endregion PlateAccessTypeList
            }
        }

        public ObservableCollection<IPR_AccessTypeVM> AccessTypeListVM
        {
            get { return _accessTypeListVM; }
            set
            {
                if (_accessTypeListVM == value) return;
                _accessTypeListVM = value;
                OnPropertyChanged("AccessTypeListVM");
            }
        }

        public ObservableCollection<ExecutingDeviceBaseVM> ExecutingDeviceListVM
        {
            get { return _executingDeviceListVM; }
            set
            {
                if (_executingDeviceListVM == value) return;
                _executingDeviceListVM = value;
                OnPropertyChanged("ExecutingDeviceListVM");
            }
        }

        void OnNewAcesstTypeListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replaces the whole ID list with the collection's current contents in collection
            // order, skipping null entries; for example, items with TypeID "a" and then "c" give
            // ["a","c"].
            clientStruct.ListAccessType = AccessTypeListVM.Where(type => type != null)
                                                       .Select(type => type.TypeID)
                                                       .ToList();
            IsNotEqualRefresh();
        }

        void OnExecutingDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same rebuild for device IDs, so reordering the collection also reorders ListEDID.
            clientStruct.ListEDID = ExecutingDeviceListVM.Where(device => device != null)
                                                         .Select(device => device.ID)
                                                         .ToList();
            IsNotEqualRefresh();
        }

        /// <summary>
        /// Признак того, что значения отличаются от значений на сервере
        /// </summary>
        public override bool IsNotEqual
        {
            get
            {
                // Both ID lists must match for the condition to count as unchanged; a difference
                // in either one marks it as edited.
                bool isListEqual = IsListEqual(clientStruct.ListAccessType, serverStruct.ListAccessType) && IsListEqual(clientStruct.ListEDID, serverStruct.ListEDID);
                return base.IsNotEqual || (isListEqual == false);
            }
        }

        /// <summary>
        /// Null and an empty list count as equal, so null vs [] gives true while null vs ["x"]
        /// gives false. Otherwise the comparison is order-sensitive, so ["a","b"] vs ["b","a"] is
        /// unequal.
        /// </summary>
        bool IsListEqual(List<string> a, List<string> b)
        {
            if (a == b) return true;
            if (a == null && b.Count() == 0) return true;
            if (b == null && a.Count() == 0) return true;
            if (a == null || b == null) return false;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Загружает с интерфейсной структуры данные о условии выполнения
        /// </summary>
        /// <param name="execcondition"></param>
        public override void Load(IPR_ExecutingCondition execcondition)
        {
            base.Load(execcondition);
            // When the nested structure is not flagged as set, both copies keep their previous
            // contents.
            if (execcondition.__isset.callToEDStruct == true)
                LoadCallToEDStruct(execcondition.CallToEDStruct);
        }
        /// <summary>
        /// Формирует интерфейсную структуру условия выполнения на основании данного объекта
        /// </summary>
        /// <param name="onlyChanges"></param>
        public override IPR_ExecutingCondition ToIPR(bool onlyChanges)
        {
            var ipr_execcondition = base.ToIPR(onlyChanges);
            // clientStruct is attached by reference whatever onlyChanges says, so the returned
            // structure carries the full edited lists and shares that instance.
            ipr_execcondition.CallToEDStruct = clientStruct;
            return ipr_execcondition;
        }

        public void LoadCallToEDStruct(IPR_ECT_CallToEDStruct callStruct)
        {
            // serverStruct is made from the incoming structure through HelperFunc.CloneNew, and
            // clientStruct is made from serverStruct the same way. Assigning through the
            // clientStruct property is what rebuilds the bound collections.
            serverStruct = HelperFunc.CloneNew(callStruct);
            clientStruct = HelperFunc.CloneNew(serverStruct);
        }

        public override void CancelToCurrent()
        {
            CancelToCurrentBase();
            // Goes through the property so the collections are rebuilt from the baseline.
            // IsNotEqualRefresh follows because that rebuild does not raise it itself.
            clientStruct = HelperFunc.CloneNew(serverStruct);   
            IsNotEqualRefresh();
        }

        #endregion
    }
}
