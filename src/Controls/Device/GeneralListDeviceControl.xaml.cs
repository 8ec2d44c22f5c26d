/*
 * Shows a bottom control strip instantly while the pointer is over the content and fades it out
 * after a short delay when the pointer leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace PrideTo.IPRecord.Main.Controls.Device
{
  /// <summary>
  /// GeneralListDeviceControl.xaml 的交互逻辑
  /// </summary>
  public partial class GeneralListDeviceControl : UserControl
  {
    public GeneralListDeviceControl()
    {
      InitializeComponent();
      // The strip starts hidden by running the same delayed fade used on mouse leave.
      HideControls();
    }

    private void ShowControls()
    {
      // A zero-length animation jumps straight to full opacity, and because BeginAnimation
      // replaces any running fade, re-entering during a fade-out cancels it.
      AnimationTimeline da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0)));
      BottomControls.BeginAnimation(Control.OpacityProperty, da);
    }

    private void HideControls()
    {
      AnimationTimeline da = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
      // The 300 ms delay plus 0.5 s fade means the strip is fully gone 0.8 s after the pointer
      // leaves.
      da.BeginTime = TimeSpan.FromMilliseconds(300);
      BottomControls.BeginAnimation(Control.OpacityProperty, da);
    }

    private void ContentControl_MouseEnter(object sender, MouseEventArgs e)
    {
      ShowControls();
    }

    private void ContentControl_MouseLeave(object sender, MouseEventArgs e)
    {
      HideControls();
    }
  }
}
