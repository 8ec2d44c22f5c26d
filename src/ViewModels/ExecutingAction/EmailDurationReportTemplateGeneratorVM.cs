/*
 * Edits the settings of a duration report and turns them into an XML fragment of the form <Report
 * attributes>template text</Report>, exposed as GeneratedContent. For server-created content, the
 * first Report fragment is cut out of the full text and its attributes are loaded into the
 * properties. Each later regeneration swaps the rebuilt fragment into that full text, so the
 * surrounding content survives. New content starts from a default template and default settings
 * instead. Every editable property setter calls ReGenerateContent, which is suppressed while
 * LoadXML fills the properties and then run once at its end; Devices follows the server's camera
 * list through a CollectionChanged subscription.
 */
using PrideTo.IPRecord.Main.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.Windows;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.Helpers;
using System.IO;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingAction {
    public class EmailDurationReportTemplateGeneratorVM : ViewModelBaseNoDisposable {

        /// <summary>
        /// server must not be null, and content is parsed only when isServerCreated is true.
        /// IsErrorLoad ends true when the content is null, holds no Report fragment, throws while
        /// parsing, or contains no Report element.
        /// </summary>
        public EmailDurationReportTemplateGeneratorVM(ServerClientVM server, string content, bool isServerCreated) {
            if (server == null)
                throw new ArgumentNullException("server");
            _server = server;
            _initialContent = content;

            IsServerCreated = isServerCreated;
            if (IsServerCreated) {
                IsErrorLoad = !Load(content);
            } else {
                // Default template for new content; GenerateContent then runs with every other
                // property at its field default, and the result is stored both in _initialContent
                // and in GeneratedContent.
                _templateContent = "{PLATE} {TIME_IN} {TIME_OUT} {DURATION}";
                _initialContent = GenerateContent();
                GeneratedContent = _initialContent;
            }

            TimePeriodList = new List<IPR_TimePeriod>() { IPR_TimePeriod.HOURS, IPR_TimePeriod.DAYS, IPR_TimePeriod.WEEKS, IPR_TimePeriod.MONTHS };

            // Any change to the combined camera list rebuilds Devices.
            server.Main.CombinedCameraPlateList.CollectionChanged += CombinedCameraPlateList_CollectionChanged;

            UpdateDevices();

            // Defaults for new content only; server-created content keeps what Load read. Each
            // assignment also regenerates the content.
            if (!IsServerCreated) {
                IsIgnoreRegion = true;
                MinDuration = TimeSpan.FromMinutes(20);
                MaxDuration = TimeSpan.FromHours(1);
            }
        }

        private ServerClientVM _server;
        public ServerClientVM Server {
            get {
                return _server;
            }
        }
        public List<IPR_TimePeriod> TimePeriodList {
            get; protected set;
        }

        public bool IsErrorLoad {
            get {
                return _isErrorLoad;
            }
            protected set {
                if (_isErrorLoad == value) return;
                _isErrorLoad = value;
                OnPropertyChanged("IsErrorLoad");
            }
        }
        protected bool _isErrorLoad = false;

        protected bool _isServerCreated = false;
        public bool IsServerCreated {
            get {
                return _isServerCreated;
            }
            protected set {
                if (_isServerCreated == value) return;
                _isServerCreated = value;
                OnPropertyChanged("IsServerCreated");
            }
        }

        protected string _generatedContent = null;
        public string GeneratedContent {
            get {
                return _generatedContent;
            }
            protected set {
                if (_generatedContent == value) return;
                _generatedContent = value;
                OnPropertyChanged("GeneratedContent");
            }
        }

        /// <summary>
        /// For server-created content, the whole original text that contains the Report fragment;
        /// GenerateContent rewrites it in place on each call.
        /// </summary>
        protected string _initialContent = null;

        protected string _templateContent = null;
        public string TemplateContent {
            get {
                return _templateContent;
            }
            set {
                if (_templateContent == value) return;
                _templateContent = value;
                OnPropertyChanged("TemplateContent");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Field defaults used for new content and kept when loaded count or start-time attributes
        /// are blank or unparsable: Period DAYS, Count 1, start of day 20:00.
        /// </summary>
        protected IPR_TimePeriod _period = IPR_TimePeriod.DAYS;
        public IPR_TimePeriod Period {
            get {
                return _period;
            }
            set {
                if (_period == value) return;
                _period = value;
                OnPropertyChanged("Period");
                ReGenerateContent();
            }
        }

        protected int _count = 1;
        public int Count {
            get {
                return _count;
            }
            set {
                if (_count == value) return;
                _count = value;
                OnPropertyChanged("Count");
                ReGenerateContent();
            }
        }

        protected int _startDayHour = 20;
        public int StartDayHour {
            get {
                return _startDayHour;
            }
            set {
                if (_startDayHour == value) return;
                _startDayHour = value;
                OnPropertyChanged("StartDayHour");
                ReGenerateContent();
            }
        }

        protected int _startDayMin = 0;
        public int StartDayMin {
            get {
                return _startDayMin;
            }
            set {
                if (_startDayMin == value) return;
                _startDayMin = value;
                OnPropertyChanged("StartDayMin");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// There is no equality check, so every refresh raises both Devices and IsEmptyDevices even
        /// when the filtered list is unchanged.
        /// </summary>
        private List<CameraPlateVM> _devices = new List<CameraPlateVM>();
        public List<CameraPlateVM> Devices {
            get {
                return _devices;
            }
            set {
                _devices = value;
                OnPropertyChanged("Devices");
                OnPropertyChanged("IsEmptyDevices");

            }
        }
        public bool IsEmptyDevices {
            get {
                return _devices.Count == 0;
            }
        }

        protected string _camIDIn;
        public string CamIDIn {
            get {
                return _camIDIn;
            }
            set {
                if (_camIDIn == value) return;
                _camIDIn = value;
                OnPropertyChanged("CamIDIn");
                OnPropertyChanged("IsCamInCamOutEqual");
                ReGenerateContent();
            }
        }

        protected string _camIDOut;
        public string CamIDOut {
            get {
                return _camIDOut;
            }
            set {
                if (_camIDOut == value) return;
                _camIDOut = value;
                OnPropertyChanged("CamIDOut");
                OnPropertyChanged("IsCamInCamOutEqual");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Raised from both camera setters so bindings update whichever side changes; two null IDs
        /// also count as equal.
        /// </summary>
        public bool IsCamInCamOutEqual {
            get {
                return CamIDIn == CamIDOut;
            }
        }

        protected bool _isTwoCamOneGate = false;
        public bool IsTwoCamOneGate {
            get {
                return _isTwoCamOneGate;
            }
            set {
                if (_isTwoCamOneGate == value) return;
                _isTwoCamOneGate = value;
                OnPropertyChanged("IsTwoCamOneGate");
                ReGenerateContent();
            }
        }

        protected bool _isMinDuration = false;
        public bool IsMinDuration {
            get {
                return _isMinDuration;
            }
            set {
                if (_isMinDuration == value) return;
                _isMinDuration = value;
                OnPropertyChanged("IsMinDuration");
                ReGenerateContent();
            }
        }

        protected bool _isMaxDuration = false;
        public bool IsMaxDuration {
            get {
                return _isMaxDuration;
            }
            set {
                if (_isMaxDuration == value) return;
                _isMaxDuration = value;
                OnPropertyChanged("IsMaxDuration");
                ReGenerateContent();
            }
        }

        protected bool _isIgnoreRegion = false;
        public bool IsIgnoreRegion {
            get {
                return _isIgnoreRegion;
            }
            set {
                if (_isIgnoreRegion == value) return;
                _isIgnoreRegion = value;
                OnPropertyChanged("IsIgnoreRegion");
                ReGenerateContent();
            }
        }

        protected bool _isIgnoreUnknown = false;
        public bool IsIgnoreUnknown {
            get {
                return _isIgnoreUnknown;
            }
            set {
                if (_isIgnoreUnknown == value) return;
                _isIgnoreUnknown = value;
                OnPropertyChanged("IsIgnoreUnknown");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// MinDuration and MaxDuration stay zero for loaded content whose flag is off, and start at
        /// 20 minutes and one hour for new content.
        /// </summary>
        protected TimeSpan _minDuration;
        public TimeSpan MinDuration {
            get {
                return _minDuration;
            }
            set {
                if (_minDuration == value) return;
                _minDuration = value;
                OnPropertyChanged("MinDuration");
                ReGenerateContent();
            }
        }

        protected TimeSpan _maxDuration;
        public TimeSpan MaxDuration {
            get {
                return _maxDuration;
            }
            set {
                if (_maxDuration == value) return;
                _maxDuration = value;
                OnPropertyChanged("MaxDuration");
                ReGenerateContent();
            }
        }

        /// <summary>
        /// Cuts the first "&lt;Report" ... "&lt;/Report&gt;" span out of str by plain text search.
        /// The closing tag is searched after the opening one, and 9 is the length of
        /// "&lt;/Report&gt;". For "ab&lt;Report x='1'&gt;t&lt;/Report&gt;cd", start is 2, end is
        /// 17, and Substring(2, 24) gives "&lt;Report x='1'&gt;t&lt;/Report&gt;". Returns false and
        /// leaves domReport untouched when either tag is missing.
        /// </summary>
        protected bool FindReport(string str, ref string domReport) {
            int start = str.IndexOf("<Report");
            if (start < 0)
                return false;
            int end = str.IndexOf("</Report", start);
            if (end < 0)
                return false;
            int len = "Report".Length + 3;
            domReport = str.Substring(start, end + len - start);
            return true;
        }

        /// <summary>
        /// Set once a fragment is found, even if parsing it then fails; together with
        /// IsServerCreated, it makes GenerateContent splice into the original text instead of
        /// returning the bare fragment.
        /// </summary>
        private bool _isFindedReport = false;
        private string _initialXmlсontent = null;
        /// <summary>
        /// Returns false for null content or when no fragment is found; otherwise it remembers the
        /// fragment for later replacement and returns the result of LoadXML.
        /// </summary>
        protected bool Load(string сontent) {
            if (сontent == null)
                return false;
            string reportContentDOM = "";
            if (!FindReport(сontent, ref reportContentDOM))
                return false;
            _initialXmlсontent = reportContentDOM;
            _isFindedReport = true;
            return LoadXML(reportContentDOM);
        }

        protected bool _isLoadInProcess = false;
        protected bool LoadXML(string xmlсontent) {
            XmlReader reader = null;
            try {
                bool isLoaded = false;
                XmlReaderSettings settings = new XmlReaderSettings();
                // Fragment conformance lets the reader accept a bare Report element that is not a
                // full document.
                settings.ConformanceLevel = ConformanceLevel.Fragment;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                reader = XmlReader.Create(new StringReader(xmlсontent), settings);
                // Each setter below would call ReGenerateContent; this flag suppresses that until
                // every attribute has been read.
                _isLoadInProcess = true;
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Report") {
                        CamIDIn = reader.GetAttribute("camid_in");
                        CamIDOut = reader.GetAttribute("camid_out");
                        // Boolean.Parse accepts the "True"/"False" text written by
                        // GenerateContent; a missing or malformed attribute throws, which the
                        // catch below logs before returning false.
                        IsTwoCamOneGate = Boolean.Parse(reader.GetAttribute("is_two_cam_one_gate"));
                        IsMinDuration = Boolean.Parse(reader.GetAttribute("is_min_duration"));
                        if (IsMinDuration) {
                            // Durations are stored as TimeSpan ticks, e.g. 20 minutes is
                            // 12000000000. The attribute is read only when its flag is true,
                            // matching GenerateContent, which writes it only then.
                            MinDuration = new TimeSpan(long.Parse(reader.GetAttribute("min_duration")));
                        }
                        IsMaxDuration = Boolean.Parse(reader.GetAttribute("is_max_duration"));
                        if (IsMaxDuration) {
                            MaxDuration = new TimeSpan(long.Parse(reader.GetAttribute("max_duration")));
                        }
                        IsIgnoreRegion = Boolean.Parse(reader.GetAttribute("is_ignore_region"));
                        IsIgnoreUnknown = Boolean.Parse(reader.GetAttribute("is_ignore_unknown"));
                        // Count and start time go through tolerant parsers that keep the current
                        // value on blank or bad input, unlike the flags above.
                        GetCount(reader.GetAttribute("count"));
                        Period = IPR_TimePeriodFromString(reader.GetAttribute("period"));
                        GetStartDayTime(reader.GetAttribute("startdaytime"));
                        // The element's text content becomes the template.
                        TemplateContent = reader.ReadString();
                        isLoaded = true;
                    }
                }
                _isLoadInProcess = false;
                // One regeneration with all loaded values; it also runs when no Report element was
                // found.
                ReGenerateContent();
                return isLoaded;
            }
            catch (Exception ex) {
                Log.Error(ex.Message);
                return false;
            }
            finally {
                if (reader != null) {
                    reader.Close();
                }
            }

        }

        /// <summary>
        /// Serialises the current settings into one Report element with attributes, followed by the
        /// template as escaped text. Booleans are written as True/False, durations as ticks only
        /// when enabled, and startdaytime zero-padded, e.g. hour 7 and minute 5 give "07:05". For
        /// server-created content with a found fragment, the old fragment is replaced inside
        /// _initialContent and the whole text is returned; otherwise only the fragment is returned.
        /// </summary>
        public string GenerateContent() {

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.OmitXmlDeclaration = true;
            StringWriter stringWriter;
            using (stringWriter = new StringWriter()) {
                XmlWriter writer;
                using (writer = XmlWriter.Create(stringWriter, settings)) {
                    writer.WriteStartElement("Report");

                    writer.WriteAttributeString("camid_in", CamIDIn);
                    writer.WriteAttributeString("camid_out", CamIDOut);
                    writer.WriteAttributeString("is_two_cam_one_gate", IsTwoCamOneGate.ToString());
                    writer.WriteAttributeString("is_min_duration", IsMinDuration.ToString());
                    if (IsMinDuration) {
                        writer.WriteAttributeString("min_duration", MinDuration.Ticks.ToString());
                    }
                    writer.WriteAttributeString("is_max_duration", IsMaxDuration.ToString());
                    if (IsMaxDuration) {
                        writer.WriteAttributeString("max_duration", MaxDuration.Ticks.ToString());
                    }
                    writer.WriteAttributeString("is_ignore_region", IsIgnoreRegion.ToString());
                    writer.WriteAttributeString("is_ignore_unknown", IsIgnoreUnknown.ToString());
                    writer.WriteAttributeString("period", PeriodToString(Period));
                    writer.WriteAttributeString("count", Count.ToString());
                    writer.WriteAttributeString("startdaytime", string.Format("{0:D2}:{1:D2}", StartDayHour, StartDayMin));

                    writer.WriteString(TemplateContent);

                    writer.WriteEndElement();

                    writer.Close();
                }
                string reportContentDOM = stringWriter.ToString();
                // The stored fragment is updated after each replacement, because the next call
                // searches for the text written this time.
                if (_isFindedReport && IsServerCreated) {
                    _initialContent = _initialContent?.Replace(_initialXmlсontent, reportContentDOM);
                    _initialXmlсontent = reportContentDOM;
                    return _initialContent;
                } else {
                    return reportContentDOM;
                }
            }

        }

        /// <summary>
        /// Skipped during LoadXML, which regenerates once all values are set.
        /// </summary>
        protected void ReGenerateContent() {
            if (_isLoadInProcess)
                return;
            GeneratedContent = GenerateContent();
        }

        /// <summary>
        /// Inverse of IPR_TimePeriodFromString for the four known periods; any other value is
        /// written as a marker string that reading maps back to DAYS.
        /// </summary>
        public string PeriodToString(IPR_TimePeriod period) {
            switch (period) {
                case IPR_TimePeriod.HOURS: { return "HOURS"; }
                case IPR_TimePeriod.DAYS: { return "DAYS"; }
                case IPR_TimePeriod.WEEKS: { return "WEEKS"; }
                case IPR_TimePeriod.MONTHS: { return "MONTHS"; }
                default: { return "default_IPR_TimePeriod"; }
            }
        }

        /// <summary>
        /// Unknown, missing or null strings all fall back to DAYS, the same as the field default.
        /// </summary>
        public IPR_TimePeriod IPR_TimePeriodFromString(string periodstr) {

            switch (periodstr) {
                case "DAYS": return IPR_TimePeriod.DAYS;
                case "WEEKS": return IPR_TimePeriod.WEEKS;
                case "MONTHS": return IPR_TimePeriod.MONTHS;
                case "HOURS": return IPR_TimePeriod.HOURS;
                default: return IPR_TimePeriod.DAYS;
            }
        }

        /// <summary>
        /// Parses "HH:MM" from the startdaytime attribute. Each part is parsed on its own, and a
        /// bad part leaves that value unchanged: "20:00" sets 20 and 0, "7:xx" sets only the hour,
        /// and a blank or colonless string changes nothing.
        /// </summary>
        public void GetStartDayTime(string str) {
            if (String.IsNullOrWhiteSpace(str)) return;
            var spwn = str.Split(new[] { ':' });
            if (spwn.Count() < 2) return;

            int val;
            if (int.TryParse(spwn[0], out val)) {
                StartDayHour = val;
            }
            if (int.TryParse(spwn[1], out val)) {
                StartDayMin = val;
            }
        }

        /// <summary>
        /// Keeps only entries of the combined camera list whose Server.ID matches this server's ID,
        /// building a new list each time.
        /// </summary>
        private void UpdateDevices() {
            Devices = Server.Main.CombinedCameraPlateList.Where(x => x.Server.ID == Server.ID).ToList();
        }
        private void CombinedCameraPlateList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            UpdateDevices();
        }

        /// <summary>
        /// Leaves Count unchanged when the attribute is missing, blank or not an integer.
        /// </summary>
        private void GetCount(string str) {
            if (String.IsNullOrWhiteSpace(str)) return;
            int val;
            if (int.TryParse(str, out val)) {
                Count = val;
            }
        }
    }
}
