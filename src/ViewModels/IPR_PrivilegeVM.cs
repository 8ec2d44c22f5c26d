/*
 * Keeps a user group's access rights as two sets of IPR_PrivilegeRights: a saved set and a working
 * copy that the UI edits through one bool property per right. Each flag getter tests whether the
 * right is in the working copy. Each setter adds or removes the right, raises its own change
 * notice and calls UpdateIsEdited, which makes the owning group re-raise IsNotEqualParam. IsEdited
 * compares the two sets with SetEquals. ApplyEdit copies the working set into the saved one,
 * CancelChangeParam copies it the other way, and both then call UpdateRights so that bindings
 * reread every flag.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Класс представлявления доступа
    /// </summary>
    public class IPR_PrivilegeVM : ViewModelBaseNoDisposable
    {
        //Группа клиента
        private IPR_UserGroupVMBase _userGroupVM;

        // Cуществующие доступы
        protected Thrift.Collections.THashSet<IPR_PrivilegeRights> _privilege = new Thrift.Collections.THashSet<IPR_PrivilegeRights>();
        // Доступы для редактирования
        protected Thrift.Collections.THashSet<IPR_PrivilegeRights> _privilegeEdit = new Thrift.Collections.THashSet<IPR_PrivilegeRights>();

        /// <summary>
        /// Конструктор представления
        /// </summary>
        /// <param name="privilege">Доступы</param>
        /// <param name="userGroupVM">Группа клиента</param>
        public IPR_PrivilegeVM(Thrift.Collections.THashSet<IPR_PrivilegeRights> privilege, IPR_UserGroupVMBase userGroupVM)
        {
            // Rejecting null here gives an ArgumentNullException rather than a failure inside
            // CopyTHashSet when it enumerates the source.
            if (privilege == null) throw new ArgumentNullException("privilege");
            // Both sets are filled from the caller's set instead of holding it. Toggling flags
            // later changes neither the caller's set nor the other field, and right after these
            // two copies IsEdited is false.
            CopyTHashSet(_privilege, privilege);
            CopyTHashSet(_privilegeEdit, privilege);

            // The owning group is required, because UpdateIsEdited uses it to refresh the group's
            // IsNotEqualParam.
            if (userGroupVM == null) throw new ArgumentNullException("userGroupVM");
            _userGroupVM = userGroupVM;
        }

        /// <summary>
        /// Состояние изменений
        /// </summary>
        public bool IsEdited
        {
            // True when the working set differs from the saved set in any member. For example,
            // saved {DEVICE_VIEW} and working {DEVICE_VIEW, ARCHIVE_VIEW} differ in count, so this
            // returns true.
            get { return !SetEquals(_privilege, _privilegeEdit); }
        }

        /// <summary>
        /// Оригинальный параметр
        /// </summary>
        public Thrift.Collections.THashSet<IPR_PrivilegeRights> IPR_Privilege
        {
            // Returns the saved set object itself, so a caller that adds to it changes what
            // IsEdited compares against.
            get { return _privilege; }
        }

        /// <summary>
        /// Параметр для редактирования
        /// </summary>
        public Thrift.Collections.THashSet<IPR_PrivilegeRights> IPR_PrivilegeEdit
        {
            // Returns the working set object itself; changes made through it bypass the flag
            // setters, so no change notices are raised for them.
            get { return _privilegeEdit; }
        }

        /// <summary>
        /// Группа клиента
        /// </summary>
        public IPR_UserGroupVMBase UserGroupVM
        {
            get { return _userGroupVM; }
        }

        #region Доступы пользователя

        /// <summary>
        /// создания изменения и удаления конфигурации устройств
        /// </summary>
        public bool DEVICE_CHANGE
        {
            get
            {
                // The flag reads the working set, so it shows pending edits rather than the saved
                // state.
                return _privilegeEdit.Contains(IPR_PrivilegeRights.DEVICE_CHANGE);
            }
            set
            {
                if (value)
                {
                    // Adding a right that is already in the set leaves the set unchanged, so
                    // setting true twice has no further effect on the contents.
                    _privilegeEdit.Add(IPR_PrivilegeRights.DEVICE_CHANGE);
                    // Если пользователь может менять, то автоматически разрешается список
                    DEVICE_VIEW = true;
                }
                else
                {
                    // Clearing DEVICE_CHANGE leaves DEVICE_VIEW as it is; the view right stays
                    // granted until it is switched off on its own.
                    _privilegeEdit.Remove(IPR_PrivilegeRights.DEVICE_CHANGE);
                }
                // This notice is raised even when the set did not change, and on the true branch
                // it comes after the nested DEVICE_VIEW setter has already raised its own notice
                // and called UpdateIsEdited.
                OnPropertyChanged("DEVICE_CHANGE");
                // UpdateIsEdited runs after the set change, so IsEdited and the group's
                // IsNotEqualParam are recomputed from the new contents.
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// просмотра статуса устройства
        /// </summary>
        public bool DEVICE_VIEW
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.DEVICE_VIEW);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.DEVICE_VIEW);
                }
                else
                {
                    // Removing a right that is not in the set does nothing, and turning
                    // DEVICE_VIEW off does not touch DEVICE_CHANGE.
                    _privilegeEdit.Remove(IPR_PrivilegeRights.DEVICE_VIEW);
                }
                OnPropertyChanged("DEVICE_VIEW");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// добавить устройство в список устройств
        /// </summary>
        public bool DEVICE_ADD
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.DEVICE_ADD);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.DEVICE_ADD);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.DEVICE_ADD);
                }
                OnPropertyChanged("DEVICE_ADD");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// удалить устройство из списка устройств
        /// </summary>
        public bool DEVICE_REMOVE
        {
            get
            {
                // This flag is backed by the SERVER_DEVICE_REMOVE right, while its change notice
                // uses the property name DEVICE_REMOVE, which is also the name UpdateRights
                // raises.
                return _privilegeEdit.Contains(IPR_PrivilegeRights.SERVER_DEVICE_REMOVE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.SERVER_DEVICE_REMOVE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.SERVER_DEVICE_REMOVE);
                }
                OnPropertyChanged("DEVICE_REMOVE");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// просмотра архива
        /// </summary>
        public bool ARCHIVE_VIEW
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.ARCHIVE_VIEW);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.ARCHIVE_VIEW);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.ARCHIVE_VIEW);
                }
                OnPropertyChanged("ARCHIVE_VIEW");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// Same pattern as the flags above: read from and write to the working set, raise the
        /// property's own notice, then refresh the edit state. The string passed to
        /// OnPropertyChanged must match the property name for bindings to update.
        /// </summary>
        public bool SERVER_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.SERVER_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.SERVER_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.SERVER_CHANGE);
                }
                OnPropertyChanged("SERVER_CHANGE");
                UpdateIsEdited();
            }
        }

        public bool SCHEDULE_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.SCHEDULE_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.SCHEDULE_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.SCHEDULE_CHANGE);
                }
                OnPropertyChanged("SCHEDULE_CHANGE");
                UpdateIsEdited();
            }
        }

        public bool STORAGE_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.STORAGE_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.STORAGE_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.STORAGE_CHANGE);
                }
                OnPropertyChanged("STORAGE_CHANGE");
                UpdateIsEdited();
            }
        }

        public bool JOURNAL_VIEW
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.JOURNAL_VIEW);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.JOURNAL_VIEW);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.JOURNAL_VIEW);
                }
                OnPropertyChanged("JOURNAL_VIEW");
                UpdateIsEdited();
            }
        }

        public bool USERS_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.USERS_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.USERS_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.USERS_CHANGE);
                }
                OnPropertyChanged("USERS_CHANGE");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// The PLATE_RECOG flags are independent: setting one neither grants nor removes the
        /// others, unlike DEVICE_CHANGE, which also grants DEVICE_VIEW.
        /// </summary>
        public bool PLATE_RECOG_CONFIG
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_RECOG_CONFIG);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_RECOG_CONFIG);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_RECOG_CONFIG);
                }
                OnPropertyChanged("PLATE_RECOG_CONFIG");
                UpdateIsEdited();
            }
        }

        public bool PLATE_RECOG_VIEW
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_RECOG_VIEW);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_RECOG_VIEW);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_RECOG_VIEW);
                }
                OnPropertyChanged("PLATE_RECOG_VIEW");
                UpdateIsEdited();
            }
        }

        public bool PLATE_RECOG_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_RECOG_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_RECOG_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_RECOG_CHANGE);
                }
                OnPropertyChanged("PLATE_RECOG_CHANGE");
                UpdateIsEdited();
            }
        }

        public bool PLATE_RECOG_REMOVE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_RECOG_REMOVE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_RECOG_REMOVE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_RECOG_REMOVE);
                }
                OnPropertyChanged("PLATE_RECOG_REMOVE");
                UpdateIsEdited();
            }
        }

        public bool PLATE_ACCESS_LIST_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_ACCESS_LIST_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_ACCESS_LIST_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_ACCESS_LIST_CHANGE);
                }
                OnPropertyChanged("PLATE_ACCESS_LIST_CHANGE");
                UpdateIsEdited();
            }
        }

        public bool PLATE_PERMISSION_CHANGE
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.PLATE_PERMISSION_CHANGE);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.PLATE_PERMISSION_CHANGE);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.PLATE_PERMISSION_CHANGE);
                }
                OnPropertyChanged("PLATE_PERMISSION_CHANGE");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// EXECUTING_DEVICE_CONFIG and EXECUTING_REACTION_CONFIG are set independently; neither
        /// setter touches the other.
        /// </summary>
        public bool EXECUTING_DEVICE_CONFIG
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.EXECUTING_DEVICE_CONFIG);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.EXECUTING_DEVICE_CONFIG);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.EXECUTING_DEVICE_CONFIG);
                }
                OnPropertyChanged("EXECUTING_DEVICE_CONFIG");
                UpdateIsEdited();
            }
        }

        public bool EXECUTING_REACTION_CONFIG
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.EXECUTING_REACTION_CONFIG);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.EXECUTING_REACTION_CONFIG);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.EXECUTING_REACTION_CONFIG);
                }
                OnPropertyChanged("EXECUTING_REACTION_CONFIG");
                UpdateIsEdited();
            }
        }

        /// <summary>
        /// Last flag of the region. A right added after it also needs its name added to
        /// UpdateRights, so that cancel and apply refresh its binding.
        /// </summary>
        public bool EXPORT_SERVER_DATA
        {
            get
            {
                return _privilegeEdit.Contains(IPR_PrivilegeRights.EXPORT_SERVER_DATA);
            }
            set
            {
                if (value)
                {
                    _privilegeEdit.Add(IPR_PrivilegeRights.EXPORT_SERVER_DATA);
                }
                else
                {
                    _privilegeEdit.Remove(IPR_PrivilegeRights.EXPORT_SERVER_DATA);
                }
                OnPropertyChanged("EXPORT_SERVER_DATA");
                UpdateIsEdited();
            }
        }

        #endregion

        /// <summary>
        /// Отменить изменения параметров
        /// </summary>
        public virtual void CancelChangeParam()
        {
            // Overwrites the working set with the saved one, discarding every pending toggle and
            // leaving the saved set as it is.
            CopyTHashSet(_privilegeEdit, _privilege);

            // The bulk copy bypassed the flag setters, so neither the IsEdited notice nor any flag
            // notice has been raised yet; these two calls raise them.
            UpdateIsEdited();
            UpdateRights();
        }

        /// <summary>
        /// Применить изменения параметров
        /// </summary>
        public virtual void ApplyEdit()
        {
            // Commits by copying the working set into the saved set. The working set keeps its
            // contents, so afterwards both hold the same rights and IsEdited is false.
            CopyTHashSet(_privilege, _privilegeEdit);

            UpdateIsEdited();
            UpdateRights();
        }

        /// <summary>
        /// Обновление состояния внесения изменений
        /// </summary>
        public void UpdateIsEdited()
        {
            if (UserGroupVM != null)
            {
                // The owning group re-raises IsNotEqualParam, which reads IsEdited through its
                // PrivilegeVM, so the group's combined edit state follows each flag change.
                UserGroupVM.UpdateIsNotEqualParam();
            }
            OnPropertyChanged("IsEdited");
        }

        /// <summary>
        /// Raises a change notice for every flag property by name, for use after a bulk copy that
        /// bypassed the setters.
        /// </summary>
        public void UpdateRights()
        {
            OnPropertyChanged("DEVICE_CHANGE");
            OnPropertyChanged("DEVICE_VIEW");
            OnPropertyChanged("DEVICE_ADD");
            OnPropertyChanged("DEVICE_REMOVE");
            OnPropertyChanged("ARCHIVE_VIEW");
            OnPropertyChanged("SERVER_CHANGE");
            OnPropertyChanged("SCHEDULE_CHANGE");
            OnPropertyChanged("STORAGE_CHANGE");
            OnPropertyChanged("JOURNAL_VIEW");
            OnPropertyChanged("USERS_CHANGE");
            OnPropertyChanged("PLATE_RECOG_CONFIG");
            OnPropertyChanged("PLATE_RECOG_VIEW");
            OnPropertyChanged("PLATE_RECOG_CHANGE");
            OnPropertyChanged("PLATE_RECOG_REMOVE");
            OnPropertyChanged("PLATE_ACCESS_LIST_CHANGE");
            OnPropertyChanged("PLATE_PERMISSION_CHANGE");
            OnPropertyChanged("EXECUTING_DEVICE_CONFIG");
            OnPropertyChanged("EXECUTING_REACTION_CONFIG");
            OnPropertyChanged("EXPORT_SERVER_DATA");
        }

        /// <summary>
        /// Сравнение удаленных доступов 
        /// </summary>
        /// <param name="privilege1">Доступ клиента</param>
        /// <param name="privilege2">Доступ для компоновки</param>
        /// <returns>Равенство доступов</returns>
        public static bool SetEquals(Thrift.Collections.THashSet<IPR_PrivilegeRights> privilege1, Thrift.Collections.THashSet<IPR_PrivilegeRights> privilege2)
        {
            // Sets hold no duplicates, so equal counts plus every member of the first being found
            // in the second means both hold the same rights. For example, {A, B} and {A, C} pass
            // the count test but fail on B. Neither argument may be null.
            if (privilege1.Count != privilege2.Count) return false;

            foreach (var privilege in privilege1)
            {
                if (privilege2.Contains(privilege) == false) return false;
            }
            
            return true;
        }

        /// <summary>
        /// Копирование THashSet в зависимости от пораметра передачи данных
        /// </summary>
        /// <param name="dest">Место назначения</param>
        /// <param name="source">Источник данных</param>
        public static void CopyTHashSet(Thrift.Collections.THashSet<IPR_PrivilegeRights> dest, Thrift.Collections.THashSet<IPR_PrivilegeRights> source)
        {
            // dest is cleared before it is filled, so dest and source must be different sets;
            // passing the same set twice would clear it and copy nothing.
            dest.Clear();
            foreach (var privilege in source)
            {
                dest.Add(privilege);
            }
        }

    }
}
