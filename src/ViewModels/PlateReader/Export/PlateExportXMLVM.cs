/*
 * Keeps, per camera ID, a set of plate view models loaded from the server for the configured store
 * period plus plates arriving online, and writes them all to one XML file in the IPAutomoyka or
 * Helix record layout. Export queues unstarted tasks under a lock and keeps at most two.
 * ExportPrivate runs one, refreshes the store through GetInitExportPlateList and
 * CheckOverflowStorePeriod, groups each camera's plates through the duration report, and finally
 * starts the next queued task. _camPlateListLoaded remembers the settings of each camera's last
 * load so unchanged cameras are not requested again, and camera removal clears both dictionaries.
 * Settings are saved and loaded with XmlSerializer.
 */
using MoreLinq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.Report;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader.Export
{
    /// <summary>
    /// Класс (ViewModel) инкапсулирует методы для выгрузки номеров в XML файл.
    /// </summary>
    public class PlateExportXMLVM : PlateExportBaseVM
    {
        /// <summary>
        /// Имя XML файла с конфигурацией.
        /// </summary>
        private const string ConfigFileName = "exportplate.xml";

        /// <summary>
        /// Путь к конфигурационному файлу XML.
        /// </summary>
        protected ConfigPath _configPath = new ConfigPath(true);

        /// <summary>
        /// Словарь для хранения номеров номеров.
        /// </summary>
        protected ConcurrentDictionary<string, ConcurrentDictionary<PlateItemVM, bool>> _initExportPlateList = new ConcurrentDictionary<string, ConcurrentDictionary<PlateItemVM, bool>>();

        /// <summary>
        /// Структура для заранее загруженных списков (предотвращение повторной загрузки, когда это не имеет смысла).
        /// </summary>
        protected struct GetPlateListParamCompareStruct
        {
            /// <summary>
            /// Store period of the last load; TimeSpan != compares exact tick counts.
            /// </summary>
            public TimeSpan Period;

            /// <summary>
            /// Whether non-authentic plates were requested; a change in this flag alone makes Equal
            /// return false and forces the camera's list to be requested again.
            /// </summary>
            public bool IsLoadNotAuthentic;

            /// <summary>
            /// Сравнение с другой структурой.
            /// </summary>
            /// <param name="comps">Структура для сравнения.</param>
            /// <returns></returns>
            public bool Equal(GetPlateListParamCompareStruct comps)
            {
                // Если есть отличие в одном члене структуры, то возвращается false.

                // Compare(нельзя сравнить из-за ошибки времени с миллисекундами) 
                // === Почему-то при сравнении двух параметров времени, встроенная в .Net функция
                // == считает их неравными с отличием в самых несущественных знаках. Поэтому использовано  
                // простое сравнение ==.
                if (this.Period != comps.Period)
                {
                    // The first differing field ends the check; e.g. periods of one day and two
                    // days return false without looking at the flag.
                    return false;
                }

                if (this.IsLoadNotAuthentic != comps.IsLoadNotAuthentic)
                {
                    return false;
                }

                // Both fields match, so GetInitExportPlateList treats the camera as already loaded
                // with these settings and skips its server request.
                return true;
            }
        }

        /// <summary>
        /// Словарь для загруженных списков.
        /// </summary>
        protected ConcurrentDictionary<string, GetPlateListParamCompareStruct> _camPlateListLoaded = new ConcurrentDictionary<string, GetPlateListParamCompareStruct>();

        /// <summary>
        /// Список задач выгрузки.
        /// </summary>
        protected List<Task> _exportTasks = new List<Task>();

        /// <summary>
        /// Объект блокировки для списка задач выгрузки.
        /// </summary>
        private object _exportTasksLock = new object();

        public PlateExportXMLVM(MainViewModel mainVM)
            : base(mainVM)
        {
            // The duration report gets its own configuration key and is reused by ExportPrivate to
            // turn each camera's plates into report items.
            GeneralReportDuration = new GeneralReportDurationVM(mainVM, "XMLExportDurationQFConfig", EReportType.DurationOfPresence);
        }

        /// <summary>
        /// The same instance serves every camera in an export, so GenerateBoxReportPlateList and
        /// the read of CombinedReportPlateList must stay paired, one camera at a time.
        /// </summary>
        public GeneralReportDurationVM GeneralReportDuration { get; protected set; }

        /// <summary>
        /// Инициализация конфигурации по умолчанию для экспорта в XML.
        /// </summary>
        protected override void InitConfigDefault()
        {
            // Defaults: no automatic start, one-day store period, Russian letters, lowercase
            // plates, plates written with their region, and picture paths included.
            this._config.ExportPath = @"C:\Bases";
            this._config.ExportFileName = "xmldata.xml";
            this._config.IsStarted = false;
            // Stored as ticks; one day is 864000000000 ticks.
            this._config.StorePeriodTicks = TimeSpan.FromDays(1).Ticks;
            this._config.NameMainTable = "AMRecogData";
            this._config.IsRusChars = true;
            this._config.IsUpperCase = false;
            this._config.IsAddPicturePath = true;
            this._config.IsPlateWithoutRegion = false;
        }

        /// <summary>
        /// Сохранение конфигурации в XML файл.
        /// </summary>
        /// <returns></returns>
        public override void SaveConfig()
        {
            // Serializes the whole current config object to the config file; any error is logged
            // and not rethrown.
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(PlateExportBaseConfig));
                // A StreamWriter opened on a path replaces any existing content of that file.
                TextWriter writer = new StreamWriter(this._configPath.FullConfigName(ConfigFileName));
                xs.Serialize(writer, this._config);
                // Close flushes the buffered XML text to the file.
                writer.Close();
            }
            catch (Exception ex)
            {
                this.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Загрузка конфигурации из XML файла.
        /// </summary>
        /// <returns></returns>
        public override void LoadConfig()
        {
            try
            {
                var xs = new XmlSerializer(typeof(PlateExportBaseConfig));

                // A missing file is not an error: the current config stays as it is and
                // UpdateConfigProperty is not called.
                if (!File.Exists(this._configPath.FullConfigName(ConfigFileName)))
                {
                    return;
                }

                // The deserialized object replaces _config as a new instance read from the file.
                using (TextReader reader = new StreamReader(this._configPath.FullConfigName(ConfigFileName)))
                    this._config = (PlateExportBaseConfig)xs.Deserialize(reader);
                // Runs only after a successful read.
                this.UpdateConfigProperty();
            }
            catch (Exception ex)
            {
                // If reading or deserializing throws, the assignment never happens and the
                // previous config stays in place.
                this.Log.Error(ex.Message);
            }
        }


        /// <summary>
        /// Получение списка номеров для каждой камеры с опорой на настройки периода и флаг "незафиксированный".
        /// </summary>
        protected void GetInitExportPlateList()
        {
            // The period in ticks goes to the server request. paramCompare captures the settings
            // once, so every camera in this pass is checked against the same values.
            long period = this.StorePeriod.Ticks;
            var paramCompare = new GetPlateListParamCompareStruct() { Period = this.StorePeriod, IsLoadNotAuthentic = this.IsLoadNotAuthentic };
            // Each camera is handled on its own; an exception for one camera is logged and the
            // loop moves on to the next.
            foreach (var campltvm in this.GetCamListForExport())
            {
                try
                {
                    // Если параметры загрузки  в этот раз совпадают с параметрами предыдущей загрузки, то пропускаем итерацию.
                    GetPlateListParamCompareStruct paramCompareOld;

                    // A camera is skipped only if it loaded before with the same period and flag.
                    // New cameras or changed settings fall through to a server request.
                    if (this._camPlateListLoaded.TryGetValue(campltvm.CamID, out paramCompareOld) && paramCompareOld.Equal(paramCompare))
                    {
                        continue;
                    }

                    var paramPlLomb = new IPR_GetPlateListParam();
                    paramPlLomb.Camid = campltvm.CamID;

                    paramPlLomb.Period = period;

                    // A new service session is created for every camera request.
                    var plates = campltvm.GetPlateList(campltvm.Server.ThriftServiceManager.CreateNewSession(), paramPlLomb, paramCompare.IsLoadNotAuthentic, false);

                    // A null result leaves the camera without a load record, so it is requested
                    // again on the next export.
                    if (plates == null)
                    {
                        continue;
                    }

                    // Новый paramCompare.
                    var paramCompareNew = new GetPlateListParamCompareStruct() { Period = paramCompare.Period, IsLoadNotAuthentic = this.IsLoadNotAuthentic };

                    // Обновим параметры загрузки по данной камере.
                    this._camPlateListLoaded.AddOrUpdate(campltvm.CamID, paramCompareNew,
                        (key, oldValue) => { return paramCompareNew; });

                    // Each returned plate is wrapped in a new PlateItemVM and merged into the
                    // camera's dictionary. The bool value is always true here, so the dictionary
                    // works as a set.
                    foreach (var pl in plates)
                    {
                        var newpltvm = new PlateItemVM(pl, campltvm);

                        var newdictvm = new ConcurrentDictionary<PlateItemVM, bool>();

                        newdictvm.TryAdd(newpltvm, true);

                        // AddOrUpdate creates the camera's dictionary holding just this plate when
                        // none exists; otherwise the update function merges into the existing one.
                        this._initExportPlateList.AddOrUpdate(campltvm.CamID, newdictvm,
                            (key, oldValue) =>
                            {
                                // Duplicates are found by plate ID plus server ID rather than by
                                // object, because each reload builds new PlateItemVM objects; e.g.
                                // reloading plate 42 from server 1 keeps the object already
                                // stored.
                                if (oldValue.Any(p => (p.Key.ID == newpltvm.ID) && (p.Key.CameraPlate.Server.ID == campltvm.Server.ID)))
                                {
                                    return oldValue;
                                }

                                oldValue.TryAdd(newpltvm, true);
                                return oldValue;
                            });
                    }
                }
                catch (Exception ex)
                {
                    this.Log.Error(ex.Message);
                }
            }

            // Pruning runs after every pass, even when all cameras were skipped, so plates drop
            // out as time moves on.
            this.CheckOverflowStorePeriod(paramCompare);
        }

        /// <summary>
        /// Коррекция списка загруженных камер.
        /// </summary>
        /// <param name="camlist">ViewModel камер плат.</param>
        public override void SetCamList(List<CameraPlateVM> camlist)
        {
            // Коррекция списка камер в базовом сервисе.
            base.SetCamList(camlist);

            // Удаление загруженных заранее номерных знаков для камер которых нет в списке (ключи) для удалённых камер.
            //Если коллекция не содержит ключи, то лишнего не будет, когда они добавятся. Параметры равны значениям по умолчанию.
            foreach (var camid in this._initExportPlateList.Keys)
            {
                // Keys returns a snapshot, so removing entries inside this loop is allowed. A
                // camera ID missing from the new list loses its plates and its load record, so
                // adding it back later forces a full reload.
                if (!camlist.Any(i => i.CamID == camid))
                {
                    ConcurrentDictionary<PlateItemVM, bool> dictdel;
                    this._initExportPlateList.TryRemove(camid, out dictdel);

                    GetPlateListParamCompareStruct pcs;
                    this._camPlateListLoaded.TryRemove(camid, out pcs);
                }
            }
        }

        /// <summary>
        /// Удаление камер из списка.
        /// </summary>
        /// <param name="remcamlist"></param>
        public override void RemoveLoadedCam(List<CameraPlateVM> remcamlist)
        {
            // Удаление элемента списка камер.
            base.RemoveLoadedCam(remcamlist);

            // Drops both entries for every camera in the list; TryRemove ignores IDs that are not
            // present.
            foreach (var delRemCam in remcamlist)
            {
                GetPlateListParamCompareStruct pcs;
                this._camPlateListLoaded.TryRemove(delRemCam.CamID, out pcs);

                ConcurrentDictionary<PlateItemVM, bool> dictdel;
                this._initExportPlateList.TryRemove(delRemCam.CamID, out dictdel);
            }
        }

        /// <summary>
        /// Удаление из загруженного списка номеров номеров, которые выходят за пределы времени.
        /// </summary>
        /// <param name="compc">Параметр сравнения.</param>
        protected void CheckOverflowStorePeriod(GetPlateListParamCompareStruct compc)
        {
            try
            {
                // The cut-off is now minus the period; e.g. with a one-day period run at 10:00,
                // any plate timed before 10:00 the previous day is removed.
                DateTime overflowtime = DateTime.Now - compc.Period;

                // Values is a snapshot of the per-camera dictionaries, but each dictionary is the
                // live object, so removals change the export store directly.
                foreach (var plate in this._initExportPlateList.Values)
                {
                    // Перебор копии значений.
                    foreach (var p in plate.ToList())
                    {
                        // Iterating a ToList copy lets entries be removed from the dictionary
                        // during the loop.
                        if (p.Key.Time < overflowtime)
                        {
                            bool delval;
                            plate.TryRemove(p.Key, out delval);
                        }
                        else if (!p.Key.IsAuthentic && !compc.IsLoadNotAuthentic)
                        {
                            // A plate inside the period is still removed when it is not authentic
                            // and the current settings exclude such plates, which clears plates
                            // kept from an earlier load made with the flag on.
                            bool delval;
                            plate.TryRemove(p.Key, out delval);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Добавить в список для экспорта ещё однин номер.
        /// </summary>
        /// <param name="pltvm">ViewModel номера.</param>
        public override void AddOnlinePlate(PlateItemVM pltvm)
        {
            try
            {
                // Plates from cameras outside the export list are ignored and trigger no export.
                if (!this.GetCamListForExport().Any(c => c.CamID == pltvm.CameraPlate.CamID))
                {
                    return;
                }


                var newdictvm = new ConcurrentDictionary<PlateItemVM, bool>();

                newdictvm.TryAdd(pltvm, true);

                // Uses the same ID-plus-server duplicate check as loaded plates, so a plate seen
                // online and later returned by a reload is stored once.
                this._initExportPlateList.AddOrUpdate(pltvm.CameraPlate.CamID, newdictvm,
                    (key, oldValue) =>
                    {
                        if (oldValue.Any(p => (p.Key.ID == pltvm.ID) && (p.Key.CameraPlate.Server.ID == pltvm.CameraPlate.Server.ID)))
                        {
                            return oldValue;
                        }

                        oldValue.TryAdd(pltvm, true);
                        return oldValue;
                    });

                // Every accepted plate requests an export. The queue holds at most two tasks, and
                // the pending one reads the store only when it runs, so plates added after it was
                // queued still reach the file.
                this.Export();
            }
            catch (Exception ex)
            {
                this.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Экспорт в XML.
        /// </summary>
        protected override void ExportPrivate()
        {
            // Stays true for the whole run; finally resets it even when writing fails.
            this.IsExportInProgress = true;
            try
            {
                // Получим свежий набор номеров номеров из базы.
                this.GetInitExportPlateList();

                // Does nothing if the folder exists and creates any missing parent folders.
                Directory.CreateDirectory(this.ExportPath);

                // The file is overwritten, not appended, and written as UTF-8. The configured file
                // name goes through HelperFunc.RemoveIllegalCharactersFromPathAndFilename before
                // it is combined with the folder.
                using (StreamWriter textWriter = new StreamWriter(Path.Combine(this.ExportPath, HelperFunc.RemoveIllegalCharactersFromPathAndFilename(this.ExportFileName)), false, Encoding.UTF8))
                {
                    using (var writer = new XmlTextWriter(textWriter))
                    {
                        // Read once, so every record in one file uses the same layout even if the
                        // setting changes during the write.
                        var recFormat = this.RecFormat;

                        // Indented formatting with zero indentation puts each element on its own
                        // line with no leading spaces.
                        writer.Formatting = Formatting.Indented;
                        writer.Indentation = 0;

                        writer.WriteStartDocument();
                        // The root element carries the configured table name, and every rec
                        // element from all cameras goes directly beneath it.
                        writer.WriteStartElement("main");
                        writer.WriteAttributeString("name", this.NameMainTable);

                        // Each camera's plates are processed on their own, so records are grouped
                        // by camera in the file and ID ordering applies only within one camera.
                        foreach (var plate in this._initExportPlateList.Values)
                        {
                            var list = new List<PlateItemVM>();
                            foreach (var pl in plate)
                            {
                                list.Add(pl.Key);
                            }

                            // Rebuilds CombinedReportPlateList from this camera's plates; it is
                            // read right after this call.
                            this.GeneralReportDuration.GenerateBoxReportPlateList(list);

                            var innerList = new List<PlateItemVM>();

                            foreach (var pl in this.GeneralReportDuration.CombinedReportPlateList)
                            {
                                // Each report item adds zero, one or two plates depending on its
                                // type; PRT_NULL and any type not listed add nothing.
                                switch (pl.Type)
                                {
                                    case PlateReportItem2Type.PRT_UNKNOWN:
                                        innerList.Add(pl.PlateUnknown);
                                        break;
                                    case PlateReportItem2Type.PRT_IN:
                                        innerList.Add(pl.PlateIn);
                                        break;
                                    case PlateReportItem2Type.PRT_OUT:
                                        innerList.Add(pl.PlateOut);
                                        break;
                                    case PlateReportItem2Type.PRT_IN_OUT:
                                        // For an in-out pair, the pair's duration is written onto
                                        // the entry plate, so the IN record carries the duration
                                        // attribute.
                                        pl.PlateIn.Duration = pl.Duration;
                                        innerList.Add(pl.PlateIn);
                                        innerList.Add(pl.PlateOut);
                                        break;
                                    case PlateReportItem2Type.PRT_NULL:
                                        break;
                                }
                            }
                            
                            // Records are written in ascending plate ID within each camera.
                            foreach (var pl in innerList.OrderBy(x=>x.ID))
                            {
                                // Russian letters are used only when the plate's country is RUS
                                // and the option is on; other plates keep their letters as they
                                // are.
                                var isruschars = pl.NumberCountry == PlateNumberCountry.RUS && this.IsRusChars;

                                // Any format value other than the two listed falls back to the
                                // IPAutomoyka layout.
                                switch (recFormat)
                                {
                                    case ERecFormat.IPAutomoyka:
                                        this.WritePlateIPAutomoyka(writer, pl, isruschars,
                                            this.IsAlternateDateFormat, this.IsPlateWithoutRegion, this.IsUpperCase);
                                        break;
                                    case ERecFormat.Helix:
                                        this.WritePlateHelix(writer, pl, isruschars,
                                            this.IsAlternateDateFormat, this.IsPlateWithoutRegion, this.IsUpperCase);
                                        break;
                                    default:
                                        this.WritePlateIPAutomoyka(writer, pl, isruschars,
                                            this.IsAlternateDateFormat, this.IsPlateWithoutRegion, this.IsUpperCase);
                                        break;
                                }

                            }
                        }

                        // Closes the root element and the document; Close then flushes to the
                        // stream before the using blocks dispose of it.
                        writer.WriteEndElement();
                        writer.WriteEndDocument();

                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Write errors are logged, and the finally block still advances the task queue.
                this.Log.Error(ex.Message);
            }
            finally
            {
                try
                {
                    lock (this._exportTasksLock)
                    {
                        // Сообщить(когда таск задачи выполнился) первому таску в списке задач, что можно начинать выполнение, если остались ещё таски в списке,
                        // если они есть, а если их нет и флаг IsStarted выставлен, то запустить первую задачу

                        if (this._exportTasks.Count > 0)
                        {
                            // The finished task is taken to be at index 0, where Export placed the
                            // task it started, and is removed.
                            this._exportTasks.RemoveAt(0);
                        }

                        if (this._exportTasks.Count > 0)
                        {
                            // The next queued task starts only while IsStarted is true; otherwise
                            // it is dropped, so turning export off discards the pending run.
                            if (this.IsStarted)
                            {
                                this._exportTasks[0].Start();
                            }
                            else
                            {
                                this._exportTasks.RemoveAt(0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The prefix marks queue errors apart from write errors in the log.
                    this.Log.Error("2 " + ex.Message);
                }
                // Reset only after the queue has been advanced.
                this.IsExportInProgress = false;
            }
        }

        /// <summary>
        /// Оставновить выгрузку.
        /// </summary>
        protected override void StopExportPrivate()
        {
            // Пока таски не отменяются, просто выгружается последняя выгрузка значений.
        }


        /// <summary>
        /// Экспорт в XML.
        /// </summary>
        public override void Export()
        {
            try
            {
                // All queue changes happen under _exportTasksLock, which the finally block of
                // ExportPrivate also takes.
                lock (this._exportTasksLock)
                {
                    // Если в списке уже 2 задачи, то выйти из метода навсегда.
                    if (this._exportTasks.Count >= 2)
                    {
                        // Если в списке уже 2 задачи, 
                        if (this._exportTasks.Any(et => et.Status == TaskStatus.Running))
                        {
                            // With two tasks and one running, this request is dropped; the task
                            // already waiting will read fresh data when it runs.
                            return;
                        }
                        // одна из задач не запущена, запустить её
                        try
                        {
                            // With two tasks and none running, the first is started if export is
                            // enabled, and this request is still not queued. If Start throws, for
                            // example because the task was already started, the error is logged.
                            if (this.IsStarted)
                            {
                                this._exportTasks[0].Start();
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Log.Error(ex.Message);
                        }
                        // Logged in this case whether or not a task was started.
                        this.Log.Warn("Export _exportTasks.Count >= 2 и оба не запущены!");
                        return;
                    }

                    // Created unstarted so that the finally block in ExportPrivate can start
                    // queued tasks one after another.
                    var expTask = new Task(delegate { ExportPrivate(); });
                    this._exportTasks.Add(expTask);

                    // Only a task that is alone in the list starts at once. A second one waits for
                    // the running task to finish, and with IsStarted false the task stays
                    // unstarted in the list.
                    if (this._exportTasks.Count == 1 && this.IsStarted)
                    {
                        expTask.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Попытка преобразовать время по альтернативному формату.
        /// </summary>
        /// <param name="datetime">Время.</param>
        /// <param name="format">Альтернативный формат.</param>
        /// <returns>Время в строковом виде, при ошибке формата - в формате по умолчанию.</returns>
        private static string TryAlternateDateTime(DateTime datetime, string format)
        {
            try
            {
                // An invalid custom format throws FormatException, which is caught below.
                return datetime.ToString(format);
            }
            catch (Exception)
            {
                // Falls back to the default layout: two-digit day and month, four-digit year, then
                // 24-hour time.
                return datetime.ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        /// <summary>
        /// Запись номера в формате IPAutomoyka.
        /// </summary>
        protected void WritePlateIPAutomoyka(XmlWriter writer, PlateItemVM platevm, bool isruschars, bool isAlternateDateFormat, bool isPlateWithoutRegion, bool isUpperCase)
        {
            // Passes the plate plus region and the bare plate, so PlateConversionPure can pick
            // either one.
            string plate = PlateConversionPure(platevm.PlateWithoutRegion + platevm.Region, platevm.PlateWithoutRegion, isruschars, isPlateWithoutRegion, isUpperCase);
            string time = TimeToString(platevm.Time, isAlternateDateFormat, this.AlternateDateFormat);
            // IPAutomoyka records carry the plate ID and the camera's box number.
            WritePlateIPAutomoykaPure(writer, platevm.ID, plate, time, platevm.CameraPlate.BoxNumber, platevm.Direction, platevm.Duration, this.IsAddPicturePath, platevm.PicturePath);
        }

        /// <summary>
        /// Запись номера в формате Helix.
        /// </summary>
        protected void WritePlateHelix(XmlWriter writer, PlateItemVM platevm, bool isruschars, bool isAlternateDateFormat, bool isPlateWithoutRegion, bool isUpperCase)
        {
            string plate = PlateConversionPure(platevm.PlateWithoutRegion + platevm.Region, platevm.PlateWithoutRegion, isruschars, isPlateWithoutRegion, isUpperCase);
            string time = TimeToString(platevm.Time, isAlternateDateFormat, this.AlternateDateFormat);
            // Helix records have no ID and write the box number under the camId attribute.
            WritePlateHelixPure(writer, plate, time, platevm.Direction, platevm.CameraPlate.BoxNumber, platevm.Duration, this.IsAddPicturePath, platevm.PicturePath);
        }

        /// <summary>
        /// Преобразование времени в строку.
        /// </summary>
        private static string TimeToString(DateTime time, bool isAlternateDateFormat, string alternateDateFormat)
        {
            string result = "";

            // The default format is used unless the alternate option is on; the alternate format
            // itself falls back to the default if it cannot be applied.
            if (!isAlternateDateFormat)
            {
                result = time.ToString("dd.MM.yyyy HH:mm:ss");
            }
            else
            {
                result = TryAlternateDateTime(time, alternateDateFormat);
            }

            return result;
        }

        /// <summary>
        /// Направление движения в строковом виде.
        /// </summary>
        private static string PlateDirectionToString(IPR_PlateDirection direction)
        {
            // Any direction other than IN or OUT is written as undef.
            string result = "undef";

            switch (direction)
            {
                case IPR_PlateDirection.IN:
                    result = "in";
                    break;
                case IPR_PlateDirection.OUT:
                    result = "out";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Преобразование номера перед выгрузкой.
        /// </summary>
        public static string PlateConversionPure(string plateWithRegion, string plateWitouthRegion, bool isruschars, bool isPlateWithoutRegion, bool isUpperCase)
        {
            // Chooses the plate with or without region first, then applies Lat2Rus, then
            // lowercases unless upper case is requested; e.g. A123BC with region 77, region kept,
            // Russian letters off and upper case off gives a123bc77.
            string plate = isPlateWithoutRegion ? plateWitouthRegion : plateWithRegion;

            if (isruschars)
            {
                plate = PlateTransliteration.Lat2Rus(plate);
            }

            if (!isUpperCase)
            {
                // ToLower uses the current culture.
                plate = plate.ToLower();
            }

            return plate;
        }

        /// <summary>
        /// Запись элемента номера в формате IPAutomoyka.
        /// </summary>
        public static void WritePlateIPAutomoykaPure(XmlWriter writer, long plateId, string plate, string time, int box, IPR_PlateDirection direction, TimeSpan duration, bool isAddPicturePath, string picturePath)
        {
            writer.WriteStartElement("rec");
            writer.WriteAttributeString("id", plateId.ToString());
            writer.WriteAttributeString("nomer", plate);
            writer.WriteAttributeString("time", time);
            writer.WriteAttributeString("boks", box.ToString());
            writer.WriteAttributeString("dir", PlateDirectionToString(direction));

            // Written only when the duration is nonzero. The dd\.hh\:mm\:ss pattern turns 1 day 2
            // h 3 min 4 s into 01.02:03:04.
            if (duration.Ticks != 0)
            {
                writer.WriteAttributeString("duration", duration.ToString(@"dd\.hh\:mm\:ss"));
            }

            // Whenever the option is on, picpath is written even if the path is empty.
            if (isAddPicturePath)
            {
                writer.WriteAttributeString("picpath", picturePath);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Запись элемента номера в формате Helix.
        /// </summary>
        public static void WritePlateHelixPure(XmlWriter writer, string plate, string time, IPR_PlateDirection direction, int box, TimeSpan duration, bool isAddPicturePath, string picturePath)
        {
            // The Helix layout writes plate, time, dir and camId, with no id attribute; duration
            // and picpath follow the same rules as in the IPAutomoyka writer.
            writer.WriteStartElement("rec");
            writer.WriteAttributeString("plate", plate);
            writer.WriteAttributeString("time", time);
            writer.WriteAttributeString("dir", PlateDirectionToString(direction));
            writer.WriteAttributeString("camId", box.ToString());

            if (duration.Ticks != 0)
            {
                writer.WriteAttributeString("duration", duration.ToString(@"dd\.hh\:mm\:ss"));
            }

            if (isAddPicturePath)
            {
                writer.WriteAttributeString("picpath", picturePath);
            }

            writer.WriteEndElement();
        }
    }
}
