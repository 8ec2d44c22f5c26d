/*
 * This add view for a user group copies the text typed in its PasswordBox into the UserVM nested
 * in its IPR_UserGroupAddVM.
 */
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Users {
    public partial class IPR_UserGroupAddControl : UserControl {
        public IPR_UserGroupAddControl() {
            InitializeComponent();
        }

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
        }

        /// <summary>
        /// Nothing is written unless DataContext is an IPR_UserGroupAddVM.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is IPR_UserGroupAddVM vm)
                vm.UserVM.Password = ((PasswordBox)sender).Password;
        }
    }
}
