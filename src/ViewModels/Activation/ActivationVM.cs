/*
 * View model for server licence activation. It checks the user's SERVER_CHANGE privilege, then
 * runs two Thrift calls on worker threads. The first sends the ParamsVM contact and serial data
 * and stores the returned hardware code. The second sends the user-entered ActivationCode, closes
 * the hardware-code window and reports the licensed camera counts. Both calls share IsBusy,
 * raising it while a session runs and clearing it in finally. Errors go to both Log and
 * JournalList.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Activation;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels.Activation
{
    public class ActivationVM : ViewModelBaseNoDisposable
    {

		private ServerClientVM _server;

        public ActivationVM(ServerClientVM server)
        {
            // A null server would only fail later inside the privilege and session lookups, so it
            // is rejected here.
            if (server == null)
				throw new ArgumentNullException("server");

			_server = server;

			// ParamsVM starts from an empty parameter struct that the user fills through bindings.
			ParamsVM = new IPR_LicenceActivationParamsVM(new IPR_LicenceActivationParams());
		}

		public ServerClientVM Server { get { return _server; } }


		#region Транслируемые свойства

		protected bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				// Returning early on an unchanged value avoids raising PropertyChanged for no
				// change.
				if (value == _isBusy)
					return;

				_isBusy = value;
				OnPropertyChanged("IsBusy");
			}
		}

		public IPR_LicenceActivationParamsVM ParamsVM { get; set; }

		private string _hWCode;
		public string HWCode
		{
			get { return _hWCode; }
			// Only this class or a derived one sets the code. GetHWCode does so from a worker
			// thread.
			protected set {
				if (_hWCode == value)
					return;

				_hWCode = value;
				OnPropertyChanged("HWCode");
			}
		}

		private string _activationCode;
		public string ActivationCode
		{
			get { return _activationCode; }
			set {

				if (_activationCode == value)
					return;

				_activationCode = value;
				OnPropertyChanged("ActivationCode");
				// IsReady is derived from ActivationCode, so bound views must be told it changed
				// too.
				OnPropertyChanged("IsReady");
			}
		}

		/// <summary>
		/// Whitespace-only input counts as not ready: "  " gives false, "ABC" gives true.
		/// </summary>
		public bool IsReady { get { return !string.IsNullOrWhiteSpace(ActivationCode); } }

		#endregion

		public ICommand ShowGetHWCodeWindowCommand
		{
			get
			{
				// The command is created once on first access and then reused.
				if (_showGetHWCodeWindowCommand == null)
					_showGetHWCodeWindowCommand = new DelegateCommand(ShowGetHWCodeWindow);

				return _showGetHWCodeWindowCommand;
			}
		}
		private DelegateCommand _showGetHWCodeWindowCommand;

		private Window _getHWCodeWindow;

		public void ShowGetHWCodeWindow()
		{
			_getHWCodeWindow = new GetHWCodeWindow();

			// The window binds to this view model, so it shares HWCode, ActivationCode and the
			// commands.
			_getHWCodeWindow.DataContext = this;
			_getHWCodeWindow.SizeToContent = SizeToContent.WidthAndHeight;
			_getHWCodeWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			_getHWCodeWindow.WindowStyle = WindowStyle.SingleBorderWindow;
			_getHWCodeWindow.ResizeMode = ResizeMode.NoResize;
			_getHWCodeWindow.ShowInTaskbar = true;

			// Clearing the field on close means GenerateLicenceFile will not try to close a window
			// that is already gone.
			_getHWCodeWindow.Closed += (sender, e) => _getHWCodeWindow = null;

			// ShowDialog blocks until the window closes. The worker threads started from it still
			// run independently.
			_getHWCodeWindow.ShowDialog();
		}

		public ICommand ShowGenerateLicenceFileWindowCommand
		{
			get
			{
				if (_showGenerateLicenceFileWindowCommand == null)
					_showGenerateLicenceFileWindowCommand = new DelegateCommand(ShowGenerateLicenceFileWindow);

				return _showGenerateLicenceFileWindowCommand;
			}
		}
		private DelegateCommand _showGenerateLicenceFileWindowCommand;

		public void ShowGenerateLicenceFileWindow()
		{
		}




		public ICommand AsyncGetHWCodeCommand
		{
			get
			{
				if (_asyncGetHWCodeCommand == null)
					_asyncGetHWCodeCommand = new DelegateCommand(AsyncGetHWCode);

				return _asyncGetHWCodeCommand;
			}
		}
		private DelegateCommand _asyncGetHWCodeCommand;

		public void AsyncGetHWCode()
		{
			// A new thread per call keeps the blocking Thrift call off the UI thread.
			Thread th = new Thread(new ThreadStart(GetHWCode));
			th.Start();
		}

		public void GetHWCode()
		{
			try
			{
				// The privilege check runs before IsBusy is set. The return still passes through
				// finally, which resets IsBusy.
				if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.SERVER_CHANGE)
				{
					Log.Warn("Не хватает прав для получения кода оборудования сервера");
					this.JournalList.Warning("Не хватает прав для получения кода оборудования сервера", true);
					return;
				}

				IsBusy = true;

				ThriftService service = Server.ThriftServiceManager.CreateNewSession();

				service.Execute(() =>
				{
					// ToIPR(false) converts the comma-separated serial text into a trimmed list
					// before sending.
					HWCode = service.GetHWCode(ParamsVM.ToIPR(false));
				});

			}
			catch (IPR_Exception exc)
			{
				Log.Warn("Ошибка во время получения кода оборудования сервера. Server: " + exc.Mymessage);

				this.JournalList.LevelLog(exc.Level, "Ошибка во время получения кода оборудования сервера. Server: " + exc.Mymessage, true);
			}
			catch (Exception exc)
			{
				Log.Error("Ошибка во время получения кода оборудования сервера. " + exc.Message);

				this.JournalList.Error("Ошибка во время получения кода оборудования сервера. " + exc.Message, true);
			}
			finally
			{
				IsBusy = false;
			}
		}



		public ICommand AsyncGenerateLicenceFileCommand
		{
			get
			{
				if (_asyncGenerateLicenceFileCommand == null)
					_asyncGenerateLicenceFileCommand = new DelegateCommand(AsyncGenerateLicenceFile);

				return _asyncGenerateLicenceFileCommand;
			}
		}
		private DelegateCommand _asyncGenerateLicenceFileCommand;

		public void AsyncGenerateLicenceFile()
		{
			Thread th = new Thread(new ThreadStart(GenerateLicenceFile));
			th.Start();
		}

		public void GenerateLicenceFile()
		{
			try
			{
				if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.SERVER_CHANGE)
				{
					Log.Warn("Не хватает прав для генерации файла лицензии на сервере");
					this.JournalList.Warning("Не хватает прав для генерации файла лицензии на сервере", true);
					return;
				}

				IsBusy = true;

				ThriftService service = Server.ThriftServiceManager.CreateNewSession();

				// A local assigned only inside a lambda is not definitely assigned afterwards, so
				// it needs this initial value to compile.
				IPR_LicenceActivationResult genresult = new IPR_LicenceActivationResult();

				service.Execute(() =>
				{
					genresult = service.GenerateLicenceFile(ActivationCode);
				});

                
				// The window belongs to the UI thread, so the close is handed to the dispatcher
				// instead of being called from this worker thread.
				HelperFunc.RunInDispatcher(() =>
				{
					if (_getHWCodeWindow != null)
						_getHWCodeWindow.Close();

                }, DispatcherPriority.Input);
				
				StringBuilder message = new StringBuilder();

				message.Append("Файл лицензии создан.");

                // Each count is mentioned only when positive. For example, VrCount 4 and PdCount 0
                // give "Файл лицензии создан. Доступно 4 камер для записи видео. Перезапустите
                // сервер!."
                if (genresult.VrCount > 0)
                {
                    message.Append(" Доступно ");
                    message.Append((genresult.VrCount).ToString() + " камер для записи видео." );
                }

                if (genresult.PdCount > 0)
				{
					message.Append(" Доступно ");
					message.Append((genresult.PdCount).ToString() + " камер для определения автомобильных номеров");
					message.Append(".");
				}

				message.Append(" Перезапустите сервер!.");

				MessageBox.Show(message.ToString(), "Активация сервера", MessageBoxButton.OK, MessageBoxImage.Information);

			}
			catch (IPR_Exception exc)
			{
				Log.Warn("Ошибка во время генерации файла лицензии на сервере. Server: " + exc.Mymessage);

				this.JournalList.LevelLog(exc.Level, "Ошибка во время генерации файла лицензии на сервере. Server: " + exc.Mymessage, true);
			}
			catch (Exception exc)
			{
				Log.Error("Ошибка во время генерации файла лицензии для сервера. " + exc.Message);

				this.JournalList.Error("Ошибка во время генерации файла лицензии для сервера. " + exc.Message, true);
			}
			finally
			{
				IsBusy = false;
			}
		}


	}
}
