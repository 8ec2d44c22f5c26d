/*
 * Wraps one recognized plate record from the server for display and editing, and holds the loaded
 * picture for it. Load copies each field the record marks as set into a current value and a
 * pending "New" twin. The setters on either side recompute an edited flag, and IsNotEqual combines
 * those flags with the ones kept by the base class. ToChangeIPR turns the pending values into a
 * change request. Change and ChangePlatePermission send requests over a fresh Thrift session on
 * background threads, after a privilege check, with IsBusy raised around the call. For pictures,
 * GetPlatePicture raises IsGettingPicture and asks the server, and assigning PlatePictureWeak
 * (holding a CamPictureVM) clears that flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Controls.PlateReader;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels.ExecutingAction;
using PrideTo.IPRecord.Main.ViewModels.ExecutingCondition;
using PrideTo.IPRecord.Main.ViewModels.ExecutingTrigger;

namespace PrideTo.IPRecord.Main.ViewModels.PlateReader
{
    /// <summary>
    /// Each editable field is kept twice: the value last loaded from the server and a pending value
    /// bound to the editor, with a flag telling whether they differ.
    /// </summary>
    public class PlateItemVM : PlateItemBaseVM
    {
        //список интеллектов на эту камеру
        protected List<WeakReference> _linkedTriggerGateList;

        /// <summary>
        /// Starts at zero; the Duration setter raises a notification only when the value actually
        /// changes.
        /// </summary>
        protected TimeSpan _duration = new TimeSpan(0);

        /// <summary>
        /// Value as loaded from the server. _newPermission is the pending edit, and
        /// _isPermissionEdited is recomputed by both setters after every assignment.
        /// </summary>
        protected IPR_PlatePermission _permission;
        protected bool _isPermissionEdited;
        protected IPR_PlatePermission _newPermission;

        /// <summary>
        /// Access-list entry looked up for this plate by SetAccessNumber; an empty entry stands in
        /// when the lookup finds nothing.
        /// </summary>
        private IPR_AccessNumberVM _accessNumber;
        private IPR_AccessTypeVM _accessListType;

        /// <summary>
        /// Same current/pending/flag triple as the permission fields, for the comment text.
        /// </summary>
        protected string _comment;
        protected bool _isCommentEdited;
        protected string _newComment;

        /// <summary>
        /// Server record id, sent back in every change and permission request.
        /// </summary>
        protected long _id;

        /// <summary>
        /// Признак что мы получаем сейчас картинку для номера.
        /// </summary>
        public int _intGettingPicture = 0;
        /// <summary>
        /// Weak, so the loaded picture can be collected. It starts with a null target, so IsAlive
        /// is false and GetPlatePicture will request a picture.
        /// </summary>
        protected WeakReference _platePictureWeak = new WeakReference(null);

        private DateTime _time;

        /// <summary>
        /// Current/pending/flag triple for the direction, handled like the permission fields.
        /// </summary>
        private IPR_PlateDirection _direction;
        protected bool _isDirectionEdited;
        protected IPR_PlateDirection _newDirection;

        /// <summary>
        /// Direction configured for the camera, supplied by the three-argument constructor.
        /// </summary>
        private IPR_PlateDirection _camDirection;

        /// <summary>
        /// Starts true. In this class only Load clears it, when the record carries an empty picture
        /// path; after that GetPlatePicture does nothing.
        /// </summary>
        protected bool _isPictureExist = true;
        /// <summary>
        /// Thumbnail decoded on the dispatcher thread during Load.
        /// </summary>
        private ImageSource _smallPic;

        /// <summary>
        /// Commands are created lazily by their property getters and then reused.
        /// </summary>
        private DelegateCommand<ItemsControl> _showWindowCommand;
        private DelegateCommand _savePictureCommand;
        private DelegateCommand _cancelToCurrentCommand;

        private DelegateCommand _asyncChangeCommand;
        /// <summary>
        /// Raised while a server request from Change or ChangePlatePermission is running.
        /// </summary>
        protected bool _isBusy = false;

        private DelegateCommand<IPR_PlatePermission> _asyncChangePlatePermissionCommand;

        private DelegateCommand<PlateItemVM> _addExceptinNumberCommand;

        public PlateItemVM(IPR_PlateItem plateItem, CameraPlateVM cameraPlate)
            : base(cameraPlate.Server.Capabilities.IsPlateDetectorOptionsRangeElements)
        {
            if (cameraPlate == null)
                throw new ArgumentNullException("cameraPlate");

            CameraPlate = cameraPlate;

            // When the server lacks this capability, the number type is forced to undefined before
            // Load, so the base class never sees a type the server cannot handle. This writes into
            // the caller's plateItem.
            if (cameraPlate.Server.Capabilities.IsPlateDetectorOptionsRangeElements == false)
            {
                plateItem.TypeNumber = IPR_PlateNumberType.PLATENUMTYPE_UNDEFINED;
            }

            // CameraPlate must be assigned before this call, because Load looks up the access type
            // and access number through CameraPlate.Server.
            Load(plateItem);

            // Load sets the access type only when the record carries a type id, so otherwise the
            // type is looked up for an empty id. It stays null if the server or PlateReader is
            // missing.
            if (AccessListType == null)
            {
                Log.Warn("AccessListType == null, set to ALT_NONE");
                SetAccessListType("");
            }

            // The card view model exists only when the record carries a card; otherwise the
            // property stays null.
            if (plateItem.ObromexAccessCard != null)
            {
                OBROMEX_AccessCardVM = new Custom.OBROMEX.OBROMEX_AccessCardVM(plateItem.ObromexAccessCard, this);
            }
        }

        /// <summary>
        /// Runs the two-argument constructor first, so the record is fully loaded before
        /// CamDirection is set and its notifications fire.
        /// </summary>
        public PlateItemVM(IPR_PlateItem plateItem, CameraPlateVM cameraPlate, IPR_PlateDirection camdirection)
            : this(plateItem, cameraPlate)
        {
            CamDirection = camdirection;
        }

        public Custom.OBROMEX.OBROMEX_AccessCardVM OBROMEX_AccessCardVM { get; protected set; }

        /// <summary>
        /// Длительность.
        /// </summary>
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (_duration == value)
                {
                    return;
                }

                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// список интеллектов на эту камеру
        /// </summary>
        public List<WeakReference> LinkedTriggerGateList
        {
            get
            {
                return _linkedTriggerGateList;
            }
            protected set
            {
                if (_linkedTriggerGateList == value)
                {
                    return;
                }
                _linkedTriggerGateList = value;
                OnPropertyChanged("LinkedTriggerGateList");
            }
        }

        /// <summary>
        /// Rebuilds the list of triggers on the server that hold a server-created plate-recognized
        /// condition for this camera. ChangePlatePermission reads this list; while this method has
        /// never run, the list is null and no trigger is used.
        /// </summary>
        public void UpdateLinkedTriggerGateList()
        {
            if (CameraPlate.Server == null)
            {
                Log.Warn("(CameraPlate.Server == null)");
                return;
            }

            List<WeakReference> res = new List<WeakReference>();

            foreach (TriggerGateVM triggerG in CameraPlate.Server.TriggerGateList)
            {
                // Conditions are weak references, so collected entries and conditions of other
                // kinds give a null cast and are skipped.
                foreach (WeakReference cw in triggerG.ConditionsList)
                {
                    ConditionPlateRecognizedVM cond = cw.Target as ConditionPlateRecognizedVM;
                    if (cond == null)
                        continue;

                    if (cond.IsServerCreated && (CameraPlate.CamID == cond.CamId))
                    {
                        res.Add(new WeakReference(triggerG));
                        // One matching condition is enough, so each trigger is added at most once
                        // even if it has several matching conditions.
                        break;
                    }
                }
            }

            // A new list instance is assigned on every call, so the change notification fires even
            // when the contents are the same.
            LinkedTriggerGateList = res;
        }

        public bool IsNotEqual
        {
            // True when any pending value differs from its current one. The plate, authenticity
            // and type-number flags come from the base class; the rest are kept by the setters
            // below, each of which raises this notification.
            get
            {
                return _isPlateStrEdited || _isDirectionEdited || _isIsAuthenticEdited || _isCommentEdited || _isPermissionEdited || _isTypeNumberEdited;
            }
        }

        public bool IsPermissionSetted
        {
            get
            {
                // Only the Permission setter raises this notification; NewPermission changes do
                // not affect it.
                return (Permission != IPR_PlatePermission.PLATEPERM_UNDEFINED);
            }
        }

        public IPR_PlatePermission Permission
        {
            get
            {
                return _permission;
            }
            protected set
            {
                if (_permission == value)
                {
                    return;
                }

                _permission = value;
                // Compared after the assignment. Load writes Permission = NewPermission = x: the
                // right-hand setter runs first, then this one, so with x = PERMITTED both hold
                // PERMITTED and the flag ends up false.
                _isPermissionEdited = (Permission != NewPermission);

                OnPropertyChanged("IsPermissionSetted");
                OnPropertyChanged("Permission");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_PlatePermission NewPermission
        {
            get
            {
                return _newPermission;
            }
            set
            {
                if (_newPermission == value)
                {
                    return;
                }

                _newPermission = value;
                _isPermissionEdited = (Permission != NewPermission);

                OnPropertyChanged("NewPermission");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_AccessNumberVM AccessNumber
        {
            get
            {
                return _accessNumber;
            }
            protected set
            {
                if (_accessNumber == value)
                {
                    return;
                }
                _accessNumber = value;
                OnPropertyChanged("AccessNumber");
            }
        }

        /// <summary>
        /// Looks the plate up by its full text and its text without region. If nothing is found, an
        /// empty entry is created so AccessNumber is never replaced by null here. On an exception,
        /// AccessNumber keeps its previous value.
        /// </summary>
        protected void SetAccessNumber(string number, string numberWithoutRegion)
        {
            if ((CameraPlate.Server == null) || (CameraPlate.Server.PlateReader == null))
            {
                Log.Warn("(CameraPlate.Server == null) || (CameraPlate.Server.PlateReader == null)");
                return;
            }
            try
            {
                IPR_AccessNumberVM accNumber = CameraPlate.Server.PlateReader.GetAccessNumberByNumber(number, numberWithoutRegion);
                if (accNumber == null)
                {
                    accNumber = new IPR_AccessNumberVM(new IPR_AccessNumber(), CameraPlate.Server.PlateReader, true, null);
                }
                AccessNumber = accNumber;
            }
            catch (Exception exp)
            {
                Log.Error(exp.Message);
            }
        }

        public IPR_AccessTypeVM AccessListType
        {
            get
            {
                return _accessListType;
            }
            protected set
            {
                if (_accessListType == value)
                {
                    return;
                }
                _accessListType = value;
                OnPropertyChanged("AccessListType");
            }
        }

        /// <summary>
        /// Replaces the type with whatever the lookup returns, which may be null. When the server
        /// or PlateReader is missing, it returns without touching the current type.
        /// </summary>
        public void SetAccessListType(string typeID)
        {
            if ((CameraPlate.Server == null) || (CameraPlate.Server.PlateReader == null))
            {
                Log.Warn("(CameraPlate.Server == null) || (CameraPlate.Server.PlateReader == null)");
                return;
            }

            AccessListType = CameraPlate.Server.PlateReader.GetAccessListType(typeID);
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            protected set
            {
                if (_comment == value)
                {
                    return;
                }

                _comment = value;
                // The same comparison is done in both setters, so the flag is right whichever side
                // changes last. If Load assigns the same text to both, it ends false.
                _isCommentEdited = (Comment != NewComment);

                OnPropertyChanged("Comment");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public string NewComment
        {
            get
            {
                return _newComment;
            }
            set
            {
                if (_newComment == value)
                {
                    return;
                }

                _newComment = value;
                _isCommentEdited = (Comment != NewComment);

                OnPropertyChanged("NewComment");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public CameraPlateVM CameraPlate { get; protected set; }

        /// <summary>
        /// Set from the record on every Load and used as the key for server requests.
        /// </summary>
        public long ID
        {
            get
            {
                return _id;
            }
            protected set
            {
                if (_id == value)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged("ID");
            }
        }

        public bool IsGettingPicture
        {
            get
            {
                // The flag is an int so the setter can write it with Interlocked, which works only
                // on numeric and reference fields, not on bool.
                return _intGettingPicture != 0;
            }
            set
            {
                if (value)
                {
                    Interlocked.Exchange(ref _intGettingPicture, 1);
                }
                else
                {
                    Interlocked.Exchange(ref _intGettingPicture, 0);
                }
                // Notifies on every assignment, even when the value is unchanged.
                OnPropertyChanged("IsGettingPicture");
            }
        }

        public WeakReference PlatePictureWeak
        {
            get
            {
                return _platePictureWeak;
            }
            set
            {
                if (_platePictureWeak == value)
                {
                    return;
                }

                _platePictureWeak = value;

                // Any non-null reference clears the loading flag, including one whose target has
                // already been collected. Assigning null leaves the flag as it is.
                if (value != null)
                {
                    //если вдруг стали равны не null, то сбросим интелект GettingPict
                    IsGettingPicture = false;
                }

                OnPropertyChanged("PlatePictureWeak");
            }
        }

        /// <summary>
        /// Проверяет, что картинка не пустая.
        /// </summary>
        public bool IsPictureExist
        {
            // Returns the stored flag rather than inspecting any image bytes.
            get
            {
                return _isPictureExist;
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
            protected set
            {
                if (_time == value)
                {
                    return;
                }

                _time = value;
                OnPropertyChanged("Time");
            }
        }

        public IPR_PlateDirection Direction
        {
            get
            {
                return _direction;
            }
            protected set
            {
                if (_direction == value)
                {
                    return;
                }

                _direction = value;
                _isDirectionEdited = (Direction != NewDirection);

                OnPropertyChanged("Direction");
                OnPropertyChanged("ReportDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_PlateDirection NewDirection
        {
            get
            {
                return _newDirection;
            }
            set
            {
                if (_newDirection == value)
                {
                    return;
                }

                _newDirection = value;
                _isDirectionEdited = (Direction != NewDirection);

                OnPropertyChanged("NewDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_PlateDirection CamDirection
        {
            get
            {
                return _camDirection;
            }
            set
            {
                if (_camDirection == value)
                {
                    return;
                }

                _camDirection = value;
                OnPropertyChanged("CamDirection");
                OnPropertyChanged("ReportDirection");
            }
        }

        public IPR_PlateDirection ReportDirection
        {
            get
            {
                // Returns Direction. The CamDirection setter also raises this notification, so
                // bindings on it are refreshed when either value changes.
                return Direction;
            }
        }

        public ImageSource SmallPic
        {
            get
            {
                return _smallPic;
            }
            set
            {
                // No equality check here, so every assignment raises the notification.
                _smallPic = value;
                OnPropertyChanged("SmallPic");
            }
        }

        /// <summary>
        /// Загрузка данных для VM объекта.
        /// </summary>
        /// <param name="plateItem">Данные.</param>
        public override void Load(IPR_PlateItem plateItem)
        {
            // The base runs first so that PlateStr, PlateWithoutRegion and TypeID are filled
            // before the lookups below. Every later field is applied only when its __isset flag is
            // on, so a partial record leaves the other values as they were.
            base.Load(plateItem);

            ID = plateItem.Id;

            if (plateItem.__isset.type_id)
            {
                SetAccessListType(TypeID);
            }

            // Runs on every Load, unlike the type lookup, so the access entry always follows the
            // current plate text.
            SetAccessNumber(PlateStr, PlateWithoutRegion);

            if (plateItem.__isset.comment)
            {
                // The pending value is assigned first and then the current one, so the edited flag
                // ends false and any unsaved edit is discarded.
                Comment = NewComment = plateItem.Comment;
            }

            if (plateItem.__isset.permission)
            {
                Permission = NewPermission = plateItem.Permission;
            }

            if (plateItem.__isset.time)
            {
                // The wire value is treated as a tick count by the DateTime constructor.
                Time = new DateTime(plateItem.Time);
            }

            if (plateItem.__isset.direction)
            {
                Direction = NewDirection = plateItem.Direction;
            }

            if (plateItem.__isset.smallpic)
            {
                // The ImageSource is created on the dispatcher at Input priority, so SmallPic may
                // be filled only after Load has returned.
                HelperFunc.RunInDispatcher
                    (delegate
                    {
                        SmallPic = plateItem.Smallpic.ByteToImage();
                    }, System.Windows.Threading.DispatcherPriority.Input
                );
            }

            //если при загрузке информации о номере из журнала, мы увидим
            //picturePath == "", значит мы больше не ищем картинку для него .
            if (plateItem.__isset.picturePath && (plateItem.PicturePath == ""))
            {
                _isPictureExist = false;
            }
        }

        /// <summary>
        /// Id and Plate are always filled in. The other fields are assigned only when the pending
        /// value differs, so unchanged ones stay at their defaults in the request. For example, if
        /// the plate goes from "A1" to "B2" and nothing else changes, the request carries Plate
        /// "B2" and IsEdited true, and no comment, direction or permission.
        /// </summary>
        public IPR_PlateItem ToChangeIPR()
        {
            var res = new IPR_PlateItem();

            res.Id = ID;

            res.Plate = PlateStr;
            // IsEdited is set only when the plate text itself was changed, not for other fields.
            if (PlateStr != NewPlateStr)
            {
                res.Plate = NewPlateStr;
                res.IsEdited = true;
            }

            if (Direction != NewDirection)
            {
                res.Direction = NewDirection;
            }

            if (IsAuthentic != NewIsAuthentic)
            {
                res.IsAuthentic = NewIsAuthentic;
            }

            if (Comment != NewComment)
            {
                res.Comment = NewComment;
            }

            if (Permission != NewPermission)
            {
                res.Permission = NewPermission;
            }

            if (TypeNumber != NewTypeNumber)
            {
                res.TypeNumber = NewTypeNumber;
            }

            return res;
        }

        public string ToText()
        {
            var res = new StringBuilder();

            // The plate, a space, then Time in the current culture's default DateTime format.
            res.Append(PlateStr);
            res.Append(" ");
            res.Append(Time);

            return res.ToString();
        }

        /// <summary>
        /// The number as spoken text: its characters one by one, e.g. "AB1234" gives "A B 1 2 3 4".
        /// </summary>
        public string ToSpeakStrFormat
        {
            get { return string.Join(" ", GetPlate(true, true).ToCharArray()); }
        }

        /// <summary>
        /// Получить в фоне картинку для номера в СБ.
        /// </summary>
        public void GetPlatePicture()
        {
            // Three early exits: no picture is known to exist, a request is already running, or a
            // picture is still held. Otherwise the flag is raised before the server is asked, and
            // it is cleared when PlatePictureWeak is assigned.
            if (!IsPictureExist)
            {
                return;
            }

            if (IsGettingPicture)
            {
                return;
            }

            if (_platePictureWeak.IsAlive)
            {
                return;
            }

            IsGettingPicture = true;


            CameraPlate.Server.GetOrLoadPlatePicture(this);
        }

        public ICommand ShowWindowCommand
        {
            get
            {
                if (_showWindowCommand == null)
                {
                    // The ItemsControl given as the command parameter reaches ShowWindow
                    // unchanged.
                    _showWindowCommand = new DelegateCommand<ItemsControl>(ShowWindow);
                }
                return _showWindowCommand;
            }
        }

        /// <summary>
        /// Метод отображения окна-картинки распознанного номера.
        /// (используется команда и правая кнопка одновременно)
        /// </summary>
        public void ShowWindow(ItemsControl listv)
        {
            //контрол для внутреннего окна
            PlateWindowControl insideControl = new PlateWindowControl();
            // The control binds to this plate item and receives the calling list as IntPlateList.
            insideControl.DataContext = this;
            insideControl.IntPlateList = listv;

            //создаем окно сразу с двумя параметрами
            Window plateWindow = new Window();
            plateWindow.Content = insideControl;
            plateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            plateWindow.WindowStyle = WindowStyle.ToolWindow;
            plateWindow.ShowInTaskbar = false;
            plateWindow.Topmost = true;

            // Marks the window as closing, so the Deactivated handler, which can fire while the
            // window shuts, does not call Close on it again.
            plateWindow.Closing +=
                (sender, e) =>
                    {
                        Window plwindow = sender as Window;
                        if (plwindow != null)
                            plwindow.Tag = true;
                    };

            // Clicking away closes the window, unless the main alert window is visible (the window
            // then stays open) or the window is already closing.
            plateWindow.Deactivated += delegate(object sender, EventArgs e)
                                           {
                                               if ((CameraPlate.Server != null) && CameraPlate.Server.Main.IsVisibleAlertWindow())
                                               {
                                                   return;
                                               }

                                               Window win = (sender as Window);
                                               if (win != null)
                                               {
                                                   if (win.Tag == null)
                                                       win.Close();
                                               }
                                           };

            // Escape closes the window; any other key is ignored here.
            plateWindow.KeyDown += (sender, e) =>
                                       {
                                           var win = (sender as Window);
                                           if (win == null)
                                               return;

                                           if (e.Key == Key.Escape)
                                           {
                                               win.Close();
                                           }
                                       };
            //отображаем окно
            plateWindow.Show();
        }

        public ICommand SavePictureCommand
        {
            get
            {
                if (_savePictureCommand == null)
                {
                    _savePictureCommand = new DelegateCommand(SavePicture);
                }
                return _savePictureCommand;
            }
        }

        /// <summary>
        /// Runs on its own thread so disk writes do not block the UI. It quietly does nothing when
        /// no picture is loaded or the picture has no bytes.
        /// </summary>
        protected void SavePicture()
        {
            var thread_save = new Thread(() =>
            {
                try
                {
                    var picvm = PlatePictureWeak.Target as CamPictureVM;
                    if (picvm == null)
                    {
                        return;
                    }

                    byte[] picture = picvm.Image;
                    if (picture == null)
                    {
                        return;
                    }

                    // The name is the capture time, formatted with the month abbreviated by the
                    // current culture, followed by an underscore and the plate text.
                    string fileNameT = string.Format("{0:yyyy-MMM-dd_HH-mm-ss}_{1}", Time, PlateStr);

                    // The target folder and whether to also copy to the clipboard come from the
                    // main view model's screenshot settings.
                    string res = picture.SaveImageToFile(CameraPlate.Server.Main.ScreenshotPath, fileNameT, CameraPlate.Server.Main.IsScreenshotClipboard);

                    // Only a non-empty returned path is reported to the log and the journal.
                    if (res != "")
                    {
                        Log.Info("Сохранен снимок " + res);
                        JournalList.Info("Сохранен снимок " + res, true);
                    }
                }
                catch (Exception exp)
                {
                    Log.Error(exp.Message);
                    JournalList.Error(exp.Message, true);
                }
            });

            thread_save.Start();
        }

        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                {
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                }
                return _cancelToCurrentCommand;
            }
        }

        /// <summary>
        /// Resets every pending value, the number type included, to the current one.
        /// </summary>
        public void CancelToCurrent()
        {
            // Each assignment goes through its setter, so every edited flag recomputes to false
            // and IsNotEqual turns false.
            NewPlateStr = PlateStr;
            NewDirection = Direction;
            NewIsAuthentic = IsAuthentic;
            NewComment = Comment;
            NewPermission = Permission;
            NewTypeNumber = TypeNumber;
        }

        public ICommand AsyncChangeCommand
        {
            get
            {
                if (_asyncChangeCommand == null)
                {
                    _asyncChangeCommand = new DelegateCommand(AsyncChange);
                }
                return _asyncChangeCommand;
            }
        }

        /// <summary>
        /// Every call starts a new thread running Change, so the caller does not wait for the
        /// server.
        /// </summary>
        public void AsyncChange()
        {
            var thread = new Thread(Change);
            thread.Start();
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            // Assigned from worker threads, so the notification is raised on that thread.
            set
            {
                if (value == _isBusy)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Если в результате распознавания номера, тип не был определен и редактированию тоже самый номер, 
        /// то тип номера заменится на тот, который я установил. В БД Плат.распозн и Журнале распозн этот тип отобразится.
        /// Но при этом он не будет играть никакой роли, т.к. номера он же такой же.
        /// При следующем распознавании номера, когда тип номера поменяется, то поменяется и цвет фона.        
        /// </summary>
        protected void ChangeCurrentType()
        {
            // SetAccessNumber leaves AccessNumber null when the server or PlateReader is missing
            // or the lookup throws; there is then nothing to change.
            if (AccessNumber == null)
            {
                return;
            }

            // Nothing to do when the pending type id equals the current one.
            if (AccessNumber.NewTypeID == AccessNumber.TypeID)
            {
                return;
            }

            if (CameraPlate.Server.PlateReader == null)
            {
                return;
            }

            // The type found for the pending id is handed this plate item; a missing type ends the
            // method.
            IPR_AccessTypeVM accType = CameraPlate.Server.PlateReader.GetAccessListType(AccessNumber.NewTypeID);

            if (accType == null)
            {
                return;
            }

            accType.SetAccessListType(this);
        }

        /// <summary>
        /// Runs on a worker thread. The privilege check comes before IsBusy is raised, but the
        /// finally block still lowers IsBusy on that early return. Server errors of type
        /// IPR_Exception are logged at their own level; any other failure is logged as an error.
        /// </summary>
        public void Change()
        {
            ThriftService service;

            try
            {
                if (!CameraPlate.Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_RECOG_CHANGE)
                {
                    Log.Warn("Не хватает прав для редактирования номера");
                    JournalList.Warning("Не хватает прав для редактирования номера", true);
                    return;
                }

                IsBusy = true;

                // A new session is opened for each edit.
                service = CameraPlate.Server.ThriftServiceManager.CreateNewSession();
                service.Execute(
                    delegate
                    {
                        // ToChangeIPR is evaluated inside the delegate, so the request reflects
                        // the pending values at the moment it runs.
                        service.ChangePlateNumber(ToChangeIPR(),
                                                  CameraPlate.CamID);
                    });

                // Runs only after the server accepted the edit; failures are caught below.
                ChangeCurrentType();
            }
            catch (IPR_Exception exp)
            {
                Log.Warn("Ошибка во время редактирования номера. Server: " + exp.Mymessage);
                JournalList.LevelLog(exp.Level, "Ошибка во время редактирования номера. Server: " + exp.Mymessage, true);
            }
            catch (Exception exp)
            {
                Log.Error("Ошибка во время редактирования номера. " + exp.Message);
                JournalList.Error("Ошибка во время редактирования номера. " + exp.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public ICommand AsyncChangePlatePermissionCommand
        {
            get
            {
                if (_asyncChangePlatePermissionCommand == null)
                {
                    _asyncChangePlatePermissionCommand = new DelegateCommand<IPR_PlatePermission>(AsyncChangePlatePermission);
                }
                return _asyncChangePlatePermissionCommand;
            }
        }

        public void AsyncChangePlatePermission(IPR_PlatePermission perm)
        {
            var thread = new Thread(() => ChangePlatePermission(perm));
            thread.Start();
        }

        /// <summary>
        /// Runs on a worker thread. The alert-window check for this plate happens first, even when
        /// the user lacks the privilege. Error handling and the IsBusy sequence match Change.
        /// </summary>
        public void ChangePlatePermission(IPR_PlatePermission perm)
        {
            try
            {
                RemoveThisCheckCloseAlertWindow();

                if (!CameraPlate.Server.UserVM.ServerUser.UserGroupVM.PrivilegeVM.PLATE_PERMISSION_CHANGE)
                {
                    Log.Warn("Не хватает прав для разрешения/запрета проезда");
                    JournalList.Warning("Не хватает прав для разрешения/запрета проезда", true);
                    return;
                }

                IsBusy = true;

                ThriftService service = CameraPlate.Server.ThriftServiceManager.CreateNewSession();
                service.Execute(() =>
                {
                    // Only a grant runs trigger actions. A null LinkedTriggerGateList, or one
                    // whose triggers have been collected, skips this step.
                    if ((perm == IPR_PlatePermission.PLATEPERM_PERMITTED) && (LinkedTriggerGateList != null))
                    {
                        //если разрешение проезда - запустим на всех бд камерах интеллект.
                        foreach (WeakReference trigger in LinkedTriggerGateList)
                        {
                            TriggerGateVM triggerVm = trigger.Target as TriggerGateVM;
                            if ((triggerVm == null) || (triggerVm.ActionsList == null)) continue;

                            //выполняем действия интелекта
                            WeakReference action = triggerVm.ActionsList.FirstOrDefault();
                            ActionGateVM actionVM = (action == null) ? null : action.Target as ActionGateVM;
                            if (actionVM != null)
                                actionVM.ExecuteAction(service);
                        }
                    }

                    // Sent after the trigger actions inside the same delegate, so an exception
                    // from an action ends the delegate before this call.
                    service.ChangePlatePermission(ID, CameraPlate.CamID, perm);
                });
            }
            catch (IPR_Exception exp)
            {
                Log.Warn("Ошибка во время разрешения/запрета проезда. Server: " + exp.Mymessage);
                JournalList.LevelLog(exp.Level, "Ошибка во время разрешения/запрета проезда. Server: " + exp.Mymessage, true);
            }
            catch (Exception exp)
            {
                Log.Error("Ошибка во время разрешения/запрета проезда. " + exp.Message);
                JournalList.Error("Ошибка во время разрешения/запрета проезда. " + exp.Message, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Asks the main view model to check the alert window for this plate; it does nothing when
        /// the server is missing.
        /// </summary>
        protected void RemoveThisCheckCloseAlertWindow()
        {
            if (CameraPlate.Server == null)
            {
                Log.Warn("(CameraPlate.Server == null)");
                return;
            }

            CameraPlate.Server.Main.CheckCloseAlertWindow(this, false);
        }


        public ICommand AddExceptionNumberCommand
        {
            get
            {
                if (_addExceptinNumberCommand == null)
                {
                    // The command parameter is the plate passed to the event, which need not be
                    // this instance.
                    _addExceptinNumberCommand = new DelegateCommand<PlateItemVM>(AddExceptinNumber);
                }
                return _addExceptinNumberCommand;
            }
        }

        /// <summary>
        /// Raised by AddExceptinNumber; the sender is this item and the plate to handle is in the
        /// event arguments.
        /// </summary>
        public event NumberRemovingEventHandler NumberRemoving;

        public void AddExceptinNumber(PlateItemVM number)
        {
            // The handler is copied to a local first so an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate.
            NumberRemovingEventHandler t = NumberRemoving;
            if (t != null)
            {
                var ev = new PlateItemVMEventArgs { Plate = number };
                t(this, ev);
            }
        }

        /// <summary>
        /// Carries the plate chosen by the command parameter to the NumberRemoving handlers.
        /// </summary>
        public class PlateItemVMEventArgs : EventArgs
        {
            public PlateItemVM Plate { get; set; }
        }

        public delegate void NumberRemovingEventHandler(object sender, PlateItemVMEventArgs e);
    }

    /// <summary>
    /// Holds one picture's bytes, plus optional named extra pictures, as received from the server.
    /// Instances order by IncCounter.
    /// </summary>
    public class CamPictureVM : ViewModelBaseNoDisposable, IComparable<CamPictureVM>
    {
        private long _incCounter;
        protected byte[] _imagebyte;
        protected Dictionary<string, byte[]> _extraImagebyte;
        private long _id;

        public CamPictureVM(IPR_GetPlateNumberPictureResult res, long id)
        {
            // ID is assigned before the null check, and res is checked before any of its fields
            // are read.
            ID = id;
            if (res == null)
            {
                throw new ArgumentNullException("res");
            }
            if (res.__isset.picture)
            {
                _imagebyte = res.Picture;
            }

            // When extras are present, the dictionary starts with the main picture under "first",
            // which is null if no main picture was set. The extras follow; Add throws on a
            // duplicate key, including an extra that is also named "first".
            if (res.__isset.extraPictures)
            {
                _extraImagebyte = new Dictionary<string, byte[]> { { "first", _imagebyte } };

                foreach (KeyValuePair<string, byte[]> x in res.ExtraPictures)
                {
                    _extraImagebyte.Add(x.Key, x.Value);
                }
            }
        }

        /// <summary>
        /// Journal pictures carry only a main image, so ExtraImages stays null.
        /// </summary>
        public CamPictureVM(IPR_GetJournalCamPictureResult res, long id)
        {
            ID = id;
            if (res == null)
            {
                throw new ArgumentNullException("res");
            }

            if (res.__isset.picture)
            {
                _imagebyte = res.Picture;
            }
        }

        int IComparable<CamPictureVM>.CompareTo(CamPictureVM other)
        {
            // Ascending by IncCounter: with this at 3 and other at 5 the result is -1, at 5 and 5
            // it is 0, and at 7 and 5 it is 1.
            if (other.IncCounter > IncCounter)
            {
                return -1;
            }

            if (other.IncCounter == IncCounter)
            {
                return 0;
            }

            return 1;
        }

        public long IncCounter
        {
            get
            {
                return _incCounter;
            }
            set
            {
                // No equality check, so every assignment notifies.
                _incCounter = value;
                OnPropertyChanged("IncCounter");
            }
        }

        public byte[] Image
        {
            get
            {
                return _imagebyte;
            }
        }

        public Dictionary<string, byte[]> ExtraImages
        {
            get
            {
                return _extraImagebyte;
            }
        }

        public bool IsExptraPicturesPresent
        {
            // When the result carried extras, the dictionary holds at least the "first" entry, so
            // this is true even if the server sent an empty extras map.
            get { return (_extraImagebyte != null) && (_extraImagebyte.Count > 0); }
        }

        public long ID
        {
            get
            {
                return _id;
            }
            protected set
            {
                _id = value;
                OnPropertyChanged("IDplate");
            }
        }
    }

}
