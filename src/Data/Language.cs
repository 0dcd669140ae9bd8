/*
 * Holds the interface texts in Chinese, keyed by "Lang." names, and looks them up. An unknown key
 * comes back as the key itself, so a missing text shows its own name instead of failing. The
 * second overload puts one text into the {0} of another.
 */
using System.Collections.Generic;

namespace Common.Price.Data
{
    /// <summary>
    /// 界面文字
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Keys must be unique, because the collection initializer calls Add and a duplicate throws
        /// when the class is first used. Texts that contain {0} are meant for the two-argument Get.
        /// The one-argument Get returns them with the placeholder left in.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "Lang.PriceListManagement", "价格表管理" },
            { "Lang.Permission.W_Price", "价格表管理" },
            { "Lang.Permission.R_Price", "价格表" },
            { "Lang.Permission.W_Des", "目的地管理" },
            { "Lang.SelectAll", "全选" },
            { "Lang.Query", "查询" },
            { "Lang.EditAndDelete", "编辑和删除" },
            { "Lang.SaveSuccess", "保存成功" },
            { "Lang.SaveFailed", "保存失败" },
            { "Lang.DeleteSuccess", "删除成功" },
            { "Lang.DeleteFailed", "删除失败" },
            { "Lang.DoSuccess", "操作成功" },
            { "Lang.DoFailed", "操作失败" },
            { "Lang.Failed", "失败" },
            { "Lang.PleaseCheckTheData", "请勾选数据" },
            { "Lang.PleaseSaveFirst", "请先保存" },
            { "Lang.Title.Alert", "提示" },
            { "Lang.Tips.DataRequired", "没有数据" },
            { "Lang.Tips.SelectedItemRequired", "请选择一条数据" },
            { "Lang.Alert.Required", "{0}不能为空" },
            { "Lang.Alert.Select", "请选择{0}" },
            { "Lang.Alert.NotExist", "{0}不存在" },
            { "Lang.Alert.ConfirmDeleteSelected", "确定删除选中的{0}吗？" },
            { "Lang.ConfirmExportAll", "确定导入全部数据吗？" },
            { "Lang.ExcelError", "Excel数据有误：" },
            { "Lang.Name", "名称" },
            { "Lang.Code", "代码" },
            { "Lang.Alias", "别名" },
            { "Lang.Des", "目的地" },
            { "Lang.PostcodeRule", "邮编规则" },
            { "Lang.PhoneRules", "电话规则" },
            { "Lang.NumberOfPostcode", "邮编数量" },
            { "Lang.DesTemplate", "目的地导入模板.xlsx" },
            { "Lang.AreaTemplate", "分区导入模板" },
            { "Lang.Partition", "分区" },
            { "Lang.SetPartition", "分区设置" },
            { "Lang.ExpectArrivalTime", "预计时效" },
            { "Lang.LimitWeight", "限重" },
            { "Lang.LimitLength", "限长" },
            { "Lang.LimitVolume", "限体积" },
            { "Lang.Instructions", "说明" },
            { "Lang.Discount", "折扣" },
            { "Lang.IsPowered", "是否带电" },
            { "Lang.BubbleCountingMethod", "计泡方式" },
            { "Lang.PriceList", "价格表" },
            { "Lang.CargoType", "货物类型" },
            { "Lang.WeightBegin", "起始重量" },
            { "Lang.WeightEnd", "结束重量" },
            { "Lang.Price", "价格" },
            { "Lang.Types", "类型" },
            { "Lang.UnitWeight", "单位重量" },
            { "Lang.UnitPrice", "单价" },
            { "Lang.CustomsFee", "报关费" },
            { "Lang.FuelFee", "燃油费" },
            { "Lang.PickFee", "提货费" },
            { "Lang.ShipFee", "运费" },
            { "Lang.PackFee", "包装费" },
            { "Lang.CheckFee", "查验费" },
            { "Lang.OtherFee", "其他费用" }
        };

        /// <summary>
        /// 取文字，未知的键返回键本身
        /// </summary>
        public static string Get(string key)
        {
            string text;
            // TryGetValue throws ArgumentNullException for a null key, so Get(null) fails rather
            // than returning null.
            return Texts.TryGetValue(key, out text) ? text : key;
        }

        /// <summary>
        /// 取文字，把 argKey 的文字放入 key 的文字
        /// </summary>
        public static string Get(string key, string argKey)
        {
            // Example: Get("Lang.Alert.Required", "Lang.Name") gives "名称不能为空". If the outer text
            // has no {0}, the argument is dropped. An unknown argKey is inserted as its own key
            // string.
            return string.Format(Get(key), Get(argKey));
        }
    }
}
