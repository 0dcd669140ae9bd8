/*
 * Loads active destinations (status 1) with their id, name, postcode and phone expressions, code
 * and alias, ordered by the pinyin of the name, through the shared DataAccess.DataRequest.
 */
using System.Data;
using Common.Utils;

namespace Common.Price
{
    /// <summary>
    /// 数据提供者
    /// </summary>
    public class DataProvider
    {
        /// <summary>
        /// 加载目的地信息
        /// </summary>
        /// <returns></returns>
        public static DataTable LoadDestination()
        {
            string sql = "select t.id,t.name,t.postcode_expression,t.phone_expression,t.code,t.alias from t_des t where t.status = 1 order by nlssort(t.name,'NLS_SORT=SCHINESE_PINYIN_M')";
            return DataAccess.DataRequest.Query(sql, DataColumnUtils.IsSelectedDefaultFalse);
        }
    }
}
