/*
 * Checks the edit flows for destinations, areas, price lists and price items. Each test runs the
 * SQL that a view model holds, cut out of its source file by Source.Sql, and posts JSON to the
 * backend endpoints, then reads the rows back to confirm each change. These tests continue the
 * partial JobTests class, so they use the same backend fixture and Request. Tests that add rows
 * delete them again, and the closing counts (four destinations, three areas for price 1) confirm
 * that the shared seed data is back.
 */
using System.Data;
using Common.Export;
using Common.Offices;
using Common.Utils;
using Newtonsoft.Json;
using PluginAPI;
using Xunit;

// The SQL that a view model of src/ sends, read from its source as written (view models need WPF to run).
static class Source
{
    /// <summary>
    /// Finds the first occurrence of the marker, then returns the text between the nearest quote
    /// before it and the next quote after it. For example, the marker "from t_des t {0}" yields the
    /// whole SQL literal that contains it. The marker must lie inside one string literal that has
    /// no quote characters of its own.
    /// </summary>
    public static string Sql(string viewModel, string marker)
    {
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../src/ViewModels", viewModel + "ViewModel.cs"));
        int at = text.IndexOf(marker);
        int start = text.LastIndexOf('"', at) + 1;
        return text.Substring(start, text.IndexOf('"', at) - start);
    }
}

public partial class JobTests
{
    [Fact]
    public void DestinationAddQueryUpdateDelete()
    {
        // The literal keeps its {0} placeholder, which string.Format fills with a where clause.
        string baseSql = Source.Sql("DestinationManagement", "from t_des t {0}");
        var us = Request.Query(string.Format(baseSql, "where t.code like '%US%'"), DataColumnUtils.IsSelectedDefaultFalse).Rows[0];
        Assert.Equal("America,USA", us["ALIAS"]);
        // The count comes back as a number of some width, so Convert<int> makes the comparison
        // type-independent.
        Assert.Equal(2, us["POSTCODE_COUNT"].Convert<int>());
        // An anonymous object is used so that later lines can copy it with the with expression.
        var des = new { id = (int?)null, region = "欧洲", code = "FR", name = "法国", postCodeExpression = "", phoneExpression = "", alias = "FRA", postCodeOrCities = new[] { new { desId = (int?)null, postCode = "75001", type = (int?)2 } } };
        Assert.Equal("success", Request.Post<int?>("/des/add", JsonConvert.SerializeObject(des)).Status);
        // Both the name and code filters match through the name, so the search finds the new row.
        int id = Request.Query(string.Format(baseSql, "where t.name like '%法%' or t.code like '%法%'"), null).Rows[0]["ID"].Convert<int>();
        string desSql = Source.Sql("DesEdit", "t.alias || ' | '");
        var data = Request.QueryDictionary(desSql, new object[] { id }, true);
        Assert.Equal("法国", data["NAME"]);
        Assert.Contains("UK", (string)Request.QueryDictionary(desSql, new object[] { 2 }, true)["ALIAS"]); // own alias null
        var postcodes = Request.Query(string.Format(Source.Sql("DesEdit", "t.des_id={0}"), id), DataColumnUtils.IsSelectedDefaultFalse, true);
        Assert.Equal("偏远", postcodes.Rows[0]["POSTCODETYPE"]);
        // The copy carries the new id, which turns the same payload into an update.
        Assert.Equal("success", Request.Post<int?>("/des/update", JsonConvert.SerializeObject(des with { id = (int?)id, name = "法國" })).Status);
        Assert.Equal("法國", Request.QueryDictionary("select name from t_des where id = ?", new object[] { id }, true)["NAME"]);
        // This batch item has no id, but its code matches the existing FR row, so that row's name
        // is overwritten, as the next line shows under the same id.
        Request.Post<int?>("/des/addBatch", JsonConvert.SerializeObject(new[] { new { code = "FR", name = "法兰西", postcodeExpression = "", phoneExpression = "", alias = "", postcodeCount = "1" } }));
        Assert.Equal("法兰西", Request.QueryDictionary("select name from t_des where id = ?", new object[] { id }, true)["NAME"]);
        // Delete takes a list of id maps, so several rows can go in one call.
        Assert.Equal("success", Request.Post<int?>("/des/delete", JsonConvert.SerializeObject(new[] { new Dictionary<string, long> { { "id", id } } })).Status);
        // Back at the four seed destinations, which the other tests depend on.
        Assert.Equal(4, Common.Price.DataProvider.LoadDestination().Rows.Count);
    }

