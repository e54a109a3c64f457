using System.IO.Compression;
using System.Net.Http;
using System.Security;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

/// <summary>What the container tests (J19–J23) start from, made through the API: a warehouse of the head company, its
/// sea loading channel (carrying mode 10 海运 of the seed), an administrator's token holding that warehouse (creating
/// waybills and containers needs one), and containers and waybills named with this setup's tag.</summary>
sealed class ContainerSetup
{
    public readonly string Tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), Token;
    public readonly long Stock, Channel;
    readonly Api api;

    public ContainerSetup(Api api)
    {
        this.api = api;
        Stock = AddWarehouse("Guangzhou " + Tag);
        Token = Api.Token(1, 1, "staff", Stock, "管理员");
        Assert.Equal(0, (int)api.Post("LoadingChannels/AddLoadingChannels", new { Token, Name = "Sea " + Tag, CompanyId = 1, StockId = Stock, ShippingChannelId = 10 })["code"]);
        Channel = (long)api.Post("LoadingChannels/QueryLoadingChannels", new { Token, Name = "Sea " + Tag })["data"][0]["Id"];
    }

    public JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    public long AddWarehouse(string name)
    {
        string admin = Api.Token(1, 1);
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = admin, Name = name, CompanyId = 1 })["code"]);
        return (long)api.Post("Warehouse/QueryWarehouse", new { Token = admin, Name = name })["data"][0]["Id"];
    }

    /// <summary>AddContainer (inside number: prefix and tag) in the setup's warehouse and channel; answers its id.</summary>
    public long AddContainer(string prefix, string externalNo = null)
    {
        Assert.Equal(0, (int)Call("AddContainer", new { Token, InsideNO = prefix + Tag, ExternalNO = externalNo, LoadingDate = "2026-12-14", CompanyId = 1, StockId = Stock, CargoModeId = 10, CargoStowageModeId = Channel })["code"]);
        return (long)Query(prefix + Tag)["Id"];
    }

    public JsonNode Query(string insideNo) => Call("QueryContainer", new { Token, InsideNO = insideNo, FormNO = "PCGL" })["data"].AsArray().Single();

    public JsonNode Detail(long id) => Call("QueryContainerDetail", new { Token, Id = id.ToString() })["data"];

    /// <summary>A waybill number of this setup: the head company's code HQ, a digit, the tag.</summary>
    public string Number(int n) => $"HQ{n}{Tag}";

    /// <summary>AddWayBill in stock, by sea, in the setup's channel, mark M{n}-tag; answers its id.</summary>
    public long AddWayBill(int n, int qty = 3, decimal volume = 0.6m, decimal weight = 50)
    {
        Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", new { Token, Number = Number(n), Marks = $"M{n}-{Tag}", QTY = qty, Volume = volume, Weight = weight, GoodsName = "衣服", PortId = 4, ShippingChannelId = 10, CargoStowageModeId = Channel.ToString(), Status = "已入库" })["code"]);
        return (long)WayBill(n)["Id"];
    }

    public JsonNode WayBill(int n) => api.Post("WayBill/QueryWayBill", new { Token, Number = Number(n), page = 1, limit = 10 })["data"].AsArray().Single();

    /// <summary>Loads the waybills by scanning each at the container (ContainerLoadingScan, IsLoading "0"), then finishes
    /// the loading and enters the container into its destination warehouse (BatchModifyContainerStock).</summary>
    public void LoadAndArrive(long container, params int[] waybills)
    {
        foreach (int n in waybills)
            Assert.Equal(0, (int)Call("ContainerLoadingScan", new { Token, Id = container, WayBillNumber = Number(n), IsLoading = "0" })["code"]);
        Assert.Equal(0, (int)Call("FinishContainer", new { Token, Id = container.ToString() })["code"]);
        Assert.Equal(0, (int)Call("BatchModifyContainerStock", new { Token, Ids = new[] { container }, EndStockId = Stock, ArrivalEndStockDate = "2026-12-28 09:30:00" })["code"]);
    }

    /// <summary>After LoadAndArrive, stores the container (ContainerStorage), unloads the one carton of each waybill
    /// (ContainerUnLoading) and puts them on shelf A-01 (ContainerWaybillWarehousing); answers their cabinet waybill ids.</summary>
    public long[] Shelve(long container, params int[] waybills)
    {
        LoadAndArrive(container, waybills);
        string insideNo = (string)Detail(container)["InsideNO"];
        Assert.Equal(0, (int)Call("ContainerStorage", new { Token, Id = container })["code"]);
        foreach (int n in waybills)
            Assert.Equal(0, (int)Call("ContainerUnLoading", new { Token, ContainerNo = insideNo, DONO = Number(n) })["code"]);
        Assert.Equal(0, (int)Call("ContainerWaybillWarehousing", new { Token, ShelfNO = "A-01", lstDONO = waybills.Select(Number) })["code"]);
        var rows = Call("QueryContainerUnLoadingInfo", new { Token, ContainerNo = insideNo })["data"].AsArray();
        return waybills.Select(n => (long)rows.Single(r => (string)r["DONO"] == Number(n))["Id"]).ToArray();
    }

    /// <summary>Uploads a file with Container/UpLoadContainerFile, as the import pages do; answers the name an import reads it by.</summary>
    public string Upload(string name, byte[] content)
    {
        using var http = new HttpClient();
        var form = new MultipartFormDataContent { { new StringContent(Tag), "FileName" }, { new ByteArrayContent(content), "file", name } };
        var answer = JsonNode.Parse(http.PostAsync(api.BaseUrl + "api/Container/UpLoadContainerFile", form).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal(0, (int)answer["code"]);
        return (string)answer["filename"];
    }

    /// <summary>A one-sheet .xlsx holding the rows as text cells (an empty row is left blank).</summary>
    public static byte[] Sheet(params string[][] rows)
    {
        const string ns = "http://schemas.openxmlformats.org/", rel = ns + "package/2006/relationships", main = ns + "spreadsheetml/2006/main";
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            void Part(string path, string xml) { using var w = new StreamWriter(zip.CreateEntry(path).Open()); w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml); }
            Part("[Content_Types].xml", $"<Types xmlns=\"{ns}package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
            Part("_rels/.rels", $"<Relationships xmlns=\"{rel}\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Part("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{ns}officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Part("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{rel}\"><Relationship Id=\"rId1\" Type=\"{ns}officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            Part("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData>" + string.Concat(rows.Select((row, r) => $"<row r=\"{r + 1}\">"
                + string.Concat(row.Select((v, c) => v == "" ? "" : $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(v)}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
        }
        return stream.ToArray();
    }
}
