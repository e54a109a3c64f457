/*
 * Runs the waybill invoice (declaration line) actions end to end through the shared Api and checks
 * each answer by reading the lines back, not by trusting success codes alone. The first test adds,
 * modifies and deletes lines on one waybill. It then uploads a spreadsheet whose import only
 * parses the rows and returns them, so a second call is needed to write them. The second test
 * takes waybills through receiving, container loading and finishing, and shows that the customer
 * invoice list stays empty until the container is finished. Each test builds its own Kit, so its
 * waybills stay apart from other tests' data.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Invoices: WayBill/ImportWayBillInvoice BatchAddWaybillInvoice AddWayBillInvoice ModifyWayBillInvoice DeleteWayBillInvoice QueryWayBillInvoice QueryCustomerInvoiceInfo
[Collection("api")]
public class WayBillInvoiceTests(Api api)
{
    /// <summary>
    /// Every action in this class sits under the WayBill route; container actions are posted
    /// directly through api.Post instead.
    /// </summary>
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void InvoiceLinesAreAddedChangedDeletedAndImported()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long first = kit.AddWayBill(1), second = kit.AddWayBill(2);
        // Reads a waybill's current invoice lines; the test re-queries after each change to see
        // what the server stored.
        JsonArray Lines(long id) => Call("QueryWayBillInvoice", new { Token = token, WayBillId = id })["data"].AsArray();

        Assert.Equal(0, (int)Call("AddWayBillInvoice", new { Token = token, WayBillId = first, DeclareName = "台灯", DeclareEnName = "Desk lamp", QTY = 10, OutQTY = 2, Price = 12.5, Amount = 125, CurrencyId = 1, ExchangeRate = 1 })["code"]);
        Assert.Equal(0, (int)Call("AddWayBillInvoice", new { Token = token, WayBillId = first, DeclareName = "灯泡", DeclareEnName = "Bulb", QTY = 100, OutQTY = 1, Price = 0.5, Amount = 50, CurrencyId = 1, ExchangeRate = 1 })["code"]);
        // lines[1] is taken to be the Bulb line, so the query must list lines in the order they
        // were added.
        long[] lines = Lines(first).Select(l => (long)l["Id"]).ToArray();
        // Only QTY and Amount are sent; the later check shows that the English name and currency
        // survive this partial update.
        Assert.Equal(0, (int)Call("ModifyWayBillInvoice", new { Token = token, Id = lines[1], QTY = 120, Amount = 60 })["code"]);
        Assert.Equal("删除成功！", (string)Call("DeleteWayBillInvoice", new { Token = token, Id = lines[0], WayBillId = first })["msg"]);
        var kept = Assert.Single(Lines(first));
        // CurrencyId 1 comes back as the currency name 人民币 in CurrencyName.
        Assert.Equal(("Bulb", 120, 60m, "人民币"), ((string)kept["DeclareEnName"], (int)kept["QTY"], (decimal)kept["Amount"], (string)kept["CurrencyName"]));

        // The import reads the sheet (waybill id, names, outer packages, pieces, unit price, currency, rate) and answers
        // the lines with the bills that have lines already; the page sends them back to replace those bills' lines.
        string file = kit.Upload("WayBill/uploadfile", $"invoice-{kit.Tag}.xlsx", Xlsx.Sheet(
            new[] { "收货单号", "中文品名", "英文品名", "外包装件数", "件数", "单价", "币别", "汇率" },
            new[] { first.ToString(), "台灯", "Desk lamp", "2", "10", "12.5", "人民币", "1" },
            new[] { second.ToString(), "沙发", "Sofa", "1", "2", "300", "马来西亚林吉特", "0.65" }));
        var imported = Call("ImportWayBillInvoice", new { Token = token, FilePath = file })["data"];
        Assert.Equal(new[] { first }, imported["lstWayBillId"].AsArray().Select(i => (long)i));
        // Amounts are pieces times unit price: 10 × 12.5 = 125 for the lamp row and 2 × 300 = 600
        // for the sofa row.
        Assert.Equal(new[] { 125m, 600m }, imported["DeclareCollection"].AsArray().Select(l => (decimal)l["Amount"]));
        // Both lists are posted back unchanged, as the page would send them.
        Assert.Equal("导入成功", (string)Call("BatchAddWaybillInvoice", new { Token = token, lstWayBillId = imported["lstWayBillId"], DeclareCollection = imported["DeclareCollection"] })["msg"]);

        // The first waybill's earlier Bulb line is gone, because its lines were replaced by the
        // single imported lamp line.
        Assert.Equal(new[] { ("Desk lamp", 10, 125m, "人民币") }, Lines(first).Select(l => ((string)l["DeclareEnName"], (int)l["QTY"], (decimal)l["Amount"], (string)l["CurrencyName"])));
        // The second waybill had no lines, so it simply gains the sofa line with the sheet's rate.
        Assert.Equal(new[] { ("Sofa", 2, 600m, 0.65m) }, Lines(second).Select(l => ((string)l["DeclareEnName"], (int)l["QTY"], (decimal)l["Amount"], (decimal)l["ExchangeRate"])));
    }

    [Fact]
    public void AFinishedContainerListsEachCustomerForItsInvoice()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        // Both waybills belong to one customer, which is why a single customer row is expected
        // after finishing.
        long customer = kit.CustomerId, first = kit.AddWayBill(1, new { CustomerId = customer }), second = kit.AddWayBill(2, new { CustomerId = customer });
        // kit.Receive answers the new volume line's id, which BatchModifyIDNGoodsNature takes as
        // text in IdList.
        Assert.Equal(0, (int)Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { kit.Receive(first, 50, 40, 30).ToString(), kit.Receive(second, 50, 40, 30).ToString() } })["code"]);
        // The container's inside number is this prefix plus kit.Tag, and QueryCustomerInvoiceInfo
        // is searched by that same value.
        long container = kit.AddContainer("GZKL-", new { EndPortId = 4, LoadingDate = "2026-12-01" });
        foreach (int n in new[] { 1, 2 })
            Assert.Equal(0, (int)api.Post("Container/ContainerLoadingScan", new { Token = token, Id = container, WayBillNumber = kit.Number(n) })["code"]);
        JsonArray Customers() => Call("QueryCustomerInvoiceInfo", new { Token = token, InsideNO = "GZKL-" + kit.Tag })["data"].AsArray();

        // A container that is loaded but not finished yields no customer rows.
        Assert.Empty(Customers());
        Assert.Equal(0, (int)api.Post("Container/FinishContainer", new { Token = token, Id = container.ToString() })["code"]);
        var row = Assert.Single(Customers());
        // The new row starts with IsExportInvoice as the text "0" and AuditStatus as the number 0.
        Assert.Equal((container, kit.CustomerNumber, "0", 0), ((long)row["ContainerId"], (string)row["CustomerNumber"], (string)row["IsExportInvoice"], (int)row["AuditStatus"]));
    }
}
