/*
 * Prepares a new storage on an empty thrift record with a random ID and name, a 10 GiB default
 * limit, the server's first drive and the given group. Its CheckLimit bounds the limit by the
 * selected drive's free space.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Модель на добавление хранилища
    /// </summary>
    public class StorageAddVM : StorageBaseVM
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="server">Сервер</param>
        /// <param name="groupStorageVM">Группа хранилищ</param>
        public StorageAddVM(ServerClientVM server, GroupStorageBaseVM groupStorageVM)
            : base(new IPR_Storage(), server)
        {
            GenerateNewID();
            GenerateNewName();
            // 10 * 0x40000000 bytes is 10 GiB. It is set as both the committed and the pending
            // limit, so no change is flagged.
            this.Limitsize = this.NewLimitsize = (long)10 * 0x40000000;

            // Selecting a drive sets NewDisk and runs CheckLimit, which may lower the 10 GiB
            // pending limit to that drive's maximum.
            if (Server.ServerDriveList.Count > 0)
                ServerDriveVM = Server.ServerDriveList[0];

            NewGroupStorageVM = GroupStorageVM = groupStorageVM;
        }

        public void CheckRemoveGroupStorageVM(String id)
        {
            // When the removed group is the selected one, both group values fall back to the
            // server's first group.
            if (NewGroupStorageVM.ID == id && Server.ServerGroupStorageList.Count > 0)
                NewGroupStorageVM = GroupStorageVM = Server.ServerGroupStorageList[0];
        }

        #region  Переопределенные virtual методы

        /// <summary>
        /// Проверка ограничения размера
        /// </summary>
        /// <param name="value"></param>
        public override void CheckLimit(ServerDriveVM value)
        {
            if (value == null) return;
            long freespace = value.FreeSpace;
            // Keeps 1 GiB free and rounds down to whole GiB. Free 5.5 GiB gives 5.5 - 1 - 0.5 = 4
            // GiB. Free 0.5 GiB gives -1 GiB, which the MaximumSize setter stores as 0.
            base.MaximumSize = freespace - ((long)1024 * 1024 * 1024) - (freespace % ((long)1024 * 1024 * 1024));
            base.MinimumSize = base.MaximumSize < 0 ? base.MaximumSize : 0;
            base.IsErrorDrive = base.MaximumSize < 0;
        }
        #endregion
    }
}
