using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

/// <summary>The data the tests start from, made through the API. One warehouse of the head company for the whole run
/// (creating waybills and containers needs one), its sea loading channel (carrying mode 10 海运 of the seed) and an
/// administrator's token holding it; per kit a tag, a customer C&lt;tag&gt;, its shipping mark, waybills HQ&lt;n&gt;&lt;tag&gt;
/// (HQ is the head company's code) and containers &lt;prefix&gt;&lt;tag&gt;. The body a test sends is the kit's defaults
/// with the fields the test names laid over them.</summary>
sealed class Kit(Api api)
{
    static readonly string run = Guid.NewGuid().ToString("N")[..6].ToUpper();
    static long? stock, channel;
    public const string Tel = "0812345678";
    public readonly string Tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
    long? customerId;
    string mark;

    public string StockName => "Guangzhou " + run;
    public long Stock => stock ??= AddWarehouse(StockName);
    public string Token => Api.Token(1, 1, "staff", Stock, "管理员");
    public string ChannelName => "Sea " + run;
    public long Channel => channel ??= AddChannel();

    long AddChannel()
    {
        Assert.Equal(0, (int)api.Post("LoadingChannels/AddLoadingChannels", new { Token, Name = ChannelName, CompanyId = 1, StockId = Stock, ShippingChannelId = 10 })["code"]);
        return (long)api.Post("LoadingChannels/QueryLoadingChannels", new { Token, Name = ChannelName })["data"][0]["Id"];
    }

