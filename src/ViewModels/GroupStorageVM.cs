/*
 * Editable archive group that adds an edit mode and a remove-confirmation mode to the base group,
 * each a flag set through commands the view binds. ChangeEditMode toggles edit mode only when
 * CanEdit is true and otherwise forces it off. CancelChangeGroupStorage resets the typed name and
 * clears both modes. New instances start expanded.
 */
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс группы для архива
    /// </summary>
    public class GroupStorageVM : GroupStorageBaseVM
    {
        protected bool _isEditMode;
        /// <summary>
        /// Включение режима редактирования
        /// </summary>
        public bool IsEditMode
        {
            get
            {

                return _isEditMode;

            }
            set
            {

                if (_isEditMode == value)
                {
                    return;
                }
                _isEditMode = value;
                OnPropertyChanged("IsEditMode");
            }
        }

        protected bool _isRemoveConfirmMode;
        /// <summary>
        /// Включение режима запроса на удаление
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
                {
                    return;
                }
                _isRemoveConfirmMode = value;
                OnPropertyChanged("IsRemoveConfirmMode");
            }
        }
        /// <summary>
        /// Группу Default (хранящую устройства незадействованные в других группах) нельзя редактировать
        /// </summary>
        public bool CanEdit
        {
            get
            {
                // Exact string comparison against a fixed ID, computed on every read with no
                // change notification.
                return _groupStorage.Id != "adb3612e-a23a-4805-b81c-70c1b8d2d748";
            }
        }

        #region constructor
        /// <summary>
        /// Конструктор для группы хранения
        /// </summary>
        /// <param name="groupStorage"></param>
        /// <param name="server"></param>
        public GroupStorageVM(IPR_GroupStorage groupStorage, ServerClientVM server)
            : base(groupStorage, server)
        {
            IsExpanded = true;
            
        }
        #endregion

        #region commands

        private DelegateCommand _removeConfirmModeCommand;
        /// <summary>
        /// Включение режима запроса на удаление
        /// </summary>
        public ICommand RemoveConfirmModeCommand
        {

            get
            {
                // Each command here is created on first read, and the same instance is returned
                // afterwards.
                if (_removeConfirmModeCommand == null)
                {
                    _removeConfirmModeCommand =
                        new DelegateCommand(RemoveConfirmMode);
                }
                return _removeConfirmModeCommand;
            }
        }

        /// <summary>
        /// Включение режима запроса на удаление 
        /// </summary>
        protected void RemoveConfirmMode()
        {

            // Only sets the flag, with no CanEdit check.
            IsRemoveConfirmMode = true;
        }


        private DelegateCommand _changeEditModeCommand;
        /// <summary>
        /// Включение режима редактирования
        /// </summary>
        public ICommand ChangeEditModeCommand
        {

            get
            {
                if (_changeEditModeCommand == null)
                {
                    _changeEditModeCommand =
                        new DelegateCommand(ChangeEditMode);
                }
                return _changeEditModeCommand;
            }
        }

        /// <summary>
        /// Реализация команды включения режима редактирования
        /// </summary>
        protected void ChangeEditMode()
        {
            if (CanEdit == false)
            {
                // For a group that cannot be edited, the command always leaves edit mode off, even
                // if it was on.
                IsEditMode = false;
                return;
            }
            // Otherwise each call flips the mode.
            IsEditMode = !IsEditMode;
        }


        private DelegateCommand _cancelChangeGroupStorageCommand;
        /// <summary>
        /// Выключение режимов редактирования и удаления
        /// </summary>
        public ICommand CancelChangeGroupStorageCommand
        {

            get
            {
                if (_cancelChangeGroupStorageCommand == null)
                {
                    _cancelChangeGroupStorageCommand =                      
                        new DelegateCommand(CancelChangeGroupStorage);
                }
                return _cancelChangeGroupStorageCommand;
            }
        }

        public virtual void CancelChangeGroupStorage()
        {
            // Copying Name back into EditedName makes the base setter set IsEditedName to false,
            // which turns the apply state off.
            EditedName = Name;
            IsEditMode = false;
            IsRemoveConfirmMode = false;
        }
        #endregion

    }
}
