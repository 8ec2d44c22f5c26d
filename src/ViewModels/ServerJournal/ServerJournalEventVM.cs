/*
 * Wraps one server journal event record for display. Its properties read straight from that
 * record, and it keeps a list of linked events. It fetches its picture on demand through the
 * owning server: GetPicture sets the busy flag before asking the server, and assigning a non-null
 * PictureWeak clears that flag, which ends the load. ShowWindow opens a topmost tool window on
 * this event or on its linked alarm events. SavePicture writes the cached picture to a file on a
 * background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.ServerJournal;
using System.Windows;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.ServerJournal
{

	public class ServerJournalEventVM : ViewModelBaseNoDisposable
	{

		protected IPR_ServerJournalEvent _ipr;

		/// <summary>
		/// An int rather than a bool, so Interlocked.Exchange can write it; any nonzero value means
		/// a picture load is in progress.
		/// </summary>
		public int _intGettingPicture;
		private DelegateCommand _showWindowCommand;
		private DelegateCommand _savePictureCommand;


		protected List<ServerJournalEventVM> _linkedEvents = new List<ServerJournalEventVM>();
		protected bool _isGenerated = true;
		/// <summary>
		/// Starts as a weak reference to null, so IsAlive is false and the first GetPicture call
		/// starts a load; once the garbage collector frees the picture, GetPicture loads it again.
		/// </summary>
		protected WeakReference _pictureWeak = new WeakReference(null);

		//----------------------------------------------------------
		public ServerJournalEventVM(IPR_ServerJournalEvent ipr, ServerClientVM server)
		{
			// Both arguments are required because every property dereferences _ipr or Server
			// without further checks.
			if(ipr == null)
			{
				throw new ArgumentNullException("ipr");
			}
			if(server == null)
			{
				throw new ArgumentNullException("server");
			}

			Server = server;
			this._ipr = ipr;
		}

		/// <summary>
		/// Сервер источник события
		/// </summary>
		public ServerClientVM Server
		{
			get;
			protected set;
		}

		public List<ServerJournalEventVM> LinkedEvents
		{
			get
			{
				return _linkedEvents;
			}
			protected set
			{
				if(value == _linkedEvents)
					return;
				_linkedEvents = value;
			}
		}
		/// <summary>
		/// Добавить ссылку на связанное событие
		/// </summary>
		/// <param name="ev"></param>
		public void AddLinkedEvent(ServerJournalEventVM ev)
		{
			LinkedEvents.Add(ev);
		}

		public long IDEvent
		{
			get
			{
				return _ipr.IdEvent;
			}
		}

		public long ParentIDEvent
		{
			get
			{
				return _ipr.ParentIdEvent;
			}
		}


		public DateTime Time
		{
			get
			{
				// The record holds the time as ticks, so a value of 0 yields DateTime.MinValue.
				return new DateTime(_ipr.Time);
			}
		}

		public IPR_ServerJournalEventType Type
		{
			get
			{
				return _ipr.Type;
			}
		}

		public string Message
		{
			get
			{
				return _ipr.Message;
			}
		}

		public IPR_LogLevel LogLevel
		{
			get
			{
				return _ipr.LogLevel;
			}
		}


		public static string LogLevelToString(IPR_LogLevel logLevel)
		{
			switch(logLevel)
			{
				case IPR_LogLevel.IPR_LL_ALL:
					return "All";
				case IPR_LogLevel.IPR_LL_TRACE:
					return "Trace";
				case IPR_LogLevel.IPR_LL_DEBUG:
					return "Debug";
				case IPR_LogLevel.IPR_LL_INFO:
					return "Info";
				case IPR_LogLevel.IPR_LL_WARN:
					return "Warn";
				case IPR_LogLevel.IPR_LL_ERROR:
					return "Error";
				case IPR_LogLevel.IPR_LL_OFF:
					return "Off";
				// Any value outside the seven listed levels is shown as "Default".
				default:
					return "Default";
			}
		}


		public bool IsGenerated
		{
			get
			{
				return _isGenerated;
			}
			set
			{
				if(value == _isGenerated)
					return;
				_isGenerated = value;
				OnPropertyChanged("IsGenerated");
			}
		}

		/// <summary>
		/// Выполняется получение картинки?
		/// </summary>
		public bool IsGettingPicture
		{
			get
			{
				return _intGettingPicture != 0;
			}
			set
			{
				// Raises the change notification even when the value is unchanged, unlike the
				// other setters here.
				if(value)
				{
					Interlocked.Exchange(ref _intGettingPicture, 1);
				}
				else
				{
					Interlocked.Exchange(ref _intGettingPicture, 0);
				}
				OnPropertyChanged("IsGettingPicture");
			}
		}

		public WeakReference PictureWeak
		{
			get
			{
				return _pictureWeak;
			}
			set
			{
				if(_pictureWeak == value)
					return;
				_pictureWeak = value;
				// Assigning null leaves IsGettingPicture as it was; only a non-null reference ends
				// the loading state.
				if(value != null)
					//сохраненная weakref
				{
					IsGettingPicture = false;
				}
				OnPropertyChanged("PictureWeak");
			}
		}


		public void GetPicture()
		{
			// Returns without doing anything while a load is running or the weak reference still
			// holds a live picture; otherwise it marks the load busy and hands this event to the
			// server.
			if(IsGettingPicture)
			{
				//выполняется загрузка картинки
				return;
			}

			if(_pictureWeak.IsAlive) //weakref данные
			{
				return;
			}

			IsGettingPicture = true;
			Server.GetOrLoadEventPicture(this);
		}
		//------------------------------------


		public override string ToString()
		{
			return ToText();
		}

		public string ToText()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// Produces text like "<time>|Info:<server name> <message>", with the time formatted in
			// the current culture.
			sb.Append(Time);
			sb.Append("|");
			sb.Append(LogLevelToString(LogLevel));
			sb.Append(":");
			sb.Append(Server.DisplayName);
			sb.Append(" ");
			sb.Append(Message);

			return sb.ToString();
		}
		//---------------------------------------------------------
		public ICommand ShowWindowCommand
		{
			get
			{
				if(_showWindowCommand == null)
					_showWindowCommand = new DelegateCommand(ShowWindow);
				return _showWindowCommand;
			}
		}

		public void ShowWindow()
		{
			List<ServerJournalEventVM> liLinked = null;
			// A non-alarm event shows only its linked alarm events and opens no window when it has
			// none; an alarm event shows itself.
			if(Type != IPR_ServerJournalEventType.IPR_SJET_ALARM)
			{
				//выбрать только события алерт
				liLinked = LinkedEvents.Where(ev => ev.Type == IPR_ServerJournalEventType.IPR_SJET_ALARM).ToList();
				if(liLinked.Count() == 0)
				{
					return;
				}
			}

			Window win = new Window();
			JournalCamPictureWindowControl ctrl = new JournalCamPictureWindowControl();
			win.Content = ctrl;

			if(liLinked != null)
			{
				ctrl.IntItemsList = liLinked;
				// The first linked alarm is the initial item, while IntItemsList gives the control
				// the whole set.
				ctrl.DataContext = liLinked.FirstOrDefault();
			}
			else
			{
				ctrl.DataContext = this;
			}
			win.WindowStartupLocation = WindowStartupLocation.CenterScreen;


			win.WindowStyle = WindowStyle.ToolWindow;
			win.ShowInTaskbar = false;
			win.Topmost = true;

			//при закрытии помечаем
			win.Closing += (sender, e) =>
			{
				Window w = sender as Window;
				if(w != null)
					w.Tag = true;
			};

			win.Deactivated += (sender, e) =>
			{
				//если окна алерта ------
				if(Server != null && Server.Main.IsVisibleAlertWindow())
				{
					return;
				}
				//-----------------------
				Window w = sender as Window;
				if(w != null && w.Tag == null) //не закрывался
				{
					w.Close();
				}
			};

			//ESC 
			win.KeyDown += (sender, e) =>
			{
				Window w = sender as Window;
				if(w == null)
					return;
				if(e.Key == System.Windows.Input.Key.Escape)
				{
					w.Close();
				}
			};
			win.Show();
		}

		/// <summary>
		/// Кнопка сохранения превью
		/// </summary>
		public ICommand SavePictureCommand
		{
			get
			{
				if(_savePictureCommand == null)
					_savePictureCommand = new DelegateCommand(SavePicture);
				return _savePictureCommand;
			}
		}

		/// <summary>
		/// Сохранить картинку в файл
		/// </summary>
		protected void SavePicture()
		{
			// Runs on a separate thread so writing the file does not block the UI. Everything is
			// caught inside, because an unhandled exception on a plain thread ends the process.
			Thread thr = new Thread(new ThreadStart(() =>
			{
				try
				{
					// The picture may already have been collected; in that case nothing is saved
					// and nothing is logged.
					var ce = PictureWeak.Target as  Main.ViewModels.PlateReader.CamPictureVM;
					if(ce == null)
					{
						return;
					}
					var data = ce.Image;
					if(data == null)
						return;
					// The base file name comes from the event time to the second, with the month
					// abbreviated in the current culture.
					var fileName1 = $"{Time:yyyy-MMM-dd_HH-mm-ss}";
					var fileName = HelperFunc.SaveImageToFile(data, Server.Main.ScreenshotPath, fileName1,
						Server.Main.IsScreenshotClipboard);

					// Only a non-empty result from SaveImageToFile is reported to the log and the
					// journal.
					if(fileName != "")
					{
						Log.Info("Сохранен снимок " + fileName);
						JournalList.Info("Сохранен снимок " + fileName, true);
					}
				}
				catch(Exception exc)
				{
					Log.Error(exc.Message);
					JournalList.Error(exc.Message, true);
				}
			}));
			thr.Start();
		}
	}
}
