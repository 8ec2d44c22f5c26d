/*
 * Wraps a plate-detector settings object so an editor can show each setting twice: the current
 * value, read from and written into the wrapped object, and a pending New value held in this view
 * model. Each paired setter recomputes a per-setting edited flag by comparing the two sides, and
 * IsNotEqual combines those flags so bound views can tell whether any change is pending. Load
 * copies the fields an incoming object marks as set into both sides, and ToIPR builds a fresh
 * object holding only the New values that differ from the current ones. The cancel and default
 * commands rewrite the New side only. Plate sizes are also multiplied by a video element width to
 * flag widths under a threshold, and the capabilities object decides whether taking directions are
 * loaded and sent.
 */
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;


namespace PrideTo.IPRecord.Main.ViewModels.IPRWrappers
{
    public class IPR_DevicePlateDetectVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// Server capabilities; Load and ToIPR read IsPlateDetectorTakingDirections from it without
        /// a null check, so the constructor must receive a non-null instance even though it only
        /// checks platedet.
        /// </summary>
        private IPR_ServerCapabilitiesVM _capabilites;

        /// <summary>
        /// The wrapped settings object that holds every current value: each non-New property reads
        /// from it and writes into it, while the New values live in the fields below. The
        /// constructor passes this same object to Load.
        /// </summary>
        protected IPR_DevicePlateDetect _platedet;

        /// <summary>
        /// Box number pair; its edited flag is not part of IsNotEqual, and changes to it are
        /// reported through the BoxNumberEdited event instead.
        /// </summary>
        protected int _newBoxNumber;
        protected bool _isBoxNumberEdited;

        /// <summary>
        /// Backing field for IsEditRectMode, changed only through that property.
        /// </summary>
        protected bool _isEditRectMode;

        /// <summary>
        /// Each setting below uses the same layout: an edited flag and a New value, with the
        /// current value kept in _platedet. Both the current and the New setter recompute the flag
        /// as "current differs from New", so after either setter runs the flag reflects whether the
        /// two sides differ.
        /// </summary>
        protected bool       _isMaxPlateSizeEdited;
        protected double     _newMaxPlateSize;

        /// <summary>
        /// Width of the video element that the plate sizes are multiplied by, and whether a width
        /// has been supplied; the width is 0 until set.
        /// </summary>
        protected bool       _isElementVideoWidthExist;
        protected int        _elementVideoWidth;
        /// <summary>
        /// Floor applied to the computed plate widths in NewMinPlateWidth and NewMaxPlateWidth; any
        /// product under 80 is reported as 80.
        /// </summary>
        private   const int  MIN_PLATESIZE_WIDTH = 80;
        /// <summary>
        /// Threshold for IsBadMinPlateWidth and IsBadMaxPlateWidth: a computed width under 120
        /// counts as bad. Because the floor above is 80, a clamped width is always bad.
        /// </summary>
        private   const int  BAD_MIN_PLATESIZE_WIDTH = 120;

        /// <summary>
        /// Min size pair, compared with the same 0.0001 tolerance as the max size.
        /// </summary>
        protected bool       _isMinPlateSizeEdited;
        protected double     _newMinPlateSize;

        protected bool       _isIsEnableEdited;
        protected bool       _newIsEnable;

        /// <summary>
        /// The three direction pairs; the current side is membership in the wrapped object's
        /// TakingDirections list, the New side is a plain boolean each.
        /// </summary>
        protected bool       _isIsTakeInDirectionEdited;
        protected bool       _newIsTakeInDirection;

        protected bool       _isIsTakeOutDirectionEdited;
        protected bool       _newIsTakeOutDirection;

        protected bool       _isIsTakeUnknownDirectionEdited;
        protected bool       _newIsTakeUnknownDirection;

        /// <summary>
        /// Rectangle pair, compared with exact Rect equality rather than a tolerance; the current
        /// side is converted from the wrapped IPR_Rect on every read.
        /// </summary>
        protected bool       _isRectEdited;
        protected Rect       _newRect;

        /// <summary>
        /// From here the integer, boolean and enum pairs compare exactly; a step from 3 to 4 on one
        /// side sets the flag while the other side still holds 3.
        /// </summary>
        protected bool       _isMinAuthenticCountEdited;
        protected int        _newMinAuthenticCount;

        protected bool       _isDetectCountEdited;
        protected int        _newDetectCountToDB;

        protected bool       _isNoDetectCountEdited;
        protected int        _newNoDetectCountToDB;

        /// <summary>
        /// Kept as a TimeSpan here while the wrapped object stores the time as a tick count; the
        /// current property converts on each read and write.
        /// </summary>
        protected bool       _isRemoveFromWorkTimeEdited;
        protected TimeSpan   _newRemoveFromWorkTime;

        protected bool       _isDiffCountEdited;
        protected int        _newDiffCount;

        protected bool       _isTwinsCountEdited;
        protected int        _newTwinsCount;

        protected bool       _isInDirectionEdited;
        protected IPR_InFrameDirecton _newInDirection;

        protected bool         _isIsSingleCarEnableEdited;
        protected bool         _newIsSingleCarEnable;

        protected bool         _isSingleCarRangeEdited;
        protected int          _newSingleCarRange;

        /// <summary>
        /// The extended and econom pairs read from nested objects inside _platedet; while a nested
        /// object is null the current side reads as false or 0.
        /// </summary>
        protected bool        _isIsExtendedEnableEdited;
        protected bool        _newIsExtendedEnable;

        protected bool        _isExtendedMarginEdited;
        protected int         _newExtendedMargin;

        protected bool        _isExtendedFactorEdited;
        protected double      _newExtendedFactor;

        protected bool        _isExtendedMinAuthenticCountEdited;
        protected int         _newExtendedMinAuthenticCount;

        protected bool        _isIsEconomEnableEdited;
        protected bool        _newIsEconomEnable;

        protected bool        _isNumberFramesToIdleModeEdited;
        protected int         _newNumberFramesToIdleMode;

        protected bool        _isNumberSkipFrameInIdleEdited;
        protected int         _newNumberSkipFrameInIdle;

        protected bool        _isNumberSkipFrameInWorkEdited;
        protected int         _newNumberSkipFrameInWork;

        protected bool        _isIsPlateCommentFromAccessListEdited;
        protected bool        _newIsPlateCommentFromAccessList;


        /// <summary>
        /// Validates platedet, stores both dependencies, then loads values; capabilities must be
        /// stored before Load runs because Load reads it.
        /// </summary>
        public IPR_DevicePlateDetectVM(IPR_DevicePlateDetect platedet, IPR_ServerCapabilitiesVM capabilities)
        {
            if (platedet == null)
            {
                throw new ArgumentNullException("platedet");
            }

            _platedet = platedet;
            _capabilites = capabilities;
            // Load receives the same object that _platedet refers to, so the current setters it
            // calls find equal values and return early; in effect the call copies each set field
            // into the New side. Apart from the default rectangle, the values written back equal
            // those already there.
            this.Load(platedet);
        }

