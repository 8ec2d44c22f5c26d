using PrideTo.IPRecord.Main.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Child nodes of a server in ConfigPage's TreeServerList: its cameras, user groups, video and plate-reader items, following each list.
    /// </summary>
    public class ServerNodesConverter : ConverterBase
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as ServerClientVM;
            if (s == null)
                return null;
            return new CompositeCollection
            {
                new CollectionContainer { Collection = s.CommonDeviceList },
                new CollectionContainer { Collection = s.ServerUserGroupList },
                new CollectionContainer { Collection = s.VideoSurveillanceTreeViewItemsList },
                new CollectionContainer { Collection = s.PlateReaderTreeViewItemsList }
            };
        }
    }
}
