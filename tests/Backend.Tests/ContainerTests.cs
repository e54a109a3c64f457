/*
 * Tests the container record actions. These are create, change, forbid, delete and query, and
 * taking the session's warehouse when none is sent. They also plan, scan, save and finish a
 * container, then move it into a destination warehouse. Further tests keep only the lines sent
 * back with a save, refuse a stale save, create a container by relating waybills to an inside
 * number, import a container sheet and reset a route plan. Every test takes a fresh Kit, and its
 * queries filter by that kit's Tag.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Container records: Container/AddContainer ModifyContainer DeleteContainer ForbiddenContainer QueryContainer QueryContainerInsideNO QueryContainerDetail EstimatedContainer FinishContainer ResetFlowingWater RelationContainerWaybill BatchModifyContainerStock ImportContainerInfo
[Collection("api")]
public class ContainerTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    [Fact]
    public void ContainersAreAddedChangedForbiddenDeletedAndQueried()
    {
        var kit = new Kit(api);
        // A null ForbidStatus lists every container of the tag, 0 lists the active ones and 1
        // lists the forbidden ones, as the later asserts show.
        JsonArray Query(int? forbidStatus = null) => Call("QueryContainer", new { kit.Token, Keywords = kit.Tag, FormNO = "PCGL", ForbidStatus = forbidStatus })["data"].AsArray();

        // The ids 10, 4 and 22 are read back below by name as carrying mode, end port and cabinet
        // type.
        Assert.Equal(0, (int)Call("AddContainer", new { kit.Token, InsideNO = "GZ" + kit.Tag, ExternalNO = "MSKU" + kit.Tag, TitleNO = "SL" + kit.Tag, LoadingDate = "2026-12-14", ETDDate = "2026-12-16", EstimatedArrivalDate = "2026-12-28", CompanyId = 1, StockId = kit.Stock, CargoModeId = 10, CargoStowageModeId = kit.Channel, EndPortId = 4, CabinetTypeId = 22, Remarks = "Nansha" })["code"]);
        long kl = kit.AddContainer("KL", new { ExternalNO = "TCNU" + kit.Tag });

        var both = Query();
        // The query lists the container added later first, so GZ is at index 1.
        Assert.Equal(new[] { "KL" + kit.Tag, "GZ" + kit.Tag }, both.Select(c => (string)c["InsideNO"]));
        var gz = both[1];
        Assert.Equal(("MSKU" + kit.Tag, "2026-12-14", "2026-12-28", "装车中"), ((string)gz["ExternalNO"], (string)gz["LoadingDate"], (string)gz["EstimatedArrivalDate"], (string)gz["Status"]));
        Assert.Equal((kit.StockName, kit.ChannelName, "海运", "马来西亚", "40尺高柜"), ((string)gz["StockName"], (string)gz["CargoStowageModeName"], (string)gz["CargoModeName"], (string)gz["EndPortName"], (string)gz["CabinetTypeName"]));

        Assert.Equal(0, (int)Call("ModifyContainer", new { kit.Token, Id = kl, ExternalNO = "TGHU" + kit.Tag, EstimatedArrivalDate = "2026-12-30", Remarks = "Port Klang" })["code"]);
        // Status 1 forbids GZ, and the next two queries split the containers on that flag.
        Assert.Equal(0, (int)Call("ForbiddenContainer", new { kit.Token, IdCollection = new[] { (long)gz["Id"] }, Status = 1 })["code"]);

        var active = Assert.Single(Query(0));
        // The modify kept the values it was sent and stamped the kit user as the modifier.
        Assert.Equal(("TGHU" + kit.Tag, "2026-12-30", "Port Klang", "管理员"), ((string)active["ExternalNO"], (string)active["EstimatedArrivalDate"], (string)active["Remarks"], (string)active["ModiferName"]));
        Assert.Equal("GZ" + kit.Tag, (string)Assert.Single(Query(1))["InsideNO"]);
        Assert.Equal(0, (int)Call("DeleteContainer", new { kit.Token, Id = kl })["code"]);
        // GZ is still listed with no ForbidStatus filter, even though it is forbidden.
        Assert.Equal("GZ" + kit.Tag, (string)Assert.Single(Query())["InsideNO"]);
    }

    [Fact]
    public void AContainerWithoutAWarehouseTakesTheOneOfTheSession()
    {
        var kit = new Kit(api);
        // No StockId is sent, so the container takes the warehouse of the kit session.
        Assert.Equal(0, (int)Call("AddContainer", new { kit.Token, InsideNO = "FS" + kit.Tag, LoadingDate = "2026-12-14", CompanyId = 1, CargoModeId = 10, CargoStowageModeId = kit.Channel })["code"]);
        Assert.Equal(kit.StockName, (string)kit.Container("FS" + kit.Tag)["StockName"]);
    }

    [Fact]
    public void APlannedContainerIsFinishedAndEntersItsDestinationWarehouse()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("YT", new { EstimatedArrivalDate = "2026-12-28" }), w1 = kit.AddWayBill(1), w2 = kit.AddWayBill(2, new { QTY = 2, Volume = 0.4m, Weight = 30 });
        var planned = new[] { new { WayBillId = w1, QTY = 3, Volume = 0.6, Weight = 50 }, new { WayBillId = w2, QTY = 2, Volume = 0.4, Weight = 30 } };
        Assert.Equal("预装柜成功！", (string)Call("EstimatedContainer", new { kit.Token, Id = c, WayBillCollection = planned })["msg"]);
        var lines = kit.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]).ToArray();
        Assert.Equal(new[] { (kit.Number(1), 3L, 0.6m), (kit.Number(2), 2L, 0.4m) }, lines.Select(l => ((string)l["Number"], (long)l["QTY"], (decimal)l["Volume"])));
        // A container that still has planned or loaded lines cannot be deleted.
        var refused = Call("DeleteContainer", new { kit.Token, Id = c });
        Assert.Equal("删除柜子信息失败：删除柜子前请先取消预装柜和已装柜的运单！", (string)refused["msg"]);

        foreach (int n in new[] { 1, 2 })
            Assert.Equal(0, (int)Call("ContainerLoadingScan", new { kit.Token, Id = c, WayBillNumber = kit.Number(n), IsLoading = "1" })["code"]);
        // Saving the container with its lines fills the container figures of its waybills.
        var saved = lines.Select(l => new { Id = (long)l["Id"], Number = (string)l["Number"], ShippingChannelId = 10, CargoStowageModeId = kit.Channel, QTY = (long)l["QTY"], Volume = (decimal)l["Volume"], Weight = (decimal)l["Weight"] });
        Assert.Equal("修改柜子信息成功！", (string)Call("ModifyContainer", new { kit.Token, Id = c, Remarks = "saved", WayBillCollection = saved })["msg"]);
        // After the save, both waybills report the container's inside number and estimated arrival
        // date in the speed query, and the same number in the profit query.
        var speed = api.Post("WayBill/QueryWayBillSpeed", new { kit.Token, InsideNO = "YT" + kit.Tag, page = 1, limit = 10 })["data"].AsArray();
        Assert.Equal(new[] { (kit.Number(2), "YT" + kit.Tag, new DateTime(2026, 12, 28)), (kit.Number(1), "YT" + kit.Tag, new DateTime(2026, 12, 28)) },
            speed.Select(r => ((string)r["Number"], (string)r["InsideNO"], DateTime.Parse((string)r["EstimatedArrivalDate"], CultureInfo.InvariantCulture))));
        var profit = api.Post("WayBill/QueryWayBillProfit", new { kit.Token, InsideNO = "YT" + kit.Tag })["data"].AsArray();
        Assert.Equal(new[] { "YT" + kit.Tag, "YT" + kit.Tag }, profit.Select(r => (string)r["InsideNO"]));
        Assert.Equal("完成装车成功！", (string)Call("FinishContainer", new { kit.Token, Id = c.ToString() })["msg"]);
        var finished = kit.Container("YT" + kit.Tag);
        // Finishing sets the container status and totals Qty as 3+2 = 5. It writes a departed
        // track, which waybill 2 also gets together with its shipped status.
        Assert.Equal(("已完成", 5L, "已出运,2026-12-14 00:00:00"), ((string)finished["Status"], (long)finished["Qty"], (string)finished["NewTrack"]));
        Assert.Equal(("已出货", "已出运,2026-12-14 00:00:00"), ((string)kit.Bill(2)["Status"], (string)kit.Bill(2)["WaybillNewTrack"]));
        // The finished container is still found by inside number keyword.
        Assert.Equal(c, (long)Assert.Single(Call("QueryContainerInsideNO", new { kit.Token, Keywords = kit.Tag, FormNO = "PCGL" })["data"].AsArray())["Id"]);

        // The batch move below gets a new warehouse and a second container that is still loading.
        long kualaLumpur = kit.AddWarehouse("Kuala Lumpur " + kit.Tag), loading = kit.AddContainer("UF");
        // Only finished containers enter the warehouse; one still loading, sent beside it, stays as it is.
        Assert.Equal(0, (int)Call("BatchModifyContainerStock", new { kit.Token, Ids = new[] { c, loading }, EndStockId = kualaLumpur, ArrivalEndStockDate = "2026-12-28 09:30:00" })["code"]);
        Assert.Equal("装车中", (string)kit.Container("UF" + kit.Tag)["Status"]);
        var arrived = kit.Container("YT" + kit.Tag);
        // The finished container takes the destination status and warehouse name. It also gets the
        // arrival date without its time and an arrived track stamped with the full arrival time.
        Assert.Equal(("已入海外仓", "Kuala Lumpur " + kit.Tag, "2026-12-28", "已到库,2026-12-28 09:30:00"), ((string)arrived["Status"], (string)arrived["EndStockName"], (string)arrived["ArrivalEndStockDate"], (string)arrived["NewTrack"]));
    }

    [Fact]
    public void APlannedContainerKeepsTheWaybillLinesSentWithItsChannel()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("NS"), w1 = kit.AddWayBill(1), w2 = kit.AddWayBill(2);
        // Both waybills are planned with the same figures, and the save below sends back only the
        // first.
        var planned = new[] { w1, w2 }.Select(w => new { WayBillId = w, QTY = 3, Volume = 0.6, Weight = 50 });
        Assert.Equal(0, (int)Call("EstimatedContainer", new { kit.Token, Id = c, WayBillCollection = planned })["code"]);
        var detail = kit.Detail(c);
        long first = (long)detail["WayBillCollection"].AsArray().Single(l => (string)l["Number"] == kit.Number(1))["Id"];

        var kept = new[] { new { Id = first, Number = kit.Number(1), ShippingChannelId = 10, CargoStowageModeId = kit.Channel, QTY = 2, Volume = 0.4, Weight = 33 } };
        // The ModifyDate taken from the detail is the version check, and this save passes because
        // it matches the stored value.
        Assert.Equal("修改柜子信息成功！", (string)Call("ModifyContainer", new { kit.Token, Id = c, ModifyDate = (string)detail["ModifyDate"], Remarks = "two cartons", WayBillCollection = kept })["msg"]);
        // The line left out of WayBillCollection is removed, and the kept line takes the sent
        // figures 2 and 0.4.
        var line = Assert.Single(kit.Detail(c)["WayBillCollection"].AsArray());
        Assert.Equal((kit.Number(1), 2L, 0.4m), ((string)line["Number"], (long)line["QTY"], (decimal)line["Volume"]));

        // A ModifyDate that differs from the stored one is refused as a change made by another
        // user.
        var stale = Call("ModifyContainer", new { kit.Token, Id = c, ModifyDate = "2026-01-01 08:00:00", Remarks = "stale" });
        Assert.Equal("修改柜子信息失败：当前数据已经被其他用户修改，请重新打开页面再修改保存!！", (string)stale["msg"]);
    }

    [Fact]
    public void WaybillsAreRelatedToAContainerByItsInsideNumber()
    {
        var kit = new Kit(api);
        long w1 = kit.AddWayBill(1), w2 = kit.AddWayBill(2);
        // Relate scales each line with its qty, so 3 pieces give volume 0.2×3 = 0.6 and weight
        // 15×3 = 45.
        object Relate(params (long id, int qty)[] bills) => new { kit.Token, InsideNO = "SZ" + kit.Tag, ExternalNO = "OOLU" + kit.Tag, TitleNO = "S" + kit.Tag, CabinetTypeId = 22, LoadingDate = "2026-12-17", CompanyId = 1, StockId = kit.Stock, CargoModeId = 10, CargoStowageModeId = kit.Channel, WayBillCollection = bills.Select(b => new { Id = b.id, QTY = b.qty, Volume = 0.2 * b.qty, Weight = 15 * b.qty }) };

        // The first call creates the SZ container from the request's header fields and puts both
        // waybills on it.
        Assert.Equal("运单装柜成功！", (string)Call("RelationContainerWaybill", Relate((w1, 3), (w2, 3)))["msg"]);
        var container = kit.Container("SZ" + kit.Tag);
        Assert.Equal(("OOLU" + kit.Tag, "40尺高柜", "2026-12-17"), ((string)container["ExternalNO"], (string)container["CabinetTypeName"], (string)container["LoadingDate"]));
        Assert.Equal(2, kit.Detail((long)container["Id"])["WayBillCollection"].AsArray().Count);

        // A second call for the same inside number replaces the lines, so only w2 remains, now
        // with 1 piece.
        Assert.Equal(0, (int)Call("RelationContainerWaybill", Relate((w2, 1)))["code"]);
        var line = Assert.Single(kit.Detail((long)container["Id"])["WayBillCollection"].AsArray());
        Assert.Equal((kit.Number(2), 1L), ((string)line["Number"], (long)line["QTY"]));
    }

    [Theory]
    [InlineData("", "S1", 22, "缺少船公司柜号")]
    [InlineData("OOLU1", "S1", 0, "缺少柜子柜型")]
    public void ARelatedContainerNeedsItsNumbersAndType(string externalNo, string titleNo, long cabinetTypeId, string message)
    {
        // An empty external number or a cabinet type of 0 is refused with a message naming the
        // missing field. The random six-character inside number keeps runs apart.
        var answer = api.Post("Container/RelationContainerWaybill", new { Token = Api.Token(1, 1), InsideNO = "SZ" + Guid.NewGuid().ToString("N")[..6], ExternalNO = externalNo, TitleNO = titleNo, CabinetTypeId = cabinetTypeId, LoadingDate = "2026-12-17", WayBillCollection = new object[0] });
        Assert.Equal($"运单装柜失败：{message}！", (string)answer["msg"]);
    }

    [Fact]
    public void AnUploadedContainerFileFillsItsContainer()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("SH");
        kit.AddWayBill(1);
        kit.AddWayBill(2, new { QTY = 2, Volume = 0.4m, Weight = 30 });
        // The sheet has a title row and four empty rows, then a container header row 6 and value
        // row 7. After an empty row come a line header row 9 and one row per waybill from row 10.
        string[][] File(string insideNo) => new[] { new[] { "装柜信息" }, new string[0], new string[0], new string[0], new string[0],
            new[] { "自编名称", "装柜时间", "", "承运方式", "柜型", "外部柜号", "封条号" }, new[] { insideNo, "2026-12-18", "", "海运", "40HQ", "CMAU" + kit.Tag, "SL" + kit.Tag }, new string[0],
            new[] { "收货单号", "总件数", "总立方", "总重量", "装柜顺序" }, new[] { kit.Number(1), "3", "0.6", "50", "1" }, new[] { kit.Number(2), "2", "0.4", "30", "2" } };

        // The import fills container SH, found by its inside number, with the external and title
        // numbers, loading date and cabinet type. The code 40HQ is read back as the seeded cabinet
        // type name.
        Assert.Equal("导入柜子成功！", (string)Call("ImportContainerInfo", new { kit.Token, FilePath = kit.Upload("Container/UpLoadContainerFile", "container.xlsx", Xlsx.Sheet(File("SH" + kit.Tag))) })["msg"]);
        var container = kit.Container("SH" + kit.Tag);
        Assert.Equal(("CMAU" + kit.Tag, "SL" + kit.Tag, "2026-12-18", "40尺高柜", 5L), ((string)container["ExternalNO"], (string)container["TitleNO"], (string)container["LoadingDate"], (string)container["CabinetTypeName"], (long)container["Qty"]));
        // Each line's LoadingPosition comes from the order column, so sorting on it gives waybill
        // 1 and then waybill 2.
        var lines = kit.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["LoadingPosition"]);
        Assert.Equal(new[] { (kit.Number(1), 3L, "1"), (kit.Number(2), 2L, "2") }, lines.Select(l => ((string)l["Number"], (long)l["QTY"], (string)l["LoadingPosition"])));

        // The same sheet naming an inside number that has no container is refused, and no
        // container is created.
        var unknown = Call("ImportContainerInfo", new { kit.Token, FilePath = kit.Upload("Container/UpLoadContainerFile", "container.xlsx", Xlsx.Sheet(File("XX" + kit.Tag))) });
        Assert.Equal($"导入柜子失败：自编名称XX{kit.Tag}的批次未创建不可导入，请先创建。！", (string)unknown["msg"]);
    }

    [Fact]
    public void AResetRouteSendsItsWaybillsBackToTheShelf()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("RM");
        // Shelve returns the cabinet waybill ids of waybills 1 and 2, which the route plan joins
        // with commas.
        long[] cabinet = kit.Shelve(c, 1, 2);
        // Plan sends one row in the tjdsz提交的数组 field, with type Save or Query.
        JsonNode Plan(string type, object row) => Call("ExportPlanningList", new { kit.Token, tjdsz提交的数组 = new[] { row }, type });
        var route = new { CABINETWAYBILLFID = string.Join(",", cabinet), FID = "", FNUMBER = "R-" + kit.Tag, FAREA = "Kuala Lumpur" };
        Assert.Equal(0, (int)Plan("Save", route)["code"]);
        var planned = Plan("Query", new { CABINETWAYBILLFID = string.Join(",", cabinet) })["data"].AsArray();
        // Saving the route gives every listed waybill the same route status.
        Assert.All(planned, r => Assert.Equal("已安排线路", (string)r["FSTATUS"]));

        // The reset takes the route line id from the first planned row. Every row then goes back
        // to the in-warehouse status with a null line id.
        Assert.Equal(0, (int)Call("ResetFlowingWater", new { kit.Token, tjdsz提交的数组 = new[] { new { FID = ((long)planned[0]["FCABINETLINEID"]).ToString() } } })["code"]);
        var reset = Plan("Query", new { CABINETWAYBILLFID = string.Join(",", cabinet) })["data"].AsArray();
        Assert.All(reset, r => Assert.Equal(("已进仓", (long?)null), ((string)r["FSTATUS"], (long?)r["FCABINETLINEID"])));
        // Because the reset cleared the line ids, the same route can be saved again.
        Assert.Equal(0, (int)Plan("Save", route)["code"]);
    }
}