        /// <summary>
        /// Builds a sparse settings object for sending: starting from an empty instance, it assigns
        /// only the settings whose New value differs from the current one, so untouched settings
        /// keep the empty instance's defaults. The wrapped object and the New fields are not
        /// changed.
        /// </summary>
        public IPR_DevicePlateDetect ToIPR()
        {
            IPR_DevicePlateDetect newDetect=new IPR_DevicePlateDetect();

                if ( this.IsEnable != this.NewIsEnable )
                {
                    newDetect.IsEnable = this.NewIsEnable;
                }

                // Directions are compared and sent only when the server reports that it takes
                // them; otherwise TakingDirections is left unassigned on the result.
                if (_capabilites.IsPlateDetectorTakingDirections)
                {
                    // Any single differing direction causes the full set of New directions to be
                    // sent, not just the one that changed.
                    if (this.IsTakeInDirection != NewIsTakeInDirection ||
                        this.IsTakeOutDirection != NewIsTakeOutDirection ||
                        this.IsTakeUnknownDirection != NewIsTakeUnknownDirection)
                    {
                        // The list is rebuilt in the fixed order In, Out, Unknown from the three
                        // New flags. Example: New In true, Out false, Unknown true gives [In,
                        // Unknown]; all three false gives an empty list, which is still assigned.
                        List<IPR_PlateDirection> dirs = new List<IPR_PlateDirection>();
                        if (NewIsTakeInDirection)
                        {
                            dirs.Add(IPR_PlateDirection.In);
                        }
                        if (NewIsTakeOutDirection)
                        {
                            dirs.Add(IPR_PlateDirection.Out);
                        }
                        if (NewIsTakeUnknownDirection)
                        {
                            dirs.Add(IPR_PlateDirection.Unknown);
                        }
                        newDetect.TakingDirections = dirs;
                    }
                }

                // Doubles use a 0.0001 tolerance, matching the setters: current 0.05 and New
                // 0.05005 differ by 0.00005, so no max size is sent.
                if (Math.Abs(this.MaxPlateSize - this.NewMaxPlateSize) > 0.0001)
                {
                    newDetect.MaxPlateSize = this.NewMaxPlateSize;
                }

                if (Math.Abs(this.MinPlateSize - this.NewMinPlateSize) > 0.0001)
                {
                    newDetect.MinPlateSize = this.NewMinPlateSize;
                }

                // Exact equality; a differing rectangle is written into a fresh IPR_Rect through
                // IPR_RectExtender.FromRect.
                if (this.Rect != this.NewRect)
                {
                    newDetect.Rect = new IPR_Rect();
                    IPR_RectExtender.FromRect(newDetect.Rect, this.NewRect);
                }

                if (this.MinAuthenticCount != this.NewMinAuthenticCount)
                {
                    newDetect.MinAuthenticCount = this.NewMinAuthenticCount;
                }

                // The DetectCountToDB and NoDetectCountToDB pairs map onto DetectCount and
                // NoDetectCount on the wire object.
                if (this.DetectCountToDB != this.NewDetectCountToDB)
                {
                    newDetect.DetectCount = this.NewDetectCountToDB;
                }

                if (this.NoDetectCountToDB != this.NewNoDetectCountToDB)
                {
                    newDetect.NoDetectCount = this.NewNoDetectCountToDB;
                }

                if (this.RemoveFromWorkTime != this.NewRemoveFromWorkTime)
                {
                    // The wire value is in ticks: a New time of 15 seconds is sent as 150,000,000.
                    newDetect.RemoveFromWorkTime = this.NewRemoveFromWorkTime.Ticks;
                }

                if (this.DiffCount != this.NewDiffCount)
                {
                    newDetect.DiffCount = this.NewDiffCount;
                }

                if (this.TwinsCount != this.NewTwinsCount)
                {
                    newDetect.TwinsCount = this.NewTwinsCount;
                }

                // Enum values are compared and copied by value.
                if (this.InDirection != this.NewInDirection)
                {
                    newDetect.InDirection = this.NewInDirection;
                }

                if (this.IsSingleCarEnable != this.NewIsSingleCarEnable)
                {
                    newDetect.IsSingleCarEnable = this.NewIsSingleCarEnable;
                }

                if (this.SingleCarRange != this.NewSingleCarRange)
                {
                    newDetect.SingleCarRange = this.NewSingleCarRange;
                }

                // The four extended settings share one nested IPR_ExtendedPlateDetect; whichever
                // differs first creates it and later ones fill it in. If only the margin differs,
                // the nested object carries just Margin and the other members keep their defaults.
                if (this.IsExtendedEnable != this.NewIsExtendedEnable)
                {
                    if (newDetect.ExtDetectParam == null)
                    {
                        newDetect.ExtDetectParam = new IPR_ExtendedPlateDetect();
                    }
                    newDetect.ExtDetectParam.IsEnable = this.NewIsExtendedEnable;
                }

                if (this.ExtendedMargin != this.NewExtendedMargin)
                {
                    if (newDetect.ExtDetectParam == null)
                    {
                        newDetect.ExtDetectParam = new IPR_ExtendedPlateDetect();
                    }
                    newDetect.ExtDetectParam.Margin = this.NewExtendedMargin;
                }

                // The extended factor uses the same 0.0001 tolerance as the plate sizes.
                if (Math.Abs(this.ExtendedFactor - this.NewExtendedFactor) > 0.0001)
                {
                    if (newDetect.ExtDetectParam == null)
                    {
                        newDetect.ExtDetectParam = new IPR_ExtendedPlateDetect();
                    }
                    newDetect.ExtDetectParam.Factor = this.NewExtendedFactor;
                }

                if (this.ExtendedMinAuthenticCount != this.NewExtendedMinAuthenticCount)
                {
                    if (newDetect.ExtDetectParam == null)
                    {
                        newDetect.ExtDetectParam = new IPR_ExtendedPlateDetect();
                    }
                    newDetect.ExtDetectParam.MinAuthenticCount = this.NewExtendedMinAuthenticCount;
                }

                // Econom settings follow the same lazy pattern with one shared
                // IPR_EconomPlateDetect, created by the first differing econom setting.
                if (this.IsEconomEnable != this.NewIsEconomEnable)
                {
                    if (newDetect.EconomDetectParam == null)
                    {
                        newDetect.EconomDetectParam = new IPR_EconomPlateDetect();
                    }
                    newDetect.EconomDetectParam.IsEnable = this.NewIsEconomEnable;
                }

                if (this.NumberFramesToIdleMode != this.NewNumberFramesToIdleMode)
                {
                    if (newDetect.EconomDetectParam == null)
                    {
                        newDetect.EconomDetectParam = new IPR_EconomPlateDetect();
                    }
                    newDetect.EconomDetectParam.NumberFramesToIdleMode = this.NewNumberFramesToIdleMode;
                }

                if (this.NumberSkipFrameInIdle != this.NewNumberSkipFrameInIdle)
                {
                    if (newDetect.EconomDetectParam == null)
                    {
                        newDetect.EconomDetectParam = new IPR_EconomPlateDetect();
                    }
                    newDetect.EconomDetectParam.NumberSkipFrameInIdle = this.NewNumberSkipFrameInIdle;
                }

                if (this.NumberSkipFrameInWork != this.NewNumberSkipFrameInWork)
                {
                    if (newDetect.EconomDetectParam == null)
                    {
                        newDetect.EconomDetectParam = new IPR_EconomPlateDetect();
                    }
                    newDetect.EconomDetectParam.NumberSkipFrameInWork = this.NewNumberSkipFrameInWork;
                }

                // A top-level boolean, copied only when the two sides differ.
                if (this.IsPlateCommentFromAccessList != this.NewIsPlateCommentFromAccessList)
                {
                    newDetect.IsPlateCommentFromAccessList = this.NewIsPlateCommentFromAccessList;
                }

            // The box number is not part of this result; it has its own event and cancel method.
            return newDetect;
        }