    [Fact]
    public void AreaQuerySaveDelete()
    {
        var area = new { areaId = (int?)3, name = "澳大利亚", status = "1", estimatedTime = "7天", weightLimit = (decimal?)20, lengthLimit = (decimal?)null, volumeLimit = (decimal?)null, priceId = (int?)1, description = "", chargedMark = "0", discount = (decimal?)null, volumetricMethod = (int?)5000 };
        // The parameters are the area name and the price id; nothing matches before the batch
        // below.
        Assert.Empty(Request.Query(Source.Sql("PriceListAreaSetting", "where a.name=?"), new object[] { "澳大利亚", 1 }, DataColumnUtils.IsSelectedDefaultFalse, true).Rows);
        // The second area has a name that matches no destination, which the validity check below
        // relies on.
        Assert.Equal("success", Request.Post<int?>("/area/addBatch", JsonConvert.SerializeObject(new[] { area, area with { name = "火星" } })).Status);
        var areas = Request.Query(Source.Sql("PriceListAreaSetting", "as is_valid"), new object[] { 1 }, DataColumnUtils.IsSelectedDefaultFalse, true);
        // CODE is joined in from the destination with the same name.
        Assert.Equal("AU", areas.Select("NAME = '澳大利亚'")[0]["CODE"]);
        Assert.Equal(0, areas.Select("NAME = '火星'")[0]["IS_VALID"].Convert<int>()); // no such destination
        // Its status goes unchecked; this call only clears the row for the count at the end.
        Request.Post<int?>("/area/delete", JsonConvert.SerializeObject(new { name = "火星", priceId = 1 }));
        Assert.Equal("success", Request.Post<int?>("/area/delete", JsonConvert.SerializeObject(new { name = "澳大利亚", priceId = 1 })).Status);
        // Price 1 is back to three areas once both added rows are gone.
        Assert.Equal(3, Request.Query(Source.Sql("PriceListAreaSetting", "as is_valid"), new object[] { 1 }, null).Rows.Count);
    }

    [Fact]
    public void PriceListWithFeesAndItems()
    {
        // The literal's placeholder takes an extra filter, whose like pattern is passed as a
        // parameter.
        var prices = Request.Query(string.Format(Source.Sql("PriceListManagement", "pi.price_id(+)"), "and t.name like ?"), new object[] { "%快递%" }, DataColumnUtils.IsSelectedDefaultFalse);
        Assert.IsType<int>(prices.Rows[0]["ID"]); // the page selects it into an int? PriceId
        Assert.Equal("15%", prices.Rows[0]["FUEL_FEE"]);
        Assert.Equal("admin", prices.Rows[0]["MODIFY_USER"]);
        // The three parameters are price id, area id and cargo type, in that order, as the item
        // built below shows.
        var items = Request.Query(Source.Sql("PriceListManagement", "order by t.begin_weight"), new object[] { 1, 1, 1 }, DataColumnUtils.IsSelectedDefaultFalse);
        Assert.Equal(new[] { 0m, 0.5m, 10m, 20m }, items.AsEnumerable().Select(r => r["BEGIN_WEIGHT"].Convert<decimal>()));
    }

