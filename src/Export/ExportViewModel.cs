/*
 * Holds what the export window shows and writes: the table, its columns, and a name used as the
 * default file name. The command writes the table with ExportUtils.SaveExcel and then closes the
 * window passed as its parameter.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Win32;

namespace Common.Export
{
    /// <summary>
    /// 导出模型
    /// </summary>
    public class ExportViewModel : NotificationObject
    {
        private string _name;

        /// <summary>
        /// The caller must set DataSouce and Columns before Export. A null Columns throws inside
        /// SaveExcel.
        /// </summary>
        public DataTable DataSouce { get; set; }

        public List<ExcelGridTextColumn> Columns { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        public DelegateCommand<Window> ExportCommand { get; private set; }

        public ExportViewModel()
        {
            ExportCommand = new DelegateCommand<Window>(Export);
        }

        public void Export(Window window)
        {
            var dialog = new SaveFileDialog { FileName = Name + ".xlsx", Filter = "Excel文件|*.xlsx" };
            if (dialog.ShowDialog() == true)
            {
                ExportUtils.SaveExcel(DataSouce, Columns, dialog.FileName);
                window.Close();
            }
        }
    }
}
