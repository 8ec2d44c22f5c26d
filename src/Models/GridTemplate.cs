/*
 * Describes a saved viewing layout. A GridTemplate owns a list of GridTemplateItem cells, and each
 * cell names a server by Guid and a device by string ID, along with its size, zoom, aspect setting
 * and the display names of both.
 */
using System;
using System.Collections.Generic;

namespace PrideTo.IPRecord.Main.Models
{
    public class GridTemplateItem
    {
        public Guid Server_ID { get; set; }
        public string Device_ID { get; set; }
        public int Size { get; set; }
        public double ZoomLevel { get; set; }
        public double ZoomOffset01X { get; set; }
        public double ZoomOffset01Y { get; set; }
        public bool KeepAspectRatio { get; set; }

        public string ServerDisplayName { get; set; }
        public string DeviceDisplayName { get; set; }


        public GridTemplateItem()
        {
            this.ZoomLevel = 1;
            this.ZoomOffset01X = 0;
            this.ZoomOffset01Y = 0;
            this.KeepAspectRatio = true;
        }
    }

    public class GridTemplate
    {
        public bool IsServer { get; set; }
        public string DisplayName { get; set; }
        public Guid ID { get; set; }
        public List<GridTemplateItem> ItemList { get; set; }


        /// <summary>
        /// Starts with an empty, non-null item list, so callers can add cells at once. A fresh Guid
        /// is drawn on each construction, so templates built this way get distinct IDs unless ID is
        /// assigned later.
        /// </summary>
        public GridTemplate()
        {
            this.ItemList = new List<GridTemplateItem>();
            this.DisplayName = Properties.Resources.DefaultNewTemplateName;
            this.ID = Guid.NewGuid();
            this.IsServer = false;
        }
    }
}
