/*
 * A user control whose constructor only loads its XAML-defined layout, with no further behaviour
 * in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrideTo.IPRecord.Main.Controls.Device.Editor
{
  /// <summary>
  /// Interaction logic for PlateRectEditor.xaml
  /// </summary>
  public partial class PlateRectEditor : UserControl
  {
    public PlateRectEditor()
    {
      InitializeComponent();
    }
  }
}
