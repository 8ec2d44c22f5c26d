/*
 * Specializes the device view model for network devices. Init requires the network part with its
 * Info and Param, and wraps Param in a parameter view model whose IsNotEqualChanged feeds the
 * shared IsNotEqual refresh. The Info properties are read-only to outside code and are filled by
 * Load. ParamVM carries the editable connection values, and ToIPR, CancelToCurrent and IsNotEqual
 * each combine it with the base class behavior.
 */
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.ViewModels.ExecutingDevice.Params;
using PrideTo.IPRecord.Main.ViewModels.IPRThriftInterfaces;
using System;

namespace PrideTo.IPRecord.Main.ViewModels.ExecutingDevice
{
    public class NetworkDeviceVM : ExecutingDeviceBaseVM
    {
        public NetworkDeviceVM(IPR_ExecutingDeviceBase execdevice, ServerClientVM server)
            : base(execdevice, server)
        {
        }



        /// <summary>
        /// Throws for a missing network part, Info or Param. This lets the Info property getters
        /// dereference _ipr.Network.Info without checks.
        /// </summary>
        protected override void Init(IPR_ExecutingDeviceBase execdevice)
        {
            base.Init(execdevice);

            if (execdevice.Network == null)
                throw new ArgumentNullException("execdevice.Network");

            if (execdevice.Network.Info == null)
                throw new ArgumentNullException("execdevice.Network.Info");

            if (execdevice.Network.Param == null)
                throw new ArgumentNullException("execdevice.Network.Param");

            ParamVM = new IPR_NetworkDeviceParamVM(execdevice.Network.Param);
            ParamVM.IsNotEqualChanged += new EventHandler(OnIsNotEqualChange);
        }


        /// <summary>
        /// Typed through the abstract base, so only Load, ToIPR, CancelToCurrent and IsNotEqual are
        /// used from here.
        /// </summary>
        public LoadToIPRAbstract<IPR_NetworkDeviceParam> ParamVM { get; protected set; }


        public string Firmware
        {
            get { return _ipr.Network.Info.Firmware; }
            protected set
            {
                if (_ipr.Network.Info.Firmware == value)
                    return;

                _ipr.Network.Info.Firmware = value;
                OnPropertyChanged("Firmware");
            }
        }
        public string Macadress
        {
            get { return _ipr.Network.Info.Macadress; }
            protected set
            {
                if (_ipr.Network.Info.Macadress == value)
                    return;

                _ipr.Network.Info.Macadress = value;
                OnPropertyChanged("Macadress");
            }
        }
        public string Manufacturer
        {
            get { return _ipr.Network.Info.Manufacturer; }
            protected set
            {
                if (_ipr.Network.Info.Manufacturer == value)
                    return;

                _ipr.Network.Info.Manufacturer = value;
                OnPropertyChanged("Manufacturer");
            }
        }
        public string Model
        {
            get { return _ipr.Network.Info.Model; }
            protected set
            {
                if (_ipr.Network.Info.Model == value)
                    return;

                _ipr.Network.Info.Model = value;
                OnPropertyChanged("Model");
            }
        }
        public string Serial
        {
            get { return _ipr.Network.Info.Serial; }
            protected set
            {
                if (_ipr.Network.Info.Serial == value)
                    return;

                _ipr.Network.Info.Serial = value;
                OnPropertyChanged("Serial");
            }
        }
        public string Version
        {
            get { return _ipr.Network.Info.Version; }
            protected set
            {
                if (_ipr.Network.Info.Version == value)
                    return;

                _ipr.Network.Info.Version = value;
                OnPropertyChanged("Version");
            }
        }



        /// <summary>
        /// Hides the base ModelType. Code holding an ExecutingDeviceBaseVM gets the boxed value
        /// from GetModelType, while code holding a NetworkDeviceVM gets this enum directly.
        /// </summary>
        public IPR_EDNetworkModel ModelType
        {
            get { return _ipr.Network.Model; }
            protected set
            {
                if (_ipr.Network.Model == value)
                    return;

                _ipr.Network.Model = value;
                OnPropertyChanged("ModelType");
            }
        }


        /// <summary>
        /// The base fields load first. Loading stops if the network part is not marked as set. The
        /// Info fields are copied together when info is set, and each setter raises a change only
        /// for a value that differs.
        /// </summary>
        public override void Load(IPR_ExecutingDeviceBase execdevice)
        {
            base.Load(execdevice);

            if (!execdevice.__isset.network)
                return;


            if (execdevice.Network.__isset.model)
                ModelType = execdevice.Network.Model;


            if (execdevice.Network.__isset.info)
            {
                Macadress = execdevice.Network.Info.Macadress;
                Manufacturer = execdevice.Network.Info.Manufacturer;
                Model = execdevice.Network.Info.Model;
                Version = execdevice.Network.Info.Version;
                Firmware = execdevice.Network.Info.Firmware;
                Serial = execdevice.Network.Info.Serial;
            }

            if (execdevice.Network.__isset.param)
                ParamVM.Load(execdevice.Network.Param);
        }

        /// <summary>
        /// The network part of the request carries only Param; Model and Info are left unset.
        /// </summary>
        public override IPR_ExecutingDeviceBase ToIPR(bool onlyChanges)
        {
            var ipr = base.ToIPR(onlyChanges);
            ipr.Network = new IPR_NetworkDevice();
            ipr.Network.Param = ParamVM.ToIPR(onlyChanges);
            return ipr;
        }
        /// <summary>
        /// ParamVM is reset before the base, so the base's final IsNotEqualRefresh already sees the
        /// reset parameters.
        /// </summary>
        public override void CancelToCurrent()
        {
            ParamVM.CancelToCurrent();
            base.CancelToCurrent();
        }

        public override bool IsNotEqual
        {
            get
            {
                return (base.IsNotEqual || ParamVM.IsNotEqual);
            }
        }

        protected override object GetModelType()
        {
            // Returns null when the network part is absent; otherwise returns the model as a boxed
            // value.
            return _ipr.Network?.Model;
        }
    }
}
