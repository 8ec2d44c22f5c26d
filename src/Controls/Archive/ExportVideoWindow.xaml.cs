/*
 * Dialog window for exporting video; its one piece of logic lets the user pick a destination
 * folder and stores it as the export path.
 */
using NLog;
using System.Windows;
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.Controls.Archive
{
    /// <summary>
    /// Interaction logic for ExportVideoWindow.xaml
    /// </summary>
    public partial class ExportVideoWindow : Window
    {
        public ExportVideoWindow()
        {
            this.InitializeComponent();
        }

        private void ButtonCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonSelectPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The folder browser opens at the current path text.
            folderBrowserDialog.SelectedPath = textBoxPath1.Text;
            // The path is saved only when the user confirms and the window is bound to an
            // ArchiveViewerVM.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                this.DataContext is ArchiveViewerVM)
            {
                (this.DataContext as ArchiveViewerVM).GeneralVM.MainVM.MainExport.ExportPath = folderBrowserDialog.SelectedPath;
            }
        }
    }
}
