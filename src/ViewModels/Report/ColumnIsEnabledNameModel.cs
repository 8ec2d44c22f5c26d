/*
 * A plain model holds a report column's enabled flag, display name and column kind. The view-model
 * wraps that same instance, writes each setter straight through to it and raises a change
 * notification only when the value differs. Since Model returns the wrapped reference, edits made
 * through the view-model are seen by any other holder of that model.
 */
namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class ColumnIsEnabledNameModel
  {
    public ColumnIsEnabledNameModel()
    {
    }

    public ColumnIsEnabledNameModel(bool isenabled, EReportColumn columnType, string name)
    {
      IsEnabled = isenabled;
      Name = name;
      ColumnType = columnType;
    }

    public bool IsEnabled { get; set; }
    public string Name { get; set; }
    public EReportColumn ColumnType { get; set; }
  }



  public class ColumnIsEnabledNameVM : ViewModelBaseNoDisposable
  {
    protected ColumnIsEnabledNameModel _model;
    public ColumnIsEnabledNameVM(ColumnIsEnabledNameModel model)
    {
      // Rejects a null model up front, because every property accessor below dereferences _model.
      if (model == null)
      {
        Log.Error("Параметр model == null");
        throw new System.ArgumentNullException("model");
      }
      _model = model;
    }
    public ColumnIsEnabledNameModel Model { get { return _model; } }

    public bool IsEnabled
    {
      get { return _model.IsEnabled; }
      set
      {
        // The equality guard keeps bindings from receiving a notification when a value is re-set
        // unchanged.
        if (_model.IsEnabled == value)
          return;
        _model.IsEnabled = value;
        OnPropertyChanged("IsEnabled");
      }
    }

    public string Name
    {
      get { return _model.Name; }
      set
      {
        if (_model.Name == value)
          return;
        _model.Name = value;
        OnPropertyChanged("Name");
      }
    }

    public EReportColumn ColumnType
    {
      get { return _model.ColumnType; }
      set
      {
        if (_model.ColumnType == value)
          return;
        _model.ColumnType = value;
        OnPropertyChanged("ColumnType");
      }
    }
  }

}
