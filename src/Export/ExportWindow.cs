/*
 * Builds the export window in code, with a new ExportViewModel as DataContext. It holds a text
 * bound to Name and a button bound to ExportCommand. The button passes this window as the command
 * parameter, so the command can close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Common.Export
{
    /// <summary>
    /// 导出窗口
    /// </summary>
    public class ExportWindow : Window
    {
        public ExportWindow()
        {
            Title = "导出";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            DataContext = new ExportViewModel();
            var name = new TextBlock { Margin = new Thickness(12) };
            name.SetBinding(TextBlock.TextProperty, "Name");
            var button = new Button { Content = "导出Excel", Margin = new Thickness(12), CommandParameter = this };
            button.SetBinding(Button.CommandProperty, "ExportCommand");
            Content = new StackPanel { Children = { name, button } };
        }
    }
}
