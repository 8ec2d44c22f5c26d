/*
 * Code-behind for the general page: the constructor only loads the XAML, and the Loaded handler
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Логика взаимодействия для GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : Page
    {
        public GeneralPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
