/*
 * Wraps the executing-device options record in a view model with up to three child view models:
 * relay, GSM and input logging. Load builds each child only when the incoming record marks that
 * field as set. ToIPR assembles a new record from whichever children exist. Pending edits are the
 * OR of the children's IsNotEqual values, and only the input-logging child's IsNotEqualChanged
 * event is subscribed to.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options
{
	public class IPR_ExecutingDeviceOptionsVM : LoadToIPRAbstract<IPR_ExecutingDeviceOptions>
	{

		#region Protected Fields
		protected IPR_InputEDLoggingOptionsVM _inputLogging;

		#endregion Protected Fields

		public IPR_ExecutingDeviceOptionsVM(IPR_ExecutingDeviceOptions ipr)
			: base(ipr)
		{
		}
		//IPR_ReleEDOptions Rele
		public IPR_ReleEDOptionsVM Rele { get; protected set; }
		//IPR_GSMEDOptions Gsm
		public IPR_GSMEDOptionsVM Gsm { get; protected set; }
		//IPR_InputEDLoggingOptions InputLogging
		public IPR_InputEDLoggingOptionsVM InputLogging
		{
			get { return _inputLogging; }
			// Moves the event subscription from the old child to the new one, so a replaced child
			// can no longer trigger refreshes here.
			protected set
			{
				if (_inputLogging == value)
				{ return; }
				if (_inputLogging != null)
				{ _inputLogging.IsNotEqualChanged -= OnIsNotEqualChange; }
				_inputLogging = value;
				if (_inputLogging != null)
				{ _inputLogging.IsNotEqualChanged += OnIsNotEqualChange; }
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}
        public override void Load(IPR_ExecutingDeviceOptions ipr)
        {
			if (ipr.__isset.rele)
			{
				Rele = new IPR_ReleEDOptionsVM(ipr.Rele);
			}
			if (ipr.__isset.gsm)
			{
				Gsm = new IPR_GSMEDOptionsVM(ipr.Gsm);
			}
			if (ipr.__isset.inputLogging)
			{
				// Rele and Gsm are rebuilt on every Load. InputLogging is reused once it exists,
				// so its subscription set up in the setter stays in place.
				if (InputLogging == null)
				{
					InputLogging = new IPR_InputEDLoggingOptionsVM(ipr.InputLogging);
				}
				else
				{
					InputLogging.Load(ipr.InputLogging);
				}
			}
		}

		protected void OnIsNotEqualChange(object sender, EventArgs e)
		{
			IsNotEqualRefresh();
		}
		public override IPR_ExecutingDeviceOptions ToIPR(bool onlyChanges)
		{
			var ipr = new IPR_ExecutingDeviceOptions();

			// A null child leaves that field unset in the result rather than sending an empty
			// sub-record.
			if (this.Rele != null)
			{
				ipr.Rele = Rele.ToIPR(onlyChanges);
			}
			if (this.Gsm != null)
			{
				ipr.Gsm = Gsm.ToIPR(onlyChanges);
			}
			if (this.InputLogging != null)
			{
				ipr.InputLogging = InputLogging.ToIPR(onlyChanges);
			}

			return ipr;
		}

		public override void CancelToCurrent()
		{
			this.Rele?.CancelToCurrent();
			this.Gsm?.CancelToCurrent();
			this.InputLogging?.CancelToCurrent();
			IsNotEqualRefresh();
		}

		public override bool IsNotEqual
		{
			get
			{
				// With no children loaded, every term falls back to false and the result is false.
				var res = (this.Rele?.IsNotEqual ?? false) ||
						(this.Gsm?.IsNotEqual ?? false) ||
						(this.InputLogging?.IsNotEqual ?? false);
				return res;
			}
		}
	}
}
