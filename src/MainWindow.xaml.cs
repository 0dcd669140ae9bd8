/*
 * Code-behind for an empty main window whose constructor only loads its XAML, a bare grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
