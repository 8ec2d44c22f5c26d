/*
 * Presents a device found by a network search so it can be reviewed before adding, and tracks
 * whether it is already connected, whether its RTSP link is usable and whether it is selected for
 * adding. The RtspUrl setter drives most of this state. It validates the link with ParseIsRtspUrl
 * and sets IsForAdd from the result, and through IsRtspUrl it picks the status text and background
 * colour. A link whose host differs from the host of the search Url is shown red and left
 * unselected. IsAlreadyAdded overrides all of this with a green state that cannot be selected or
 * edited. Device details are read straight from the wrapped IPR_FindedDevice, and Login, Password
 * and both links are written back to it.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_FindedDeviceVM : ViewModelBaseNoDisposable
    {
        protected IPR_FindedDevice _finddev = null;
        /// <summary>
        /// Status colours: green for already connected, yellow for a valid link, red for a missing,
        /// invalid or mismatched link.
        /// </summary>
        protected Color _rBushGreen = Colors.PaleGreen;
        protected Color _rBrushYellow = Colors.PaleGoldenrod;
        protected Color _rBushRed = Colors.LightSalmon;

        public IPR_FindedDeviceVM(IPR_FindedDevice finddev)
        {
            if (finddev == null)
                throw new ArgumentNullException("finddev");
            this._finddev = finddev;
            // Order matters here. IsForAdd and the red state are set first, then assigning RtspUrl
            // runs validation and may switch to yellow and select the device.
            IsLoginPassEditable = (Type == IPR_DeviceSearchProtocol.ONVIF);
            IsForAdd = false;
            StateMessage = "Введите RTSP ссылку";
            BrushColor = new SolidColorBrush( _rBushRed);
            RtspUrl = _finddev.RtspUrl;
            RtspUrl_2 = _finddev.RtspUrl_2;
            if (!ParseIsRtspUrl(_finddev.RtspUrl))
                RtspUrl = "rtsp://" + this.Host;
        }

        protected bool _isLoginPassEditable = false;
        public bool IsLoginPassEditable
        {
            get
            {
                return _isLoginPassEditable;
            }
            set
            {
                if (_isLoginPassEditable == value)
                    return;
                _isLoginPassEditable = value;
                OnPropertyChanged("IsLoginPassEditable");
            }
        }
        protected double _brushOpacity = 0.5;
        protected Color _color;
        /// <summary>
        /// The getter builds a new brush on each read, always with 0.5 opacity. The setter keeps
        /// only the colour, so the opacity of an assigned brush is ignored and an unchanged colour
        /// raises no notification.
        /// </summary>
        public SolidColorBrush BrushColor
        {
            get
            {
                SolidColorBrush brush = new SolidColorBrush(_color);
                brush.Opacity = _brushOpacity;
                return brush;
            }
            set
            {
                if (value.Color == _color)
                    return;
                _color = value.Color;
                OnPropertyChanged("BrushColor");
            }
        }
        protected string _stateMessage;
        public string StateMessage
        {
            get
            {
                return _stateMessage;
            }
            set
            {
                if (_stateMessage == value)
                    return;
                _stateMessage = value;
                OnPropertyChanged("StateMessage");
            }
        }

        protected bool _isAlreadyAdded = false;
        public bool IsAlreadyAdded
        {
            get
            {
                return _isAlreadyAdded;
            }
            set
            {
                if (_isAlreadyAdded == value)
                    return;
                _isAlreadyAdded = value;
                // Runs after the flag is stored, so the IsForAdd setter already sees the device as
                // added and forces false.
                IsForAdd = false;
                if (_isAlreadyAdded)
                {
                    StateMessage = "Уже подключено";
                    BrushColor = new SolidColorBrush( _rBushGreen);
                    IsLoginPassEditable = false;
                }
                else
                {
                    // Self-assignment reruns the IsRtspUrl setter, whose status text and colour
                    // were skipped while the device was marked added. The status is rebuilt from
                    // link validity alone.
                    IsRtspUrl = IsRtspUrl;
                    IsLoginPassEditable = (Type == IPR_DeviceSearchProtocol.ONVIF);
                }
                OnPropertyChanged("IsAlreadyAdded");
            }
        }

        protected bool _isForAdd = false;
        public bool IsForAdd
        {
            get
            {
                return _isForAdd;
            }
            set
            {
                // An added device can never be selected. The notification is still raised, so a
                // bound control that tried to turn selection on is reset.
                if (IsAlreadyAdded)
                {
                    _isForAdd = false;
                    OnPropertyChanged("IsForAdd");
                    return;
                }
                if (_isForAdd == value)
                    return;
                _isForAdd = value;
                OnPropertyChanged("IsForAdd");
            }
        }

        protected bool _isRtspUrl = false;
        public bool IsRtspUrl
        {
            get
            {
                return _isRtspUrl;
            }
            protected set
            {
                // There is no equality guard, so each assignment refreshes the status text and
                // colour. An added device keeps its green state.
                _isRtspUrl = value;
                if (!IsAlreadyAdded)
                {
                    if (_isRtspUrl)
                    {
                        StateMessage = "Готово к подключению";
                        BrushColor = new SolidColorBrush(_rBrushYellow);
                    }
                    else
                    {
                        StateMessage = "Введите RTSP ссылку";
                        BrushColor = new SolidColorBrush(_rBushRed);
                    }
                }
                OnPropertyChanged("IsRtspUrl");
            }
        }

        protected bool _isRtspUrl_2 = false;
        public bool IsRtspUrl_2
        {
            get
            {
                return _isRtspUrl_2;
            }
            protected set
            {
                // The second link only records its own validity and does not affect the status or
                // selection.
                _isRtspUrl_2 = value;
                OnPropertyChanged("IsRtspUrl_2");
            }
        }

        public IPR_FindedDevice IPR_FindedDevice
        {
            get
            {
                return _finddev;
            }
        }

        public IPR_DeviceSearchProtocol Type { get { return _finddev.Type; } }

        public string Url
        {
            get { return _finddev.Url; }
            protected set
            {
                if (_finddev.Url == value)
                    return;
                _finddev.Url = value;
                OnPropertyChanged("Url");
                OnPropertyChanged("Host");
            }
        }

        public string Host
        {
            get
            {
                // A null, malformed or relative Url makes Uri or its Host throw; the exception is
                // logged and an empty host is returned.
                try { return new Uri(_finddev.Url, UriKind.RelativeOrAbsolute).Host; }
                catch (Exception ex)
                {
                    Log.Warn(ex.Message);
                }
                return "";
            }
        }
        public int Port
        {
            get
            {
                // Falls back to 80 when the Url cannot be parsed or is relative, and also when Uri
                // reports -1 for a scheme with no known default port. For example, an http Url
                // ending in :8080 yields 8080.
                int port = 80;
                try
                {
                    Uri uri = new Uri(_finddev.Url, UriKind.RelativeOrAbsolute);
                    if (uri.Port != -1)
                        port = uri.Port;
                }
                catch (Exception ex)
                {
                    Log.Warn(ex.Message);
                }
                return port;
            }
        }

        public string ViewName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Joins manufacturer and model with a space only when the manufacturer part is
                // non-blank. For example, an unset manufacturer with model "X" gives "X", and both
                // unset give an empty string.
                if (_finddev.__isset.manufacturer)
                    sb.Append(Manufacturer);
                if (_finddev.__isset.model)
                {
                    if (!string.IsNullOrWhiteSpace(sb.ToString()))
                        sb.Append(" ");
                    sb.Append(Model);
                }
                return sb.ToString();
            }
        }
        public string Manufacturer
        {
            get
            {
                return _finddev.Manufacturer;
            }
        }
        public string Model
        {
            get
            {
                return _finddev.Model;
            }
        }
        public string Firmware
        {
            get
            {
                return _finddev.Firmware;
            }
        }
        public string Hardware_id
        {
            get
            {
                return _finddev.Hardware_id;
            }
        }
        public string Serial_number
        {
            get
            {
                return _finddev.Serial_number;
            }
        }
        protected bool ParseIsRtspUrl(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return false;
            try
            {
                Uri uri = new Uri(str, UriKind.RelativeOrAbsolute);
                if (uri.IsAbsoluteUri)
                {
                    if (uri.Scheme != "rtsp")
                        return false;
                    if ((string.IsNullOrWhiteSpace(uri.AbsolutePath))||(uri.AbsolutePath=="/"))
                        return false;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.Warn(ex.Message);
                return false;
            }
            return true;
        }
        public string RtspUrl
        {
            get
            {
                return _finddev.RtspUrl;
            }
            set
            {
                // There is no equality guard: each assignment revalidates the link. IsForAdd
                // follows validity here before the host check can clear it again.
                _finddev.RtspUrl = value;
                IsRtspUrl = ParseIsRtspUrl(_finddev.RtspUrl);
                IsForAdd = IsRtspUrl;
                if ((!IsAlreadyAdded) && (IsRtspUrl))
                {
                    // This cannot throw, because ParseIsRtspUrl has just parsed the same string
                    // successfully.
                    Uri urturl = new Uri(_finddev.RtspUrl, UriKind.RelativeOrAbsolute);
                    Uri uriurl;
                    // Hosts are compared only when the search Url parses as absolute; otherwise a
                    // valid link is accepted without this check.
                    if (Uri.TryCreate(_finddev.Url, UriKind.RelativeOrAbsolute, out uriurl) && uriurl.IsAbsoluteUri && urturl.IsAbsoluteUri)
                    {
                        if (uriurl.Host != urturl.Host)
                        {
                            StateMessage = "Разные IP адреса";
                            IsForAdd = false;
                            BrushColor = new SolidColorBrush(_rBushRed);
                        }
                    }
                }
                OnPropertyChanged("RtspUrl");
            }
        }

        public string RtspUrl_2
        {
            get
            {
                return _finddev.RtspUrl_2;
            }
            set
            {
                // The link is stored even when invalid; only IsRtspUrl_2 reflects the check.
                _finddev.RtspUrl_2 = value;
                IsRtspUrl_2 = ParseIsRtspUrl(_finddev.RtspUrl_2);
                OnPropertyChanged("RtspUrl_2");
            }
        }

        public string Login
        {
            get
            {
                return _finddev.Login;
            }
            set
            {
                if (_finddev.Login == value)
                    return;
                // Written straight into the wrapped device, so the value is carried by
                // IPR_FindedDevice.
                _finddev.Login = value;
                OnPropertyChanged("Login");
            }
        }

        public string Password
        {
            get
            {
                return _finddev.Password;
            }
            set
            {
                if (_finddev.Password == value)
                    return;
                _finddev.Password = value;
                OnPropertyChanged("Password");
            }
        }
    }
}
