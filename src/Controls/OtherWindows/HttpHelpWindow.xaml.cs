/*
 * Hosts a web browser control with an address box and back, forward, go and home actions. Pressing
 * Return in the address box, or running the go-to-page command, calls Navigate with the typed
 * text. Every navigation writes its target back into the address box. The browser's history
 * decides whether back and forward are enabled, both through the command handlers and through the
 * IsEnabled values set after each navigation.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using PrideTo.IPRecord.Main.Helpers;

namespace PrideTo.IPRecord.Main.Controls.OtherWindows {
    /// <summary>
    /// HttpHelpWindow.xaml
    /// </summary>
    public partial class HttpHelpWindow : Window {
        public HttpHelpWindow() {
            InitializeComponent();
        }


        private void txtUrl_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                Navigate(txtUrl.Text);
            }
        }
        private void wbSample_Navigating(object sender, NavigatingCancelEventArgs e) {
            // The address about to load is written into the box whether it came from typed text, a
            // history step or a link inside the page.
            txtUrl.Text = e.Uri.OriginalString;
        }


        /// <summary>
        /// Back and Forward commands report CanExecute from the history, and these IsEnabled values
        /// reflect it too.
        /// </summary>
        private void wbSample_Navigated(object sender, NavigationEventArgs e) {
            btnBack1.IsEnabled = wbSample.CanGoBack;
            btnForward1.IsEnabled = wbSample.CanGoForward;
        }

        private void BrowseBack_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // The null check covers CanExecute queries that come before the browser field is set.
            e.CanExecute = (wbSample != null) && wbSample.CanGoBack;
        }

        private void BrowseBack_Executed(object sender, ExecutedRoutedEventArgs e) {
            wbSample.GoBack();
        }


        private void BrowseForward_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = (wbSample != null) && wbSample.CanGoForward;
        }

        private void BrowseForward_Executed(object sender, ExecutedRoutedEventArgs e) {
            wbSample.GoForward();
        }


        private void GoToPage_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void GoToPage_Executed(object sender, ExecutedRoutedEventArgs e) {
            Navigate(txtUrl.Text);
        }


        /// <summary>
        /// An exception from the browser is traced as a warning and swallowed, so a bad address
        /// leaves the current page in place.
        /// </summary>
        public void Navigate(String address) {
            try {
                wbSample.Navigate(address);
            } catch (Exception e) {
                Trace.TraceWarning(e.Message);
            }
        }

        private void btnHome1_Click(object sender, RoutedEventArgs e) {
            // The home address comes from ShowHttpHelpClass and goes through the same guarded
            // Navigate.
            Navigate(ShowHttpHelpClass.HomeURI);
        }
    }
}
