using System.Windows;

namespace PrideTo.IPRecord.Main.Controls.TextOverDesktop {
    /// <summary>
    /// Interaction logic for TextOverDesktopWindow.xaml
    /// </summary>
    public partial class TextOverDesktopWindow : Window {
        /// <summary>
        /// Only loads the XAML markup; the overlay text is shown in TextOver.
        /// </summary>
        public TextOverDesktopWindow() {
            InitializeComponent();
        }
    }
}
