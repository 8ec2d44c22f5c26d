/*
 * Wraps an IPR_GetLogParam request, writing the Server and Mediaserver choices straight into it.
 * It also holds the display state for the fetched log: the lines in TextList and the IsShow flag.
 * The constructor starts with Server selected, and CloseViewLog hides the view and drops the
 * lines.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_GetLogParamVM : ViewModelBaseNoDisposable
    {
        private IPR_GetLogParam _getlogparam;

        public IPR_GetLogParamVM(IPR_GetLogParam getlogparam)
        {
            if (getlogparam == null)
                throw new ArgumentNullException("getlogparam");
            this._getlogparam = getlogparam;
            Time = DateTime.Now;
            // Server starts selected; Mediaserver keeps whatever value the wrapped request already
            // has.
            Server = true;
        }
        public IPR_GetLogParam IPR_GetLogParam
        {
            get { return _getlogparam; }
        }
        public DateTime Time { 
            get 
            {
            return default(DateTime);
            }
            set
            {
                OnPropertyChanged("Time");
            }
        }
        public bool Server
        {
            get
            {
                return _getlogparam.Server;
            }
            set
            {
                if (_getlogparam.Server == value)
                    return;
                _getlogparam.Server = value;
                OnPropertyChanged("Server");
            }
        }
        public bool Mediaserver
        {
            get
            {
                return _getlogparam.Mediaserver;
            }
            set
            {
                if (_getlogparam.Mediaserver == value)
                    return;
                _getlogparam.Mediaserver = value;
                OnPropertyChanged("Mediaserver");
            }
        }
        /// <summary>
        /// Starts as an empty list rather than null, so bindings read no lines before a log
        /// arrives.
        /// </summary>
        protected List<string> _textList=new List<string>();
        public List<string> TextList
        {
            get
            {
                return _textList;
            }
            set
            {
                // Replaces the list and notifies. List<string> raises no change events of its own,
                // so lines added in place are not announced, and a refresh needs a new list
                // assigned, as CloseViewLog does.
                _textList = value;
                OnPropertyChanged("TextList");
            }
        }

        protected bool _isShow = false;
        public bool IsShow
        {
            get
            {
                return _isShow;
            }
            set
            {
                // The equality guard means repeated hide or show requests raise no extra
                // notifications.
                if (_isShow == value) 
                    return;
                _isShow = value;
                OnPropertyChanged("IsShow");
            }
        }
        private DelegateCommand _closeViewLogCommand;
        public ICommand CloseViewLogCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_closeViewLogCommand == null)
                    _closeViewLogCommand = new DelegateCommand(CloseViewLog);
                return _closeViewLogCommand;
            }
        }
        public void CloseViewLog()
        {
            // Hides the view first, then swaps in an empty list rather than clearing the old one,
            // so anyone still holding the old list keeps its contents.
            IsShow = false;
            TextList = new List<string>();
        }
    }
}
