/*
 * Starts one local backend process for the test class and points the static
 * Common.Price.DataAccess.DataRequest at it. The tests then check, against that backend, the
 * destination loader, the query and post helpers, Oracle-style SQL (wm_concat, decode, (+) joins,
 * listagg), price trials, language lookup, value conversion and Excel import. JobTests is partial,
 * so its tests in both files share this fixture and its single database file. Because xUnit does
 * not fix the order of tests, a test that changes data must put it back for the seed counts
 * asserted elsewhere to hold.
 */
using System.Data;
using System.Diagnostics;
using Common.Offices;
using Common.Price;
using Common.Price.Data;
using Common.Utils;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// xUnit creates one instance per test class, so the process and database live until every test in
/// JobTests has run.
/// </summary>
public class Backend : IDisposable
{
    readonly Process process;

    public Backend()
    {
        // Five levels up from the test output directory reaches the repository root, so this
        // breaks if the build output layout changes.
        string dll = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Backend/bin/Debug/net10.0/Backend.dll");
        // A fresh file name per fixture means each run starts from the backend's own initial data.
        string db = Path.Combine(Path.GetTempPath(), $"price-{Guid.NewGuid()}.db");
        // The arguments are the port and the database path; the port must match the URL set below.
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" 5181 \"{db}\"") { RedirectStandardOutput = true });
        // Blocks until the backend writes its first line, so no request is sent before it is
        // listening.
        process.StandardOutput.ReadLine();
        // Every call through Request reads this static, so it must be set before any test runs.
        Common.Price.DataAccess.DataRequest = new Common.DataRequest { Key = "tester", Secret = "x", URL = "http://localhost:5181" };
    }

    public void Dispose() => process.Kill();
}

public partial class JobTests : IClassFixture<Backend>
{
    /// <summary>
    /// Null until the fixture constructor has run.
    /// </summary>
    static Common.DataRequest Request => Common.Price.DataAccess.DataRequest;

    [Fact]
    public void DestinationListIsActiveOnesInPinyinOrder()
    {
        var table = DataProvider.LoadDestination();
        Assert.Equal(new[] { "澳大利亚", "德国", "美国", "英国" }, table.AsEnumerable().Select(r => r["NAME"]).ToArray());
        // The loader adds an IsSelected column that starts false on every row.
        Assert.All(table.AsEnumerable(), r => Assert.Equal(false, r["IsSelected"]));
        Assert.Equal(4, new Destination().ProvideValue().Count);
    }

    [Fact]
    public void QueryDictionaryWithNoRowKeepsKeys()
    {
        // With no matching row and the last argument true, the dictionary still holds each column
        // key with a null value; with false, it is empty, as the next line checks.
        var data = Request.QueryDictionary("select t.id, t.name from t_des t where t.id = ?", new object[] { null }, true);
        Assert.Null(data["ID"]);
        Assert.Empty(Request.QueryDictionary("select t.id from t_des t where t.id = ?", new object[] { -1 }, false));
    }

    [Fact]
    public void FailingPostAnswersItsMessage()
    {
        // A rejected post does not throw; the failure comes back as a non-success Status with the
        // server's message.
        var result = Request.Post<int?>("/des/addBatch", JsonConvert.SerializeObject(new[] { new { name = "" } }));
        Assert.NotEqual("success", result.Status);
        Assert.Equal("名称不能为空", result.Message);
    }

    [Fact]
    public void OracleDialectRuns()
    {
        var table = Request.Query("select t.area_id, wm_concat(t.name) as area_name, (case when t.discount is null or t.discount = 0 then null else (t.discount * 100) || '%' end) as discount from t_area t where t.price_id = ? group by t.area_id, t.discount", new object[] { 1 }, null);
        Assert.Equal("90%", table.Rows[0]["DISCOUNT"]);
        Assert.Equal("英国,德国", table.Rows[1]["AREA_NAME"]);
        var postcodes = Request.Query("select t.postcode, decode(t.type,1,'正常',2,'偏远','') postCodeType from t_des_postcode t where t.des_id = 1", DataColumnUtils.IsSelectedDefaultFalse, true);
        Assert.Equal(new object[] { "正常", "偏远" }, postcodes.AsEnumerable().Select(r => r["POSTCODETYPE"]).ToArray());
        // The (+) makes the join outer, so a type 2 price with no items still returns a row with a
        // DBNull PRICE_ID.
        var joined = Request.Query("select t.id, pi.price_id from t_price t, (select price_id from t_price_item) pi where t.id = pi.price_id(+) and t.type = 2", null);
        Assert.Equal(DBNull.Value, joined.Rows[0]["PRICE_ID"]);
        var agg = Request.Query("select listagg(alias, ',') within group(order by alias) a from t_des_alias where des_id = 1", null);
        Assert.Equal("America,USA", agg.Rows[0]["A"]);
    }

    [Theory]
    [InlineData(0.3, 50)]
    [InlineData(1.2, 70)]
    [InlineData(15, 450)]
    [InlineData(30, 750)]
    public void TrialByPriceType(double weight, int total)
    {
        // The weight is sent as a decimal, and totalAmount comes back as a string, so it is
        // converted before comparing.
        var result = Request.Post<List<Dictionary<string, string>>>("/order/price/detail", JsonConvert.SerializeObject(new { priceId = 1, cargoType = 1, weight = (decimal)weight, area = "美国" }));
        Assert.Equal(total, Converter.Convert<decimal>(result.Data.Single()["totalAmount"]));
    }

    [Fact]
    public void TrialWithUnmatchedWeightFails()
    {
        // A weight that falls in no band of price 1 gives a failure rather than a zero total.
        var result = Request.Post<List<Dictionary<string, string>>>("/order/price/detail", JsonConvert.SerializeObject(new { priceId = 1, cargoType = 1, weight = 500m, area = "美国" }));
        Assert.NotEqual("success", result.Status);
    }

    [Fact]
    public void LanguageWithArgument()
    {
        // The second argument is itself a key whose text is put into the first message; an unknown
        // key comes back unchanged.
        Assert.Equal("名称不能为空", Language.Get("Lang.Alert.Required", "Lang.Name"));
        Assert.Equal("Lang.Unknown", Language.Get("Lang.Unknown"));
    }

    [Fact]
    public void ConverterTurnsEmptyToDefault()
    {
        // DBNull becomes the default of the target type, here null.
        Assert.Null(DBNull.Value.Convert<int?>());
        Assert.Equal(12.5m, "12.5".Convert<decimal?>());
        Assert.Equal(3, 3L.Convert<int>());
    }

    [Fact]
    public void ExcelToTableMapsHeadersAndSelectsRows()
    {
        string file = Path.Combine(Path.GetTempPath(), $"des-{Guid.NewGuid()}.xlsx");
        var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
        var sheet = workbook.CreateSheet("Area");
        sheet.CreateRow(0).CreateCell(0).SetCellValue("名称");
        sheet.CreateRow(1).CreateCell(0).SetCellValue("法国");
        using (var stream = File.Create(file)) workbook.Write(stream);
        // IsSelected is mapped but is absent from the sheet, and it still comes back true on the
        // imported row.
        var table = ExcelHelper.ExcelToTable(file, new Dictionary<string, string> { { "名称", "NAME" }, { "IsSelected", "IsSelected" } }, "Area");
        Assert.Equal("法国", table.Rows[0]["NAME"]);
        Assert.Equal(true, table.Rows[0]["IsSelected"]);
    }
}
