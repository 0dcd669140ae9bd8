/*
 * Reads one sheet of an .xls or .xlsx file into a table of strings. Header texts are mapped to
 * column names, and an IsSelected column set to true is added.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Common.Utils;
using NPOI.SS.UserModel;

namespace Common.Offices
{
    /// <summary>
    /// Excel 读取
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 读取 .xls/.xlsx：表头按 headerToColumn 对应列名，给定 sheet 名时读该页，否则读第一页；导入的行默认勾选
        /// </summary>
        public static DataTable ExcelToTable(string file, Dictionary<string, string> headerToColumn, string sheet = null)
        {
            IWorkbook workbook;
            using (var stream = File.OpenRead(file))
            {
                // WorkbookFactory picks the .xls or .xlsx reader from the file content, not from
                // the extension.
                workbook = WorkbookFactory.Create(stream);
            }
            var page = string.IsNullOrEmpty(sheet) ? workbook.GetSheetAt(0) : workbook.GetSheet(sheet);
            var table = new DataTable();
            // IsSelected is left out here because it is added as bool after the rows are read.
            foreach (var column in headerToColumn.Values.Where(c => c != "IsSelected"))
            {
                table.Columns.Add(column, typeof(string));
            }
            var formatter = new DataFormatter();
            // The first row present is taken as the header. A cell whose trimmed text is not a
            // key, or maps to IsSelected, is not read. Example: with {"名称": "NAME"}, a header " 名称
            // " fills column NAME.
            var header = page.GetRow(page.FirstRowNum);
            var columns = new Dictionary<int, string>();
            foreach (var cell in header.Cells)
            {
                string column;
                if (headerToColumn.TryGetValue(formatter.FormatCellValue(cell).Trim(), out column) && table.Columns.Contains(column))
                {
                    columns[cell.ColumnIndex] = column;
                }
            }
            for (int i = page.FirstRowNum + 1; i <= page.LastRowNum; i++)
            {
                var row = page.GetRow(i);
                // Missing or all-blank rows are skipped, so empty lines inside the sheet add no
                // record.
                if (row == null || row.Cells.All(c => string.IsNullOrWhiteSpace(formatter.FormatCellValue(c))))
                {
                    continue;
                }
                var dataRow = table.NewRow();
                foreach (var column in columns)
                {
                    var value = formatter.FormatCellValue(row.GetCell(column.Key));
                    // Empty cells stay DBNull rather than empty strings. Values are
                    // DataFormatter's display text, so dates and numbers arrive as formatted text.
                    if (value != "")
                    {
                        dataRow[column.Value] = value;
                    }
                }
                table.Rows.Add(dataRow);
            }
            DataColumnUtils.IsSelectedDefaultTrue(table);
            return table;
        }
    }
}
