/*
 * Code-behind for the user-edit page: password-box events update the UserVM in DataContext. Key
 * presses and opening the context menu clear User.IsBase64HashPass, and every password change is
 * copied into Pass.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.Main.ViewModels;
using PasswordBox = System.Windows.Controls.PasswordBox;

namespace PrideTo.IPRecord.Main.Controls.PageControls
{
    /// <summary>
    /// Interaction logic for UserEditControl.xaml
    /// </summary>
    public partial class UserEditControl : UserControl
    {
        public UserEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every key press, including keys that do not change the text, so merely focusing
        /// and typing clears the flag.
        /// </summary>
        private void PasswordBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is UserVM)
            {
                (DataContext as UserVM).User.IsBase64HashPass = false;
            }
        }

        /// <summary>
        /// Covers context-menu actions such as paste, which do not raise a key event.
        /// </summary>
        private void PasswordBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (DataContext is UserVM)
            {
                (DataContext as UserVM).User.IsBase64HashPass = false;
            }
        }

        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so it is copied
        /// into Pass by hand on each change.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is UserVM)
            {
                (DataContext as UserVM).Pass = (sender as PasswordBox).Password;
            }
        }
    }
}
