/*
 * Exports the rows of a WPF ListView of plate records to an .xlsx workbook built with EPPlus, and
 * keeps the export settings persisted as XML. The constructor builds the column set from defaults
 * for the chosen report type, then overlays any saved configuration file. ShowConfigWindow must
 * run before an export: it receives the ListView and the period bounds and opens a modal settings
 * dialog bound to this object. StartExport then calls ExportToExcel, which writes either a flat
 * per-record table (Period) or a table with side-by-side entry and exit blocks
 * (DurationOfPresence), saves it under ReportPath and may open it. Each change to a persisted
 * option rewrites the whole configuration file through SaveConfig.
 */
using OfficeOpenXml; 
using OfficeOpenXml.Style;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.Report;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.ViewModels.Report
{

    /// <summary>
    /// View model for one report kind. The ReportType passed to the constructor decides both the
    /// default column set and which layout ExportToExcel writes. Options live in _config and the
    /// column set lives in ColumnVMList. SaveConfig copies the list into the config, and LoadConfig
    /// copies the config back into the list through _columnsDictionary.
    /// </summary>
    public class ReportVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Default header captions for the report columns. InitConfigDefault pairs each caption
        /// with an EReportColumn key and an initial enabled flag. A saved configuration can replace
        /// a caption, because LoadConfig takes Name from the stored column entries.
        /// </summary>
        protected const string PlateNumber = "Номер";
        protected const string Time = "Время";
        protected const string Direction = "Направление";
        protected const string Camera = "Камера";
        protected const string Server = "Сервер";
        protected const string AccessListType = "Тип";
        protected const string Permission = "Проезд";
        protected const string Description = "Описание";
        protected const string Edited = "Отредактировано";
        protected const string Comment = "Комментарий";
        protected const string Duration = "Длительность";

        /// <summary>
        /// Имя файла для сохранения конфигурации автомата
        /// </summary>
        protected string _configFileName = "DefaultPlateReportConfig.xml";
        /// <summary>
        /// Пути для хранения конфигурации автомата
        /// </summary>
        protected ConfigPath _configPath = new ConfigPath(true);

        /// <summary>
        /// Backing object for every persisted option and the object that SaveConfig serializes.
        /// LoadConfig replaces this reference with the deserialized instance. Any value set on the
        /// previous object, such as the default DocumentName from InitConfigDefault, therefore
        /// gives way to the file's contents whenever a config file is read successfully.
        /// </summary>
        protected ReportVMConfig _config;

        /// <summary>
        /// The order of steps matters. ReportType must be set before InitConfigDefault, because the
        /// defaults switch on it. LoadConfig must come after InitConfigDefault, so that stored
        /// columns overwrite the default entries in _columnsDictionary rather than being cleared by
        /// them.
        /// </summary>
        public ReportVM(MainViewModel mainVM, EReportType type, string configFileName)
        {
            // A null main view model is logged and rejected before any configuration is created or
            // loaded.
            if (mainVM == null)
            {
                Log.Error("Параметр mainVM == null");
                throw new ArgumentNullException("mainVM");
            }
            MainVM = mainVM;
            ReportType = type;
            _configFileName = configFileName;
            // A fresh config object gives the property getters something to read when the config
            // file is absent or fails to deserialize. LoadConfig replaces it only when a read
            // succeeds.
            _config = new ReportVMConfig();

            InitConfigDefault();

            // When no config file exists, the defaults from InitConfigDefault stay in place.
            // Nothing is written until the first option changes or an export runs.
            LoadConfig();


        }

        protected EReportType _reportType;
        /// <summary>
        /// Changing ReportType after construction only raises a notification. It does not rebuild
        /// the column defaults, which were chosen once in the constructor, although ExportToExcel
        /// does switch on the new value.
        /// </summary>
        public EReportType ReportType
        {
            get { return _reportType; }
            set
            {
                if (_reportType == value) return;
                _reportType = value;
                OnPropertyChanged(nameof(ReportType));
            }
        }

        public MainViewModel MainVM { get; private set; }
        /// <summary>
        /// Null until ShowConfigWindow receives its arguments. While it is still null,
        /// ExportToExcel saves the config, logs a warning and writes no workbook.
        /// </summary>
        public ListView ListViewToReport { get; private set; } = null;

        /// <summary>
        /// Путь сохранения отчета
        /// </summary>
        public string ReportPath
        {
            get { return _config.ReportPath; }
            set
            {
                // Each persisted option follows the same pattern. An unchanged value returns early
                // with no disk write. Otherwise the new value goes into _config, SaveConfig
                // rewrites the whole configuration file, and only then is the change announced.
                if (_config.ReportPath == value) return;
                _config.ReportPath = value;
                SaveConfig();
                OnPropertyChanged(nameof(ReportPath));
            }
        }

        /// <summary>
        /// Имя документа
        /// </summary>
        public string DocumentName
        {
            get { return _config.DocumentName; }
            set
            {
                if (_config.DocumentName == value) return;
                _config.DocumentName = value;
                SaveConfig();
                OnPropertyChanged(nameof(DocumentName));
            }
        }

        /// <summary>
        /// Добавить дату к имени файла
        /// </summary>
        public bool IsAddDateTimeNowToFileName
        {
            get { return _config.IsAddDateTimeNowToFileName; }
            set
            {
                if (value == _config.IsAddDateTimeNowToFileName) return;
                _config.IsAddDateTimeNowToFileName = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsAddDateTimeNowToFileName));
            }
        }

        /// <summary>
        /// Вставить заголовок отчета
        /// </summary>
        public bool IsInsertTableHeading
        {
            get { return _config.IsInsertTableHeading; }
            set
            {
                if (value == _config.IsInsertTableHeading) return;
                _config.IsInsertTableHeading = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsInsertTableHeading));
            }
        }

        /// <summary>
        /// Открыть документ по завершении экспорта
        /// </summary>
        public bool IsOpenDocumentAfterExport
        {
            get { return _config.IsOpenDocumentAfterExport; }
            set
            {
                if (value == _config.IsOpenDocumentAfterExport) return;
                _config.IsOpenDocumentAfterExport = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsOpenDocumentAfterExport));
            }
        }

        /// <summary>
        /// Русские символы для номера
        /// </summary>
        public bool IsRusChars
        {
            // Passed together with IsUpperCase into GetPlate for every exported plate number, in
            // both report layouts.
            get { return _config.IsRusChars; }
            set
            {
                if (_config.IsRusChars == value) return;

                _config.IsRusChars = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsRusChars));
            }
        }

        /// <summary>
        /// Распознанный номер только в верхнем регистре
        /// </summary>
        public bool IsUpperCase
        {
            get { return _config.IsUpperCase; }
            set
            {
                if (_config.IsUpperCase == value) return;

                _config.IsUpperCase = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsUpperCase));
            }
        }

        /// <summary>
        /// Экспортировать только выделенные строки
        /// </summary>
        public bool IsExportOnlySelected
        {
            get { return _config.IsExportOnlySelected; }
            set
            {
                // Decides whether ExportToExcel reads listView.SelectedItems or all of
                // listView.Items. In both cases OfType drops entries of other types, so they never
                // become rows or count towards the title's record total.
                if (value == _config.IsExportOnlySelected) return;
                _config.IsExportOnlySelected = value;
                SaveConfig();
                OnPropertyChanged(nameof(IsExportOnlySelected));
            }
        }

        /// <summary>
        /// Заполнить спиок _columnVMList из словаря _columnsDictionary
        /// </summary>
        /// <param name="dict">Словарь</param>
        protected List<ColumnIsEnabledNameVM> GetColumnVMListFromDictionary(Dictionary<EReportColumn, Tuple<bool, string>> dict)
        {
            // Creates one column view model per dictionary entry, in the dictionary's enumeration
            // order, and the Period report writes its columns in this order. Item1 of each tuple
            // becomes the enabled flag and Item2 the header caption. An empty dictionary yields an
            // empty list.
            List<ColumnIsEnabledNameVM> columnVMList = new List<ColumnIsEnabledNameVM>();
            foreach (var item in dict)
            {
                columnVMList.Add(new ColumnIsEnabledNameVM(new ColumnIsEnabledNameModel(item.Value.Item1, item.Key, item.Value.Item2)));
            }
            return columnVMList;
        }


        /// <summary>
        /// Список ViewModel для вывода параметров столбцов таблицы
        /// </summary>
        public List<ColumnIsEnabledNameVM> _columnVMList = new List<ColumnIsEnabledNameVM>();

        /// <summary>
        /// Список ViewModel для вывода параметров столбцов таблицы
        /// </summary>
        public List<ColumnIsEnabledNameVM> ColumnVMList
        {
            get { return _columnVMList; }
            set
            {
                // The comparison is by reference. Assigning a new list always notifies, while
                // toggling IsEnabled on an item inside the current list raises nothing from this
                // property.
                if (_columnVMList == value) return;
                _columnVMList = value;
                OnPropertyChanged(nameof(ColumnVMList));
            }
        }

        /// <summary>
        /// Working map from column kind to a pair of enabled flag and caption. InitConfigDefault
        /// clears and refills it. LoadConfig only overwrites or adds keys, so default columns
        /// missing from a saved file keep their defaults, and a kind stored twice ends up with its
        /// last entry.
        /// </summary>
        protected Dictionary<EReportColumn, Tuple<bool, string>> _columnsDictionary = new Dictionary<EReportColumn, Tuple<bool, string>>();


        protected DateTime _fromTime;
        /// <summary>
        /// Start of the reported period. It appears only in the sheet's title line, formatted as
        /// yyyy-MM-dd HH:mm:ss. ShowConfigWindow sets it, and it is not written to the config file.
        /// </summary>
        public DateTime FromTime
        {
            get { return _fromTime; }
            set
            {
                if (value == _fromTime) return;
                _fromTime = value;
                OnPropertyChanged(nameof(FromTime));
            }
        }

        protected DateTime _toTime;
        /// <summary>
        /// End of the reported period. ShowConfigWindow sets it together with FromTime, and the
        /// title prints it the same way. It is not persisted.
        /// </summary>
        public DateTime ToTime
        {
            get { return _toTime; }
            set
            {
                if (value == _toTime) return;
                _toTime = value;
                OnPropertyChanged(nameof(ToTime));
            }
        }

        protected ColumnIsEnabledNameVM GetColumnVMListItem(EReportColumn type)
        {
            // Returns the first column view model of the given kind, or null when the list has
            // none. Each DurationOfPresence step checks for null before testing IsEnabled, so a
            // kind that is missing from the list is simply skipped.
            return ColumnVMList.FirstOrDefault(c => c.ColumnType == type);
        }


        /// <summary>
        /// Builds the workbook in memory, writes it to disk and optionally opens it. Exceptions
        /// from EPPlus or from file I/O are not caught here; StartExport catches and reports them.
        /// </summary>
        public void ExportToExcel()
        {
            // Settings are saved first, so the current options and column choices reach disk even
            // when there is no list to export.
            SaveConfig();
            // The list and the period bounds are read once into locals, and the rest of the export
            // uses only these copies.
            var listView = this.ListViewToReport;
            var fromTime = this.FromTime;
            var toTime = this.ToTime;
            if (listView == null)
            {
                Log.Warn("Не задан ListViewToReport");
                return;
            }

            // The package is disposed when the using block ends, which is after the file has been
            // saved and optionally opened.
            using (ExcelPackage excelPackage = new ExcelPackage())
            {
                // The sheet is added, then fetched back by index and named again. Every later
                // write goes to this single sheet.
                excelPackage.Workbook.Worksheets.Add("Отчет");

                var excelWorksheet = excelPackage.Workbook.Worksheets[1];
                excelWorksheet.Name = "Отчет";
                // firstColumn and firstRow are 1-based EPPlus cell coordinates and work as a
                // moving cursor. Each written column advances firstColumn, and each record
                // advances firstRow.
                int firstColumn = 1;
                int firstRow = 1;
            
                // A ReportType other than the two cases below leaves the sheet empty before the
                // save steps run.
                switch (ReportType)
                {
                    case EReportType.Period:
                        {
                            // Period layout: an optional merged title row, one header row, then
                            // one row per record. Columns appear in ColumnVMList order, and only
                            // enabled ones are written.
                            IEnumerable<Main.ViewModels.PlateReader.PlateItemVM> itemsForExport = null;
                            if (IsExportOnlySelected)
                            {
                                itemsForExport = listView.SelectedItems.OfType<Main.ViewModels.PlateReader.PlateItemVM>();
                            }
                            else
                            {
                                itemsForExport = listView.Items.OfType<Main.ViewModels.PlateReader.PlateItemVM>();
                            }
                            
                            // The number of enabled columns sets how far the title is merged.
                            // Example: with the eight Period columns that start enabled by
                            // default, the title spans columns 1 to 8.
                            int visibleColumnCount = 0;
                            foreach (var column in ColumnVMList)
                            {
                                if(column.IsEnabled)
                                {
                                    visibleColumnCount++;
                                }
                            }

                            if (IsInsertTableHeading)
                            {
                                // The record count comes from Count() on the same filtered
                                // sequence that is written below, so it matches the number of data
                                // rows.
                                string title = $"Отчет за период от {fromTime.ToString("yyyy-MM-dd HH:mm:ss")} до {toTime.ToString("yyyy-MM-dd HH:mm:ss")} (записей {itemsForExport.Count()})";
               
                                excelWorksheet.Cells[firstRow, firstColumn].Value = title;
                                // Merging columns 1 to visibleColumnCount turns the title into one
                                // wide cell above the table. The same range is then made bold and
                                // centred.
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, visibleColumnCount].Merge = true;
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, visibleColumnCount].Style.Font.Bold = true;
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, visibleColumnCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                // With a title, the headers move to row 2 and the data start on
                                // row 3. Without a title, the headers stay on row 1 and the data
                                // start on row 2.
                                firstColumn = 1;
                                firstRow = 2;
                            }

                            //заголовки столбцов
                            foreach (var column in ColumnVMList)
                            {
                                // Header cells get borders on all four sides. column.Name is the
                                // caption from the configuration, which may differ from the
                                // default constants.
                                if(column.IsEnabled)
                                {
                                    excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                    excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn].Value = column.Name;
                                    firstColumn++;
                                }
                            }
                        
                            // Each record starts a new row. The column cursor resets to 1 and the
                            // row cursor advances before any cell is written, so the first record
                            // lands directly under the headers.
                            foreach (var item in itemsForExport)
                            {

                                firstColumn = 1;
                                firstRow++;
                                foreach (var column in ColumnVMList)
                                {
                                    if(column.IsEnabled)
                                    {
                                        switch (column.ColumnType)
                                        {
                                            case EReportColumn.PlateNumber:
                                                {
                                                    // The item itself produces the plate text, using the
                                                    // language and letter-case options chosen in the
                                                    // settings.
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.GetPlate(IsRusChars, IsUpperCase);
                                                }
                                                break;
                                            case EReportColumn.Time:
                                                {
                                                    // The record time is written as yyyy-MM-dd HH:mm:ss
                                                    // text, so the cell holds a string rather than an
                                                    // Excel date value.
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.Time.ToString("yyyy-MM-dd HH:mm:ss");
                                                }
                                                break;
                                            case EReportColumn.Direction:
                                                {
                                                    // Direction values map to fixed captions. A value
                                                    // outside the three listed cases leaves the cell
                                                    // empty but still bordered.
                                                    switch (item.Direction)
                                                    {
                                                        case IPR_PlateDirection.NotDefined:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Не определено"; break;
                                                        case IPR_PlateDirection.In:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Въезд"; break;
                                                        case IPR_PlateDirection.Out:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Выезд"; break;
                                                    }
                                                }
                                                break;
                                            case EReportColumn.Camera:
                                                {
                                                    // Null-conditional access leaves the cell empty when
                                                    // the record has no camera. For the server column,
                                                    // the cell is also empty when the camera has no
                                                    // server.
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.CameraPlate?.DeviceDisplayName;
                                                }
                                                break;
                                            case EReportColumn.Server:
                                                {
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.CameraPlate?.Server?.DisplayName;
                                                }
                                                break;
                                            case EReportColumn.AccessListType:
                                                {
                                                    // The cell stays empty when the record has no access
                                                    // list type.
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.AccessListType?.Name;
                                                }
                                                break;
                                            case EReportColumn.Permission:
                                                {
                                                    // NotDefined permission writes nothing, so its cell
                                                    // stays blank. The other four values separate manual
                                                    // decisions from automatic ones.
                                                    switch (item.Permission)
                                                    {
                                                        case IPR_PlatePermission.NotDefined:
                                                            break;
                                                        case IPR_PlatePermission.AllowedManual:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Разрешен (ручн.)"; break;
                                                        case IPR_PlatePermission.DeniedManual:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Запрещен (ручн.)"; break;
                                                        case IPR_PlatePermission.AllowedAuto:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Разрешен (автом.)"; break;
                                                        case IPR_PlatePermission.DeniedAuto:
                                                            excelWorksheet.Cells[firstRow, firstColumn].Value = "Запрещен (автом.)"; break;
                                                    }
                                                }
                                                break;
                                            case EReportColumn.Description:
                                                {
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.AccessNumber.Description;
                                                }
                                                break;
                                            case EReportColumn.Edited:
                                                {
                                                    // The change time is written only for records
                                                    // flagged as edited. Unedited records leave the cell
                                                    // blank.
                                                    if(item.IsEditedFlags)
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.ChangeTime.ToString("yyyy-MM-dd HH:mm:ss");
                                                }
                                                break;
                                            case EReportColumn.Comment:
                                                {
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = item.Comment;
                                                }
                                                break;
                                        }
                                        // Data cells get only left and right borders, so each
                                        // column forms a vertical band under the fully boxed
                                        // header. The cursor advances only for enabled columns,
                                        // which keeps the data aligned with the header row.
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        firstColumn++;
                                    }
                                }

                            }
                        }
                        break;
                    case EReportType.DurationOfPresence:
                        {
                            // DurationOfPresence layout: each record pairs an entry event
                            // (PlateIn) with an exit event (PlateOut). Stay-level columns appear
                            // once. Per-event columns are written twice, first in an entry block
                            // and then in an exit block of equal width. Columns follow a fixed
                            // order that does not depend on ColumnVMList.
                            IEnumerable<Main.ViewModels.PlateReader.PlateReportItem2VM> valuesForExport = null;
                            if (IsExportOnlySelected)
                            {
                                valuesForExport = listView.SelectedItems.OfType<Main.ViewModels.PlateReader.PlateReportItem2VM>();
                            }
                            else
                            {
                                valuesForExport = listView.Items.OfType<Main.ViewModels.PlateReader.PlateReportItem2VM>();
                            }
                            // hasInAndOut and firstRowAdd record whether any per-event column is
                            // enabled. If one is, the header needs a second row for sub-captions
                            // under the merged entry and exit group cells.
                            bool hasInAndOut = false;
                            int firstRowAdd = 0;
                            int onlyInCount = 0;
                            int onlyOutCount = 0;
                            foreach (var column in ColumnVMList)
                            {
                                if(column.IsEnabled)
                                {
                                    // Plate number, duration, type and description describe the
                                    // whole stay and take one column each. Every other enabled
                                    // column is per event and is counted in onlyOutCount, which is
                                    // also the distance between its entry copy and its exit copy.
                                    if (column.ColumnType == EReportColumn.PlateNumber 
                                        || column.ColumnType == EReportColumn.Duration 
                                        || column.ColumnType == EReportColumn.AccessListType 
                                        || column.ColumnType == EReportColumn.Description)
                                    {
                                        onlyInCount++;
                                    }
                                    else
                                    {
                                        // firstRowAdd becomes 1 as soon as one per-event column is
                                        // enabled. It is the row offset used for the sub-captions
                                        // and for positioning the first data row.
                                        hasInAndOut = true;
                                        firstRowAdd = 1;
                                        onlyOutCount++;
                                    }
                                }
                            }

                            if (IsInsertTableHeading)
                            {
                                // The total width is the stay-level columns plus two copies of
                                // each per-event column. Example: with plate and duration plus
                                // time and camera enabled, the width is 2 + 2 × 2 = 6, so the
                                // title spans columns 1 to 6.
                                int mergeCount = onlyInCount + (onlyOutCount * 2);
                                string title = $"Длительность нахождения на объекте за период от {fromTime.ToString("yyyy-MM-dd HH:mm:ss")} до {toTime.ToString("yyyy-MM-dd HH:mm:ss")} (записей {valuesForExport.Count()})";
                                excelWorksheet.Cells[firstRow, firstColumn].Value = title;
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, mergeCount].Merge = true;
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, mergeCount].Style.Font.Bold = true;
                                excelWorksheet.Cells[firstRow, firstColumn, firstRow, mergeCount].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                firstColumn = 1;
                                firstRow = 2;
                            }

                            //заголовки столбцов
                            {
                                //Номер
                                {
                                    // The stay-level columns come first. When a second header row
                                    // exists, each one is merged over both rows, so its caption
                                    // sits beside the group cells. Borders are applied to the
                                    // two-row range in either case.
                                    ColumnIsEnabledNameVM plate = GetColumnVMListItem(EReportColumn.PlateNumber);
                                    if (plate != null && plate.IsEnabled)
                                    {

                                        if (hasInAndOut)
                                            excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Merge = true;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;

                                        excelWorksheet.Cells[firstRow, firstColumn].Value = plate.Name;
                                        firstColumn++;
                                    }
                                }
                                //Тип
                                {
                                    ColumnIsEnabledNameVM type = GetColumnVMListItem(EReportColumn.AccessListType);
                                    if (type != null && type.IsEnabled)
                                    {
                                        if (hasInAndOut)
                                            excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Merge = true;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = type.Name;
                                        firstColumn++;
                                    }
                                }
                                //Описание
                                {
                                    ColumnIsEnabledNameVM description = GetColumnVMListItem(EReportColumn.Description);
                                    if (description != null && description.IsEnabled)
                                    {
                                        if (hasInAndOut)
                                            excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Merge = true;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = description.Name;
                                        firstColumn++;
                                    }
                                }
                                //Длительность 
                                {
                                    ColumnIsEnabledNameVM duration = GetColumnVMListItem(EReportColumn.Duration);
                                    if (duration != null && duration.IsEnabled)
                                    {
                                        if (hasInAndOut)
                                            excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Merge = true;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn, firstRow + 1, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = duration.Name;
                                        firstColumn++;
                                    }
                                }

                                // Group captions: the entry caption is merged over the next
                                // onlyOutCount columns and the exit caption over the onlyOutCount
                                // columns after those. In the running example, firstColumn is 3
                                // here, so the entry group covers columns 3–4 and the exit group
                                // covers 5–6.
                                if (hasInAndOut)
                                {
                                    excelWorksheet.Cells[firstRow, firstColumn].Value = "Въезд";
                                    // The range end is firstColumn + onlyOutCount - 1 because
                                    // EPPlus ranges include both ends. With onlyOutCount 2, the
                                    // range covers exactly two columns.
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Merge = true;
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.Font.Bold = true;
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.Border.Left.Style =
                                    excelWorksheet.Cells[firstRow, firstColumn, firstRow, firstColumn + onlyOutCount - 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;

                                    // The exit group starts right after the entry group and ends
                                    // at firstColumn + 2 × onlyOutCount - 1, which is the last
                                    // column of the table.
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = "Выезд";
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Merge = true;
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.Font.Bold = true;
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.Border.Left.Style =
                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount, firstRow, firstColumn + onlyOutCount * 2 - 1].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                }

                                //Время 
                                {
                                    // Sub-captions go on the second header row (firstRow +
                                    // firstRowAdd). Each per-event column writes its caption
                                    // twice: at firstColumn in the entry block, and onlyOutCount
                                    // columns further right in the exit block. With time at column
                                    // 3 and onlyOutCount 2, the two copies land in columns 3 and
                                    // 5.
                                    ColumnIsEnabledNameVM time = GetColumnVMListItem(EReportColumn.Time);
                                    if (time != null && time.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn  + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = time.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = time.Name; 

                                        // Advancing by one keeps the offset to the exit copy
                                        // constant, so the next per-event column fills the next
                                        // slot in both blocks. In the example, camera goes to
                                        // columns 4 and 6.
                                        firstColumn++;
                                    }
                                }
                                //Направление 
                                {
                                    ColumnIsEnabledNameVM direction = GetColumnVMListItem(EReportColumn.Direction);
                                    if (direction != null && direction.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = direction.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = direction.Name;
                                        firstColumn++;
                                    }

                                }
                                //Камера
                                {
                                    ColumnIsEnabledNameVM camera = GetColumnVMListItem(EReportColumn.Camera);
                                    if (camera != null && camera.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = camera.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = camera.Name;
                                        firstColumn++;
                                    }
                                }
                                //Сервер
                                {
                                    ColumnIsEnabledNameVM server = GetColumnVMListItem(EReportColumn.Server);
                                    if (server != null && server.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = server.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = server.Name;
                                        firstColumn++;
                                    }
                                }
                           
                                //Время редактирования
                                {
                                    ColumnIsEnabledNameVM edited = GetColumnVMListItem(EReportColumn.Edited);
                                    if (edited != null && edited.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = edited.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = edited.Name;
                                        firstColumn++;
                                    }
                                }
                                //Комментарий 
                                {
                                    ColumnIsEnabledNameVM comment = GetColumnVMListItem(EReportColumn.Comment);
                                    if (comment != null && comment.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Bottom.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Top.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Left.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Style.Border.Right.Style =
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn].Value = comment.Name;
                                        excelWorksheet.Cells[firstRow + firstRowAdd, firstColumn + onlyOutCount].Value = comment.Name;
                                        firstColumn++;
                                    }
                                }
                            }

                            // Skips past the second header row when there is one. Combined with
                            // the increment at the start of each record, this puts the first data
                            // row directly under the last header row. In the example, the headers
                            // are on rows 2 and 3 and the data start on row 4.
                            firstRow += firstRowAdd;
                            foreach (var item in valuesForExport)
                            {
                                firstColumn = 1;
                                // Each record resets the column cursor and moves down one row, the
                                // same way as in the Period layout.
                                firstRow++;
                                //Номер
                                {
                                    ColumnIsEnabledNameVM plate = GetColumnVMListItem(EReportColumn.PlateNumber);
                                    if (plate != null && plate.IsEnabled)
                                    {
                                        // The stay-level columns read from item.Plate, in the same
                                        // order as their headers.
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.Plate.GetPlate(IsRusChars, IsUpperCase);
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        firstColumn++;
                                    }
                                  }
                                //Тип
                                {
                                    ColumnIsEnabledNameVM type = GetColumnVMListItem(EReportColumn.AccessListType);
                                    if (type != null && type.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.Plate.AccessListType?.Name;
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        firstColumn++;
                                     }
                                }
                                 //Описание
                                {
                                    ColumnIsEnabledNameVM description = GetColumnVMListItem(EReportColumn.Description);
                                    if (description != null && description.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.Plate.AccessNumber.Description;
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        firstColumn++;
                                    }
                                }
                                //Длительность 
                                {
                                    ColumnIsEnabledNameVM duration = GetColumnVMListItem(EReportColumn.Duration);
                                    if (duration != null && duration.IsEnabled)
                                    {
                                        // A zero duration leaves the cell blank. Otherwise the
                                        // format shows days, hours, minutes and seconds; for
                                        // example, 1 day 2 h 3 min 4 s becomes 01.02:03:04.
                                        if (item.Duration.Ticks != 0)
                                            excelWorksheet.Cells[firstRow, firstColumn].Value = item.Duration.ToString(@"dd\.hh\:mm\:ss");
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        firstColumn++;
                                    } 
                                }

                                //Время 
                                {
                                    ColumnIsEnabledNameVM time = GetColumnVMListItem(EReportColumn.Time);
                                    if (time != null && time.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        // Entry values go in the entry block and exit values go
                                        // onlyOutCount columns to the right. A missing PlateIn or
                                        // PlateOut leaves that side's cell empty, while its
                                        // borders are still drawn.
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.PlateIn?.Time.ToString("yyyy-MM-dd HH:mm:ss");
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = item.PlateOut?.Time.ToString("yyyy-MM-dd HH:mm:ss");

                                        firstColumn++;
                                    }                                   
                                }
                                //Направление
                                {
                                    ColumnIsEnabledNameVM direction = GetColumnVMListItem(EReportColumn.Direction);
                                    if (direction != null && direction.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;

                                        // Each side is filled only when that event exists, so a
                                        // stay with an entry but no exit shows a blank exit cell.
                                        if (item.PlateIn != null)
                                        {
                                            switch (item.PlateIn.Direction)
                                            {
                                                case IPR_PlateDirection.NotDefined:
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = "Не определено";
                                                    break;
                                                case IPR_PlateDirection.In:
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = "Въезд";
                                                    break;
                                                case IPR_PlateDirection.Out:
                                                    excelWorksheet.Cells[firstRow, firstColumn].Value = "Выезд";
                                                    break;


                                            }
                                        }
                                        if (item.PlateOut != null)
                                        {
                                            switch (item.PlateOut.Direction)
                                            {
                                                case IPR_PlateDirection.NotDefined:
                                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = "Не определено";
                                                    break;
                                                case IPR_PlateDirection.In:
                                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = "Въезд";
                                                    break;
                                                case IPR_PlateDirection.Out:
                                                    excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = "Выезд";
                                                    break;
                                            }
                                        }
                                        firstColumn++;
                                    }
                                }
                                //Камера
                                {
                                    ColumnIsEnabledNameVM camera = GetColumnVMListItem(EReportColumn.Camera);
                                    if (camera != null && camera.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.PlateIn?.CameraPlate?.DeviceDisplayName;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = item.PlateOut?.CameraPlate?.DeviceDisplayName;
                                        firstColumn++;
                                    }

                                }
                                //Сервер
                                {
                                    ColumnIsEnabledNameVM server = GetColumnVMListItem(EReportColumn.Server);
                                    if (server != null && server.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.PlateIn?.CameraPlate?.Server?.DisplayName;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = item.PlateOut?.CameraPlate?.Server?.DisplayName;
                                        firstColumn++;
                                    }
                                }
                                //Время редактирования
                                {
                                    ColumnIsEnabledNameVM edited = GetColumnVMListItem(EReportColumn.Edited);
                                    if (edited != null && edited.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        // The edit time appears on each side only when that event
                                        // exists and is flagged as edited.
                                        if (item.PlateIn != null)
                                        {
                                            if (item.PlateIn.IsEditedFlags)
                                                excelWorksheet.Cells[firstRow, firstColumn].Value = item.PlateIn.ChangeTime.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        if (item.PlateOut != null)
                                        {
                                            if (item.PlateOut.IsEditedFlags)
                                                excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = item.PlateOut.ChangeTime.ToString("yyyy-MM-dd HH:mm:ss");
                                        }
                                        firstColumn++;
                                    }
                                }
                                //Комментарий
                                {
                                    ColumnIsEnabledNameVM comment = GetColumnVMListItem(EReportColumn.Comment);
                                    if (comment != null && comment.IsEnabled)
                                    {
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Left.Style =
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Style.Border.Right.Style = ExcelBorderStyle.Thin;
                                        excelWorksheet.Cells[firstRow, firstColumn].Value = item.PlateIn?.Comment;
                                        excelWorksheet.Cells[firstRow, firstColumn + onlyOutCount].Value = item.PlateOut?.Comment;
                                        firstColumn++;
                                    }
                                }
                            }
                        }
                        break;
                }

                // After all cells are written, column widths are fitted to the content across the
                // sheet's whole used range.
                excelWorksheet.Cells[excelWorksheet.Dimension.Address].AutoFitColumns();
                // The file name is the configured document name with characters not allowed in
                // paths removed, placed inside ReportPath.
                string path = System.IO.Path.Combine(ReportPath, HelperFunc.RemoveIllegalCharactersFromPathAndFilename(DocumentName));
                if (IsAddDateTimeNowToFileName)
                {
                    // The optional timestamp uses the current culture's abbreviated month name and
                    // hyphens in the time part, so the result contains no colons.
                    path = path + "_" + DateTime.Now.ToString("yyyy-MMM-dd HH-mm-ss");
                }
                // The extension is passed separately, together with a counter that starts at 1.
                // The path the helper returns is the one passed to File.Create.
                int pathCount = 1;
                path = HelperFunc.GetUniqueExistFileName(path, ".xlsx", ref pathCount);

                // File.Create replaces any file already at that path. The stream is closed after
                // SaveAs, so the workbook is on disk before any attempt to open it.
                FileStream stream = File.Create(path);
                excelPackage.SaveAs(stream);
                stream.Close();
                // Opening the finished file is best effort. A failure to start a process for it is
                // logged as a warning and does not undo the export.
                if (IsOpenDocumentAfterExport)
                {
                    try
                    {
                        Process fileopener = new Process();
                        fileopener.StartInfo.FileName = path;
                        fileopener.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(ex.Message);
                    }
                }

            }
        }

        /// <summary>
        /// Copies the column models from ColumnVMList into the config, then serializes the whole
        /// config as XML to the file resolved from _configPath and _configFileName. Any exception
        /// is logged and swallowed, so callers such as the property setters never see a failed
        /// save.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // The stored column list is rebuilt, not merged, so its order and contents mirror
                // ColumnVMList exactly. When ColumnVMList is null, the list already held in
                // _config is written as it is.
                if (ColumnVMList != null)
                {
                    _config.ColumnList.Clear();
                    foreach (var column in ColumnVMList)
                    {
                        _config.ColumnList.Add(column.Model);
                    }
                }
                // The StreamWriter opened on the path replaces the previous file content, and the
                // writer is closed once serialization finishes.
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReportVMConfig));
                TextWriter xmlFile = new StreamWriter(_configPath.FullConfigName(this._configFileName));
                xmlSerializer.Serialize(xmlFile, _config);
                xmlFile.Close();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Значения по умолчанию для конфигурации
        /// </summary>
        protected void InitConfigDefault()
        {
            // Sets the default document name and column set for the current ReportType; any other
            // report type leaves both untouched. The dictionary is cleared first so the defaults
            // fully replace earlier columns, and then ColumnVMList is rebuilt from it.
            switch (ReportType)
            {
                case EReportType.Period:
                    {
                        // Period defaults: eight of the ten columns start enabled, while server
                        // and permission start hidden.
                        _config.DocumentName = "Отчет за период";
                        _columnsDictionary.Clear();
                        _columnsDictionary[EReportColumn.PlateNumber] = new Tuple<bool, string>(true, PlateNumber);
                        _columnsDictionary[EReportColumn.Time] = new Tuple<bool, string>(true, Time);
                        _columnsDictionary[EReportColumn.Direction] = new Tuple<bool, string>(true, Direction);
                        _columnsDictionary[EReportColumn.Camera] = new Tuple<bool, string>(true, Camera);
                        _columnsDictionary[EReportColumn.Server] = new Tuple<bool, string>(false, Server);
                        _columnsDictionary[EReportColumn.AccessListType] = new Tuple<bool, string>(true, AccessListType);
                        _columnsDictionary[EReportColumn.Permission] = new Tuple<bool, string>(false, Permission);
                        _columnsDictionary[EReportColumn.Description] = new Tuple<bool, string>(true, Description);
                        _columnsDictionary[EReportColumn.Edited] = new Tuple<bool, string>(true, Edited);
                        _columnsDictionary[EReportColumn.Comment] = new Tuple<bool, string>(true, Comment);

                        ColumnVMList = GetColumnVMListFromDictionary(_columnsDictionary);
                    }
                    break;
                case EReportType.DurationOfPresence:
                    {
                        // Duration defaults: plate, duration, time and camera start enabled.
                        // Because time and camera are per-event columns, a default export gets the
                        // two-row header with entry and exit blocks.
                        _config.DocumentName = "Отчет по длительности";
                        _columnsDictionary.Clear();
                        _columnsDictionary[EReportColumn.PlateNumber] = new Tuple<bool, string>(true, PlateNumber);
                        _columnsDictionary[EReportColumn.Duration] = new Tuple<bool, string>(true, Duration);

                        _columnsDictionary[EReportColumn.AccessListType] = new Tuple<bool, string>(false, AccessListType);
                        _columnsDictionary[EReportColumn.Description] = new Tuple<bool, string>(false, Description);
                        _columnsDictionary[EReportColumn.Time] = new Tuple<bool, string>(true, Time);
                        _columnsDictionary[EReportColumn.Direction] = new Tuple<bool, string>(false, Direction);
                        _columnsDictionary[EReportColumn.Camera] = new Tuple<bool, string>(true, Camera);
                        _columnsDictionary[EReportColumn.Server] = new Tuple<bool, string>(false, Server);

                        _columnsDictionary[EReportColumn.Edited] = new Tuple<bool, string>(false, Edited);
                        _columnsDictionary[EReportColumn.Comment] = new Tuple<bool, string>(false, Comment);

                        ColumnVMList = GetColumnVMListFromDictionary(_columnsDictionary);
                    }
                   break;
            }
        }

        /// <summary>
        /// Reads the XML config if the file exists and replaces _config with it. It then merges the
        /// stored columns into _columnsDictionary, rebuilds ColumnVMList and re-announces every
        /// config-backed property. Read or parse errors are logged and leave the previous _config
        /// in place, because the assignment happens only after Deserialize succeeds.
        /// </summary>
        public void LoadConfig()
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReportVMConfig));
                // The file name is resolved through _configPath on each use. When the file does
                // not exist, the method returns before touching _config, the columns or the
                // notifications.
                if (!File.Exists(_configPath.FullConfigName(this._configFileName))) return;
                using (TextReader textReader = new StreamReader(_configPath.FullConfigName(this._configFileName)))
                    _config = (ReportVMConfig)xmlSerializer.Deserialize(textReader);
                // A config without a column list keeps the default columns, while its other
                // options still apply.
                if (_config.ColumnList != null)
                {
                    foreach (var column in _config.ColumnList)
                    {
                        // Stored entries override the defaults for the same column kind. Default
                        // kinds absent from the file keep their default state, and extra kinds
                        // from the file are added.
                        _columnsDictionary[column.ColumnType] = new Tuple<bool, string>(column.IsEnabled, column.Name);
                    }
                    this.ColumnVMList = GetColumnVMListFromDictionary(_columnsDictionary);
                }
                // Needed because _config was replaced directly instead of through the setters.
                // Without these notifications, bindings would keep showing the values from before
                // the load.
                UpdateConfigProperty();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Обновить все свойства класса, относящиеся к конфигурации
        /// </summary>
        protected virtual void UpdateConfigProperty()
        {
            // Raises a change notification for each property backed by _config. It is virtual so
            // that subclasses with more persisted options can extend it. FromTime, ToTime and
            // ColumnVMList are not included.
            OnPropertyChanged(nameof(ReportPath));
            OnPropertyChanged(nameof(IsRusChars));
            OnPropertyChanged(nameof(IsUpperCase));
            OnPropertyChanged(nameof(IsExportOnlySelected));
            OnPropertyChanged(nameof(DocumentName));
            OnPropertyChanged(nameof(IsAddDateTimeNowToFileName));
            OnPropertyChanged(nameof(IsInsertTableHeading));
            OnPropertyChanged(nameof(IsOpenDocumentAfterExport));

        }

        /// <summary>
        /// Открыть-показать диалоговое окно настроек
        /// </summary>
        private DelegateCommand<object> _showConfigWindowCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards. Its parameter is forwarded
        /// unchanged to ShowConfigWindow.
        /// </summary>
        public ICommand ShowConfigWindowCommand
        {
            get
            {
                if (_showConfigWindowCommand == null)
                {
                    _showConfigWindowCommand = new DelegateCommand<object>(ShowConfigWindow);
                }
                return _showConfigWindowCommand;
            }
        }


        /// <summary>
        /// Entry point for the settings dialog. The parameter must be an object array holding, in
        /// this order, the ListView to export, the period start and the period end. The dialog is
        /// modal and bound to this view model, so commands run from it use the list and period
        /// captured here.
        /// </summary>
        public void ShowConfigWindow(object parameters)
        {
            try
            {
                // A null parameter, a short array or an element of the wrong type throws here. The
                // error is logged and shown in the journal, and the dialog is not opened. Elements
                // assigned before the failing one keep their new values.
                object[] args = (object[])parameters;
                ListViewToReport = (ListView)args[0];
                this.FromTime = (DateTime)args[1];
                this.ToTime = (DateTime)args[2];
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                this.JournalList.Warning(ex.Message, true);
                return;
            }
            // DataContext is this view model, so the dialog's controls bind directly to the
            // options, ColumnVMList and commands defined here. The window opens centred, sized to
            // its content and without resizing.
            var configWindow = new PlateSearchReportConfigWindow()
            {
                DataContext = this,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.SingleBorderWindow,
                SizeToContent = SizeToContent.WidthAndHeight
            };
            //По escape - закрыть диалоговое окно
            configWindow.KeyDown += (sender, e) =>
            {
                // Escape closes the dialog. Other keys, and senders that are not windows, are
                // ignored.
                if (!(sender is Window window)) return;
                if (e.Key == Key.Escape) window.Close();
            };
            // ShowDialog blocks until the dialog is closed.
            configWindow.ShowDialog();

        }

        private DelegateCommand _startExportCommand;
        /// <summary>
        /// The command is created on first access and runs StartExport.
        /// </summary>
        public ICommand StartExportCommand
        {
            get
            {
                if (_startExportCommand == null)
                {
                    _startExportCommand = new DelegateCommand(StartExport);
                }
                return _startExportCommand;
            }
        }

        /// <summary>
        /// Wraps ExportToExcel so that a failure while building or saving the report is logged as a
        /// warning and shown in the journal instead of propagating to the UI.
        /// </summary>
        public void StartExport()
        {
            try
            {
                ExportToExcel();
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message);
                this.JournalList.Warning(ex.Message, true);
            }
        }

        private DelegateCommand _openExplorerReportPathCommand;
        /// <summary>
        /// The command is created on first access and runs OpenExplorerReportPath.
        /// </summary>
        public ICommand OpenExplorerReportPathCommand
        {
            get
            {
                if (_openExplorerReportPathCommand == null)
                {
                    _openExplorerReportPathCommand = new DelegateCommand(OpenExplorerReportPath);
                }
                return _openExplorerReportPathCommand;
            }
        }
        public void OpenExplorerReportPath()
        {

            try
            {
                // Starts a process for ReportPath. Any exception, for example from an empty or
                // non-existent path, is logged and shown in the journal with the same message
                // prefix.
                Process.Start(ReportPath);
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось открыть папку " + ex.Message);
                this.JournalList.Warning("Не удалось открыть папку " + ex.Message, true);
            }
        }
    }
}