    [Fact]
    public void PriceItemAddUpdateDeleteAndBatch()
    {
        string sql = Source.Sql("PriceListManagement", "order by t.begin_weight");
        // An empty priceItemId marks an add.
        var item = new { priceId = 2, areaId = 1, cargoType = 0, beginWeight = 0m, endWeight = 1m, price = 9m, priceType = 0, unitWeight = 0m, unitPrice = 0m, priceItemId = "" };
        Assert.Equal("success", Request.Post<int?>("/price/addItem", JsonConvert.SerializeObject(item)).Status);
        int id = Request.Query(sql, new object[] { 2, 1, 0 }, null).Rows[0]["ID"].Convert<int>();
        // An update resends every field, with the id, a wider band and a new price.
        Request.Post<int?>("/price/updateItem", JsonConvert.SerializeObject(new { priceItemId = id, item.priceId, item.areaId, item.cargoType, beginWeight = 0m, endWeight = 2m, price = 11m, item.priceType, item.unitWeight, item.unitPrice }));
        Assert.Equal(11m, Request.Query(sql, new object[] { 2, 1, 0 }, null).Rows[0]["PRICE"].Convert<decimal>());
        Request.Post<int?>("/price/deleteItem", JsonConvert.SerializeObject(new[] { new Dictionary<string, long> { { "id", id } } }));
        Assert.Empty(Request.Query(sql, new object[] { 2, 1, 0 }, null).Rows);
        // Two adjacent bands go in one batch call.
        Request.Post<int?>("/price/addBatchItem", JsonConvert.SerializeObject(new[] { item, item with { beginWeight = 1m, endWeight = 2m } }));
        Assert.Equal(2, Request.Query(sql, new object[] { 2, 1, 0 }, null).Rows.Count);
        // A batch item with no beginWeight is rejected as a whole.
        Assert.NotEqual("success", Request.Post<int?>("/price/addBatchItem", JsonConvert.SerializeObject(new[] { new { priceId = 2, beginWeight = (decimal?)null } })).Status);
    }

    [Fact]
    public void PriceListCopyAndDelete()
    {
        // The copy is named after the source with a suffix, which is how the next line finds it.
        Assert.Equal("success", Request.Post<int?>("/price/copy", JsonConvert.SerializeObject(new { id = 1, modify = 1 })).Status);
        int copy = Request.QueryDictionary("select id from t_price where name = ?", new object[] { "标准快递-副本" }, true)["ID"].Convert<int>();
        Assert.Equal(2, Request.Query(Source.Sql("PriceListManagement", "wm_concat(t.name) as area_name"), new object[] { copy }, null).Rows.Count);
        Request.Post<int?>("/price/delete", JsonConvert.SerializeObject(new[] { new Dictionary<string, long> { { "id", copy } } }));
        // Deleting the price list also removes its items.
        Assert.Empty(Request.Query("select id from t_price_item where price_id = ?", new object[] { copy }, null).Rows);
    }

    [Fact]
    public void PermissionsAndMenu()
    {
        // The list is split on commas without trimming, so the entry " W_Price" with a leading
        // space does not match.
        Assert.True(UserPermition.HasPermition("R_Price,W_Price", "W_Price"));
        Assert.False(UserPermition.HasPermition("R_Price, W_Price", "W_Price"));
        var menu = new Menu { Items = new List<Menu> { new Menu { Name = "A" }, new Menu { Name = "A" }, new Menu { Name = "B" } } };
        // Items whose name has already appeared are dropped, and the first of each name is kept in
        // order.
        Assert.Equal(new[] { "A", "B" }, new User.PluginImpl().DistinctMenu(menu).Items.Select(m => m.Name));
    }

    [Fact]
    public void ExcelExportAndTemplates()
    {
        string file = Path.Combine(Path.GetTempPath(), $"export-{Guid.NewGuid()}.xlsx");
        var table = Common.Price.DataProvider.LoadDestination();
        ExportUtils.SaveExcel(table, new List<ExcelGridTextColumn> { new ExcelGridTextColumn("代码", "CODE"), new ExcelGridTextColumn("名称", "NAME") }, file);
        // Export and re-import map the same headers, so the first row comes back with the same
        // name.
        var back = ExcelHelper.ExcelToTable(file, new Dictionary<string, string> { { "名称", "NAME" }, { "代码", "CODE" } });
        Assert.Equal(table.Rows[0]["NAME"], back.Rows[0]["NAME"]);
        string templates = Path.Combine(AppContext.BaseDirectory, "../../../../../src/ExcelTemplate/");
        // The template's Area sheet has headers only, so it imports as an empty table.
        var area = ExcelHelper.ExcelToTable(templates + "多分区价格导入模板.xlsx", new Dictionary<string, string> { { "起始重量", "BEGIN_WEIGHT" } }, "Area");
        Assert.Empty(area.Rows);
        // The language entry holds the file name of the destination template.
        Assert.True(File.Exists(templates + Common.Price.Data.Language.Get("Lang.DesTemplate")));
    }
}
