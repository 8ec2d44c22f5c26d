/*
 * Holds one hour as a list of IPR_RecordStateVM items. The list passed in is kept by reference
 * rather than copied, and a null list is rejected with ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class ScheduleHourVM : ViewModelBaseNoDisposable
    {
        #region Fields

        private List<IPR_RecordStateVM> _hour;

        #endregion Fields

        #region Properties

        public List<IPR_RecordStateVM> Hour { get { return _hour; } }

        #endregion Properties

        #region Constructors

        public ScheduleHourVM(List<IPR_RecordStateVM> hour)
        {
            if (hour == null)
                throw new ArgumentNullException("hour");

            _hour = hour;
        }

        #endregion Constructors
    }
}
