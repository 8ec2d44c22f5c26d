/*
 * Wraps one IPR_AccessType for binding. ID, Name and Color read from and write into the stored
 * _ipr_access_type, and they raise change notifications only when a value differs.
 * ShowWindowCommand opens a non-modal popup window whose control gets this same view model as
 * DataContext and the ItemsControl passed as the command parameter. The popup closes itself on
 * Escape or when it loses activation.
 */
using System;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.PlateReader;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    public class AccessTypeVM : ViewModelBaseNoDisposable
    {
        public AccessTypeVM(IPR_AccessType accessType)
        {
            _ipr_access_type = accessType;
        }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string ID
        {
            set 
            {
                // Equal values return early, so no PropertyChanged is raised and the wrapped
                // object is not written.
                if (_ipr_access_type.Id == value) return;
                _ipr_access_type.Id = value;
                OnPropertyChanged("ID");
            }
            get { return _ipr_access_type.Id; }
        }
        
        /// <summary>
        /// Имя
        /// </summary>
        public string Name
        {
            protected set
            {
                if (_ipr_access_type.Name == value) return;
                _ipr_access_type.Name = value;
                OnPropertyChanged("Name");
            }
            get { return _ipr_access_type.Name; }
        }

        /// <summary>
        /// Цвет
        /// </summary>
        public string Color
        {
            set 
            {
                if (_ipr_access_type.Color == value) return;
                _ipr_access_type.Color = value;
                OnPropertyChanged("Color");
            }
            get { return _ipr_access_type.Color; }
        }

        /// <summary>
        /// Комманда на отображение окна со списками
        /// </summary>
        public ICommand ShowWindowCommand
        {
            get 
            {
                // Created on first read and cached, so bindings always get the same command
                // instance; its parameter reaches ShowWindow as the ItemsControl.
                if (_showWindowCommand == null)
                    _showWindowCommand = new DelegateCommand<ItemsControl>(ShowWindow);
                return _showWindowCommand;
            }
        }
        /// <summary>
        /// Показать окно со списком номеров
        /// </summary>
        public void ShowWindow(ItemsControl listv)
        {  
            var win = new Window();
            var control = new PlateWindowControl();
            win.Content = control;
            control.DataContext = this;
            control.IntPlateList = listv;

            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            win.WindowStyle = WindowStyle.ToolWindow;
            win.ShowInTaskbar = false;
            win.Topmost = true;

            win.Closing += (object sender, CancelEventArgs e) =>
            {
                var mywin = sender as Window;
                if (mywin != null)
                {
                    // Tag marks a window that is already closing. The Deactivated handler checks
                    // it so it does not call Close on a window in the middle of closing, which WPF
                    // rejects with an InvalidOperationException.
                    mywin.Tag = true;
                }
            };

            win.Deactivated += (object sender, EventArgs e) =>
            {
                var mywin = sender as Window;
                // Clicking anywhere outside the popup deactivates it and so dismisses it, unless
                // it is already closing.
                if((mywin != null) && mywin.Tag == null)
                    mywin.Close();
            };

            win.KeyDown += (object sender, KeyEventArgs e) => 
            {
                var mywin = sender as Window;
                if (mywin == null) return;
                if (e.Key == Key.Escape)
                    mywin.Close();
            };

            // Show is non-modal, so ShowWindow returns at once and each call opens a further
            // independent window.
            win.Show();
        }

        /// <summary>
        /// Вернуть все в исходное состояние
        /// </summary>
        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Lazily created and cached in the same way as ShowWindowCommand; it runs
                // CancelToCurrent with no parameter.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }
        public void CancelToCurrent()
        { 
        }
        
        private IPR_AccessType _ipr_access_type;

        private DelegateCommand<ItemsControl> _showWindowCommand;
        private DelegateCommand              _cancelToCurrentCommand;
    }
}
