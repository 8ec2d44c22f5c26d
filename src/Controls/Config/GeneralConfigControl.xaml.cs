/*
 * Lets the user pick the screenshot folder through a folder browser that opens at the path
 * currently shown in textBoxPath1. The choice is written to the main view model's ScreenshotPath
 * only when the dialog returns OK and the DataContext is a GeneralViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Config
{
    /// <summary>
    /// Interaction logic for GeneralConfigControl.xaml
    /// </summary>
    public partial class GeneralConfigControl : System.Windows.Controls.UserControl
    {
        public GeneralConfigControl()
        {
            InitializeComponent();
        }

        private void ButtonSelectPath_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog
            {
                SelectedPath = textBoxPath1.Text
            };
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            if (DataContext is GeneralViewModel vm)
            {
                vm.MainVM.ScreenshotPath = dialog.SelectedPath;
            }
        }
    }
}
