/*
 * Backs a dialog that chooses one of two import templates by file name, starting with the first.
 * OK sets DialogResult true, which closes a window shown with ShowDialog and leaves PriceTemplate
 * for the caller to read.
 */
using System.Collections.Generic;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;

namespace Common.Price.ViewModels
{
    /// <summary>
    /// 价格模板选择模型
    /// </summary>
    public class PriceTemplateViewModel : NotificationObject
    {
        private string _priceTemplate;

        /// <summary>
        /// ExcelTemplate 下的模板：单分区导入和多分区导入（Area 页）
        /// </summary>
        public List<string> Templates { get; } = new List<string> { "价格导入模板.xlsx", "多分区价格导入模板.xlsx" };

        /// <summary>
        /// 选中的模板文件名
        /// </summary>
        public string PriceTemplate
        {
            get { return _priceTemplate; }
            set { _priceTemplate = value; RaisePropertyChanged("PriceTemplate"); }
        }

        public DelegateCommand<Window> OkCommand { get; private set; }

        public PriceTemplateViewModel()
        {
            PriceTemplate = Templates[0];
            OkCommand = new DelegateCommand<Window>(win => win.DialogResult = true);
        }
    }
}
