using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.Device
{
  /// <summary>
  /// Scroll viewer around the zoomed video; the controls hosting it pan and zoom through its offsets.
  /// </summary>
  public class AniScrollViewer : ScrollViewer
  {
  }
}