        /// <summary>
        /// Same sparse pattern as ToIPR but limited to the rectangle; an unchanged rectangle yields
        /// an object with nothing assigned.
        /// </summary>
        public IPR_DevicePlateDetect ToIPROnlyRect()
        {
            IPR_DevicePlateDetect newDetect = new IPR_DevicePlateDetect();

            if (this.Rect != this.NewRect)
            {
                newDetect.Rect = new IPR_Rect();
                IPR_RectExtender.FromRect(newDetect.Rect, this.NewRect);
            }
            return newDetect;
        }


        /// <summary>
        /// Copies each field the incoming object marks as set in its __isset flags into both the
        /// current and New sides; unset fields keep whatever both sides held before. Nested
        /// extended and econom fields are checked by their own flags. When called later with a
        /// different object, the current setters write the incoming values into _platedet.
        /// </summary>
        public void Load(IPR_DevicePlateDetect platedet)
        {
            // In "A = B = value" the New property is assigned first and the current one second, so
            // both sides end holding the same value and the setter that runs last recomputes the
            // flag against it.
            if (platedet.__isset.minPlateSize)
            {
                this.MinPlateSize = this.NewMinPlateSize = platedet.MinPlateSize;
            }

            if (platedet.__isset.maxPlateSize)
            {
                this.MaxPlateSize = this.NewMaxPlateSize = platedet.MaxPlateSize;
            }

            if (platedet.__isset.isEnable)
            {
                this.IsEnable = this.NewIsEnable = platedet.IsEnable;
            }

            // Directions are read only when the server takes them; otherwise the three direction
            // pairs keep their previous values.
            if (_capabilites.IsPlateDetectorTakingDirections)
            {
                if (platedet.__isset.takingDirections)
                {
                    // Each flag is true when its direction appears anywhere in the list, so order
                    // and duplicates make no difference. Example: [Out, Out] gives In false, Out
                    // true, Unknown false.
                    List<IPR_PlateDirection> dirs = platedet.TakingDirections;
                    this.IsTakeInDirection = this.NewIsTakeInDirection = dirs.Contains(IPR_PlateDirection.In);
                    this.IsTakeOutDirection = this.NewIsTakeOutDirection = dirs.Contains(IPR_PlateDirection.Out);
                    this.IsTakeUnknownDirection = this.NewIsTakeUnknownDirection = dirs.Contains(IPR_PlateDirection.Unknown);
                }
            }

            // A rectangle is applied only when the incoming object marks it as set.
            if (platedet.__isset.rect)
            {
                // An all-zero rectangle is replaced by one with a 5% margin on each side (0.05,
                // 0.05, 0.90, 0.90) before it is exposed.
                if (IsDefaultRect(platedet.Rect))
                {
                    // The replacement is assigned into the passed object itself, so after
                    // construction the wrapped object carries the margin rectangle as well.
                    platedet.Rect = new IPR_Rect
                                         {
                                             X=0.05,
                                             Y=0.05,
                                             Width=0.90,
                                             Height=0.90
                                         };
                }
                // Both sides receive the same converted Rect, so no rectangle edit is pending
                // after a load.
                this.Rect = this.NewRect = IPR_RectExtender.ToRect(platedet.Rect);
            }

            // Counts and flags below are copied one by one, each guarded by its own __isset flag.
            if ( platedet.__isset.minAuthenticCount )
            {
                this.MinAuthenticCount = this.NewMinAuthenticCount = platedet.MinAuthenticCount;
            }
            if (platedet.__isset.detectCount)
            {
                this.DetectCountToDB = this.NewDetectCountToDB = platedet.DetectCount;
            }
            if (platedet.__isset.noDetectCount)
            {
                this.NoDetectCountToDB = this.NewNoDetectCountToDB = platedet.NoDetectCount;
            }
            if (platedet.__isset.removeFromWorkTime)
            {
                // The stored value is a tick count; 150,000,000 becomes 15 seconds.
                TimeSpan tStamp = new TimeSpan(platedet.RemoveFromWorkTime);
                // Here the current side is assigned first and New last; either order leaves both
                // sides equal.
                this.NewRemoveFromWorkTime = this.RemoveFromWorkTime = tStamp;
            }
            if (platedet.__isset.diffCount)
            {
                this.DiffCount = this.NewDiffCount = platedet.DiffCount;
            }
            if (platedet.__isset.twinsCount)
            {
                this.TwinsCount = this.NewTwinsCount = platedet.TwinsCount;
            }
            if (platedet.__isset.inDirection)
            {
                this.InDirection = this.NewInDirection = platedet.InDirection;
            }
            // Loaded like the other settings, but pending box-number edits are reported by
            // BoxNumberEdited, not IsNotEqual.
            if (platedet.__isset.boxNumber)
            {
                this.BoxNumber = this.NewBoxNumber = platedet.BoxNumber;
            }

            if (platedet.__isset.isSingleCarEnable)
            {
                this.IsSingleCarEnable = this.NewIsSingleCarEnable = platedet.IsSingleCarEnable;
            }
            if (platedet.__isset.singleCarRange)
            {
                this.SingleCarRange = this.NewSingleCarRange = platedet.SingleCarRange;
            }

            // The nested object is dereferenced once its outer flag is set; each inner field is
            // taken only when its own flag is set.
            if (platedet.__isset.extDetectParam)
            {
                if (platedet.ExtDetectParam.__isset.isEnable)
                {
                    this.IsExtendedEnable = this.NewIsExtendedEnable = platedet.ExtDetectParam.IsEnable;
                }
                if (platedet.ExtDetectParam.__isset.margin)
                {
                    this.ExtendedMargin = this.NewExtendedMargin = platedet.ExtDetectParam.Margin;
                }
                if (platedet.ExtDetectParam.__isset.factor)
                {
                    this.ExtendedFactor = this.NewExtendedFactor = platedet.ExtDetectParam.Factor;
                }
                if (platedet.ExtDetectParam.__isset.minAuthenticCount)
                {
                    this.ExtendedMinAuthenticCount = this.NewExtendedMinAuthenticCount = platedet.ExtDetectParam.MinAuthenticCount;
                }
            }

            // Same two-level check for the econom settings.
            if (platedet.__isset.economDetectParam)
            {
                if (platedet.EconomDetectParam.__isset.isEnable)
                {
                    this.IsEconomEnable = this.NewIsEconomEnable = platedet.EconomDetectParam.IsEnable;
                }
                if (platedet.EconomDetectParam.__isset.numberFramesToIdleMode)
                {
                    this.NumberFramesToIdleMode = this.NewNumberFramesToIdleMode = platedet.EconomDetectParam.NumberFramesToIdleMode;
                }
                if (platedet.EconomDetectParam.__isset.numberSkipFrameInIdle)
                {
                    this.NumberSkipFrameInIdle = this.NewNumberSkipFrameInIdle = platedet.EconomDetectParam.NumberSkipFrameInIdle;
                }
                if (platedet.EconomDetectParam.__isset.numberSkipFrameInWork)
                {
                    this.NumberSkipFrameInWork = this.NewNumberSkipFrameInWork = platedet.EconomDetectParam.NumberSkipFrameInWork;
                }
            }

            // A plain top-level flag, loaded into both sides.
            if (platedet.__isset.isPlateCommentFromAccessList)
            {
                this.IsPlateCommentFromAccessList = this.NewIsPlateCommentFromAccessList = platedet.IsPlateCommentFromAccessList;
            }
        }


