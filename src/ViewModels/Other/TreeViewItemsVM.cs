/*
 * Declares tree node view models, each a subclass of TreeViewItemVM built from a name, an image
 * path and a ServerClientVM that are passed straight to the base constructor.
 * TreeViewItemWithItemsVM adds a child collection that raises a change notice when replaced, and
 * the archive and schedule nodes reuse it unchanged. Most other nodes add nothing beyond their own
 * type. The grid template, plate export and transport monitoring nodes let the server be omitted
 * and set IsClient to true.
 */
using System.Collections;
using System.Collections.Generic;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Xps.Packaging;
using System.Printing;

namespace PrideTo.IPRecord.Main.ViewModels.Other
{
    #region TreeViewItemsVM

    public class TreeViewItemWithItemsVM : TreeViewItemVM
    {
        /// <summary>
        /// Any enumerable is accepted, null included; only the reference is held.
        /// </summary>
        private IEnumerable items;

        public TreeViewItemWithItemsVM(string name, string imagepath, ServerClientVM server, IEnumerable items) : base(name, imagepath, server)
        {
            // Goes through the setter, so a non-null collection raises a notice for Items; null
            // matches the unset field and returns early.
            Items = items;
        }

        public IEnumerable Items 
        { 
            get 
            {
                return items;
            }
            set
            {
                // Compared by reference, so assigning the same collection again sends no notice,
                // and changes inside the collection are not reported here.
                if (value == items)
                    return;
                
                items = value;
                OnPropertyChanged("Items");
            }
        }
    }

    public class TreeViewItemArchivesVM : TreeViewItemWithItemsVM
    {
        public TreeViewItemArchivesVM(string name, string imagepath, ServerClientVM server, IEnumerable items) : base(name, imagepath, server, items)
        {
        }
    }

    /// <summary>
    /// Adds no members and differs from TreeViewItemArchivesVM only in its type.
    /// </summary>
    public class TreeViewItemSchedulesVM : TreeViewItemWithItemsVM
    {
        public TreeViewItemSchedulesVM(string name, string imagepath, ServerClientVM server, IEnumerable items) : base(name, imagepath, server, items)
        {
        }
    }

    public class TreeViewItemGridTemplatesVM : TreeViewItemVM
    {
        /// <summary>
        /// Server defaults to null here, whereas the nodes below without IsClient require it.
        /// </summary>
        public TreeViewItemGridTemplatesVM(string name, string imagepath, ServerClientVM server = null) : base(name, imagepath, server)
        {
            // Set after the base constructor has run, so this value replaces any the base
            // assigned.
            IsClient = true;
        }
    }

    public class TreeViewItemAccessListVM : TreeViewItemVM
    {
        public TreeViewItemAccessListVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemAccessTypesVM : TreeViewItemVM
    {

        public TreeViewItemAccessTypesVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewAllowWindowVM : TreeViewItemVM
    {
        public TreeViewAllowWindowVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemGatesVM : TreeViewItemVM
    {
        public TreeViewItemGatesVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemExecutingDevicesVM : TreeViewItemVM
    {
        public TreeViewItemExecutingDevicesVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemGeneralTriggersVM : TreeViewItemVM
    {
        public TreeViewItemGeneralTriggersVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemSMTPOptionsVM : TreeViewItemVM
    {
        public TreeViewItemSMTPOptionsVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemWebmoikaVM : TreeViewItemVM
    {

        public TreeViewItemWebmoikaVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemMoyamoikaVM : TreeViewItemVM
    {
        public TreeViewItemMoyamoikaVM(string name, string imagepath, ServerClientVM server) : base(name, imagepath, server)
        {
        }
    }

    public class TreeViewItemPlateExportVM : TreeViewItemVM
    {
        /// <summary>
        /// Follows the grid templates node: the server is optional, and IsClient is set after base
        /// construction.
        /// </summary>
        public TreeViewItemPlateExportVM(string name, string imagepath, ServerClientVM server = null) : base(name, imagepath, server)
        {
            IsClient = true;
        }
    }

    public class TreeViewItemTransportMonitoringVM : TreeViewItemVM
    {
        /// <summary>
        /// Same pattern again: an optional server, with IsClient forced to true once the base
        /// constructor has finished.
        /// </summary>
        public TreeViewItemTransportMonitoringVM(string name, string imagepath, ServerClientVM server = null) : base(name, imagepath, server)
        {
            IsClient = true;
        }
    }

    #endregion  
}
