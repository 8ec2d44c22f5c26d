/*
 * Wraps the input-logging options record. IPR_InputEDVM gives each input editable logging flags
 * and a name. The parent keeps the loaded Inputs list as a baseline and a parallel NewInputs list
 * of view models built over CloneObj results. Pending edits are found by comparing the two lists
 * position by position, and ToIPR sends the NewInputs values.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Options
{
	public class IPR_InputEDVM : LoadToIPRAbstract<IPR_InputED>
	{
		public IPR_InputEDVM(IPR_InputED ipr)
			: base(ipr)
		{
		}

		//int Number
		public int Number
		{
			get
			{ return _ipr.Number; }
			protected set
			{
				if (_ipr.Number == value)
				{ return; }
				_ipr.Number = value;
				OnPropertyChanged();
			}
		}

		//bool IsOnLogging
		public bool IsOnLogging
		{
			get
			{ return _ipr.IsOnLogging; }
			// Unlike Number, this setter has no equality guard, so it raises PropertyChanged and
			// calls IsNotEqualRefresh even when the value is unchanged.
			set
			{
				_ipr.IsOnLogging = value;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//bool IsOffLogging
		public bool IsOffLogging
		{
			get
			{ return _ipr.IsOffLogging; }
			set
			{
				_ipr.IsOffLogging = value;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		//string Name
		public string Name
		{
			get
			{ return _ipr.Name; }
			set
			{
				_ipr.Name = value;
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}
        public override void Load(IPR_InputED ipr)
        {
			Number = _ipr.Number;
			IsOnLogging = _ipr.IsOnLogging;
			IsOffLogging = _ipr.IsOffLogging;
			Name = _ipr.Name;
		}

        public override IPR_InputED ToIPR(bool onlyChanges)
        {
			// All four fields are copied whatever onlyChanges says, because the parent compares
			// and sends whole input records.
			var ipr = new IPR_InputED
			{
				Number = this.Number,
				IsOnLogging = this.IsOnLogging,
				IsOffLogging = this.IsOffLogging,
				Name = this.Name
			};

			return ipr;
        }

        public override void CancelToCurrent() { }

        public override bool IsNotEqual
        {
			get { return false; }
        }
    }

	public class IPR_InputEDLoggingOptionsVM : LoadToIPRAbstract<IPR_InputEDLoggingOptions>
	{

		#region Protected Fields

		/// <summary>
		/// Kept up to date by the Inputs and NewInputs setters, but IsNotEqual recomputes the
		/// comparison directly instead of reading this flag.
		/// </summary>
		protected bool _isInputsEdited = false;

		protected List<IPR_InputEDVM> _newInputs = new List<IPR_InputEDVM>();
		#endregion Protected Fields

		public IPR_InputEDLoggingOptionsVM(IPR_InputEDLoggingOptions ipr)
			: base(ipr)
		{
		}

		//int InputCount
		public int InputCount
		{
			get
			{ return _ipr.InputCount; }
			protected set
			{
				if (_ipr.InputCount == value)
				{ return; }
				_ipr.InputCount = value;
				OnPropertyChanged();
			}
		}
		//List<IPR_InputED> Inputs 読み取り専用

		public List<IPR_InputED> Inputs
		{
			get { return _ipr.Inputs; }
			protected set
			{
				_ipr.Inputs = value;
				// In Load, Inputs is assigned before NewInputs is rebuilt, so this comparison runs
				// against the previous NewInputs; the NewInputs setter then recomputes it.
				_isInputsEdited = IsEditedInputs();
				OnPropertyChanged();
				OnPropertyChanged(nameof(IsNotEqual));
			}
		}

		public List<IPR_InputEDVM> NewInputs
		{
			get { return _newInputs; }
			// Moves the per-item IsNotEqualChanged subscriptions from the old list to the new one,
			// so an edit to any current item triggers a refresh here.
			protected set
			{
				if (_newInputs == value)
				{ return; }
				if (_newInputs != null)
				{
					foreach (var item in _newInputs)
					{
						item.IsNotEqualChanged -= OnIsNotEqualChange;
					}
				}
				_newInputs = value;
				if (_newInputs != null)
				{
					foreach (var item in _newInputs)
					{
						item.IsNotEqualChanged += OnIsNotEqualChange;
					}
				}
				_isInputsEdited = IsEditedInputs();
				OnPropertyChanged();
				IsNotEqualRefresh();
			}
		}

		public bool IsInputsEquals(IPR_InputED b1, IPR_InputED b2)
		{
			if (b2 == null && b1 == null)
			{ return true; }
			else if (b1 == null || b2 == null)
			{ return false; }
			else if (b1.Number == b2.Number &
					 b1.IsOnLogging == b2.IsOnLogging &
					 b1.IsOffLogging == b2.IsOffLogging &
					 b1.Name == b2.Name)
			{
				return true;
			}

			return false;
		}

		protected bool IsEditedInputs()
		{
			// A null baseline counts as unedited. A count mismatch counts as edited, for example 3
			// loaded inputs and 2 new ones. Otherwise items are compared pairwise by index, so
			// reordering counts as an edit.
			if (this.Inputs == null)
				return false;
			if (this.Inputs.Count != this.NewInputs.Count)
				return true;
			for (int i = 0; i < this.Inputs.Count; i++)
			{
				if (!IsInputsEquals(this.Inputs[i], this.NewInputs[i].ToIPR(false)))
					return true;
			}

			return false;
		}

		protected void OnIsNotEqualChange(object sender, EventArgs e)
		{
			IsNotEqualRefresh();
		}
        public override void Load(IPR_InputEDLoggingOptions ipr)
        {
			if (ipr.__isset.inputCount)
			{
				InputCount = ipr.InputCount;
			}
			if (ipr.__isset.inputs)
			{
				// Each NewInputs item wraps the CloneObj result rather than the element of Inputs,
				// so Inputs stays the baseline that IsEditedInputs compares against.
				Inputs = ipr.Inputs;
				//Скопируем данные.
				NewInputs = new List<IPR_InputEDVM>(ipr.Inputs.Select(il => new IPR_InputEDVM((IPR_InputED)PrideTo.IPRecord.Main.Helpers.HelperFunc.CloneObj(il))));
			}
		}

		public override IPR_InputEDLoggingOptions ToIPR(bool onlyChanges)
		{
			var ipr = new IPR_InputEDLoggingOptions();

			if (!onlyChanges)
			{
				ipr.InputCount = this.InputCount;
			}
			// In changes-only mode the whole NewInputs list is sent if any item differs, and
			// nothing is sent otherwise; InputCount is sent only in full mode.
			if (!onlyChanges || IsEditedInputs())
			{
				ipr.Inputs = NewInputs.Select(ilvm => ilvm.ToIPR(onlyChanges)).ToList();
			}

			return ipr;
		}

		public override void CancelToCurrent()
		{
			// Rebuilds NewInputs from the baseline. A null Inputs gives an empty list, and the
			// NewInputs setter also rewires the item subscriptions.
			NewInputs = new List<IPR_InputEDVM>((Inputs ?? new List<IPR_InputED>()).Select(il => new IPR_InputEDVM((IPR_InputED)PrideTo.IPRecord.Main.Helpers.HelperFunc.CloneObj(il))));
			IsNotEqualRefresh();
		}

		public override bool IsNotEqual
		{
			get
			{
				return IsEditedInputs();
			}
		}
	}
}
