/*
 * Exposes an ExtendedConfig to bindings. Each setter writes into the shared config object, which
 * the parent later saves, and raises a notification only on a real change. IsTwoCamOneGate also
 * depends on the parent's query camera selection. ReportQueryVM prompts it through
 * RefreshIsTwoCamOneGate whenever either camera changes.
 */
using System;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ReportExtendedVM : ViewModelBaseNoDisposable
  {
    protected ExtendedConfig _config;

    public ReportExtendedVM(MainViewModel mainVM, ExtendedConfig config, EReportType type, QueryFilterVM parent)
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
      // The report type passed in overrides whatever type the loaded file held.
      Type = type;
      // The parent is not null-checked, yet the IsTwoCamOneGate getter dereferences
      // ParentQueryFilter.QueryVM, so that property needs a parent with QueryVM already set.
      ParentQueryFilter = parent;
    }

    public ExtendedConfig Config { get { return _config; } }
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

    public bool IsReportMinDuration
    {
      get { return _config.IsReportMinDuration; }
      set
      {
        if (_config.IsReportMinDuration == value)
          return;
        _config.IsReportMinDuration = value;
        OnPropertyChanged("IsReportMinDuration");
      }
    }

    public TimeSpan ReportMinDuration
    {
      get { return _config.ReportMinDuration; }
      set
      {
        if (_config.ReportMinDuration == value)
          return;
        _config.ReportMinDuration = value;
        OnPropertyChanged("ReportMinDuration");
      }
    }

    public bool IsReportMaxDuration
    {
      get { return _config.IsReportMaxDuration; }
      set
      {
        if (_config.IsReportMaxDuration == value)
          return;
        _config.IsReportMaxDuration = value;
        OnPropertyChanged("IsReportMaxDuration");
      }
    }

    public TimeSpan ReportMaxDuration
    {
      get { return _config.ReportMaxDuration; }
      set
      {
        if (_config.ReportMaxDuration == value)
          return;
        _config.ReportMaxDuration = value;
        OnPropertyChanged("ReportMaxDuration");
      }
    }

    public bool IsReportIgnoreRegion
    {
      get { return _config.IsReportIgnoreRegion; }
      set
      {
        if (_config.IsReportIgnoreRegion == value)
          return;
        _config.IsReportIgnoreRegion = value;
        OnPropertyChanged("IsReportIgnoreRegion");
      }
    }

    /// <summary>
    /// Reports false while the query's in and out cameras are the same object, including both being
    /// null, but leaves the stored flag untouched. The saved choice reappears once the cameras
    /// differ. The setter compares against the stored flag, not the displayed value.
    /// </summary>
    public bool IsTwoCamOneGate
    {
      get { if (ParentQueryFilter.QueryVM.IsCamInCamOutEqual) return false; return _config.IsTwoCamOneGate; }
      set
      {
        if (_config.IsTwoCamOneGate == value)
          return;
        _config.IsTwoCamOneGate = value;
        OnPropertyChanged("IsTwoCamOneGate");
      }
    }

    /// <summary>
    /// No setter runs when the cameras change, so this raises the notification by hand to make
    /// bindings re-read the camera-dependent getter.
    /// </summary>
    public void RefreshIsTwoCamOneGate()
    {
      OnPropertyChanged("IsTwoCamOneGate");
    }

    public bool IsReportIgnoreUnknown
    {
      get { return _config.IsReportIgnoreUnknown; }
      set
      {
        if (_config.IsReportIgnoreUnknown == value)
          return;
        _config.IsReportIgnoreUnknown = value;
        OnPropertyChanged("IsReportIgnoreUnknown");
      }
    }
  }
}
