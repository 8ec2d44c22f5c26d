namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  /// <summary>
  /// Serialized to "&lt;name&gt;_Q.xml" by QueryFilterVM: the report's entry and exit cameras, period and whether
  /// plates marked not authentic are loaded.
  /// </summary>
  public class QueryConfig
  {
    public EReportType Type;
    public string DisplayName;

    public string CamIDIn;
    public string CamIDOut;

    public System.DateTime From;
    public System.DateTime To;

    public bool NotAuthentic;
  }
}
