/*
 * Code-behind for the destination management page that the destination menu links to; the
 * constructor loads its XAML, and SearchChanged hands the search box text
 * to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Price.Views
{
    /// <summary>
    /// DestinationManagementPage.xaml 的交互逻辑
    /// </summary>
    public partial class DestinationManagementPage : Page
    {
        /// <summary>
        /// 目的地管理页面
        /// </summary>
        public DestinationManagementPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 搜索框文字交给 SearchAction
        /// </summary>
        private void SearchChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as ViewModels.DestinationManagementViewModel).SearchAction(search.Text);
        }
    }
}
