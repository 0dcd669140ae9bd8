namespace Common.Price
{
    /// <summary>
    /// 数据访问
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// 数据请求
        /// </summary>
        public static DataRequest DataRequest { get; set; }
    }
}
