/*
 * Exposes a FilterConfig to bindings and keeps the displayed plate list in step with it. A change
 * to any enabling flag, plate text or region always calls RefreshFilter. A change to a bound value
 * refreshes only while its flag is on. RefreshFilter queues a refresh of the parent's combined
 * plate list and simple statistics on the dispatcher at Input priority. IsSkipRefreshFilter lets a
 * caller batch many changes into one refresh.
 */
using System;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ReportFilterVM : ViewModelBaseNoDisposable
  {
    protected FilterConfig _config;

    public ReportFilterVM(MainViewModel mainVM, FilterConfig config, EReportType type, QueryFilterVM parent)
    {
      if (mainVM == null)
      {
        Log.Error("Параметр mainVM == null");
        throw new ArgumentNullException("mainVM");
      }

      if (config == null)
      {
        Log.Error("Параметр config == null");
        throw new ArgumentNullException("config");
      }

      MainVM = mainVM;

      _config = config;
      Type = type;
      ParentQueryFilter = parent;
    }

    /// <summary>
    /// While true, RefreshFilter returns immediately. The caller must set it back to false and call
    /// RefreshFilter itself, as ResetFilter does.
    /// </summary>
    public bool IsSkipRefreshFilter;

    public FilterConfig Config { get { return _config; } }
    public QueryFilterVM ParentQueryFilter { get; protected set; }

    public MainViewModel MainVM { get; private set; }

    public EReportType Type
    {
      get { return _config.Type; }
      protected set
      {
        if (_config.Type == value)
          return;
        _config.Type = value;
        OnPropertyChanged("Type");
      }
    }

    public string DisplayName
    {
      get { return _config.DisplayName; }
      set
      {
        if (_config.DisplayName == value)
          return;
        _config.DisplayName = value;
        OnPropertyChanged("DisplayName");
      }
    }

    public string PlateWithoutRegion
    {
      get { return _config.PlateWithoutRegion; }
      set
      {
        // The guard compares the raw input with the stored uppercase text. Entering "ab" when "AB"
        // is stored therefore still stores "AB" and triggers a refresh.
        if (_config.PlateWithoutRegion == value)
          return;
        _config.PlateWithoutRegion = value.ToUpper();
        RefreshFilter();
        OnPropertyChanged("PlateWithoutRegion");
      }
    }

    public string Region
    {
      get { return _config.Region; }
      set
      {
        if (_config.Region == value)
          return;
        _config.Region = value;
        RefreshFilter();
        OnPropertyChanged("Region");
      }
    }

    public bool IsFrom
    {
      get { return _config.IsFrom; }
      set
      {
        if (_config.IsFrom == value)
          return;
        _config.IsFrom = value;
        RefreshFilter();
        OnPropertyChanged("IsFrom");
      }
    }

    public DateTime From
    {
      get { return _config.From; }
      set
      {
        if (_config.From == value)
          return;
        _config.From = value;
        // A new date matters only while the bound is enabled. If IsFrom is turned on later, its
        // own setter performs the refresh.
        if (IsFrom)
          RefreshFilter();
        OnPropertyChanged("From");
      }
    }

    public bool IsTo
    {
      get { return _config.IsTo; }
      set
      {
        if (_config.IsTo == value)
          return;
        _config.IsTo = value;
        RefreshFilter();
        OnPropertyChanged("IsTo");
      }
    }

    public DateTime To
    {
      get { return _config.To; }
      set
      {
        if (_config.To == value)
          return;
        _config.To = value;
        if (IsTo)
          RefreshFilter();
        OnPropertyChanged("To");
      }
    }

    public bool IsDurationFrom
    {
      get { return _config.IsDurationFrom; }
      set
      {
        if (_config.IsDurationFrom == value)
          return;
        _config.IsDurationFrom = value;
        RefreshFilter();
        OnPropertyChanged("IsDurationFrom");
      }
    }

    public TimeSpan DurationFrom
    {
      get { return _config.DurationFrom; }
      set
      {
        if (_config.DurationFrom == value)
          return;
        _config.DurationFrom = value;
        if (IsDurationFrom)
          RefreshFilter();
        OnPropertyChanged("DurationFrom");
      }
    }

    public bool IsDurationTo
    {
      get { return _config.IsDurationTo; }
      set
      {
        if (_config.IsDurationTo == value)
          return;
        _config.IsDurationTo = value;
        RefreshFilter();
        OnPropertyChanged("IsDurationTo");
      }
    }

    public TimeSpan DurationTo
    {
      get { return _config.DurationTo; }
      set
      {
        if (_config.DurationTo == value)
          return;
        _config.DurationTo = value;
        if (IsDurationTo)
          RefreshFilter();
        OnPropertyChanged("DurationTo");
      }
    }

    /// <summary>
    /// Returns early while the skip flag is set. Otherwise it only queues the work, so the refresh
    /// runs later on the dispatcher rather than inside the setter.
    /// </summary>
    public void RefreshFilter()
    {
      if (IsSkipRefreshFilter)
        return;
      HelperFunc.RunInDispatcher(() =>
      {
        // Checked inside the queued action, so it tests the state at the moment the refresh
        // actually runs.
        if (MainVM.PlateReaderViewerVM == null)
          return;
        ParentQueryFilter.GeneralReportDuration.CombinedReportPlateList.Refresh();
        ParentQueryFilter.GeneralReportDuration.RefreshSimplyStatistic();
      }, System.Windows.Threading.DispatcherPriority.Input);
    }

  }
}
