using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Логика взаимодействия для ArchivePage.xaml
    /// </summary>
    public partial class ArchivePage : Page
    {
        /// <summary>
        /// Built entirely from its XAML. MainView hosts it in the archive tab.
        /// </summary>
        public ArchivePage()
        {
            InitializeComponent();
        }
    }
}
