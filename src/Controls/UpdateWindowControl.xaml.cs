using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls
{
    /// <summary>
    /// New version window content: versions, what is new, and the download page button.
    /// </summary>
    public partial class UpdateWindowControl : UserControl
    {
        public UpdateWindowControl()
        {
            InitializeComponent();
        }
    }
}
