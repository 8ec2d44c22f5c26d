/*
 * When the schedule panel loads with nothing selected in trScheduleList, this selects the first
 * connected ServerClientVM and its first schedule. HelperFunc.SelectTreeViewItem receives them as
 * a path, the server or client first and then its schedule.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Schedule {
    /// <summary>
    /// Interaction logic for ScheduleControl.xaml
    /// </summary>
    public partial class ScheduleControl : UserControl {
        public ScheduleControl() {
            InitializeComponent();
        }
        
        private void DockPanel_Loaded(object sender, RoutedEventArgs e) {
            SelectTreeViewItemIfNotSelected();
        }

        private void SelectTreeViewItemIfNotSelected() {
            // The check on SelectedItem keeps a later Loaded event from overriding the user's own
            // selection.
            if (trScheduleList.SelectedItem == null && DataContext is GeneralViewModel) {
                var selectedItems = new List<object>();
                var serverClientVM = (DataContext as GeneralViewModel).MainVM.ServerClientListOnlyConnected.OfType<ServerClientVM>().FirstOrDefault();
                // If no connected entry is a ServerClientVM, nothing is selected.
                if (serverClientVM == null) return;
                selectedItems.Add(serverClientVM); //server or client
                // When ScheduleList is empty, FirstOrDefault adds null as the second path entry.
                selectedItems.Add(serverClientVM.ScheduleList.FirstOrDefault()); //first schedule item
                HelperFunc.SelectTreeViewItem(trScheduleList, selectedItems);
            }
        }
    }
}
