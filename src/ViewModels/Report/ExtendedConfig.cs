/*
 * Holds extended report options as public fields that XmlSerializer writes and reads. Each
 * TimeSpan limit is ignored directly and travels through a string property stored as an
 * xs:duration attribute. The defaults are a 20 minute minimum, a 1 hour maximum and region
 * ignoring switched on.
 */
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ExtendedConfig
  {
    public EReportType Type;
    public string DisplayName;

    public bool IsReportMinDuration;
    [XmlIgnore]
    public System.TimeSpan ReportMinDuration;
    /// <summary>
    /// XmlConvert writes a TimeSpan in ISO 8601 duration form, so 20 minutes becomes "PT20M". A
    /// malformed attribute makes ToTimeSpan throw, which fails the whole deserialization.
    /// </summary>
    [XmlAttribute("ReportMinDuration", DataType = "duration")]
    public string XmlReportMinDuration
    {
      get { return System.Xml.XmlConvert.ToString(ReportMinDuration); }
      set { ReportMinDuration = System.Xml.XmlConvert.ToTimeSpan(value); }
    }

    public bool IsReportMaxDuration;
    [XmlIgnore]
    public System.TimeSpan ReportMaxDuration;
    [XmlAttribute("ReportMaxDuration", DataType = "duration")]
    public string XmlReportMaxDuration
    {
      get { return System.Xml.XmlConvert.ToString(ReportMaxDuration); }
      set { ReportMaxDuration = System.Xml.XmlConvert.ToTimeSpan(value); }
    }

    public bool IsReportIgnoreUnknown;
    public bool IsReportIgnoreRegion = true;
    public bool IsTwoCamOneGate;

    public ExtendedConfig()
    {
      ReportMinDuration = new System.TimeSpan(0, 20, 0);
      ReportMaxDuration = new System.TimeSpan(1, 0, 0);
    }
  }
}
