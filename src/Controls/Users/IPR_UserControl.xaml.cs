/*
 * Passes the text of the PasswordBox into IPR_UserVM.Password, because PasswordBox.Password cannot
 * be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Users {
    /// <summary>
    /// Interaction logic for IPR_UserControl.xaml
    /// </summary>
    public partial class IPR_UserControl : UserControl {
        public IPR_UserControl() {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            // With any other DataContext the change is ignored.
            if (DataContext is IPR_UserVM vm)
                vm.Password = ((PasswordBox)sender).Password;
        }
    }
}