        /// <summary>
        /// True only when all four components are exactly zero; a rectangle with any nonzero
        /// component, however small, is kept as loaded.
        /// </summary>
        protected bool IsDefaultRect(IPR_Rect r)
        {
            return r.X == 0 && r.Y == 0 && r.Width == 0 && r.Height == 0;
        }

        
        //---------------------------------------------------------------------
        // Properties
        //---------------------------------------------------------------------

        public int BoxNumber
        {
            // Current box number, stored in the wrapped object.
            get { return _platedet.BoxNumber; }
            set
            {
                // The early return keeps a repeated assignment from firing BoxNumberEdited and
                // change notifications.
                if (_platedet.BoxNumber == value)
                {
                    return;
                }

                _platedet.BoxNumber = value;
                // The flag compares both sides after the write; the event fires on every effective
                // change whether or not the sides now differ.
                _isBoxNumberEdited = (this.BoxNumber != this.NewBoxNumber);
                InvokeBoxNumberEdited(new EventArgs());
                OnPropertyChanged("BoxNumber");
            }
        }


        /// <summary>
        /// Pending box number; CancelBoxNumber copies the current value back into it.
        /// </summary>
        public int NewBoxNumber
        {
            get { return _newBoxNumber; }
            set
            {
                if (_newBoxNumber == value)
                {
                    return;
                }

                _newBoxNumber = value;
                _isBoxNumberEdited = (this.BoxNumber != this.NewBoxNumber);
                InvokeBoxNumberEdited(new EventArgs());
                OnPropertyChanged("NewBoxNumber");
            }
        }


        /// <summary>
        /// Raised by both box-number setters after each effective change, with this view model as
        /// sender.
        /// </summary>
        public event EventHandler BoxNumberEdited;
        protected void InvokeBoxNumberEdited(EventArgs e)
        {
            // Copying the delegate to a local before the null check keeps a handler removed on
            // another thread between the check and the call from leaving a null delegate to
            // invoke.
            EventHandler handler = BoxNumberEdited;
            if (handler != null)
            {
                handler(this, e);
            }
        }



        /// <summary>
        /// View-state flag with change notification only; it feeds no edited flag.
        /// </summary>
        public bool IsEditRectMode
        {
            get { return _isEditRectMode; }
            set
            {
                if (value == _isEditRectMode)
                {
                    return;
                }

                _isEditRectMode = value;
                OnPropertyChanged("IsEditRectMode");
            }
        }

        /// <summary>
        /// OR of every edited flag except the box number. It is computed on each read, so it needs
        /// no backing field, but a bound view refreshes only when some setter raises its name.
        /// </summary>
        public bool IsNotEqual
        {
            get
            {
                return _isMaxPlateSizeEdited || _isMinPlateSizeEdited || _isIsEnableEdited ||
                        _isRectEdited || _isDetectCountEdited || _isNoDetectCountEdited ||
                        _isDiffCountEdited || _isTwinsCountEdited || _isInDirectionEdited ||
                        _isMinAuthenticCountEdited || _isRemoveFromWorkTimeEdited ||
                        _isIsSingleCarEnableEdited || _isSingleCarRangeEdited ||
                        _isIsExtendedEnableEdited || _isExtendedMarginEdited || _isExtendedFactorEdited
                        || _isExtendedMinAuthenticCountEdited || _isIsEconomEnableEdited || _isNumberFramesToIdleModeEdited
                        || _isNumberSkipFrameInIdleEdited || _isNumberSkipFrameInWorkEdited || _isIsPlateCommentFromAccessListEdited 
                        || _isIsTakeInDirectionEdited || _isIsTakeOutDirectionEdited || _isIsTakeUnknownDirectionEdited;
            }
        }

        /// <summary>
        /// Rectangle-only form of IsNotEqual; both Rect setters raise it.
        /// </summary>
        public bool IsNotEqualRect
        {
            get
            {
                return _isRectEdited;
            }
        }


