/*
 * A toast notification window that closes itself as soon as any mouse button is pressed over it.
 */
using System.Windows;
using System.Windows.Input;

namespace PrideTo.IPRecord.Main.Controls.ToastNotification {
    /// <summary>
    /// Interaction logic for ToastWindow.xaml
    /// </summary>
    public partial class ToastWindow : Window {
        public ToastWindow() {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            Close();
        }
    }
}
