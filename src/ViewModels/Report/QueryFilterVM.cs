/*
 * Ties one report's query, filter and, in the subclass, extended view-models together and persists
 * their configs as XML. Each config lives in its own file, named from one base name plus "_Q.xml",
 * "_F.xml" or "_E.xml". The constructor loads each config and builds the child view-model around
 * it, passing itself as parent so the children can reach each other and the shared
 * GeneralReportDuration. SaveConfig writes the same config objects back. Loading falls back to a
 * default config when the file is missing or unreadable, and saving only logs errors.
 */
using System;
using System.IO;
using System.Windows.Input;
using System.Xml.Serialization;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{
  public class QueryFilterVM : ViewModelBaseNoDisposable
  {
    protected string _configFileName = "";
    protected ConfigPath _configPath = new ConfigPath(true);
    DelegateCommand _resetFilterCommand;
    protected bool _isShowQuery = true;

    public QueryFilterVM(MainViewModel mainVM, string configFileName, EReportType type, GeneralReportDurationVM generalReportDuration)
    {
      if (mainVM == null)
      {
        Log.Error("Параметр mainVM == null");
        throw new ArgumentNullException("mainVM");
      }

      if (generalReportDuration == null)
      {
        Log.Error("Параметр generalReportDuration == null");
        throw new ArgumentNullException("generalReportDuration");
      }


      MainVM = mainVM;
      GeneralReportDuration = generalReportDuration;
      // Not null-checked: a null base name concatenates as empty, giving file names such as
      // "_Q.xml".
      _configFileName = configFileName;

      // QueryVM is built first, so while it is being constructed FilterVM is still null. Subclass
      // members such as ExtendedVM stay null until the whole base constructor has finished.
      QueryVM = new ReportQueryVM(mainVM, LoadQueryConfig(), type, this);
      FilterVM = new ReportFilterVM(mainVM, LoadFilterConfig(), type, this);
    }

    public GeneralReportDurationVM GeneralReportDuration { get; private set; }
    public MainViewModel MainVM { get; private set; }

    public ReportQueryVM QueryVM { get; protected set; }
    public ReportFilterVM FilterVM { get; protected set; }

    public bool IsShowQuery
    {
      get { return _isShowQuery; }
      set
      {
        if (_isShowQuery == value)
          return;
        _isShowQuery = value;
        OnPropertyChanged("IsShowQuery");
      }
    }

    /// <summary>
    /// Returns a fresh QueryConfig when the file does not exist. On any I/O or deserialization
    /// error it logs the message and returns defaults instead of throwing, so construction can go
    /// ahead with a corrupt file.
    /// </summary>
    public QueryConfig LoadQueryConfig()
    {
      try
      {
        string fileName = _configFileName + "_Q.xml";
        XmlSerializer reader = new XmlSerializer(typeof(QueryConfig));
        if (!File.Exists(_configPath.FullConfigName(fileName)))
          return new QueryConfig();
        QueryConfig qcfg;
        using (TextReader textReader = new StreamReader(_configPath.FullConfigName(fileName)))
          qcfg = (QueryConfig)reader.Deserialize(textReader);
        return qcfg;
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
        return new QueryConfig();
      }
    }


    /// <summary>
    /// Same pattern as LoadQueryConfig, for the "_F.xml" file and FilterConfig defaults.
    /// </summary>
    public FilterConfig LoadFilterConfig()
    {
      try
      {
        string fileName = _configFileName + "_F.xml";
        XmlSerializer reader = new XmlSerializer(typeof(FilterConfig));
        if (!File.Exists(_configPath.FullConfigName(fileName)))
          return new FilterConfig();
        FilterConfig fcfg;
        using (TextReader textReader = new StreamReader(_configPath.FullConfigName(fileName)))
          fcfg = (FilterConfig)reader.Deserialize(textReader);
        return fcfg;
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
        return new FilterConfig();
      }
    }



    /// <summary>
    /// StreamWriter replaces any existing "_Q.xml" file. Exceptions are logged and swallowed, so
    /// callers cannot tell whether the save succeeded.
    /// </summary>
    public void SaveQueryConfig(QueryConfig qconfig)
    {
      try
      {
        string fileName = _configFileName + "_Q.xml";
        XmlSerializer writer = new XmlSerializer(typeof(QueryConfig));
        TextWriter textWriter = new StreamWriter(_configPath.FullConfigName(fileName));
        writer.Serialize(textWriter, qconfig);
        textWriter.Close();
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
      }
    }

    /// <summary>
    /// Same pattern as SaveQueryConfig, for the filter's "_F.xml" file.
    /// </summary>
    public void SaveFilterConfig(FilterConfig qconfig)
    {
      try
      {
        string fileName = _configFileName + "_F.xml";
        XmlSerializer writer = new XmlSerializer(typeof(FilterConfig));
        TextWriter textWriter = new StreamWriter(_configPath.FullConfigName(fileName));
        writer.Serialize(textWriter, qconfig);
        textWriter.Close();
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
      }
    }

    /// <summary>
    /// Saves the live Config objects owned by the child view-models, so any edits made through
    /// their setters are persisted. It is virtual so the extended subclass can append its own file.
    /// </summary>
    public virtual void SaveConfig()
    {
      SaveQueryConfig(QueryVM.Config);
      SaveFilterConfig(FilterVM.Config);
    }

    public ICommand ResetFilterCommand
    {
      get
      {
        // The command is created on first access and reused afterwards, so bindings always get the
        // same instance.
        if (_resetFilterCommand == null)
          _resetFilterCommand = new DelegateCommand(ResetFilter);
        return _resetFilterCommand;
      }
    }

    /// <summary>
    /// Restores the filter defaults while suppressing the per-setter refresh, then refreshes once
    /// at the end. Without the flag, each changed flag would trigger its own list and statistics
    /// refresh.
    /// </summary>
    public void ResetFilter()
    {
      FilterVM.IsSkipRefreshFilter = true;
      FilterVM.IsDurationFrom = false;
      FilterVM.IsDurationTo = false;
      FilterVM.DurationFrom = new TimeSpan();
      FilterVM.DurationTo = new TimeSpan(1, 0, 0);
      FilterVM.IsFrom = false;
      // Date bounds are reset to the query's range rather than cleared, so turning IsFrom or IsTo
      // back on starts from the queried period.
      FilterVM.From = QueryVM.From;
      FilterVM.IsTo = false;
      FilterVM.To = QueryVM.To;
      FilterVM.PlateWithoutRegion = "";
      FilterVM.Region = "";
      FilterVM.IsSkipRefreshFilter = false;
      FilterVM.RefreshFilter();
    }


  }


  public class QueryFilterExtendedVM : QueryFilterVM
  {
    public QueryFilterExtendedVM(MainViewModel mainVM, string configFileName, EReportType type, GeneralReportDurationVM generalReportDuration) : base(mainVM, configFileName, type, generalReportDuration)
    {
      // Runs after the base constructor has already loaded and built the query and filter
      // view-models.
      ExtendedVM = new ReportExtendedVM(mainVM, LoadExtendedConfig(), type, this);
    }

    public ReportExtendedVM ExtendedVM { get; protected set; }

    /// <summary>
    /// Same load pattern as the base class, for the "_E.xml" file.
    /// </summary>
    public ExtendedConfig LoadExtendedConfig()
    {
      try
      {
        string fileName = _configFileName + "_E.xml";
        XmlSerializer reader = new XmlSerializer(typeof(ExtendedConfig));
        if (!File.Exists(_configPath.FullConfigName(fileName)))
          return new ExtendedConfig();
        ExtendedConfig fcfg;
        using (TextReader textReader = new StreamReader(_configPath.FullConfigName(fileName)))
          fcfg = (ExtendedConfig)reader.Deserialize(textReader);
        return fcfg;
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
        return new ExtendedConfig();
      }
    }

    public void SaveExtendedConfig(ExtendedConfig econfig)
    {
      try
      {
        string fileName = _configFileName + "_E.xml";
        XmlSerializer writer = new XmlSerializer(typeof(ExtendedConfig));
        TextWriter textWriter = new StreamWriter(_configPath.FullConfigName(fileName));
        writer.Serialize(textWriter, econfig);
        textWriter.Close();
      }
      catch (Exception exception)
      {
        Log.Error(exception.Message);
      }
    }

    /// <summary>
    /// Saves the query, filter and extended configs in that order. Each write catches its own
    /// errors, so one failure does not stop the others.
    /// </summary>
    public override void SaveConfig()
    {
      base.SaveConfig();
      SaveExtendedConfig(ExtendedVM.Config);
    }
  }
}
