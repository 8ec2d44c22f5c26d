/*
 * Edits the COM-port parameters of a device. Each setting is held twice: the loaded value, stored
 * in the wrapped record, and a pending New value. Every setter of either side recomputes a cached
 * edited flag for that pair, and IsNotEqual is the OR of the five flags. Load sets both sides
 * together, ToIPR sends the New values, and CancelToCurrent copies the loaded values back over the
 * New ones.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using PrideTo.IPRecord.Main.Commands;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Params
{
	public class IPR_ComPortDeviceParamVM : LoadToIPRAbstract<IPR_ComPortDeviceParam>
	{

		#region Protected Fields

		/// <summary>
		/// Each flag is true exactly when the loaded value and its New counterpart differ; it is
		/// reassigned in both setters of the pair and read by IsNotEqual.
		/// </summary>
		protected bool _isSystemLocationEdited = false;
		protected string _newSystemLocation;

		protected bool _isBaudRateEdited = false;
		protected IPR_ComPortBaudRate _newBaudRate;

		protected bool _isDataBitsEdited = false;
		protected IPR_ComPortDataBits _newDataBits;

		protected bool _isParityEdited = false;
		protected IPR_ComPortParity _newParity;

		protected bool _isStopBitsEdited = false;
		protected IPR_ComPortStopBits _newStopBits;

		#endregion //Protected Fields

		public IPR_ComPortDeviceParamVM(IPR_ComPortDeviceParam param)
			: base(param)
		{
		}

		//string SystemLocation
		public string SystemLocation
		{
			get
			{ return _ipr.SystemLocation; }
			protected set
			{
				if (_ipr.SystemLocation == value)
				{ return; }
				_ipr.SystemLocation = value;
				// Only SystemLocation also raises a change for its per-field flag
				// IsNotEqualSystemLocation; the other pairs expose no such property.
				_isSystemLocationEdited = this.SystemLocation != this.NewSystemLocation;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsNotEqualSystemLocation));
				IsNotEqualRefresh();
			}
		}

		//string NewSystemLocation
		public string NewSystemLocation
		{
			get
			{ return _newSystemLocation; }
			set
			{
				if (_newSystemLocation == value)
				{ return; }
				_newSystemLocation = value;
				_isSystemLocationEdited = this.SystemLocation != this.NewSystemLocation;
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsNotEqualSystemLocation));
				IsNotEqualRefresh();
			}
		}

		//bool IsNotEqual SystemLocation
		public bool IsNotEqualSystemLocation
		{
			get { return _isSystemLocationEdited; }
		}

		//IPR_ComPortBaudRate BaudRate
		public IPR_ComPortBaudRate BaudRate
		{
			get
			{ return _ipr.BaudRate; }
			protected set
			{
				if (_ipr.BaudRate == value)
				{ return; }
				_ipr.BaudRate = value;
				// Recomputed on both sides, so for example loaded 9600 with New 19200 gives true,
				// and setting New back to 9600 gives false again.
				_isBaudRateEdited = !(this.BaudRate == this.NewBaudRate);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortBaudRate NewBaudRate
		public IPR_ComPortBaudRate NewBaudRate
		{
			get
			{ return _newBaudRate; }
			set
			{
				if (_newBaudRate == value)
				{ return; }
				_newBaudRate = value;
				_isBaudRateEdited = !(this.BaudRate == this.NewBaudRate);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortDataBits DataBits
		public IPR_ComPortDataBits DataBits
		{
			get
			{ return _ipr.DataBits; }
			protected set
			{
				if (_ipr.DataBits == value)
				{ return; }
				_ipr.DataBits = value;
				_isDataBitsEdited = !(this.DataBits == this.NewDataBits);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortDataBits NewDataBits
		public IPR_ComPortDataBits NewDataBits
		{
			get
			{ return _newDataBits; }
			set
			{
				if (_newDataBits == value)
				{ return; }
				_newDataBits = value;
				_isDataBitsEdited = !(this.DataBits == this.NewDataBits);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortParity Parity
		public IPR_ComPortParity Parity
		{
			get
			{ return _ipr.Parity; }
			protected set
			{
				if (_ipr.Parity == value)
				{ return; }
				_ipr.Parity = value;
				_isParityEdited = !(this.Parity == this.NewParity);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortParity NewParity
		public IPR_ComPortParity NewParity
		{
			get
			{ return _newParity; }
			set
			{
				if (_newParity == value)
				{ return; }
				_newParity = value;
				_isParityEdited = !(this.Parity == this.NewParity);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortStopBits StopBits
		public IPR_ComPortStopBits StopBits
		{
			get
			{ return _ipr.StopBits; }
			protected set
			{
				if (_ipr.StopBits == value)
				{ return; }
				_ipr.StopBits = value;
				_isStopBitsEdited = !(this.StopBits == this.NewStopBits);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//IPR_ComPortStopBits NewStopBits
		public IPR_ComPortStopBits NewStopBits
		{
			get
			{ return _newStopBits; }
			set
			{
				if (_newStopBits == value)
				{ return; }
				_newStopBits = value;
				_isStopBitsEdited = !(this.StopBits == this.NewStopBits);
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		/// <summary>
		/// Reads the cached flags rather than comparing values; it stays correct only while every
		/// change goes through the property setters.
		/// </summary>
		public override bool IsNotEqual
		{
			get
			{
				return _isSystemLocationEdited ||
					   _isBaudRateEdited ||
					   _isStopBitsEdited ||
					   _isParityEdited ||
					   _isDataBitsEdited;
			}
		}

		public override void Load(IPR_ComPortDeviceParam param)
		{
			if (param.__isset.systemLocation) {
				// The right-hand assignment runs first: New gets the value, then the loaded side
				// does. Whichever setter runs last sees both sides equal, so the flag ends false,
				// for example COM1 to COM3 leaves both at COM3.
				SystemLocation = NewSystemLocation = param.SystemLocation;
			}
			if (param.__isset.baudRate) {
				BaudRate = NewBaudRate = param.BaudRate;
			}
			if (param.__isset.dataBits) { 
				DataBits = NewDataBits = param.DataBits;
			}
			if (param.__isset.parity) {
				Parity = NewParity = param.Parity;
			}
			if (param.__isset.stopBits) { 
				StopBits = NewStopBits = param.StopBits;
			}
		}

		public override IPR_ComPortDeviceParam ToIPR(bool onlyChanges)
		{
			var ipr = new IPR_ComPortDeviceParam();

			// Full mode always writes all five New values. Changes-only mode compares the two
			// sides directly and writes just the differing ones.
			if (!onlyChanges || this.SystemLocation != this.NewSystemLocation)
			{
				ipr.SystemLocation = this.NewSystemLocation;
			}

			if (!onlyChanges || this.BaudRate != this.NewBaudRate)
			{
				ipr.BaudRate = this.NewBaudRate;
			}

			if (!onlyChanges || this.DataBits != this.NewDataBits)
			{
				ipr.DataBits = this.NewDataBits;
			}

			if (!onlyChanges || this.Parity != this.NewParity)
			{
				ipr.Parity = this.NewParity;
			}

			if (!onlyChanges || this.StopBits != this.NewStopBits)
			{
				ipr.StopBits = this.NewStopBits;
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
				// Created on first access and then reused, so bindings always receive the same
				// command instance.
				if (_cancelToCurrentCommand == null)
				{
					_cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
				}
				return _cancelToCurrentCommand;
			}
		}

		public override void CancelToCurrent()
		{
			// Copying each loaded value into its New property goes through the New setters, which
			// clear the matching edited flag.
			NewSystemLocation = SystemLocation;
			NewBaudRate = BaudRate;
			NewDataBits = DataBits;
			NewParity = Parity;
			NewStopBits = StopBits;
			IsNotEqualRefresh();
		}

		#endregion
	}
}
