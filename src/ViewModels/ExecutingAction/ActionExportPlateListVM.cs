/*
 * Edits an action that exports a plate list to a file using a template format. LoadExportPlateList
 * keeps two clones of the loaded settings: a server copy as the baseline, and a client copy that
 * every setting property writes into directly. Pending changes are found by comparing the ToString
 * text of the two copies, and CancelToCurrent clones the baseline again. The camera filter is
 * stored as a sorted, comma-separated ID string, and an observable device collection mirrors it;
 * changes to that collection rewrite the string. A shared list of format presets and a live
 * preview of the time format support editing.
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

    /// <summary>
    /// A named output template. Name shows a sample line, and Format is the template that produces
    /// it.
    /// </summary>
    public class FormatPreset
    {
        public string Name { get; set; }
        public string Format { get; set; }
    }

    public class ActionExportPlateListVM : ExecutingActionBaseVM
    {
        #region private fields
        /// <summary>
        /// _serverExportPlateList is the baseline and _clientExportPlateList is the edited copy.
        /// Both stay null until LoadExportPlateList runs, and every setting property dereferences
        /// the client copy.
        /// </summary>
        protected IPR_EAT_ExportPlateList _serverExportPlateList;
        protected IPR_EAT_ExportPlateList _clientExportPlateList;
        protected string _newTimeTest;

        #endregion

        #region static
        /// <summary>
        /// Filled once by the static constructor and shared by all instances. The private setter
        /// stops other code from replacing the list, but its contents can still be changed.
        /// </summary>
        public static List<FormatPreset> FormatPresets { get; private set; }

        /// <summary>
        /// Each preset's Format uses the placeholders {ID}, {PLATE}, {TIME}, {CAMID} and
        /// {DIRECTION}. The matching Name embeds a sample record in that layout.
        /// </summary>
        static ActionExportPlateListVM()
        {
            FormatPresets = new List<FormatPreset>();
            FormatPresets.Add(new FormatPreset()
            {
                Name = "ИП Автомойка, Clean-Control : <rec id=\"2030\" nomer=\"с476ск18\" time=\"25.09.2015 07:27:36\" boks=\"0\" dir=\"in\" />",
                Format = "<rec id=\"{ID}\" nomer=\"{PLATE}\" time=\"{TIME}\" boks=\"{CAMID}\" dir=\"{DIRECTION}\" />"
            });
            FormatPresets.Add(new FormatPreset()
            {
                Name = "Хеликс : <rec plate=\"р012тр199\" time=\"31.07.2012 13:05:53\" dir=\"in\" camId=\"0\" />",
                Format = "<rec plate=\"{PLATE}\" time=\"{TIME}\" dir=\"{DIRECTION}\" camId=\"{CAMID}\" />"
            });
        }
        #endregion

        #region ctor, init
        public ActionExportPlateListVM(IPR_ExecutingAction execaction, ServerClientVM server, bool isServerCreated)
            : base(execaction, server, isServerCreated)
        {
            // The constructor only checks that the struct is present. The client and server copies
            // are made later by LoadExportPlateList.
            if (execaction.ExportPlateList == null)
                throw new ArgumentNullException(nameof(execaction.ExportPlateList));

            DescriptionName = "Экспорт в xml";
        }

        #endregion

        #region public properties
        /// <summary>
        ///  Path to file for database export operation.
        /// </summary>
        public string Path
        {
            get { return _clientExportPlateList.Path; }
            set
            {
                if (_clientExportPlateList.Path == value)
                    return;

                _clientExportPlateList.Path = value;
                OnPropertyChanged(nameof(Path));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Format of output stream when exporting to a file.
        /// </summary>
        public string Format
        {
            get { return _clientExportPlateList.Format; }
            set
            {
                if (_clientExportPlateList.Format == value)
                    return;

                _clientExportPlateList.Format = value;
                OnPropertyChanged(nameof(Format));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Is only cyrillic characters used when exporting the database.
        /// </summary>
        public bool IsCyrilic
        {
            // Print and filter settings are read through nested objects of the client copy, so
            // PrintOptions and FilterParam must be non-null.
            get { return _clientExportPlateList.PrintOptions.IsCyrilic; }
            set
            {
                if (_clientExportPlateList.PrintOptions.IsCyrilic == value)
                    return;

                _clientExportPlateList.PrintOptions.IsCyrilic = value;
                OnPropertyChanged(nameof(IsCyrilic));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Is only uppercase the any used variables when exporting the database. NotNull.
        /// </summary>
        public bool IsUpperCase
        {
            get { return _clientExportPlateList.PrintOptions.IsUpperCase; }
            set
            {
                if (_clientExportPlateList.PrintOptions.IsUpperCase == value)
                    return;

                _clientExportPlateList.PrintOptions.IsUpperCase = value;
                OnPropertyChanged(nameof(IsUpperCase));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Is only number without region any variables when exporting the database.
        /// </summary>
        public bool IsNumberWithoutRegion
        {
            get { return _clientExportPlateList.PrintOptions.IsNumberWithoutRegion; }
            set
            {
                if (_clientExportPlateList.PrintOptions.IsNumberWithoutRegion == value)
                    return;

                _clientExportPlateList.PrintOptions.IsNumberWithoutRegion = value;
                OnPropertyChanged(nameof(IsNumberWithoutRegion));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Format of output stream for time variables when exporting database.
        /// </summary>
        public string TimeFormat
        {
            get { return _clientExportPlateList.PrintOptions.TimeFormat; }
            set
            {
                if (_clientExportPlateList.PrintOptions.TimeFormat == value)
                    return;

                _clientExportPlateList.PrintOptions.TimeFormat = value;
                OnPropertyChanged(nameof(TimeFormat));
                IsNotEqualRefresh();
                // Refreshes the preview after each change. Loading does not call it, so TimeTest
                // stays unset until TimeFormat is first changed.
                SetNewTimeTest(TimeFormat);
            }
        }

        /// <summary>
        ///  Is load not authentic IPRecords defined.
        /// </summary>
        public bool IsLoadNotAuthentic
        {
            get { return _clientExportPlateList.FilterParam.IsLoadNotAuthentic; }
            set
            {
                if (_clientExportPlateList.FilterParam.IsLoadNotAuthentic == value)
                    return;

                _clientExportPlateList.FilterParam.IsLoadNotAuthentic = value;
                OnPropertyChanged(nameof(IsLoadNotAuthentic));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Load period of events in days, stored as ticks.
        /// </summary>
        public int PeriodDays
        {
            // Period is stored in ticks, and the getter keeps only whole days, so a stored 36
            // hours shows as 1. The setter converts days back to ticks (1 day = 864,000,000,000
            // ticks). Unlike the other setters, it notifies even when the value is unchanged.
            get { return new TimeSpan(_clientExportPlateList.FilterParam.Period).Days; }
            set
            {
                _clientExportPlateList.FilterParam.Period = new TimeSpan(value, 0, 0, 0).Ticks ;
                OnPropertyChanged(nameof(PeriodDays));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        ///  Limit of records for the database export.
        /// </summary>
        public int Limit
        {
            get { return _clientExportPlateList.FilterParam.Limit; }
            set
            {
                if (_clientExportPlateList.FilterParam.Limit == value)
                    return;

                _clientExportPlateList.FilterParam.Limit = value;
                OnPropertyChanged(nameof(Limit));
                IsNotEqualRefresh();
            }
        }

        /// <summary>
        /// Formats the current local time with the candidate format to give a preview. An invalid
        /// format string makes ToString throw FormatException, which is caught and shown as "error
        /// format".
        /// </summary>
        protected void SetNewTimeTest(string newformat)
        {
            try
            {
                TimeTest = DateTime.Now.ToString(newformat);
            }
            catch (Exception)
            {
                TimeTest = "error format";
            }
        }

        public string TimeTest
        {
            get { return _newTimeTest; }
            set
            {
                if (_newTimeTest == value)
                    return;

                _newTimeTest = value;
                OnPropertyChanged(nameof(TimeTest));
            }
        }

        ObservableCollection<DeviceBaseVM> _newDeviceList;
        public ObservableCollection<DeviceBaseVM> NewDeviceList
        {
            get { return _newDeviceList; }
            // Each assignment subscribes OnNewDeviceListChanged to the new collection, so adding
            // or removing items, not only replacing the collection, updates Camid. The value must
            // not be null.
            set
            {
                _newDeviceList = value;
                _newDeviceList.CollectionChanged += OnNewDeviceListChanged;
                OnPropertyChanged(nameof(NewDeviceList));
            }
        }

        private void OnNewDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Rewrites Camid from the collection, skipping nulls and sorting the IDs, so devices 3
            // and 1 give "1,3". IDs that CamIDToList could not resolve are not in the collection,
            // so they disappear from Camid at the first change.
            _clientExportPlateList.FilterParam.Camid = ListToCamID(NewDeviceList);
            OnPropertyChanged(nameof(IsNotEqualExportPlateList));
            IsNotEqualRefresh();
        }

        #endregion

        #region public functions
        public override void Load(IPR_ExecutingAction execaction)
        {
            base.Load(execaction);

            if (execaction.__isset.exportPlateList)
            {
                LoadExportPlateList(execaction.ExportPlateList);
            }
        }

        public void LoadExportPlateList(IPR_EAT_ExportPlateList exportPlateList)
        {
            // Sorts the IDs before cloning so the baseline uses the same order that ListToCamID
            // produces; otherwise "2,1" against "1,2" would count as a change. This rewrites Camid
            // on the passed-in struct itself. FilterParam.Camid must be non-null.
            List<string> list = exportPlateList.FilterParam.Camid.Split(',').ToList();
            list.Sort();
            exportPlateList.FilterParam.Camid = String.Join(",", list);

            // The client copy receives edits. The server copy stays as the baseline for
            // IsNotEqualExportPlateList and CancelToCurrent.
            _clientExportPlateList = exportPlateList.CloneNew();
            _serverExportPlateList = exportPlateList.CloneNew();

            NewDeviceList = CamIDToList(_clientExportPlateList.FilterParam.Camid);
        }

        /// <summary>
        /// Maps each comma-separated ID to a device through Server.GetDeviceByID, and leaves out
        /// IDs for which it returns null.
        /// </summary>
        private ObservableCollection<DeviceBaseVM> CamIDToList(string camid)
        {
            List<string> ids = camid.Split(',').ToList();
            ObservableCollection<DeviceBaseVM> list = new ObservableCollection<DeviceBaseVM>();

            foreach (var id in ids)
            {
                var dev = Server.GetDeviceByID(id);
                if (dev != null)
                {
                    list.Add(dev);
                }
            }

            return list;
        }
        private string ListToCamID(ObservableCollection<DeviceBaseVM> list)
        {
            List<string> camids = list.Where(dev => dev != null).Select(dev => dev.ID).ToList();
            camids.Sort();

            return String.Join(",", camids);
        }

        /// <summary>
        /// onlyChanges reaches only the base call. The whole client object is attached by
        /// reference, so later edits through this view model also show in the returned action.
        /// </summary>
        public override IPR_ExecutingAction ToIPR(bool onlyChanges)
        {
            var result = base.ToIPR(onlyChanges);

            result.ExportPlateList = _clientExportPlateList;

            return result;
        }

        public override void CancelToCurrent()
        {
            // The baseline is cloned again rather than assigned, so it stays unchanged for any
            // later cancel.
            CancelToCurrentBase();
            // NewDeviceList is rebuilt here, so the device selection shown matches the restored
            // Camid.
            _clientExportPlateList = _serverExportPlateList.CloneNew();
            NewDeviceList = CamIDToList(_clientExportPlateList.FilterParam.Camid);
            IsNotEqualRefresh();
        }

        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || IsNotEqualExportPlateList;
            }
        }

        public bool IsNotEqualExportPlateList
        {
            get
            {
                // Equality is judged on the ToString text of both copies, so only differences
                // visible in that text count. The sorting in LoadExportPlateList and ListToCamID
                // stops camera order alone from producing a difference.
                string f1 = _clientExportPlateList.ToString();
                string t1 = _serverExportPlateList.ToString();

                return f1 != t1;
            }
        }
        #endregion
    }
}
