using PrideTo.IPRecord.Main.Controls.OtherWindows;

namespace PrideTo.IPRecord.Main.Helpers
{
    /// <summary>
    /// Keeps the one help window: ShowHome opens it, or brings it forward, at the home page; Close closes it.
    /// </summary>
    public static class ShowHttpHelpClass
    {
        public const string HomeURI = "http://vendor.example/";

        private static HttpHelpWindow _window;

        public static void ShowHome()
        {
            if (_window == null)
            {
                _window = new HttpHelpWindow();
                _window.Closed += (sender, e) => _window = null;
                _window.Show();
            }
            _window.Navigate(HomeURI);
            _window.Activate();
        }

        public static void Close()
        {
            if (_window != null)
                _window.Close();
        }
    }
}
