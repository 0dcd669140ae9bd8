/*
 * Shows a message in a borderless, topmost window centred on screen, and closes it after two
 * seconds with a dispatcher timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Common.Utils
{
    /// <summary>
    /// 自动关闭的提示
    /// </summary>
    public static class Toast
    {
        public static void Show(string message)
        {
            var window = new Window
            {
                Content = new TextBlock { Text = message, Margin = new Thickness(24, 12, 24, 12) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true
            };
            // The tick stops the timer so the window is closed only once. The timer runs on the
            // calling thread's dispatcher, so Show needs a UI thread.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                window.Close();
            };
            window.Show();
            timer.Start();
        }
    }
}
