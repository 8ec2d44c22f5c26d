using System;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.Windows;


namespace PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces
{
    /// <summary>
    /// Base for wrappers that load a Thrift structure and turn edits back into one. The wrapped
    /// structure is held, not copied.
    /// </summary>
    public abstract class LoadToIPRAbstract<T> : ViewModelBaseNoDisposable, ILoadToIPRInterface<T>
    {
        protected T _ipr;

        public LoadToIPRAbstract(T ipr)
        {
            // Reference comparison only, so a null argument is rejected even for value-type T only
            // in the sense that it can never be null.
            if (ipr == null)
                throw new ArgumentNullException("ipr");

            _ipr = ipr;
            // Init runs before Load so a derived class can set up its own fields before Load reads
            // them. Both run from the base constructor, before the derived constructor body, so
            // overrides must not rely on fields that body assigns.
            Init(_ipr);
            Load(_ipr);
        }

        // for override
        protected virtual void Init(T ipr)
        {
        }

        #region ILoadToIPRInterface<T> Members

        /// <summary>
        /// Load structure from IPRecord
        /// </summary>
        /// <param name="ipr"></param>
        public abstract void Load(T ipr);

        /// <summary>
        /// Complete data to IPR strucrure
        /// </summary>
        /// <param name="onlyChanges">Complete only changes data or all</param>
        /// <returns></returns>
        public abstract T ToIPR(bool onlyChanges);

        /// <summary>
        /// Cancel changes to current values
        /// </summary>
        public abstract void CancelToCurrent();

        #endregion

        #region IsNotEqual

        #region IsNotEqual

        public abstract bool IsNotEqual { get; }

        #endregion

        public event EventHandler IsNotEqualChanged;

        protected void OnIsNotEqualChanged(EventArgs e)
        {
            if (IsNotEqualChanged != null)
                IsNotEqualChanged(this, e);
        }

        /// <summary>
        /// Raises both the binding notice and the plain event, so bound views and code listeners
        /// both see the new state.
        /// </summary>
        protected void IsNotEqualRefresh()
        {
            OnPropertyChanged("IsNotEqual");
            OnIsNotEqualChanged(new EventArgs());
        }

        #endregion
    }
}
