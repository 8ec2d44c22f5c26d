/*
 * Represents a storage that already exists on the server. CheckLimit lets the limit grow by the
 * drive's usable free space. Changing the committed group moves this object between the groups'
 * storage lists. LoadChangeFrom applies a partial server record field by field, and two commands
 * set and clear the remove-confirm flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Модель на существующее хранилище
    /// </summary>
    public class StorageVM : StorageBaseVM
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="storage">Объект на основе thrift</param>
        /// <param name="server">Сервер</param>
        public StorageVM(IPR_Storage storage, ServerClientVM server, GroupStorageBaseVM groupStorageVM)
            : base(storage, server)
        {
            // Set after the base constructor, right to left: the committed group first, which adds
            // this storage to the group's list, then the pending group, which leaves the group
            // flag false.
            NewGroupStorageVM = GroupStorageVM = groupStorageVM;
        }

        /// <summary>
        /// Проверка ограничения размера
        /// </summary>
        /// <param name="value"></param>
        public override void CheckLimit(ServerDriveVM value)
        {
            // With no drive, both bounds go to 0. If the maximum was not already 0, its setter
            // pulls a positive pending limit down to 0. IsErrorDrive is left unchanged.
            if (value == null)
            {
                base.MinimumSize = 0;
                base.MaximumSize = 0;
                return;
            }

            long freespace = value.FreeSpace;
            //максимальный размер хранилища на данном диске
            long maximumSize = Limitsize + (freespace - ((long)1024 * 1024 * 1024)) - (freespace % ((long)1024 * 1024 * 1024));
            if (maximumSize < 0)
                maximumSize = 0;

            base.MaximumSize = maximumSize;
            base.MinimumSize = 0;
            // Flagged when no room is left. For example, a limit of 0 with 0.5 GiB free gives -1
            // GiB, which is clamped to 0 and so counts as an error.
            base.IsErrorDrive = base.MaximumSize <= 0;
        }

        #region  Переопределенные virtual методы

        protected override bool SetGroupStorageVM(GroupStorageBaseVM value)
        {
            if (_groupStorageVM == value)
                return false;

            // Moves this storage from the old group's list to the end of the new one, since Insert
            // at Count appends. This happens before the field changes.
            if (_groupStorageVM != null)
                _groupStorageVM.StorageVMList.Remove(this);

            if (value != null)
                value.StorageVMList.Insert(value.StorageVMList.Count, this);

            _groupStorageVM = value;
            _isNewGroupStorageVM = this.GroupStorageVM != this.NewGroupStorageVM;

            OnPropertyChanged("GroupStorageVM");
            OnPropertyChanged("IsNotEqualParam");

            return true;
        }
        #endregion
        #region  Публичные методы

        public void LoadChangeFrom(IPR_Storage storage)
        {
            // Only the ID is applied unconditionally. Every other field is applied only when the
            // record's thrift isset flag shows it carries that field.
            ID = storage.Id;

            if (storage.__isset.isactive)
            {
                IsActive = storage.Isactive;
            }
            if (storage.__isset.name)
            {
                // Committed and pending values are set together, so a field carried by the update
                // shows no pending change afterwards.
                NewName = Name = storage.Name;
            }
            if (storage.__isset.limitsize)
            {
                NewLimitsize = Limitsize = storage.Limitsize;
            }
            if (storage.__isset.disk)
            {
                NewDisk = Disk = storage.Disk;
            }
            // The drive is looked up after Disk is updated, and only for a record that carries
            // isactive set to true.
            if (storage.__isset.isactive && storage.Isactive)
            {
                ServerDriveVM = Server.GetDriveByDisk(Disk);
            }
            if (storage.__isset.usedspace)
            {
                Usedspace = storage.Usedspace;
            }
            if (storage.__isset.freespace)
            {
                Freespace = storage.Freespace;
            }
            if (storage.__isset.isenabled)
            {
                // Applied last, so it overrides any NewIsEnabled change made earlier by
                // CheckWarningLimit when the limit was loaded.
                NewIsEnabled = IsEnabled = storage.Isenabled;
            }
        }

        public void LoadChangeFrom(IPR_Storage storage, GroupStorageBaseVM groupStorageVM)
        {
            LoadChangeFrom(storage);
            // The group is applied after the fields, committed first and then pending, so the
            // group flag ends false.
            NewGroupStorageVM = GroupStorageVM = groupStorageVM;
        }
        #endregion

        #region RemoveConfirmCommand

        private DelegateCommand _removeConfirmCommand;   
        public ICommand RemoveConfirmCommand
        {
            get
            {
                if (_removeConfirmCommand == null)
                {
                    _removeConfirmCommand = new DelegateCommand(RemoveConfirm);
                }
                return _removeConfirmCommand;
            }
        }

        protected void RemoveConfirm()
        {
            // Sets the flag; CancelRemove clears it, and CheckWarningLimit also rewrites it
            // whenever the pending limit changes.
            IsNeedRemoveConfirm = true;
        }

        #endregion RemoveConfirmCommand

        #region CancelRemoveCommand

        private DelegateCommand _cancelRemoveCommand;
        public ICommand CancelRemoveCommand
        {
            get
            {
                if (_cancelRemoveCommand == null)
                {
                    _cancelRemoveCommand = new DelegateCommand(CancelRemove);
                }
                return _cancelRemoveCommand;
            }
        }

        protected void CancelRemove()
        {
            IsNeedRemoveConfirm = false;
        }
        #endregion CancelRemoveCommand
    }
}
