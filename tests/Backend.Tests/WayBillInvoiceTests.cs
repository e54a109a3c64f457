using System.IO.Compression;
using System.Security;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J36 Invoices: WayBill/ImportWayBillInvoice BatchAddWaybillInvoice AddWayBillInvoice ModifyWayBillInvoice DeleteWayBillInvoice QueryWayBillInvoice QueryCustomerInvoiceInfo
[Collection("api")]
public class WayBillInvoiceTests(Api api)
{
    [Fact]
    public void InvoiceLinesAreAddedChangedDeletedAndImported()
    {
        var kit = new WaybillKit(api);
        string token = kit.Token;
        long first = kit.AddWayBill(1), second = kit.AddWayBill(2);
        JsonArray Lines(long id) => kit.Call("QueryWayBillInvoice", new { Token = token, WayBillId = id })["data"].AsArray();

        Assert.Equal(0, (int)kit.Call("AddWayBillInvoice", new { Token = token, WayBillId = first, DeclareName = "台灯", DeclareEnName = "Desk lamp", QTY = 10, OutQTY = 2, Price = 12.5, Amount = 125, CurrencyId = 1, ExchangeRate = 1 })["code"]);
        Assert.Equal(0, (int)kit.Call("AddWayBillInvoice", new { Token = token, WayBillId = first, DeclareName = "灯泡", DeclareEnName = "Bulb", QTY = 100, OutQTY = 1, Price = 0.5, Amount = 50, CurrencyId = 1, ExchangeRate = 1 })["code"]);
        long[] lines = Lines(first).Select(l => (long)l["Id"]).ToArray();
        Assert.Equal(0, (int)kit.Call("ModifyWayBillInvoice", new { Token = token, Id = lines[1], QTY = 120, Amount = 60 })["code"]);
        Assert.Equal("删除成功！", (string)kit.Call("DeleteWayBillInvoice", new { Token = token, Id = lines[0], WayBillId = first })["msg"]);
        var kept = Assert.Single(Lines(first));
        Assert.Equal(("Bulb", 120, 60m, "人民币"), ((string)kept["DeclareEnName"], (int)kept["QTY"], (decimal)kept["Amount"], (string)kept["CurrencyName"]));

        // The import reads the sheet (waybill id, names, outer packages, pieces, unit price, currency, rate) and answers
        // the lines with the bills that have lines already; the page sends them back to replace those bills' lines.
        string file = (string)kit.Upload("uploadfile", $"invoice-{kit.Tag}.xlsx", Sheet(
            new[] { "收货单号", "中文品名", "英文品名", "外包装件数", "件数", "单价", "币别", "汇率" },
            new[] { first.ToString(), "台灯", "Desk lamp", "2", "10", "12.5", "人民币", "1" },
            new[] { second.ToString(), "沙发", "Sofa", "1", "2", "300", "马来西亚林吉特", "0.65" }))["data"];
        var imported = kit.Call("ImportWayBillInvoice", new { Token = token, FilePath = file })["data"];
        Assert.Equal(new[] { first }, imported["lstWayBillId"].AsArray().Select(i => (long)i));
        Assert.Equal(new[] { 125m, 600m }, imported["DeclareCollection"].AsArray().Select(l => (decimal)l["Amount"]));
        Assert.Equal("导入成功", (string)kit.Call("BatchAddWaybillInvoice", new { Token = token, lstWayBillId = imported["lstWayBillId"], DeclareCollection = imported["DeclareCollection"] })["msg"]);

        Assert.Equal(new[] { ("Desk lamp", 10, 125m, "人民币") }, Lines(first).Select(l => ((string)l["DeclareEnName"], (int)l["QTY"], (decimal)l["Amount"], (string)l["CurrencyName"])));
        Assert.Equal(new[] { ("Sofa", 2, 600m, 0.65m) }, Lines(second).Select(l => ((string)l["DeclareEnName"], (int)l["QTY"], (decimal)l["Amount"], (decimal)l["ExchangeRate"])));
    }

    [Fact]
    public void AFinishedContainerListsEachCustomerForItsInvoice()
    {
        var kit = new WaybillKit(api);
        string token = kit.Token;
        long customer = kit.Customer(), first = kit.AddWayBill(1, customer), second = kit.AddWayBill(2, customer);
        Assert.Equal(0, (int)kit.Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { kit.Receive(first, 50, 40, 30).ToString(), kit.Receive(second, 50, 40, 30).ToString() } })["code"]);
        Assert.Equal(0, (int)api.Post("LoadingChannels/AddLoadingChannels", new { Token = token, Number = "SK" + kit.Tag, Name = "Sea KL " + kit.Tag, CompanyId = 1, StockId = kit.Stock, ShippingChannelId = 10 })["code"]);
        long channel = (long)api.Post("LoadingChannels/QueryLoadingChannels", new { Token = token })["data"].AsArray().Single(c => (string)c["Name"] == "Sea KL " + kit.Tag)["Id"];
        Assert.Equal(0, (int)kit.Call("BatchModifyCargoStowageMode", new { Token = token, ChannelId = channel, wayBills = new[] { new { Id = first }, new { Id = second } } })["code"]);
        Assert.Equal(0, (int)api.Post("Container/AddContainer", new { Token = token, InsideNO = "GZKL-" + kit.Tag, StockId = kit.Stock, EndPortId = 4, CargoModeId = 10, CargoStowageModeId = channel, CompanyId = 1, LoadingDate = "2026-12-01" })["code"]);
        long container = (long)api.Post("Container/QueryContainer", new { Token = token, Keywords = "GZKL-" + kit.Tag, FormNO = "PCGL" })["data"][0]["Id"];
        foreach (int n in new[] { 1, 2 })
            Assert.Equal(0, (int)api.Post("Container/ContainerLoadingScan", new { Token = token, Id = container, WayBillNumber = kit.Number(n) })["code"]);
        JsonArray Customers() => kit.Call("QueryCustomerInvoiceInfo", new { Token = token, InsideNO = "GZKL-" + kit.Tag })["data"].AsArray();

        Assert.Empty(Customers());
        Assert.Equal(0, (int)api.Post("Container/FinishContainer", new { Token = token, Id = container.ToString() })["code"]);
        var row = Assert.Single(Customers());
        Assert.Equal((container, "C" + kit.Tag, "0", 0), ((long)row["ContainerId"], (string)row["CustomerNumber"], (string)row["IsExportInvoice"], (int)row["AuditStatus"]));
    }

    /// <summary>A one-sheet .xlsx holding the rows as text cells.</summary>
    static byte[] Sheet(params string[][] rows)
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
