/*
 * Stacks toast windows upward from the bottom right corner of the work area. Show picks the lowest
 * place number not held by a window in _shown, positions the window from that number, fades it in
 * and starts a five-second timer that closes it. Closing, whether by the timer or otherwise, stops
 * the timer and removes the window from _shown, which frees its place for the next toast.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using PrideTo.IPRecord.Main.Controls.ToastNotification;

namespace Elysium.Theme.Controls
{
    /// <summary>
    /// Shows a content in a ToastWindow at the bottom right of the work area, in the lowest free place above the toasts
    /// still shown; it fades in and closes after five seconds, or at a click.
    /// </summary>
    public static class ToastNotification
    {
        private const double ToastWidth = 320;
        private const double ToastHeight = 90;
        private const double Gap = 6;
        /// <summary>
        /// Every window in this list carries its place as an int in Tag; the place search casts Tag
        /// back to int.
        /// </summary>
        private static readonly List<ToastWindow> _shown = new List<ToastWindow>();

        public static void Show(object content, DataTemplate contentTemplate)
        {
            int place = 0;
            // Example: with places 0 and 2 still shown, the search gives 1, so a gap left by a
            // toast that closed early is filled first.
            while (_shown.Exists(w => (int)w.Tag == place))
                place++;
            // Example: at place 1, Top is the work area's bottom minus 2 × 96, just above a toast
            // at place 0.
            Rect area = SystemParameters.WorkArea;
            var window = new ToastWindow
            {
                Tag = place,
                Width = ToastWidth,
                Height = ToastHeight,
                Left = area.Right - ToastWidth - Gap,
                Top = area.Bottom - (place + 1) * (ToastHeight + Gap),
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                BorderBrush = SystemColors.ActiveBorderBrush,
                BorderThickness = new Thickness(1),
                Opacity = 0
            };
            ((Panel)window.Content).Children.Add(new ContentPresenter { Content = content, ContentTemplate = contentTemplate, Margin = new Thickness(8) });
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (sender, e) => window.Close();
            window.Closed += (sender, e) =>
            {
                timer.Stop();
                _shown.Remove(window);
            };
            _shown.Add(window);
            window.Show();
            window.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300)));
            timer.Start();
        }
    }
}
