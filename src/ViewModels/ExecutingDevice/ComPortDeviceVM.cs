/*
 * Wraps the com-port part of an executing-device record held by the base view model. It exposes
 * the record's model and port info as bindable properties and hands the editable parameters to a
 * nested parameter view model. Init requires the com-port record, its info and its param to be
 * present, so every getter below can read through them. Load copies only the sections flagged as
 * set in an incoming record. ToIPR sends back only the parameters, and the change state combines
 * the base's state with the parameter view model's.
 */
using System;
using System.Windows.Controls;


using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Params;

using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.IPRThrift;
namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice
{
    public class ComPortDeviceVM : ExecutingDeviceBaseVM
    {
        public ComPortDeviceVM(IPR_ExecutingDeviceBase execdevice, ServerClientVM server)
            : base(execdevice, server)
        { }


        /// <summary>
        /// Runs base initialisation first, then throws ArgumentNullException if any of the three
        /// nested parts is null. The getters below dereference _ipr.Comport.Info without checks, so
        /// these checks stop them from throwing later instead.
        /// </summary>
        override protected void Init(IPR_ExecutingDeviceBase execdevice)
        {
            base.Init(execdevice);
            if (execdevice.Comport == null)
            {
                throw new System.ArgumentNullException("execdevice.Comport");
            }
            if (execdevice.Comport.Info == null)
            {
                throw new System.ArgumentNullException("execdevice.Comport.Info");
            }
            if (execdevice.Comport.Param == null)
            {
                throw new System.ArgumentNullException("execdevice.Comport.Param");
            }
            ParamVM = new IPR_ComPortDeviceParamVM(execdevice.Comport.Param);
            // This subscription forwards parameter edits to this view model's own change handler.
            // That way a difference in the parameters alone still reaches IsNotEqual.
            ParamVM.IsNotEqualChanged += OnIsNotEqualChange;
        }

        public LoadToIPRAbstract<IPR_ComPortDeviceParam> ParamVM { get; protected set; }

        /// <summary>
        /// Reads and writes the underlying record directly. The setter returns early on an equal
        /// value, so no PropertyChanged is raised for a no-op assignment. Every info property below
        /// follows the same pattern.
        /// </summary>
        public IPR_EDCOMPortModel ModelType
        {
            get
            {
                return _ipr.Comport.Model;
            }
            protected set
            {
                if (_ipr.Comport.Model == value)
                { return; }
                _ipr.Comport.Model = value;
                OnPropertyChanged("ModelType");
            }
        }

        public string Description
        {
            get
            {
                return _ipr.Comport.Info.Description;
            }
            protected set
            {
                if (_ipr.Comport.Info.Description == value)
                { return; }
                _ipr.Comport.Info.Description = value;
                OnPropertyChanged("Description");
            }
        }

        public string Manufacturer
        {
            get
            {
                return _ipr.Comport.Info.Manufacturer;
            }
            protected set
            {
                if (_ipr.Comport.Info.Manufacturer == value)
                { return; }
                _ipr.Comport.Info.Manufacturer = value;
                OnPropertyChanged("Manufacturer");
            }
        }

        public string PortName
        {
            get
            {
                return _ipr.Comport.Info.PortName;
            }
            protected set
            {
                if (_ipr.Comport.Info.PortName == value)
                { return; }
                _ipr.Comport.Info.PortName = value;
                OnPropertyChanged("PortName");
            }
        }

        public int ProductIdentifier
        {
            get
            {
                return _ipr.Comport.Info.ProductIdentifier;
            }
            protected set
            {
                if (_ipr.Comport.Info.ProductIdentifier == value)
                { return; }
                _ipr.Comport.Info.ProductIdentifier = value;
                OnPropertyChanged("ProductIdentifier");
            }
        }

        public int VendorIdentifier
        {
            get
            {
                return _ipr.Comport.Info.VendorIdentifier;
            }
            protected set
            {
                if (_ipr.Comport.Info.VendorIdentifier == value)
                { return; }
                _ipr.Comport.Info.VendorIdentifier = value;
                OnPropertyChanged("VendorIdentifier");
            }
        }

        public string SerialNumber
        {
            get
            {
                return _ipr.Comport.Info.SerialNumber;
            }
            protected set
            {
                if (_ipr.Comport.Info.SerialNumber == value)
                { return; }
                _ipr.Comport.Info.SerialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        /// <summary>
        /// Treats the incoming record as a partial update. Without a com-port section only the base
        /// load runs. Within that section, model, info and param are each applied only when their
        /// set-flag is on. Going through the property setters raises PropertyChanged only for
        /// values that actually changed.
        /// </summary>
        override public void Load(IPR_ExecutingDeviceBase execdevice)
        {
            base.Load(execdevice);
            if (!execdevice.__isset.comport)
            {
                return;
            }
            if (execdevice.Comport.__isset.model)
            {
                ModelType = execdevice.Comport.Model;
            }
            if (execdevice.Comport.__isset.info)
            {
                Description = execdevice.Comport.Info.Description;
                Manufacturer = execdevice.Comport.Info.Manufacturer;
                PortName = execdevice.Comport.Info.PortName;
                ProductIdentifier = execdevice.Comport.Info.ProductIdentifier;
                SerialNumber = execdevice.Comport.Info.SerialNumber;
                VendorIdentifier = execdevice.Comport.Info.VendorIdentifier;
            }
            if (execdevice.Comport.__isset.param)
            {
                ParamVM.Load(execdevice.Comport.Param);
            }
        }

        /// <summary>
        /// The new com-port record is filled with Param only. Model and info stay unset here, so
        /// only the parameter edits travel back through this method.
        /// </summary>
        public override IPR_ExecutingDeviceBase ToIPR(bool onlyChanges)
        {
            var ipr = base.ToIPR(onlyChanges);
            ipr.Comport = new IPR_ComPortDevice();
            ipr.Comport.Param = ParamVM.ToIPR(onlyChanges);
            return ipr;
        }

        /// <summary>
        /// Reverts the nested parameter edits before the base fields are rolled back.
        /// </summary>
        public override void CancelToCurrent()
        {
            ParamVM.CancelToCurrent();
            base.CancelToCurrent();
        }

        /// <summary>
        /// True when either the base fields or the parameter view model differ from their loaded
        /// values.
        /// </summary>
        public override bool IsNotEqual
        {
            get
            {
                return base.IsNotEqual || ParamVM.IsNotEqual;
            }
        }

        /// <summary>
        /// The null-conditional returns null instead of throwing when the com-port record is
        /// absent.
        /// </summary>
        override protected Object GetModelType()
        {
            return _ipr.Comport?.Model;
        }
    }
}
