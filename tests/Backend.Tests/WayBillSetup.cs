using System.IO.Compression;
using System.Net.Http;
using System.Security;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

/// <summary>What the waybill tests (J26–J30) start from, made through the API: a warehouse of the head company
/// (creating waybills needs one), an administrator's token with it, and a customer with a shipping mark (imported
/// from a sheet, as the marks page does), so that a waybill with that mark belongs to the customer.</summary>
sealed class WayBillSetup
{
    public readonly string Tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), Token, Mark, CustomerName, CustomerNumber;
    public readonly long Stock, CustomerId;
    readonly Api api;

    public WayBillSetup(Api api)
    {
        this.api = api;
        string staff = Api.Token(1, 1);
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = staff, Name = "Guangzhou " + Tag, CompanyId = 1 })["code"]);
        Stock = (long)api.Post("Warehouse/QueryWarehouse", new { Token = staff, Name = "Guangzhou " + Tag })["data"][0]["Id"];
        Token = Api.Token(1, 1, "staff", Stock, "管理员");
        CustomerName = "Budi " + Tag;
        Assert.Equal(0, (int)api.Post("Customer/AddCustomer", new { Token, Name = CustomerName, Tel = "0812-" + Tag })["code"]);
        var customer = api.Post("Customer/QueryCustomer", new { Token, Keywords = CustomerName })["data"][0];
        (CustomerId, CustomerNumber) = ((long)customer["Id"], (string)customer["Number"]);
        Mark = "BD" + Tag;
        string file = Upload($"marks-{Tag}.xlsx", Sheet(MarkHeader, [Mark, "", CustomerName, "马来西亚", "Ali", "50450", "012-3456789", "Jalan Ampang 8", "", "Kuala Lumpur", "Kuala Lumpur", ""]));
        Assert.Equal(0, (int)api.Post("WayBill/ImportShippingMarks", new { Token, FilePath = file })["code"]);
    }

    /// <summary>The columns of the shipping-mark import sheet (WayBill/ImportShippingMarks).</summary>
    public static readonly string[] MarkHeader = ["唛头", "标签", "客户", "国家", "联系人", "邮编", "电话", "详细地址", "邮箱", "州/省", "城市", "备注"];

    /// <summary>A waybill number of this setup: the head company's code HQ, a digit, the tag.</summary>
    public string Number(int n) => $"HQ{n}{Tag}";

    /// <summary>AddWayBill with the setup's token; answers the new waybill's id.</summary>
    public long AddWayBill(string number, int qty = 2, string status = "已入库", long shippingChannelId = 10)
    {
        var added = api.Post("WayBill/AddWayBill", new { Token, Number = number, Marks = Mark, QTY = qty, Weight = 20.5, Volume = 0.2, GoodsName = "衣服", Status = status, ShippingChannelId = shippingChannelId });
        Assert.Equal(0, (int)added["code"]);
        return (long)Query(number.ToUpper())["Id"];
    }

    /// <summary>A volume line received on a waybill (WayBillReceiving): dimensions in cm, unit weight in kg.</summary>
    public void Receive(long wayBillId, string goodsName, int qty, decimal length, decimal width, decimal height, decimal weight, string boxNo = null, long? idnGoodsNatureId = null) =>
        Assert.Equal(0, (int)api.Post("WayBill/WayBillReceiving", new { Token, WayBillId = wayBillId, GoodsName = goodsName, QTY = qty, Length = length, Width = width, Height = height, Weight = weight, BoxNo = boxNo, IDNGoodsNatureId = idnGoodsNatureId })["code"]);

    public JsonNode Query(string number) => api.Post("WayBill/QueryWayBill", new { Token, Number = number, page = 1, limit = 10 })["data"].AsArray().Single();

    /// <summary>The customer's own token: WxPay/BindWxGzhLogin with its number and the MD5 of the default password 888888.</summary>
    public string CustomerToken() =>
        Uri.EscapeDataString((string)api.Post("WxPay/BindWxGzhLogin", new { Email = CustomerNumber, Pwd = "21218CCA77804D2BA1922C33E0151105" })["data"]["Token"]);

    /// <summary>Uploads a file with WayBill/uploadfile, as the import pages do; answers the name an import reads it by.</summary>
    public string Upload(string name, byte[] content)
    {
        using var http = new HttpClient();
        var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name } };
        var answer = JsonNode.Parse(http.PostAsync(api.BaseUrl + "api/WayBill/uploadfile", form).Result.Content.ReadAsStringAsync().Result);
        Assert.Equal(0, (int)answer["code"]);
        return (string)answer["data"];
    }

    /// <summary>A one-sheet .xlsx holding the rows as text cells.</summary>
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
                + string.Concat(row.Select((v, c) => $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(v)}</t></is></c>")) + "</row>")) + "</sheetData></worksheet>");
        }
        return stream.ToArray();
    }
}
