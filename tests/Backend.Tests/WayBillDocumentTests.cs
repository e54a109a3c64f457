/*
 * Drives one end-to-end scenario through the waybill document exports. It creates two received
 * sea-freight waybills and loads them into a container finished today. It charges their freight
 * and gathers it into a customer statement. It then calls each label, statement, arrival-note,
 * picking and master-list action and checks chosen cells of the answered workbooks. The local Call
 * fails the test with the route and message on any non-zero code. Export takes the file name
 * answered in msg, and Open loads that file. The setup order matters: receivables are saved
 * against received lines, and the statement is built from those receivables.
 */
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Waybill documents: WayBill/DownloadHYPackageLabel BatchDownloadHYPackageLabel ExportWaybillDetails ExportAccountStatement ExportAccountStatementByContainer_MF ExportAccountStatementDetails ExportReachWayBill PrintPickingLabel ExportCustomerVolumeStatistics BatchGetGroupPrintDataCOMONE ExportMasterList ExportMasterDetailsList CustomerExportMasterList CustomerExportMasterDetailsList ExportAccountStatement_ZY
[Collection("api")]
public class WayBillDocumentTests(Api api)
{
    [Fact]
    public void EachDocumentOfShippedWaybillsHoldsThem()
    {
        var kit = new Kit(api);
        // ins is what the exports are expected to show beside each waybill. It pairs the "HF"
        // given to AddContainer with the run's tag.
        string tag = kit.Tag, n1 = kit.Number(1), n2 = kit.Number(2), mark = "TAN" + tag, ins = "HF" + tag, customer = kit.CustomerName, token = kit.Token;
        long customerId = kit.CustomerId;
        JsonNode Call(string route, object body)
        {
            var answer = api.Post(route, body);
            // The failure text carries the route and the server message, so a failing step names
            // itself.
            Assert.True((int)answer["code"] == 0, $"{route}: {answer["msg"]}");
            return answer;
        }
        string Export(string action, object body) => (string)Call("WayBill/" + action, body)["msg"];
        Xlsx Open(string action, object body) => Xlsx.Export(api, Export(action, body));

        // Sea freight in the run's loading channel, a container loaded today.
        var bills = new[] { (Number: n1, Goods: "不锈钢餐具", Box: "C1", Qty: 8, Weight: 30.5, Remarks: "易碎"), (Number: n2, Goods: "LED灯具", Box: "D1", Qty: 4, Weight: 15.0, Remarks: "") };
        // Ids and line ids are kept in bill order. The Zip below pairs them by position with the
        // expected volumes and amounts.
        var ids = new List<long>();
        var lines = new List<long>();
        foreach (var (_, goods, box, qty, weight, remarks) in bills)
        {
            // Passing ids.Count + 1 gives sequence numbers 1 and 2, matching kit.Number(1) and
            // kit.Number(2). Total weight is per-box weight times quantity: 30.5 × 8 = 244, the
            // "244" checked in the details export. Volumes come out as 0.96 and 0.48.
            long id = kit.AddWayBill(ids.Count + 1, new { CustomerId = customerId, Marks = mark, GoodsName = goods, QTY = qty, Weight = weight * qty, Volume = 0.12 * qty, Remarks = remarks, Consignees = "Tan Ah Kow", Tel = "0123456789", Address = "12 Jalan Ampang, Kuala Lumpur", Postcode = "50450" });
            ids.Add(id);
            lines.Add(kit.Receive(id, 60, 50, 40, qty, (decimal)weight, new { GoodsName = goods, GoodsEnName = "Goods " + box, BoxNo = box, PCS = 20, Price = 12.5, Amount = 250 * qty, Brands = "Tanco", IDNGoodsNatureId = 11 }));
        }
        // Dates are relative to today, so the date range built for the statements always covers
        // the loading.
        long container = kit.AddContainer("HF", new { ExternalNO = "MSKU" + tag, TitleNO = "SEAL" + tag, BLNO = "BL" + tag, LoadingDate = $"{DateTime.Today:yyyy-MM-dd}", ETDDate = $"{DateTime.Today.AddDays(2):yyyy-MM-dd}", EstimatedArrivalDate = $"{DateTime.Today.AddDays(10):yyyy-MM-dd}", EndPortId = 4 });
        // Each waybill is scanned into the container before it is finished.
        foreach (var bill in bills) Call("Container/ContainerLoadingScan", new { Token = token, Id = container, WayBillNumber = bill.Number });
        Call("Container/FinishContainer", new { Token = token, Id = container });
        // Freight receivables of both waybills, gathered into the customer's statement.
        foreach (var ((id, line), (volume, amount)) in ids.Zip(lines).Zip(new[] { (0.96, 652.8), (0.48, 326.4) }))
            Call("WayBill/SaveReceivableInfo", new { Token = token, WayBillId = id, PackagingId = line, ExpenseTypeId = 2, CustomerId = customerId, CurrencyId = 1, UnitPrice = 680, ChargeQuantity = volume, Amount = amount, ExchangeRate = 1, BaseCurrencyAmount = amount });
        // Takes the first receivable of each waybill and joins the ids with commas, the form
        // GenerateStatementInfo receives.
        string receivables = string.Join(",", ids.Select(id => (long)Call("WayBill/QueryWayBillReceivableById", new { Token = token, Id = id })["data"]["ReceivableList"][0]["Id"]));
        // The customer's total, 979.2, is the sum of both receivables. It reappears as "RMB 979.2"
        // in the ZY statement.
        Call("WayBill/GenerateStatementInfo", new { Token = token, ReceivableIds = receivables, AccountPeriod = "2027-01-15", BankAccount = "1", CustomerStatementInfo = new[] { new { CustomerId = customerId, kit.CustomerNumber, CurrencyId = 1, Amount = 979.2, ReceivableIds = receivables } } });
        long statement = (long)Call("WayBill/QueryWayBillFreight", new { Token = token, FormNO = "DZD", CustomerId = customerId })["data"][0]["StatementId"];

        // Labels are answered as data.
        var label = Call("WayBill/DownloadHYPackageLabel", new { Token = token, Number = n1 })["data"];
        // The port name expected is the name the seed gives EndPortId 4.
        Assert.Equal((n1, mark, 8, "马来西亚"), ((string)label["WayBillNumber"], (string)label["Marks"], (int)label["Qty"], (string)label["PortName"]));
        var labels = Call("WayBill/BatchDownloadHYPackageLabel", new { Token = token, WaybillIds = ids })["data"].AsArray();
        // The answer is sorted by number before comparing, since its order is not asserted.
        Assert.Equal(new[] { (n1, "不锈钢餐具", "Tan Ah Kow"), (n2, "LED灯具", "Tan Ah Kow") }, labels.Select(l => ((string)l["WayBillNumber"], (string)l["GoodsName"], (string)l["ShipToContact"])).OrderBy(l => l.Item1));
        // Group labels read group-buying orders (T_SAL_GROUP), made by the express program: the seed's group 1.
        var group = Assert.Single(Call("WayBill/BatchGetGroupPrintDataCOMONE", new { Token = token, WaybillIds = new[] { 1 } })["data"].AsArray());
        Assert.Equal(("GP0001", "陈团长", "3 Jalan Pudu, Kuala Lumpur"), ((string)group["WayBillNumber"], (string)group["CustomerName"], (string)group["ShipToAddress"]));
        // Lists the small sea parcels of a package (FCOMBINENO holds its id): the seed's package 1, as the express program makes them.
        Assert.Equal("选择的收货单不包含海运小包收货单！！", (string)api.Post("WayBill/ExportWaybillDetails", new { Token = token, Id = ids[0], Number = ids[0].ToString() })["msg"]);
        // Rows is compared with one |-joined string per expected entry, built from the named
        // columns.
        Assert.Equal(new[] { "MY10000001|50450|Siti Aminah|1|3.50", "MY10000002|55100|Lim Wei|1|5.00" },
            Open("ExportWaybillDetails", new { Token = token, Id = 1, Number = "1" }).Rows("B D F G H", 6, 7));

        // Statements of the customer's waybills loaded and shipped today.
        string today = $"{DateTime.Today.AddDays(-1):yyyy-MM-dd} - {DateTime.Today.AddDays(1):yyyy-MM-dd}";
        var accounts = Open("ExportAccountStatement", new { Token = token, CustomerId = customerId.ToString(), BegEndDate = today });
        Assert.Equal(customer, accounts["B5"][0]);
        Assert.Equal(new[] { $"{n1}|{mark}|易碎", $"{n2}|{mark}|" }, accounts.Rows("B C N", 7, 8));
        var byContainer = Open("ExportAccountStatementByContainer_MF", new { Token = token, CustomerId = customerId.ToString(), BegEndDate = today });
        Assert.Equal(customer, byContainer["B5"][0]);
        Assert.Equal(new[] { $"{ins}/{n1}", $"{ins}/{n2}" }, byContainer.Rows("B", 7, 8));
        var volumes = Open("ExportCustomerVolumeStatistics", new { Token = token, CustomerId = customerId.ToString(), BegEndDate = today });
        Assert.Equal("货量", volumes.Sheets[0].Name);
        Assert.Equal(new[] { $"{n1}|不锈钢餐具|8", $"{n2}|LED灯具|4" }, volumes.Rows("E F G", 2, 3));
        // The details of a waybill are exported from its row as QueryWayBillProfit answers it.
        var profit = Call("WayBill/QueryWayBillProfit", new { Token = token, Marks = n1 })["data"][0].AsObject();
        profit["Token"] = token;
        var details = Open("ExportAccountStatementDetails", profit);
        // The multi-cell indexer returns the cells in the order named.
        Assert.Equal(new[] { customer, Kit.Tel, mark, "244", "马来西亚", "0" }, details["B8", "B10", "F10", "F11", "F14", "F23"]);
        var statementOfAccount = Open("ExportAccountStatement_ZY", new { Token = token, StatementId = statement });
        // Reading row 11 onward, the statement lists each waybill with its own receivable amount.
        Assert.Equal(new[] { customer, "RMB 979.2", "中国银行" }, statementOfAccount["F2", "O13", "E18"]);
        Assert.Equal(new[] { $"{ins}|{n1}|RMB 652.8", $"{ins}|{n2}|RMB 326.4" }, statementOfAccount.Rows("A C M", 11, 12));

        // One arrival note per waybill, under its container.
        var reach = Export("ExportReachWayBill", new { Token = token, Ids = ids }).Split(',');
        // Notes are sorted by waybill number with ordinal comparison, since the file order is not
        // asserted.
        Assert.Equal(new[] { (ins, n1, "8"), (ins, n2, "4") }, reach.Select(name => Xlsx.Export(api, name)["B1", "A4", "C4"]).Select(c => (c[0], c[1], c[2])).OrderBy(c => c.Item2, StringComparer.Ordinal));
        // Picking labels answer a PDF; the workbook it was made from lies beside it, one sheet per waybill.
        string picking = Export("PrintPickingLabel", new { Token = token, WaybillIds = ids });
        // The first four bytes of a PDF file are "%PDF".
        Assert.Equal("%PDF", Encoding.ASCII.GetString(Xlsx.Download(api, "files/Export/" + picking)[..4]));
        // The workbook has the PDF's file name with an .xlsx extension.
        var pickingSheets = Xlsx.Export(api, Path.ChangeExtension(picking, ".xlsx"));
        Assert.Equal(new[] { $"订单ID:{n1}   唛头：{mark}", $"订单ID:{n2}   唛头：{mark}" }, pickingSheets.Sheets.Select(s => s.Cells["A3"]).Order());

        // Master and detail lists, of the chosen waybills or of the container; a customer's own lists add the invoice number column.
        var waybills = new[] { new { Id = ids[0] }, new { Id = ids[1] } };
        // The container detail is passed back unchanged as the container field of the master-list
        // exports.
        var detail = Call("Container/QueryContainerDetail", new { Token = token, Id = container })["data"];
        var master = Open("ExportMasterList", new { Token = token, wayBills = waybills, ExportFileName = "DL-" + tag + "-" });
        Assert.Equal(new[] { $"{n1}|{mark}|{ins}|不锈钢餐具|8", $"{n2}|{mark}|{ins}|LED灯具|4" }, master.Rows("A B C D F", 10, 11));
        // F12 is expected to be the total quantity, 8 + 4 = 12.
        Assert.Equal("12", master["F12"][0]);
        var containerMaster = Open("ExportMasterList", new { Token = token, container = detail });
        Assert.Equal(new[] { ins, "MSKU" + tag, "12" }, containerMaster["A7", "F7", "E12"]);
        Assert.Equal(new[] { $"{n1}|不锈钢餐具", $"{n2}|LED灯具" }, containerMaster.Rows("A C", 10, 11));
        var masterDetails = Open("ExportMasterDetailsList", new { Token = token, wayBills = waybills, ExportFileName = "DL-" + tag + "-" });
        // The detail rows span 7 to 9, yet two entries are expected.
        Assert.Equal(new[] { $"{n1}|C1|20|8", $"{n2}|D1|20|4" }, masterDetails.Rows("A F H I", 7, 9));
        var containerDetails = Open("ExportMasterDetailsList", new { Token = token, container = detail });
        Assert.Equal("项目名称：" + ins, containerDetails["S3"][0]);
        Assert.Equal(new[] { $"{n1}|C1", $"{n2}|D1" }, containerDetails.Rows("A F", 7, 9));
        // The customer lists are called with the customer's own token. Their header holds an
        // invoice-number column that the staff lists are not checked for.
        string customerToken = kit.CustomerToken();
        var customerMaster = Open("CustomerExportMasterList", new { Token = customerToken, wayBills = waybills });
        Assert.Equal("发票号", customerMaster["D9"][0]);
        Assert.Equal(new[] { $"{n1}|{ins}|不锈钢餐具", $"{n2}|{ins}|LED灯具" }, customerMaster.Rows("A C E", 10, 11));
        var customerDetails = Open("CustomerExportMasterDetailsList", new { Token = customerToken, wayBills = waybills });
        Assert.Equal("发票号", customerDetails["C6"][0]);
        Assert.Equal(new[] { $"{n1}|不锈钢餐具", $"{n2}|LED灯具" }, customerDetails.Rows("A D", 7, 9));
    }
}
