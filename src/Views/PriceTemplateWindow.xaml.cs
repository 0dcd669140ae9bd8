/*
 * Code-behind for the price template window; its constructor only loads the XAML.
 */
using System.Windows;

namespace Common.Price.Views
{
    /// <summary>
    /// PriceTemplateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceTemplateWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceTemplateWindow()
        {
            InitializeComponent();
        }
    }
}
