/*
 * View model for a user group that is still being created. The base class gets an empty
 * IPR_UserGroup, and the constructor then gives it a fresh ID, a default user with an empty login
 * whose edited group points back at this object, and a generated name. It also reports a blank
 * edited name to bindings through IDataErrorInfo.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_UserGroupAddVM : IPR_UserGroupVMBase, System.ComponentModel.IDataErrorInfo
    {
        protected bool _hasError;

        protected IPR_UserVM _userVM;

        public IPR_UserGroupAddVM(ServerClientVM server)
            : base(new IPR_UserGroup(), server)
        {
            // Генерация нового ID
            GenerateNewID();
            // Пользователь по умолчанию
            UserVM = new IPR_UserVM(new IPR_User() { Login = "" }, server);
            // Группа пользователя для компоновки
            UserVM.UserGroupVMEdit = this;
            //Генерация нового имени
            GenerateNewName();
        }

        public string Error
        {
            get
            {
                return null;
            }
        }

        public string this[string columnName]
        {
            get
            {
                string res = null;
                switch (columnName)
                {
                    case "EditedName":
                        if (String.IsNullOrWhiteSpace(EditedName))
                            res = "Введите имя группы";
                        break;
                }
                // HasError is set on every lookup, so it reflects only the last column asked
                // about; a lookup of any column other than EditedName sets it to false.
                HasError = !String.IsNullOrEmpty(res);
                return res;
            }
        }

        //Проверка свойств
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    OnPropertyChanged("HasError");
                }
            }
        }

        #region Группа пользователя по умолчанию
        public IPR_UserVM UserVM { get; set; }
        #endregion
    }
}
