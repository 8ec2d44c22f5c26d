/*
 * Checks whether a newer release exists by downloading a plain-text version file and comparing
 * numbers read from it with App.Version. Results go out through change-notifying properties:
 * whether an update exists, both version strings and the release notes. CheckUpdateInit must be
 * called once to start a 20-hour repeating timer and run an immediate check. Each check runs on
 * its own new thread, so the property setters fire from that thread. OpenBrowser opens the product
 * page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class UpdateVersionVM : ViewModelBaseNoDisposable
    {
        private bool _isExistUpdate;
        private DispatcherTimer _checkUpdateTimer = new DispatcherTimer();
        protected string _newText;
        protected string _currentVersionText;
        protected string _newVersionText;

        public UpdateVersionVM()
        {
        }

        public bool IsExistUpdate
        {
            get { return _isExistUpdate; }
            set
            {
                if (value == _isExistUpdate) return;
                _isExistUpdate = value;
                OnPropertyChanged("IsExistUpdate");
            }
        }

        public string NewText
        {
            get { return _newText; }
            set
            {
                if (_newText == value) return;
                _newText = value;
                OnPropertyChanged("NewText");
            }
        }

        public string CurrentVersionText
        {
            get { return _currentVersionText; }
            set
            {
                if (_currentVersionText == value) return;
                _currentVersionText = value;
                OnPropertyChanged("CurrentVersionText");
            }
        }

        public string NewVersionText
        {
            get { return _newVersionText; }
            set
            {
                if (_newVersionText == value) return;
                _newVersionText = value;
                OnPropertyChanged("NewVersionText");
            }
        }

        public void CheckUpdateInit()
        {
            // Hours, minutes and seconds, so the timer ticks every 20 hours; the direct
            // CheckUpdate call below covers startup.
            _checkUpdateTimer.Interval = new TimeSpan(20, 0, 0);
            _checkUpdateTimer.Tick += new EventHandler(checkUpdateTimer_Tick);
            _checkUpdateTimer.Start();
            CheckUpdate();
        }

        private void checkUpdateTimer_Tick(object sender, EventArgs e)
        {
            CheckUpdate();
        }

        public void CheckUpdate()
        {
            // The download blocks, so it runs on a separate thread; the properties below are
            // therefore set from this thread, not the dispatcher's.
            Thread thread = new Thread(new ThreadStart(() =>
             {
                 bool isExistUpdate = false;
                 try
                 {
                     CurrentVersionText = App.Version;
                     int currentVersionInt1;
                     // The result is ignored; if parsing fails, TryParse leaves currentVersionInt1
                     // at 0, so any parseable newer number counts as an update.
                     IsVersionStringPure(CurrentVersionText, out currentVersionInt1);
                     WebClient myWebClient = new WebClient();
                     using (MemoryStream mem = new MemoryStream(myWebClient.DownloadData("http://vendor.example/files/downloads/video/version")))
                     {
                         StreamReader reader = new StreamReader(mem);
                         // The first line holds the latest version; an empty response returns with
                         // no update flagged.
                         string buf = reader.ReadLine();
                         if (buf == null) return;
                         NewVersionText = buf;
                         int newVersionInt2;
                         IsVersionStringPure(NewVersionText, out newVersionInt2);
                         // Only a strictly larger number counts. An equal or smaller one returns
                         // before any release notes are read.
                         if (newVersionInt2 > currentVersionInt1) isExistUpdate = true;
                         else return;
                         // The second line is skipped unread.
                         reader.ReadLine();
                         StringBuilder sb = new StringBuilder();
                         buf = reader.ReadLine();
                         while (buf != null)
                         {
                             int versionForNewVersion;
                             // Notes are collected until a line parses to a version at or below
                             // the current one. Example: with current 40 and lines "x.x.x.42",
                             // notes, "x.x.x.41", notes, "x.x.x.40", the text is gathered up to
                             // the "…40" line, so it covers only releases 41 and 42.
                             if (IsVersionStringPure(buf, out versionForNewVersion) && versionForNewVersion <= currentVersionInt1) break;
                             sb.AppendLine(buf);
                             buf = reader.ReadLine();
                         }
                         NewText = sb.ToString();
                     }
                 }
                 catch (Exception e)
                 {
                     // Failures are only logged; the flag below still depends on whether the
                     // version comparison succeeded first.
                     Log.Error(e.Message);
                 }
                 finally
                 {
                     // Set in finally so a failure while reading the notes still reports the
                     // update. This code only ever sets the flag to true and never clears it.
                     if (isExistUpdate) IsExistUpdate = true;
                 }
             }
             ));
            thread.Start();
        }

        public static bool IsVersionStringPure(string version, out int verint)
        {
            string ver = "";
            int pos1 = version.IndexOf('.');
            if (pos1 != -1)
            {
                int pos2 = version.IndexOf('.', pos1 + 1);
                if (pos2 != -1)
                {
                    int pos3 = version.IndexOf('.', pos2 + 1);
                    if (pos3 != -1)
                    {
                        int poseol = pos3 + 1;
                        while (version.Length > poseol)
                        {
                            if (!char.IsDigit(version[poseol])) break;
                            poseol++;
                        }
                        ver = version.Substring(pos3 + 1, poseol - pos3 - 1);
                    }
                }
            }
            return Int32.TryParse(ver, out verint);
        }

        private Commands.DelegateCommand _openBrowserCommand;
        public System.Windows.Input.ICommand OpenBrowserCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                if (_openBrowserCommand == null)
                {
                    _openBrowserCommand = new Commands.DelegateCommand(OpenBrowser);
                }
                return _openBrowserCommand;
            }
        }

        public void OpenBrowser()
        {
            try
            {
                // Any failure to start the browser is swallowed here.
                try
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo("http://vendor.example/products/modul-raspoznavaniya-avtomobilnyh-nomerov/#t4"));
                }
                catch { }
            }
            catch (Exception e)
            {
                Log.Warn("Не удалось открыть " + e.Message);
                JournalList.Warning("Не удалось открыть " + e.Message, true);
            }
        }
    }
}
