/*
 * Code-behind for the server-add page: pressing Enter in either the connection-string box or the
 * port box starts ServerClientBaseVM.AsyncSearch, if DataContext is of that type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.PageControls
{
    /// <summary>
    /// Interaction logic for ServerAddControl.xaml
    /// </summary>
    public partial class ServerAddControl : UserControl
    {
        public ServerAddControl()
        {
            InitializeComponent();
        }

        private void connectstrbox_OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && DataContext is ServerClientBaseVM)
            {
                (DataContext as ServerClientBaseVM).AsyncSearch();
            }
        }

        /// <summary>
        /// Repeats the connection-string handler so that Enter works from whichever field holds
        /// focus.
        /// </summary>
        private void PortBox1_OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && DataContext is ServerClientBaseVM)
            {
                (DataContext as ServerClientBaseVM).AsyncSearch();
            }
        }
    }
}
