using System.Windows;

namespace PrideTo.IPRecord.Main.Controls.Report
{
    /// <summary>
    /// Report export settings of a ReportVM, and the export button.
    /// </summary>
    public partial class PlateSearchReportConfigWindow : Window
    {
        public PlateSearchReportConfigWindow()
        {
            InitializeComponent();
        }
    }
}
