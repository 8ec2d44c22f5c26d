using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Логика взаимодействия для PlateReaderPage.xaml
    /// </summary>
    public partial class PlateReaderPage : Page
    {
        /// <summary>
        /// Built entirely from its XAML. MainView hosts it in the plate recognition tab.
        /// </summary>
        public PlateReaderPage()
        {
            InitializeComponent();
        }
    }
}
