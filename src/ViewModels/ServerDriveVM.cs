/*
 * Wraps a thrift drive record with bindable disk, address and space values, and derives used space
 * as total minus free. Setters skip unchanged values. A change in free space raises
 * FreeSpaceChanged, which StorageBaseVM subscribes to so it can recompute its size bounds.
 * LoadFrom refreshes the values from another record.
 */
using System;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using System.Windows;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Модель на диск сервера 
    /// </summary>
    public class ServerDriveVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Every property reads and writes this record directly.
        /// </summary>
        private IPR_Drive _drive;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="drive">Физический диск сервера для хранилища</param>
        public ServerDriveVM(IPR_Drive drive)
            : base()
        {
            if (drive == null) throw new ArgumentNullException("drive");

            _drive = drive;
        }

        /// <summary>
        /// Физический диск сервера для хранилища
        /// </summary>
        public string Disk
        {
            get
            {
                return _drive.Disk;
            }
        }

        public string Uri
        {
            get
            {
                return _drive.Uri;
            }

            protected set
            {
                // Equal values return early, so rebinding the same address raises no notification.
                if (_drive.Uri == value) return;
                _drive.Uri = value;
                OnPropertyChanged("Uri");
            }
        }

        /// <summary>
        /// Количество свободного места на диске
        /// </summary>
        public Int64 FreeSpace
        {
            get
            {
                return _drive.Freespace;
            }
            set
            {
                if (_drive.Freespace == value) return;
                _drive.Freespace = value;
                // The event fires before the property notifications, so subscribers such as
                // StorageBaseVM recompute their limits first.
                InvokeFreeSpaceChanged(new EventArgs());
                OnPropertyChanged("FreeSpace");
                // UsedSpace has no setter of its own, so both space setters announce it.
                OnPropertyChanged("UsedSpace");
            }
        }

        /// <summary>
        /// Событие изменения свободного места
        /// </summary>
        public event EventHandler FreeSpaceChanged;
        protected void InvokeFreeSpaceChanged(EventArgs e)
        {
            // The delegate is copied to a local, so the null check and the call use the same
            // handler list.
            EventHandler handler = FreeSpaceChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Количество общего места на диске  
        /// </summary>
        public Int64 TotalSpace
        {
            get
            {
                return _drive.Totalspace;
            }
            set
            {
                if (_drive.Totalspace == value) return;
                _drive.Totalspace = value;
                OnPropertyChanged("TotalSpace");
                OnPropertyChanged("UsedSpace");
            }
        }

        /// <summary>
        /// Количество занятого места на диске  
        /// </summary>
        public Int64 UsedSpace
        {
            get
            {
                // Example: a total of 500 GB and 120 GB free give 380 GB used. No clamping is
                // applied, so free space above the total gives a negative value.
                return TotalSpace - FreeSpace;
            }
        }

        /// <summary>
        /// Disk is not copied; only the address and the two sizes are. Each setter ignores
        /// unchanged values, so an identical record raises no notifications and no
        /// FreeSpaceChanged.
        /// </summary>
        public void LoadFrom(IPR_Drive drive)
        {
            Uri = drive.Uri;
            FreeSpace = drive.Freespace;
            TotalSpace = drive.Totalspace;
        }
    }
}
