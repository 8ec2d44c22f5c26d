/*
 * Builds the main window. It creates the general, configuration, archive and plate-reader pages
 * once, and on load hosts each in its own Frame inside a tab, then selects the tab saved in the
 * general page's GeneralViewModel. The selection handler writes the chosen tab back into that view
 * model's GeneralViewState, and the window handles its own dragging, maximizing and closing.
 * FullScreenToWindowStyleConverter maps a bool to a window style for bindings.
 */
using PrideTo.IPRecord.Main.ViewModels;
using PrideTo.IPRecord.Main.ViewModels.Other;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PrideTo.IPRecord.Main.Controls;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.Views
{
    /// <summary>
    /// Логика взаимодействия для MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            // The pages are created here and kept in properties, so Window_Loaded places these
            // same instances into the tabs.
            ConfigPageObj = new ConfigPage();
            GeneralPageObj = new GeneralPage();
            ArchivePageObj = new ArchivePage();
            PlateReaderPageObj = new PlateReaderPage();
        }

        private void OnNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Refresh requests are cancelled; every other navigation mode passes through
            // unchanged.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh)
            {
                // cancel the Navigation
                e.Cancel = true;
            }
        }

        //Системная общая страница приёма видеопотока
        public GeneralPage GeneralPageObj { get; set; }

        //Системная страница конфигурации
        public ConfigPage ConfigPageObj { get; set; }

        //Системная страница просмотра архива
        public ArchivePage ArchivePageObj { get; set; }

        //Системная страница распознания номеров
        public PlateReaderPage PlateReaderPageObj { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var generalVM = this.GeneralPageObj.DataContext as GeneralViewModel;
            // Without a GeneralViewModel the method returns before it sets the icon or puts any
            // page into a tab.
            if (generalVM == null)
                return;

            this.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Images/Icons/IPVideoRecord.ico", UriKind.RelativeOrAbsolute));

            //Приём видеопотока - первая закладка
            var frame = new Frame();
            // A WPF Page can only be hosted by a Frame or a navigation window, so each page is
            // wrapped in a new Frame instead of being set as tab content directly.
            frame.Content = this.GeneralPageObj;
            this.TabItemSurveillance.Content = frame;

            //Архив - вторая закладка
            frame = new Frame();
            frame.Content = this.ArchivePageObj;
            this.TabItemArchiveView.Content = frame;

            //Страница распознання номерных знаков
            frame = new Frame();
            frame.Content = this.PlateReaderPageObj;
            this.TabItemPlateReader.Content = frame;

            //Конфиг - четвёртая закладка
            frame = new Frame();
            frame.Content = this.ConfigPageObj;
            this.TabItemConfiguration.Content = frame;

            // The saved startup state picks the first visible tab, and any value not listed falls
            // back to the configuration tab.
            switch (generalVM.StartupGeneralViewState)
            {
                case EGeneralViewState.SURVEILLANCE:
                    this.TabItemSurveillance.IsSelected = true;
                    break;
                case EGeneralViewState.ARCHIVE:
                    this.TabItemArchiveView.IsSelected = true;
                    break;
                case EGeneralViewState.CONFIG:
                    this.TabItemConfiguration.IsSelected = true;
                    break;
                case EGeneralViewState.PLATEREADER:
                    this.TabItemPlateReader.IsSelected = true;
                    break;
                default:
                    this.TabItemConfiguration.IsSelected = true;
                    break;
            }

        }

        private void HelpButton1_Click(object sender, RoutedEventArgs e)
        {
            ShowHttpHelpClass.ShowHome();
        }

        private void CloseWindowButton1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TabAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which is the case when this runs
            // from a left-button-down event.
            DragMove();
        }

        private void TabAll_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Any state other than Normal, including Minimized, goes back to Normal; only Normal
            // maximizes.
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }

        }

        private void NormalMaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void TabAll_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Reads which tab is selected instead of using e, so repeated calls just write the
            // same state again. With one tab selected, only one of the assignments applies.
            if (!(GeneralPageObj.DataContext is GeneralViewModel))
                return;

            var generalVM = GeneralPageObj.DataContext as GeneralViewModel;

            if (this.TabItemArchiveView.IsSelected)
                generalVM.GeneralViewState = EGeneralViewState.ARCHIVE;
            if (this.TabItemConfiguration.IsSelected)
                generalVM.GeneralViewState = EGeneralViewState.CONFIG;
            if (this.TabItemSurveillance.IsSelected)
                generalVM.GeneralViewState = EGeneralViewState.SURVEILLANCE;
            if (this.TabItemPlateReader.IsSelected)
                generalVM.GeneralViewState = EGeneralViewState.PLATEREADER;

        }
    }

    public class FullScreenToWindowStyleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if value is null or not a bool. False gives a borderless
            // window and true gives a standard single border.
            if (!(bool)value)
                return WindowStyle.None;
            return WindowStyle.SingleBorderWindow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way conversion is supported, so a binding that writes back would hit this
            // exception.
            throw new NotSupportedException();
        }
    }
}
