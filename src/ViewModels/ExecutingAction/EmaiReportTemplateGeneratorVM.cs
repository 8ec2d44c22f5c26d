/*
 * Edits the settings of an e-mail report that is stored as a single XML Report element inside a
 * larger text. It also regenerates that element after every edit. Each of the two view models
 * either parses an existing element (Load, then FindReport, then LoadXML) or, for a new action,
 * builds default settings from the server's gate or device list. Every settable property raises
 * change notification and calls ReGenerateContent. That call rebuilds the fragment with
 * GenerateContent and publishes it as GeneratedContent. When the source came from the server and a
 * fragment was found, the new fragment is spliced back into the full original text in place of the
 * old one.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction
{
    #region VMs
    /// <summary>
    /// Report editor keyed by trigger gates: the gate IDs are written to the gate_ids attribute,
    /// and the default template is "{TIME} {TYPE} {MESSSAGE}".
    /// </summary>
    public class EmaiReportGateOpenedTemplateGeneratorVM : ViewModelBaseNoDisposable
    {
        #region member
        /// <summary>
        /// The full text handed to the constructor. Once a Report fragment has been found in it,
        /// GenerateContent keeps rewriting this text with each new fragment.
        /// </summary>
        protected string _initialContent;
        private ServerClientVM _server;
        protected bool _isErrorLoad;
        protected bool _isServerCreated;

        protected string _generatedContent;
        protected string _templateContent;

        /// <summary>
        /// Comma-separated gate IDs, exactly as written to and read from the gate_ids attribute.
        /// </summary>
        protected string _gateId = "";

        protected List<string> _gateList;
        protected IPRecordTypes.IPR_TimePeriod _period = IPRecordTypes.IPR_TimePeriod.DAYS;
        protected EmailReportType _reportType;
        protected int _count = 1;
        /// <summary>
        /// A new report starts at 20:00 with Count 1 and Period DAYS until Load or the user changes
        /// them.
        /// </summary>
        protected int _startDayHour = 20;
        protected int _startDayMin = 0;
        /// <summary>
        /// Set by Load only after FindReport succeeds. Together with IsServerCreated it makes
        /// GenerateContent splice into _initialContent instead of returning a bare fragment.
        /// </summary>
        bool _isFindedReport;
        /// <summary>
        /// The exact fragment text currently present in _initialContent, so that the next Replace
        /// can find and swap it.
        /// </summary>
        string _initialXmlсontent;
        private ObservableCollection<TriggerGateVM> _newGateList = new ObservableCollection<TriggerGateVM>();
        /// <summary>
        /// While true, ReGenerateContent does nothing, so the many setter calls inside LoadXML do
        /// not each rebuild the output.
        /// </summary>
        protected bool _isLoadInProcess;

        #endregion member

        /// <summary>
        /// The server must be non-null because it supplies the gate list and the ID lookups. For
        /// server-created content, a failed parse is reported through IsErrorLoad rather than by an
        /// exception.
        /// </summary>
        public EmaiReportGateOpenedTemplateGeneratorVM(ServerClientVM server, string content, bool isServerCreated)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
            _initialContent = content;
            IsServerCreated = isServerCreated;
            // Existing content is parsed. Otherwise the report is initialised to cover every gate
            // the server knows.
            if (IsServerCreated)
            {
                IsErrorLoad = !Load(content);
            }
            else
            {
                // The backing field is written directly, so no notification or regeneration fires
                // yet. With no gates, the joined string is empty and the Split below yields one
                // empty ID.
                _gateId = string.Join(",", Server.TriggerGateList.ToList()
                                            .OfType<TriggerGateVM>()
                                            .Select<TriggerGateVM, string>(gate => gate.ID)
                                            .ToList<string>());
                // Builds NewGateList from the IDs via the server lookup.
                GateList = GateID.Split(',').ToList();
                _templateContent = "{TIME} {TYPE} {MESSSAGE}";
                // _isFindedReport is still false here, so GenerateContent returns just the new
                // fragment, and that fragment becomes the initial content.
                _initialContent = GenerateContent();
                GeneratedContent = _initialContent;
            }

            // Choices offered for Period, in display order. The list is set after loading, which
            // does not read it.
            TimePeriodList = new List<IPRecordTypes.IPR_TimePeriod>
            {
                IPRecordTypes.IPR_TimePeriod.HOURS,
                IPRecordTypes.IPR_TimePeriod.DAYS,
                IPRecordTypes.IPR_TimePeriod.WEEKS,
                IPRecordTypes.IPR_TimePeriod.MONTHS
            };
        }

        #region properties

        public ServerClientVM Server
        {
            get { return _server; }
        }

        public List<IPRecordTypes.IPR_TimePeriod> TimePeriodList { get; protected set; }

        public bool IsErrorLoad
        {
            get { return _isErrorLoad; }
            protected set
            {
                if (_isErrorLoad == value) return;
                _isErrorLoad = value;
                OnPropertyChanged("IsErrorLoad");
            }
        }

        public bool IsServerCreated
        {
            get { return _isServerCreated; }
            protected set
            {
                if (_isServerCreated == value) return;
                _isServerCreated = value;
                OnPropertyChanged("IsServerCreated");
            }
        }

        public string GeneratedContent
        {
            get { return _generatedContent; }
            protected set
            {
                if (_generatedContent == value) return;
                _generatedContent = value;
                OnPropertyChanged("GeneratedContent");
            }
        }

        /// <summary>
        /// Any add, remove or replace in the editable gate collection rebuilds the comma-separated
        /// ID string from its non-null entries. Through the GateID setter, this rebuild regenerates
        /// the content.
        /// </summary>
        void OnNewGateListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GateID = string.Join(",", NewGateList
                                        .Where<TriggerGateVM>(gate => gate != null)
                                        .Select<TriggerGateVM, string>(gate => gate.ID)
                                        .ToList<string>());
        }

        /// <summary>
        /// Subscribes the handler to the new collection, so edits to it flow into GateID. Assigning
        /// the same collection twice subscribes the handler twice.
        /// </summary>
        public ObservableCollection<TriggerGateVM> NewGateList
        {
            get { return _newGateList; }
            set
            {
                _newGateList = value;
                _newGateList.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnNewGateListChanged);
                OnPropertyChanged("NewGateList");
            }
        }

        /// <summary>
        /// The template text becomes the element's text content. Changing it regenerates the
        /// output.
        /// </summary>
        public string TemplateContent
        {
            get { return _templateContent; }
            set
            {
                if (_templateContent == value) return;

                _templateContent = value;
                OnPropertyChanged("TemplateContent");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Equal values are ignored, so rejoining an unchanged selection does not rebuild the
        /// content.
        /// </summary>
        public string GateID
        {
            get { return _gateId; }
            protected set
            {
                if (_gateId == value) return;

                _gateId = value;
                OnPropertyChanged("CamId");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Turns a list of gate IDs into a fresh observable collection by asking the server for
        /// each gate.
        /// </summary>
        public List<string> GateList
        {
            get { return _gateList; }
            protected set
            {     
                // The items are added before the handler is attached, so filling the collection
                // does not recompute GateID.
                _newGateList = new ObservableCollection<TriggerGateVM>();
                foreach (var plate in value)
                    _newGateList.Add(this.Server.GetGateByID(plate));

                // Edits made after construction now update GateID.
                _newGateList.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnNewGateListChanged);
                OnPropertyChanged("NewDeviceList");

                _gateList = value;
                OnPropertyChanged("CamList");
            }
        }
        public IPRecordTypes.IPR_TimePeriod Period
        {
            get { return _period; }
            set
            {
                if (_period == value) return;

                _period = value;
                OnPropertyChanged("Period");
                ReGenerateContent();
            }
        }
        /// <summary>
        /// Like the other settings setters, this accepts any int without range checks and
        /// regenerates the output on a change.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                if (_count == value) return;

                _count = value;
                OnPropertyChanged("Count");
                ReGenerateContent();
            }
        }
        public EmailReportType ReportType
        {
            get { return _reportType; }
            set
            {
                if (_reportType == value) return;
                _reportType = value;
                OnPropertyChanged("ReportType");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// The value is written with two-digit padding, e.g. hour 7 and minute 5 give "07:05".
        /// </summary>
        public int StartDayHour
        {
            get { return _startDayHour; }
            set
            {
                if (_startDayHour == value) return;

                _startDayHour = value;
                OnPropertyChanged("StartDayHour");
                ReGenerateContent();
            }
        }

        public int StartDayMin
        {
            get { return _startDayMin; }
            set
            {
                if (_startDayMin == value) return;

                _startDayMin = value;
                OnPropertyChanged("StartDayMin");
                ReGenerateContent();
            }
        }
        #endregion properties
        /// <summary>
        /// Cuts out the first Report element, from its opening tag to the end of its closing tag.
        /// The text before and after it is left for the splicing in GenerateContent. It returns
        /// false if either tag is absent.
        /// </summary>
        protected bool FindReport(string str, ref string domReport)
        {
            string report = "Report";
            int index = str.IndexOf("<" + report);
            if (index < 0)
            {
                return false;
            }
            // The closing tag is searched for only from the opening tag onward.
            int flag = str.IndexOf("</" + report, index);
            if (flag < 0)
            {
                return false;
            }
            // "</Report>" is 9 characters. For "abc<Report x=\"1\">t</Report>def", index is 3 and
            // flag is 18. The substring length is 18+9-3=24, which ends at the closing '>'.
            int len = report.Length + 3; //name<'/' name'>'
            domReport = str.Substring(index, flag + len - index);
            return true;
        }
        /// <summary>
        /// Returns false for null text or when no Report element is found. In either case the
        /// splice state stays unset.
        /// </summary>
        protected bool Load(string сontent)
        {
            if (сontent == null)
                return false;

            string domReport = "";
            if (!FindReport(сontent, ref domReport))
            {
                return false;
            }

            // Remembered so that later regenerations replace exactly this text inside
            // _initialContent.
            _initialXmlсontent = domReport;
            _isFindedReport = true;
            return LoadXML(domReport);
        }
        /// <summary>
        /// Parses the fragment and assigns every setting through its property. The method returns
        /// true only if a Report element was read. Any parse or conversion error is logged and
        /// turns into false.
        /// </summary>
        protected bool LoadXML(string xmlсontent)
        {
            XmlReader reader = null;
            try
            {
                bool ret = false;

                XmlReaderSettings set = new XmlReaderSettings();
                // Fragment conformance accepts the cut-out element without a document declaration.
                set.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
                set.IgnoreWhitespace = true;
                set.IgnoreComments = true;

                reader = XmlReader.Create(new StringReader(xmlсontent), set);

                // Regeneration is suppressed until all attributes are applied, so GenerateContent
                // never runs against a half-loaded state.
                _isLoadInProcess = true;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Report":
                                // If gate_ids is missing, GateID becomes null. The Split on the
                                // next line then throws, and the catch returns false.
                                GateID = reader.GetAttribute("gate_ids");
                                GateList = GateID.Split(',').ToList();
                                // A missing or non-numeric count keeps the current Count.
                                GetCount(reader.GetAttribute("count"));
                                // Unknown or missing period and report-type values fall back to
                                // DAYS and CSV.
                                Period = IPR_TimePeriodFromString(reader.GetAttribute("period"));
                                ReportType = EmailReportTypeFromString(reader.GetAttribute("report-type"));
                                GetStartDayTime(reader.GetAttribute("startdaytime"));

                                // Reads the element's text, with XML escapes undone. This is the
                                // template that GenerateContent escapes again on output.
                                TemplateContent = reader.ReadString();
                                ret = true;
                                break;

                            default:
                                break;
                        }
                    }
                }

                // A single regeneration after all values are set produces the final output.
                _isLoadInProcess = false;
                ReGenerateContent();
                return ret;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// Writes a Report element whose attributes hold the settings and whose text holds the
        /// template. It returns either that fragment or the whole original text with the fragment
        /// swapped in. As a side effect, it updates _initialContent and _initialXmlсontent in the
        /// splicing case.
        /// </summary>
        public string GenerateContent()
        {
            XmlWriterSettings set = new XmlWriterSettings();
            set.ConformanceLevel = ConformanceLevel.Fragment;
            set.OmitXmlDeclaration = true;
            string ret;
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(sw, set))
                {
                    w.WriteStartElement("Report");
                    {
                        w.WriteAttributeString("gate_ids", GateID);
                        w.WriteAttributeString("period", PeriodToString(Period));
                        w.WriteAttributeString("count", Count.ToString());
                        // Formats the time of day as HH:MM with zero padding, the form
                        // GetStartDayTime parses back.
                        w.WriteAttributeString("startdaytime", string.Format("{0:D2}:{1:D2}", StartDayHour, StartDayMin));
                        w.WriteAttributeString("report-type", ToString(ReportType));
                        // WriteString escapes characters such as < and &, so any template text
                        // stays inside the element.
                        w.WriteString(TemplateContent);
                    }
                    w.WriteEndElement();
                    w.Close();
                }
                ret = sw.ToString();
            }

            // Only content that came from the server and contained a Report element is rewritten
            // in place. Anything else gets the bare fragment.
            if (_isFindedReport && IsServerCreated)
            {
                // Replace swaps every occurrence of the previous fragment text. Storing the new
                // fragment afterwards keeps the next swap aligned.
                _initialContent = _initialContent?.Replace(_initialXmlсontent, ret);
                _initialXmlсontent = ret;
                return _initialContent;
            }

            return ret;
        }
        /// <summary>
        /// Does nothing during LoadXML. Otherwise it publishes the rebuilt content, and the
        /// GeneratedContent setter ignores it if it is unchanged.
        /// </summary>
        protected void ReGenerateContent()
        {
            if (_isLoadInProcess)
            {
                return;
            }
            GeneratedContent = GenerateContent();
        }
        /// <summary>
        /// Enum-to-attribute text. An unlisted value writes a marker string, which
        /// IPR_TimePeriodFromString reads back as DAYS.
        /// </summary>
        public string PeriodToString(IPRecordTypes.IPR_TimePeriod period)
        {
            switch (period)
            {
                case IPRecordTypes.IPR_TimePeriod.DAYS: return "DAYS";
                case IPRecordTypes.IPR_TimePeriod.WEEKS: return "WEEKS";
                case IPRecordTypes.IPR_TimePeriod.MONTHS: return "MONTHS";
                case IPRecordTypes.IPR_TimePeriod.HOURS: return "HOURS";
            }
            return "default_IPR_TimePeriod";
        }
        /// <summary>
        /// The default label shares the DAYS branch, so null, empty or unknown text all give DAYS.
        /// </summary>
        public IPRecordTypes.IPR_TimePeriod IPR_TimePeriodFromString(string periodstr)
        {
            switch (periodstr)
            {
                default:
                case "DAYS": return IPRecordTypes.IPR_TimePeriod.DAYS;
                case "WEEKS": return IPRecordTypes.IPR_TimePeriod.WEEKS;
                case "MONTHS": return IPRecordTypes.IPR_TimePeriod.MONTHS;
                case "HOURS": return IPRecordTypes.IPR_TimePeriod.HOURS;
            }
        }

        /// <summary>
        /// Writes CSV or PLAIN. Any other value writes a marker that EmailReportTypeFromString
        /// reads as CSV.
        /// </summary>
        public string ToString(EmailReportType type)
        {
            switch (type)
            {
                case EmailReportType.CSV: return "CSV";
                case EmailReportType.PLAIN: return "PLAIN";
            }
            return "default_EmailReportType";
        }
        /// <summary>
        /// Null or unrecognised text falls through to CSV.
        /// </summary>
        public EmailReportType EmailReportTypeFromString(string typestr)
        {
            switch (typestr)
            {
                default:
                case "CSV": return EmailReportType.CSV;
                case "PLAIN": return EmailReportType.PLAIN;
            }
        }

        /// <summary>
        /// Parses "HH:MM". Each half is applied only if it is an integer, so "a:30" changes only
        /// the minute to 30. Text without a colon leaves both values unchanged.
        /// </summary>
        public void GetStartDayTime(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return;

            string[] str_time = str.Split(':');
            // Split never returns null, so this only tests for fewer than two parts. Extra parts
            // such as a seconds field are ignored.
            if (str_time?.Count() < 2)
                return;

            int val;
            if (int.TryParse(str_time[0], out val))
                StartDayHour = val;

            if (int.TryParse(str_time[1], out val))
                StartDayMin = val;
        }
        /// <summary>
        /// Applies a parsed count. Blank or non-numeric text keeps the previous value, which is 1
        /// for a new report.
        /// </summary>
        void GetCount(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return;

            int val;
            if (int.TryParse(str, out val))
                Count = val;
        }
    }
    /// <summary>
    /// Same workflow keyed by devices. The IDs go into the camid attribute, the editable list holds
    /// DeviceBaseVM entries, and new reports default to "{PLATE} {TIME} {DIRECTION}".
    /// </summary>
    public class EmailReportTemplateGeneratorVM : ViewModelBaseNoDisposable
    {
        #region member
        protected string _initialContent;
        private ServerClientVM _server;
        protected bool _isErrorLoad;
        protected bool _isServerCreated;

        protected string _generatedContent;
        protected string _templateContent;
        protected string _camId;


        protected List<string> _camList;


        protected IPRecordTypes.IPR_TimePeriod _period = IPRecordTypes.IPR_TimePeriod.DAYS;
        protected EmailReportType _reportType;
        protected int _count = 1;
        protected int _startDayHour = 20;
        protected int _startDayMin = 0;
        bool _isFindedReport;
        string _initialXmlсontent;
        private ObservableCollection<DeviceBaseVM> _newDeviceList = new ObservableCollection<DeviceBaseVM>();
        protected bool _isLoadInProcess;

        #endregion member

        /// <summary>
        /// As in the gate model, parse failures set IsErrorLoad. A new report selects every device.
        /// </summary>
        public EmailReportTemplateGeneratorVM(ServerClientVM server, string content, bool isServerCreated)
        {
            if (server == null)
                throw new ArgumentNullException("server");

            _server = server;
            _initialContent = content;
            IsServerCreated = isServerCreated;
            if (IsServerCreated)
            {
                IsErrorLoad = !Load(content);
            }
            else
            {
                // Only entries of the server's device list that are DeviceVM contribute IDs. Other
                // DeviceBaseVM kinds are skipped.
                _camId = string.Join(",", Server.DeviceList.ToList()
                                            .OfType<DeviceVM>()
                                            .Select<DeviceVM, string>(dev => dev.ID)
                                            .ToList<string>());
                CamList = CamId.Split(',').ToList();
                // Default template for a new device report, stored as the element text.
                _templateContent = "{PLATE} {TIME} {DIRECTION}";
                _initialContent = GenerateContent();
                GeneratedContent = _initialContent;
            }

            TimePeriodList = new List<IPRecordTypes.IPR_TimePeriod>
            {
                IPRecordTypes.IPR_TimePeriod.HOURS,
                IPRecordTypes.IPR_TimePeriod.DAYS,
                IPRecordTypes.IPR_TimePeriod.WEEKS,
                IPRecordTypes.IPR_TimePeriod.MONTHS
            };
        }

        #region properties

        public ServerClientVM Server
        {
            get { return _server; }
        }

        public List<IPRecordTypes.IPR_TimePeriod> TimePeriodList { get; protected set; }

        public bool IsErrorLoad
        {
            get { return _isErrorLoad; }
            protected set
            {
                if (_isErrorLoad == value) return;
                _isErrorLoad = value;
                OnPropertyChanged("IsErrorLoad");
            }
        }

        public bool IsServerCreated
        {
            get { return _isServerCreated; }
            protected set
            {
                if (_isServerCreated == value) return;
                _isServerCreated = value;
                OnPropertyChanged("IsServerCreated");
            }
        }

        public string GeneratedContent
        {
            get { return _generatedContent; }
            protected set
            {
                if (_generatedContent == value) return;
                _generatedContent = value;
                OnPropertyChanged("GeneratedContent");
            }
        }

        /// <summary>
        /// Rebuilds CamId from the non-null devices in the editable list, and that rebuild
        /// regenerates the content.
        /// </summary>
        void OnNewDeviceListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CamId = string.Join(",", NewDeviceList
                                        .Where<DeviceBaseVM>(dev => dev != null)
                                        .Select<DeviceBaseVM, string>(dev => dev.ID)
                                        .ToList<string>());
        }

        public ObservableCollection<DeviceBaseVM> NewDeviceList
        {
            get { return _newDeviceList; }
            set
            {
                _newDeviceList = value;
                _newDeviceList.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnNewDeviceListChanged);
                OnPropertyChanged("NewDeviceList");
            }
        }

        public string TemplateContent
        {
            get { return _templateContent; }
            set
            {
                if (_templateContent == value) return;

                _templateContent = value;
                OnPropertyChanged("TemplateContent");
                ReGenerateContent();
            }
        }

        public string CamId
        {
            get { return _camId; }
            protected set
            {
                if (_camId == value) return;

                _camId = value;
                OnPropertyChanged("CamId");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Builds the editable device collection through the server's ID lookup. It attaches the
        /// change handler only after filling it, so the initial adds do not rewrite CamId.
        /// </summary>
        public List<string> CamList
        {
            get { return _camList; }
            protected set
            {
                _newDeviceList = new ObservableCollection<DeviceBaseVM>();
                foreach (var plate in value)
                    _newDeviceList.Add(this.Server.GetDeviceByID(plate));

                _newDeviceList.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnNewDeviceListChanged);
                OnPropertyChanged("NewDeviceList");

                _camList = value;
                OnPropertyChanged("CamList");
            }
        }
        public IPRecordTypes.IPR_TimePeriod Period
        {
            get { return _period; }
            set
            {
                if (_period == value) return;

                _period = value;
                OnPropertyChanged("Period");
                ReGenerateContent();
            }
        }
        public int Count
        {
            get { return _count; }
            set
            {
                if (_count == value) return;

                _count = value;
                OnPropertyChanged("Count");
                ReGenerateContent();
            }
        }
        public EmailReportType ReportType
        {
            get { return _reportType; }
            set
            {
                if (_reportType == value) return;
                _reportType = value;
                OnPropertyChanged("ReportType");
                ReGenerateContent();
            }
        }

        public int StartDayHour
        {
            get { return _startDayHour; }
            set
            {
                if (_startDayHour == value) return;

                _startDayHour = value;
                OnPropertyChanged("StartDayHour");
                ReGenerateContent();
            }
        }

        public int StartDayMin
        {
            get { return _startDayMin; }
            set
            {
                if (_startDayMin == value) return;

                _startDayMin = value;
                OnPropertyChanged("StartDayMin");
                ReGenerateContent();
            }
        }
        #endregion properties
        /// <summary>
        /// Same extraction as the gate model: the first Report element, up to and including its
        /// 9-character closing tag.
        /// </summary>
        protected bool FindReport(string str, ref string domReport)
        {
            string report = "Report";
            int index = str.IndexOf("<" + report);
            if (index < 0)
            {
                return false;
            }
            int flag = str.IndexOf("</" + report, index);
            if (flag < 0)
            {
                return false;
            }
            int len = report.Length + 3; //name<'/' name'>'
            domReport = str.Substring(index, flag + len - index);
            return true;
        }

        protected bool Load(string сontent)
        {
            if (сontent == null)
                return false;

            string domReport = "";
            if (!FindReport(сontent, ref domReport))
            {
                return false;
            }

            _initialXmlсontent = domReport;
            _isFindedReport = true;
            return LoadXML(domReport);
        }
        /// <summary>
        /// Same parse as the gate model, except the IDs come from the camid attribute.
        /// </summary>
        protected bool LoadXML(string xmlсontent)
        {
            XmlReader reader = null;
            try
            {
                bool ret = false;

                XmlReaderSettings set = new XmlReaderSettings();
                set.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
                set.IgnoreWhitespace = true;
                set.IgnoreComments = true;

                reader = XmlReader.Create(new StringReader(xmlсontent), set);

                _isLoadInProcess = true;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case "Report":
                                // A missing camid leaves CamId null, the Split below throws, and
                                // the load reports failure.
                                CamId = reader.GetAttribute("camid");
                                CamList = CamId.Split(',').ToList();
                                GetCount(reader.GetAttribute("count"));
                                Period = IPR_TimePeriodFromString(reader.GetAttribute("period"));
                                ReportType = EmailReportTypeFromString(reader.GetAttribute("report-type"));
                                GetStartDayTime(reader.GetAttribute("startdaytime"));

                                TemplateContent = reader.ReadString();
                                ret = true;
                                break;

                            default:
                                break;
                        }
                    }
                }

                _isLoadInProcess = false;
                ReGenerateContent();
                return ret;
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }
        /// <summary>
        /// Mirrors the gate model's generator but writes the IDs as camid. It splices into the
        /// original text under the same conditions.
        /// </summary>
        public string GenerateContent()
        {
            XmlWriterSettings set = new XmlWriterSettings();
            set.ConformanceLevel = ConformanceLevel.Fragment;
            set.OmitXmlDeclaration = true;
            string ret;
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter w = XmlWriter.Create(sw, set))
                {
                    w.WriteStartElement("Report");
                    {
                        w.WriteAttributeString("camid", CamId);
                        w.WriteAttributeString("period", PeriodToString(Period));
                        w.WriteAttributeString("count", Count.ToString());
                        w.WriteAttributeString("startdaytime", string.Format("{0:D2}:{1:D2}", StartDayHour, StartDayMin));
                        w.WriteAttributeString("report-type", ToString(ReportType));
                        w.WriteString(TemplateContent);
                    }
                    w.WriteEndElement();
                    w.Close();
                }
                ret = sw.ToString();
            }

            // Splicing applies only after a successful Load of server-created content.
            if (_isFindedReport && IsServerCreated)
            {
                _initialContent = _initialContent?.Replace(_initialXmlсontent, ret);
                _initialXmlсontent = ret;
                return _initialContent;
            }

            return ret;
        }
        protected void ReGenerateContent()
        {
            if (_isLoadInProcess)
            {
                return;
            }
            GeneratedContent = GenerateContent();
        }
        public string PeriodToString(IPRecordTypes.IPR_TimePeriod period)
        {
            switch (period)
            {
                case IPRecordTypes.IPR_TimePeriod.DAYS: return "DAYS";
                case IPRecordTypes.IPR_TimePeriod.WEEKS: return "WEEKS";
                case IPRecordTypes.IPR_TimePeriod.MONTHS: return "MONTHS";
                case IPRecordTypes.IPR_TimePeriod.HOURS: return "HOURS";
            }
            return "default_IPR_TimePeriod";
        }
        public IPRecordTypes.IPR_TimePeriod IPR_TimePeriodFromString(string periodstr)
        {
            switch (periodstr)
            {
                default:
                case "DAYS": return IPRecordTypes.IPR_TimePeriod.DAYS;
                case "WEEKS": return IPRecordTypes.IPR_TimePeriod.WEEKS;
                case "MONTHS": return IPRecordTypes.IPR_TimePeriod.MONTHS;
                case "HOURS": return IPRecordTypes.IPR_TimePeriod.HOURS;
            }
        }

        public string ToString(EmailReportType type)
        {
            switch (type)
            {
                case EmailReportType.CSV: return "CSV";
                case EmailReportType.PLAIN: return "PLAIN";
            }
            return "default_EmailReportType";
        }
        public EmailReportType EmailReportTypeFromString(string typestr)
        {
            switch (typestr)
            {
                default:
                case "CSV": return EmailReportType.CSV;
                case "PLAIN": return EmailReportType.PLAIN;
            }
        }

        /// <summary>
        /// Same "HH:MM" parsing as the gate model. Each half is applied on its own and only when it
        /// is numeric.
        /// </summary>
        public void GetStartDayTime(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return;

            string[] str_time = str.Split(':');
            if (str_time?.Count() < 2)
                return;

            int val;
            if (int.TryParse(str_time[0], out val))
                StartDayHour = val;

            if (int.TryParse(str_time[1], out val))
                StartDayMin = val;
        }
        void GetCount(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return;

            int val;
            if (int.TryParse(str, out val))
                Count = val;
        }
    }
    #endregion VMs
}
