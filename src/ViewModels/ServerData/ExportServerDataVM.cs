/*
 * A view model that exports diagnostic data from a connected server to a local folder, along with
 * this machine's client log files for the chosen dates. The date and checkbox properties write
 * directly into one shared IPR_ESD_Param, and that object is what gets sent to the server.
 * AsyncGetServerDataCommand runs GetServerData on a new thread. GetServerData first checks
 * privileges and counts the client logs. Inside a Thrift session it then asks for the export size,
 * checks free disk space, asks the user to confirm, downloads the data part by part into a
 * timestamped folder, and copies the client logs last. IsBusy and ExportProgress report the state
 * to the view while this runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.ServerData
{
    public class ExportServerDataVM : ViewModelBaseNoDisposable
    {
        private ServerClientVM _server;

        protected bool _isBusy;

        /// <summary>
        /// Single source of truth for the export request: FromDate, ToDate and the Is* flags have
        /// no fields of their own and read and write this object.
        /// </summary>
        protected IPR_ESD_Param _exportParam;
        private double _exportProgress;
        /// <summary>
        /// Defaults to the current user's desktop; GetServerData creates a new timestamped
        /// subfolder under this path for each export.
        /// </summary>
        private string _exportDataPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        private bool _isExportDataVisible;
        
        private DelegateCommand _asyncGetServerDataCommand;


        /// <summary>
        /// Throws ArgumentNullException if server is null, because every later step goes through
        /// Server.
        /// </summary>
        public ExportServerDataVM(ServerClientVM server)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            _server = server;

            // The parameter object must exist before the property setters below run, because each
            // of them dereferences _exportParam.
            _exportParam = new IPR_ESD_Param();
            ToDate = DateTime.Today;
            // The default range covers four calendar days, today and the three before it;
            // IsDataBases is left off.
            FromDate = DateTime.Today.AddDays(-3);
            IsLogs = true;
            IsDumps = true;
            IsConfigs = true;
        }

        public ServerClientVM Server
        {
            get
            {
                return _server;
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (value == this._isBusy) return;
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }


        public DateTime FromDate
        {
            // Dates are stored as DateTime.Ticks, so the value round-trips without loss, and a
            // zero tick count reads back as DateTime.MinValue.
            get { return new DateTime(_exportParam.TimeFrom); }
            set
            {
                var from = new DateTime(_exportParam.TimeFrom);
                if (value == from) return;
                _exportParam.TimeFrom = value.Ticks;
                OnPropertyChanged("FromDate");
            }
        }
        public DateTime ToDate
        {
            get { return new DateTime(_exportParam.TimeTo); }
            set
            {
                var to = new DateTime(_exportParam.TimeTo);
                if (value == to) return;
                _exportParam.TimeTo = value.Ticks;
                OnPropertyChanged("ToDate");
            }
        }

        /// <summary>
        /// Reads true if any of the three log sources is requested. Setting true replaces Logs with
        /// a new object that has all three enabled; setting false removes it. The setter raises
        /// PropertyChanged even when the value does not change.
        /// </summary>
        public bool IsLogs
        {
            get { return _exportParam != null && _exportParam.Logs != null && (_exportParam.Logs.Server || _exportParam.Logs.Mediaserver || _exportParam.Logs.Preparator); }
            set
            {
                if (value)
                {
                    _exportParam.Logs = new IPR_GetLogParam();
                    _exportParam.Logs.Server = true;
                    _exportParam.Logs.Mediaserver = true;
                    _exportParam.Logs.Preparator = true;
                }
                else
                {
                    _exportParam.Logs = null;
                }

                OnPropertyChanged("IsLogs");
            }
        }

        /// <summary>
        /// Works the same way as IsLogs, but for the Dumps sub-request.
        /// </summary>
        public bool IsDumps
        {
            get { return _exportParam != null && _exportParam.Dumps != null && (_exportParam.Dumps.Server || _exportParam.Dumps.Mediaserver || _exportParam.Dumps.Preparator); }
            set
            {
                if (value)
                {
                    _exportParam.Dumps = new IPR_GetDumpsParam();
                    _exportParam.Dumps.Server = true;
                    _exportParam.Dumps.Mediaserver = true;
                    _exportParam.Dumps.Preparator = true;
                }
                else
                {
                    _exportParam.Dumps = null;
                }

                OnPropertyChanged("IsDumps");
            }
        }

        /// <summary>
        /// True if any of the six configuration sections is set; assigning true turns all six on.
        /// </summary>
        public bool IsConfigs
        {
            get { return _exportParam != null && _exportParam.Configs != null && (_exportParam.Configs.Server || _exportParam.Configs.Storage || _exportParam.Configs.Mediadevice || _exportParam.Configs.Executingdevice || _exportParam.Configs.Smtp || _exportParam.Configs.Users); }
            set
            {
                if (value)
                {
                    _exportParam.Configs = new IPR_GetConfigParam();
                    _exportParam.Configs.Server = true;
                    _exportParam.Configs.Storage = true;
                    _exportParam.Configs.Mediadevice = true;
                    _exportParam.Configs.Executingdevice = true;
                    _exportParam.Configs.Smtp = true;
                    _exportParam.Configs.Users = true;
                }
                else
                {
                    _exportParam.Configs = null;
                }

                OnPropertyChanged("IsConfigs");
            }
        }

        /// <summary>
        /// Follows the same all-or-nothing pattern for the database sub-request; the constructor
        /// does not set it.
        /// </summary>
        public bool IsDataBases
        {
            get { return _exportParam != null && _exportParam.Bases != null && (_exportParam.Bases.Video || _exportParam.Bases.Plate || _exportParam.Bases.Nuberlist || _exportParam.Bases.Index || _exportParam.Bases.Journal); }
            set
            {
                if (value)
                {
                    _exportParam.Bases = new IPR_GetDataBaseParam();
                    _exportParam.Bases.Video = true;
                    _exportParam.Bases.Plate = true;
                    _exportParam.Bases.Nuberlist = true;
                    _exportParam.Bases.Index = true;
                    _exportParam.Bases.Journal = true;
                }
                else
                {
                    _exportParam.Bases = null;
                }

                OnPropertyChanged("IsDataBases");
            }
        }
        /// <summary>
        /// A percentage from 0 to 100 set from the worker thread; equal values are dropped, so the
        /// view is only notified on change.
        /// </summary>
        public double ExportProgress
        {
            get { return _exportProgress; }
            set
            {
                if (value == this._exportProgress) return;
                _exportProgress = value;
                OnPropertyChanged("ExportProgress");
            }
        }
        public bool IsExportDataVisible
        {
            get { return _isExportDataVisible; }
            set
            {
                if (value == this._isExportDataVisible) return;
                _isExportDataVisible = value;
                OnPropertyChanged("IsExportDataVisible");
            }
        }


        public string ExportDataPath
        {
            get { return _exportDataPath; }
            set
            {
                if (value == _exportDataPath) return;
                _exportDataPath = value;
                OnPropertyChanged("ExportDataPath");
            }
        }

        /// <summary>
        /// Created lazily on first access, so every binding shares the same DelegateCommand
        /// instance.
        /// </summary>
        public ICommand AsyncGetServerDataCommand
        {
            get
            {
                if (_asyncGetServerDataCommand == null)
                {
                    _asyncGetServerDataCommand = new DelegateCommand(AsyncGetServerData);
                }

                return _asyncGetServerDataCommand;
            }
        }

        /// <summary>
        /// Each calendar day is checked against both patterns, with {0} filled in by the date
        /// formatted as yyyy-MM-dd.
        /// </summary>
        private static readonly string[] ClientLogFileNameFormats = new[] {"client_{0}.txt", "{0}.log"};

        /// <summary>
        /// Containment check for server-supplied file names. Both paths are resolved to full paths,
        /// and the base gets exactly one trailing separator. For example, a base of C:\out becomes
        /// C:\out\, so C:\outside\a.txt does not match, and a name like ..\a.txt resolves outside
        /// the base and is rejected. The comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public void AsyncGetServerData()
        {
            // Threads are foreground by default, so an export in progress keeps the process alive
            // until it finishes.
            var thread = new Thread(GetServerData);
            thread.Start();
        }

        /// <summary>
        /// Returns the total byte size of the matching client logs and passes the bare file names
        /// out, or an empty list when IsLogs is false. With the default four-day range, up to eight
        /// names are probed and only files that exist are added.
        /// </summary>
        private long GetClientLogFileNames(string sourceDir, out List<string> clientLogFileNames)
        {
            clientLogFileNames = new List<string>();

            long clientLogsTotalSize = 0;
            if (IsLogs)
            {
                // The loop bound is inclusive, and time of day is carried over from FromDate. With
                // FromDate at midnight, a ToDate later on its last day still includes that day.
                for (var date = FromDate; date <= ToDate; date = date.AddDays(1))
                {
                    var stamp = date.ToString("yyyy-MM-dd");
                    foreach (var format in ClientLogFileNameFormats)
                    {
                        var clientLogFileName = string.Format(format, stamp);
                        var clientLogFilePath = Path.Combine(sourceDir, clientLogFileName);
                        if (File.Exists(clientLogFilePath))
                        {
                            clientLogFileNames.Add(clientLogFileName);
                            clientLogsTotalSize += new FileInfo(clientLogFilePath).Length;
                        }
                    }
                }
            }

            return clientLogsTotalSize;
        }

        /// <summary>
        /// Copies the listed client logs into logs/client under the export folder. Progress
        /// continues after the server files, so the two groups share one 0–100 scale.
        /// </summary>
        private void ProcessClientLogs(List<string> clientLogFileNames, string sourceDir, string destDirCommon, int serverTotalFiles)
        {
            if (clientLogFileNames.Count > 0)
            {
                // Создаем папку назначения
                var clientLogDestDir = Path.Combine(destDirCommon, "logs/client");
                // Creates the destination folder, including any missing parents; this succeeds
                // even if the folder already exists.
                Directory.CreateDirectory(clientLogDestDir);

                var copiedClientLogFiles = 0;
                foreach (var fileName in clientLogFileNames)
                {
                    var sourcePath = Path.Combine(sourceDir, fileName);
                    var destPath = Path.Combine(clientLogDestDir, fileName);

                    // File.Copy without the overwrite flag, so an existing file of the same name
                    // makes it throw, and that is reported by the catch blocks in GetServerData.
                    File.Copy(sourcePath, destPath);
                    // The count is incremented before progress is computed, so the last file
                    // yields 100. For example, with 8 server files and 2 client logs, the first
                    // copy gives (8+1)*100/10 = 90.
                    copiedClientLogFiles++;

                    // Прогресс распределяем по ровну по файлам серверов и клиентов
                    ExportProgress = ((serverTotalFiles + copiedClientLogFiles) * 100) / (serverTotalFiles + clientLogFileNames.Count);
                }
            }
        }

        /// <summary>
        /// Runs the whole export on the calling thread. All failures end up logged and shown in the
        /// journal, and IsBusy is cleared in the finally block on every path.
        /// </summary>
        public void GetServerData()
        {
            try
            {
                // Exporting requires the SERVER_CHANGE privilege; without it the method returns
                // before IsBusy is set.
                if (!Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.SERVER_CHANGE)
                {
                    Log.Warn("Не хватает прав для получения данных сервера");
                    JournalList.Warning("Не хватает прав для получения данных сервера", true);
                    return;
                }

                IsBusy = true;

                ExportProgress = 0;

                var nowStamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
                // The folder name combines the server's display name, its version and the local
                // time to the second, so repeated exports do not collide.
                var destDir = ExportDataPath + "/Export_" + Server.DisplayName + "_v" + Server.ServerVersion + "_" + nowStamp;

                var clientLogSourceDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PrideTo\\IPVideoRecord\\Client\\logs");
                List<string> clientLogFileNames = null;
                // Client logs are measured before contacting the server so their size can be added
                // to the total in the free-space check and confirmation.
                var clientLogsTotalSize = GetClientLogFileNames(clientLogSourceDir, out clientLogFileNames);

                var service = Server.ThriftServiceManager.CreateNewSession();
                // Every server call below runs inside this session's Execute.
                service.Execute(() =>
                {
                    Log.Debug("Выполняется команда по запросу логов");

                    // The first call prepares the export on the server and returns its total size,
                    // file count and the descriptor of the first part.
                    var partOptions = service.ExportServerData(_exportParam);

                    Log.Debug("Команда по запросу логов выполнена");

                    var totalSize = partOptions.TotalSize + clientLogsTotalSize;

                    // Free space is checked on the drive that holds ExportDataPath, against server
                    // and client bytes combined.
                    var rootPath = Path.GetPathRoot(ExportDataPath);
                    if (rootPath != null)
                    {
                        var root = new DriveInfo(rootPath);
                        if (root.AvailableFreeSpace < totalSize)
                        {
                            string message = "Недостаточно места на диске " + rootPath +
                                             " для получения " +
                                             totalSize.ToString() +
                                             " байт данных с сервера";
                            Log.Warn(message);
                            JournalList.Error(message, true);
                            IsBusy = false;
                            return;
                        }
                    }

                    // Only an explicit Yes continues; No, Cancel or closing the dialog all take
                    // the cancel path, and the default button is No.
                    if (
                        MessageBox.Show(
                            "Будет получено " + HelperFunc.BytesToString(totalSize) + " данных. Загрузить?",
                            "Экспорт данных с сервера",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question,
                            MessageBoxResult.No) != MessageBoxResult.Yes)
                    {
                        Log.Debug("Экспорт данных с сервера отменен пользователем");

                        // On cancel, an empty parameter object is sent so the server drops the
                        // export it already prepared.
                        service.ExportServerData(new IPR_ESD_Param());

                        Log.Debug("Команда очистки предыдущего запроса логов выполнена");

                        return;
                    }

                    var partOption = partOptions.FirstPart;
                    string currFileName = "";
                    FileStream currStream = null;
                    IPR_ESD_PartResult partResult;
                    // Each part carries a file name and a block of data. Consecutive parts with
                    // the same name are appended to the open stream, and a new name closes it and
                    // starts a new file.
                    do
                    {
                        partResult = service.GetExportServerDataPart(partOption);
                        if (partResult.Status == IPR_ESD_Status.ERROR)
                        {
                            string message = "Ошибка во время получения данных сервера. " +
                                             partResult.ErrorMessage;
                            Log.Error(message);
                            JournalList.Error(message, true);
                            return;
                        }

                        var part = partResult.Part;
                        if (part.Filename != currFileName)
                        {
                            currFileName = part.Filename;

                            if (currStream != null)
                            {
                                currStream.Close();
                            }

                            var destpath = Path.Combine(destDir, currFileName);
                            // Stops the whole export if a server-supplied name would resolve
                            // outside the export folder.
                            if (!IsInsideDirectory(destDir, destpath))
                            {
                                string message = "Ошибка во время получения данных сервера. Недопустимое имя файла: " +
                                                 currFileName;
                                Log.Error(message);
                                JournalList.Error(message, true);
                                return;
                            }

                            // File names may contain subfolders, so the parent folders are created
                            // before the file is opened.
                            Directory.CreateDirectory(Path.GetDirectoryName(destpath));

                            // FileMode.Create truncates any existing file with this name.
                            currStream = new FileStream(destpath, FileMode.Create);
                        }

                        if (currStream != null)
                        {
                            currStream.Write(part.Data, 0, part.Data.Length);
                            currStream.Flush();
                        }

                        // Server progress uses the index of the current part's file over all
                        // files. For example, index 3 of 8 server files plus 2 client logs gives
                        // (3+1)*100/10 = 40.
                        ExportProgress = ((partOption.FileIndex + 1) * 100) / (partOptions.TotalFiles + clientLogFileNames.Count);

                        // The server supplies the next part's descriptor; the loop continues only
                        // while the status is IN_PROGRESS.
                        partOption = partResult.NextPart;
                    } while (partResult.Status == IPR_ESD_Status.IN_PROGRESS);

                    if (currStream != null)
                    {
                        currStream.Close();
                    }

                    if (partResult.Status == IPR_ESD_Status.ERROR)
                    {
                        string message = "Ошибка при получении данных с сервера. Server: " +
                                         partResult.ErrorMessage;
                        Log.Warn(message);
                        JournalList.Error(message, true);
                    }

                    // Client logs are copied and success is reported only after the server reports
                    // COMPLETE.
                    if (partResult.Status == IPR_ESD_Status.COMPLETE)
                    {
                        ProcessClientLogs(clientLogFileNames, clientLogSourceDir, destDir, partOptions.TotalFiles);

                        JournalList.Info("Экспорт данных успешно завершен. Принято " + (partOptions.TotalFiles + clientLogFileNames.Count) + " файлов с общим размером " + HelperFunc.BytesToString(totalSize), true);
                    }
                });
            }
            catch (IPR_Exception e)
            {
                // Server-side exceptions carry their own severity, which decides the journal
                // level.
                string message = "Ошибка во время получения данных сервера. Server: " + e.Mymessage;
                Log.Warn(message);
                JournalList.LevelLog(e.Level, message, true);
            }
            catch (Exception ex)
            {
                // Any other failure, such as file I/O, disk or connection errors, is logged as an
                // error.
                string message = "Ошибка во время получения данных сервера. " + ex.Message;
                Log.Error(message);
                JournalList.Error(message, true);
            }
            finally
            {
                // Runs on every exit, including early returns from inside the session lambda,
                // since those return only from the lambda.
                IsBusy = false;
            }
        }
        
    }
}
