/*
 * View model for an existing user group. It adds the list of users in the group, a fixed-ID check
 * that blocks editing, and commands for cancelling edits and for a two-step delete confirmation.
 * Cancelling restores EditedName from Name and resets the privilege working set through
 * PrivilegeVM. The confirmation flag here, IsNeedRemoveConfirm, is separate from the base class's
 * IsRemoveConfirmMode.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс представляющий группы пользователей
    /// </summary>
    public class IPR_UserGroupVM : IPR_UserGroupVMBase
    {
        // Список пользователей в группе
        private SafeObservable<IPR_UserVM> _userlist = new SafeObservable<IPR_UserVM>();

        /// <summary>
        /// Конструктор представления
        /// </summary>
        /// <param name="usergroup">Данные о группе</param>
        /// <param name="server">Клиент</param>
        public IPR_UserGroupVM(IPR_UserGroup usergroup, ServerClientVM server)
            : base(usergroup, server)
        {
            // Starting EditedName from Name makes IsEditedName false, so a freshly loaded group
            // shows no pending edits.
            EditedName = Name;
            IsExpanded = true;
        }

        /// <summary>
        /// Список пользователей в группе
        /// </summary>
        public SafeObservable<IPR_UserVM> UserVMList
        {
            get { return _userlist; }
            set
            {
                // Assigning the same list instance is ignored and raises no notice.
                if (_userlist == value)
                    return;
                _userlist = value;
                OnPropertyChanged("UserVMList");
            }
        }

        /// <summary>
        /// Возможность редактирования (группу по умолчанию редактировать нельзя)
        /// </summary>
        public bool CanEdit
        {
            get
            {
                // Only the group whose Id equals this fixed identifier is reported as not
                // editable; any other Id gives true.
                return _usergroup.Id != "43b73404-753e-4454-b25a-384eceb9fb13";
            }
        }

        #region Отмена изменения параметров
        private DelegateCommand _сancelChangeParamCommand;
        /// <summary>
        /// Команда отмены изменения параметров
        /// </summary>
        public ICommand CancelChangeParamCommand
        {
            get
            {
                // The command is created on first read and then reused, so bindings always get the
                // same instance.
                return _сancelChangeParamCommand ??
                    (_сancelChangeParamCommand = new DelegateCommand(CancelChangeParam));
            }
        }

        /// <summary>
        /// Отмена внесения изменений в параметры группы
        /// </summary>
        public virtual void CancelChangeParam()
        {
            // EditedName is restored first, which sets IsEditedName false. The privilege reset
            // then raises IsEdited and the group's IsNotEqualParam, and the last notice covers the
            // name change as well.
            EditedName = Name;
            PrivilegeVM.CancelChangeParam();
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
            // Pending edits are discarded before the confirmation is shown, so the confirmation
            // always starts from the saved name and privileges.
            CancelChangeParam();
            IsNeedRemoveConfirm = true;
        }
        #endregion

        #region Отмена удаления
        private DelegateCommand _cancelRemoveCommand;
        /// <summary>
        /// Команда отмены удаления группы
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
            // Only hides the confirmation; edits discarded by RemoveConfirm are not restored.
            IsNeedRemoveConfirm = false;
        }

        #endregion
    }
}
