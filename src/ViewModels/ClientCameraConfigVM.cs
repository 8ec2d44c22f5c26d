/*
 * Holds per-camera client settings and wraps them as bindable properties. ClientCameraConfig is a
 * plain set of fields keyed by CamID. ClientCameraConfigVM stores a reference to one config object
 * and writes each property straight into it. It then asks the device's server to save the whole
 * config list and raises a change notification. Edits are therefore visible to anything else
 * holding the same config object. Setters return early, without saving or notifying, when the
 * value is unchanged.
 */
using System;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class ClientCameraConfig
    {
        public String CamID;
        public Boolean IsWindowEnabled;
        public Boolean IsCarMonitoring;
        /// <summary>
        /// The three direction flags start as true while the other booleans default to false, so a
        /// freshly created config has every direction flag set.
        /// </summary>
        public Boolean IsWindowUnknownDir = true;
        public Boolean IsWindowInDir = true;
        public Boolean IsWindowOutDir = true; 
        public Boolean TriggerSoundNewPlate;
        public Boolean TriggerSpeakingNewPlate;
        /// <summary>
        /// Starts as an empty string rather than null, so the bound text has a string value from
        /// the start.
        /// </summary>
        public String TriggerSpeekingNewPlateText = "";
        public ClientCameraConfig()
        { }
        public ClientCameraConfig(String id) { CamID = id; }
    }
    public class ClientCameraConfigVM : ViewModelBaseNoDisposable
    {
        protected DeviceVM _device = null;
        protected ClientCameraConfig _config = null;
        /// <summary>
        /// Both arguments are required, and a null for either throws. This lets every setter use
        /// _config and Device.Server without further checks. The config is checked and stored
        /// before the device is checked.
        /// </summary>
        public ClientCameraConfigVM(ClientCameraConfig config,DeviceVM device)
        {
            if (config == null) throw new ArgumentNullException("config");
            _config = config;

            if (device == null) throw new ArgumentNullException("device");
            _device = device;
        }
        public DeviceVM Device { get { return _device; } }
        public ClientCameraConfig Config {get{return _config;}}
        public Boolean IsWindowEnabled
        {
            get
            {
                return _config.IsWindowEnabled;
            }
            set
            {
                // Assigning the value the field already holds returns here, so it neither triggers
                // a save nor raises a notification.
                if (_config.IsWindowEnabled == value) return;
                _config.IsWindowEnabled = value;
                // The field is updated before this call so the saved list includes the new value.
                // The server saves its full list, not just this camera, on each single change.
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("IsWindowEnabled");
            }
        }
        public Boolean IsWindowUnknownDir
        {
            get
            {
                return _config.IsWindowUnknownDir;
            }
            set
            {
                if (_config.IsWindowUnknownDir == value) return;
                _config.IsWindowUnknownDir = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("IsWindowUnknownDir");
            }
        }
        public Boolean IsWindowInDir
        {
            get
            {
                return _config.IsWindowInDir;
            }
            set
            {
                if (_config.IsWindowInDir == value) return;
                _config.IsWindowInDir = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("IsWindowInDir");
            }
        }
        public Boolean IsWindowOutDir
        {
            get
            {
                return _config.IsWindowOutDir;
            }
            set
            {
                if (_config.IsWindowOutDir == value) return;
                _config.IsWindowOutDir = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("IsWindowOutDir");
            }
        }
        public Boolean IsCarMonitoring
        {
            get
            {
                return _config.IsCarMonitoring;
            }
            set
            {
                // Same guard-update-save-notify order as the other setters; only the notified
                // property name differs.
                if (_config.IsCarMonitoring == value) return;
                _config.IsCarMonitoring = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("IsInDirectionForCarMonitoring");
            }
        }
        public Boolean TriggerSoundNewPlate
        {
            get
            {
                return _config.TriggerSoundNewPlate;
            }
            set
            {
                if (_config.TriggerSoundNewPlate == value) return;
                _config.TriggerSoundNewPlate = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("TriggerSoundNewPlate");
            }
        }
        public Boolean TriggerSpeakingNewPlate
        {
            get
            {
                return _config.TriggerSpeakingNewPlate;
            }
            set
            {
                if (_config.TriggerSpeakingNewPlate == value) return;
                _config.TriggerSpeakingNewPlate = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("TriggerSpeakingNewPlate");
            }
        }
        public String TriggerSpeekingNewPlateText
        {
            get
            {
                return _config.TriggerSpeekingNewPlateText;
            }
            set
            {
                // Strings are compared by value, so re-assigning identical text, or null when the
                // field is already null, returns without saving.
                if (_config.TriggerSpeekingNewPlateText == value) return;
                _config.TriggerSpeekingNewPlateText = value;
                Device.Server.SaveClientCameraConfigList();
                OnPropertyChanged("TriggerSpeekingNewPlateText");
            }
        }

    }
}
