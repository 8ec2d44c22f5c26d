/*
 * Edits the network parameters of a device. The IP address and port keep a loaded value in the
 * wrapped record and a pending New value, with a cached edited flag per pair. Login and password
 * have only a New value with no loaded counterpart, so any non-empty one counts as a pending edit
 * and is always sent by ToIPR. CancelToCurrent restores the address and port and clears the login
 * and password.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Params
{
	public class IPR_NetworkDeviceParamVM : LoadToIPRAbstract<IPR_NetworkDeviceParam>
	{

		#region Protected Fields

		protected bool _isIPAddressEdited = false;
		protected string _newIPAddress;

		protected bool _isPortEdited = false;
		protected int _newPort;

		protected string _newLogin;
		protected string _newPassword;

		#endregion //Protected Fields

		public IPR_NetworkDeviceParamVM(IPR_NetworkDeviceParam param)
			: base(param)
		{
		}

		//string IpAddress
		public string IPAddress
		{
			get
			{ return _ipr.IpAddress; }
			protected set
			{
				if (_ipr.IpAddress == value)
				{ return; }
				_ipr.IpAddress = value;
				// Recomputed whenever either side of the pair changes, so it stays true only while
				// the loaded and New addresses differ.
				_isIPAddressEdited = this.IPAddress != this.NewIPAddress;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//string NewIpAddress
		public string NewIPAddress
		{
			get
			{ return _newIPAddress; }
			set
			{
				if (_newIPAddress == value)
				{ return; }
				_newIPAddress = value;
				_isIPAddressEdited = this.IPAddress != this.NewIPAddress;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//int port
		public int Port
		{
			get
			{ return _ipr.Port; }
			protected set
			{
				if (_ipr.Port == value)
				{ return; }
				_ipr.Port = value;
				_isPortEdited = !(this.Port == this.NewPort);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//int NewPort
		public int NewPort
		{
			get
			{ return _newPort; }
			set
			{
				if (_newPort == value)
				{ return; }
				_newPort = value;
				_isPortEdited = !(this.Port == this.NewPort);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//string NewLogin
		public string NewLogin
		{
			get
			{ return _newLogin; }
			set
			{
				if (_newLogin == value)
				{ return; }
				_newLogin = value;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//string NewPassword
		public string NewPassword
		{
			get
			{ return _newPassword; }
			set
			{
				if (_newPassword == value)
				{ return; }
				_newPassword = value;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		public override bool IsNotEqual
		{
			get
			{
				// Login and password count as edited merely by being non-empty, since there is no
				// loaded value to compare them with.
				return _isIPAddressEdited ||
						_isPortEdited ||
						!string.IsNullOrEmpty(NewLogin) ||
						!string.IsNullOrEmpty(NewPassword);
			}
		}

		/// <summary>
		/// パラメータからLoadメソッド。
		/// ただし、パスワードはロードしない。
		/// </summary>
		/// <param name="param">パラメータからLoadメソッド</param>
		public override void Load(IPR_NetworkDeviceParam param)
		{
			if (param.__isset.ipAddress)
			{
				IPAddress = NewIPAddress = param.IpAddress;
			}
			if (param.__isset.port)
			{
				Port = NewPort = param.Port;
			}
			if (param.__isset.password)
			{
				NewPassword = null;
			}
			if (param.__isset.login)
			{
				// A set login flag clears any typed login; the incoming login value itself is
				// never copied.
				NewLogin = null;
			}
		}

		/// <summary>
		/// パラメータに変換。
		/// </summary>
		public override IPR_NetworkDeviceParam ToIPR(bool onlyChanges)
		{
			var ipr = new IPR_NetworkDeviceParam();

			// Address and port follow the usual rule: always sent in full mode, and in
			// changes-only mode only when the two sides differ.
			if (!onlyChanges || this.IPAddress != this.NewIPAddress)
			{
				ipr.IpAddress = this.NewIPAddress;
			}
			if (!onlyChanges || this.Port != this.NewPort)
			{
				ipr.Port = this.NewPort;
			}
			// Login and password are included in both modes whenever non-empty, and left unset
			// when null or empty.
			if (!string.IsNullOrEmpty(NewLogin))
			{
				ipr.Login = NewLogin;
			}
			if (!string.IsNullOrEmpty(NewPassword))
			{
				ipr.Password = NewPassword;
			}

			return ipr;
		}

		#region CancelToCurrentCommand

		//Отменить изменения
		private DelegateCommand _cancelToCurrentCommand;

		//Отменить изменения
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

		public override void CancelToCurrent()
		{
			NewIPAddress = IPAddress;
			NewPort = Port;
			// Setting these to null makes both IsNullOrEmpty checks in IsNotEqual and ToIPR treat
			// them as absent.
			NewLogin = null;
			NewPassword = null;
			IsNotEqualRefresh();
		}

		#endregion
	}
}
