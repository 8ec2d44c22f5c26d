using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.Users {
    /// <summary>
    /// Interaction logic for IPR_PrivilegeControl.xaml
    /// </summary>
    public partial class IPR_PrivilegeControl : UserControl {
        /// <summary>
        /// Only loads the XAML markup; this class does no other setup.
        /// </summary>
        public IPR_PrivilegeControl() {
            InitializeComponent();
        }
    }
}
