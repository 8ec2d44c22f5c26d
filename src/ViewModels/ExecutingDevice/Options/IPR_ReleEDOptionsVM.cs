/*
 * Wraps the relay options record and exposes its relay count read-only; it never reports pending
 * edits, and CancelToCurrent has nothing to undo.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options
{
	public class IPR_ReleEDOptionsVM : LoadToIPRAbstract<IPR_ReleEDOptions>
	{
		public IPR_ReleEDOptionsVM(IPR_ReleEDOptions ipr)
			: base(ipr)
		{
		}

		//int ReleCount
		public int ReleCount
		{
			get
			{ return _ipr.ReleCount; }
			protected set
			{
				if (_ipr.ReleCount == value)
				{ return; }
				_ipr.ReleCount = value;
				OnPropertyChanged();
			}
		}
        public override void Load(IPR_ReleEDOptions ipr)
        {
			// The count is taken only when the incoming record flags it as set; otherwise the
			// value already held is kept.
			if (ipr.__isset.releCount)
			{
				ReleCount = ipr.ReleCount;
			}
        }

        public override IPR_ReleEDOptions ToIPR(bool onlyChanges)
        {
			var ipr = new IPR_ReleEDOptions();

			// Since the count cannot be edited here, a changes-only request returns an empty
			// record.
			if (!onlyChanges)
			{
				ipr.ReleCount = this.ReleCount;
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
