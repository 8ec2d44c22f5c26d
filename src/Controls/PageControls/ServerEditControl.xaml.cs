/*
 * Code-behind for the server-edit page, working against a ServerClientVM held in DataContext. It
 * restarts the server on request and lets the user pick an export folder that is written to
 * ExportServerDataVM.ExportDataPath. It also holds a filter helper for collection views.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using PrideTo.IPRecord.Main.ViewModels;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace PrideTo.IPRecord.Main.Controls.PageControls
{
    /// <summary>
    /// Interaction logic for ServerEditControl.xaml
    /// </summary>
    public partial class ServerEditControl : System.Windows.Controls.UserControl
    {
        public ServerEditControl()
        {
            InitializeComponent();
        }

        private void ButtonRestartServerClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored unless DataContext is a ServerClientVM.
            if (DataContext is ServerClientVM)
            {
                var basevm = (DataContext as ServerClientVM);
                basevm.AsyncRestartServer();
            }
        }

        /// <summary>
        /// Replaces the default view's filter with one that keeps string items containing the
        /// phrase, using the case-sensitive String.Contains. A null or empty phrase removes the
        /// filter and shows every item. For example, the phrase "cam" keeps "cam1" but drops
        /// "Cam1". The cast throws for items that are not strings.
        /// </summary>
        private void FilterItems(object source, string searchPhrase)
        {
            var view = CollectionViewSource.GetDefaultView(source);
            if (string.IsNullOrEmpty(searchPhrase))
            {
                view.Filter = null;
                return;
            }
            view.Filter = o =>
            {
                string name = (string)o;
                if (name == null)
                {
                    return false;
                }
                return name.Contains(searchPhrase);
            };
        }

        private void ButtonSelectPath_Click(object sender, RoutedEventArgs e)
        {
            var folderDialog = new FolderBrowserDialog();
            // Starts the WinForms folder dialog at the path already shown, so an unchanged
            // confirmation writes back the same folder.
            folderDialog.SelectedPath = tbExportPath.Text;
            DialogResult result = folderDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The path is stored on the view model instead of tbExportPath, so it reaches the
                // box only through its binding.
                if (DataContext is ServerClientVM)
                {
                    ((DataContext as ServerClientVM).ExportServerDataVM).ExportDataPath = folderDialog.SelectedPath;
                }
            }
        }
    }
}
