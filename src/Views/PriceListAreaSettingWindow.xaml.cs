/*
 * Code-behind for the price list area setting window; its constructor loads the XAML, and
 * SearchChanged hands the search box text to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price.Views
{
    /// <summary>
    /// PriceListAreaSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListAreaSettingWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceListAreaSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 搜索框文字交给 SearchAction
        /// </summary>
        private void SearchChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as ViewModels.PriceListAreaSettingViewModel).SearchAction(search.Text);
        }
    }
}
