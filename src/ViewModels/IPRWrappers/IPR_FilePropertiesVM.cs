/*
 * Edits an IPR_FileProperties structure through paired current and New values for the frame rate,
 * the use-file-rate switch and the loop flag. Current values are read from, and written into, the
 * structure passed to the constructor, while New values are held here. Each setter recomputes its
 * field's edited flag, and IsNotEqual ORs the three flags. ToIPR builds a fresh structure holding
 * only the fields whose New value differs, and СancelToCurrent resets every New value to its
 * current one. The use-file-rate switch is stored inverted, as IsEnabledFPS.
 */
using System;
using PrideTo.IPRecord.Main.Commands;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    public class IPR_FilePropertiesVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Wrapped structure shared with the caller; the current-value setters modify it in place.
        /// </summary>
        private IPR_FileProperties _fileprop;

        /// <summary>
        /// Each edited flag is true while its current and New values differ, and only that pair's
        /// setters recompute it.
        /// </summary>
        protected bool  _isFPSEdited;
        protected int   _newFPS;

        protected bool  _isIsUseFPSFromFileEdited;
        protected bool  _newIsUseFPSFromFile;

        protected bool  _isIsFileLoopEdited;
        protected bool  _newIsFileLoop;

        public IPR_FilePropertiesVM(IPR_FileProperties fileprop)
        {
            if (fileprop == null)
                throw new ArgumentNullException("fileprop");

            _fileprop = fileprop;

            // Called last, after _fileprop is set, because Load's setters read it.
            Load(fileprop);
        }

        #region FPS

        public int FPS
        {
            get { return _fileprop.Fps; }
            set
            {
                if (value == _fileprop.Fps)
                    return;
                _fileprop.Fps = value;

                _isFPSEdited = FPS != NewFPS;

                OnPropertyChanged("FPS");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewFPS
        {
            get { return _newFPS; }
            set
            {
                if (_newFPS == value)
                    return;

                _newFPS = value;
                _isFPSEdited = FPS != NewFPS;

                OnPropertyChanged("NewFPS");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region IsEnabledFPS (IsUseFPSFromFile)

        /// <summary>
        /// Exposed as the negation of IsEnabledFPS: a stored true reads as false here, and
        /// assigning true stores IsEnabledFPS as false.
        /// </summary>
        public bool IsUseFPSFromFile
        {
            get { return !_fileprop.IsEnabledFPS; }
            set
            {
                // Compares against the negated stored value, so assigning the value already shown
                // returns without touching the structure.
                if (value == !_fileprop.IsEnabledFPS)
                    return;
                _fileprop.IsEnabledFPS = !value;

                _isIsUseFPSFromFileEdited = IsUseFPSFromFile != NewIsUseFPSFromFile;

                // Raises the notice for this property, so a view bound to
                // IsUseFPSFromFile is told of the change.
                OnPropertyChanged("IsUseFPSFromFile");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsUseFPSFromFile
        {
            get { return _newIsUseFPSFromFile; }
            set
            {
                if (_newIsUseFPSFromFile == value)
                    return;

                _newIsUseFPSFromFile = value;
                _isIsUseFPSFromFileEdited = IsUseFPSFromFile != NewIsUseFPSFromFile;

                OnPropertyChanged("NewIsUseFPSFromFile");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion

        #region IsFileLoop

        public bool IsFileLoop
        {
            // Reads the stored flag without inverting, as Load below assigns it and
            // ToIPR sends the New value. Any change here must keep these three
            // consistent.
            get { return _fileprop.IsFileLoop; }
            set
            {
                if (value == _fileprop.IsFileLoop)
                    return;
                _fileprop.IsFileLoop = value;

                _isIsFileLoopEdited = IsFileLoop != NewIsFileLoop;

                OnPropertyChanged("IsFileLoop");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsFileLoop
        {
            get { return _newIsFileLoop; }
            set
            {
                if (_newIsFileLoop == value)
                    return;

                _newIsFileLoop = value;
                _isIsFileLoopEdited = IsFileLoop != NewIsFileLoop;

                OnPropertyChanged("NewIsFileLoop");
                OnPropertyChanged("IsNotEqual");
            }
        }

        #endregion
     
        #region IsNotEqual

        public bool IsNotEqual
        {
            get
            {
                return _isFPSEdited
                    || _isIsUseFPSFromFileEdited
                    || _isIsFileLoopEdited;
            }
        }

        #endregion //IsNotEqual

        #region Load

        /// <summary>
        /// Load data from IPR_FileProperties
        /// </summary>
        /// <param name="fileprop"></param>
        public void Load(IPR_FileProperties fileprop)
        {
            // A field is taken only when its isset flag is set; otherwise its current and New
            // values keep what they held. NewFPS is assigned before FPS, so the edited flag ends
            // false.
            if (fileprop.__isset.fps)
                FPS = NewFPS = fileprop.Fps;
            // Negated once to match IsUseFPSFromFile. The setter negates again when storing, so
            // the structure ends with its original IsEnabledFPS.
            if (fileprop.__isset.isEnabledFPS)
                IsUseFPSFromFile = NewIsUseFPSFromFile = !fileprop.IsEnabledFPS;
            // Goes through the setter, so the stored flag ends up equal to the
            // incoming value.
            if (fileprop.__isset.isFileLoop)
                IsFileLoop = NewIsFileLoop = fileprop.IsFileLoop;
        }

        #endregion

        #region ToIPR

        /// <summary>
        /// Complete IPR_FileProperties
        /// </summary>
        /// <returns></returns>
        public IPR_FileProperties ToIPR()
        {
            // Starts empty. For example, FPS 25 with NewFPS 30 and nothing else edited yields only
            // Fps = 30.
            IPR_FileProperties res = new IPR_FileProperties();

            if (FPS != NewFPS)
                res.Fps = NewFPS;
            // Converted back to the stored sense: NewIsUseFPSFromFile true is sent as IsEnabledFPS
            // false.
            if (IsUseFPSFromFile != NewIsUseFPSFromFile)
                res.IsEnabledFPS = !NewIsUseFPSFromFile;
            if (IsFileLoop != NewIsFileLoop)
                res.IsFileLoop = NewIsFileLoop;

            return res;
        }

        #endregion

        #region СancelToCurrent

        public void СancelToCurrent()
        {
            // Each assignment raises notices only when its value really changes.
            NewFPS = FPS;
            NewIsUseFPSFromFile = IsUseFPSFromFile;
            NewIsFileLoop = IsFileLoop;

            // Sent regardless, since all three assignments may be no-ops.
            OnPropertyChanged("IsNotEqual");
        }
        #endregion
    }
}
