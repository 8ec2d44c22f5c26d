/*
 * Mirrors a camera's recording, motion-detection and schedule flags for binding and derives a
 * border key from them. The view model keeps a reference to the state object and mutates it in
 * place from both the property setters and LoadCamState. LoadCamState applies only the fields
 * marked as set in an incoming update. Every path that changes a flag calls RefreshBorderColor,
 * which maps the flags to one of three keys. It notifies only when the key changes.
 */
using PrideTo.IPRecord.IPRThrift;
using NLog;
using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
	public class IPR_CamStateVM : ViewModelBaseNoDisposable
	{
		#region Data
		/// <summary>
		/// The object passed to the constructor; updates are written into it rather than replacing
		/// it.
		/// </summary>
		protected IPRecordTypes.IPR_CamState _camstate;

		/// <summary>
		/// Null until the constructor's first refresh assigns it.
		/// </summary>
		string _borderColor;
		#endregion

		#region Methods
		public void LoadCamState(IPRecordTypes.IPR_CamState camstate)
		{
			if (camstate == null)
			{
				Log.Error("camstate == null");
				return;
			}
			// Only flags marked in __isset are copied, so a partial update leaves the others
			// untouched. For example, an update carrying only isRecord changes IsRecord alone.
			if (camstate.__isset.isMotionDetection)
			{
				_camstate.IsMotionDetection = camstate.IsMotionDetection;
				OnPropertyChanged("IsMotionDetection");
			}
			if (camstate.__isset.isRecord)
			{
				_camstate.IsRecord = camstate.IsRecord;
				OnPropertyChanged("IsRecord");
			}
			if (camstate.__isset.isSchedule)
			{
				_camstate.IsSchedule = camstate.IsSchedule;
				OnPropertyChanged("IsSchedule");
			}
			// Recomputed once after all fields are applied rather than per field.
			RefreshBorderColor();
		}
		#endregion
		#region Properties
		public bool IsRecord
		{
			get
			{
				return _camstate.IsRecord;
			}
			set
			{
				_camstate.IsRecord = value;
                RefreshBorderColor();
				OnPropertyChanged("IsRecord");
			}
		}

		public bool IsMotionDetection
		{
			get
			{
				return _camstate.IsMotionDetection;
			}
			set
			{
				if (value == _camstate.IsMotionDetection)
					return;
				_camstate.IsMotionDetection = value;
                RefreshBorderColor();
                OnPropertyChanged("IsMotionDetection");
			}
		}

        public bool IsSchedule
        {
            get
            {
                return _camstate.IsSchedule;
            }
            set
            {
                if (value == _camstate.IsSchedule)
                    return;
                _camstate.IsSchedule = value;
                RefreshBorderColor();
                OnPropertyChanged("IsSchedule");
            }
        }
		
		protected void RefreshBorderColor()
		{

			// Worked example: motion off, schedule on, recording off gives "MnR", and turning
			// recording on gives "MR". With motion and schedule both off, the key is "Def"
			// whatever the recording flag is.
			if (IsMotionDetection || IsSchedule)
			{

				if (IsRecord)
					BorderColor = "MR";
				else BorderColor = "MnR";
			}
			else BorderColor = "Def";
		}
		public string BorderColor
		{
			get
			{
				return _borderColor;
			}
			set
			{
				if (value == _borderColor)
					return;
				_borderColor = value;
				OnPropertyChanged("BorderColor");
			}
		}
		#endregion
		#region Constructors
		public IPR_CamStateVM(IPRecordTypes.IPR_CamState camstate)
		{
			if (camstate == null)
				throw new ArgumentNullException("camstate");

			_camstate = camstate;

			// Sets the initial key so BorderColor is not null after construction.
			RefreshBorderColor();
		}
		#endregion
	}
}
