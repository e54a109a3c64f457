/*
 * Covers how waybills enter the system through the WayBill controller: added by staff or by an
 * operator, changed, readdressed in bulk, imported from a warehouse spreadsheet, made from
 * received parcels and split, plus the refusals and fixed answers of some actions. Each test
 * builds its own Kit, so numbers and marks carry that kit's tag, and queries by number or by tag
 * find only that test's waybills. Spreadsheets are built in memory as rows of strings, turned into
 * xlsx bytes by Xlsx.Sheet and uploaded through Kit.Upload, whose returned file name the import
 * action then reads.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Waybill entry: WayBill/AddWayBill AddJiYunWayBill ImportWayBill ImportWayBill_ML ModifyWayBill BatchAddWayBill AddWayBillByOperator AddWayBillByExternal BatchAdditionalAddress BatchModifyWayBillAddress SplitWaybill
[Collection("api")]
public class WayBillEntryTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void WayBillsAreAddedChangedAndAddressed()
    {
        var kit = new Kit(api);
        string token = kit.Token, first = kit.Number(1), second = kit.Number(2);
        // Received at the warehouse: the status 已入库 adds the track 已收货; the mark gives the customer.
        long firstId = kit.AddWayBill(1, new { Number = first.ToLower(), Marks = kit.Mark, QTY = 3 });
        // The operator route gets no CustomerId, only the kit's mark, and answers the new id as a
        // string in data.
        var byOperator = Call("AddWayBillByOperator", new { Token = token, Number = second, Marks = kit.Mark, QTY = 1, Weight = 4.2, GoodsName = "杯子", ExpressNO = "YT" + kit.Tag, PortId = 4, CompanyId = 1 });
        Assert.Equal(0, (int)byOperator["code"]);
        long secondId = long.Parse((string)byOperator["data"]);

        var added = kit.Bill(first);
        Assert.Equal(firstId, (long)added["Id"]);
        Assert.Equal("已入库", (string)added["Status"]);
        Assert.StartsWith("已收货,", (string)added["WaybillNewTrack"]);
        // The body carries no CustomerId, so the customer comes from the mark; reading kit.Mark
        // first creates the kit's customer and links the mark to it.
        Assert.Equal(kit.CustomerNumber, (string)added["CustomerNumber"]);
        Assert.Equal(kit.Stock, (long)added["StockId"]);
        Assert.Equal(3, (int)added["QTY"]);
        Assert.Equal(kit.CustomerNumber, (string)kit.Bill(second)["CustomerNumber"]);

        Assert.Equal(0, (int)Call("ModifyWayBill", new { Token = token, Id = firstId, GoodsName = "衣服,鞋子", Remarks = "易碎", QTY = 4 })["code"]);
        var address = new { Marks = kit.Mark, Contacts = "Ali", Tel = "012-3456789", Address = "Jalan Ampang 8, Kuala Lumpur", Postcode = "50450" };
        // One address object goes to both ids; the two waybills share the kit's customer, which
        // the last test shows is required.
        Assert.Equal(0, (int)Call("BatchModifyWayBillAddress", new { Token = token, WaybillIds = new[] { firstId, secondId }, WayBills = address })["code"]);

        var changed = kit.Bill(first);
        Assert.Equal(("衣服,鞋子", "易碎", 4), ((string)changed["GoodsName"], (string)changed["Remarks"], (int)changed["QTY"]));
        Assert.All(new[] { changed, kit.Bill(second) }, w => Assert.Equal((address.Address, address.Tel, address.Postcode), ((string)w["Address"], (string)w["Tel"], (string)w["Postcode"])));
    }

    [Fact]
    public void WayBillsAreImportedFromTheWarehouseSheet()
    {
        var kit = new Kit(api);
        string tag = kit.Tag, mark = "SR" + tag;
        // Four rows above the header; a mark groups the rows of one waybill; 尺寸CM spans three columns (L, W, H).
        string[][] Sheet(string number, params string[][] lines) =>
            [["收货单"], [], [], [], ["收货日期", "位置", "仓库位置", "客户代码", "物流单号", "物流公司", "箱号", "品名", "包装", "材质", "件数", "尺寸CM", "", "", "总立方数m3", "总重量KG"],
             .. lines.Select((l, i) => new[] { "2026-12-01", "A1", "B-01", i == 0 ? mark : "", number, "顺丰", (i + 1).ToString(), l[0], "纸箱", "布", l[1], l[2], l[3], l[4], l[5], l[6] })];
        // One waybill of two lines: 2 + 1 cartons and 0.12 + 0.072 m³, which give the QTY 3 and
        // Volume 0.192 checked below; only the first row carries the mark in the customer column.
        string file = kit.Upload("WayBill/uploadfile", $"waybills-{tag}.xlsx", Xlsx.Sheet(Sheet("SF" + tag, ["衣服", "2", "50", "40", "30", "0.12", "20"], ["鞋子", "1", "60", "40", "30", "0.072", "8"])));
        Assert.Equal(0, (int)Call("ImportWayBill", new { kit.Token, FilePath = file })["code"]);

        // Imported waybills belong to company 4 and are numbered Z + id.
        JsonNode Imported() => Call("QueryWayBill", new { Token = Api.Token(1, 4), Keywords = mark, page = 1, limit = 10 })["data"].AsArray().Single();
        // The number is known only after import, so the waybill is found by its mark as a keyword,
        // with a company 4 token.
        var imported = Imported();
        Assert.Equal(("Z" + imported["Id"], 3, 0.192m, "B-01", "顺丰"), ((string)imported["Number"], (int)imported["QTY"], (decimal)imported["Volume"], (string)imported["StorageLocation"], (string)imported["Supplier"]));

        // Importing its number again replaces its lines.
        file = kit.Upload("WayBill/uploadfile", $"waybills-ml-{tag}.xlsx", Xlsx.Sheet(Sheet((string)imported["Number"], ["衣服", "5", "50", "40", "30", "0.3", "50"])));
        // The ML import reuses the imported number, so it updates that waybill: the same Id, with
        // QTY 5 and Volume 0.3 from the single new line, replacing the old lines rather than
        // adding to them.
        Assert.Equal(0, (int)Call("ImportWayBill_ML", new { kit.Token, FilePath = file })["code"]);
        var again = Imported();
        Assert.Equal(((long)imported["Id"], 5, 0.3m), ((long)again["Id"], (int)again["QTY"], (decimal)again["Volume"]));
    }

    [Fact]
    public void ReceivedParcelsAreShippedAsOneWayBill()
    {
        // Parcel YT0000000001 (two pieces) comes from the seed: no action of this API records parcels.
        var kit = new Kit(api);
        // ExpressCollection names the seeded parcel by Id 1 and its tracking number; Marks and
        // CustomerId tie the new waybill to the kit's customer.
        var answer = Call("AddJiYunWayBill", new { kit.Token, ExpressCollection = new[] { new { Id = 1, ExpressNO = "YT0000000001" } }, PortId = 4, CompanyId = 1, ShippingChannelId = 10, Marks = kit.Mark, kit.CustomerId });
        Assert.Equal("快递申请出货成功！", (string)answer["msg"]);

        // It is numbered by the head company's code and has no warehouse yet: a token without one finds it.
        var shipped = Call("QueryWayBill", new { Token = Api.Token(1, 1), Keywords = "YT0000000001", page = 1, limit = 10 })["data"].AsArray().Single();
        // The pattern pins the form, HQ followed by six digits and K, but not the digits
        // themselves.
        Assert.Matches("^HQ[0-9]{6}K$", (string)shipped["Number"]);
        // QTY 2 is the parcel's two pieces; the parcel's CustomerNumber matches the kit's customer
        // because its mark and CustomerId were sent.
        Assert.Equal(("已入库", 2, 0.048m, 3.5m, "蓝牙耳机", kit.CustomerNumber), ((string)shipped["Status"], (int)shipped["QTY"], (decimal)shipped["Volume"], (decimal)shipped["Weight"], (string)shipped["GoodsName"], (string)shipped["CustomerNumber"]));
        var detail = Call("QueryWayBillDetail", new { kit.Token, Id = (long)shipped["Id"] })["data"];
        Assert.Equal("YT0000000001", (string)Assert.Single(detail["ExpressCollection"].AsArray())["ExpressNO"]);
    }

    [Fact]
    public void SplitWaybillMovesPiecesOfALineToANewWayBill()
    {
        var kit = new Kit(api);
        string number = kit.Number(1);
        // Five pieces in all: 2 of clothes at 50×40×30 cm (0.12 m³, 20 kg) and 3 of shoes at
        // 60×40×30 cm (0.216 m³, 24 kg, amount 30).
        long id = kit.AddWayBill(1, new { QTY = 5 });
        kit.Receive(id, 50, 40, 30, 2, 10);
        long shoes = kit.Receive(id, 60, 40, 30, 3, 8, new { GoodsName = "鞋子", Amount = 30 });

        // One of the three boxes of shoes goes to the new waybill; without a unit price or volume the line keeps 2/3 of its amount and volume.
        var line = new { PackagingId = shoes, SplitQty = 1, QTY = 3, Length = 60, Width = 40, Height = 30, Volume = 0.216, Weight = 24, UnitWeight = 8, Amount = 30, GoodsName = "鞋子" };
        // SplitQty 1 of QTY 3; Volume 0.216 is 3 × 0.6 × 0.4 × 0.3 and Weight 24 is 3 × 8,
        // matching the received shoe line.
        Assert.Equal($"订单{number}拆分成功！", (string)Call("SplitWaybill", new { kit.Token, Id = id, Number = number, VolumeCollection = new[] { line } })["msg"]);

        // After the split the original number carries the suffix -A and the new waybill carries
        // -B.
        var parent = kit.Bill(number + "-A");
        var split = kit.Bill(number + "-B");
        // What stays is 2 + 2 pieces, 0.12 + 0.144 = 0.264 m³ and 20 + 16 = 36 kg; the new waybill
        // takes one box of 0.072 m³ and 8 kg.
        Assert.Equal((4, 0.264m, 36m), ((int)parent["QTY"], (decimal)parent["Volume"], (decimal)parent["Weight"]));
        Assert.Equal((1, 0.072m, 8m, "鞋子"), ((int)split["QTY"], (decimal)split["Volume"], (decimal)split["Weight"], (string)split["GoodsName"]));
        Assert.Equal((long)split["Id"], (long)parent["SplitWaybillId"]);
        // The shoe line keeps 30 × 2/3 = 20 of its amount.
        Assert.Equal(20m, (decimal)Assert.Single(kit.Rows("T_SAL_WAYBILL_V", $" and FID={shoes}"))["FAMOUNT"]);
        // The repeat is refused because the waybill has already been split; it sends no Number at
        // all.
        var again = Call("SplitWaybill", new { kit.Token, Id = id, VolumeCollection = new[] { line } });
        Assert.Equal("已拆分的收货单不可重复拆分。", (string)again["msg"]);
    }

    [Fact]
    public void ActionsWithAFixedAnswer()
    {
        // The code computes nothing here: BatchAddWayBill always fails without a message, BatchAdditionalAddress
        // is switched off, AddWayBillByExternal answers "0" to a customer and adds nothing.
        var kit = new Kit(api);
        var batch = Call("BatchAddWayBill", new { kit.Token });
        Assert.Equal(1, (int)batch["code"]);
        Assert.Null((string)batch["msg"]);
        Assert.Equal("导入运单地址暂时禁止使用", (string)Call("BatchAdditionalAddress", new { kit.Token, FilePath = "addresses.xlsx" })["msg"]);
        // With a customer token the answer looks like a success with data "0", yet the query by
        // tag below finds nothing.
        var external = Call("AddWayBillByExternal", new { Token = kit.CustomerToken(), Number = kit.Number(1), Marks = "M1-" + kit.Tag, QTY = 1 });
        Assert.Equal((0, "录单成功！", "0"), ((int)external["code"], (string)external["msg"], (string)external["data"]));
        // Keywords = tag would match any waybill of this kit, so an empty result shows nothing was
        // added.
        Assert.Empty(Call("QueryWayBill", new { kit.Token, Keywords = kit.Tag, page = 1, limit = 10 })["data"].AsArray());
    }

    [Theory]
    [InlineData("HQ1", 2, true, "新增运单失败：收货单号【{0}】重复！")]
    [InlineData("SZ1", 2, true, "新增运单失败：收货单号的前缀和选择的所属公司不匹配，请检查收货单号！")]
    [InlineData("HQ2", 0, true, "新增运单失败：请输入件数！")]
    [InlineData("HQ2", 2, false, "新增运单失败：登录的员工未分配仓库权限！！")]
    public void AWayBillNeedsAFreeNumberOfItsCompanyPiecesAndAWarehouse(string prefix, int qty, bool withWarehouse, string message)
    {
        var kit = new Kit(api);
        // HQ1<tag> exists first, so the HQ1 case fails the duplicate check; the other cases use
        // HQ2 or SZ1, which are free.
        kit.AddWayBill(1);
        string number = prefix + kit.Tag;
        // Each case differs from a valid body in one point: the number taken, the wrong prefix,
        // QTY 0, or a token whose warehouse is null.
        var answer = Call("AddWayBill", new { Token = withWarehouse ? kit.Token : Api.Token(1, 1, "staff", null, "管理员"), Number = number, Marks = "M1-" + kit.Tag, QTY = qty });
        Assert.Equal(1, (int)answer["code"]);
        // The {0} in the expected message is filled with the number sent.
        Assert.Equal(string.Format(message, number), (string)answer["msg"]);
    }

    [Fact]
    public void AddressesAreChangedTogetherOnlyForOneCustomer()
    {
        Kit kit = new(api), other = new(api);
        // Two kits, each with its own customer set as CustomerId on its own waybill, so the two
        // waybills belong to different customers.
        long mine = kit.AddWayBill(1, new { kit.CustomerId }), theirs = other.AddWayBill(1, new { other.CustomerId });
        var answer = Call("BatchModifyWayBillAddress", new { kit.Token, WaybillIds = new[] { mine, theirs }, WayBills = new { Marks = "M1-" + kit.Tag, Address = "Jalan Ampang 8" } });
        Assert.Equal("操作失败：批量修改地址只支持修改同客户收货单！！", (string)answer["msg"]);
        // The refused batch left the kit's own waybill without an address.
        Assert.Null((string)kit.Bill(1)["Address"]);
    }
}
