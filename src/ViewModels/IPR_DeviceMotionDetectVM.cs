/*
 * Keeps the committed motion-detection settings of the wrapped IPR_DeviceMotionDetect next to a
 * pending, editable copy of them. Threshold, Mode and Mask read and write the model directly,
 * while NewThreshold, NewMode and NewMask hold the pending edits. Every setter on either side
 * recomputes the matching edited flag, so IsNotEqual turns true as soon as any pending value
 * differs from the model. CancelToCurrent copies the model values back into the pending ones, and
 * ClearAll and SetAll replace the pending mask with 4096 zeros or ones. Each assignment to the
 * pending mask is also announced through the NewMaskChanged event.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_DeviceMotionDetectVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Holds the committed settings; the constructor rejects null, so it is never null
        /// afterwards.
        /// </summary>
        protected IPR_DeviceMotionDetect _motdet = null;
        /// <summary>
        /// Each edited flag is true while its pending value differs from the committed one, and
        /// IsNotEqual ORs the three together.
        /// </summary>
        protected bool _isThresholdEdited = false;
        protected int _newThreshold;
        protected bool _isModeEdited = false;
        protected IPR_DetectorMode _newMode = IPR_DetectorMode.EVERY_FRAME;
        protected bool _isMaskEdited = false;
        /// <summary>
        /// Starts empty and stays empty when the model does not mark a mask as set.
        /// </summary>
        protected ReadOnlyCollection<byte> _newMask = new ReadOnlyCollection<byte>(new List<byte>());
        protected bool _isEditMaskMode = false;

        public IPR_DeviceMotionDetectVM(IPR_DeviceMotionDetect motdet)
        {
            if (motdet == null)
                throw new ArgumentNullException("motdet");

            _motdet = motdet;

            // Pending values are seeded from the model, so the edited flags start false; fields
            // the model does not mark as set keep their defaults.
            if (motdet.__isset.threshold)
                NewThreshold = motdet.Threshold;
            if (motdet.__isset.mode)
                NewMode = motdet.Mode;
            if (motdet.__isset.maskBinary)
                if ((motdet.MaskBinary.Count() == 0))
                {
                    List<byte> l = new List<byte>(64 * 64);
                    motdet.MaskBinary = new byte[64 * 64];
                    for (int i = 0; i < 64 * 64; i++)
                    {
                        l.Add(1);
                        motdet.MaskBinary[i] = 1;
                    }
                    _newMask = new ReadOnlyCollection<byte>(l);
                    // The setter has no equality guard, so assigning the same collection still
                    // recomputes the flag and raises NewMaskChanged.
                    NewMask = _newMask;
                }
                else
                    NewMask = new ReadOnlyCollection<byte>(motdet.MaskBinary);
        }

        public bool IsNotEqual
        {
            get
            {
                return (_isThresholdEdited || _isModeEdited || _isMaskEdited);
            }
        }

        public int Threshold
        {
            get
            {
                return _motdet.Threshold;
            }
            set
            {
                if (value == _motdet.Threshold)
                    return;
                _motdet.Threshold = value;
                // The flag is recomputed here as well as in NewThreshold, so a change on either
                // side updates IsNotEqual. For example, NewThreshold 40 with Threshold 30 marks it
                // edited, and setting Threshold to 40 afterwards clears it.
                _isThresholdEdited = !(Threshold == NewThreshold);
                OnPropertyChanged("Threshold");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewThreshold
        {
            get
            {
                return _newThreshold;
            }
            set
            {
                if (_newThreshold == value)
                    return;
                _newThreshold = value;
                _isThresholdEdited = !(Threshold == NewThreshold);
                OnPropertyChanged("NewThreshold");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsEveryFrameMode
        {
            get
            {
                return NewMode == IPR_DetectorMode.EVERY_FRAME;
            }
            set
            {
                // Setting false does nothing, so only the option being selected changes NewMode;
                // the notification is raised either way.
                if (value)
                    NewMode = IPR_DetectorMode.EVERY_FRAME;
                OnPropertyChanged("IsEveryFrameMode");
            }
        }
        public bool IsKeyFrameMode
        {
            get
            {
                return NewMode == IPR_DetectorMode.KEY_FRAME;
            }
            set
            {
                if (value)
                    NewMode = IPR_DetectorMode.KEY_FRAME;
                OnPropertyChanged("IsKeyFrameMode");
            }
        }

        public IPR_DetectorMode Mode
        {
            get
            {
                return _motdet.Mode;
            }
            set
            {
                if (value == _motdet.Mode)
                    return;

                _motdet.Mode = value;
                _isModeEdited = !(Mode == NewMode);
                OnPropertyChanged("Mode");
                OnPropertyChanged("IsNotEqual");
            }
        }
        public IPR_DetectorMode NewMode
        {
            get
            {
                return _newMode;
            }
            set
            {
                if (_newMode == value)
                    return;
                _newMode = value;
                _isModeEdited = !(Mode == NewMode);
                OnPropertyChanged("NewMode");
                OnPropertyChanged("IsNotEqual");
                // Both mode flags derive from NewMode, so they are refreshed together whenever it
                // changes.
                OnPropertyChanged("IsKeyFrameMode");
                OnPropertyChanged("IsEveryFrameMode");
            }
        }

        public List<byte> Mask
        {
            get
            {
                // Each read returns a new list copied from the model array, so editing the
                // returned list leaves the model unchanged; a null array reads as an empty list.
                if (_motdet.MaskBinary != null)
                    return _motdet.MaskBinary.ToList<byte>();
                return new List<byte>();
            }
            set
            {
                _motdet.MaskBinary = value.ToArray();
                // Compared element by element with the pending mask, so a difference in order or
                // length counts as an edit.
                _isMaskEdited = !NewMask.SequenceEqual(Mask);
                OnPropertyChanged("Mask");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Не массив элементов 64*64, а массив байт который на сервере приобразуется в битовый массив
        /// Соответсвенно размер массива битов зависит от размера изображения с видеопотока
        /// </summary>
        public ReadOnlyCollection<byte> NewMask
        {
            get
            {
                return _newMask;
            }
            set
            {
                _newMask = value;
                // There is no equality guard: every assignment recomputes the edited flag, raises
                // IsNotEqual and fires NewMaskChanged, even when the content is unchanged.
                _isMaskEdited = !NewMask.SequenceEqual(Mask);
                OnPropertyChanged("NewMask");
                OnPropertyChanged("IsNotEqual");
                OnNewMaskChanged(new EventArgs());
            }
        }
        /// <summary>
        /// Режим редактирования маски: режим просмотра или редактирования.
        /// </summary>
        public bool IsEditMaskMode
        {
            get
            {
                return _isEditMaskMode;
            }
            set
            {
                if (value == _isEditMaskMode)
                    return;
                _isEditMaskMode = value;
                OnPropertyChanged("IsEditMaskMode");
            }
        }

        /// <summary>
        /// Сообщает что массив байт, который уйдец на сервер был изменен, при этом IsNotEqual переходит в true.
        /// </summary>
        public event EventHandler NewMaskChanged;
        /// <summary>
        /// Invokes the attached handlers synchronously with this view model as sender; with no
        /// handler attached nothing happens.
        /// </summary>
        protected void OnNewMaskChanged(EventArgs e)
        {
            if (NewMaskChanged != null)
                NewMaskChanged(this, e);
        }

        private DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                if (_cancelToCurrentCommand == null)
                    _cancelToCurrentCommand = new DelegateCommand(СancelToCurrent);
                return _cancelToCurrentCommand;
            }
        }
        public void СancelToCurrent()
        {
            // Resets the pending values to the committed ones, which clears all three edited
            // flags. The mask wraps the fresh copy that Mask returns, so later changes to the
            // model do not alter it.
            NewThreshold = Threshold;
            NewMode = Mode;
            NewMask = new ReadOnlyCollection<byte>(Mask);
            OnPropertyChanged("IsNotEqual");
        }

        private DelegateCommand _clearAllCommand;
        public ICommand ClearAllCommand
        {
            get
            {
                if (_clearAllCommand == null)
                    _clearAllCommand = new DelegateCommand(ClearAll);
                return _clearAllCommand;
            }
        }
        public void ClearAll()
        {
            // Builds 4096 zeros and makes them the pending mask. The model is untouched until Mask
            // is assigned, so IsNotEqual shows whether this differs from the committed mask.
            List<byte> l = new List<byte>(64 * 64);
            for (int i = 0; i < 64 * 64; i++)
            {
                l.Add(0);
            }
            NewMask = new ReadOnlyCollection<byte>(l);
        }

        private DelegateCommand _setAllCommand;
        public ICommand SetAllCommand
        {
            get
            {
                if (_setAllCommand == null)
                    _setAllCommand = new DelegateCommand(SetAll);
                return _setAllCommand;
            }
        }
        /// <summary>
        /// Works like ClearAll but fills with ones, the same value the constructor uses for an
        /// empty model mask.
        /// </summary>
        public void SetAll()
        {
            List<byte> l = new List<byte>(64 * 64);
            for (int i = 0; i < 64 * 64; i++)
            {
                l.Add(1);
            }
            NewMask = new ReadOnlyCollection<byte>(l);
        }
    }
}
