/*
 * View model for one user: it wraps an IPR_User, hashes passwords as they are set, validates the
 * login through IDataErrorInfo, and tracks the user's group in two references. UserGroupVM is the
 * group the user belongs to, and its setter moves the user between group lists and writes the
 * group ID into the record. UserGroupVMEdit is the group chosen in the editor and may be any group
 * view model, including one still being created. IsEditedUserGroup, and through it
 * IsNotEqualParam, is true while the two references differ.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_UserVM : ViewModelBaseNoDisposable, System.ComponentModel.IDataErrorInfo
    {
        protected bool _hasError;

        protected IPR_User _user;

        /// <summary>
        /// IPR_User
        /// </summary>
        public IPR_User IPR_User
        {
            get { return _user; }
        }

        //Клиент
        private ServerClientVM _server;
        /// <summary>
        /// Клиент
        /// </summary>
        public ServerClientVM Server
        {
            get { return _server; }
        }


        /// <summary>
        /// Конструктор представления
        /// </summary>
        /// <param name="user">Данные о пользователе</param>
        /// <param name="server">Клиент</param>
        public IPR_UserVM(IPR_User user, ServerClientVM server)
        {
            if (user == null) throw new ArgumentNullException("user");
            _user = user;

            if (server == null) throw new ArgumentNullException("server");
            _server = server;

            // The chained assignment sets UserGroupVM first, which adds this user to that group's
            // list and briefly makes IsEditedUserGroup true. It then sets UserGroupVMEdit to the
            // same group, which makes it false again.
            UserGroupVMEdit = UserGroupVM = Server.GetUserGroupByID(user.Usergroupid);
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
                    case "Login":
                        if (String.IsNullOrWhiteSpace(Login))
                            res = "Введите логин пользователя";
                        break;
                }
                // As in the group add view model, HasError tracks only the last column queried; a
                // lookup of any column other than Login resets it to false.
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


        #region Свойства

        /// <summary>
        /// Логин
        /// </summary>
        public string Login
        {
            get
            {
                return _user.Login;
            }
            set
            {
                if (_user.Login == value)
                    return;
                _user.Login = value;
                OnPropertyChanged("Login");
            }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            get
            {
                return _user.Password;
            }
            set
            {
                // The setter stores a hash of the given text and the getter returns that stored
                // hash, so reading Password and assigning it back would store a hash of the hash.
                // Every assignment raises the notice, even for an equal value.
                _user.Password = User.GetBase64SHA1Hash(value);
                OnPropertyChanged("Password");
            }
        }


        //Группа пользователя
        protected IPR_UserGroupVM _userGroupVM;
        /// <summary>
        /// Группа пользователя
        /// </summary>
        public IPR_UserGroupVM UserGroupVM
        {
            get
            {
                return _userGroupVM;
            }
            set
            {
                if (_userGroupVM == value)
                    return;

                // The user leaves the old group's list before the field changes and joins the new
                // group's list afterwards, so this setter keeps the user in at most one group
                // list.
                if (UserGroupVM != null)
                {
                    UserGroupVM.UserVMList.Remove(this);
                }
                _userGroupVM = value;
                if (UserGroupVM != null)
                {
                    // When value is null, the user is only removed from the old group, and
                    // Usergroupid keeps the old group's ID.
                    _user.Usergroupid = UserGroupVM.ID;
                    UserGroupVM.UserVMList.Add(this);
                }

                // Groups are compared by reference: the edited group counts as changed unless it
                // is the same object as the current group.
                IsEditedUserGroup = UserGroupVM != UserGroupVMEdit;

                OnPropertyChanged("UserGroupVM");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        //Группа пользователя, редактируемая пользователем
        protected IPR_UserGroupVMBase _userGroupVMEdit;
        /// <summary>
        /// Группа пользователя
        /// </summary>
        public IPR_UserGroupVMBase UserGroupVMEdit
        {
            get
            {
                return _userGroupVMEdit;
            }
            set
            {
                if (_userGroupVMEdit == value)
                    return;
                _userGroupVMEdit = value;

                IsEditedUserGroup = UserGroupVM != UserGroupVMEdit;

                OnPropertyChanged("UserGroupVMEdit");
                OnPropertyChanged("IsNotEqualParam");
                // CanRemove is raised here because it is recomputed on read; the UserGroupVM
                // setter does not raise it.
                OnPropertyChanged("CanRemove");
            }
        }


        /// <summary>
        /// Состояние редактирования группы пользователя 
        /// </summary>
        protected bool _isEditedUserGroup;
        /// <summary>
        /// Состояние редактирования группы пользователя
        /// </summary>
        public bool IsEditedUserGroup
        {
            get
            {
                return _isEditedUserGroup;
            }
            set
            {
                if (value == _isEditedUserGroup)
                    return;
                _isEditedUserGroup = value;
                OnPropertyChanged("IsEditedUserGroup");
                OnPropertyChanged("IsNotEqualParam");
            }
        }


        /// <summary>
        /// Состояние удаления
        /// </summary>
        public bool CanRemove
        {
            get
            {
                // Removal is refused only when the user's current group has the fixed identifier
                // and that group has one user or none. For example, with two users in that group,
                // this returns true for each of them; with one user, it returns false.
                if (UserGroupVM != null && 
                    UserGroupVM.ID == "43b73404-753e-4454-b25a-384eceb9fb13" && UserGroupVM.UserVMList.Count <= 1)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Состояние изменения параметров
        /// </summary>
        public bool IsNotEqualParam
        {
            get
            {
                // Only the group choice counts as a pending edit here, because the Login and
                // Password setters write straight into the record.
                return IsEditedUserGroup;
            }
        }
        #endregion

        #region Отмена изменения параметров
        private DelegateCommand _сancelChangeParamCommand;
        /// <summary>
        /// Команда отмены изменения параметров
        /// </summary>
        public ICommand CancelChangeParamCommand
        {
            get
            {
                return _сancelChangeParamCommand ??
                    (_сancelChangeParamCommand = new DelegateCommand(CancelChangeParam));
            }
        }

        /// <summary>
        /// Отмена внесения изменений в параметры пользователя
        /// </summary>
        public virtual void CancelChangeParam()
        {
            // Reverts the editor's choice to the current group; both then refer to the same
            // object, so IsEditedUserGroup becomes false. A login or password already written is
            // not reverted.
            UserGroupVMEdit = UserGroupVM;
            OnPropertyChanged("IsNotEqualParam");
        }
        #endregion

        #region Подтверждение удаления
        private DelegateCommand _removeConfirmCommand;
        /// <summary>
        /// Команда подтверждения удаления
        /// </summary>
        public ICommand RemoveConfirmCommand
        {
            get
            {
                return _removeConfirmCommand ??
                    (_removeConfirmCommand = new DelegateCommand(RemoveConfirm));
            }
        }

        private bool _isNeedRemoveConfirm;
        /// <summary>
        /// Подтверждение удаления
        /// </summary>
        public bool IsNeedRemoveConfirm
        {
            get
            {
                return _isNeedRemoveConfirm;
            }
            set
            {
                if (_isNeedRemoveConfirm == value)
                    return;
                _isNeedRemoveConfirm = value;
                OnPropertyChanged("IsNeedRemoveConfirm");
            }
        }

        /// <summary>
        /// Подтверждения удаления
        /// </summary>
        protected void RemoveConfirm()
        {
            // The pending group choice is discarded before the confirmation appears.
            CancelChangeParam();
            IsNeedRemoveConfirm = true;
        }
        #endregion

        #region Отмена удаления
        private DelegateCommand _cancelRemoveCommand;
        /// <summary>
        /// Команда отмены удаления пользователя
        /// </summary>
        public ICommand CancelRemoveCommand
        {
            get
            {
                return _cancelRemoveCommand ??
                    (_cancelRemoveCommand = new DelegateCommand(CancelRemove));
            }
        }

        /// <summary>
        /// Отмена удаления
        /// </summary>
        protected void CancelRemove()
        {
            IsNeedRemoveConfirm = false;
        }

        #endregion

        /// <summary>
        /// Загружаем изменения
        /// </summary>
        public void LoadChangeFrom(IPR_User user)
        {
            // Login is always copied from the incoming record. The group is reloaded only when the
            // record marks usergroupid as set, using the same chained assignment as the
            // constructor, so the edited and current groups match afterwards.
            Login = user.Login;
            if (user.__isset.usergroupid) UserGroupVMEdit = UserGroupVM = Server.GetUserGroupByID(user.Usergroupid);
        }
    }
}
