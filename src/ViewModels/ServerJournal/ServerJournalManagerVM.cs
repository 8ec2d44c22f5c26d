/*
 * Builds a filtered, merged journal of events fetched from every connected server for a chosen
 * time range and set of event types. The period picker, explicit From/To times and per-type
 * toggles shape the query, which AsyncSearch snapshots before handing it to a background thread.
 * That thread runs one task per server, nests child events under their parents, and then swaps in
 * a new collection view on the dispatcher. The log-level flags and the search text filter that
 * view on the client side, so changing them only refreshes it and never re-queries the servers.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels.ServerJournal
{
  /// <summary>
  /// View model behind the server journal screen; it needs a MainViewModel to know which servers
  /// are connected.
  /// </summary>
  public class ServerJournalManagerVM : ViewModelBaseNoDisposable
  {
    private ObservableCollection<ServerClientVM> _serverList = new ObservableCollection<ServerClientVM>();
    private ObservableCollection<IPR_ServerJournalEventType> _typeList = new ObservableCollection<IPR_ServerJournalEventType>();
    private bool _isSearchNotInProcess = true;
    /// <summary>
    /// The view starts empty and has no filter attached; SetСombinedJournalEventList replaces it
    /// after each search.
    /// </summary>
    private ICollectionView _combinedJournalEventList = CollectionViewSource.GetDefaultView(new List<ServerJournalEventVM>());
    private EJournalPeriod _journalPeriod;
    private DateTime _fromTime;
    private DateTime _toTime;
    private bool _isShowInfo = true;
    private bool _isShowWarning = true;
    private bool _isShowError = true;
    protected string _searchString;

    public ServerJournalManagerVM(MainViewModel mainVM)
    {
      if (mainVM == null)
      {
        throw new ArgumentNullException("mainVM");
      }

      MainVM = mainVM;
      // The type list starts with all five toggled event types plus IPR_ERROR, so a fresh search
      // asks for every one of them; IPR_ERROR has no IsShow toggle of its own.
      TypeList = new ObservableCollection<IPR_ServerJournalEventType>();
      TypeList.Add(IPR_ServerJournalEventType.ED_RELE_SWICH);
      TypeList.Add(IPR_ServerJournalEventType.ED_IN_SWITCH);
      TypeList.Add(IPR_ServerJournalEventType.ED_GATE_OPEN);
      TypeList.Add(IPR_ServerJournalEventType.ED_GATE_OPENED);
      TypeList.Add(IPR_ServerJournalEventType.ED_GATE_OPENED_REMOTELY);
      TypeList.Add(IPR_ServerJournalEventType.IPR_ERROR);
      JournalPeriod = EJournalPeriod.Сегодня;
    }

    public MainViewModel MainVM { get; protected set; }

    public ObservableCollection<ServerClientVM> ServerList
    {
      get { return _serverList; }
      set
      {
        _serverList = value;
        OnPropertyChanged("ServerList");
      }
    }

    /// <summary>
    /// Choosing a period recomputes FromTime and ToTime through SetJournalPeriod; Свой has no case
    /// there, so the times already set stay as they are.
    /// </summary>
    public EJournalPeriod JournalPeriod
    {
      get { return _journalPeriod; }
      set
      {
        if (value == _journalPeriod)
        {
          return;
        }

        _journalPeriod = value;
        SetJournalPeriod();
        OnPropertyChanged("JournalPeriod");
      }
    }

    public DateTime FromTime
    {
      get { return _fromTime; }
      set
      {
        if (value == _fromTime)
        {
          return;
        }

        _fromTime = value;
        // Editing a time by hand marks the period as Свой, which leaves both times untouched
        // because SetJournalPeriod ignores that value.
        JournalPeriod = EJournalPeriod.Свой;
        OnPropertyChanged("FromTime");
      }
    }

    public DateTime ToTime
    {
      get { return _toTime; }
      set
      {
        if (value == _toTime)
        {
          return;
        }

        _toTime = value;
        JournalPeriod = EJournalPeriod.Свой;
        OnPropertyChanged("ToTime");
      }
    }

    public ObservableCollection<IPR_ServerJournalEventType> TypeList
    {
      get { return _typeList; }
      set
      {
        _typeList = value;
        OnPropertyChanged("TypeList");
      }
    }

    /// <summary>
    /// Each IsShow toggle adds its event type to TypeList or removes it, so the next search sends
    /// only the types that are checked.
    /// </summary>
    public bool IsShowED_RELE_SWICH
    {
      get { return _typeList.Contains(IPR_ServerJournalEventType.ED_RELE_SWICH); }
      set
      {
        if (value)
        {
          _typeList.Add(IPR_ServerJournalEventType.ED_RELE_SWICH);
        }
        else
        {
          _typeList.Remove(IPR_ServerJournalEventType.ED_RELE_SWICH);
        }

        OnPropertyChanged("IsShowED_RELE_SWICH");
        OnPropertyChanged("TypeList");
      }
    }

    public bool IsShowED_IN_SWITCH
    {
      get { return _typeList.Contains(IPR_ServerJournalEventType.ED_IN_SWITCH); }
      set
      {
        if (value)
        {
          _typeList.Add(IPR_ServerJournalEventType.ED_IN_SWITCH);
        }
        else
        {
          _typeList.Remove(IPR_ServerJournalEventType.ED_IN_SWITCH);
        }

        OnPropertyChanged("IsShowED_IN_SWITCH");
        OnPropertyChanged("TypeList");
      }
    }

    public bool IsShowED_GATE_OPEN
    {
      get { return _typeList.Contains(IPR_ServerJournalEventType.ED_GATE_OPEN); }
      set
      {
        if (value)
        {
          _typeList.Add(IPR_ServerJournalEventType.ED_GATE_OPEN);
        }
        else
        {
          _typeList.Remove(IPR_ServerJournalEventType.ED_GATE_OPEN);
        }

        OnPropertyChanged("IsShowED_GATE_OPEN");
        OnPropertyChanged("TypeList");
      }
    }

    public bool IsShowED_GATE_OPENED
    {
      get { return _typeList.Contains(IPR_ServerJournalEventType.ED_GATE_OPENED); }
      set
      {
        if (value)
        {
          _typeList.Add(IPR_ServerJournalEventType.ED_GATE_OPENED);
        }
        else
        {
          _typeList.Remove(IPR_ServerJournalEventType.ED_GATE_OPENED);
        }

        OnPropertyChanged("IsShowED_GATE_OPENED");
        OnPropertyChanged("TypeList");
      }
    }

    public bool IsShowED_GATE_OPENED_REMOTELY
    {
      get { return _typeList.Contains(IPR_ServerJournalEventType.ED_GATE_OPENED_REMOTELY); }
      set
      {
        if (value)
        {
          _typeList.Add(IPR_ServerJournalEventType.ED_GATE_OPENED_REMOTELY);
        }
        else
        {
          _typeList.Remove(IPR_ServerJournalEventType.ED_GATE_OPENED_REMOTELY);
        }

        OnPropertyChanged("IsShowED_GATE_OPENED_REMOTELY");
        OnPropertyChanged("TypeList");
      }
    }

    /// <summary>
    /// Cleared while Search runs and set again in its finally block, so the UI can block a second
    /// search.
    /// </summary>
    public bool IsSearchNotInProcess
    {
      get { return _isSearchNotInProcess; }
      protected set
      {
        if (value == _isSearchNotInProcess)
        {
          return;
        }

        _isSearchNotInProcess = value;
        OnPropertyChanged("IsSearchNotInProcess");
      }
    }

    public ICollectionView СombinedJournalEventList
    {
      get { return _combinedJournalEventList; }
    }

    /// <summary>
    /// Each call builds a fresh default view over the new result list and attaches FilterItems to
    /// it, so the level and text filters keep working after every search.
    /// </summary>
    protected void SetСombinedJournalEventList(System.Collections.IEnumerable list)
    {
      _combinedJournalEventList = CollectionViewSource.GetDefaultView(list);
      _combinedJournalEventList.Filter += new Predicate<object>(FilterItems);
      OnPropertyChanged("СombinedJournalEventList");
    }

    public string SearchString
    {
      get { return _searchString; }
      set
      {
        if (value == _searchString)
        {
          return;
        }

        _searchString = value;
        // Filtering is local: Refresh re-runs FilterItems over the loaded events and sends no new
        // request to the servers.
        СombinedJournalEventList.Refresh();
        OnPropertyChanged("SearchString");
      }
    }

    public bool IsShowInfo
    {
      get { return _isShowInfo; }
      set
      {
        if (value == _isShowInfo)
        {
          return;
        }

        _isShowInfo = value;
        СombinedJournalEventList.Refresh();
        OnPropertyChanged("IsShowInfo");
      }
    }

    public bool IsShowWarning
    {
      get { return _isShowWarning; }
      set
      {
        if (value == _isShowWarning)
        {
          return;
        }

        _isShowWarning = value;
        СombinedJournalEventList.Refresh();
        OnPropertyChanged("IsShowWarning");
      }
    }

    public bool IsShowError
    {
      get { return _isShowError; }
      set
      {
        if (value == _isShowError)
        {
          return;
        }

        _isShowError = value;
        СombinedJournalEventList.Refresh();
        OnPropertyChanged("IsShowError");
      }
    }

    /// <summary>
    /// Items that are null or not ServerJournalEventVM are always hidden.
    /// </summary>
    private bool FilterItems(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      ServerJournalEventVM joevent = obj as ServerJournalEventVM;
      if (joevent == null)
      {
        return false;
      }

      // An event is shown when its level's flag is on and, if SearchString is set, its Message
      // contains that text, ignoring case. For example, with IsShowWarning off a WARN event is
      // hidden, while an INFO event whose message is "Gate opened" matches the search text "GATE".
      return
          (IsShowInfo && joevent.LogLevel == IPR_LogLevel.INFO
          || IsShowWarning && joevent.LogLevel == IPR_LogLevel.WARN
          || IsShowError && joevent.LogLevel == IPR_LogLevel.ERROR) &&
          (string.IsNullOrEmpty(SearchString) || joevent.Message.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0);
    }

    public void UpdateServerList()
    {
      // The list is replaced whenever the connected servers differ from those last stored.
      List<ServerClientVM> tempServerList = MainVM.ServerClientListOnlyConnected.OfType<ServerClientVM>().ToList();
      // SequenceEqual compares the servers in order, so a reordering alone also replaces the list;
      // if nothing changed, the collection is left alone and bindings get no notification.
      if (!ServerList.SequenceEqual(tempServerList))
      {
        ServerList = new ObservableCollection<ServerClientVM>(tempServerList);
      }
    }

    /// <summary>
    /// Writes the backing fields directly, because going through the FromTime and ToTime setters
    /// would switch the period to Свой.
    /// </summary>
    private void SetJournalPeriod()
    {
      //    "Сегодня, Вчера, Неделя, Месяц, Свой"
      switch (_journalPeriod)
      {
        case EJournalPeriod.Сегодня:
          _fromTime = DateTime.Today;
          // Сегодня covers 00:00:00 to 23:59:59 of the current day. FromTime already returns the
          // new _fromTime at this point.
          _toTime = FromTime.AddHours(23);
          _toTime = _toTime.AddMinutes(59);
          _toTime = _toTime.AddSeconds(59);
          OnPropertyChanged("FromTime");
          OnPropertyChanged("ToTime");
          break;

        case EJournalPeriod.Вчера:
          _fromTime = DateTime.Today.AddDays(-1);
          _toTime = FromTime.AddHours(23);
          _toTime = _toTime.AddMinutes(59);
          _toTime = _toTime.AddSeconds(59);
          OnPropertyChanged("FromTime");
          OnPropertyChanged("ToTime");
          break;

        case EJournalPeriod.Неделя:
          _fromTime = DateTime.Today.AddDays(-7);
          // Неделя runs from midnight seven days back to 23:59:59 today; for example, on the 10th
          // it covers the 3rd at 00:00:00 through the 10th at 23:59:59.
          _toTime = FromTime.AddDays(7);
          _toTime = _toTime.AddHours(23);
          _toTime = _toTime.AddMinutes(59);
          _toTime = _toTime.AddSeconds(59);
          OnPropertyChanged("FromTime");
          OnPropertyChanged("ToTime");
          break;

        case EJournalPeriod.Месяц:
          _fromTime = DateTime.Today.AddMonths(-1);
          // The range ends at 23:59:59 today. AddMonths clamps the day, so from 31 March the range
          // starts on 28 or 29 February.
          _toTime = DateTime.Today;
          _toTime = _toTime.AddHours(23);
          _toTime = _toTime.AddMinutes(59);
          _toTime = _toTime.AddSeconds(59);
          OnPropertyChanged("FromTime");
          OnPropertyChanged("ToTime");
          break;
      }
    }

    private ICommand _asyncSearchCommand;

    public ICommand AsyncSearchCommand
    {
      get
      {
        if (_asyncSearchCommand == null)
        {
          // Created lazily on first access and reused after that.
          _asyncSearchCommand = new DelegateCommand(AsyncSearch);
        }

        return _asyncSearchCommand;
      }
    }

    public void AsyncSearch()
    {
      try
      {
        // Times are sent as DateTime ticks. TypeList is copied here on the calling thread, so
        // toggling types while a search is running does not change it.
        IPR_ServerJournalSearchParams searchparam = new IPR_ServerJournalSearchParams
        {
          StartTime = FromTime.Ticks,
          FinishTime = ToTime.Ticks,
          TypeList = TypeList.ToList()
        };

        // Runs on a plain thread so the caller returns at once; only building the parameters or
        // starting the thread can reach this catch block.
        Thread searchThread = new Thread(() => Search(searchparam));
        searchThread.Start();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Runs off the UI thread. It queries every server in parallel, merges what comes back and
    /// publishes the result on the dispatcher; the view stays unchanged if the outer try fails.
    /// </summary>
    public void Search(IPR_ServerJournalSearchParams searchparam)
    {
      IsSearchNotInProcess = false;
      try
      {
        // ConcurrentStack lets the server tasks push their results at the same time. The merged
        // list is therefore grouped by the order in which servers finish, not by event time.
        ConcurrentStack<ServerJournalEventVM> stacklist = new ConcurrentStack<ServerJournalEventVM>();
        List<Task> tasklist = new List<Task>();
        // Snapshots ServerList and creates one unstarted task per server; servers that are
        // disconnected by the time their task runs add nothing.
        ServerList.ToList().ForEach(server =>
        {
          tasklist.Add(new Task(() =>
          {
            if (!server.IsConnected)
            {
              return;
            }

            try
            {
              List<IPR_ServerJournalEvent> evlist = new List<IPR_ServerJournalEvent>();
              ThriftService service = server.ThriftServiceManager.CreateNewSession();
              // A new session is opened for each search, and the call runs inside the service's
              // Execute wrapper.
              service.Execute(() => { evlist = service.ServerJournalEventsList(searchparam); });
              List<ServerJournalEventVM> evvmlist = GenerateLinkedEvensVM(evlist, server);

              if (evvmlist.Count > 0)
              {
                stacklist.PushRange(evvmlist.ToArray());
              }
            }
            catch (IPR_Exception ex)
            {
              // Errors are caught inside each task, so one failing server is logged and the others
              // still contribute, and WaitAll does not throw for it.
              Log.Warn("Не удалось получить список событий, сервер " + server.DisplayName + ". Server: " + ex.Mymessage);
              JournalList.LevelLog(ex.Level, "Не удалось получить список событий, сервер " + server.DisplayName + ". Server: " + ex.Mymessage, true);
            }
            catch (Exception ex)
            {
              Log.Error("Не удалось получить список событий, сервер " + server.DisplayName + ". " + ex.Message);
              JournalList.Error("Не удалось получить список событий, сервер " + server.DisplayName + ". " + ex.Message, true);
            }
          }));
        });

        // The tasks start only after all of them have been created, and WaitAll blocks this thread
        // until every server has answered or failed.
        tasklist.ForEach(tk => tk.Start());
        Task.WaitAll(tasklist.ToArray());
        // The collection view is bound to the UI, so it is replaced on the dispatcher and not on
        // this thread.
        HelperFunc.RunInDispatcher(() => SetСombinedJournalEventList(stacklist.ToList()), DispatcherPriority.Input);
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
      finally
      {
        IsSearchNotInProcess = true;
      }
    }

    /// <summary>
    /// Events with a ParentIdEvent above zero become children of the top-level event whose IDEvent
    /// matches. For example, A(id 5, parent 0), B(id 6, parent 5) and C(id 7, parent 9) give a
    /// single entry A with B linked to it, and C is dropped because its parent is not in this
    /// batch.
    /// </summary>
    protected List<ServerJournalEventVM> GenerateLinkedEvensVM(List<IPR_ServerJournalEvent> evlist, ServerClientVM server)
    {
      // Удалим связанные события
      List<IPR_ServerJournalEvent> linkedEventlist = evlist.Where(ev => ev.ParentIdEvent > 0).ToList();
      evlist = evlist.Except(linkedEventlist).ToList();
      List<ServerJournalEventVM> mainlist = new List<ServerJournalEventVM>();

      foreach (IPR_ServerJournalEvent ev in evlist)
      {
        ServerJournalEventVM evvm = new ServerJournalEventVM(ev, server);

        // The whole child list is scanned once for each top-level event.
        linkedEventlist.Where<IPR_ServerJournalEvent>(ev1 => ev1.ParentIdEvent == evvm.IDEvent).ToList().ForEach(ev1 =>
        {
          evvm.AddLinkedEvent(new ServerJournalEventVM(ev1, server));
        });

        mainlist.Add(evvm);
      }

      return mainlist;
    }
  }
}
