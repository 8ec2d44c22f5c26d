/*
 * Binds one GridTemplateItem model. Most properties read and write the model directly and raise a
 * change only when the value differs. Size values 0 and 1 set the CanUpSize and CanDownSize flags.
 * FullSize toggles a size-2 state and remembers the previous size in _beforeFullSize, which
 * ExitFullSize restores. Device holds the attached device weakly, copies its IDs and display names
 * into the model, and keeps those names current through event subscriptions that move with the
 * device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using System.Windows.Threading;
using System.Windows.Input;


namespace PrideTo.IPRecord.Main.ViewModels
{
	public class GridTemplateItemVM : GridTemplateItemBaseVM
	{
		private double _testX, _testY; // + for overflow tests
		public Dictionary<int, Rect> PhysicalSizes = new Dictionary<int, Rect>();
		private bool _fullSize;
		private int _beforeFullSize;
		private bool _canUpSize;
		private bool _canDownSize;
		protected GridTemplateItem _gridTemplateItem;

		private WeakReference _device;
		private DelegateCommand _zoomUpCommand;
		private DelegateCommand _zoomResetCommand;

		public GridTemplateItemVM(GridTemplateItem gridTemplateItem, GridTemplateBaseVM owner)
			: base(owner)
		{
			if (gridTemplateItem == null)
				throw new ArgumentNullException("gridTemplateItem");
			_gridTemplateItem = gridTemplateItem;
			// Loading with Size 2 starts in full size and leaves _beforeFullSize at 0, so leaving
			// full size restores size 0. A size outside 0 to 2 leaves both flags false.
			if (Size == 0)
			{
				CanUpSize = true;
				CanDownSize = false;
			}
			else if (Size == 1)
			{
				CanUpSize = false;
				CanDownSize = true;
			}
			else if (Size == 2)
			{
				_fullSize = true;
				OnPropertyChanged("IsFullSize");
			}
			// Starting with an empty reference instead of null lets the Device setter read
			// _device.Target on first use.
			_device = new WeakReference(null);
		}

		public GridTemplateItem GridTemplateItem
		{
			get { return _gridTemplateItem; }
		}

		public bool IsFullSize
		{
			get { return _fullSize; }
		}

		public bool CanUpSize
		{
			// The stored flag is masked while in full size; the same holds for CanDownSize.
			get { return _canUpSize && !IsFullSize; }
			set
			{
				if (value == _canUpSize)
					return;
				_canUpSize = value;
				OnPropertyChanged("CanUpSize");
			}
		}

		public bool CanDownSize
		{
			get { return _canDownSize && !IsFullSize; }
			set
			{
				if (value == _canDownSize)
					return;
				_canDownSize = value;
				OnPropertyChanged("CanDownSize");
			}
		}

		private void OnServerDisplayNameChange(object sender, StringEventArgs e)
		{
			ServerDisplayName = e.Str;
		}

		private void OnDeviceDisplayNameChange(object sender, StringEventArgs e)
		{
			DeviceDisplayName = e.Str;
		}


		public WeakReference Device
		{
			get { return _device; }
			set
			{
				// A device whose server has surveillance disabled is swapped for an empty
				// reference, so it is treated as no device.
				if (value != null)
					if (value.Target is DeviceVM && !((DeviceVM)value.Target).Server.IsSurveilanceEnable)
						value = new WeakReference(null);

				// The old device's handlers are removed before replacing it, so its name changes
				// stop reaching this item.
				if (_device.Target != null)
				{
					var deviceOld = _device.Target as DeviceBaseVM;
					deviceOld.DisplayNameChanged -= OnDeviceDisplayNameChange;
					deviceOld.Server.DisplayNameChanged -= OnServerDisplayNameChange;
				}

				_device = value;
				// IDs and names are written into the model only when a device is attached;
				// clearing the device leaves the previous values stored.
				if (_device.Target != null)
				{
					var device = (DeviceBaseVM)_device.Target;
					Device_ID = device.ID;
					Server_ID = device.Server.ID;
					DeviceDisplayName = device.DisplayName;
					ServerDisplayName = device.Server.DisplayName;
					device.DisplayNameChanged += OnDeviceDisplayNameChange;
					device.Server.DisplayNameChanged += OnServerDisplayNameChange;
				}

				OnPropertyChanged("Device");
			}
		}

		public Guid Server_ID
		{
			get { return _gridTemplateItem.Server_ID; }
			set
			{
				if (value == _gridTemplateItem.Server_ID)
					return;
				_gridTemplateItem.Server_ID = value;
				OnPropertyChanged("Server_ID");
			}
		}

		public string Device_ID
		{
			get { return _gridTemplateItem.Device_ID; }
			set
			{
				if (value == _gridTemplateItem.Device_ID)
					return;
				_gridTemplateItem.Device_ID = value;
				OnPropertyChanged("Device_ID");
			}
		}

		public int Size
		{
			get { return _gridTemplateItem.Size; }
			set
			{
				if (value == _gridTemplateItem.Size)
					return;
				_gridTemplateItem.Size = value;
				// Size 2 leaves the stored flags as they are, because the getters already hide
				// them during full size.
				if (value == 0)
				{
					CanUpSize = true;
					CanDownSize = false;
				}
				else if (value == 1)
				{
					CanUpSize = false;
					CanDownSize = true;
				}
				OnPropertyChanged("Size");
			}
		}


		public double ZoomLevel
		{
			get { return _gridTemplateItem.ZoomLevel; }
			set
			{
				if (value == _gridTemplateItem.ZoomLevel)
					return;
				_gridTemplateItem.ZoomLevel = value;
				OnPropertyChanged("ZoomLevel");
			}
		}

		public double ZoomOffset01X
		{
			get { return _gridTemplateItem.ZoomOffset01X; }
			set
			{
				if (value == _gridTemplateItem.ZoomOffset01X)
					return;
				_gridTemplateItem.ZoomOffset01X = value;
				OnPropertyChanged("ZoomOffset01X");
			}
		}

		public double ZoomOffset01Y
		{
			get { return _gridTemplateItem.ZoomOffset01Y; }
			set
			{
				if (value == _gridTemplateItem.ZoomOffset01Y)
					return;
				_gridTemplateItem.ZoomOffset01Y = value;
				OnPropertyChanged("ZoomOffset01Y");
			}
		}
		public bool KeepAspectRatio
		{
			get { return _gridTemplateItem.KeepAspectRatio; }
			set
			{
				if (value == _gridTemplateItem.KeepAspectRatio)
					return;
				_gridTemplateItem.KeepAspectRatio = value;
				OnPropertyChanged("KeepAspectRatio");
			}
		}

		public string ServerDisplayName
		{
			get
			{
				// When no name is stored, the server ID's string is shown instead;
				// DeviceDisplayName falls back to Device_ID the same way.
				if (_gridTemplateItem.ServerDisplayName == null)
					return Server_ID.ToString();
				return _gridTemplateItem.ServerDisplayName;
			}
			set
			{
				if (value == _gridTemplateItem.ServerDisplayName)
					return;
				_gridTemplateItem.ServerDisplayName = value;
				OnPropertyChanged("ServerDisplayName");
			}
		}

		public string DeviceDisplayName
		{
			get
			{
				if (_gridTemplateItem.DeviceDisplayName == null)
					return Device_ID;
				return _gridTemplateItem.DeviceDisplayName;
			}
			set
			{
				if (value == _gridTemplateItem.DeviceDisplayName)
					return;
				_gridTemplateItem.DeviceDisplayName = value;
				OnPropertyChanged("DeviceDisplayName");
			}
		}
		public double TestX // + for overflow tests
		{
			get { return _testX; }
			set
			{
				if (value == _testX)
					return;
				_testX = value;
				OnPropertyChanged("TestX");
			}
		}
		public double TestY // + for overflow tests
		{
			get { return _testY; }
			set
			{
				if (value == _testY)
					return;
				_testY = value;
				OnPropertyChanged("TestY");
			}
		}
        public void FullSize()
        {
			// The flag is toggled first. Example: with Size 1 the first call sets full size,
			// stores 1 and sets Size 2. A second call clears the flag and restores Size 1.
			_fullSize = !_fullSize;

			if (_fullSize)
			{				
			    // This is reached when Size is already 2 but the item was not flagged as full
			    // size; it drops to Size 0 and stays out of full size.
			    if (Size == 2)
			    {
					_beforeFullSize = Size;
					_fullSize = false;
				    Size = 0;
					// The Can* getters and IsFullSize depend on _fullSize, which has no notifying
					// setter, so their changes are raised here by hand.
					OnPropertyChanged("CanUpSize");
					OnPropertyChanged("CanDownSize");					
					OnPropertyChanged("IsFullSize");
				    return;
			    }
			    else
			    {
					_beforeFullSize = Size;
				    Size = 2;
			    }
			}
			else
			{
				Size = _beforeFullSize;
			}
			OnPropertyChanged("CanUpSize");
			OnPropertyChanged("CanDownSize");
			OnPropertyChanged("IsFullSize");
        }

        /// <summary>
        /// Unlike FullSize, this only ever leaves full size and does nothing when the item is not
        /// in full size.
        /// </summary>
        public void ExitFullSize()
        {
            if (IsFullSize)
            {
                _fullSize = false;
                Size = _beforeFullSize;
                OnPropertyChanged("CanUpSize");
                OnPropertyChanged("CanDownSize");
                OnPropertyChanged("IsFullSize");
            }
        }

		public ICommand ZoomUpCommand
		{
			get
			{
				if (_zoomUpCommand == null)
					_zoomUpCommand = new DelegateCommand(ZoomUp);
				return _zoomUpCommand;
			}
		}

		private void ZoomUp()
		{
			// Each invocation adds 1 with no upper bound; ZoomReset returns the level to 1.
			ZoomLevel += 1;
		}

		public ICommand ZoomResetCommand
		{
			get
			{
				if (_zoomResetCommand == null)
					_zoomResetCommand = new DelegateCommand(ZoomReset);
				return _zoomResetCommand;
			}
		}

		private void ZoomReset()
		{
			ZoomLevel = 1;
		}

	}
}
