/*
 * Holds a report's filter settings for XML persistence. The date bounds and their flags are
 * XmlIgnore, so they are never saved and come back as defaults on each load. The plate text,
 * region and duration bounds are saved, with the durations stored as xs:duration attributes.
 * DurationTo starts at 1 hour and DurationFrom at zero.
 */
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class FilterConfig
  {
    public EReportType Type;
    public string DisplayName;

    public string PlateWithoutRegion;
    public string Region;

    /// <summary>
    /// Excluded from the file, so after loading IsFrom and IsTo are false and From and To are
    /// DateTime.MinValue until set in code.
    /// </summary>
    [XmlIgnore]
    public bool IsFrom;
    [XmlIgnore]
    public System.DateTime From;
    [XmlIgnore]
    public bool IsTo;
    [XmlIgnore]
    public System.DateTime To;

    public bool IsDurationFrom;
    [XmlIgnore]
    public System.TimeSpan DurationFrom;
    [XmlAttribute("DurationFrom", DataType = "duration")]
    public string XmlDurationFrom
    {
      get { return System.Xml.XmlConvert.ToString(DurationFrom); }
      set { DurationFrom = System.Xml.XmlConvert.ToTimeSpan(value); }
    }

    public bool IsDurationTo;
    [XmlIgnore]
    public System.TimeSpan DurationTo;
    [XmlAttribute("DurationTo", DataType = "duration")]
    public string XmlDurationTo
    {
      get { return System.Xml.XmlConvert.ToString(DurationTo); }
      set { DurationTo = System.Xml.XmlConvert.ToTimeSpan(value); }
    }

    public FilterConfig()
    {
      DurationTo = new System.TimeSpan(1, 0, 0);
    }
  }
}
