/*
 * Code-behind that asks the user for a CSV file name and passes it to the PlateReaderVM set as
 * DataContext, for import or export.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PrideTo.IPRecord.Main.ViewModels.PlateReader;

namespace PrideTo.IPRecord.Main.Controls.PlateReader
{
    /// <summary>
    /// Access list of a plate reader: its numbers, adding, changing, and import and export of CSV files.
    /// </summary>
    public partial class AccessListControl : UserControl
    {
        public AccessListControl()
        {
            InitializeComponent();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|Все файлы (*.*)|*.*" };
            // The dialog opens only when DataContext is a PlateReaderVM, and the view model is
            // called only when the user confirms a file.
            if (DataContext is PlateReaderVM reader && dialog.ShowDialog() == true)
                reader.ImportPlateAccessListFromFile(dialog.FileName);
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // DefaultExt appends .csv when the user types a name without an extension.
            var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", DefaultExt = ".csv" };
            if (DataContext is PlateReaderVM reader && dialog.ShowDialog() == true)
                reader.ExportPlateAccessListToFile(dialog.FileName);
        }
    }
}
