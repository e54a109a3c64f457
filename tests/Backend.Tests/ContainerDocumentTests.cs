/*
 * Builds one loaded container end to end and opens every document the Container actions export for
 * it. Two waybills that share a mark and an address are added, received, invoiced and charged,
 * then loaded into a container made with prefix KL. Each export can then be checked cell by cell
 * against values traced from those inputs. Each export answers a file name in msg, which
 * Xlsx.Export fetches and opens, and table rows are read with Rows as cells joined by |. The test
 * ends overseas: storage, unloading, shelving, routing and the printed road map.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Container documents: Container/ExportPlanningList ExportSendList ExportSendListSummary PrintPacklingList PrintPacklingListByCustomer ExportCommercialInvoiceList PrintCabinetList PrintStockList PrintCountingCabinetList PrintCustomsDeclarationList PrintHandoverList PrintUnloadingList PrintCommercialInvoiceList ExportWaybillData ExportLoadingPosition ExportDeliveryForm ExportReceiptForm ExportPackingList ExportInventoryList
[Collection("api")]
public class ContainerDocumentTests(Api api)
{
    [Fact]
    public void EachDocumentOfALoadedContainerHoldsItsWaybills()
    {
        var kit = new Kit(api);
        // mark is shared by both waybills, and ins is the inside number that every InsideNO-based
        // export below asks for.
        string tag = kit.Tag, n1 = kit.Number(1), n2 = kit.Number(2), mark = "CJ" + tag, ins = "KL" + tag, token = kit.Token;
        long customerId = kit.CustomerId;
        // Unlike api.Post alone, this also requires code 0 and reports the action's msg when the
        // code is not 0.
        JsonNode Call(string route, object body)
        {
            var answer = api.Post(route, body);
            Assert.True((int)answer["code"] == 0, $"{route}: {answer["msg"]}");
            return answer;
        }
        // The action answers the exported file's name in msg, and Xlsx.Export turns that name into
        // an opened workbook.
        Xlsx Open(string action, object body) => Xlsx.Export(api, (string)Call("Container/" + action, body)["msg"]);

        // Quantities 3 and 2 make the totals checkable: 5 cartons in all, with per-bill figures
        // that scale by Qty.
        var bills = new[] { (Number: n1, Goods: "女装连衣裙", Qty: 3, Remarks: "轻放"), (Number: n2, Goods: "蓝牙耳机", Qty: 2, Remarks: "含电池") };
        var ids = new List<long>();
        foreach (var (_, goods, qty, remarks) in bills)
        {
            long id = kit.AddWayBill(ids.Count + 1, new { CustomerId = customerId, Marks = mark, GoodsName = goods, QTY = qty, Weight = 15 * qty, Volume = 0.12 * qty, Remarks = remarks, Consignees = "Tan Ah Kow", Tel = "+60 12-3456789", Address = "12 Jalan Ampang, Kuala Lumpur", Postcode = "50450" });
            ids.Add(id);
            // The line id returned by Receive is the PackagingId that the receivable below is
            // charged against.
            long line = kit.Receive(id, 60, 50, 40, qty, 15, new { GoodsName = goods, PCS = 20, Price = 35, Amount = 700 * qty });
            Call("WayBill/AddWayBillInvoice", new { Token = token, WayBillId = id, DeclareName = goods, QTY = 20 * qty, Price = 35, Amount = 700 * qty, CurrencyId = 1 });
            // UnitPrice 1200 times ChargeQuantity 0.12·qty gives Amount 144·qty: 432 for the first
            // bill and 288 for the second.
            Call("WayBill/SaveReceivableInfo", new { Token = token, WayBillId = id, PackagingId = line, ExpenseTypeId = 2, CurrencyId = 1, UnitPrice = 1200, ChargeQuantity = 0.12 * qty, Amount = 144 * qty, ExchangeRate = 1, BaseCurrencyAmount = 144 * qty });
        }
        // The InsideNO lookups below find this container by ins, which is KL plus the tag; its Qty
        // of 5 equals the bills' 3 + 2 cartons.
        long container = kit.AddContainer("KL", new { ExternalNO = "MSKU" + tag, TitleNO = "SL" + tag, BLNO = "BL" + tag, LoadingDate = "2026-12-13", ETDDate = "2026-12-15", EstimatedArrivalDate = "2026-12-22", EndPortId = 4, Qty = 5, Remarks = "整柜海运" });
        // Loading is done by scanning each waybill number into the container; every document below
        // reads these two loaded bills.
        foreach (var bill in bills) Call("Container/ContainerLoadingScan", new { Token = token, Id = container, WayBillNumber = bill.Number });

        var sendList = Open("ExportSendList", new { Token = token, Id = container, InsideNO = ins });
        // H3 carries ins with a -1 suffix, H12 carries the 5 cartons as CTN, and B3 carries the
        // consignee address shared by both bills.
        Assert.Equal(new[] { ins + "-1", mark, "5 CTN", "12 Jalan Ampang, Kuala Lumpur" }, sendList["H3", "H6", "H12", "B3"]);
        // The waybills' cell lists them in no fixed order (the writer's query aggregates them without an order by).
        Assert.Equal(new[] { $"{n1}*3", $"{n2}*2" }, sendList["G8"][0].Split(',').Order(StringComparer.Ordinal));
        // With waybills chosen, the list holds only those, though the others share their mark and address.
        Assert.Equal($"{n1}*3", Open("ExportSendList", new { Token = token, Id = container, InsideNO = ins, WayBillCollection = new[] { new { Id = ids[0] } } })["G8"][0]);
        var summary = Open("ExportSendListSummary", new { Token = token, InsideNOCollection = new[] { ins } });
        Assert.Equal("船名：" + ins, summary["A1"][0]);
        // Columns A, B, D and H of rows 5 and 6 hold each bill's number, mark, quantity and
        // remarks.
        Assert.Equal(new[] { $"{n1}|{mark}|3|轻放", $"{n2}|{mark}|2|含电池" }, summary.Rows("A B D H", 5, 6));
        // The packing list picked by waybill numbers and the one picked by customer and container
        // must come out the same.
        foreach (var packing in new[] { Open("PrintPacklingList", new { Token = token, WayBillNumberCollection = new[] { n1, n2 }, Suffix = ".xlsx" }),
                                        Open("PrintPacklingListByCustomer", new { Token = token, CustomerId = customerId, ContainerId = container, Suffix = ".xlsx" }) })
        {
            Assert.Equal(new[] { ins, "5" }, packing["A7", "I14"]);
            Assert.Equal(new[] { $"{n1}|女装连衣裙|3", $"{n2}|蓝牙耳机|2" }, packing.Rows("A C I", 11, 12));
        }
        var invoice = Open("ExportCommercialInvoiceList", new { Token = token, ContainerId = container });
        // M13 totals the receivables: 432 + 288 = 720, which rows 11 and 12 show per bill in
        // column M.
        Assert.Equal(new[] { kit.CustomerName, ins, "RMB 720" }, invoice["D2", "D5", "M13"]);
        Assert.Equal(new[] { $"{n1}|RMB 432", $"{n2}|RMB 288" }, invoice.Rows("A M", 11, 12));
        var cabinet = Open("PrintCabinetList", new { Token = token, InsideNOCollection = new[] { ins } });
        Assert.Equal(new[] { ins, "5", "备注：整柜海运" }, cabinet["H1", "E6", "A6"]);
        Assert.Equal(new[] { $"{n1}|{mark}|3", $"{n2}|{mark}|2" }, cabinet.Rows("B C E", 4, 5));
        // The stock list shows what is left to load: both waybills are loaded, so their quantities are 0.
        var stockList = Open("PrintStockList", new { Token = token, IdCollection = ids });
        Assert.Equal(new[] { $"{n1}|女装连衣裙|0", $"{n2}|蓝牙耳机|0" }, stockList.Rows("B E F", 2, 3));
        var counting = Open("PrintCountingCabinetList", new { Token = token, InsideNOCollection = new[] { ins } });
        Assert.StartsWith("No:" + ins, counting["A1"][0]);
        Assert.Equal(new[] { $"{n1}|3", $"{n2}|2" }, counting.Rows("B E", 3, 4));
        Assert.Equal("5", counting["E6"][0]);
        var unloading = Open("PrintUnloadingList", new { Token = token, InsideNOCollection = new[] { ins } });
        Assert.Equal(new[] { ins, "5" }, unloading["B1", "C6"]);
        // Here the rows come second bill first: 2 cartons with 含电池, then 3 with 轻放.
        Assert.Equal(new[] { $"{mark}|2|含电池", $"{mark}|3|轻放" }, unloading.Rows("B C F", 3, 4));
        // One sheet per waybill: its declared goods under the container and marks, and its fees to collect, each in its currency.
        Call("WayBill/AddWayBillExpense", new { Token = token, WayBillId = ids[0], FeeTypeId = 2, CurrencyId = 1, PaymentMethod = "到付", Amount = 300, ExchangeRate = 1 });
        Call("WayBill/AddWayBillExpense", new { Token = token, WayBillId = ids[0], FeeTypeId = 12, CurrencyId = 2, PaymentMethod = "到付", Amount = 50, ExchangeRate = 0.65 });
        var commercial = Open("PrintCommercialInvoiceList", new { Token = token, InsideNO = ins });
        // Each sheet's fields are joined and sorted, so the leading quantity 2 puts the second
        // bill's sheet first. C8's 40 and 60 are the invoiced 20·qty pieces. Only the first bill
        // has fees: type 2 at 300 in currency 1 (¥) and type 12 at 50 in currency 2 (RM).
        Assert.Equal(new[] { $"{ins}|{mark}|2|蓝牙耳机|40|Carriage: \n 0.00|Permit: \n 0.00", $"{ins}|{mark}|3|女装连衣裙|60|Carriage:(¥) \n 300.00|Permit:(RM) \n 50.00" },
            commercial.Sheets.Select((_, i) => string.Join("|", commercial.Cells(i, "B2", "B3", "G5", "B8", "C8", "C6", "D6"))).Order(StringComparer.Ordinal));
        var waybillData = Open("ExportWaybillData", new { Token = token, Id = container, InsideNO = ins });
        Assert.Equal(new[] { $"{mark}|{n1}|女装连衣裙|3", $"{mark}|{n2}|蓝牙耳机|2" }, waybillData.Rows("A C D J", 2, 3));
        foreach (var position in new[] { Open("ExportLoadingPosition", new { Token = token, Id = container, InsideNO = ins }), Open("ExportReceiptForm", new { Token = token, Id = container, InsideNO = ins }) })
        {
            Assert.Equal(new[] { ins + "装柜位置", "5" }, position["A1", "G9"]);
            Assert.Equal(new[] { $"{n1}|3", $"{n2}|2" }, position.Rows("D G", 6, 7));
        }
        var delivery = Open("ExportDeliveryForm", new { Token = token, Id = container, InsideNO = ins });
        Assert.Equal(ins, delivery.Sheets[0].Name);
        Assert.Equal(new[] { $"{n1}|+60 12-3456789", $"{n2}|+60 12-3456789" }, delivery.Rows("B I", 4, 5));
        Assert.Equal("5", delivery["E7"][0]);
        var packingList = Open("ExportPackingList", new { Token = token, Id = container, InsideNO = ins });
        Assert.Equal(new[] { ins, "MSKU" + tag, "SL" + tag }, packingList["A7", "F7", "G7"]);
        Assert.Equal(new[] { n1, n2 }, packingList.Rows("A", 10, 11));
        // The second sheet holds the two waybill numbers in A7 and A9; they are sorted first, so
        // either order passes.
        Assert.Equal(new[] { n1, n2 }, packingList.Cells(1, "A7", "A9").Order());
        // This action takes the container id nested in a container object rather than as Id.
        var inventory = Open("ExportInventoryList", new { Token = token, container = new { Id = container } });
        Assert.Equal(new[] { ins, "5" }, inventory["A7", "C12"]);
        Assert.Equal(new[] { $"{n1}|3", $"{n2}|2" }, inventory.Rows("A C", 10, 11));
        // These two write their workbook only for the login companies 伦凯 and 正奇, taken from the address's domain name.
        Xlsx AsLunkai(string action) => Xlsx.Export(api, (string)api.Post("Container/" + action, new { Token = token, InsideNOCollection = new[] { ins } }, "lunkai.localhost")["msg"]);
        var customs = AsLunkai("PrintCustomsDeclarationList");
        Assert.Equal(new[] { "女装连衣裙|3|135", "蓝牙耳机|2|60" }, customs.Rows("B F H", 3, 4));
        Assert.Equal("5", customs["F5"][0]);
        // The handover list's column B holds the waybill ids, not their numbers.
        Assert.Equal(new[] { $"{ids[0]}|女装连衣裙|3", $"{ids[1]}|蓝牙耳机|2" }, AsLunkai("PrintHandoverList").Rows("B C I", 2, 3));

        // Overseas: the container is stored, every carton unloaded, the waybills shelved, then routed and the road map printed.
        Call("Container/ContainerStorage", new { Token = token, Id = container });
        foreach (var bill in bills)
            for (int carton = 0; carton < bill.Qty; carton++) Call("Container/ContainerUnLoading", new { Token = token, ContainerNo = ins, DONO = bill.Number });
        Call("Container/ContainerWaybillWarehousing", new { Token = token, ShelfNO = "A-01-02", lstDONO = new[] { n1, n2 } });
        // The Query pass answers planning rows for all containers, and only those whose
        // FCONTAINERNO is ins are kept.
        JsonNode[] Arrived() => Call("Container/ExportPlanningList", new { Token = token, tjdsz提交的数组 = new[] { new { FID = "", FNUMBER = "" } }, type = "Query" })["data"].AsArray().Where(r => (string)r["FCONTAINERNO"] == ins).ToArray();
        // Save routes the arrived rows under R-tag in Kuala Lumpur; their FIDs are joined by
        // commas into CABINETWAYBILLFID.
        Call("Container/ExportPlanningList", new { Token = token, tjdsz提交的数组 = new[] { new { CABINETWAYBILLFID = string.Join(",", Arrived().Select(r => (long)r["FID"])), FID = "", FNUMBER = "R-" + tag, FAREA = "Kuala Lumpur" } }, type = "Save" });
        // After the save, the rows carry the new route's id in FCABINETLINEID, and the Print pass
        // sends that id as FID.
        long route = (long)Arrived()[0]["FCABINETLINEID"];
        var roadMap = Open("ExportPlanningList", new { Token = token, tjdsz提交的数组 = new[] { new { FID = route.ToString(), FNUMBER = "R-" + tag } }, type = "Print" });
        Assert.Equal(new[] { "R-" + tag, "Kuala Lumpur", "5" }, roadMap["E1", "E3", "D12"]);
        // Both rows carry the postcode 50450 given to each waybill.
        Assert.Equal(new[] { $"{ins}|{mark}|2|50450", $"{ins}|{mark}|3|50450" }, roadMap.Rows("B C D I", 10, 11));
    }
}
