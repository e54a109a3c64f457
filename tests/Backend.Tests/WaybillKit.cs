using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

/// <summary>What the waybill money, status and photo tests (J31–J38) start from, made through the API: a warehouse of
/// the head company (creating waybills needs one) and an administrator's token bound to it; waybills numbered
/// HQ&lt;n&gt;&lt;tag&gt; (HQ is the head company's code).</summary>
sealed class WaybillKit(Api api)
{
    public readonly string Tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
    public string Token => token ??= Api.Token(1, 1, "staff", Stock, "管理员");
    public long Stock => stock ??= Warehouse();
    string token;
    long? stock;

    long Warehouse()
    {
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = Api.Token(1, 1), Name = "Guangzhou " + Tag, CompanyId = 1 })["code"]);
        return (long)api.Post("Warehouse/QueryWarehouse", new { Token = Api.Token(1, 1), Name = "Guangzhou " + Tag })["data"][0]["Id"];
    }

    public JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    public string Number(int n) => $"HQ{n}{Tag}";

    /// <summary>A customer numbered C&lt;tag&gt;; answers its id.</summary>
    public long Customer()
    {
        Assert.Equal(0, (int)api.Post("Customer/AddCustomer", new { Token, Number = "C" + Tag, Name = "Toko " + Tag, Tel = "0812-" + Tag })["code"]);
        return (long)api.Post("Customer/QueryCustomer", new { Token, Keywords = "C" + Tag })["data"][0]["Id"];
    }

    /// <summary>AddWayBill (sea freight, in stock); answers the new waybill's id.</summary>
    public long AddWayBill(int n, long? customerId = null, string marks = null, long? shippingChannelId = 10)
    {
        Assert.Equal(0, (int)Call("AddWayBill", new { Token, Number = Number(n), CustomerId = customerId, Marks = marks, QTY = 2, Weight = 20, GoodsName = "lamps", Status = "已入库", ShippingChannelId = shippingChannelId })["code"]);
        return (long)Bill(n)["Id"];
    }

    public JsonNode Bill(int n) => Call("QueryWayBill", new { Token, Number = Number(n), page = 1, limit = 10 })["data"].AsArray().Single();

    /// <summary>WayBillReceiving: one volume line (cm, unit weight kg); answers the line's id.</summary>
    public long Receive(long id, decimal length, decimal width, decimal height, int qty = 1, decimal weight = 10)
    {
        Assert.Equal(0, (int)Call("WayBillReceiving", new { Token, WayBillId = id, GoodsName = "lamps", Length = length, Width = width, Height = height, QTY = qty, Weight = weight })["code"]);
        return (long)Call("QueryWayBillDetailById", new { Token, Id = id })["data"]["VolumeCollection"].AsArray().Last()["PackagingId"];
    }

    /// <summary>Moves waybills to a status with a waybill track (Track/BacthAddWayBillTrack with a stage), as the track page does.</summary>
    public void Track(string stage, params long[] ids) =>
        Assert.Equal(0, (int)api.Post("Track/BacthAddWayBillTrack", new { Token, ids = string.Join(",", ids), TrackId = 6, Stage = stage, CreateDate = "2026-12-01 09:00:00", Location = "Nansha" })["code"]);

    /// <summary>Volume lines with an Indonesian class, shipped, confirmed and priced: the receivables of the waybills (GenerateReceivableInfo).</summary>
    public void Receivables(long[] ids, long[] lines)
    {
        Assert.Equal(0, (int)Call("BatchModifyIDNGoodsNature", new { Token, Id = 11, IdList = lines.Select(l => l.ToString()) })["code"]);
        Track("已出货", ids);
        Assert.Equal(0, (int)Call("BatchConfirmIDNGoodsNature", new { Token, IdList = ids.Select(i => i.ToString()) })["code"]);
        Assert.Equal(0, (int)Call("GenerateReceivableInfo", new { Token, WaybillIds = ids.Select(i => i.ToString()) })["code"]);
    }

    /// <summary>Rows of a table as the generic data page reads them (Currency/GetDataList).</summary>
    public JsonArray Rows(string table, string condition) =>
        api.Post("Currency/GetDataList", new Dictionary<string, object> { ["Token"] = Token, ["bm表名"] = table, ["fhdtj返回的条件"] = condition })["data"].AsArray();

    /// <summary>Uploads a file as the pages do (multipart); answers the upload's JSON.</summary>
    public JsonNode Upload(string action, string name, byte[] content)
    {
        using var http = new HttpClient();
        var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
        return JsonNode.Parse(http.PostAsync(api.BaseUrl + "api/WayBill/" + action, form).Result.Content.ReadAsStringAsync().Result);
    }
}
