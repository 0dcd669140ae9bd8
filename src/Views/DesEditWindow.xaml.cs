/*
 * Code-behind for the destination edit window; the constructor only loads the XAML holding the dg
 * data grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price.Views
{
    /// <summary>
    /// DesEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DesEditWindow : Window
    {
        /// <summary>
        /// 目的地编辑窗口
        /// </summary>
        public DesEditWindow()
        {
            InitializeComponent();

        }
    }
}
