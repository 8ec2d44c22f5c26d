/*
 * Code-behind for a storage-group add view that only loads its XAML.
 */
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.Storage {
    public partial class GroupStorageAddControl : UserControl {
        public GroupStorageAddControl() {
            InitializeComponent();
        }
    }
}
