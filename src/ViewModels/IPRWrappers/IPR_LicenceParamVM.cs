/*
 * Exposes the licence limits and demo state of an IPR_LicenceParam structure as properties with
 * protected setters, reading and writing the wrapped structure directly.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;

using System;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    #region IPR_LicenceParamVM

    public class IPR_LicenceParamVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Held as given; the protected setters write straight into it and raise no change notices.
        /// </summary>
        protected IPR_LicenceParam _ipr;

        public IPR_LicenceParamVM(IPR_LicenceParam ipr)
        {
            if (ipr == null)
                throw new ArgumentNullException("ipr");

            _ipr = ipr;
        }

        #region MaxDeviceCount

        public int MaxDeviceCount
        {
            get { return _ipr.MaxDeviceCount; }
            protected set
            {
                _ipr.MaxDeviceCount = value;
            }
        }

        #endregion

        #region MaxPlateReaderCount

        public int MaxPlateReaderCount
        {
            get { return _ipr.MaxPlateReaderCount; }
            protected set
            {
                _ipr.MaxPlateReaderCount = value;
            }
        }

        #endregion

        #region DaysLeftDemo

        public int DaysLeftDemo
        {
            get { return _ipr.DaysLeftDemo; }
            protected set
            {
                _ipr.DaysLeftDemo = value;
            }
        }

        /// <summary>
        /// Reports whether the structure marks daysLeftDemo as set, which distinguishes an unset
        /// count from one set to zero; DaysLeftDemo itself returns the field either way.
        /// </summary>
        public bool IsDaysLeftDemo
        {
            get
            {
                return _ipr.__isset.daysLeftDemo;
            }
        }

        #endregion

        #region IsDemoMode

        public bool IsDemoMode
        {
            get { return _ipr.IsDemoMode; }
            protected set
            {
                _ipr.IsDemoMode = value;
            }
        }

        #endregion
    }

    #endregion
}
