/*
 * Stores one server connection entry. Members without XmlIgnore, such as port, connection string,
 * display name, ID, user, color, reconnect type and the list of device IDs with plate rectangles
 * shown, can be written by XmlSerializer. The connection-state flags, IP and Host are marked
 * XmlIgnore and so exist only in memory.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;

namespace PrideTo.IPRecord.Main.Models
{
    public class ServerClient
    {
        
        [XmlIgnore]
        public bool IsLoaded { get; set; }
        [XmlIgnore]
        public bool IsLocal { get; set; }
        [XmlIgnore]
        public bool IsConnected { get; set;}
        [XmlIgnore]
        public bool InConnecting { get; set; }
        [XmlIgnore]
        public bool IsAutorized { get; set; }
        [XmlIgnore]
        public bool IsFound { get; set; }

        public int Port { get; set; }
        [XmlIgnore]
        public string IP { get; set; }
        [XmlIgnore]
        public string Host { get; set; }
        public string ConnectStr { get; set; }
        public string DisplayName { get; set; }

        public Guid ID { get; set; }

        public User User { get; set; }

        public ServerClient()
        {
            this.DisplayName = "Новый сервер";
            // Hard-codes the same number as the DefaultServerPort setting's default value instead
            // of reading it from Settings.
            this.Port = 9460;
            this.User = new User("admin", "admin");

            this.DevicesWithShowedPlateRect = new List<string>();
        }

        public Color Color { get; set; }

        public EServerReconnectType ServerReconnectType = EServerReconnectType.OnLoad;

        public List<String> DevicesWithShowedPlateRect { get; set; }
    }
}
