/*
 * Code-behind for a user-group view. It has no logic of its own beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Users {
    /// <summary>
    /// Interaction logic for IPR_UserGroupControl.xaml
    /// </summary>
    public partial class IPR_UserGroupControl : UserControl {
        public IPR_UserGroupControl() {
            InitializeComponent();
        }
    }
}
