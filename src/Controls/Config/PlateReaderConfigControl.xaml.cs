/*
 * Moves the plate reader settings tree to a chosen node. PageNavigate takes a TreeViewItemVM,
 * builds the path from that item's Server down to the item, and passes it to
 * HelperFunc.SelectTreeViewItem to select it; any other object is ignored.
 */
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.Other;
using System.Collections.Generic;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.Controls.Config
{
    /// <summary>
    /// Interaction logic for PlateReaderConfigControl.xaml
    /// </summary>
    public partial class PlateReaderConfigControl : UserControl
    {
        public PlateReaderConfigControl()
        {
            InitializeComponent();
        }

        public void PageNavigate(object destObj)
        {
            if (destObj is TreeViewItemVM vm)
            {
                var list = new List<object>
                {
                    vm.Server,
                    vm
                };

                HelperFunc.SelectTreeViewItem(this.trPlateReaderConfig, list);
            }
        }
    }
}