    /// <summary>AddWarehouse in a company, by its staff; answers the warehouse's id.</summary>
    public long AddWarehouse(string name, long companyId = 1)
    {
        string staff = Api.Token(1, companyId);
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = staff, Name = name, CompanyId = companyId })["code"]);
        return (long)api.Post("Warehouse/QueryWarehouse", new { Token = staff, Name = name })["data"][0]["Id"];
    }

    /// <summary>AddCustomer "Toko &lt;number&gt;" of the head company (inviter: the customer who invited it); answers its id.</summary>
    public long AddCustomer(string number, long? inviter = null)
    {
        string staff = Api.Token(1, 1);
        Assert.Equal(0, (int)api.Post("Customer/AddCustomer", new { Token = staff, Number = number, Name = "Toko " + number, Tel, CustomerId = inviter })["code"]);
        return (long)api.Post("Customer/QueryCustomer", new { Token = staff, Number = number })["data"][0]["Id"];
    }

    /// <summary>The kit's customer C&lt;tag&gt;, "Toko C&lt;tag&gt;", made when CustomerId is first read.</summary>
    public string CustomerNumber => "C" + Tag;
    public string CustomerName => "Toko C" + Tag;
    public long CustomerId => customerId ??= AddCustomer(CustomerNumber);

    /// <summary>A customer's own token: WxPay/BindWxGzhLogin with its number and the MD5 of the default password 888888.</summary>
    public string CustomerToken(string number = null)
    {
        if (number == null) { _ = CustomerId; number = CustomerNumber; }
        return Uri.EscapeDataString((string)api.Post("WxPay/BindWxGzhLogin", new { Email = number, Pwd = "21218CCA77804D2BA1922C33E0151105" })["data"]["Token"]);
    }

    /// <summary>The customer's shipping mark BD&lt;tag&gt; (Kuala Lumpur): a waybill with this mark belongs to the customer.</summary>
    public string Mark => mark ??= AddMark();

    string AddMark()
    {
        Assert.Equal(0, (int)api.Post("WayBill/AddShippingMarks", new { Token, Number = "BD" + Tag, CustomerId, ShipToCountry = 4, ShipToState = "Kuala Lumpur", ShipToCity = "Kuala Lumpur", ShipToAddr = "Jalan Ampang 8", ShipToContact = "Ali", ShipToTel = "012-3456789", ShipToPostCode = "50450" })["code"]);
        return "BD" + Tag;
    }

    public string Number(int n) => $"HQ{n}{Tag}";

    /// <summary>AddWayBill HQ&lt;n&gt;&lt;tag&gt;, mark M&lt;n&gt;-&lt;tag&gt;, 3 cartons of 衣服 (0.6 m³, 50 kg) in stock, by sea in the run's channel,
    /// with the fields given laid over; answers the new waybill's id.</summary>
    public long AddWayBill(int n, object fields = null)
    {
        var body = Body(fields, new() { ["Token"] = Token, ["Number"] = Number(n), ["Marks"] = $"M{n}-{Tag}", ["QTY"] = 3, ["Volume"] = 0.6m, ["Weight"] = 50m, ["GoodsName"] = "衣服",
            ["PortId"] = 4, ["ShippingChannelId"] = 10, ["CargoStowageModeId"] = Channel.ToString(), ["Status"] = "已入库" });
        Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", body)["code"]);
        return (long)Bill(((string)body["Number"]).ToUpper())["Id"];
    }

    public JsonNode Bill(int n) => Bill(Number(n));

    public JsonNode Bill(string number) => api.Post("WayBill/QueryWayBill", new { Token, Number = number, page = 1, limit = 10 })["data"].AsArray().Single();

    /// <summary>WayBillReceiving: one volume line of 衣服 (cm; weight a carton, kg), with the fields given laid over; answers the line's id.</summary>
    public long Receive(long id, decimal length, decimal width, decimal height, int qty = 1, decimal weight = 10, object fields = null)
    {
        var body = Body(fields, new() { ["Token"] = Token, ["WayBillId"] = id, ["GoodsName"] = "衣服", ["Length"] = length, ["Width"] = width, ["Height"] = height, ["QTY"] = qty, ["Weight"] = weight });
        Assert.Equal(0, (int)api.Post("WayBill/WayBillReceiving", body)["code"]);
        return (long)api.Post("WayBill/QueryWayBillDetailById", new { Token, Id = id })["data"]["VolumeCollection"].AsArray().Last()["PackagingId"];
    }

    /// <summary>Moves waybills to a status with a waybill track (Track/BacthAddWayBillTrack with a stage), as the track page does.</summary>
    public void Track(string stage, params long[] ids) =>
        Assert.Equal(0, (int)api.Post("Track/BacthAddWayBillTrack", new { Token, ids = string.Join(",", ids), TrackId = 6, Stage = stage, CreateDate = "2026-12-01 09:00:00", Location = "Nansha" })["code"]);

    /// <summary>Volume lines with an Indonesian class, shipped, confirmed and priced: the receivables of the waybills (GenerateReceivableInfo).</summary>
    public void Receivables(long[] ids, long[] lines)
    {
        Assert.Equal(0, (int)api.Post("WayBill/BatchModifyIDNGoodsNature", new { Token, Id = 11, IdList = lines.Select(l => l.ToString()) })["code"]);
        Track("已出货", ids);
        Assert.Equal(0, (int)api.Post("WayBill/BatchConfirmIDNGoodsNature", new { Token, IdList = ids.Select(i => i.ToString()) })["code"]);
        Assert.Equal(0, (int)api.Post("WayBill/GenerateReceivableInfo", new { Token, WaybillIds = ids.Select(i => i.ToString()) })["code"]);
    }

    /// <summary>Rows of a table as the generic data page reads them (Currency/GetDataList).</summary>
    public JsonArray Rows(string table, string condition) =>
        api.Post("Currency/GetDataList", new Dictionary<string, object> { ["Token"] = Token, ["bm表名"] = table, ["fhdtj返回的条件"] = condition })["data"].AsArray();

    /// <summary>AddContainer &lt;prefix&gt;&lt;tag&gt; loading 2026-12-14 in the run's warehouse, by sea in its channel, with the fields given
    /// laid over; answers its id.</summary>
    public long AddContainer(string prefix, object fields = null)
    {
        var body = Body(fields, new() { ["Token"] = Token, ["InsideNO"] = prefix + Tag, ["LoadingDate"] = "2026-12-14", ["CompanyId"] = 1, ["StockId"] = Stock, ["CargoModeId"] = 10, ["CargoStowageModeId"] = Channel });
        Assert.Equal(0, (int)api.Post("Container/AddContainer", body)["code"]);
        return (long)Container(prefix + Tag)["Id"];
    }

    public JsonNode Container(string insideNo) => api.Post("Container/QueryContainer", new { Token, InsideNO = insideNo, FormNO = "PCGL" })["data"].AsArray().Single();

    public JsonNode Detail(long container) => api.Post("Container/QueryContainerDetail", new { Token, Id = container.ToString() })["data"];

    /// <summary>Loads the waybills by scanning each at the container (ContainerLoadingScan, IsLoading "0"), then finishes
    /// the loading and enters the container into its destination warehouse (BatchModifyContainerStock).</summary>
    public void LoadAndArrive(long container, params int[] waybills)
    {
        foreach (int n in waybills)
            Assert.Equal(0, (int)api.Post("Container/ContainerLoadingScan", new { Token, Id = container, WayBillNumber = Number(n), IsLoading = "0" })["code"]);
        Assert.Equal(0, (int)api.Post("Container/FinishContainer", new { Token, Id = container.ToString() })["code"]);
        Assert.Equal(0, (int)api.Post("Container/BatchModifyContainerStock", new { Token, Ids = new[] { container }, EndStockId = Stock, ArrivalEndStockDate = "2026-12-28 09:30:00" })["code"]);
    }

    /// <summary>Waybills of one carton each, loaded and arrived (LoadAndArrive); then stores the container (ContainerStorage),
    /// unloads the waybills (ContainerUnLoading) and puts them on shelf A-01 (ContainerWaybillWarehousing); answers their
    /// cabinet waybill ids.</summary>
    public long[] Shelve(long container, params int[] waybills)
    {
        foreach (int n in waybills) AddWayBill(n, new { QTY = 1, Volume = 0.2m, Weight = 15 });
        LoadAndArrive(container, waybills);
        string insideNo = (string)Detail(container)["InsideNO"];
        Assert.Equal(0, (int)api.Post("Container/ContainerStorage", new { Token, Id = container })["code"]);
        foreach (int n in waybills)
            Assert.Equal(0, (int)api.Post("Container/ContainerUnLoading", new { Token, ContainerNo = insideNo, DONO = Number(n) })["code"]);
        Assert.Equal(0, (int)api.Post("Container/ContainerWaybillWarehousing", new { Token, ShelfNO = "A-01", lstDONO = waybills.Select(Number) })["code"]);
        var rows = api.Post("Container/QueryContainerUnLoadingInfo", new { Token, ContainerNo = insideNo })["data"].AsArray();
        return waybills.Select(n => (long)rows.Single(r => (string)r["DONO"] == Number(n))["Id"]).ToArray();
    }

    /// <summary>Uploads a file as an import page does (WayBill/uploadfile, or Container/UpLoadContainerFile, which names it
    /// by the tag); answers the name the import reads it by.</summary>
    public string Upload(string route, string name, byte[] content)
    {
        var answer = api.Upload(route, name, content, Tag);
        Assert.Equal(0, (int)answer["code"]);
        return (string)(answer["filename"] ?? answer["data"]);
    }

    static Dictionary<string, object> Body(object fields, Dictionary<string, object> body)
    {
        foreach (var p in fields?.GetType().GetProperties() ?? []) body[p.Name] = p.GetValue(fields);
        return body;
    }
}
