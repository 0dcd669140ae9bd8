/*
 * Adds a bool IsSelected column to a table, or reuses an existing one of that name. The value is
 * set in every row and as the default for rows added later. The two fields are ready-made options
 * for DataRequest.Query.
 */
using System;
using System.Data;

namespace Common.Utils
{
    /// <summary>
    /// 数据列工具：为查询结果加上勾选列
    /// </summary>
    public static class DataColumnUtils
    {
        public static readonly Action<DataTable> IsSelectedDefaultFalse = table => AddIsSelected(table, false);

        public static readonly Action<DataTable> IsSelectedDefaultTrue = table => AddIsSelected(table, true);

        private static void AddIsSelected(DataTable table, bool value)
        {
            if (!table.Columns.Contains("IsSelected"))
            {
                table.Columns.Add("IsSelected", typeof(bool));
            }
            table.Columns["IsSelected"].DefaultValue = value;
            foreach (DataRow row in table.Rows)
            {
                row["IsSelected"] = value;
            }
        }
    }
}
