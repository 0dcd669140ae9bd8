/*
 * Converts a value, such as a DataRow cell, to T using invariant culture. null, DBNull, and values
 * whose text is empty give default(T), so "" as int? gives null.
 */
using System;
using System.Globalization;

namespace Common.Utils
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// 转换，空值为默认值
        /// </summary>
        public static T Convert<T>(this object value)
        {
            if (value == null || value == DBNull.Value || value.ToString() == "")
            {
                return default(T);
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
