/*
 * Checks a permission code against the comma-separated list in
 * Application.Current.Properties["Permission"]. Matching is exact, so "w_price" or " W_Price" with
 * a space does not match.
 */
using System.Linq;
using System.Windows;

namespace Common.Utils
{
    /// <summary>
    /// 用户权限
    /// </summary>
    public static class UserPermition
    {
        /// <summary>
        /// 登录用户是否有该权限
        /// </summary>
        public static bool HasPermition(string code)
        {
            return HasPermition(Application.Current.Properties["Permission"] as string, code);
        }

        /// <summary>
        /// 逗号分隔的权限中是否有该权限
        /// </summary>
        public static bool HasPermition(string permission, string code)
        {
            return (permission ?? "").Split(',').Contains(code);
        }
    }
}
