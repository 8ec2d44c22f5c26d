/*
 * Exposes a QueryConfig to bindings: the in and out camera IDs, the date range and the
 * NotAuthentic flag. The IDs are persisted, while the camera view-models resolved from them are
 * held only through WeakReferences. A collected camera therefore reads as null until it is
 * resolved again. Changing either camera re-raises IsCamInCamOutEqual and asks the extended
 * view-model, if there is one, to re-evaluate IsTwoCamOneGate.
 */
using System;
using System.Xml.Serialization;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ReportQueryVM : ViewModelBaseNoDisposable
  {
    protected QueryConfig _config;
    /// <summary>
    /// Weak references keep this query from holding camera view-models alive. The getters return
    /// null once a target is collected.
    /// </summary>
    WeakReference _cameraPlateIn = new WeakReference(null);
    WeakReference _cameraPlateOut = new WeakReference(null);

    public ReportQueryVM(MainViewModel mainVM, QueryConfig config, EReportType type, QueryFilterVM parent)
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

    public QueryConfig Config { get { return _config; } }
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

    public CameraPlateVM CameraPlateIn
    {
      get { return _cameraPlateIn.Target as CameraPlateVM; }
      set
      {
        // There is no equality guard, so every assignment raises all three notifications. The
        // null-conditional chain does nothing when the parent is not a QueryFilterExtendedVM or
        // its ExtendedVM has not been built yet.
        _cameraPlateIn = new WeakReference(value);
        OnPropertyChanged("CameraPlateIn");
        OnPropertyChanged("IsCamInCamOutEqual");
        ((ParentQueryFilter as QueryFilterExtendedVM)?.ExtendedVM)?.RefreshIsTwoCamOneGate();
      }
    }

    public string CamIDIn
    {
      get { return _config.CamIDIn; }
      set
      {
        // The lookup runs before the checks, so re-setting the same ID re-resolves the camera. A
        // null ID is also looked up but never stored, leaving the previous ID in the config.
        CameraPlateIn = MainVM.GetCameraPlateByID(value);
        if (_config.CamIDIn == value)
          return;
        if (value == null)
          return;
        _config.CamIDIn = value;
        OnPropertyChanged("CamIDIn");
      }
    }

    public void RefreshCameraPlateIn()
    {
      // Self-assignment re-runs the lookup. Because the ID is unchanged, only the camera and
      // IsCamInCamOutEqual notifications fire, not CamIDIn.
      CamIDIn = CamIDIn;
    }

    public CameraPlateVM CameraPlateOut
    {
      get { return _cameraPlateOut.Target as CameraPlateVM; }
      set
      {
        _cameraPlateOut = new WeakReference(value);
        OnPropertyChanged("CameraPlateOut");
        OnPropertyChanged("IsCamInCamOutEqual");
        ((ParentQueryFilter as QueryFilterExtendedVM)?.ExtendedVM)?.RefreshIsTwoCamOneGate();
      }
    }

    public string CamIDOut
    {
      get { return _config.CamIDOut; }
      set
      {
        CameraPlateOut = MainVM.GetCameraPlateByID(value);
        if (_config.CamIDOut == value)
          return;
        if (value == null)
          return;
        _config.CamIDOut = value;
        OnPropertyChanged("CamIDOut");
      }
    }

    public void RefreshCameraPlateOut()
    {
      CamIDOut = CamIDOut;
    }

    /// <summary>
    /// This is a reference comparison, so it is also true when both cameras are null, for example
    /// before any lookup or after both weak targets are collected.
    /// </summary>
    public bool IsCamInCamOutEqual { get { return CameraPlateIn == CameraPlateOut; } }

    /// <summary>
    /// ResetFilter copies From and To into the filter's date bounds.
    /// </summary>
    public DateTime From
    {
      get { return _config.From; }
      set
      {
        if (_config.From == value)
          return;
        _config.From = value;
        OnPropertyChanged("From");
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
        OnPropertyChanged("To");
      }
    }

    public bool NotAuthentic
    {
      get { return _config.NotAuthentic; }
      set
      {
        if (_config.NotAuthentic == value)
          return;
        _config.NotAuthentic = value;
        OnPropertyChanged("NotAuthentic");
      }
    }
  }
}
