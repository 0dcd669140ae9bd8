/*
 * Code-behind for the price list management page that the price menu links to; the constructor
 * loads its XAML, and SearchChanged hands the search box text
 * to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price.Views
{
    /// <summary>
    /// PriceListManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class PriceListManagementPage : Page
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PriceListManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 搜索框文字交给 SearchAction
        /// </summary>
        private void SearchChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as ViewModels.PriceListManagementViewModel).SearchAction(search.Text);
        }
    }
}
