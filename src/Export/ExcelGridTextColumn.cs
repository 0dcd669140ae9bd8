/*
 * Pairs an Excel header text with the DataTable column name whose values fill that column on
 * export.
 */
namespace Common.Export
{
    /// <summary>
    /// 导出列：表头和字段
    /// </summary>
    public class ExcelGridTextColumn
    {
        public ExcelGridTextColumn(string header, string field)
        {
            Header = header;
            Field = field;
        }

        public string Header { get; set; }

        public string Field { get; set; }
    }
}
