using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace PrideTo.IPRecord.Main.Controls.Activation {
    /// <summary>
    /// Логика взаимодействия для GetHWCodeWindow.xaml
    /// </summary>
    public partial class GetHWCodeWindow : Window {

        public GetHWCodeWindow() {
            InitializeComponent();
        }
        //Обработчик на гиперссылку, ссылающуюся на e-mail
        private void OnMailNavigate(object sender, RequestNavigateEventArgs e) {
            // The URI from the hyperlink is passed to the shell, which opens the default handler
            // for its scheme, such as a mail client for mailto.
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops the hyperlink from also navigating inside the
            // window.
            e.Handled = true;
        }
    }
}