        public double MaxPlateSize
        {
            get { return _platedet.MaxPlateSize; }
            set
            {
                // Changes smaller than 0.0001 are ignored: moving 0.25 to 0.25005 does nothing,
                // while 0.2502 is written.
                if (Math.Abs(value - _platedet.MaxPlateSize) < 0.0001)
                {
                    return;
                }

                _platedet.MaxPlateSize = value;
                // Same tolerance for the flag: current 0.25 and New 0.2502 differ by 0.0002, so
                // the flag is set.
                _isMaxPlateSizeEdited = (Math.Abs(this.MaxPlateSize - this.NewMaxPlateSize) > 0.0001);
                OnPropertyChanged("MaxPlateSize");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public double NewMaxPlateSize
        {
            get { return _newMaxPlateSize; }
            set
            {
                if (Math.Abs(_newMaxPlateSize - value) < 0.0001)
                {
                    return;
                }

                _newMaxPlateSize = value;
                _isMaxPlateSizeEdited = (Math.Abs(this.MaxPlateSize - this.NewMaxPlateSize) > 0.0001);
                OnPropertyChanged("NewMaxPlateSize");
                // A New max size also changes the derived width and its bad-width check, so those
                // names are raised too; the current-side setter raises neither.
                OnPropertyChanged("NewMaxPlateWidth");
                OnPropertyChanged("IsBadMaxPlateWidth");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Switching this flag either way re-announces all four width-derived properties.
        /// </summary>
        public bool IsElementVideoWidthExist
        {
            get { return _isElementVideoWidthExist; }
            set
            {
                if (value == _isElementVideoWidthExist)
                {
                    return;
                }

                _isElementVideoWidthExist = value;
                OnPropertyChanged("NewMinPlateWidth");
                OnPropertyChanged("IsBadMinPlateWidth");
                OnPropertyChanged("NewMaxPlateWidth");
                OnPropertyChanged("IsBadMaxPlateWidth");
                OnPropertyChanged("IsElementVideoWidthExist");
            }
        }

        public int ElementVideoWidth
        {
            get { return _elementVideoWidth; }
            set
            {
                if (_elementVideoWidth == value)
                {
                    return;
                }

                _elementVideoWidth = value;
                // A nonzero width switches the flag on; a later width of 0 leaves it as it was.
                // The derived widths are raised from the flag's setter, so a second nonzero width
                // with the flag already true raises only ElementVideoWidth.
                if (_elementVideoWidth != 0)
                {
                    this.IsElementVideoWidthExist = true;
                }

                OnPropertyChanged("ElementVideoWidth");
            }
        }

        public bool IsBadMinPlateWidth
        {
            get
            {
                // Uses the clamped width: with ElementVideoWidth 1920 and New min size 0.05, 1920
                // × 0.05 = 96, under 120, so it is bad.
                return this.NewMinPlateWidth < BAD_MIN_PLATESIZE_WIDTH;
            }
        }

        public bool IsBadMaxPlateWidth
        {
            get
            {
                // Same check on the New max size; 1280 × 0.2 = 256 passes.
                return this.NewMaxPlateWidth < BAD_MIN_PLATESIZE_WIDTH;
            }
        }

        public int NewMinPlateWidth
        {
            get
            {
                // The product is truncated toward zero, then floored at 80. Examples: 1920 × 0.1 =
                // 192; 1920 × 0.03 = 57.6 → 57 → 80; a width of 0 gives 0 → 80.
                int ret = (int)(this.ElementVideoWidth * this.NewMinPlateSize);
                if (ret < MIN_PLATESIZE_WIDTH)
                {
                    ret = MIN_PLATESIZE_WIDTH;
                }
                return ret;
            }
        }

        public int NewMaxPlateWidth
        {
            get
            {
                // Same rule as NewMinPlateWidth, applied to the New max size.
                int ret = (int)(this.ElementVideoWidth * this.NewMaxPlateSize);
                if (ret < MIN_PLATESIZE_WIDTH)
                {
                    ret = MIN_PLATESIZE_WIDTH;
                }
                return ret;
            }
        }

        public double MinPlateSize
        {
            get { return _platedet.MinPlateSize; }
            set
            {
                // Same 0.0001 tolerance as the max-size setter.
                if (Math.Abs(value - _platedet.MinPlateSize) < 0.0001)
                {
                    return;
                }
                
                _platedet.MinPlateSize = value;
                _isMinPlateSizeEdited = (Math.Abs(this.MinPlateSize - this.NewMinPlateSize) > 0.0001);
                OnPropertyChanged("MinPlateSize");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public double NewMinPlateSize
        {
            get { return _newMinPlateSize; }
            set
            {
                if (Math.Abs(_newMinPlateSize - value) < 0.0001)
                {
                    return;
                }

                _newMinPlateSize = value;
                _isMinPlateSizeEdited = (Math.Abs(this.MinPlateSize - this.NewMinPlateSize) > 0.0001);
                OnPropertyChanged("NewMinPlateSize");
                // Raises the derived min width and its bad check so a bound indicator follows each
                // edit of the New min size.
                OnPropertyChanged("NewMinPlateWidth");
                OnPropertyChanged("IsBadMinPlateWidth");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool IsEnable
        {
            // Boolean pairs compare exactly and need no tolerance.
            get { return _platedet.IsEnable; }
            set
            {
                if (value == _platedet.IsEnable)
                {
                    return;
                }
                
                _platedet.IsEnable = value;
                _isIsEnableEdited = (this.IsEnable != this.NewIsEnable);
                OnPropertyChanged("IsEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool NewIsEnable
        {
            get { return _newIsEnable; }
            set
            {
                if (this.NewIsEnable == value)
                {
                    return;
                }

                _newIsEnable = value;
                _isIsEnableEdited = (this.IsEnable != this.NewIsEnable);
                OnPropertyChanged("NewIsEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool IsTakeInDirection
        {
            get
            {
                // Membership is read from the wrapped object's list on every access, so the list
                // must exist for this getter and setter.
                return _platedet.TakingDirections.Contains(IPR_PlateDirection.In);
            }
            set
            {
                // Setting adds or removes one entry; the early return keeps the add from inserting
                // a second In when one is already present. Remove drops the first occurrence only.
                bool exists=_platedet.TakingDirections.Contains(IPR_PlateDirection.In);
                if ( value == exists )
                {
                    return;
                }
                if ( value )
                {
                    _platedet.TakingDirections.Add(IPR_PlateDirection.In);
                }
                else
                {
                    _platedet.TakingDirections.Remove(IPR_PlateDirection.In);
                }
                
                _isIsTakeInDirectionEdited = (this.IsTakeInDirection != this.NewIsTakeInDirection);
                OnPropertyChanged("IsTakeInDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }



        public bool NewIsTakeInDirection
        {
            get { return _newIsTakeInDirection; }
            set
            {
                if (this.NewIsTakeInDirection == value)
                {
                    return;
                }

                _newIsTakeInDirection = value;
                // The comparison is made only when the wrapped list exists, since the current-side
                // getter reads it; with no list the flag is set false.
                _isIsTakeInDirectionEdited = _platedet.TakingDirections != null && (this.IsTakeInDirection != this.NewIsTakeInDirection);
                OnPropertyChanged("NewIsTakeInDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool IsTakeOutDirection
        {
            get
            {
                // Out follows the same add and remove rules as In.
                return _platedet.TakingDirections.Contains(IPR_PlateDirection.Out);
            }
            set
            {
                bool exists = _platedet.TakingDirections.Contains(IPR_PlateDirection.Out);
                if (value == exists)
                {
                    return;
                }
                if (value)
                {
                    _platedet.TakingDirections.Add(IPR_PlateDirection.Out);
                }
                else
                {
                    _platedet.TakingDirections.Remove(IPR_PlateDirection.Out);
                }
                
                _isIsTakeOutDirectionEdited = (this.IsTakeOutDirection != this.NewIsTakeOutDirection);
                OnPropertyChanged("IsTakeOutDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool NewIsTakeOutDirection
        {
            get { return _newIsTakeOutDirection; }
            set
            {
                if (this.NewIsTakeOutDirection == value)
                {
                    return;
                }

                _newIsTakeOutDirection = value;
                _isIsTakeOutDirectionEdited = _platedet.TakingDirections != null && (this.IsTakeOutDirection != this.NewIsTakeOutDirection);
                OnPropertyChanged("NewIsTakeOutDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool IsTakeUnknownDirection
        {
            get
            {
                // Unknown follows the same add and remove rules as In.
                return _platedet.TakingDirections.Contains(IPR_PlateDirection.Unknown);
            }
            set
            {
                bool exists = _platedet.TakingDirections.Contains(IPR_PlateDirection.Unknown);
                if (value == exists)
                {
                    return;
                }
                if (value)
                {
                    _platedet.TakingDirections.Add(IPR_PlateDirection.Unknown);
                }
                else
                {
                    _platedet.TakingDirections.Remove(IPR_PlateDirection.Unknown);
                }
                
                _isIsTakeUnknownDirectionEdited = (this.IsTakeUnknownDirection != this.NewIsTakeUnknownDirection);
                OnPropertyChanged("IsTakeUnknownDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool NewIsTakeUnknownDirection
        {
            get { return _newIsTakeUnknownDirection; }
            set
            {
                if (this.NewIsTakeUnknownDirection == value)
                {
                    return;
                }

                _newIsTakeUnknownDirection = value;
                // Same null guard on the wrapped list as the other New direction setters.
                _isIsTakeUnknownDirectionEdited = _platedet.TakingDirections != null && (this.IsTakeUnknownDirection != this.NewIsTakeUnknownDirection);
                OnPropertyChanged("NewIsTakeUnknownDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public Rect Rect
        {
            get { return IPR_RectExtender.ToRect(_platedet.Rect); }
            set
            {
                // No early return: each assignment writes into the existing IPR_Rect and raises
                // notifications even when the value is unchanged. The flag uses exact Rect
                // equality after the write.
                IPR_RectExtender.FromRect(_platedet.Rect, value);
                _isRectEdited = (this.Rect != this.NewRect);
                OnPropertyChanged("Rect");
                OnPropertyChanged("IsNotEqual");
                OnPropertyChanged("IsNotEqualRect");
            }
        }

        public Rect NewRect
        {
            get { return _newRect; }
            set
            {
                // Also unguarded, so CancelToCurrentRect and CancelToCurrent always raise NewRect,
                // IsNotEqual and IsNotEqualRect.
                _newRect = value;
                _isRectEdited = (this.Rect != this.NewRect);
                OnPropertyChanged("NewRect");
                OnPropertyChanged("IsNotEqual");
                OnPropertyChanged("IsNotEqualRect");
            }
        }


        public int MinAuthenticCount
        {
            // Integer pairs from here follow one pattern: exact comparison, an early return on
            // equal values, then the flag recompute and two notifications.
            get { return _platedet.MinAuthenticCount; }
            set
            {
                if (value == _platedet.MinAuthenticCount)
                {
                    return;
                }
                
                _platedet.MinAuthenticCount = value;
                _isMinAuthenticCountEdited = (this.MinAuthenticCount!=this.NewMinAuthenticCount);
                OnPropertyChanged("MinAuthenticCount");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public int NewMinAuthenticCount
        {
            get { return _newMinAuthenticCount; }
            set
            {
                if (value == _newMinAuthenticCount)
                {
                    return;
                }

                _newMinAuthenticCount = value;
                _isMinAuthenticCountEdited = (this.MinAuthenticCount != this.NewMinAuthenticCount);
                OnPropertyChanged("NewMinAuthenticCount");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int DetectCountToDB
        {
            get { return _platedet.DetectCount; }
            set
            {
                if (value == _platedet.DetectCount)
                {
                    return;
                }

                _platedet.DetectCount = value;
                _isDetectCountEdited = (this.DetectCountToDB != this.NewDetectCountToDB);
                OnPropertyChanged("DetectCountToDB");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewDetectCountToDB
        {
            get { return _newDetectCountToDB; }
            set
            {
                if (value == _newDetectCountToDB)
                {
                    return;
                }

                _newDetectCountToDB = value;
                _isDetectCountEdited = (this.DetectCountToDB != this.NewDetectCountToDB);
                OnPropertyChanged("NewDetectCountToDB");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NoDetectCountToDB
        {
            get { return _platedet.NoDetectCount; }
            set
            {
                if (value == _platedet.NoDetectCount)
                {
                    return;
                }

                _platedet.NoDetectCount = value;
                _isNoDetectCountEdited = (this.NoDetectCountToDB != this.NewNoDetectCountToDB);
                OnPropertyChanged("NoDetectCountToDB");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewNoDetectCountToDB
        {
            get { return _newNoDetectCountToDB; }
            set
            {
                if (value == _newNoDetectCountToDB)
                {
                    return;
                }

                _newNoDetectCountToDB = value;
                _isNoDetectCountEdited = (this.NoDetectCountToDB != this.NewNoDetectCountToDB);
                OnPropertyChanged("NewNoDetectCountToDB");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public TimeSpan RemoveFromWorkTime
        {
            // Converts the stored ticks on every read; the setter compares ticks, so assigning 15
            // seconds when 150,000,000 is stored returns early.
            get { return new TimeSpan(_platedet.RemoveFromWorkTime); }
            set
            {
                if (value.Ticks == _platedet.RemoveFromWorkTime)
                {
                    return;
                }

                _platedet.RemoveFromWorkTime = value.Ticks;
                _isRemoveFromWorkTimeEdited = (this.RemoveFromWorkTime != this.NewRemoveFromWorkTime);
                OnPropertyChanged("RemoveFromWorkTime");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public TimeSpan NewRemoveFromWorkTime
        {
            get { return _newRemoveFromWorkTime; }
            set
            {
                // TimeSpan equality compares ticks, so this check agrees with the tick comparison
                // on the current side.
                if (value == _newRemoveFromWorkTime)
                {
                    return;
                }

                _newRemoveFromWorkTime = value;
                _isRemoveFromWorkTimeEdited = (this.RemoveFromWorkTime != this.NewRemoveFromWorkTime);
                OnPropertyChanged("NewRemoveFromWorkTime");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int DiffCount
        {
            get { return _platedet.DiffCount; }
            set
            {
                if (value == _platedet.DiffCount)
                {
                    return;
                }

                _platedet.DiffCount = value;
                _isDiffCountEdited = (this.DiffCount != this.NewDiffCount);
                OnPropertyChanged("DiffCount");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewDiffCount
        {
            get { return _newDiffCount; }
            set
            {
                if (value == _newDiffCount)
                {
                    return;
                }

                _newDiffCount = value;
                _isDiffCountEdited = (this.DiffCount != this.NewDiffCount);
                OnPropertyChanged("NewDiffCount");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public int TwinsCount
        {
            get { return _platedet.TwinsCount; }
            set
            {
                if (value == _platedet.TwinsCount)
                {
                    return;
                }

                _platedet.TwinsCount = value;
                _isTwinsCountEdited = (this.TwinsCount != this.NewTwinsCount);
                OnPropertyChanged("TwinsCount");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewTwinsCount
        {
            get { return _newTwinsCount; }
            set
            {
                if (value == _newTwinsCount)
                {
                    return;
                }

                _newTwinsCount = value;
                _isTwinsCountEdited = (this.TwinsCount != this.NewTwinsCount);
                OnPropertyChanged("NewTwinsCount");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public IPR_InFrameDirecton InDirection
        {
            // Enum pair compared by value, like the integer pairs.
            get { return _platedet.InDirection; }
            set
            {
                if (value == _platedet.InDirection)
                {
                    return;
                }

                _platedet.InDirection = value;
                _isInDirectionEdited = (this.InDirection != this.NewInDirection);
                OnPropertyChanged("InDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public IPR_InFrameDirecton NewInDirection
        {
            get { return _newInDirection; }
            set
            {
                if (value == _newInDirection)
                {
                    return;
                }

                _newInDirection = value;
                _isInDirectionEdited = (this.InDirection != this.NewInDirection);
                OnPropertyChanged("NewInDirection");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsSingleCarEnable
        {
            get { return _platedet.IsSingleCarEnable; }
            set
            {
                if (value == _platedet.IsSingleCarEnable)
                {
                    return;
                }

                _platedet.IsSingleCarEnable = value;
                _isIsSingleCarEnableEdited = (this.IsSingleCarEnable != this.NewIsSingleCarEnable);
                OnPropertyChanged("IsSingleCarEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsSingleCarEnable
        {
            get { return _newIsSingleCarEnable; }
            set
            {
                if (this.NewIsSingleCarEnable == value)
                {
                    return;
                }

                _newIsSingleCarEnable = value;
                _isIsSingleCarEnableEdited = (this.IsSingleCarEnable != this.NewIsSingleCarEnable);
                OnPropertyChanged("NewIsSingleCarEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public int SingleCarRange
        {
            get { return _platedet.SingleCarRange; }
            set
            {
                if ( value == _platedet.SingleCarRange  )
                {
                    return;
                }

                _platedet.SingleCarRange = value;
                _isSingleCarRangeEdited = (this.SingleCarRange != this.NewSingleCarRange);
                OnPropertyChanged("SingleCarRange");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewSingleCarRange
        {
            get { return _newSingleCarRange; }
            set
            {
                if (value == _newSingleCarRange)
                {
                    return;
                }

                _newSingleCarRange = value;
                _isSingleCarRangeEdited = (this.SingleCarRange != this.NewSingleCarRange);
                OnPropertyChanged("NewSingleCarRange");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsExtendedEnable
        {
            get
            {
                // With no nested object the current extended state reads as false, so a New value
                // of true counts as a pending edit.
                if (_platedet.ExtDetectParam == null)
                {
                    return false;
                }
                return _platedet.ExtDetectParam.IsEnable;
            }
            set
            {
                // Writing any extended setting creates the nested object in _platedet first, even
                // when the value then turns out equal and the setter returns early.
                if (_platedet.ExtDetectParam == null)
                {
                    _platedet.ExtDetectParam = new IPR_ExtendedPlateDetect();
                }
                if (value == this._platedet.ExtDetectParam.IsEnable)
                {
                    return;
                }

                _platedet.ExtDetectParam.IsEnable = value;
                _isIsExtendedEnableEdited = (this.IsExtendedEnable != this.NewIsExtendedEnable);
                OnPropertyChanged("IsExtendedEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool NewIsExtendedEnable
        {
            get { return _newIsExtendedEnable; }
            set
            {
                if (this.NewIsExtendedEnable == value)
                {
                    return;
                }

                _newIsExtendedEnable = value;
                _isIsExtendedEnableEdited = (this.IsExtendedEnable != this.NewIsExtendedEnable);
                OnPropertyChanged("NewIsExtendedEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int ExtendedMargin
        {
            get
            {
                // Reads 0 while the nested object is missing; the setter uses the same lazy
                // creation as IsExtendedEnable.
                if (_platedet.ExtDetectParam == null)
                {
                    return 0;
                }
                return _platedet.ExtDetectParam.Margin;
            }
            set
            {
                if (_platedet.ExtDetectParam == null)
                {
                    _platedet.ExtDetectParam = new IPR_ExtendedPlateDetect();
                }
                if (value == this._platedet.ExtDetectParam.Margin)
                {
                    return;
                }

                _platedet.ExtDetectParam.Margin = value;
                _isExtendedMarginEdited = (this.ExtendedMargin != this.NewExtendedMargin);
                OnPropertyChanged("ExtendedMargin");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewExtendedMargin
        {
            get { return _newExtendedMargin; }
            set
            {
                if (this.NewExtendedMargin == value)
                {
                    return;
                }

                _newExtendedMargin = value;
                _isExtendedMarginEdited = (this.ExtendedMargin != this.NewExtendedMargin);
                OnPropertyChanged("NewExtendedMargin");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public double ExtendedFactor
        {
            get
            {
                if (_platedet.ExtDetectParam == null)
                {
                    return 0;
                }
                return _platedet.ExtDetectParam.Factor;
            }
            set
            {
                if (_platedet.ExtDetectParam == null)
                {
                    _platedet.ExtDetectParam = new IPR_ExtendedPlateDetect();
                }
                // Uses the 0.0001 tolerance like the plate sizes: 1.5 against 1.50005 is treated
                // as equal.
                if (Math.Abs(value - this._platedet.ExtDetectParam.Factor) < 0.0001)
                {
                    return;
                }

                _platedet.ExtDetectParam.Factor = value;
                _isExtendedFactorEdited = (Math.Abs(this.ExtendedFactor - this.NewExtendedFactor) > 0.0001);
                OnPropertyChanged("ExtendedFactor");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public double NewExtendedFactor
        {
            get { return _newExtendedFactor; }
            set
            {
                if (Math.Abs(value - this.NewExtendedFactor) < 0.0001)
                {
                    return;
                }

                _newExtendedFactor = value;
                _isExtendedFactorEdited = (Math.Abs(this.ExtendedFactor - this.NewExtendedFactor) > 0.0001);
                OnPropertyChanged("NewExtendedFactor");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public int ExtendedMinAuthenticCount
        {
            get
            {
                // Reads 0 while the nested object is missing; the setter creates it on first
                // write.
                if (_platedet.ExtDetectParam == null)
                {
                    return 0;
                }
                return _platedet.ExtDetectParam.MinAuthenticCount;
            }
            set
            {
                if (_platedet.ExtDetectParam == null)
                {
                    _platedet.ExtDetectParam = new IPR_ExtendedPlateDetect();
                }
                if (value == this._platedet.ExtDetectParam.MinAuthenticCount)
                {
                    return;
                }

                _platedet.ExtDetectParam.MinAuthenticCount = value;
                _isExtendedMinAuthenticCountEdited = (this.ExtendedMinAuthenticCount != this.NewExtendedMinAuthenticCount);
                OnPropertyChanged("ExtendedMinAuthenticCount");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewExtendedMinAuthenticCount
        {
            get { return _newExtendedMinAuthenticCount; }
            set
            {
                if (this.NewExtendedMinAuthenticCount == value)
                {
                    return;
                }

                _newExtendedMinAuthenticCount = value;
                _isExtendedMinAuthenticCountEdited = (this.ExtendedMinAuthenticCount != this.NewExtendedMinAuthenticCount);
                OnPropertyChanged("NewExtendedMinAuthenticCount");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool IsEconomEnable
        {
            get
            {
                // Econom state reads false until the nested object exists; any econom setter
                // creates it on first write.
                if (_platedet.EconomDetectParam == null)
                {
                    return false;
                }
                return _platedet.EconomDetectParam.IsEnable;
            }
            set
            {
                if (_platedet.EconomDetectParam == null)
                {
                    _platedet.EconomDetectParam = new IPR_EconomPlateDetect();
                }
                if (value == this._platedet.EconomDetectParam.IsEnable)
                {
                    return;
                }

                _platedet.EconomDetectParam.IsEnable = value;
                _isIsEconomEnableEdited = (this.IsEconomEnable != this.NewIsEconomEnable);
                OnPropertyChanged("IsEconomEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool NewIsEconomEnable
        {
            get { return _newIsEconomEnable; }
            set
            {
                if (_newIsEconomEnable==value)
                {
                    return;
                }

                _newIsEconomEnable = value;
                _isIsEconomEnableEdited = (this.IsEconomEnable != this.NewIsEconomEnable);
                OnPropertyChanged("NewIsEconomEnable");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NumberFramesToIdleMode
        {
            get
            {
                // Reads 0 while EconomDetectParam is missing; the three econom counters share that
                // one nested object.
                if (_platedet.EconomDetectParam == null)
                {
                    return 0;
                }
                return _platedet.EconomDetectParam.NumberFramesToIdleMode;
            }
            set
            {
                if (_platedet.EconomDetectParam == null)
                {
                    _platedet.EconomDetectParam = new IPR_EconomPlateDetect();
                }
                if (value == this._platedet.EconomDetectParam.NumberFramesToIdleMode)
                {
                    return;
                }

                _platedet.EconomDetectParam.NumberFramesToIdleMode = value;
                _isNumberFramesToIdleModeEdited = (this.NumberFramesToIdleMode != this.NewNumberFramesToIdleMode);
                OnPropertyChanged("NumberFramesToIdleMode");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewNumberFramesToIdleMode
        {
            get { return _newNumberFramesToIdleMode; }
            set
            {
                if (_newNumberFramesToIdleMode == value)
                {
                    return;
                }

                _newNumberFramesToIdleMode = value;
                _isNumberFramesToIdleModeEdited = (this.NumberFramesToIdleMode != this.NewNumberFramesToIdleMode);
                OnPropertyChanged("NewNumberFramesToIdleMode");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NumberSkipFrameInIdle
        {
            get
            {
                if (_platedet.EconomDetectParam == null)
                {
                    return 0;
                }
                return _platedet.EconomDetectParam.NumberSkipFrameInIdle;
            }
            set
            {
                if (_platedet.EconomDetectParam == null)
                {
                    _platedet.EconomDetectParam = new IPR_EconomPlateDetect();
                }
                if (value == this._platedet.EconomDetectParam.NumberSkipFrameInIdle)
                {
                    return;
                }

                _platedet.EconomDetectParam.NumberSkipFrameInIdle = value;
                _isNumberSkipFrameInIdleEdited = (this.NumberSkipFrameInIdle != this.NewNumberSkipFrameInIdle);
                OnPropertyChanged("NumberSkipFrameInIdle");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewNumberSkipFrameInIdle
        {
            get { return _newNumberSkipFrameInIdle; }
            set
            {
                if (_newNumberSkipFrameInIdle == value)
                {
                    return;
                }

                _newNumberSkipFrameInIdle = value;
                _isNumberSkipFrameInIdleEdited = (this.NumberSkipFrameInIdle != this.NewNumberSkipFrameInIdle);
                OnPropertyChanged("NewNumberSkipFrameInIdle");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NumberSkipFrameInWork
        {
            get
            {
                if (_platedet.EconomDetectParam == null)
                {
                    return 0;
                }
                return _platedet.EconomDetectParam.NumberSkipFrameInWork;
            }
            set
            {
                if (_platedet.EconomDetectParam == null)
                {
                    _platedet.EconomDetectParam = new IPR_EconomPlateDetect();
                }
                if (value == this._platedet.EconomDetectParam.NumberSkipFrameInWork)
                {
                    return;
                }

                _platedet.EconomDetectParam.NumberSkipFrameInWork = value;
                _isNumberSkipFrameInWorkEdited = (this.NumberSkipFrameInWork != this.NewNumberSkipFrameInWork);
                OnPropertyChanged("NumberSkipFrameInWork");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public int NewNumberSkipFrameInWork
        {
            get { return _newNumberSkipFrameInWork; }
            set
            {
                if (_newNumberSkipFrameInWork == value)
                {
                    return;
                }

                _newNumberSkipFrameInWork = value;
                _isNumberSkipFrameInWorkEdited = (this.NumberSkipFrameInWork != this.NewNumberSkipFrameInWork);
                OnPropertyChanged("NewNumberSkipFrameInWork");
                OnPropertyChanged("IsNotEqual");
            }
        }

        public bool IsPlateCommentFromAccessList
        {
            get
            {
                // Top-level boolean with no nested object, so it needs no null handling.
                return _platedet.IsPlateCommentFromAccessList;
            }
            set
            {
                if (value == this._platedet.IsPlateCommentFromAccessList)
                {
                    return;
                }

                _platedet.IsPlateCommentFromAccessList = value;
                _isIsPlateCommentFromAccessListEdited = (this.IsPlateCommentFromAccessList != this.NewIsPlateCommentFromAccessList);
                OnPropertyChanged("IsPlateCommentFromAccessList");
                OnPropertyChanged("IsNotEqual");
            }
        }


        public bool NewIsPlateCommentFromAccessList
        {
            get
            {
                return _newIsPlateCommentFromAccessList;
            }
            set
            {
                if (_newIsPlateCommentFromAccessList == value)
                {
                    return;
                }

                _newIsPlateCommentFromAccessList = value;
                _isIsPlateCommentFromAccessListEdited = (this.IsPlateCommentFromAccessList != this.NewIsPlateCommentFromAccessList);
                OnPropertyChanged("NewIsPlateCommentFromAccessList");
                OnPropertyChanged("IsNotEqual");
            }
        }

        /// <summary>
        /// Created on first read and cached, so bindings reuse one instance.
        /// </summary>
        DelegateCommand _cancelToCurrentCommand;
        public ICommand CancelToCurrentCommand
        {
            get
            {
                if (_cancelToCurrentCommand == null)
                {
                    _cancelToCurrentCommand = new DelegateCommand(CancelToCurrent);
                }
                return _cancelToCurrentCommand;
            }
        }


        /// <summary>
        /// Copies every current value into its New counterpart, each through its setter, so each
        /// edited flag is recomputed as false. The box number is excluded.
        /// </summary>
        public void CancelToCurrent()
        {
            this.NewIsEnable = this.IsEnable;
            this.NewMaxPlateSize = this.MaxPlateSize;
            this.NewMinPlateSize = this.MinPlateSize;
            this.NewRect = this.Rect;
            // The direction getters read the wrapped list, so the three directions are reset only
            // when it exists.
            if (_platedet.TakingDirections != null)
            {
                this.NewIsTakeInDirection = this.IsTakeInDirection;
                this.NewIsTakeOutDirection = this.IsTakeOutDirection;
                this.NewIsTakeUnknownDirection = this.IsTakeUnknownDirection;
            }
            this.NewMinAuthenticCount = this.MinAuthenticCount;
            this.NewDetectCountToDB = this.DetectCountToDB;
            this.NewNoDetectCountToDB = this.NoDetectCountToDB;
            this.NewRemoveFromWorkTime = this.RemoveFromWorkTime;
            this.NewDiffCount = this.DiffCount;
            this.NewTwinsCount = this.TwinsCount;
            this.NewInDirection = this.InDirection;
            this.NewIsSingleCarEnable = this.IsSingleCarEnable;
            this.NewSingleCarRange = this.SingleCarRange;
            this.NewIsExtendedEnable = this.IsExtendedEnable;
            this.NewExtendedMargin = this.ExtendedMargin;
            this.NewExtendedFactor = this.ExtendedFactor;
            this.NewExtendedMinAuthenticCount = this.ExtendedMinAuthenticCount;
            this.NewIsEconomEnable = this.IsEconomEnable;
            this.NewNumberFramesToIdleMode = this.NumberFramesToIdleMode;
            this.NewNumberSkipFrameInIdle = this.NumberSkipFrameInIdle;
            this.NewNumberSkipFrameInWork = this.NumberSkipFrameInWork;
            this.NewIsPlateCommentFromAccessList = this.IsPlateCommentFromAccessList;
            // A final explicit notification, raised regardless of which setters above returned
            // early.
            OnPropertyChanged("IsNotEqual");
        }


        /// <summary>
        /// Resets only the box number, through its setter, which fires BoxNumberEdited when the
        /// value actually changes.
        /// </summary>
        public void CancelBoxNumber()
        {
            this.NewBoxNumber = this.BoxNumber;
        }

        /// <summary>
        /// Created lazily and cached like CancelToCurrentCommand.
        /// </summary>
        DelegateCommand _cancelToCurrentRectCommand;
        public ICommand CancelToCurrentRectCommand
        {
            get
            {
                if (_cancelToCurrentRectCommand == null)
                {
                    _cancelToCurrentRectCommand = new DelegateCommand(CancelToCurrentRect);
                }
                return _cancelToCurrentRectCommand;
            }
        }

        /// <summary>
        /// Resets only the rectangle; the other pending values stay as they are.
        /// </summary>
        public void CancelToCurrentRect()
        {
            this.NewRect = this.Rect;
            OnPropertyChanged("IsNotEqual");
            OnPropertyChanged("IsNotEqualRect");
        }


        /// <summary>
        /// Created lazily and cached like the other commands.
        /// </summary>
        DelegateCommand _setToDefaultExtendedCommand;
        public ICommand SetToDefaultExtendedCommand
        {
            get
            {
                if (_setToDefaultExtendedCommand == null)
                {
                    _setToDefaultExtendedCommand = new DelegateCommand(SetToDefaultExtended);
                }
                return _setToDefaultExtendedCommand;
            }
        }


        /// <summary>
        /// Fills New values with fixed presets while leaving current values untouched, so each
        /// preset that differs from its current value becomes a pending edit visible through
        /// IsNotEqual. Plate sizes, rectangle, directions, the minimum authentic counts and the
        /// econom settings are left as they were.
        /// </summary>
        public void SetToDefaultExtended()
        {
            this.NewDetectCountToDB = 30;
            this.NewNoDetectCountToDB = 40;
            // 15 seconds, which ToIPR sends as 150,000,000 ticks.
            this.NewRemoveFromWorkTime = new TimeSpan(0, 0, 15);
            this.NewDiffCount = 1;
            this.NewTwinsCount = 2;
            this.NewIsSingleCarEnable = true;
            this.NewSingleCarRange = 100;
            this.NewIsExtendedEnable = true;
            this.NewExtendedMargin = 15;
            this.NewExtendedFactor = 1.5;
            // Raised explicitly whether or not any preset changed a value.
            OnPropertyChanged("IsNotEqual");
        }

    }
}
