using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.Users {
    public partial class IPR_UserGroupAddControl : UserControl {
        /// <summary>
        /// Only loads the XAML markup; this class sets no data context itself.
        /// </summary>
        public IPR_UserGroupAddControl() {
            InitializeComponent();
        }

        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
        }
    }
}
