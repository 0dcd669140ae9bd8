/*
 * Backend stand-in for Common.Price: the real service is an HTTP API in front of an Oracle database
 * that cannot be had here. This serves the same calls on a local SQLite file, built from schema.sql
 * and seed.sql when it does not exist. Account and password headers are accepted as they come.
 * Start: dotnet run --project stubs/Backend -- [port, default 5080] [database file, default backend.db]
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
string file = args.Length > 1 ? args[1] : "backend.db";
bool create = !File.Exists(file);
var db = new SqliteConnection($"Data Source={file}");
db.Open();
Oracle.Register(db);
if (create)
    foreach (var script in new[] { "schema.sql", "seed.sql" })
        new SqliteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, script)), db).ExecuteNonQuery();

var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"backend stand-in listening on http://localhost:{port}/");
while (true)
{
    var context = listener.GetContext();
    object answer;
    string user = context.Request.Headers["Key"] ?? "";
    try
    {
        var body = JsonDocument.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()).RootElement;
        lock (db) answer = new { Status = "success", Message = "", Data = Handle(context.Request.Url.AbsolutePath, body, user) };
    }
    catch (Exception ex)
    {
        answer = new { Status = "error", Message = ex.Message, Data = (object)null };
    }
    var bytes = JsonSerializer.SerializeToUtf8Bytes(answer);
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

object Handle(string path, JsonElement body, string user)
{
    string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    switch (path)
    {
        case "/query":
            {
                var (columns, rows) = Query(body.GetProperty("sql").GetString(), body.GetProperty("parameters").EnumerateArray().Select(p => Value(p)).ToArray());
                return new { columns, rows };
            }
        case "/des/add":
        case "/des/update":
            {
                object id = Value(body, "id");
                object[] fields = { V(body, "region"), V(body, "code"), V(body, "name"), V(body, "postCodeExpression"), V(body, "phoneExpression"), Aliases(body).FirstOrDefault(), user, now };
                if (id == null)
                    id = Exec("insert into t_des (region, code, name, postcode_expression, phone_expression, alias, create_user, create_date, status) values (?, ?, ?, ?, ?, ?, ?, ?, 1)", fields);
                else
                    Exec("update t_des set region = ?, code = ?, name = ?, postcode_expression = ?, phone_expression = ?, alias = ?, modify_user = ?, modify_date = ? where id = ?", fields.Append(id).ToArray());
                SaveAliases(id, Aliases(body));
                Exec("delete from t_des_postcode where des_id = ?", id);
                foreach (var postcode in body.GetProperty("postCodeOrCities").EnumerateArray().Where(p => !string.IsNullOrEmpty(V(p, "postCode"))))
                    Exec("insert into t_des_postcode (des_id, postcode, type) values (?, ?, ?)", id, V(postcode, "postCode"), Value(postcode, "type"));
                return id;
            }
        case "/des/addBatch":
            foreach (var des in body.EnumerateArray())
            {
                if (string.IsNullOrWhiteSpace(V(des, "name"))) throw new Exception("名称不能为空");
                var aliases = Aliases(des);
                var found = Query("select id from t_des where code = ?", V(des, "code")).rows;
                object[] fields = { V(des, "name"), V(des, "postcodeExpression"), V(des, "phoneExpression"), aliases.FirstOrDefault(), user, now };
                object id = found.Count > 0 ? found[0][0] : null;
                if (id == null)
                    id = Exec("insert into t_des (name, postcode_expression, phone_expression, alias, create_user, create_date, code, status) values (?, ?, ?, ?, ?, ?, ?, 1)", fields.Append(V(des, "code")).ToArray());
                else
                    Exec("update t_des set name = ?, postcode_expression = ?, phone_expression = ?, alias = ?, modify_user = ?, modify_date = ? where id = ?", fields.Append(id).ToArray());
                SaveAliases(id, aliases);
            }
            return null;
        case "/des/delete":
            foreach (var des in body.EnumerateArray())
                foreach (var table in new[] { "t_des_postcode where des_id", "t_des_alias where des_id", "t_des where id" })
                    Exec($"delete from {table} = ?", Value(des, "id"));
            return null;
        case "/area/addBatch":
        case "/area/update":
            foreach (var area in body.EnumerateArray())
            {
                object[] fields = { Value(area, "areaId"), Value(area, "status"), V(area, "estimatedTime"), Value(area, "weightLimit"), Value(area, "lengthLimit"), Value(area, "volumeLimit"),
                    V(area, "description"), V(area, "chargedMark"), Value(area, "discount"), Value(area, "volumetricMethod"), V(area, "name"), Value(area, "priceId") };
                Exec(path == "/area/update"
                    ? "update t_area set area_id = ?, status = ?, estimated_time = ?, weight_limit = ?, length_limit = ?, volume_limit = ?, description = ?, charged_mark = ?, discount = ?, volumetric_method = ? where name = ? and price_id = ?"
                    : "insert into t_area (area_id, status, estimated_time, weight_limit, length_limit, volume_limit, description, charged_mark, discount, volumetric_method, name, price_id) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", fields);
            }
            return null;
        case "/area/delete":
            return Exec("delete from t_area where name = ? and price_id = ?", V(body, "name"), Value(body, "priceId"));
        case "/price/addItem":
        case "/price/updateItem":
        case "/price/addBatchItem":
            foreach (var item in body.ValueKind == JsonValueKind.Array ? body.EnumerateArray().ToArray() : new[] { body })
            {
                object[] fields = { Value(item, "priceId"), Value(item, "areaId"), Value(item, "cargoType"), Value(item, "beginWeight"), Value(item, "endWeight"), Value(item, "price"),
                    Value(item, "priceType"), Value(item, "unitWeight"), Value(item, "unitPrice"), user, now };
                if (fields[3] == null || fields[4] == null) throw new Exception("起始重量和结束重量不能为空");
                Exec(path == "/price/updateItem"
                    ? "update t_price_item set price_id = ?, area_id = ?, cargo_type = ?, begin_weight = ?, end_weight = ?, price = ?, price_type = ?, unit_weight = ?, unit_price = ?, modify_user = ?, modify_date = ? where id = ?"
                    : "insert into t_price_item (price_id, area_id, cargo_type, begin_weight, end_weight, price, price_type, unit_weight, unit_price, modify_user, modify_date) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    path == "/price/updateItem" ? fields.Append(Value(item, "priceItemId")).ToArray() : fields);
            }
            return null;
        case "/price/deleteItem":
            foreach (var item in body.EnumerateArray())
                Exec("delete from t_price_item where id = ?", Value(item, "id"));
            return null;
        case "/price/add":
        case "/price/update":
            {
                object[] fields = { V(body, "name"), Value(body, "type"), Value(body, "customsFee"), Value(body, "fuelFee"), Value(body, "pickFee"), Value(body, "shipFee"),
                    Value(body, "packFee"), Value(body, "checkFee"), Value(body, "otherFee"), user, now };
                if (path == "/price/add")
                    return Exec("insert into t_price (name, type, customs_fee, fuel_fee, pick_fee, ship_fee, pack_fee, check_fee, other_fee, create_user, create_date) values (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", fields);
                return Exec("update t_price set name = ?, type = ?, customs_fee = ?, fuel_fee = ?, pick_fee = ?, ship_fee = ?, pack_fee = ?, check_fee = ?, other_fee = ?, modify_user = ?, modify_date = ? where id = ?", fields.Append(Value(body, "id")).ToArray());
            }
        case "/price/copy":
            {
                object id = Value(body, "id");
                if (Query("select id from t_price where id = ?", id).rows.Count == 0) throw new Exception("价格表不存在");
                object copy = Exec("insert into t_price (name, type, customs_fee, fuel_fee, pick_fee, ship_fee, pack_fee, check_fee, other_fee, create_user, create_date) select name || '-副本', type, customs_fee, fuel_fee, pick_fee, ship_fee, pack_fee, check_fee, other_fee, ?, ? from t_price where id = ?", user, now, id);
                Exec("insert into t_area (price_id, area_id, name, status, charged_mark, estimated_time, weight_limit, length_limit, volume_limit, description, discount, volumetric_method) select ?, area_id, name, status, charged_mark, estimated_time, weight_limit, length_limit, volume_limit, description, discount, volumetric_method from t_area where price_id = ?", copy, id);
                Exec("insert into t_price_item (price_id, area_id, cargo_type, begin_weight, end_weight, price, price_type, unit_weight, unit_price, modify_user, modify_date) select ?, area_id, cargo_type, begin_weight, end_weight, price, price_type, unit_weight, unit_price, ?, ? from t_price_item where price_id = ?", copy, user, now, id);
                return copy;
            }
        case "/price/delete":
            foreach (var price in body.EnumerateArray())
                foreach (var table in new[] { "t_price_item where price_id", "t_area where price_id", "t_price where id" })
                    Exec($"delete from {table} = ?", Value(price, "id"));
            return null;
        case "/order/price/detail":
            {
                decimal weight = body.GetProperty("weight").GetDecimal();
                var items = Query(@"select i.id, i.price_type, i.price, i.unit_weight, i.unit_price from t_price_item i
                    join t_area a on a.price_id = i.price_id and a.area_id = i.area_id
                    where i.price_id = ? and a.name = ? and i.cargo_type = ? and i.begin_weight < ? and ? <= i.end_weight order by i.begin_weight",
                    Value(body, "priceId"), V(body, "area"), Value(body, "cargoType"), weight, weight).rows;
                if (items.Count == 0) throw new Exception($"没有匹配重量 {weight} 的价格");
                var row = items[0];
                long type = Convert.ToInt64(row[1]);
                decimal price = Num(row[2]), unitWeight = Num(row[3]), unitPrice = Num(row[4]);
                decimal total = type switch
                {
                    0 => price,
                    1 => weight * price,
                    2 => price + (weight > unitWeight ? Math.Ceiling((weight - unitWeight) / unitWeight) : 0) * unitPrice,
                    3 => weight * unitPrice,
                    _ => throw new Exception("未知的计价类型 " + type)
                };
                return new[] { new Dictionary<string, string> { ["priceItemId"] = row[0].ToString(), ["priceType"] = type.ToString(), ["totalAmount"] = total.ToString(System.Globalization.CultureInfo.InvariantCulture) } };
            }
    }
    throw new Exception("unknown endpoint " + path);
}

static decimal Num(object value) => value == null ? 0 : Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);

string V(JsonElement body, string name) => Value(body, name)?.ToString();

static object Value(JsonElement body, string name = null)
{
    if (name != null && !body.TryGetProperty(name, out body)) return null;
    return body.ValueKind switch
    {
        JsonValueKind.Number => body.TryGetInt64(out long l) ? l : body.GetDouble(),
        JsonValueKind.String => body.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };
}

string[] Aliases(JsonElement body) =>
    (V(body, "alias") ?? "").Split('|', ',').Select(a => a.Trim()).Where(a => a != "").Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

void SaveAliases(object id, string[] aliases)
{
    Exec("delete from t_des_alias where des_id = ?", id);
    foreach (var alias in aliases)
        Exec("insert into t_des_alias (des_id, alias) values (?, ?)", id, alias);
}

SqliteCommand Command(string sql, object[] values)
{
    var command = db.CreateCommand();
    command.CommandText = Oracle.Rewrite(sql);
    for (int i = 0; i < values.Length; i++)
        command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
    return command;
}

(List<string> columns, List<object[]> rows) Query(string sql, params object[] values)
{
    using var reader = Command(sql, values).ExecuteReader();
    // Column names keep SQLite's case, unlike Oracle, which reports unquoted names in upper case;
    // the client upper-cases them itself.
    var columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
    var rows = new List<object[]>();
    while (reader.Read())
        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
    return (columns, rows);
}

object Exec(string sql, params object[] values)
{
    using var command = Command(sql, values);
    command.ExecuteNonQuery();
    return sql.TrimStart().StartsWith("insert") ? Query("select last_insert_rowid()").rows[0][0] : null;
}
