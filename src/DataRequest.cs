/*
 * Client of the backend service: runs SQL with ? parameters on the server and posts JSON to its
 * endpoints, sending the logged-in account and password with every request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common
{
    /// <summary>
    /// 数据请求
    /// </summary>
    public class DataRequest
    {
        /// <summary>
        /// 账号
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// 服务地址
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// 查询，withColumns 为 true 时无数据也保留列
        /// </summary>
        public DataTable Query(string sql, Action<DataTable> option, bool withColumns = false)
        {
            // option runs on the filled table. For example, DataColumnUtils.IsSelectedDefaultFalse
            // adds a checkbox column.
            return Query(sql, new object[0], option, withColumns);
        }

        /// <summary>
        /// 带参数查询
        /// </summary>
        public DataTable Query(string sql, object[] parameters, Action<DataTable> option, bool withColumns = false)
        {
            var result = Post<JObject>("/query", JsonConvert.SerializeObject(new { sql, parameters }));
            // Any status other than success throws with the server's message. HTTP failures have
            // already thrown inside GetResponse.
            if (result.Status != "success")
            {
                throw new Exception(result.Message);
            }
            var table = new DataTable();
            var rows = (JArray)result.Data["rows"];
            // With no rows and withColumns false, the table has no columns and option is not run.
            // Callers that read columns of an empty result therefore need withColumns true.
            if (rows.Count == 0 && !withColumns)
            {
                return table;
            }
            foreach (var column in result.Data["columns"])
            {
                // Names are upper-cased and typed object, so rows are read as row["NAME"] whatever
                // case the SQL used.
                table.Columns.Add(column.ToString().ToUpper(), typeof(object));
            }
            foreach (JArray row in rows)
            {
                // Values go in by position. JSON null becomes DBNull, and an integer within int
                // range becomes int: 42 gives int 42, while 3000000000 stays long. The rest keep
                // their JValue value, such as double or string.
                table.Rows.Add(row.Select(v => v.Type == JTokenType.Null ? DBNull.Value
                    : v.Type == JTokenType.Integer && (long)v >= int.MinValue && (long)v <= int.MaxValue ? (int)v : ((JValue)v).Value).ToArray());
            }
            option?.Invoke(table);
            return table;
        }

        /// <summary>
        /// 查询第一行，withColumns 为 true 时无数据也返回值为空的列
        /// </summary>
        public Dictionary<string, object> QueryDictionary(string sql, object[] parameters, bool withColumns = false)
        {
            var table = Query(sql, parameters, null, withColumns);
            // Each column maps to the first row's value, or to null when there is no row or the
            // cell is DBNull. With no rows and withColumns false, the dictionary is empty.
            return table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName,
                c => table.Rows.Count == 0 || table.Rows[0].IsNull(c) ? null : table.Rows[0][c]);
        }

        /// <summary>
        /// 提交
        /// </summary>
        public DataResult<T> Post<T>(string url, string json, int timeout = 60000)
        {
            // A trailing slash on URL is dropped, so a URL ending in / and a path starting with /
            // join with a single slash.
            var request = (HttpWebRequest)WebRequest.Create(URL.TrimEnd('/') + url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Timeout = timeout;
            request.Headers["Key"] = Key;
            request.Headers["Secret"] = Secret;
            var body = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // Newtonsoft matches Status, Message and Data case-insensitively. T decides how
                // Data is parsed, for example JObject for queries.
                return JsonConvert.DeserializeObject<DataResult<T>>(reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// 请求结果
    /// </summary>
    public class DataResult<T>
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
