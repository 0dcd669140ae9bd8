/*
 * Code-behind for the price list edit window; the constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price.Views
{
    /// <summary>
    /// PriceListEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListEditWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceListEditWindow()
        {
            InitializeComponent();
        }
    }
}
