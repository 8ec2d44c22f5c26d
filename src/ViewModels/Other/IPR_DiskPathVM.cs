using System;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;

namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    public class IPR_DiskPathVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Источник данных для класса.
        /// </summary>
        protected IPR_DiskPath _diskpath;

        /// <summary>
        /// Диск был отредактирован и отличается от назначения.
        /// </summary>
        protected bool _isDiskEdited;

        /// <summary>
        /// Диск ещё в разработке и требует действия.
        /// </summary>
        protected string _newDisk;

        /// <summary>
        /// Модель диска на сервере.
        /// </summary>
        protected ServerDriveVM _serverDriveVM;

        /// <summary>
        /// Путь был отредактирован и отличается от назначения.
        /// </summary>
        protected bool _isPathEdited;

        /// <summary>
        /// Путь ещё в разработке и требует действия.
        /// </summary>
        protected string _newPath;

        public IPR_DiskPathVM(IPR_DiskPath diskpath, ServerClientVM server)
        {
            if (diskpath == null) { throw new ArgumentNullException("diskpath"); }
            if (server == null) { throw new ArgumentNullException("server"); }

            this._diskpath = diskpath;
            this.Server = server;

            this.Load(diskpath);
        }

        /// <summary>
        /// Сервер, на котором хранится файлы несмонтированные.
        /// </summary>
        public ServerClientVM Server { get; protected set; }

        /// <summary>
        /// Диск на сервере, предназначенные для хранения файлов.
        /// </summary>
        public string Disk
        {
            get { return this._diskpath.Disk; }
            set
            {
                if (value == this._diskpath.Disk)
                {
                    return;
                }

                this._diskpath.Disk = value;

                // Compared against NewDisk, so a change from the server that matches the pending
                // edit clears the edited mark.
                this._isDiskEdited = this.Disk != this.NewDisk;

                this.RefreshEqual();

                this.OnPropertyChanged("Disk");
            }
        }

        /// <summary>
        /// Диск ещё в разработке и требует действия.
        /// </summary>
        public string NewDisk
        {
            get { return this._newDisk; }
            set
            {
                // Сравнение в любом случае.

                this._newDisk = value;

                // Setting a non-null drive calls back into NewDisk, and the recursion stops only
                // because SetServerDriveVM returns early when the value is unchanged.
                this.ServerDriveVM = this.Server.GetDriveByDisk(this.NewDisk);

                this._isDiskEdited = this.Disk != this.NewDisk;

                this.RefreshEqual();

                this.OnPropertyChanged("NewDisk");
            }
        }

        /// <summary>
        /// Метод вызывается для обновления разработки диска.
        /// </summary>
        public void OnUpdateDriveList()
        {
            // Assigning the value to itself re-runs the drive lookup against the updated drive
            // list.
            this.NewDisk = this.NewDisk;
        }

        /// <summary>
        /// Модель диска на сервере.
        /// </summary>
        public ServerDriveVM ServerDriveVM
        {
            get { return this._serverDriveVM; }
            set { this.SetServerDriveVM(value); }
        }

        /// <summary>
        /// Установка модели диска, которую отображает котроллер.
        /// </summary>
        /// <param name="value">Модель диска на сервере.</param>
        /// <returns>Задано ли новое значение.</returns>
        protected virtual bool SetServerDriveVM(ServerDriveVM value)
        {
            // Сравнение в любом случае.

            if (this._serverDriveVM == value)
            {
                return false;
            }

            this._serverDriveVM = value;

            if (value != null)
            {
                this.NewDisk = value.Disk;
            }

            this.OnPropertyChanged("ServerDriveVM");

            return true;
        }
        /// <summary>
        /// Путь на диске, в который будут сохраняться файлы.
        /// </summary>
        public string Path
        {
            get { return this._diskpath.Path; }
            set
            {
                if (value == this._diskpath.Path)
                {
                    return;
                }
                this._diskpath.Path = value;

                this._isPathEdited = this.Path != this.NewPath;

                this.RefreshEqual();

                this.OnPropertyChanged("Path");
            }
        }

        /// <summary>
        /// Путь ещё в разработке и требует действия.
        /// </summary>
        public string NewPath
        {
            get { return this._newPath; }
            set
            {
                if (this._newPath == value)
                {
                    return;
                }

                this._newPath = value;

                this._isPathEdited = this.Path != this.NewPath;

                this.RefreshEqual();

                this.OnPropertyChanged("NewPath");
            }
        }

        public bool IsNotEqual
        {
            get { return this._isDiskEdited || this._isPathEdited; }
        }

        /// <summary>
        /// Загрузка данных из другой модели.
        /// </summary>
        /// <param name="diskpath">Источник данных.</param>
        public void Load(IPR_DiskPath diskpath)
        {
            // NewDisk is set first, so Disk's own comparison then finds no edit.
            this.Disk = this.NewDisk = diskpath.Disk;

            // Path is copied only when the Thrift field was set, so an unset path keeps any
            // earlier value.
            if (diskpath.__isset.path)
            {
                this.Path = this.NewPath = diskpath.Path;
            }
        }

        /// <summary>
        /// Получения объекта, преобразуемого службой сервера.
        /// </summary>
        /// <returns></returns>
        public IPR_DiskPath ToIPR()
        {
            var dp = new IPR_DiskPath();
            dp.Disk = this.NewDisk;

            // Если путь был изменён.
            if (this.Path != this.NewPath)
            {
                // Записать новый путь.
                dp.Path = this.NewPath;
            }

            return dp;
        }

        /// <summary>
        /// Обновление пометки о равенстве редактируемых значений и текущих значений.
        /// </summary>
        public void RefreshEqual()
        {
            this.InvokeEqualChanged(new EventArgs());

            this.OnPropertyChanged("IsNotEqual");
        }

        /// <summary>
        /// Событие, что сравнение с оригиналом изменилось.
        /// </summary>
        public event EventHandler EqualChanged;

        /// <summary>
        /// Метод вызывается для события изменения сравнения с оригиналом.
        /// </summary>
        /// <param name="e">Аргументы события.</param>
        protected void InvokeEqualChanged(EventArgs e)
        {
            if (this.EqualChanged != null)
            {
                this.EqualChanged(this, e);
            }
        }

        /// <summary>
        /// Команда для сброса редактируемых данных к данным из записи на сервере.
        /// </summary>
        private DelegateCommand _cancelToCurrentCommand;

        /// <summary>
        /// Команда для сброса редактируемых данных к данным из записи сервера.
        /// </summary>
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (this._cancelToCurrentCommand == null)
                {
                    this._cancelToCurrentCommand = new DelegateCommand((Action)this.CancelToCurrent);
                }

                return this._cancelToCurrentCommand;
            }
        }

        /// <summary>
        /// Метод сброса редактируемых данных к данным из записи сервера.
        /// </summary>
        public void CancelToCurrent()
        {
            this.NewDisk = this.Disk;
            this.NewPath = this.Path;
            // The setters have already refreshed, so this extra call also covers the case where
            // neither value changed.
            this.RefreshEqual();
        }
    }
}
