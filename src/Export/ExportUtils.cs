/*
 * Puts Excel import and export behind file dialogs. Import reads the chosen file through
 * ExcelHelper. A template download either copies a bundled file or writes a header-only sheet.
 * SaveExcel writes a DataTable to .xlsx under the given headers, in the given column order.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using Common.Offices;
using Microsoft.Win32;
using NPOI.XSSF.UserModel;

namespace Common.Export
{
    /// <summary>
    /// 导入导出
    /// </summary>
    public static class ExportUtils
    {
        /// <summary>
        /// 选择 Excel 文件导入，取消时返回 null
        /// </summary>
        public static DataTable ImportExcel(Dictionary<string, string> headerToColumn)
        {
            var dialog = new OpenFileDialog { Filter = "Excel文件|*.xls;*.xlsx" };
            return dialog.ShowDialog() == true ? ExcelHelper.ExcelToTable(dialog.FileName, headerToColumn) : null;
        }

        /// <summary>
        /// 下载随程序提供的模板
        /// </summary>
        public static void DownloadTemplate(string name, string sourcePath)
        {
            var dialog = new SaveFileDialog { FileName = name, Filter = "Excel文件|*.xls;*.xlsx" };
            if (dialog.ShowDialog() == true)
            {
                // Overwriting is allowed because the save dialog has already asked before
                // replacing an existing file.
                File.Copy(sourcePath, dialog.FileName, true);
            }
        }

        /// <summary>
        /// 下载只有表头的模板
        /// </summary>
        public static void DownloadTemplate(List<ExcelGridTextColumn> columns, string name)
        {
            var dialog = new SaveFileDialog { FileName = name + ".xlsx", Filter = "Excel文件|*.xlsx" };
            if (dialog.ShowDialog() == true)
            {
                // A null table makes SaveExcel write only the header row.
                SaveExcel(null, columns, dialog.FileName);
            }
        }

        /// <summary>
        /// 按列的顺序和表头把数据写入 .xlsx
        /// </summary>
        public static void SaveExcel(DataTable data, List<ExcelGridTextColumn> columns, string file)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Sheet1");
            var header = sheet.CreateRow(0);
            for (int c = 0; c < columns.Count; c++)
            {
                header.CreateCell(c).SetCellValue(columns[c].Header);
            }
            // Data rows start at sheet row 1, under the header. A null table skips this loop
            // entirely.
            for (int r = 0; data != null && r < data.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r + 1);
                for (int c = 0; c < columns.Count; c++)
                {
                    // A Field that is not in the table yields null for that cell. Every other
                    // value is written as its ToString text, so numbers become text cells rather
                    // than numeric ones, formatted in the current culture.
                    var value = data.Columns.Contains(columns[c].Field) ? data.Rows[r][columns[c].Field] : null;
                    row.CreateCell(c).SetCellValue(value?.ToString());
                }
            }
            using (var stream = File.Create(file))
            {
                workbook.Write(stream);
            }
        }
    }
}
