using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  /// <summary>
  /// Duration-of-presence report: pairs the entry and exit readings of each plate into rows, under the extended
  /// options of its query filter, and shows the rows its filter lets through.
  /// </summary>
  public class GeneralReportDurationVM : ViewModelBaseNoDisposable
  {
    protected List<PlateItemVM> _plateList = new List<PlateItemVM>();
    protected ReportPlateListView _combinedReportPlateList;
    protected string _simplyStatistic = "";

    public GeneralReportDurationVM(MainViewModel mainVM, string configFileName, EReportType type)
    {
      DurationOfPresenceQueryFilter = new QueryFilterExtendedVM(mainVM, configFileName, type, this);
      SetCombinedReportPlateList(new List<PlateReportItem2VM>());
    }

    public QueryFilterExtendedVM DurationOfPresenceQueryFilter { get; private set; }
    public ReportPlateListView CombinedReportPlateList { get { return _combinedReportPlateList; } }

    /// <summary>
    /// Rows shown, rows with both entry and exit, and their mean stay.
    /// </summary>
    public string SimplyStatistic
    {
      get { return _simplyStatistic; }
      protected set
      {
        if (_simplyStatistic == value)
          return;
        _simplyStatistic = value;
        OnPropertyChanged("SimplyStatistic");
      }
    }

    /// <summary>
    /// Loads on a worker thread the plates of the entry and exit cameras in the period of param, both cameras at
    /// once, each plate marked with its camera's direction; the report is then built on the UI thread.
    /// </summary>
    public void AsyncReportSearch(IPR_GetPlateListParam param)
    {
      ReportQueryVM query = DurationOfPresenceQueryFilter.QueryVM;
      var cams = new List<Tuple<CameraPlateVM, IPR_PlateDirection>>();
      if (query.CameraPlateIn != null)
        cams.Add(Tuple.Create(query.CameraPlateIn, IPR_PlateDirection.PD_IN));
      if (query.CameraPlateOut != null && query.CameraPlateOut != query.CameraPlateIn)
        cams.Add(Tuple.Create(query.CameraPlateOut, IPR_PlateDirection.PD_OUT));
      if (cams.Count == 0)
      {
        JournalList.Warning("Не выбраны камеры въезда и выезда для отчета", true);
        return;
      }
      var localparam = (IPR_GetPlateListParam)HelperFunc.CloneObj(param);
      bool notAuthentic = query.NotAuthentic;
      new Thread(() =>
      {
        try
        {
          Task<List<PlateItemVM>>[] tasks = cams.Select(cam => Task.Run(() =>
          {
            List<IPR_PlateItem> plates = cam.Item1.GetPlateList(cam.Item1.Server.ThriftServiceManager.CreateNewSession(), localparam, notAuthentic, true);
            return plates == null ? new List<PlateItemVM>() : plates.Select(p => new PlateItemVM(p, cam.Item1, cam.Item2)).ToList();
          })).ToArray();
          Task.WaitAll(tasks);
          List<PlateItemVM> list = tasks.SelectMany(t => t.Result).ToList();
          HelperFunc.RunInDispatcher(() => GenerateBoxReportPlateList(list));
        }
        catch (Exception e)
        {
          Log.Error(e.Message);
        }
      }).Start();
    }

    /// <summary>
    /// Builds the report again from the plates last loaded, as the options now stand.
    /// </summary>
    public void ReGenerateReport()
    {
      GenerateBoxReportPlateList(_plateList);
    }

    /// <summary>
    /// Builds the rows, oldest plate first: a reading goes to the open row of its number, or opens a new row once that
    /// row closes.
    /// </summary>
    public void GenerateBoxReportPlateList(List<PlateItemVM> list)
    {
      _plateList = new List<PlateItemVM>(list);
      ReportExtendedVM ext = DurationOfPresenceQueryFilter.ExtendedVM;
      TimeSpan minDuration = ext.IsReportMinDuration ? ext.ReportMinDuration : TimeSpan.Zero;
      TimeSpan maxDuration = ext.IsReportMaxDuration ? ext.ReportMaxDuration : TimeSpan.Zero;
      bool ignoreUnknown = ext.IsReportIgnoreUnknown;
      var rows = new List<PlateReportItem2VM>();
      var openRows = new Dictionary<string, PlateReportItem2VM>();
      foreach (PlateItemVM plate in _plateList.OrderBy(p => p.Time))
      {
        IPR_PlateDirection direction = ext.IsTwoCamOneGate ? plate.CamDirection : plate.ReportDirection;
        string number = ext.IsReportIgnoreRegion ? plate.PlateWithoutRegion : plate.GetPlate(false, true);
        PlateReportItem2VM row;
        if (openRows.TryGetValue(number, out row))
        {
          PlateReportSetResultType result = direction == IPR_PlateDirection.PD_IN ? row.CheckSetIn(plate, minDuration, ignoreUnknown)
            : direction == IPR_PlateDirection.PD_OUT ? row.CheckSetOut(plate, minDuration, maxDuration, ignoreUnknown)
            : row.CheckSetUnknown(plate, minDuration, maxDuration, ignoreUnknown);
          if (result != PlateReportSetResultType.PRTSR_CLOSE)
            continue;
          openRows.Remove(number);
        }
        if (ignoreUnknown && direction != IPR_PlateDirection.PD_IN && direction != IPR_PlateDirection.PD_OUT)
          continue;
        row = new PlateReportItem2VM(plate, direction);
        openRows[number] = row;
        rows.Add(row);
      }
      SetCombinedReportPlateList(rows);
    }

    protected void SetCombinedReportPlateList(List<PlateReportItem2VM> rows)
    {
      var view = new ReportPlateListView(rows);
      view.Filter = FilterItems;
      _combinedReportPlateList = view;
      OnPropertyChanged("CombinedReportPlateList");
      RefreshSimplyStatistic();
    }

    /// <summary>
    /// A row passes when its main plate holds the filter's number (in Latin letters) and has its region, its
    /// time is within the enabled date bounds and its stay within the enabled duration bounds.
    /// </summary>
    protected bool FilterItems(object obj)
    {
      var row = obj as PlateReportItem2VM;
      if (row == null || row.Plate == null)
        return false;
      ReportFilterVM filter = DurationOfPresenceQueryFilter.FilterVM;
      PlateItemVM plate = row.Plate;
      if (!string.IsNullOrEmpty(filter.PlateWithoutRegion) &&
          !plate.PlateWithoutRegion.Contains(PlateTransliteration.Rus2Lat(filter.PlateWithoutRegion)))
        return false;
      if (!string.IsNullOrEmpty(filter.Region) && plate.Region != filter.Region)
        return false;
      if ((filter.IsFrom && plate.Time < filter.From) || (filter.IsTo && plate.Time > filter.To))
        return false;
      return !(filter.IsDurationFrom && row.Duration < filter.DurationFrom) && !(filter.IsDurationTo && row.Duration > filter.DurationTo);
    }

    public void RefreshSimplyStatistic()
    {
      List<PlateReportItem2VM> shown = CombinedReportPlateList.ToList();
      List<PlateReportItem2VM> pairs = shown.Where(r => r.Type == PlateReportItem2Type.PRT_IN_OUT).ToList();
      TimeSpan mean = pairs.Count == 0 ? TimeSpan.Zero : TimeSpan.FromTicks((long)pairs.Average(r => r.Duration.Ticks));
      SimplyStatistic = string.Format("Записей: {0}, с въездом и выездом: {1}, средняя длительность: {2:dd\\.hh\\:mm\\:ss}", shown.Count, pairs.Count, mean);
    }
  }

  /// <summary>
  /// Filtered view over the report rows that also enumerates them typed.
  /// </summary>
  public class ReportPlateListView : ListCollectionView, IEnumerable<PlateReportItem2VM>
  {
    public ReportPlateListView(List<PlateReportItem2VM> rows) : base(rows)
    {
    }

    IEnumerator<PlateReportItem2VM> IEnumerable<PlateReportItem2VM>.GetEnumerator()
    {
      foreach (object row in (IEnumerable)this)
        yield return (PlateReportItem2VM)row;
    }
  }
}
