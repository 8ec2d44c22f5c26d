/*
 * A user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.Device
{
  /// <summary>
  /// DeviceBorderBaseControl.xaml 的交互逻辑
  /// </summary>
  public partial class DeviceBorderBaseControl : UserControl
  {
    public DeviceBorderBaseControl()
    {
      InitializeComponent();
    }
  }
}
