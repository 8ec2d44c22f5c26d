/*
 * Builds the placeholder group behind the add button. It wraps a new empty IPR_GroupStorage, sets
 * IsAddClass, and gives the group a fresh GUID as its ID and a default name numbered after the
 * existing groups.
 */
using System;
using System.Linq;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс для создания новой группы (кнопка добавить)
    /// </summary>
    public class GroupStorageAddVM : GroupStorageBaseVM
    {
        #region class

        public GroupStorageAddVM(ServerClientVM server)
            : base(new IPR_GroupStorage(), server)
        {
            IsAddClass = true;

            GenerateNewID();
            GenerateNewName();

        }



        #endregion
        #region public methods
        public void GenerateNewID()
        {
            ID = Guid.NewGuid().ToString();
        }


        public void GenerateNewName()
        {
            Server.ServerGroupStorageList.Lock();
            try
            {
                // Both names get the same text. Because EditedName is assigned before Name,
                // IsEditedName ends up false. With two GroupStorageVM on the server, the number is
                // 3.
                Name = EditedName = "Архив " + (Server.ServerGroupStorageList.OfType<GroupStorageVM>().Count() + 1);
            }
            finally
            {
                Server.ServerGroupStorageList.Unlock();
            }

        }
        #endregion

    }
}
