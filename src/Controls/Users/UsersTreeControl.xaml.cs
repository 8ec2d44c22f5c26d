using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Users {
    /// <summary>
    /// Interaction logic for UsersTreeControl.xaml
    /// </summary>
    public partial class UsersTreeControl : UserControl {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UsersTreeControl() {
            InitializeComponent();
        }

        /// <summary>
        /// Invoked during <see cref="trUserGroupList_Loaded"/> event. Focuses on first item in navigation panel.
        /// </summary>
        private void trUserGroupList_Loaded(object sender, RoutedEventArgs e) {
            SelectTreeViewItemIfNotSelected();
        }

        /// <summary>
        /// Selects first item in navigation panel if there is no current selection.
        /// </summary>
        private void SelectTreeViewItemIfNotSelected() {
            // Acts only when nothing is selected, so a later load never overrides the user's
            // choice. Any data context other than GeneralViewModel is ignored.
            if (trUserGroupList.SelectedItem == null && DataContext is GeneralViewModel) {
                // The path holds just the first connected server; it is null when no server is
                // connected.
                var selectedItems = new List<object> {
                    (DataContext as GeneralViewModel)
                    .MainVM.ServerClientListOnlyConnected.FirstOrDefault()};
                HelperFunc.SelectTreeViewItem(trUserGroupList, selectedItems);
            }
        }
    }
}
