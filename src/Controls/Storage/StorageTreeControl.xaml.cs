using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Storage {
    public partial class StorageTreeControl : UserControl {
        public StorageTreeControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Invoked during <see cref="trStorageList_Loaded"/> event. Focuses on first item in navigation panel.
        /// </summary>
        private void trStorageList_Loaded(object sender, RoutedEventArgs e) {
            SelectTreeViewItemIfNotSelected();
        }

        /// <summary>
        /// Selects first item in navigation panel if there is no current selection.
        /// </summary>
        private void SelectTreeViewItemIfNotSelected() {
            // Acts only when nothing is selected, so reloading the view keeps the user's choice.
            // Any data context other than GeneralViewModel is ignored.
            if (trStorageList.SelectedItem == null && DataContext is GeneralViewModel) {
                // The path holds just the first connected server; it is null when none is
                // connected.
                var selectedItems = new List<object> {
                    (DataContext as GeneralViewModel)
                    .MainVM.ServerClientListOnlyConnected.FirstOrDefault()};
                HelperFunc.SelectTreeViewItem(trStorageList, selectedItems);
            }
        }
    }
}
