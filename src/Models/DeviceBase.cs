/*
 * Holds the settings of one recording device as plain read-write properties: identity, connection
 * string and mode, protocol, RTSP addresses, ports, credentials, per-server enable and active
 * flags, record mode, and the schedule and storage-group IDs it refers to. Nothing here checks the
 * values or links them to each other; other code reads and writes them directly.
 */
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System;

namespace PrideTo.IPRecord.Main.Models
{
    public class DeviceBase
    {
        public IPR_DeviceMotionDetect DeviceMotionDetect { get; set; }
        public IPR_ProtocolType Protocol { get; set; }
        public string DisplayName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; } //номер модели
        public string Version { get; set; } // версия железа
        public string Firmware { get; set; } //версия ПО
        public string Login { get; set; }
        public string Pass { get; set; }
        public bool IsUseDefaultAuth { get; set; }
        public string ID { get; set; }
        public bool IsFileLoop { get; set; }
        public string ConnectStr { get; set; }
        public IPR_ConnectionMode ConnectMode { get; set; }
        public string RtspUrl { get; set; }
        public string RtspUrl_2 { get; set; }
        public string OnvifRtspUrl_2 { get; set; }
        public int Port { get; set; }
        public int RTSPPort { get; set; }
        public string Macadress { get; set; }
        public bool IsFound { get; set; }
        public bool IsEnabledFirstOnServer { get; set; }
        public bool IsEnabledSecondOnServer { get; set; }
        public bool IsActiveFirst { get; set; }
        public bool IsActiveSecond { get; set; }
        public bool IsConstantRecord { get; set; }
        public IPR_DeviceRecordMode RecordMode { get; set; }  

        public string ScheduleID { get; set; }
        public string GroupStorageID { get; set; }

        public int Priority { get; set; }

        /// <summary>
        /// Gives a new device a localized default name, ONVIF protocol, direct connection and file
        /// looping on. Both ports start at 0 and Manufacturer and Model start as empty strings.
        /// Every other string, such as Login, Pass and RtspUrl, stays null until it is set.
        /// </summary>
        public DeviceBase()
        {
            this.DisplayName = Properties.Resources.DefaultNewCameraName;

            this.Port = 0;
            this.RTSPPort = 0;
            this.Manufacturer = "";
            this.Model = "";
            this.IsUseDefaultAuth = false;
            this.ConnectMode = IPR_ConnectionMode.DIRECT;
            this.IsFileLoop = true;

            this.Protocol = IPR_ProtocolType.ONVIF;
        }
    }
}
