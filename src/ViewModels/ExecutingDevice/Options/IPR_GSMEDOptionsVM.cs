/*
 * Wraps the GSM options record and exposes its IMEI read-only; no edit is ever pending, so
 * IsNotEqual is always false and CancelToCurrent does nothing.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options
{
	public class IPR_GSMEDOptionsVM : LoadToIPRAbstract<IPR_GSMEDOptions>
	{
		public IPR_GSMEDOptionsVM(IPR_GSMEDOptions ipr)
			: base(ipr)
		{
		}

		//string Imei
		public string Imei
		{
			get
			{ return _ipr.Imei; }
			protected set
			{
				if (_ipr.Imei == value)
				{ return; }
				_ipr.Imei = value;
				OnPropertyChanged();
			}
		}
        public override void Load(IPR_GSMEDOptions ipr)
        {
			// The IMEI is copied only when the incoming record flags it as set, so an unset field
			// keeps the value already held.
			if (ipr.__isset.imei)
			{
				Imei = ipr.Imei;
			}
        }

        public override IPR_GSMEDOptions ToIPR(bool onlyChanges)
        {
			var ipr = new IPR_GSMEDOptions();

			// Because nothing here is editable, a changes-only request returns an empty record.
			if (!onlyChanges)
			{
				ipr.Imei = this.Imei;
			}

			return ipr;
        }

        public override void CancelToCurrent() { }

        public override bool IsNotEqual
        {
			get { return false; }
        }
    }
}
