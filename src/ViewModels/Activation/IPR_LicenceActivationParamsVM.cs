/*
 * Wraps IPR_LicenceActivationParams for binding. Contact fields are read and written straight on
 * the wrapped struct, while the serial list is held as editable text and converted only when ToIPR
 * builds a new struct.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using System;
using System.Linq;

namespace PrideTo.IPRecord.Main.ViewModels.Activation
{
	public class IPR_LicenceActivationParamsVM : LoadToIPRAbstract<IPR_LicenceActivationParams>
	{

		public IPR_LicenceActivationParamsVM(IPR_LicenceActivationParams param) : base(param)
        {
        }


		#region Транслируемые свойства

		public string Fio
		{
			get { return _ipr.Fio; }
			set
			{
				if (_ipr.Fio == value)
					return;

				_ipr.Fio = value;
				OnPropertyChanged("Fio");
				// Each field feeds IsReady, so every setter also announces IsReady.
				OnPropertyChanged("IsReady");
			}
		}

		public string Organization
		{
			get { return _ipr.Organization; }
			set
			{
				if (_ipr.Organization == value)
					return;

				_ipr.Organization = value;
				OnPropertyChanged("Organization");
				OnPropertyChanged("IsReady");
			}
		}

		public string Phone
		{
			get { return _ipr.Phone; }
			set
			{
				if (_ipr.Phone == value)
					return;

				_ipr.Phone = value;
				OnPropertyChanged("Phone");
				OnPropertyChanged("IsReady");
			}
		}

		/// <summary>
		/// The serial text lives only here and reaches the struct through ToIPR.
		/// </summary>
		private string _serialListString = "";
		public string SerialListString
		{
			get { return _serialListString; }
			set
			{
				if (_serialListString == value)
					return;

				_serialListString = value;
				OnPropertyChanged("SerialListString");
				OnPropertyChanged("IsReady");
			}
		}

		public bool IsReady { get { return !string.IsNullOrWhiteSpace(SerialListString) && !string.IsNullOrWhiteSpace(Fio) && !string.IsNullOrWhiteSpace(Organization) && !string.IsNullOrWhiteSpace(Phone); } }

		#endregion


		public override void Load(IPR_LicenceActivationParams param)
		{
			// Only fields flagged in __isset are copied, so unset fields keep their current
			// values.
			if (param.__isset.fio)
				Fio = param.Fio;

			if (param.__isset.organization)
				Organization = param.Organization;

			if (param.__isset.phone)
				Phone = param.Phone;

			if (param.__isset.serialList)
				SerialListString = string.Join("\n", param.SerialList);
		}

		/// <summary>
		/// onlyChanges is not consulted; all four fields are written every time.
		/// </summary>
		public override IPR_LicenceActivationParams ToIPR(bool onlyChanges)
		{
			var res = new IPR_LicenceActivationParams();

			res.Fio = Fio;
			res.Organization = Organization;
			res.Phone = Phone; ;

			string[] ss = SerialListString.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Splitting, trimming and then filtering drops blank entries. "A1, B2,,  " splits to
            // "A1", " B2", "  ", trims to "A1", "B2", "", and yields ["A1","B2"].
            res.SerialList = ss.Select((s) => s.Trim()).Where((s) => !String.IsNullOrEmpty(s)).ToList();

            return res;
		}

		public override void CancelToCurrent()
		{
		}

		public override bool IsNotEqual
		{
			get { return false; }
		}
	}
}
