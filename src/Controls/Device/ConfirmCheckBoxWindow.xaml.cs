/*
 * Builds and shows a confirmation window whose OK or Cancel answer and check box state are read
 * from the returned instance after it closes. Show fills in the text and check box and attaches
 * the window to whichever application window is active. It then either runs the window modally or
 * pumps a nested dispatcher loop until the Closed event. OkButton_Click sets Result before
 * closing, while any other way of closing keeps the default Cancel.
 */
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PrideTo.IPRecord.Main.Controls.Device
{
    /// <summary>
    /// Confirmation with OK/Cancel and an optional check box; Show returns once the window is closed.
    /// </summary>
    public partial class ConfirmCheckBoxWindow : Window
    {
        public ConfirmCheckBoxWindow()
        {
            InitializeComponent();
        }

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;

        public bool IsChecked
        {
            get { return ConfirmCheckBox.IsChecked == true; }
        }

        /// <summary>
        /// Modal blocks the other windows; otherwise they stay usable while the caller waits for the answer.
        /// </summary>
        public static ConfirmCheckBoxWindow Show(string message, string caption, string checkBoxText, bool isChecked, bool isShowCheckBox, bool isModal)
        {
            var wnd = new ConfirmCheckBoxWindow { Title = caption };
            wnd.MessageText.Text = message;
            wnd.ConfirmCheckBox.Content = checkBoxText;
            wnd.ConfirmCheckBox.IsChecked = isChecked;
            wnd.ConfirmCheckBox.Visibility = isShowCheckBox ? Visibility.Visible : Visibility.Collapsed;
            // An owned window stays above its owner; with no active window the dialog is centered
            // on the screen instead.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (owner != null)
                wnd.Owner = owner;
            else
                wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (isModal)
            {
                wnd.ShowDialog();
            }
            else
            {
                var frame = new DispatcherFrame();
                wnd.Closed += (s, e) => frame.Continue = false;
                wnd.Show();
                // PushFrame keeps handling input and rendering for all windows and returns once
                // Closed sets Continue to false, so the code after it sees the final Result and
                // IsChecked.
                Dispatcher.PushFrame(frame);
            }
            return wnd;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
