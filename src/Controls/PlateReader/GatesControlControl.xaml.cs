using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.PlateReader
{
    /// <summary>
    /// Gate control window content: the gates of each connected server with an open button.
    /// </summary>
    public partial class GatesControlControl : UserControl
    {
        public GatesControlControl()
        {
            InitializeComponent();
        }
    }
}
