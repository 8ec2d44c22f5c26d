/*
 * Holds the export window's state: the target folder, the videos queued for export and players for
 * videos already exported. SerializeToXML saves the folder and each exported file's name, duration
 * and size to mainexport.xml in the config folder through MainExportConfig. DeserializeFromXML
 * reads that file back and rebuilds one FilePlayerVM per saved entry, passing MainVM to each.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Представление модели для окна экспорта
    /// </summary>
    public class MainExportVM : ViewModelBase
    {
        private const string ConfigFileNameMainExport = "mainexport.xml"; 

        private ConfigPath _configPath = new ConfigPath(true);

        public MainExportVM(MainViewModel mainVM)
        {
            // A null argument is logged before it is thrown.
            if(mainVM == null)
            {
                Log.Warn($"Параметр mainVM == null");
                throw new ArgumentNullException("mainVM");
            }
            MainVM = mainVM;
            ExportVideoList = new ObservableCollection<ExportVideoVM>();
            ExportedVideoList = new ObservableCollection<FilePlayerVM>();
        }

        public MainViewModel MainVM { get; private set; }            

        /// <summary>
        /// Путь для сохранения экспортированных файлов при экспорте
        /// </summary>
        private string _exportPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos);
        /// <summary>
        /// Defaults to the shared public videos folder until DeserializeFromXML assigns the saved
        /// path.
        /// </summary>
        public string ExportPath
        {
            get => _exportPath;
            set
            {
                if(_exportPath == value) return;
                _exportPath = value;
                OnPropertyChanged(nameof(ExportPath));
            }
        }

        #region Список экспортированных видео
        /// <summary>
        /// Список проигрывателей для просмотра видео
        /// </summary>
        public ObservableCollection<FilePlayerVM> ExportedVideoList { get; private set; }
        #endregion

        #region Список видео для экспорта
        public ObservableCollection<ExportVideoVM> ExportVideoList { get; private set; }
        #endregion

        public bool SerializeToXML()
        {
            try
            {
                MainExportConfig mec = new MainExportConfig();
                mec.LastExportPath = ExportPath;
                // Only the file name, duration and size of each player are saved, and the export
                // queue is not saved at all.
                mec.ExportedVideoList = new List<ExportFileInfo>(ExportedVideoList.Select(ev => (new ExportFileInfo { Filename = ev.FileName, Duration = ev.Duration, FileSize = ev.FileSize })));
                XmlSerializer xml = new XmlSerializer(typeof(MainExportConfig));
                // An existing settings file is overwritten. Any error is logged and reported as
                // false.
                TextWriter writer = new StreamWriter(_configPath.FullConfigName(ConfigFileNameMainExport));
                xml.Serialize(writer, mec);
                writer.Close();
                return true;
            }
            catch(Exception ex) {
                Log.Error(ex.Message);
                return false; }
        }

        public bool DeserializeFromXML()
        {
            try
            {
                MainExportConfig mec = new MainExportConfig();
                XmlSerializer xml = new XmlSerializer(typeof(MainExportConfig));
                // A missing file counts as success and leaves the current defaults in place.
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameMainExport))) return true;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameMainExport)))
                    mec = (MainExportConfig)xml.Deserialize(reader);
                // The path is assigned before the list is rebuilt. A failure while rebuilding
                // therefore leaves the new path with a cleared or partly filled list, and the
                // method returns false.
                ExportPath = mec.LastExportPath;
                // Clearing first keeps repeated loads from duplicating the players.
                ExportedVideoList.Clear();
                mec.ExportedVideoList.ForEach(s => { ExportedVideoList.Add(new FilePlayerVM(s, MainVM, true)); });
                return true;
            }
            catch(Exception ex)
            {
                Log.Error(ex.Message);
                // Besides the log entry, the user gets a journal warning, which also shows a toast
                // by default.
                JournalList.Instance.Warning("Не удалось загрузить настройки и список экспортированного видео.");
                return false;
            }
        }

    }
}
