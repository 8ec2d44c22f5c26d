/*
 * Central view model of the client: it owns the server list, the device and camera-plate lists
 * merged from every server, the saved main settings, and the plate-alert and gate-control tool
 * windows. The constructor builds the lists, loads the XML settings and the stored server list,
 * which starts one add-server task per entry, and starts a 15-second reconnect timer. AddServer
 * keeps a placeholder entry at index 0 and inserts each real server sorted after it, then feeds
 * its devices into CombinedDeviceList. Setting properties write into MainConfig and re-save it at
 * once, while window geometry is saved when those windows close. On exit, servers are disposed,
 * windows closed and a named cross-process event is set.
 */
using NLog;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls;
using PrideTo.IPRecord.Main.Controls.Device;
using PrideTo.IPRecord.Main.Controls.HelperControls;
using PrideTo.IPRecord.Main.Controls.PlateReader;
using PrideTo.IPRecord.Main.Controls.TextOverDesktop;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using PrideTo.IPRecord.Main.ViewModels.Other;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;
using PrideTo.IPRecord.Main.ViewModels.ServerJournal;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using Screen = System.Windows.Forms.Screen;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Relies on ViewModelBase for OnPropertyChanged and for the disposal pattern that OnDispose
    /// and the disposed flag take part in.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region MainVariable

        /// <summary>
        /// Ticks every 15 seconds on the dispatcher thread to reconnect servers set to always
        /// reconnect; ExitEventHandler stops it first so no reconnect starts during shutdown.
        /// </summary>
        private DispatcherTimer _reconnectServerMainTimer;

        #endregion MainVariable  

        #region ConfigFileNames

        /// <summary>
        /// Shared by every NewRandomColor call, which is used only once the MarkedColors palette is
        /// used up.
        /// </summary>
        private static Random Rand = new Random();
        /// <summary>
        /// Turns each file name below into a full path through FullConfigName; every Serialize and
        /// Deserialize method in this class goes through it.
        /// </summary>
        private ConfigPath _configPath = new ConfigPath(true);
        /// <summary>
        /// Each settings group has its own XML file: main settings, alert window geometry,
        /// gate-control window geometry and the server list, so a bad file only loses its own
        /// group.
        /// </summary>
        private const string ConfigFileNameMain = "main.xml";
        private const string ConfigFileNameMainAlertWindow = "mainalertwindow.xml";
        private const string ConfigFileNameMainGateControlWindow = "maingatecontrolwindow.xml";
        private const string ConfigFileNameSCL = "serverclientlist.xml";

        #endregion ConfigFileNames

        #region Server

        #region ServerJournal

        /// <summary>
        /// Built near the end of the constructor; RefreshServerClientListOnlyConnected calls
        /// UpdateServerList on it whenever the connected-server views are refreshed.
        /// </summary>
        public ServerJournalManagerVM ServerJournalManager { get; protected set; }

        protected bool _isShowServerJournal;

        /// <summary>
        /// Like the other flag properties here, the setter returns early on an equal value, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public bool IsShowServerJournal
        {
            get { return _isShowServerJournal; }
            set
            {
                if (_isShowServerJournal == value) return;
                _isShowServerJournal = value;
                OnPropertyChanged("IsShowServerJournal");
            }
        }

        #endregion ServerJournal

        #region MainVideoSurveillanceTreeViewItem

        /// <summary>
        /// Built fresh on every read: a client header, the grid-templates item, a server header,
        /// then a snapshot of the connected servers. Because a new collection comes back each time,
        /// a bound tree only changes when RefreshServerClientListOnlyConnected raises change for
        /// this property.
        /// </summary>
        public ObservableCollection<object> MainVideoSurveillanceTreeViewItemsList
        {
            get
            {
                ObservableRangeCollection<object> mainComboItem = new ObservableRangeCollection<object>();

                mainComboItem.Add(new TreeViewDecorativeItemUpperVM("Клиент"));
                mainComboItem.Add(TreeViewItemGridTemplates);

                mainComboItem.Add(new TreeViewDecorativeItemVM("Сервер"));
                // ServerClientListOnlyConnected is itself a snapshot taken under the server list's
                // lock, so later connects or disconnects are not reflected in this collection.
                mainComboItem.AddRange(ServerClientListOnlyConnected);

                return mainComboItem;
            }
        }

        public TreeViewItemGridTemplatesVM TreeViewItemGridTemplates { get; protected set; }

        #endregion MainVideoSurveillanceTreeViewItem

        #region MainPlateReaderTreeViewItem

        /// <summary>
        /// Same shape as the surveillance tree list, but the client part holds the plate export and
        /// transport monitoring items instead of grid templates; it is also rebuilt on every read.
        /// </summary>
        public ObservableCollection<object> MainPlateReaderTreeViewItemsList
        {
            get
            {
                ObservableRangeCollection<object> mainComboItem = new ObservableRangeCollection<object>();

                mainComboItem.Add(new TreeViewDecorativeItemUpperVM("Клиент"));

                mainComboItem.Add(TreeViewItemPlateExport);
                mainComboItem.Add(TreeViewItemTransportMonitoring);

                mainComboItem.Add(new TreeViewDecorativeItemVM("Сервер"));
                mainComboItem.AddRange(ServerClientListOnlyConnected);

                return mainComboItem;
            }
        }


        public TreeViewItemPlateExportVM TreeViewItemPlateExport { get; protected set; }
        public TreeViewItemTransportMonitoringVM TreeViewItemTransportMonitoring { get; protected set; }

        /// <summary>
        /// Must run before either tree list is read; until then the three item properties are null
        /// and the lists would hold null entries. The constructor calls it after LoadConfig.
        /// </summary>
        protected void InitTreeViewItems()
        {
            TreeViewItemGridTemplates = new TreeViewItemGridTemplatesVM("Виды", "/IPVideoRecord;component/Images/mst_View-Small-Icons-01_32.png");
            TreeViewItemPlateExport = new TreeViewItemPlateExportVM("Экспорт в xml", "/IPVideoRecord;component/Images/mst_ProductBox-01-WF_24.png");
            TreeViewItemTransportMonitoring = new TreeViewItemTransportMonitoringVM("Колонка мониторинга", "/IPVideoRecord;component/Images/mst_Bullets-02_24.png");
        }
        #endregion MainPlateReaderTreeViewItem

        #region UpdateVersionVM

        /// <summary>
        /// Created and given CheckUpdateInit in the constructor; ShowUpdateWindow uses it as the
        /// DataContext of the update window.
        /// </summary>
        public UpdateVersionVM UpdateVersionObj { get; set; }

        #endregion UpdateVersionVM

        #region ServerPermission

        /// <summary>
        /// Grid-template editing and the surveillance page start allowed; storage, schedule, plate
        /// reader and archive view start denied until something sets them.
        /// </summary>
        private bool _isStorageEditAbility;
        private bool _isScheduleEditAbility;
        private bool _isGridTemplateEditAbility = true;
        private bool _isPlateReaderPageAbility;
        private bool _isArchiveViewPageAbility;
        private bool _isSurveillancePageAbility = true;
        
        /// <summary>
        /// All six permission properties share this pattern: no event on an equal value, otherwise
        /// store and raise PropertyChanged under the property's own name.
        /// </summary>
        public bool IsStorageEditAbility
        {
            get { return _isStorageEditAbility; }
            set
            {
                if (value == _isStorageEditAbility) return;
                _isStorageEditAbility = value;
                OnPropertyChanged("IsStorageEditAbility");
            }
        }

        public bool IsScheduleEditAbility
        {
            get { return _isScheduleEditAbility; }
            set
            {
                if (value == _isScheduleEditAbility) return;
                _isScheduleEditAbility = value;
                OnPropertyChanged("IsScheduleEditAbility");
            }
        }

        public bool IsGridTemplateEditAbility
        {
            get { return _isGridTemplateEditAbility; }
            set
            {
                if (value == _isGridTemplateEditAbility) return;
                _isGridTemplateEditAbility = value;
                OnPropertyChanged("IsGridTemplateEditAbility");
            }
        }

        public bool IsPlateReaderPageAbility
        {
            get { return _isPlateReaderPageAbility; }
            set
            {
                if (value == _isPlateReaderPageAbility) return;
                _isPlateReaderPageAbility = value;
                OnPropertyChanged("IsPlateReaderPageAbility");
            }
        }

        public bool IsArchiveViewPageAbility
        {
            get { return _isArchiveViewPageAbility; }
            set
            {
                if (value == _isArchiveViewPageAbility) return;
                _isArchiveViewPageAbility = value;
                OnPropertyChanged("IsArchiveViewPageAbility");
            }
        }

        public bool IsSurveillancePageAbility
        {
            get { return _isSurveillancePageAbility; }
            set
            {
                if (value == _isSurveillancePageAbility) return;
                _isSurveillancePageAbility = value;
                OnPropertyChanged("IsSurveillancePageAbility");
            }
        }

        #endregion ServerPermission

        #region AutoLoadOnlinePlatePicture

        /// <summary>
        /// Starts true, so plate pictures load until CheckAutoLoadOnlinePlatePicture finds no shown
        /// window with a tall enough plate row.
        /// </summary>
        protected bool _isAutoLoadOnlinePlatePicture = true;

        /// <summary>
        /// Turning the flag on asks every recent plate for its picture before the change is
        /// announced; turning it off only stores the value and does not cancel loads already
        /// started.
        /// </summary>
        public bool IsAutoLoadOnlinePlatePicture
        {
            get { return _isAutoLoadOnlinePlatePicture; }
            set
            {
                if (value == _isAutoLoadOnlinePlatePicture) return;
                _isAutoLoadOnlinePlatePicture = value;
                if (_isAutoLoadOnlinePlatePicture)
                    LoadLastPlatePictures();
                OnPropertyChanged("IsAutoLoadOnlinePlatePicture");
            }
        }

        /// <summary>
        /// Walks LastPlateList, which AddLastPlate keeps to at most 20 entries, so one call fetches
        /// at most 20 pictures.
        /// </summary>
        protected void LoadLastPlatePictures()
        {
            foreach (var pltvm in LastPlateList)
            {
                pltvm.GetPlatePicture();
            }
        }

        /// <summary>
        /// Enables auto-loading if any shown window has a last-plate row at least 100 tall.
        /// Example: window A hidden with height 150, window B shown with 80: A is skipped, B fails
        /// the test, so the result is false. With no windows the result is also false.
        /// </summary>
        public void CheckAutoLoadOnlinePlatePicture()
        {
            bool needload = false;

            foreach (var gvm in GeneralViewModelList)
            {
                if (!gvm.IsShow) continue;
                if (gvm.LastPlateRowHeight.Value >= 100)
                {
                    needload = true;
                    break;
                }
            }

            // Going through the property, not the field, means a switch from false to true also
            // triggers LoadLastPlatePictures.
            IsAutoLoadOnlinePlatePicture = needload;
        }

        /// <summary>
        /// Closes the help only when no window is shown; the first shown window ends the method at
        /// once. An empty GeneralViewModelList also leads to Close.
        /// </summary>
        public void CheckNeedCloseHttpHelp()
        {
            foreach (var gvm in GeneralViewModelList)
            {
                if (gvm.IsShow)
                    return;
            }
            ShowHttpHelpClass.Close();
        }

        #endregion AutoLoadOnlinePlatePicture
        
        #region AlertQueuePlateList

        /// <summary>
        /// Queue of plates waiting for an operator decision; the alert window always shows the
        /// head. It is created through the dispatcher in the constructor and also mirrored per
        /// server in PlateReader.AlertQueuePlateList.
        /// </summary>
        public ObservableCollection<PlateItemVM> MainAlertQueuePlateList { get; private set; }

        /// <summary>
        /// Linear search by ID; returns null when no queued plate has that ID.
        /// </summary>
        public PlateItemVM GetAlertQueuePlateByID(long id)
        {
            return MainAlertQueuePlateList.FirstOrDefault(plate => plate.ID == id);
        }

        #endregion AlertQueuePlateList

        #region AlertPlateWindow

        /// <summary>
        /// Non-null exactly while the alert window exists; its Closed handler sets it back to null,
        /// which is how ShowAlertWindow knows to build a new one.
        /// </summary>
        protected Window _mainPlateAlertWindow;

        protected Window _mainGateControlWindow;

        public bool IsVisibleAlertWindow()
        {
            return _mainPlateAlertWindow != null && _mainPlateAlertWindow.IsVisible;
        }

        /// <summary>
        /// Two modes. With isAutoPermissionTimeout set, it acts only when the plate is the queue
        /// head: an open or close barrier decision starts the window's countdown, a rejection or
        /// pass removes the plate at once. Without the flag it removes the plate from both queues
        /// on the dispatcher, then closes the window or moves it to the next plate.
        /// </summary>
        public void CheckCloseAlertWindow(PlateItemVM pltvm, bool isAutoPermissionTimeout)
        {
            if (isAutoPermissionTimeout)
            {
                // With a null plate and an empty queue both sides of == are null, but
                // pltvm?.Permission is then null and matches no decision value, so neither branch
                // runs.
                if (pltvm == MainAlertQueuePlateList.FirstOrDefault() && (pltvm?.Permission == IPR_PlatePermission.IPR_PlatePermissionOpenBarrier ||
                                                                          pltvm?.Permission == IPR_PlatePermission.IPR_PlatePermissionCloseBarrier))
                    HelperFunc.RunInDispatcher(delegate
                    {
                        (_mainPlateAlertWindow?.Content as PlateWindowControl)?.StartAutoPermissionTimeoutTimer(ShowAlertWindowAutoPermissionTimeout);
                    });
                else if (pltvm == MainAlertQueuePlateList.FirstOrDefault() && (pltvm?.Permission == IPR_PlatePermission.IPR_PlatePermissionRejection ||
                                                                               pltvm?.Permission == IPR_PlatePermission.IPR_PlatePermissionPass))
                {
                    // Rejection and pass need no countdown, so the plate goes straight through the
                    // removal path.
                    CheckCloseAlertWindow(pltvm, false);
                }
            }
            else
            {
                // Marshalled to the dispatcher because the queues and the window content are bound
                // to the UI.
                HelperFunc.RunInDispatcher(delegate
                {
                    if (pltvm == null) return;

                    // The server's own queue is trimmed first, so it stays in step even when the
                    // plate is no longer in the main queue and the method stops at the next line.
                    if (pltvm.CameraPlate.Server.PlateReader != null)
                        pltvm.CameraPlate.Server.PlateReader.AlertQueuePlateList.Remove(pltvm);

                    // A plate not found in the main queue leaves the window untouched; this also
                    // makes a second call for the same plate harmless.
                    if (!MainAlertQueuePlateList.Remove(pltvm)) return;
                    Window alertWindow = _mainPlateAlertWindow;
                    if (MainAlertQueuePlateList.Count == 0)
                    {
                        if (alertWindow != null)
                        {
                            // A non-null Tag tells the Closing handler this close is programmatic,
                            // so no confirmation dialog appears and the queue is not cleared
                            // again.
                            alertWindow.Tag = true;
                            alertWindow.Close();
                        }
                    }
                    else
                    {
                        if (alertWindow != null)
                        {
                            // With plates still waiting the window stays open and its content is
                            // rebound to the new head, e.g. queue [A, B, C] with A removed now
                            // shows B.
                            var windowContent = alertWindow.Content as FrameworkElement;
                            if (windowContent != null)
                                windowContent.DataContext = MainAlertQueuePlateList.FirstOrDefault();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Clears the queue on the dispatcher and closes the window with Tag set, so shutdown never
        /// stops on the undecided-plates confirmation.
        /// </summary>
        public void CloseAlertWindowOnShutdown()
        {
            HelperFunc.RunInDispatcher(delegate
            {
                MainAlertQueuePlateList.Clear();
            });
            Window alertWindow = _mainPlateAlertWindow;
            if (alertWindow != null)
            {
                alertWindow.Tag = true;
                alertWindow.Close();
            }
        }

        /// <summary>
        /// Closing fires the window's Closed handler, which saves its geometry before the field is
        /// cleared.
        /// </summary>
        public void CloseMainGateControlWindowOnShutdown()
        {
            Window alertWindow = _mainGateControlWindow;
            if (alertWindow != null)
            {
                alertWindow.Close();
            }
        }


        /// <summary>
        /// Iterates a copy because each CheckCloseAlertWindow call removes the plate from this same
        /// reader list.
        /// </summary>
        public void CloseAlertWindowOnServerDisconnect(PlateReaderVM plateReader)
        {
            HelperFunc.RunInDispatcher(delegate
            {
                foreach (var plateItemVm in plateReader.AlertQueuePlateList.ToList())
                {
                    CheckCloseAlertWindow(plateItemVm, false);
                }
            });
        }

        #region MainAlertWindowConfig

        /// <summary>
        /// Rejects saved alert geometry that is smaller than 10 in either dimension or whose
        /// top-left lies off the screen that Screen.GetBounds picks for that point. The top may sit
        /// up to 15 above the screen top: with screen top 0, Top -10 passes since -10+15=5 &gt; 0,
        /// while Top -20 fails since -5 &lt;= 0. On one screen 1920 wide, Left 3000 fails because
        /// 3000 &gt;= Right.
        /// </summary>
        protected bool CheckAlertWindowSavedPosition()
        {
            if (MainAlertWindowConfig.Width < 10d)
                return false;
            if (MainAlertWindowConfig.Height < 10d)
                return false;

            var mwin = Screen.GetBounds(new System.Drawing.Point{X=(int)MainAlertWindowConfig.Left,Y=(int)MainAlertWindowConfig.Top});
            if (MainAlertWindowConfig.Left >= mwin.Right)
                return false;
            if (MainAlertWindowConfig.Top + 15 <= mwin.Top)
                return false;
            if (MainAlertWindowConfig.Top >= mwin.Bottom)
                return false;
            return true;
        }

        #endregion MainAlertWindowConfig

        /// <summary>
        /// Every call queues the plate in the main queue and in its server's queue, but only the
        /// first call while no window exists builds the window. Later calls just grow the queue,
        /// and the window keeps showing the head until CheckCloseAlertWindow advances it.
        /// </summary>
        public void ShowAlertWindow(PlateItemVM pltvm)
        {
            if (pltvm != null)
            {
                MainAlertQueuePlateList.Add(pltvm);
                if (pltvm.CameraPlate.Server.PlateReader != null)
                    pltvm.CameraPlate.Server.PlateReader.AlertQueuePlateList.Add(pltvm);
            }

            if (_mainPlateAlertWindow != null)
                return;
            _mainPlateAlertWindow = new Window();

            var plateWindowControl = new PlateWindowControl();
            _mainPlateAlertWindow.Content = plateWindowControl;

            plateWindowControl.IsShowPrewNextButton = false;
            plateWindowControl.IsShowPermissionButton = true;
            // Bound to the plate passed to the call that creates the window, which is the queue
            // head when the queue was empty before.
            plateWindowControl.DataContext = pltvm;

            // With no usable saved geometry the window is centred and bound OneWayToSource, so its
            // actual geometry flows into the config properties but the stale saved values are not
            // applied; the state binding keeps the property's default mode.
            if (!CheckAlertWindowSavedPosition())
            {
                _mainPlateAlertWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _mainPlateAlertWindow.SetBinding(Window.TopProperty, new Binding("AlertWindowTop") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainPlateAlertWindow.SetBinding(Window.LeftProperty, new Binding("AlertWindowLeft") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainPlateAlertWindow.SetBinding(Window.WidthProperty, new Binding("AlertWindowWidth") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainPlateAlertWindow.SetBinding(Window.HeightProperty, new Binding("AlertWindowHeight") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainPlateAlertWindow.SetBinding(Window.WindowStateProperty, new Binding("AlertWindowState") { Source = this });
            }
            else
            {
                // With valid saved geometry the bindings are TwoWay: the saved values position the
                // window, and moves or resizes flow back into MainAlertWindowConfig.
                _mainPlateAlertWindow.SetBinding(Window.TopProperty, new Binding("AlertWindowTop") { Source = this, Mode = BindingMode.TwoWay });
                _mainPlateAlertWindow.SetBinding(Window.LeftProperty, new Binding("AlertWindowLeft") { Source = this, Mode = BindingMode.TwoWay });
                _mainPlateAlertWindow.SetBinding(Window.WidthProperty, new Binding("AlertWindowWidth") { Source = this, Mode = BindingMode.TwoWay });
                _mainPlateAlertWindow.SetBinding(Window.HeightProperty, new Binding("AlertWindowHeight") { Source = this, Mode = BindingMode.TwoWay });
                _mainPlateAlertWindow.SetBinding(Window.WindowStateProperty, new Binding("AlertWindowState") { Source = this, Mode = BindingMode.TwoWay });
            }
            // Tool window kept above other windows and out of the taskbar, so a new plate alert
            // stays visible over the main windows.
            _mainPlateAlertWindow.WindowStyle = WindowStyle.ToolWindow;
            _mainPlateAlertWindow.ShowInTaskbar = false;
            _mainPlateAlertWindow.Topmost = true;
            // Runs only for a close the user started, since programmatic closes set Tag first.
            // With undecided plates it asks for confirmation, e.g. three undecided plates put 3
            // into the message; Cancel keeps the window open. If the box is ticked, the alert
            // window is turned off on every connected server's plate reader.
            _mainPlateAlertWindow.Closing += delegate (object sender, System.ComponentModel.CancelEventArgs e)
            {
                var window = sender as Window;
                if (window == null || window.Tag != null)
                    return;
                var notsettedPlate = MainAlertQueuePlateList.Count(p => !p.IsPermissionSetted);
                if (notsettedPlate > 0)
                {
                    var res = ConfirmCheckBoxWindow.Show("Внимание! Не принято решение по " + notsettedPlate + " номерам, все равно закрыть окно?", "Подтверждение", "Не показывать окно проезда КПП", false, true, true);
                    if (res.Result != MessageBoxResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (res.IsChecked)
                        DisableShowAlertWindow();
                }

                // Only the main queue is cleared here; the per-server queues keep their entries.
                this.MainAlertQueuePlateList.Clear();
            };

            // Geometry is saved while the field still points at the window, and only then is the
            // field cleared so the next ShowAlertWindow builds a new window.
            _mainPlateAlertWindow.Closed += delegate { this.SaveAlertWindowPosition(_mainPlateAlertWindow); _mainPlateAlertWindow = null; };
            _mainPlateAlertWindow.Show();
        }

        /// <summary>
        /// Turns off the forced alert window on the plate reader of each connected server; servers
        /// without a plate reader are skipped.
        /// </summary>
        protected void DisableShowAlertWindow()
        {
            foreach (var svm in ServerClientListOnlyConnected.OfType<ServerClientVM>())
            {
                if (svm.PlateReader != null)
                    svm.PlateReader.IsForceShowWindowAlert = false;
            }
        }

        #endregion AlertPlateWindow

        #region MainGateControlWindow

        #region MainGateControlWindowConfig

        /// <summary>
        /// Same validity test as for the alert window, applied to the gate-control geometry:
        /// minimum size 10 and a top-left that lies on a screen, with the same 15 allowance above
        /// the top.
        /// </summary>
        protected bool CheckMainGateControlWindowSavedPosition()
        {
            if (MainGateControlWindowConfig.Width < 10d)
                return false;
            if (MainGateControlWindowConfig.Height < 10d)
                return false;

            var mwin = Screen.GetBounds(new System.Drawing.Point { X = (int)MainGateControlWindowConfig.Left, Y = (int)MainGateControlWindowConfig.Top });
            if (MainGateControlWindowConfig.Left >= mwin.Right)
                return false;
            if (MainGateControlWindowConfig.Top + 15 <= mwin.Top)
                return false;
            if (MainGateControlWindowConfig.Top >= mwin.Bottom)
                return false;
            return true;
        }

        #endregion MainGateControlWindowConfig

        /// <summary>
        /// Single-instance window showing GatesControlControl with this view model as its
        /// DataContext; a second call while it is open does nothing. Its geometry bindings follow
        /// the same valid-or-centred rule as the alert window.
        /// </summary>
        public void ShowMainGateControlWindow()
        {
            if (_mainGateControlWindow != null)
                return;
            _mainGateControlWindow = new Window();

            var windowContent = new GatesControlControl();
            _mainGateControlWindow.Content = windowContent;

            windowContent.DataContext = this;

            if (!CheckMainGateControlWindowSavedPosition())
            {
                _mainGateControlWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                _mainGateControlWindow.SetBinding(Window.TopProperty, new Binding("GateControlWindowTop") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainGateControlWindow.SetBinding(Window.LeftProperty, new Binding("GateControlWindowLeft") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainGateControlWindow.SetBinding(Window.WidthProperty, new Binding("GateControlWindowWidth") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainGateControlWindow.SetBinding(Window.HeightProperty, new Binding("GateControlWindowHeight") { Source = this, Mode = BindingMode.OneWayToSource });
                _mainGateControlWindow.SetBinding(Window.WindowStateProperty, new Binding("GateControlWindowState") { Source = this });
            }
            else
            {
                _mainGateControlWindow.SetBinding(Window.TopProperty, new Binding("GateControlWindowTop") { Source = this, Mode = BindingMode.TwoWay });
                _mainGateControlWindow.SetBinding(Window.LeftProperty, new Binding("GateControlWindowLeft") { Source = this, Mode = BindingMode.TwoWay });
                _mainGateControlWindow.SetBinding(Window.WidthProperty, new Binding("GateControlWindowWidth") { Source = this, Mode = BindingMode.TwoWay });
                _mainGateControlWindow.SetBinding(Window.HeightProperty, new Binding("GateControlWindowHeight") { Source = this, Mode = BindingMode.TwoWay });
                _mainGateControlWindow.SetBinding(Window.WindowStateProperty, new Binding("GateControlWindowState") { Source = this, Mode = BindingMode.TwoWay });
            }
            _mainGateControlWindow.WindowStyle = WindowStyle.ToolWindow;
            _mainGateControlWindow.ShowInTaskbar = false;
            _mainGateControlWindow.Topmost = true;
            _mainGateControlWindow.Title = "Управление шлагбаумами";
            // The Closing handler is empty, so closing is never cancelled here.
            _mainGateControlWindow.Closing += delegate
            {
            };

            // SaveGateControlWindowPosition reads _mainGateControlWindow, so the field must be
            // cleared only after it has run.
            _mainGateControlWindow.Closed += delegate
                {
                    SaveGateControlWindowPosition();
                    _mainGateControlWindow = null; 
                };
            _mainGateControlWindow.Show();
        }

        /// <summary>
        /// Does nothing when the window is not open; it does not change
        /// IsShowMainGateControlWindow.
        /// </summary>
        public void CloseMainGateControlWindow()
        {
            Window alertWindow = _mainGateControlWindow;
            if (alertWindow == null)
                return;
            alertWindow.Close();
        }

        /// <summary>
        /// Copies the live window's geometry into the config properties and writes the gate-control
        /// XML; the window field must still be set, as it is inside the Closed handler.
        /// </summary>
        public void SaveGateControlWindowPosition()
        {
            GateControlWindowTop = _mainGateControlWindow.Top;
            GateControlWindowLeft = _mainGateControlWindow.Left;
            GateControlWindowWidth = _mainGateControlWindow.Width;
            GateControlWindowHeight = _mainGateControlWindow.Height;
            GateControlWindowState = _mainGateControlWindow.WindowState;
            SerializeMainGateControlWindowToXML();
        }

        /// <summary>
        /// Replaced wholesale by DeserializeMainAlertWindowFromXML when the file exists; the
        /// AlertWindow properties read and write this object.
        /// </summary>
        protected MainAlertWindowConfig MainAlertWindowConfig = new MainAlertWindowConfig();

        /// <summary>
        /// Replaced by DeserializeMainGateControlWindowFromXML when its file exists; the
        /// GateControlWindow properties read and write it.
        /// </summary>
        protected MainGateControlWindowConfig MainGateControlWindowConfig = new MainGateControlWindowConfig();
        #endregion AlertPlateWindow

        #region LastPlateList

        /// <summary>
        /// Newest plate first; created on the dispatcher in the constructor and trimmed by
        /// AddLastPlate.
        /// </summary>
        public ObservableCollection<PlateItemVM> LastPlateList { get; private set; }

        /// <summary>
        /// Inserts at the front and drops at most one item from the end, so the list stays at 20.
        /// Example: with 20 items an insert makes 21, and RemoveAt(20) drops the oldest.
        /// </summary>
        public void AddLastPlate(PlateItemVM pltvm)
        {
            LastPlateList.Insert(0, pltvm);

            int lastPlateListCount = LastPlateList.Count;
            if (lastPlateListCount > 20)
                LastPlateList.RemoveAt(lastPlateListCount - 1);
        }

        #endregion LastPlateList

        #region PlateReaderViewer

        public PlateReaderViewerVM PlateReaderViewerVM { get; private set; }

        #endregion
        #endregion

        #region MainConfig

        /// <summary>
        /// Holds every persisted main setting; the constructor's defaults are replaced wholesale
        /// when main.xml loads, and every property setter below re-serializes the whole object.
        /// </summary>
        protected MainConfig MainConfig;

        /// <summary>
        /// Applies to the window of every GeneralViewModel that has one: on maximizes and removes
        /// borders, off restores a single border but leaves the window state as it is. With no
        /// equality check, every set writes main.xml again.
        /// </summary>
        public bool IsFullScreen
        {
            get { return MainConfig.IsFullScreen; }
            set
            {
                foreach (GeneralViewModel gvm in GeneralViewModelList)
                {
                    if (gvm.MainViewObj != null)
                    {
                        if (value)
                        {
                            gvm.MainViewObj.WindowState = WindowState.Maximized;
                            gvm.MainViewObj.WindowStyle = WindowStyle.None;
                        }
                        else
                        {
                            gvm.MainViewObj.WindowStyle = WindowStyle.SingleBorderWindow;
                        }
                    }
                }
                MainConfig.IsFullScreen = value;
                OnPropertyChanged("IsFullScreen");
                SerializeMainToXML();
            }
        }

        #region IsShowAddServerHelp

        /// <summary>
        /// True while no real server is configured: set from the server file at load and recomputed
        /// after list changes as Count &lt;= 1, since the placeholder entry always occupies one
        /// slot.
        /// </summary>
        protected bool _isShowAddServerHelp;

        public bool IsShowAddServerHelp
        {
            get { return _isShowAddServerHelp; }
            set
            {
                if (value == _isShowAddServerHelp) return;
                _isShowAddServerHelp = value;
                OnPropertyChanged("IsShowAddServerHelp");
            }
        }

        #endregion IsShowAddServerHelp

        #region MainExport

        public MainExportVM MainExport { get; protected set; }

        #endregion MainExport

        #region RendererCapability

        public RenderCapabilityVM RenderCapability { get; protected set; }

        #endregion RendererCapability

        #region MultiDevice

        public int MultiDevice { get; set; }

        /// <summary>
        /// Default-constructed and exposed read-only through ClientProtocolVersion.
        /// </summary>
        protected IPR_VersionProtocolEx _clientProtocolVersion = new IPR_VersionProtocolEx();

        public IPR_VersionProtocolEx ClientProtocolVersion
        {
            get { return _clientProtocolVersion; }
        }

        #region IsBusyServers

        /// <summary>
        /// IDs of servers currently busy; guarded by the list's SyncRoot because add and remove can
        /// come from server worker threads.
        /// </summary>
        protected List<Guid> IsBusyServerList = new List<Guid>();

        /// <summary>
        /// Ignores an ID already present, so the same server counted busy twice is still one entry;
        /// the notification fires only when an ID is really added.
        /// </summary>
        public void AddBusyServer(Guid addid)
        {
            lock (((ICollection)IsBusyServerList).SyncRoot)
            {
                if (!IsBusyServerList.Exists(id => id == addid))
                {
                    IsBusyServerList.Add(addid);
                    OnPropertyChanged("IsBusyServers");
                }
            }
        }

        /// <summary>
        /// Notifies even when the ID was not in the list, outside the lock.
        /// </summary>
        public void RemoveBusyServer(Guid addid)
        {
            lock (((ICollection)IsBusyServerList).SyncRoot)
            {
                IsBusyServerList.Remove(addid);
            }
            OnPropertyChanged("IsBusyServers");
        }

        /// <summary>
        /// True while at least one server ID is in the busy list.
        /// </summary>
        public bool IsBusyServers
        {
            get
            {
                return IsBusyServerList.Count > 0;
            }
        }

        #endregion IsBusyServers

        #endregion MultiDevice

        #region GeneralViewModel

        /// <summary>
        /// False for an empty list; stops at the first shown window.
        /// </summary>
        public bool IsShowAtLeastOneGeneralViewModel
        {
            get
            {
                foreach (GeneralViewModel gvm in GeneralViewModelList)
                {
                    if (gvm.IsShow)
                        return true;
                }
                return false;
            }
        }

        #endregion GeneralViewModel

        #region Renderer

        /// <summary>
        /// Set in the constructor from the OS major version (6 or higher); VideoRenderer refuses
        /// the enhanced renderer when this is false.
        /// </summary>
        public bool IsEVRRenderSupported { get; protected set; }

        #endregion Renderer
        #region GeneralViewModelList

        /// <summary>
        /// Created after LoadConfig in the constructor, so anything reaching it during config
        /// loading would find it null.
        /// </summary>
        public ObservableCollection<GeneralViewModel> GeneralViewModelList { get; private set; }

        #endregion GeneralViewModelList

        #region IsAutorunValue

        /// <summary>
        /// Writes or removes the autorun registry value before announcing the change and saving
        /// main.xml.
        /// </summary>
        public bool IsAutorunValue
        {
            get { return MainConfig.IsAutorunValue; }
            set
            {
                if (value == MainConfig.IsAutorunValue) return;
                MainConfig.IsAutorunValue = value;
                SetAutorunValue(value);
                OnPropertyChanged("IsAutorunValue");
                SerializeMainToXML();
            }
        }

        #endregion IsAutorunValue

        #region IsShowAnimationPageTransition
        
        public bool IsShowAnimationPageTransition
        {
            get { return MainConfig.IsShowAnimationPageTransition; }
            set
            {
                if (value == MainConfig.IsShowAnimationPageTransition) return;
                MainConfig.IsShowAnimationPageTransition = value;
                OnPropertyChanged("IsShowAnimationPageTransition");
                SerializeMainToXML();
            }
        }

        #endregion IsShowAnimationPageTransition


        #region MainVideoRenderer

        /// <summary>
        /// Choosing the enhanced renderer without support returns without storing or notifying.
        /// Otherwise the value is saved and ChangeMainVideoRender switches every device and open
        /// archive player to it.
        /// </summary>
        public VideoRendererType VideoRenderer
        {
            get { return MainConfig.VideoRenderer; }
            set
            {
                if (value == MainConfig.VideoRenderer) return;
                if (value == VideoRendererType.EnhancedVideoRenderer && !IsEVRRenderSupported) return;
                MainConfig.VideoRenderer = value;
                OnPropertyChanged("VideoRenderer");
                SerializeMainToXML();
                ChangeMainVideoRender();
            }
        }

        #endregion MainVideoRenderer

        #region IsSimpleDeviceStyle

        public bool IsSimpleDeviceStyle
        {
            get { return MainConfig.IsSimpleDeviceStyle; }
            set
            {
                if (value == MainConfig.IsSimpleDeviceStyle) return;
                MainConfig.IsSimpleDeviceStyle = value;
                OnPropertyChanged("IsSimpleDeviceStyle");
                SerializeMainToXML();
            }
        }

        #endregion IsSimpleDeviceStyle

        #region IsEnableSelectFileProtocol

        public bool IsEnableSelectFileProtocol
        {
            get { return MainConfig.IsEnableSelectFileProtocol; }
            set
            {
                if (value == MainConfig.IsEnableSelectFileProtocol) return;
                MainConfig.IsEnableSelectFileProtocol = value;
                OnPropertyChanged("IsEnableSelectFileProtocol");
                SerializeMainToXML();
            }
        }

        #endregion IsEnableSelectFileProtocol

        #region IsShowExtendedPlateInfo
        
        /// <summary>
        /// Also raises IsLoadNotAuthenticSearch, because that getter ANDs its stored value with
        /// this flag.
        /// </summary>
        public bool IsShowExtendedPlateInfo
        {
            get { return MainConfig.IsShowExtendedPlateInfo; }
            set
            {
                if (value == MainConfig.IsShowExtendedPlateInfo) return;
                MainConfig.IsShowExtendedPlateInfo = value;
                OnPropertyChanged("IsShowExtendedPlateInfo");
                OnPropertyChanged("IsLoadNotAuthenticSearch");
                SerializeMainToXML();
            }
        }

        #endregion IsShowExtendedPlateInfo

        #region IsShowExtendedPlateDetectParam

        public bool IsShowExtendedPlateDetectParam
        {
            get { return MainConfig.IsShowExtendedPlateDetectParam; }
            set
            {
                if (value == MainConfig.IsShowExtendedPlateDetectParam) return;
                MainConfig.IsShowExtendedPlateDetectParam = value;
                OnPropertyChanged("IsShowExtendedPlateDetectParam");
                SerializeMainToXML();
            }
        }

        #endregion IsShowExtendedPlateDetectParam

        #region IsDebugLog

        /// <summary>
        /// Pushed into Log.IsDebug at once, the same step LoadConfig performs after reading
        /// main.xml.
        /// </summary>
        public bool IsDebugLog
        {
            get { return MainConfig.IsDebugLog; }
            set
            {
                if (value == MainConfig.IsDebugLog) return;
                MainConfig.IsDebugLog = value;
                Log.IsDebug = value;
                OnPropertyChanged("IsDebugLog");
                SerializeMainToXML();
            }
        }

        #endregion IsDebugLog

        #region IsLoadNotAuthenticSearch

        /// <summary>
        /// The getter reports the stored value only when extended plate info is shown, but the
        /// setter compares with the stored value. Example: stored true, extended info off: the
        /// getter returns false, and setting true changes nothing and raises no event.
        /// </summary>
        public bool IsLoadNotAuthenticSearch
        {
            get { return MainConfig.IsLoadNotAuthenticSearch && IsShowExtendedPlateInfo; }
            set
            {
                if (value == MainConfig.IsLoadNotAuthenticSearch) return;
                MainConfig.IsLoadNotAuthenticSearch = value;
                OnPropertyChanged("IsLoadNotAuthenticSearch");
                SerializeMainToXML();
            }
        }

        public bool IsLoadNotAuthenticReport
        {
            get { return MainConfig.IsLoadNotAuthenticReport; }
            set
            {
                if (value == MainConfig.IsLoadNotAuthenticReport) return;
                MainConfig.IsLoadNotAuthenticReport = value;
                OnPropertyChanged("IsLoadNotAuthenticReport");
                SerializeMainToXML();
            }
        }


        #endregion IsLoadNotAuthenticSearch

        #region IsLoadSmallPicSearch

        public bool IsLoadSmallPicSearch
        {
            get { return MainConfig.IsLoadSmallPicSearch; }
            set
            {
                if (value == MainConfig.IsLoadSmallPicSearch) return;
                MainConfig.IsLoadSmallPicSearch = value;
                OnPropertyChanged("IsLoadSmallPicSearch");
                SerializeMainToXML();
            }
        }

        #endregion IsLoadSmallPicSearch

        #region ScreenshotPath

        /// <summary>
        /// Stored as given and saved with main.xml on change.
        /// </summary>
        public string ScreenshotPath
        {
            get { return MainConfig.ScreenshotPath; }
            set
            {
                if (value == MainConfig.ScreenshotPath) return;
                MainConfig.ScreenshotPath = value;
                OnPropertyChanged("ScreenshotPath");
                SerializeMainToXML();
            }
        }

        #endregion ScreenshotPath

        #region IsScreenshotClipboard

        public bool IsScreenshotClipboard
        {
            get { return MainConfig.IsScreenshotClipboard; }
            set
            {
                if (value == MainConfig.IsScreenshotClipboard) return;
                MainConfig.IsScreenshotClipboard = value;
                OnPropertyChanged("IsScreenshotClipboard");
                SerializeMainToXML();
            }
        }

        #endregion IsScreenshotClipboard

        #region DefaultCSVEncoding

        /// <summary>
        /// Stored in MainConfig and saved with main.xml on every change.
        /// </summary>
        public EDefaultCSVEncoding DefaultCSVEncoding
        {
            get { return MainConfig.DefaultCSVEncoding; }
            set
            {
                if (value == MainConfig.DefaultCSVEncoding) return;
                MainConfig.DefaultCSVEncoding = value;
                OnPropertyChanged("DefaultCSVEncoding");
                SerializeMainToXML();
            }
        }

        #endregion DefaultCSVEncoding

        #region MainEntranceControlWindowConfig

        #region ConfigTop

        /// <summary>
        /// The AlertWindow properties are binding targets for the alert window; they change
        /// MainAlertWindowConfig in memory only, and SaveAlertWindowPosition writes the file when
        /// the window closes.
        /// </summary>
        public double AlertWindowTop
        {
            get { return MainAlertWindowConfig.Top; }
            set
            {
                if (value == MainAlertWindowConfig.Top) return;
                MainAlertWindowConfig.Top = value;
                OnPropertyChanged("AlertWindowTop");
            }
        }

        #endregion ConfigTop

        #region ConfigLeft

        public double AlertWindowLeft
        {
            get { return MainAlertWindowConfig.Left; }
            set
            {
                if (value == MainAlertWindowConfig.Left) return;
                MainAlertWindowConfig.Left = value;
                OnPropertyChanged("AlertWindowLeft");
            }
        }

        #endregion ConfigLeft

        #region ConfigWidth

        public double AlertWindowWidth
        {
            get { return MainAlertWindowConfig.Width; }
            set
            {
                if (value == MainAlertWindowConfig.Width) return;
                MainAlertWindowConfig.Width = value;
                OnPropertyChanged("AlertWindowWidth");
            }
        }

        #endregion ConfigWidth

        #region ConfigHeight

        public double AlertWindowHeight
        {
            get { return MainAlertWindowConfig.Height; }
            set
            {
                if (value == MainAlertWindowConfig.Height) return;
                MainAlertWindowConfig.Height = value;
                OnPropertyChanged("AlertWindowHeight");
            }
        }

        #endregion ConfigHeight

        #region ConfigState

        public WindowState AlertWindowState
        {
            get { return MainAlertWindowConfig.State; }
            set
            {
                if (value == MainAlertWindowConfig.State) return;
                MainAlertWindowConfig.State = value;
                OnPropertyChanged("AlertWindowState");
            }
        }

        #endregion ConfigState

        #endregion MainEntranceControlWindowConfig

        #region MainGateControlWindowConfig

        #region ConfigTop

        /// <summary>
        /// Same role for the gate-control window: in-memory only, written by
        /// SaveGateControlWindowPosition from the Closed handler.
        /// </summary>
        public double GateControlWindowTop
        {
            get { return MainGateControlWindowConfig.Top; }
            set
            {
                if (value == MainGateControlWindowConfig.Top) return;
                MainGateControlWindowConfig.Top = value;
                OnPropertyChanged("GateControlWindowTop");
            }
        }

        #endregion ConfigTop

        #region ConfigLeft

        public double GateControlWindowLeft
        {
            get { return MainGateControlWindowConfig.Left; }
            set
            {
                if (value == MainGateControlWindowConfig.Left) return;
                MainGateControlWindowConfig.Left = value;
                OnPropertyChanged("GateControlWindowLeft");
            }
        }

        #endregion ConfigLeft

        #region ConfigWidth

        public double GateControlWindowWidth
        {
            get { return MainGateControlWindowConfig.Width; }
            set
            {
                if (value == MainGateControlWindowConfig.Width) return;
                MainGateControlWindowConfig.Width = value;
                OnPropertyChanged("GateControlWindowWidth");
            }
        }

        #endregion ConfigWidth

        #region ConfigHeight

        public double GateControlWindowHeight
        {
            get { return MainGateControlWindowConfig.Height; }
            set
            {
                if (value == MainGateControlWindowConfig.Height) return;
                MainGateControlWindowConfig.Height = value;
                OnPropertyChanged("GateControlWindowHeight");
            }
        }

        #endregion ConfigHeight

        #region ConfigState

        public WindowState GateControlWindowState
        {
            get { return MainGateControlWindowConfig.State; }
            set
            {
                if (value == MainGateControlWindowConfig.State) return;
                MainGateControlWindowConfig.State = value;
                OnPropertyChanged("GateControlWindowState");
            }
        }

        #endregion ConfigState

        #endregion MainGateControlWindowConfig

        #region IsShowMainGateControlWindow

        /// <summary>
        /// Opens or closes the gate-control window as a side effect before saving; the window
        /// methods themselves are no-ops when it is already open or already closed.
        /// </summary>
        public bool IsShowMainGateControlWindow
        {
            get { return MainConfig.IsShowMainGateControlWindow; }
            set
            {
                if (value == MainConfig.IsShowMainGateControlWindow) return;
                MainConfig.IsShowMainGateControlWindow = value;
                if (IsShowMainGateControlWindow)
                    ShowMainGateControlWindow();
                else
                    CloseMainGateControlWindow();
                OnPropertyChanged("IsShowMainGateControlWindow");
                SerializeMainToXML();
            }
        }

        #endregion IsShowMainGateControlWindow

        #region ShowAlertWindowAutoPermissionTimeout

        /// <summary>
        /// Passed to StartAutoPermissionTimeoutTimer when a barrier decision reaches the head of
        /// the alert queue.
        /// </summary>
        public int ShowAlertWindowAutoPermissionTimeout
        {
            get { return MainConfig.ShowAlertWindowAutoPermissionTimeout; }
            set
            {
                if (value == MainConfig.ShowAlertWindowAutoPermissionTimeout) return;
                MainConfig.ShowAlertWindowAutoPermissionTimeout = value;
                OnPropertyChanged("ShowAlertWindowAutoPermissionTimeout");
                SerializeMainToXML();
            }
        }

        #endregion ShowAlertWindowAutoPermissionTimeout

        #region NewPlateSoundAndSpeech

        /// <summary>
        /// The six sound and speech flags share this pattern: stored in MainConfig and written to
        /// main.xml on each real change.
        /// </summary>
        public bool IsSoundOnAllowed
        {
            get { return MainConfig.IsSoundOnAllowed; }
            set
            {
                if (value == MainConfig.IsSoundOnAllowed) return;
                MainConfig.IsSoundOnAllowed = value;
                OnPropertyChanged("IsSoundOnAllowed");
                SerializeMainToXML();
            }
        }

        public bool IsSoundOnBanned
        {
            get { return MainConfig.IsSoundOnBanned; }
            set
            {
                if (value == MainConfig.IsSoundOnBanned) return;
                MainConfig.IsSoundOnBanned = value;
                OnPropertyChanged("IsSoundOnBanned");
                SerializeMainToXML();
            }
        }

        public bool IsSoundOnUnknown
        {
            get { return MainConfig.IsSoundOnUnknown; }
            set
            {
                if (value == MainConfig.IsSoundOnUnknown) return;
                MainConfig.IsSoundOnUnknown = value;
                OnPropertyChanged("IsSoundOnUnknown");
                SerializeMainToXML();
            }
        }

        public bool IsSpeakOnAllowed
        {
            get { return MainConfig.IsSpeakOnAllowed; }
            set
            {
                if (value == MainConfig.IsSpeakOnAllowed) return;
                MainConfig.IsSpeakOnAllowed = value;
                OnPropertyChanged("IsSpeakOnAllowed");
                SerializeMainToXML();
            }
        }

        public bool IsSpeakOnBanned
        {
            get { return MainConfig.IsSpeakOnBanned; }
            set
            {
                if (value == MainConfig.IsSpeakOnBanned) return;
                MainConfig.IsSpeakOnBanned = value;
                OnPropertyChanged("IsSpeakOnBanned");
                SerializeMainToXML();
            }
        }

        public bool IsSpeakOnUnknown
        {
            get { return MainConfig.IsSpeakOnUnknown; }
            set
            {
                if (value == MainConfig.IsSpeakOnUnknown) return;
                MainConfig.IsSpeakOnUnknown = value;
                OnPropertyChanged("IsSpeakOnUnknown");
                SerializeMainToXML();
            }
        }

        /// <summary>
        /// Stored as given and saved with the other settings.
        /// </summary>
        public string VoiceNameEnglish
        {
            get { return MainConfig.VoiceNameEnglish; }
            set
            {
                if (value == MainConfig.VoiceNameEnglish) return;
                MainConfig.VoiceNameEnglish = value;
                OnPropertyChanged("VoiceNameEnglish");
                SerializeMainToXML();
            }
        }

        /// <summary>
        /// One synthesizer created with the view model and exposed read-only.
        /// </summary>
        public System.Speech.Synthesis.SpeechSynthesizer SpeechSynthesizer { get; } = new System.Speech.Synthesis.SpeechSynthesizer();

        /// <summary>
        /// Folder of the program, which holds its sound files.
        /// </summary>
        public string PathLocalToolApp
        {
            // Recomputed on each read from the executing assembly's location.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        #endregion NewPlateSoundAndSpeech

        #region IsVisibleDirection

        /// <summary>
        /// The PlateInfoConfig properties read and write the nested VideoSureillancePlateInfoConfig
        /// object, so that object must be non-null after main.xml loads.
        /// </summary>
        public bool PlateInfoConfigIsVisibleDirection
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsVisibleDirection; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsVisibleDirection) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsVisibleDirection = value;
                OnPropertyChanged("PlateInfoConfigIsVisibleDirection");
                SerializeMainToXML();
            }
        }

        #endregion IsVisibleDirection

        #region PlateInfoConfigIsVisibleAccesListType

        public bool PlateInfoConfigIsVisibleAccesListType
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsVisibleAccesListType; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsVisibleAccesListType) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsVisibleAccesListType = value;
                OnPropertyChanged("PlateInfoConfigIsVisibleAccesListType");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsVisibleAccesListType

        #region PlateInfoConfigIsShowALT_NONE

        public bool PlateInfoConfigIsShowALT_NONE
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_NONE; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_NONE) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_NONE = value;
                OnPropertyChanged("PlateInfoConfigIsShowALT_NONE");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowALT_NONE

        #region PlateInfoConfigIsShowALT_WHITE

        public bool PlateInfoConfigIsShowALT_WHITE
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_WHITE; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_WHITE) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_WHITE = value;
                OnPropertyChanged("PlateInfoConfigIsShowALT_WHITE");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowALT_WHITE

        #region PlateInfoConfigIsShowALT_VIP

        public bool PlateInfoConfigIsShowALT_VIP
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_VIP; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_VIP) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_VIP = value;
                OnPropertyChanged("PlateInfoConfigIsShowALT_VIP");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowALT_VIP

        #region PlateInfoConfigIsShowALT_BLACK

        public bool PlateInfoConfigIsShowALT_BLACK
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_BLACK; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_BLACK) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowALT_BLACK = value;
                OnPropertyChanged("PlateInfoConfigIsShowALT_BLACK");
                SerializeMainToXML();
            }

        }

        #endregion PlateInfoConfigAccesListType

        #region PlateInfoConfigIsShowPD_UNKNOWN

        public bool PlateInfoConfigIsShowPD_UNKNOWN
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_UNKNOWN; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_UNKNOWN) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_UNKNOWN = value;
                OnPropertyChanged("PlateInfoConfigIsShowPD_UNKNOWN");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowPD_UNKNOWN

        #region PlateInfoConfigIsShowPD_IN

        public bool PlateInfoConfigIsShowPD_IN
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_IN; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_IN) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_IN = value;
                OnPropertyChanged("PlateInfoConfigIsShowPD_IN");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowPD_IN

        #region PlateInfoConfigIsShowPD_OUT

        public bool PlateInfoConfigIsShowPD_OUT
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_OUT; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_OUT) return;
                MainConfig.VideoSureillancePlateInfoConfig.IsShowPD_OUT = value;
                OnPropertyChanged("PlateInfoConfigIsShowPD_OUT");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigIsShowPD_OUT

        #region PlateInfoConfigPlateHeight

        public double PlateInfoConfigPlateHeight
        {
            get { return MainConfig.VideoSureillancePlateInfoConfig.PlateHeight; }
            set
            {
                if (value == MainConfig.VideoSureillancePlateInfoConfig.PlateHeight) return;
                MainConfig.VideoSureillancePlateInfoConfig.PlateHeight = value;
                OnPropertyChanged("PlateInfoConfigPlateHeight");
                SerializeMainToXML();
            }
        }

        #endregion PlateInfoConfigPlateHeight

        #region IsForceNotShowToastAll

        /// <summary>
        /// Also pushed into JournalList.IsForceNotShowToast, the same step LoadConfig takes after
        /// loading.
        /// </summary>
        public bool IsForceNotShowToastAll
        {
            get { return MainConfig.ShowToastConfig.IsForceNotShowAll; }
            set
            {
                if (value == MainConfig.ShowToastConfig.IsForceNotShowAll) return;
                MainConfig.ShowToastConfig.IsForceNotShowAll = value;
                JournalList.IsForceNotShowToast = value;
                OnPropertyChanged("IsForceNotShowToastAll");
                SerializeMainToXML();
            }
        }

        #endregion IsForceNotShowToastAll

        #region IsNotShowToastCameraChangeIsActive

        public bool IsNotShowToastCameraChangeIsActive
        {
            get { return MainConfig.ShowToastConfig.IsNotShowCameraChangeIsActive; }
            set
            {
                if (value == MainConfig.ShowToastConfig.IsNotShowCameraChangeIsActive) return;
                MainConfig.ShowToastConfig.IsNotShowCameraChangeIsActive = value;
                OnPropertyChanged("IsNotShowToastCameraChangeIsActive");
                SerializeMainToXML();
            }
        }

        #endregion IsNotShowToastCameraChangeIsActive

        /// <summary>
        /// Posts one renderer change per device and per archive player to the dispatcher. Each
        /// delegate captures its own loop copy, so each one targets its own item, and reads
        /// VideoRenderer only when it runs.
        /// </summary>
        protected void ChangeMainVideoRender()
        {
            foreach (DeviceVM dvm in CombinedDeviceList)
            {
                var device = dvm;
                HelperFunc.RunInDispatcher(delegate
                    {
                        device.ChangeRender(VideoRenderer);
                    });
            }

            foreach (GeneralViewModel gvm in GeneralViewModelList)
            {
                var vm = gvm;
                HelperFunc.RunInDispatcher(delegate
                {
                    // Windows with no archive open are skipped.
                    if (vm.ArchiveViewerVM.ArchiveVMobj != null)
                        vm.ArchiveViewerVM.ArchiveVMobj.ChangeRender(VideoRenderer);
                });
            }
        }
        
        #endregion

        #region Journal

        /// <summary>
        /// Alias that returns JournalList under this property name.
        /// </summary>
        public JournalList JurnalList { get { return this.JournalList; } }

        #endregion

        #region ServerClient

        /// <summary>
        /// Index 0 always holds the placeholder ServerClientBaseVM, and real servers are kept
        /// sorted from index 1. Reads elsewhere wrap access in the list's Lock and Unlock.
        /// </summary>
        public SafeObservable<ServerClientBaseVM> ServerClientList { get; private set; }

        /// <summary>
        /// Returns a new collection on each read, built under the list's lock; the lock is released
        /// in finally even if filtering throws.
        /// </summary>
        public ObservableCollection<ServerClientBaseVM> ServerClientListOnlyConnected
        {
            get
            {
                try
                {
                    ServerClientList.Lock();
                    return new ObservableCollection<ServerClientBaseVM>(ServerClientList.Where(scvm => scvm.IsConnected));
                }
                finally
                {
                    ServerClientList.Unlock();
                }
            }
        }

        /// <summary>
        /// Raises change for the connected-only and tree lists, refreshes every window title,
        /// rebinds grid-template items to devices, and updates the journal's server list.
        /// </summary>
        public void RefreshServerClientListOnlyConnected()
        {
            OnPropertyChanged("ServerClientListOnlyConnected");
            foreach (GeneralViewModel gvm in GeneralViewModelList)
                gvm.RefreshWindowTitle();
            OnPropertyChanged("MainVideoSurveillanceTreeViewItemsList");
            OnPropertyChanged("MainPlateReaderTreeViewItemsList");

            SynchronizeGridTemplateListToDevices();
            ServerJournalManager.UpdateServerList();
        }

        #endregion ServerClient

        #region GridTemplateList

        /// <summary>
        /// Templates are matched to devices by SynchronizeGridTemplateListToDevices and saved by
        /// SaveConfig and DelGridTemplate.
        /// </summary>
        public GridTemplateListMy GridTemplateList { get; private set; }

        #endregion GridTemplateList

        #region CarList

        public InTerritoryCarList CarList { get; private set; }
        #endregion CarList

        #region CombinedDeviceList

        /// <summary>
        /// Devices of all servers together, fed only through OnDeviceListsChanged from each
        /// server's DeviceList.
        /// </summary>
        public SafeObservable<DeviceVM> CombinedDeviceList { get; private set; }

        #endregion CombinedDeviceList

        #region PlateReaderWindow
        #region CombinedCameraPlateList

        public SafeObservable<CameraPlateVM> CombinedCameraPlateList { get; private set; }
        #endregion CombinedCameraPlateList

        #region IsEmptyCombinedCameraPlateList

        /// <summary>
        /// Starts true.
        /// </summary>
        protected bool _isEmptyCombinedCameraPlateList = true;

        public bool IsEmptyCombinedCameraPlateList
        {
            get { return _isEmptyCombinedCameraPlateList; }
            set
            {
                if (value == _isEmptyCombinedCameraPlateList) return;
                _isEmptyCombinedCameraPlateList = value;
                OnPropertyChanged("IsEmptyCombinedCameraPlateList");
            }
        }

        #endregion IsEmptyCombinedCameraPlateList
        #endregion

        #region MainEvent

        /// <summary>
        /// Named event whose callback shuts down the application when another process signals it;
        /// disposed in ExitEventHandler.
        /// </summary>
        private CrossProcessEvent ToCloseEvent;

        /// <summary>
        /// Number of pending server additions from the startup load whose list events must neither
        /// rewrite the server file nor refresh views; OnServerListsChanged counts it down.
        /// </summary>
        private volatile int SkipSaveServerClientListToXMLCount;

        #endregion MainEvent

        #region Constructor

        /// <summary>
        /// Order matters: lists and MainExport must exist before LoadConfig, which deserializes
        /// into MainExport and starts server tasks. GeneralViewModelList, the tree items and the
        /// timer come after.
        /// </summary>
        public MainViewModel()
        {
            Log.Info("Запуск программы клиента.");
            JournalList.Info("Запуск программы клиента.", false);

            HelperFunc.PreventSleep();

            // Defaults used only when main.xml is missing or unreadable; a loaded file replaces
            // the whole object.
            MainConfig = new MainConfig();
            MainConfig.IsAutorunValue = false;
            MainConfig.IsShowAnimationPageTransition = false;
            MainConfig.IsSimpleDeviceStyle = false;
            // Both branches default to the mixing renderer, so the OS check only decides whether
            // the enhanced renderer may be chosen later.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                IsEVRRenderSupported = true;
                MainConfig.VideoRenderer = VideoRendererType.VideoMixingRenderer9;
            }
            else
            {
                IsEVRRenderSupported = false;
                MainConfig.VideoRenderer = VideoRendererType.VideoMixingRenderer9;
            }

            ServerClientList = new SafeObservable<ServerClientBaseVM>();
            // Subscribed before the placeholder is added; that Add event reaches the handler but
            // returns early because the placeholder is not a ServerClientVM.
            ServerClientList.CollectionChanged += OnServerListsChanged;

            GridTemplateList = new GridTemplateListMy();
            
            CombinedDeviceList = new SafeObservable<DeviceVM>();
            CombinedCameraPlateList = new SafeObservable<CameraPlateVM>();
            
            // Placeholder entry at index 0; GetServerBaseAdd returns it, and AddServer replaces it
            // on every addition.
            ServerClient _tempsvr = new ServerClient();
            _tempServer = new ServerClientBaseVM( _tempsvr, this );            
            ServerClientList.Add( _tempServer );

            MainExport = new MainExportVM(this);

            // Made before LoadConfig: the tasks it starts subscribe each loaded server to it.
            CarList = new InTerritoryCarList(this);

            // Loads all settings files; the server list part starts tasks that add servers on
            // other threads while the constructor continues.
            LoadConfig();

            GeneralViewModelList = new ObservableCollection<GeneralViewModel>();
            
            RenderCapability = new RenderCapabilityVM();

            PlateReaderViewerVM = new PlateReaderViewerVM(this);

            InitTreeViewItems();

            #region LastPlateList, MainAlertQueuePlateList

            // Both plate lists are created through the dispatcher.
            HelperFunc.RunInDispatcher(delegate
            {            
                LastPlateList = new ObservableCollection<PlateItemVM>();
                MainAlertQueuePlateList = new ObservableCollection<PlateItemVM>();
            });
            #endregion LastPlateList

            UpdateVersionObj = new UpdateVersionVM();
            UpdateVersionObj.CheckUpdateInit();
            // SignalClosedEvent uses the matching name with the _Closed suffix, so these two names
            // must change together.
            ToCloseEvent = new CrossProcessEvent( @"Global\09a3b597-d9c5-4198-86f8-10258c06f116_ToClose", ToCloseEventCallback );
            
            ServerJournalManager = new ServerJournalManagerVM( this );

            // The tick handler only acts on servers set to always reconnect, so the interval only
            // affects how soon those are retried.
            _reconnectServerMainTimer = new DispatcherTimer();
            _reconnectServerMainTimer.Interval = TimeSpan.FromMilliseconds(15000);  
            _reconnectServerMainTimer.Tick += reconnectServerMainTimer_Tick;
            _reconnectServerMainTimer.Start();
        }

        /// <summary>
        /// Iterates a snapshot of real servers. Only servers that are disconnected and not already
        /// marked IsNeedReconnect are looked at, and of those only the Always type calls
        /// AsyncConnect(false). Example: a disconnected OnLoad server is skipped; it connects only
        /// when AddServer loads it.
        /// </summary>
        void reconnectServerMainTimer_Tick(object sender, EventArgs e)
        {
            foreach (var svr in ServerClientList.ToList().OfType<ServerClientVM>())
            {
                if (!svr.IsConnected && !svr.IsNeedReconnect)
                {
                    switch (svr.ServerReconnectType)
                    {
                        case EServerReconnectType.None:
                            continue;
                        case EServerReconnectType.OnLoad:
                            continue;
                        case EServerReconnectType.Always:
                            svr.AsyncConnect(false);
                            break;
                        default:
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// The timedOut flag is ignored; shutdown is marshalled to the dispatcher because the event
        /// callback is not on the UI thread.
        /// </summary>
        protected void ToCloseEventCallback(object state, bool timedOut)
        {
            HelperFunc.RunInDispatcher(delegate
            {
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Opens the existing _Closed event with Modify rights, which Set needs, and sets it. If no
        /// other process created the event, OpenExisting throws and only a trace warning is
        /// written.
        /// </summary>
        public static void SignalClosedEvent()
        {
            try
            {
                EventWaitHandle closedEvent = EventWaitHandle.OpenExisting(@"Global\09a3b597-d9c5-4198-86f8-10258c06f116_Closed", EventWaitHandleRights.Modify);
                closedEvent.Set();
            }
            catch (Exception oEx)
            {
                Trace.TraceWarning(oEx.Message);
            }
        }


        /// <summary>
        /// Shutdown order: stop the reconnect timer, stop running exports, dispose every server,
        /// close both tool windows, and wait when exports were stopped. The finally block disposes
        /// the close event and signals the closed event even if a step throws.
        /// </summary>
        public void ExitEventHandler(object sender, ExitEventArgs e)
        {
            try
            {
                _reconnectServerMainTimer.Stop();

                bool needexport = false;
                // Every running export is stopped, and its file, when it has one, is added to
                // ExportedVideoList.
                foreach (var ev in MainExport.ExportVideoList)
                {
                    needexport = true;
                    ev.StopExport();
                    if (ev.Element != null)
                        MainExport.ExportedVideoList.Add(new FilePlayerVM(new ExportFileInfo {Filename = ev.Element.ExportFilename}, this, false));
                }

                #region DisconnectFromServers

                // Disposes the placeholder too, since it is part of ServerClientList.
                foreach (var scvm in ServerClientList)
                {
                    scvm.Dispose();
                }

                #endregion DisconnectFromServers

                CloseAlertWindowOnShutdown();

                CloseMainGateControlWindowOnShutdown();

                // Waits 4 seconds only when at least one export was running.
                if (needexport)
                    Thread.Sleep(4000);
            }
            finally
            {
                ToCloseEvent.Dispose();
                SignalClosedEvent();
            }
        }

        /// <summary>
        /// Uses the current user's Run key, created if missing. Autorun stores the executable path
        /// under a fixed value name; otherwise that value is deleted. Any exception is logged as a
        /// warning.
        /// </summary>
        public void SetAutorunValue(bool autorun)
        {
            string executablePath = Assembly.GetExecutingAssembly().Location;
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run\");
            try
            {
                if (autorun)
                    rk.SetValue("IPRecord", executablePath);
                else
                    rk.DeleteValue("IPRecord");
                rk.Close();
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message );
            }

        }

        /// <summary>
        /// Mirrors device additions and removals from every server's DeviceList into
        /// CombinedDeviceList. Reset is ignored, and replace or move actions are only logged.
        /// </summary>
        private void OnDeviceListsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    #region NotifyCollectionChangedAction.Add

                    if (e.NewItems == null) break;
                    if (e.NewItems.OfType<DeviceVM>().Count() == 0) return;

                    foreach (DeviceVM dvm in e.NewItems.OfType<DeviceVM>())
                    {
                        CombinedDeviceList.Add(dvm);
                    }

                    #endregion NotifyCollectionChangedAction.Add
                    break;
                case NotifyCollectionChangedAction.Remove:
                    #region NotifyCollectionChangedAction.Remove

                    if (e.OldItems == null) break;
                    if (e.OldItems.OfType<DeviceVM>().Count() == 0) return;

                    foreach (DeviceVM dvm in e.OldItems.OfType<DeviceVM>())
                    {
                        CombinedDeviceList.Remove(dvm);
                    }

                    #endregion NotifyCollectionChangedAction.Remove
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    Log.Info("Не обработанный e.Action в OnDeviceListsChanged " + e.Action);
                    break;
            }
            
        }


        /// <summary>
        /// For real servers only: additions during the startup load just count
        /// SkipSaveServerClientListToXMLCount down; other additions and removals rewrite the server
        /// file and refresh the connected views. Example: loading three servers sets the count to
        /// 3, and the three AddSorted events bring it to 0 without a save.
        /// </summary>
        private void OnServerListsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    #region NotifyCollectionChangedAction.Add

                    if (e.NewItems == null) break;
                    if (e.NewItems.OfType<ServerClientVM>().Count() == 0) return;
                    if (SkipSaveServerClientListToXMLCount > 0)
                    {
                        SkipSaveServerClientListToXMLCount--;
                        return;
                    }
                    
                    SerializeServerClientListToXML();

                    RefreshServerClientListOnlyConnected();
                    
                    #endregion NotifyCollectionChangedAction.Add
                    break;
                case NotifyCollectionChangedAction.Remove:
                    #region NotifyCollectionChangedAction.Remove
                    if (e.OldItems == null) break;
                    // The placeholder is removed and re-inserted on every AddServer; returning
                    // here keeps those events from saving or refreshing.
                    if (e.OldItems.OfType<ServerClientVM>().Count() == 0) return; //возвращаем т.к. модифицируем список через AddSorted

                    SerializeServerClientListToXML();
                    
                    RefreshServerClientListOnlyConnected();

                    #endregion NotifyCollectionChangedAction.Remove
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset still rewrites the file and refreshes, so the saved list matches
                    // whatever remains.
                    Log.Warn("Не должно заходить в NotifyCollectionChangedAction.Reset при удалении \"временного\" сервера");
                    SerializeServerClientListToXML();

                    RefreshServerClientListOnlyConnected();
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    Log.Info("Не обработанный e.Action в OnServerListsChanged "+ e.Action);
                    JournalList.Info("OnServerListsChanged "+ e.Action, true);
                    break;
            }

            // Count includes the placeholder: 1 means no real server, 2 means one. Early returns
            // above skip this update.
            IsShowAddServerHelp = ServerClientList.Count <= 1;
        }

        #endregion Constructor

        #region Destructor

        /// <summary>
        /// Runs once from OnDispose; it saves grid templates, the duration filter, main settings
        /// and exports. The server list and window geometry are saved by their own paths.
        /// </summary>
        private void SaveConfig()
        {
            Log.Info("Сохранение конфигурации");
            GridTemplateList.SerializeGridTemplateListToXML();

            PlateReaderViewerVM.GeneralReportDuration.DurationOfPresenceQueryFilter.SaveConfig();

            SerializeMainToXML();
            MainExport.SerializeToXML();
        }
        /// <summary>
        /// After main.xml loads, the debug and toast flags are pushed into Log and JournalList. The
        /// server list loads last because it starts adding servers at once.
        /// </summary>
        public void LoadConfig()
        {
            Log.Info("Загрузка конфигурации");
            DeserializeMainFromXML();
            Log.IsDebug = MainConfig.IsDebugLog;
            JournalList.IsForceNotShowToast = MainConfig.ShowToastConfig.IsForceNotShowAll;

            DeserializeMainAlertWindowFromXML();

            DeserializeMainGateControlWindowFromXML();

            DeserializeServerClientListFromXML();

            MainExport.DeserializeFromXML();
        }


        /// <summary>
        /// Rewrites the whole main.xml on each call; any failure is logged and reported as false,
        /// leaving the in-memory settings unchanged.
        /// </summary>
        private bool SerializeMainToXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MainConfig));
                TextWriter writer = new StreamWriter(_configPath.FullConfigName(ConfigFileNameMain));
                serializer.Serialize(writer, MainConfig);
                writer.Close();
                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                return false;
            }
        }

        /// <summary>
        /// A missing file counts as success and keeps the constructor defaults; an unreadable file
        /// is logged, a journal warning is shown, the defaults stay, and false is returned.
        /// </summary>
        private bool DeserializeMainFromXML()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(MainConfig));
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameMain)))
                    return true;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameMain)))
                    MainConfig = (MainConfig)deserializer.Deserialize(reader);

                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                JournalList.Warning("Не удалось загрузить основные настройки.", true);
                return false;
            }
        }


        /// <summary>
        /// Writes the alert window geometry; failures are logged and return false.
        /// </summary>
        private bool SerializeMainAlertWindowToXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MainAlertWindowConfig));
                TextWriter writer = new StreamWriter(_configPath.FullConfigName(ConfigFileNameMainAlertWindow));
                serializer.Serialize(writer, this.MainAlertWindowConfig );
                writer.Close();
                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                return false;
            }
        }


        /// <summary>
        /// Missing file keeps the default geometry, which then fails the size check in
        /// CheckAlertWindowSavedPosition, so the window opens centred.
        /// </summary>
        private bool DeserializeMainAlertWindowFromXML()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(MainAlertWindowConfig));
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameMainAlertWindow)))
                    return true;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameMainAlertWindow)))
                    this.MainAlertWindowConfig = (MainAlertWindowConfig) deserializer.Deserialize(reader);

                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                JournalList.Warning("Не удалось загрузить настройки.", true);
                return false;
            }
        }
        
        /// <summary>
        /// Writes the gate-control geometry; failures are logged and return false.
        /// </summary>
        private bool SerializeMainGateControlWindowToXML()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MainGateControlWindowConfig));
                TextWriter writer = new StreamWriter(_configPath.FullConfigName(ConfigFileNameMainGateControlWindow));
                serializer.Serialize(writer, this.MainGateControlWindowConfig);
                writer.Close();
                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Same load rules as the alert geometry: missing file keeps defaults, a bad file is logged
        /// and warned about.
        /// </summary>
        private bool DeserializeMainGateControlWindowFromXML()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(MainGateControlWindowConfig));
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameMainGateControlWindow)))
                    return true;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameMainGateControlWindow)))
                    this.MainGateControlWindowConfig = (MainGateControlWindowConfig)deserializer.Deserialize(reader);

                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                JournalList.Warning("Не удалось загрузить настройки.", true);
                return false;
            }
        }
        

        /// <summary>
        /// True when a local server's user list file exists under the common application data
        /// folder; this decides whether DeserializeServerClientListFromXML probes for a local
        /// server.
        /// </summary>
        private bool IsExistLocalServer()
        {
            return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                               @"PrideTo\IPVideoRecord\Server\") + "userlist.xml");
        }

        /// <summary>
        /// Сериализация списка серверов
        /// </summary>
        public bool SerializeServerClientListToXML()
        {
            // The ServerClient models of real servers are copied under the list lock, then written
            // after the lock is released; the placeholder is left out by OfType.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<ServerClient>));
                TextWriter writer = new StreamWriter(_configPath.FullConfigName(ConfigFileNameSCL));
                List<ServerClient> ssc;
                try
                {
                    ServerClientList.Lock();
                    ssc = new List<ServerClient>(ServerClientList.OfType<ServerClientVM>().Select(svm => svm.ServerClient));
                }
                finally
                {
                    ServerClientList.Unlock();
                }
                serializer.Serialize(writer, ssc);
                writer.Close();

                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                return false;
            }
        }
        /// <summary>
        /// Loads the stored servers and starts one task per entry running AddServer(sc, true), so
        /// they connect in parallel and land in sorted order through AddSorted. The finally block
        /// runs in every outcome: when help is still shown and a local server is installed, a
        /// default local entry is searched for and added if found.
        /// </summary>
        private bool DeserializeServerClientListFromXML()
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(List<ServerClient>));
                if (!File.Exists(_configPath.FullConfigName(ConfigFileNameSCL)))
                {
                    IsShowAddServerHelp = true;
                    return true;
                }
                List<ServerClient> ssc;
                using (TextReader reader = new StreamReader(_configPath.FullConfigName(ConfigFileNameSCL)))
                    ssc = (List<ServerClient>)deserializer.Deserialize(reader);

                // An empty stored list shows the add-server help, just like a missing file.
                IsShowAddServerHelp = ssc.Count == 0;

                List<Task> tasklist = new List<Task>();
                ssc.ForEach(delegate(ServerClient sc)
                {
                    tasklist.Add(new Task(() => AddServer(sc, true)));
                });
                // Set before any task starts; otherwise an early task's Add event could rewrite
                // the server file while it is still being loaded.
                SkipSaveServerClientListToXMLCount = ssc.Count();
                tasklist.ForEach(delegate(Task t) { t.Start(); });
                

                return true;
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
                JournalList.Warning("Не удалось загрузить список серверов.", true);
                return false;
            }
            finally
            {
                if (IsShowAddServerHelp && IsExistLocalServer())
                {
                    // Default entry for a local server on port 9460 with a built-in login
                    // remembered.
                    ServerClient sc = new ServerClient();
                    sc.ConnectStr = "localhost";
                    sc.Port = 9460;
                    sc.DisplayName = "local";
                    sc.User.IsRememberPass = true;
                    sc.User.Login = "admin";
                    sc.User.Pass = "admin";
                    ServerClientVM svm = new ServerClientVM(sc, this);
                    try
                    {
                        svm.Search(true);
                        if (svm.IsFound)
                        {
                            // Added with onload false, so it is treated like a user addition: it
                            // gets a palette color and connects at once.
                            AsyncAddServer(sc, false);
                        }
                    }
                    catch (Exception oEx)
                    {
                        Log.Error(oEx.Message);
                    }
                }
            }
        }
        #endregion Destructor

        #region SynchronizeGridTemplateList

        /// <summary>
        /// Выполняется при добавлении девайса GetDevicesList, вызывается в потоках добавления серверов
        /// </summary>
        public void SynchronizeGridTemplateListToDevices()
        {
            // Under the template list's lock, each item of every GridTemplateVM gets a fresh weak
            // reference to its device, found by device and server ID; the target is null when the
            // server or device is missing. Each template's miniature picture is then updated. Any
            // exception is logged.
            try
            {
                #region GridTemplateList

                GridTemplateList.Lock();
                try
                {
                    foreach (GridTemplateBaseVM sgt in GridTemplateList)
                    {
                        if (sgt is GridTemplateVM)
                        {
                            foreach (GridTemplateItemVM gi in sgt.ItemListRead)
                            {
                                gi.Device = new WeakReference( FindDeviceOnID(gi.Device_ID, gi.Server_ID));
                            }

                            sgt.SynchronizeGridTemplateMiniPicture();
                        }
                    }
                }
                finally
                {
                    GridTemplateList.Unlock();
                }

                #endregion GridTemplateList

                foreach (GeneralViewModel gvm in GeneralViewModelList)
                {
                    // Self-assignment re-runs the SelectedGridTemplate setter for each window, and
                    // the index then picks the template whose item list is rebuilt.
                    gvm.SelectedGridTemplate = gvm.SelectedGridTemplate;
                    GridTemplateList[gvm.SelectedGridTemplate].RefreshItemListBase();
                }
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
            }
        }

        #endregion SynchronizeGridTemplateList

        #region TreeViewItem

        /// <summary>
        /// Returns null when no real server has that ID; the placeholder never matches because
        /// OfType filters it out.
        /// </summary>
        public ServerClientVM GetServerOnID(Guid server_id)
        {
            try
            {
                ServerClientList.Lock();
                return ServerClientList.OfType<ServerClientVM>().FirstOrDefault(scvm => scvm.ID == server_id);
            }
            finally
            {
                ServerClientList.Unlock();
            }
        }

        /// <summary>
        /// Searches a snapshot of the combined list; returns null when no camera has that ID.
        /// </summary>
        public CameraPlateVM GetCameraPlateByID(string id)
        {
            return CombinedCameraPlateList.ToList().FirstOrDefault(cp => cp.CamID == id);
        }

        /// <summary>
        /// Returns the first entry that is not a ServerClientVM, which is the placeholder kept at
        /// index 0.
        /// </summary>
        public ServerClientBaseVM GetServerBaseAdd()
        {
            try
            {
                ServerClientList.Lock();
                return ServerClientList.FirstOrDefault(sc => !(sc is ServerClientVM));
            }
            finally
            {
                ServerClientList.Unlock();
            }
        }

        /// <summary>
        /// Null when the server is unknown; otherwise the device lookup is delegated to that
        /// server.
        /// </summary>
        public DeviceBaseVM FindDeviceOnID(string device_id, Guid server_id)
        {
            ServerClientVM svm = GetServerOnID(server_id);
            if (svm != null)
                return svm.GetDeviceByID(device_id);
            return null;
        }

        #endregion TreeViewItem

        #region Dispose

        /// <summary>
        /// Logs on every call, but saving and unsubscribing happen only once, guarded by disposed.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            Log.Debug("Завершение программы клиента. param disposing=" + disposing);
            JournalList.Info("Завершение программы клиента.", false);

            if (!disposed)
            {
                SaveConfig();
                
                ServerClientList.CollectionChanged -= OnServerListsChanged;

                disposed = true;
            }
        }

        #endregion Dispose

        #region Commands

        #region ChangeBoxNumber

        #region AsyncChangeBoxNumbersCommand

        ICommand _AsyncChangeBoxNumbersCommand;

        public ICommand AsyncChangeBoxNumbersCommand
        {
            get
            {
                if (_AsyncChangeBoxNumbersCommand == null)
                {
                    // Created on first access and reused afterwards, like the other commands in
                    // this class.
                    _AsyncChangeBoxNumbersCommand = new DelegateCommand(AsyncCnahgeBoxNumbers);
                }
                return _AsyncChangeBoxNumbersCommand;
            }
        }
        
        /// <summary>
        /// Runs on a new thread so the caller returns at once. IsChangeBoxNumbersBusy stays true
        /// while each device in a snapshot applies its box number, and the finally block clears it
        /// even if a device throws. PropertyChanged is raised from that worker thread.
        /// </summary>
        public void AsyncCnahgeBoxNumbers()
        {
           
            
            Thread t = new Thread(delegate()
            {
                 try
                 {
                     IsChangeBoxNumbersBusy = true;
                     foreach (DeviceVM dvm  in CombinedDeviceList.ToList())
                     {
                         dvm.ChangeBoxNumber();
                     }
                 }
                 finally
                 {
                     IsChangeBoxNumbersBusy = false;
                 }
            });
            t.Start();
        }

        protected bool _isChangeBoxNumbersBusy = false;

        public bool IsChangeBoxNumbersBusy
        {
            get { return _isChangeBoxNumbersBusy; }
            set
            {
                if (value == _isChangeBoxNumbersBusy) return;
                _isChangeBoxNumbersBusy = value;
                OnPropertyChanged("IsChangeBoxNumbersBusy");
            }
        }
        #endregion AsyncChangeBoxNumbersCommand

        #region CancelBoxNumbersCommand

        ICommand _cancelBoxNumbersCommand;
        public ICommand CancelBoxNumbersCommand
        {
            get
            {
                if (_cancelBoxNumbersCommand == null)
                {
                    _cancelBoxNumbersCommand = new DelegateCommand(CancelBoxNumbers);
                }
                return _cancelBoxNumbersCommand;
            }
        }

        /// <summary>
        /// Devices without plate detection are skipped.
        /// </summary>
        public void CancelBoxNumbers()
        {
            foreach (DeviceVM dvm in CombinedDeviceList.ToList())
            {
                if (dvm.DevicePlateDetectVM != null)
                {
                    dvm.DevicePlateDetectVM.CancelBoxNumber();
                }
            }
        }

        /// <summary>
        /// Only re-announces IsBoxNumbersEdited; the value is recomputed on read.
        /// </summary>
        public void OnBoxNumberEdited(object sender, EventArgs e)
        {
            OnPropertyChanged("IsBoxNumbersEdited");
        }

        /// <summary>
        /// True when any device's current box number differs from its pending NewBoxNumber; devices
        /// without plate detection never count.
        /// </summary>
        public bool IsBoxNumbersEdited
        {
            get
            {
                foreach (var dvm in CombinedDeviceList.ToList())
                {
                    if (dvm.DevicePlateDetectVM != null)
                        if (dvm.DevicePlateDetectVM.BoxNumber != dvm.DevicePlateDetectVM.NewBoxNumber)
                            return true;
                }
                return false;
            }
        }
        #endregion CancelBoxNumbersCommand

        #endregion  ChangeBoxNumber

        #region GridTemplateCommand

        #region DelGridTemplateCommand

        ICommand _delGridTemplateCommand;

        public ICommand DelGridTemplateCommand
        {
            get
            {
                if (_delGridTemplateCommand == null)
                {
                    _delGridTemplateCommand = new DelegateCommand<GridTemplateVM>(DelGridTemplate);
                }
                return _delGridTemplateCommand;
            }
        }

        /// <summary>
        /// The template is only marked IsRemoved, not taken out of the list. Any window showing it
        /// falls back to index 0, the default view's current item moves to 0 if it was the removed
        /// one, and the list is saved. Example: a template at index 3 shown in one window sets that
        /// window to 0.
        /// </summary>
        public void DelGridTemplate(GridTemplateVM delgt)
        {
                delgt.IsRemoved = true;

                foreach (GeneralViewModel gvm in GeneralViewModelList)
                {
                    if (gvm.SelectedGridTemplate == GridTemplateList.IndexOf(delgt))
                        gvm.SelectedGridTemplate = 0;
                        ICollectionView view = CollectionViewSource.GetDefaultView(GridTemplateList);
                    if (view != null && view.CurrentItem == delgt)
                        view.MoveCurrentToPosition(0);
                }

            GridTemplateList.SerializeGridTemplateListToXML();
        }

        #endregion DelGridTemplateCommand

        #endregion GridTemplateCommand

        #region MonitorIdentifyCommand

        ICommand _monitorIdentifyCommand;

        public ICommand MonitorIdentifyCommand
        {
            get
            {
                if (_monitorIdentifyCommand == null)
                {
                    _monitorIdentifyCommand = new DelegateCommand(MonitorIdentify);
                }
                return _monitorIdentifyCommand;
            }
        }

        /// <summary>
        /// Puts a full working-area window with the number 1, 2, 3... on each screen in
        /// Screen.AllScreens order. Each window fades out over 4 seconds and closes itself when its
        /// animation completes.
        /// </summary>
        private void MonitorIdentify()
        {
            int i = 0;
            foreach (Screen sc in Screen.AllScreens)
            {
                i++;
                TextOverDesktopWindow window = new TextOverDesktopWindow();
                window.TextOver.Text = i.ToString();
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.WindowState = WindowState.Normal;

                System.Drawing.Rectangle working = sc.WorkingArea;
                window.Left = working.Left;
                window.Top = working.Top;
                window.Width = working.Width;
                window.Height = working.Height;
                window.Show();
                var anim = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                anim.Duration = new Duration(TimeSpan.FromSeconds(4));
                System.Windows.Media.Animation.ExponentialEase ease = new System.Windows.Media.Animation.ExponentialEase();
                ease.EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn;

                // Opacity goes from 1.0 at the start to 0.0 at the end; FromPercent takes a
                // fraction, so 1.0 means the full duration, and the ease-in keeps the number
                // visible for most of it.
                System.Windows.Media.Animation.EasingDoubleKeyFrame keyFrame1 = new System.Windows.Media.Animation.EasingDoubleKeyFrame(1.0, System.Windows.Media.Animation.KeyTime.FromPercent(0));
                System.Windows.Media.Animation.EasingDoubleKeyFrame keyFrame2 = new System.Windows.Media.Animation.EasingDoubleKeyFrame(0.0, System.Windows.Media.Animation.KeyTime.FromPercent(1.0), ease);
                anim.KeyFrames.Add(keyFrame1);
                anim.KeyFrames.Add(keyFrame2);
                anim.Completed += delegate
                {
                    window.Close();
                    window = null;
                };
                window.TextOver.BeginAnimation(UIElement.OpacityProperty, anim);
            }
        }
        #endregion MonitorIdentifyCommand

        #region ServerCommand

        #region AsyncAddServerCommand

        ICommand _asyncAddServerCommand;

        public ICommand AsyncAddServerCommand
        {
            get
            {
                if (_asyncAddServerCommand == null)
                {
                    _asyncAddServerCommand = new DelegateCommand<ServerClient>(AsyncAddServer);
                }
                return _asyncAddServerCommand;
            }
        }

        /// <summary>
        /// Runs AddServer on a new thread so the calling command returns at once while the server
        /// connects.
        /// </summary>
        private void AsyncAddServer(ServerClient server)
        {
            Thread t = new Thread(delegate()
            {
                AddServer(server);
            });
            t.Start();
        }

        /// <summary>
        /// Same as the one-argument form but passes the load flag, which decides coloring and
        /// reconnect rules in AddServer.
        /// </summary>
        private void AsyncAddServer(ServerClient server, bool onload)
        {
            Thread t = new Thread(delegate()
            {
                AddServer(server, onload);
            });
            t.Start();
        }

        /// <summary>
        /// Sets IsLoaded before the main AddServer, which branches on it and clears it after the
        /// connect decision.
        /// </summary>
        private void AddServer(ServerClient server, bool onload)
        {
            server.IsLoaded = onload;
            AddServer(server);
        }

        #endregion AsyncAddServerCommand

        #region AddServer

        /// <summary>
        /// Pops the last palette color, so ForestGreen is handed out first; once all 33 entries are
        /// used, random colors follow. The palette lock covers both the check and the removal.
        /// </summary>
        protected Color GetNextMarkColor()
        {
            Color c;
            lock (MarkedColors)
            {
                if (MarkedColors.Count == 0)
                {
                    return  NewRandomColor();
                }
                c = MarkedColors.LastOrDefault();
                MarkedColors.RemoveAt(MarkedColors.Count - 1);
            }

            return c;
        }

        protected Color NewRandomColor()
        {
            // Random.Next(155) is exclusive, so each channel is 0 to 154 with full alpha.
            return Color.FromRgb((byte)Rand.Next(155), (byte)Rand.Next(155), (byte)Rand.Next(155));
        }

        /// <summary>
        /// Takes a loaded server's stored color out of the palette so it is not handed to another
        /// server; a color not in the palette is ignored.
        /// </summary>
        protected void RemoveMarkColor(Color color)
        {
            lock (MarkedColors)
            {
                MarkedColors.Remove(color);
            }
        }

        /// <summary>
        /// Appended at the end, so a deleted server's color is the next one GetNextMarkColor hands
        /// out.
        /// </summary>
        protected void RestoreMarkColor(Color color)
        {
            lock (MarkedColors)
            {
                MarkedColors.Add(color);
            }
        }

        /// <summary>
        /// Makes the duplicate check, placeholder swap and sorted insert in AddServer, and the
        /// removal in DelServer, one unit each across threads.
        /// </summary>
        private readonly object serverlistLocker = new object();

        /// <summary>
        /// Used as a stack of free colors and also serves as its own lock object.
        /// </summary>
        protected List<Color> MarkedColors = new List<Color>()
        {
            Color.FromRgb(105, 155, 155),
            Color.FromRgb(155, 105, 155),
            Color.FromRgb(155, 155, 105),
            Colors.DarkViolet,
            Colors.DarkSeaGreen,
            Colors.DarkOrchid,
            Colors.DarkSlateBlue,
            Colors.DarkTurquoise, 
            Colors.DarkBlue,
            Colors.DarkGreen,
            Colors.DarkCyan,
            Colors.DarkGoldenrod,
            Colors.DarkGray,
            Colors.DarkKhaki,
            Colors.DarkMagenta,
            Colors.DarkOliveGreen,
            Colors.DarkSalmon,
            Colors.DodgerBlue,
            Colors.Indigo,
            Colors.Brown,
            Colors.Firebrick,
            Colors.BlueViolet,
            Colors.IndianRed,
            (Color)ColorConverter.ConvertFromString("#FFED7D31"),
            (Color)ColorConverter.ConvertFromString("#FFA5A5A5"),
            (Color)ColorConverter.ConvertFromString("#FF70AD47"),
            (Color)ColorConverter.ConvertFromString("#FF255E91"),
            (Color)ColorConverter.ConvertFromString("#FF43682B"),
            (Color)ColorConverter.ConvertFromString("#FF636363"),
            (Color)ColorConverter.ConvertFromString("#FF997300"),
            (Color)ColorConverter.ConvertFromString("#FF9E480E"), 
            Colors.DarkRed,
            Colors.ForestGreen
        };
        /// <summary>
        /// Replaced by a new placeholder on every AddServer call.
        /// </summary>
        private ServerClientBaseVM _tempServer;

        /// <summary>
        /// Добавить сервер
        /// </summary>
        /// <param name="server"></param>
        private void AddServer(ServerClient server)
        {
            // Runs on worker threads. Under serverlistLocker it rejects a server whose ID is
            // already listed, builds the view model with a palette color, replaces the placeholder
            // and inserts the server sorted from index 1. Outside the lock it hooks the device and
            // car-list handlers and connects: user-added servers always, loaded servers only when
            // their reconnect type is OnLoad or Always.
            if (server == null) throw new ArgumentNullException("server");

            ServerClientVM svm;
            bool isnew = false;
            lock (serverlistLocker)
            {
                if (!server.IsLoaded)
                {
                    svm = GetServerOnID(server.ID);
                    if (svm != null)
                    {
                        JournalList.Info("Добавление сервера не выполнено т.к. сервер " + svm.DisplayName + " уже присутствует в списке серверов клиента.",true);
                        return;
                    }
                    svm = new ServerClientVM(server, this);
                    isnew = true;
                    svm.BrushColor = new SolidColorBrush(GetNextMarkColor());
                }
                else
                {
                    svm = GetServerOnID(server.ID);
                    if (svm != null)
                    {
                        JournalList.Info("Добавление сервера не выполнено т.к. сервер " + svm.DisplayName + " уже присутствует в списке серверов клиента.",true);
                        return;
                    }
                    // A loaded server whose stored color equals Color.FromArgb(0, 0, 0, 0) gets
                    // the next palette color instead.
                    if (server.Color == Color.FromArgb(0, 0, 0, 0))
                    {
                        server.Color = GetNextMarkColor();
                    }

                    svm = new ServerClientVM(server, this);
                    isnew = true;
                    RemoveMarkColor(svm.BrushColor.Color);
                }

                // The placeholder's removal and insertion reach OnServerListsChanged but are
                // ignored there because it is not a ServerClientVM; only the AddSorted below
                // triggers a save.
                ServerClientList.Remove(_tempServer);
                _tempServer.Dispose();

                ServerClient _tempsvr = new ServerClient();
                _tempServer = new ServerClientBaseVM(_tempsvr, this);
                ServerClientList.Insert(0, _tempServer);

                ServerClientList.AddSorted(1,svm,new ServerClientBaseVMComparer());
                svm.IsSelected = true;

                
            }
            svm.DeviceList.CollectionChanged += OnDeviceListsChanged;
            // Lets the car list react to this server's property changes; the handler name refers
            // to connection.
            svm.PropertyChanged += CarList.OnServerConnected;

            if (server.IsLoaded)
            {
                // Cleared after use so a later reconnect of the same model is not treated as a
                // load.
                server.IsLoaded = false;
                if (server.ServerReconnectType == EServerReconnectType.OnLoad || server.ServerReconnectType == EServerReconnectType.Always)
                {
                    svm.Connect(true);
                }
            }
            else
            {
                svm.Connect(true);
                if (!isnew)
                    return;
                if (!svm.IsConnected)
                    return;
            }
        }

        #endregion AddServer

        #region DelServer

        ICommand _delServerCommand;

        public ICommand DelServerCommand
        {
            get
            {
                if (_delServerCommand == null)
                {
                    _delServerCommand = new DelegateCommand<Guid>(DelServer);
                }
                return _delServerCommand;
            }
        }

        /// <summary>
        /// The lookup happens before taking the lock. Removing the server triggers
        /// OnServerListsChanged, which saves the server file and refreshes views; its color returns
        /// to the palette, and the server is disposed and its device handler unhooked.
        /// </summary>
        private void DelServer(Guid del_id)
        {
            ServerClientVM svm = GetServerOnID(del_id);
            if (svm == null)
                return;

            lock (serverlistLocker)
            {
                RestoreMarkColor(svm.BrushColor.Color);
                ServerClientList.Remove(svm);

                svm.Dispose();
                svm.DeviceList.CollectionChanged -= OnDeviceListsChanged;
            }
        }

        #endregion DelServer

        #endregion ServerCommand

        #region ExitCommand

        ICommand _exitCommand;

        public ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new DelegateCommand(Exit);
                }
                return _exitCommand;
            }
        }

        private void Exit()
        {
            Application.Current.Shutdown();
        }

        #endregion ExitCommand

        #region ShowHelpCommand

        ICommand _showHelpCommand;

        public ICommand ShowHelpCommand
        {
            get
            {
                if (_showHelpCommand == null)
                {
                    _showHelpCommand = new DelegateCommand(ShowHelp);
                }
                return _showHelpCommand;
            }
        }

        protected void ShowHelp()
        {
            ShowHttpHelpClass.ShowHome();
        }

        #endregion ShowHelpCommand

        #region ShowUpdateWindowCommand

        ICommand _showUpdateWindowCommand;

        public ICommand ShowUpdateWindowCommand
        {
            get
            {
                if (_showUpdateWindowCommand == null)
                {
                    _showUpdateWindowCommand = new DelegateCommand(ShowUpdateWindow);
                }
                return _showUpdateWindowCommand;
            }
        }

        /// <summary>
        /// Builds a new 500x500 update window on every call; a failure to load the icon is only
        /// logged. It closes on Escape or when it loses focus.
        /// </summary>
        protected void ShowUpdateWindow()
        {
            Window mainWindow = new Window();
            mainWindow.Title = "Доступна новая версия";
            mainWindow.ResizeMode = ResizeMode.NoResize;
            mainWindow.Width = 500;
            mainWindow.Height = 500;
            try
            {
                Uri iconUri = new Uri("pack://application:,,,/Images/mst_About.png", UriKind.RelativeOrAbsolute);
                mainWindow.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }
            catch (Exception oEx)
            {
                Log.Error(oEx.Message);
            }

            UpdateWindowControl mainWindowContent = new UpdateWindowControl();
            mainWindow.Content = mainWindowContent;
            mainWindowContent.DataContext = UpdateVersionObj;

            mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
            mainWindow.ShowInTaskbar = false;

            mainWindow.Closing += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                Window window = sender as Window;
                // Marks the window as closing so the Deactivated handler, which also fires during
                // close, does not call Close a second time.
                if (window != null) window.Tag = true;
            };

            mainWindow.Deactivated += delegate(object sender, System.EventArgs e)
            {
                Window window = sender as Window;
                if (window != null && window.Tag == null)
                {
                    window.Close();
                }
            };

            mainWindow.KeyDown += delegate(object sender, System.Windows.Input.KeyEventArgs e)
            {
                Window window = sender as Window;
                if (window == null) return;
                if (e.Key == System.Windows.Input.Key.Escape)
                {
                    window.Close();
                }
            };
            mainWindow.Show();
        }
        #endregion ShowUpdateWindowCommand
        
        #region SaveAlertWindowPositionCommand

        ICommand _saveAlertWindowPositionCommand;

        public ICommand SaveAlertWindowPositionCommand
        {
            get
            {
                if (_saveAlertWindowPositionCommand == null)
                {
                    _saveAlertWindowPositionCommand = new DelegateCommand<Window>(SaveAlertWindowPosition);
                }
                return _saveAlertWindowPositionCommand;
            }
        }
        /// <summary>
        /// Copies the window's geometry into the alert config properties and writes the alert
        /// window XML; used by the command and by the alert window's Closed handler.
        /// </summary>
        public void SaveAlertWindowPosition(Window window)
        {
            AlertWindowTop = window.Top;
            AlertWindowLeft = window.Left;
            AlertWindowWidth = window.Width;
            AlertWindowHeight = window.Height;
            AlertWindowState = window.WindowState;
            SerializeMainAlertWindowToXML();
        }

        #endregion SaveMainAlertWindowPositionCommand

        #region ShowMainGateControlWindowCommand

        ICommand _showMainGateControlWindowCommand;

        public ICommand ShowMainGateControlWindowCommand
        {
            get
            {
                if (_showMainGateControlWindowCommand == null)
                {
                    _showMainGateControlWindowCommand = new DelegateCommand(ShowMainGateControlWindow);
                }
                return _showMainGateControlWindowCommand;
            }
        }
        
        #endregion ShowMainGateControlWindowCommand


        #endregion Commands


        /// <summary>
        /// Re-sorts the given server from index 1 so the placeholder at index 0 keeps its place.
        /// </summary>
        public void UpdateServerPositionInList(ServerClientVM serverVM)
        {
            ServerClientList.UpdateSorted(1, serverVM, new ServerClientBaseVMComparer());
        }
    }
}
