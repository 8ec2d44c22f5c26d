/*
 * Shared state for a user-group view model. It wraps an IPR_UserGroup and its ServerClientVM,
 * keeps a user-edited name next to the stored Name, and owns the IPR_PrivilegeVM that edits the
 * group's rights. IsEditedName is recomputed whenever either name changes, and IsNotEqualParam
 * combines it with PrivilegeVM.IsEdited. The privilege view model calls UpdateIsNotEqualParam back
 * when a flag changes.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс представляющий базу группы пользователей
    /// </summary>
    public class IPR_UserGroupVMBase : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Конструктор представления
        /// </summary>
        /// <param name="usergroup">Данные о группе</param>
        /// <param name="server">Клиент</param>
        public IPR_UserGroupVMBase(IPR_UserGroup usergroup, ServerClientVM server)
        {
            // Both arguments are required: the group is read just below, and GenerateNewName later
            // reads the server's group list.
            if (server == null) throw new ArgumentNullException("server");
            _server = server;

            if (usergroup == null) throw new ArgumentNullException("usergroup");
            _usergroup = usergroup;

            // A null privilege set becomes an empty one, so the flag getters and IsEdited always
            // have a set to read.
            if (usergroup.Privilege != null)
            {
                // A new set is built from the group's privileges and IPR_PrivilegeVM copies that
                // again, so usergroup.Privilege stays a separate object from the view model's
                // sets; the PrivilegeVM setter below writes a set back into the group.
                _privilegeVM = new IPR_PrivilegeVM(new(usergroup.Privilege), this);
            }
            else
            {
                //Полномочия группы
                _privilegeVM = new IPR_PrivilegeVM(new Thrift.Collections.THashSet<IPR_PrivilegeRights>(), this);
            }
        }

        //Данные о группе
        protected IPR_UserGroup _usergroup;

        /// <summary>
        /// Данные о группе
        /// </summary>
        public IPR_UserGroup IPR_UserGroup
        {
            get { return _usergroup; }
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

        #region Свойства
        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            get
            {
                return _usergroup.Id;
            }
            protected set
            {
                // Assigning the current ID is ignored. The setter is protected, so outside code
                // changes the ID through GenerateNewID.
                if (_usergroup.Id == value)
                    return;
                _usergroup.Id = value;
                OnPropertyChanged("ID");
            }
        }

        //Состояние редактирования имени группы
        protected bool _isEditedName;
        /// <summary>
        /// Состояние редактирования имени группы
        /// </summary>
        public bool IsEditedName
        {
            get
            {
                return _isEditedName;
            }
            set
            {
                if (value == _isEditedName)
                    return;
                _isEditedName = value;
                OnPropertyChanged("IsEditedName");
            }
        }


        /// <summary>
        /// Имя
        /// </summary>
        public string Name
        {
            get
            {
                return _usergroup.Name;
            }
            set
            {
                if (_usergroup.Name == value)
                    return;
                _usergroup.Name = value;

                // Name is compared with EditedName after it is stored. For example, Name "A" with
                // EditedName "B" gives IsEditedName true, and setting Name to "B" makes it false.
                IsEditedName = Name != EditedName;

                OnPropertyChanged("Name");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        //Имя, изменяемое пользователем
        private string _editedName;
        /// <summary>
        /// Имя, изменяемое пользователем
        /// </summary>
        public string EditedName
        {
            get
            {
                return _editedName;
            }
            set
            {
                // Both name setters ignore an unchanged value and then recompute IsEditedName from
                // the pair, so the flag depends only on whether the two strings differ.
                if (_editedName == value)
                    return;
                _editedName = value;

                IsEditedName = Name != _editedName;

                OnPropertyChanged("EditedName");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        //Состояния режима удаления
        protected bool _isRemoveConfirmMode;
        /// <summary>
        /// Состояния режима удаления
        /// </summary>
        public bool IsRemoveConfirmMode
        {
            get
            {
                return _isRemoveConfirmMode;
            }
            set
            {
                if (_isRemoveConfirmMode == value)
                    return;
                _isRemoveConfirmMode = value;
                OnPropertyChanged("IsRemoveConfirmMode");
            }
        }

        
        //Список доступов
        protected IPR_PrivilegeVM _privilegeVM;
        //Список доступов
        public IPR_PrivilegeVM PrivilegeVM
        {
            get
            {
                return _privilegeVM;
            }
            set
            {
                // value must not be null, since its IPR_Privilege is read at once. That saved set
                // becomes the group's Privilege object, so later ApplyEdit calls on this view
                // model update the group's set as well.
                _privilegeVM = value;

                _usergroup.Privilege = value.IPR_Privilege;
                OnPropertyChanged("PrivilegeVM");
                OnPropertyChanged("IsNotEqualParam");
            }
        }

        /// <summary>
        /// Состояние изменения параметров
        /// </summary>
        public bool IsNotEqualParam
        {
            get
            {
                return IsEditedName || PrivilegeVM.IsEdited;
            }
        }

        /// <summary>
        /// Обновление состояния внесения изменений
        /// </summary>
        public void UpdateIsNotEqualParam()
        {
            // Called by IPR_PrivilegeVM.UpdateIsEdited after each flag change, because
            // IsNotEqualParam is computed and has no setter to raise its own notice.
            OnPropertyChanged("IsNotEqualParam");
        }

        #endregion

        #region Подтверждение удаления
        private DelegateCommand _removeConfirmModeCommand;
        /// <summary>
        /// Команда подтверждения удаления
        /// </summary>
        public ICommand RemoveConfirmModeCommand
        {
            get
            {
                return _removeConfirmModeCommand ??
                    (_removeConfirmModeCommand = new DelegateCommand(RemoveConfirmMode));
            }
        }

        /// <summary>
        /// Подтверждения удаления
        /// </summary>
        protected void RemoveConfirmMode()
        {
            IsRemoveConfirmMode = true;
        }
        #endregion

        /// <summary>
        /// Генератор нового имени
        /// </summary>
        public void GenerateNewName()
        {
            //Блокировка коллекции
            Server.ServerUserGroupList.Lock();
            // try/finally makes sure Unlock runs even if the count or the name setters throw.
            try
            {
                // The chained assignment sets EditedName first and then Name to the same text, so
                // IsEditedName ends false. The number is one more than the count of
                // IPR_UserGroupVM items in the list; for example, three such groups give "Группа
                // 4". Items of other types, such as IPR_UserGroupAddVM, are not counted.
                Name = EditedName = "Группа " + (Server.ServerUserGroupList.OfType<IPR_UserGroupVM>().Count() + 1);
            }
            finally
            {
                //Разблокировка коллекции
                Server.ServerUserGroupList.Unlock();
            }
        }

        /// <summary>
        /// Генератор нового ID
        /// </summary>
        public void GenerateNewID()
        {
            // Each call stores a new random GUID string, which differs from the old ID, so the ID
            // notice is raised.
            ID = Guid.NewGuid().ToString();
        }
    }
}
