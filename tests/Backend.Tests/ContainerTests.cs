using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J19 Container records: Container/AddContainer ModifyContainer DeleteContainer ForbiddenContainer QueryContainer QueryContainerInsideNO QueryContainerDetail EstimatedContainer FinishContainer ResetFlowingWater RelationContainerWaybill BatchModifyContainerStock ImportContainerInfo
[Collection("api")]
public class ContainerTests(Api api)
{
    [Fact]
    public void ContainersAreAddedChangedForbiddenDeletedAndQueried()
    {
        var s = new ContainerSetup(api);
        JsonArray Query(int? forbidStatus = null) => s.Call("QueryContainer", new { s.Token, Keywords = s.Tag, FormNO = "PCGL", ForbidStatus = forbidStatus })["data"].AsArray();

        Assert.Equal(0, (int)s.Call("AddContainer", new { s.Token, InsideNO = "GZ" + s.Tag, ExternalNO = "MSKU" + s.Tag, TitleNO = "SL" + s.Tag, LoadingDate = "2026-12-14", ETDDate = "2026-12-16", EstimatedArrivalDate = "2026-12-28", CompanyId = 1, StockId = s.Stock, CargoModeId = 10, CargoStowageModeId = s.Channel, EndPortId = 4, CabinetTypeId = 22, Remarks = "Nansha" })["code"]);
        long kl = s.AddContainer("KL", "TCNU" + s.Tag);

        var both = Query();
        Assert.Equal(new[] { "KL" + s.Tag, "GZ" + s.Tag }, both.Select(c => (string)c["InsideNO"]));
        var gz = both[1];
        Assert.Equal(("MSKU" + s.Tag, "2026-12-14", "2026-12-28", "装车中"), ((string)gz["ExternalNO"], (string)gz["LoadingDate"], (string)gz["EstimatedArrivalDate"], (string)gz["Status"]));
        Assert.Equal(("Guangzhou " + s.Tag, "Sea " + s.Tag, "海运", "马来西亚", "40尺高柜"), ((string)gz["StockName"], (string)gz["CargoStowageModeName"], (string)gz["CargoModeName"], (string)gz["EndPortName"], (string)gz["CabinetTypeName"]));

        Assert.Equal(0, (int)s.Call("ModifyContainer", new { s.Token, Id = kl, ExternalNO = "TGHU" + s.Tag, EstimatedArrivalDate = "2026-12-30", Remarks = "Port Klang" })["code"]);
        Assert.Equal(0, (int)s.Call("ForbiddenContainer", new { s.Token, IdCollection = new[] { (long)gz["Id"] }, Status = 1 })["code"]);

        var active = Assert.Single(Query(0));
        Assert.Equal(("TGHU" + s.Tag, "2026-12-30", "Port Klang", "管理员"), ((string)active["ExternalNO"], (string)active["EstimatedArrivalDate"], (string)active["Remarks"], (string)active["ModiferName"]));
        Assert.Equal("GZ" + s.Tag, (string)Assert.Single(Query(1))["InsideNO"]);
        Assert.Equal(0, (int)s.Call("DeleteContainer", new { s.Token, Id = kl })["code"]);
        Assert.Equal("GZ" + s.Tag, (string)Assert.Single(Query())["InsideNO"]);
    }

    [Fact]
    public void AContainerWithoutAWarehouseTakesTheOneOfTheSession()
    {
        var s = new ContainerSetup(api);
        Assert.Equal(0, (int)s.Call("AddContainer", new { s.Token, InsideNO = "FS" + s.Tag, LoadingDate = "2026-12-14", CompanyId = 1, CargoModeId = 10, CargoStowageModeId = s.Channel })["code"]);
        Assert.Equal("Guangzhou " + s.Tag, (string)s.Query("FS" + s.Tag)["StockName"]);
    }

    [Fact]
    public void APlannedContainerIsFinishedAndEntersItsDestinationWarehouse()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("YT"), w1 = s.AddWayBill(1), w2 = s.AddWayBill(2, 2, 0.4m, 30);
        var planned = new[] { new { WayBillId = w1, QTY = 3, Volume = 0.6, Weight = 50 }, new { WayBillId = w2, QTY = 2, Volume = 0.4, Weight = 30 } };
        Assert.Equal("预装柜成功！", (string)s.Call("EstimatedContainer", new { s.Token, Id = c, WayBillCollection = planned })["msg"]);
        var lines = s.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]).ToArray();
        Assert.Equal(new[] { (s.Number(1), 3L, 0.6m), (s.Number(2), 2L, 0.4m) }, lines.Select(l => ((string)l["Number"], (long)l["QTY"], (decimal)l["Volume"])));
        var refused = s.Call("DeleteContainer", new { s.Token, Id = c });
        Assert.Equal("删除柜子信息失败：删除柜子前请先取消预装柜和已装柜的运单！", (string)refused["msg"]);

        foreach (int n in new[] { 1, 2 })
            Assert.Equal(0, (int)s.Call("ContainerLoadingScan", new { s.Token, Id = c, WayBillNumber = s.Number(n), IsLoading = "1" })["code"]);
        Assert.Equal("完成装车成功！", (string)s.Call("FinishContainer", new { s.Token, Id = c.ToString() })["msg"]);
        var finished = s.Query("YT" + s.Tag);
        Assert.Equal(("已完成", 5L, "已出运,2026-12-14 00:00:00"), ((string)finished["Status"], (long)finished["Qty"], (string)finished["NewTrack"]));
        Assert.Equal(("已出货", "已出运,2026-12-14 00:00:00"), ((string)s.WayBill(2)["Status"], (string)s.WayBill(2)["WaybillNewTrack"]));
        Assert.Equal(c, (long)Assert.Single(s.Call("QueryContainerInsideNO", new { s.Token, Keywords = s.Tag, FormNO = "PCGL" })["data"].AsArray())["Id"]);

        long kualaLumpur = s.AddWarehouse("Kuala Lumpur " + s.Tag);
        Assert.Equal(0, (int)s.Call("BatchModifyContainerStock", new { s.Token, Ids = new[] { c }, EndStockId = kualaLumpur, ArrivalEndStockDate = "2026-12-28 09:30:00" })["code"]);
        var arrived = s.Query("YT" + s.Tag);
        Assert.Equal(("已入海外仓", "Kuala Lumpur " + s.Tag, "2026-12-28", "已到库,2026-12-28 09:30:00"), ((string)arrived["Status"], (string)arrived["EndStockName"], (string)arrived["ArrivalEndStockDate"], (string)arrived["NewTrack"]));
    }

    [Fact]
    public void APlannedContainerKeepsTheWaybillLinesSentWithItsChannel()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("NS"), w1 = s.AddWayBill(1), w2 = s.AddWayBill(2);
        var planned = new[] { w1, w2 }.Select(w => new { WayBillId = w, QTY = 3, Volume = 0.6, Weight = 50 });
        Assert.Equal(0, (int)s.Call("EstimatedContainer", new { s.Token, Id = c, WayBillCollection = planned })["code"]);
        var detail = s.Detail(c);
        long first = (long)detail["WayBillCollection"].AsArray().Single(l => (string)l["Number"] == s.Number(1))["Id"];

        var kept = new[] { new { Id = first, Number = s.Number(1), ShippingChannelId = 10, CargoStowageModeId = s.Channel, QTY = 2, Volume = 0.4, Weight = 33 } };
        Assert.Equal("修改柜子信息成功！", (string)s.Call("ModifyContainer", new { s.Token, Id = c, ModifyDate = (string)detail["ModifyDate"], Remarks = "two cartons", WayBillCollection = kept })["msg"]);
        var line = Assert.Single(s.Detail(c)["WayBillCollection"].AsArray());
        Assert.Equal((s.Number(1), 2L, 0.4m), ((string)line["Number"], (long)line["QTY"], (decimal)line["Volume"]));

        var stale = s.Call("ModifyContainer", new { s.Token, Id = c, ModifyDate = "2026-01-01 08:00:00", Remarks = "stale" });
        Assert.Equal("修改柜子信息失败：当前数据已经被其他用户修改，请重新打开页面再修改保存!！", (string)stale["msg"]);
    }

    [Fact]
    public void WaybillsAreRelatedToAContainerByItsInsideNumber()
    {
        var s = new ContainerSetup(api);
        long w1 = s.AddWayBill(1), w2 = s.AddWayBill(2);
        object Relate(params (long id, int qty)[] bills) => new { s.Token, InsideNO = "SZ" + s.Tag, ExternalNO = "OOLU" + s.Tag, TitleNO = "S" + s.Tag, CabinetTypeId = 22, LoadingDate = "2026-12-17", CompanyId = 1, StockId = s.Stock, CargoModeId = 10, CargoStowageModeId = s.Channel, WayBillCollection = bills.Select(b => new { Id = b.id, QTY = b.qty, Volume = 0.2 * b.qty, Weight = 15 * b.qty }) };

        Assert.Equal("运单装柜成功！", (string)s.Call("RelationContainerWaybill", Relate((w1, 3), (w2, 3)))["msg"]);
        var container = s.Query("SZ" + s.Tag);
        Assert.Equal(("OOLU" + s.Tag, "40尺高柜", "2026-12-17"), ((string)container["ExternalNO"], (string)container["CabinetTypeName"], (string)container["LoadingDate"]));
        Assert.Equal(2, s.Detail((long)container["Id"])["WayBillCollection"].AsArray().Count);

        Assert.Equal(0, (int)s.Call("RelationContainerWaybill", Relate((w2, 1)))["code"]);
        var line = Assert.Single(s.Detail((long)container["Id"])["WayBillCollection"].AsArray());
        Assert.Equal((s.Number(2), 1L), ((string)line["Number"], (long)line["QTY"]));
    }

    [Theory]
    [InlineData("", "S1", 22, "缺少船公司柜号")]
    [InlineData("OOLU1", "S1", 0, "缺少柜子柜型")]
    public void ARelatedContainerNeedsItsNumbersAndType(string externalNo, string titleNo, long cabinetTypeId, string message)
    {
        var answer = api.Post("Container/RelationContainerWaybill", new { Token = Api.Token(1, 1), InsideNO = "SZ" + Guid.NewGuid().ToString("N")[..6], ExternalNO = externalNo, TitleNO = titleNo, CabinetTypeId = cabinetTypeId, LoadingDate = "2026-12-17", WayBillCollection = new object[0] });
        Assert.Equal($"运单装柜失败：{message}！", (string)answer["msg"]);
    }

    [Fact]
    public void AnUploadedContainerFileFillsItsContainer()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("SH");
        s.AddWayBill(1);
        s.AddWayBill(2, 2, 0.4m, 30);
        string[][] File(string insideNo) => new[] { new[] { "装柜信息" }, new string[0], new string[0], new string[0], new string[0],
            new[] { "自编名称", "装柜时间", "", "承运方式", "柜型", "外部柜号", "封条号" }, new[] { insideNo, "2026-12-18", "", "海运", "40HQ", "CMAU" + s.Tag, "SL" + s.Tag }, new string[0],
            new[] { "收货单号", "总件数", "总立方", "总重量", "装柜顺序" }, new[] { s.Number(1), "3", "0.6", "50", "1" }, new[] { s.Number(2), "2", "0.4", "30", "2" } };

        Assert.Equal("导入柜子成功！", (string)s.Call("ImportContainerInfo", new { s.Token, FilePath = s.Upload("container.xlsx", ContainerSetup.Sheet(File("SH" + s.Tag))) })["msg"]);
        var container = s.Query("SH" + s.Tag);
        Assert.Equal(("CMAU" + s.Tag, "SL" + s.Tag, "2026-12-18", "40尺高柜", 5L), ((string)container["ExternalNO"], (string)container["TitleNO"], (string)container["LoadingDate"], (string)container["CabinetTypeName"], (long)container["Qty"]));
        var lines = s.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["LoadingPosition"]);
        Assert.Equal(new[] { (s.Number(1), 3L, "1"), (s.Number(2), 2L, "2") }, lines.Select(l => ((string)l["Number"], (long)l["QTY"], (string)l["LoadingPosition"])));

        var unknown = s.Call("ImportContainerInfo", new { s.Token, FilePath = s.Upload("container.xlsx", ContainerSetup.Sheet(File("XX" + s.Tag))) });
        Assert.Equal($"导入柜子失败：自编名称XX{s.Tag}的批次未创建不可导入，请先创建。！", (string)unknown["msg"]);
    }

    [Fact]
    public void AResetRouteSendsItsWaybillsBackToTheShelf()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("RM");
        s.AddWayBill(1, 1, 0.2m, 15);
        s.AddWayBill(2, 1, 0.2m, 15);
        long[] cabinet = s.Shelve(c, 1, 2);
        JsonNode Plan(string type, object row) => s.Call("ExportPlanningList", new { s.Token, tjdsz提交的数组 = new[] { row }, type });
        var route = new { CABINETWAYBILLFID = string.Join(",", cabinet), FID = "", FNUMBER = "R-" + s.Tag, FAREA = "Kuala Lumpur" };
        Assert.Equal(0, (int)Plan("Save", route)["code"]);
        var planned = Plan("Query", new { CABINETWAYBILLFID = string.Join(",", cabinet) })["data"].AsArray();
        Assert.All(planned, r => Assert.Equal("已安排线路", (string)r["FSTATUS"]));

        Assert.Equal(0, (int)s.Call("ResetFlowingWater", new { s.Token, tjdsz提交的数组 = new[] { new { FID = ((long)planned[0]["FCABINETLINEID"]).ToString() } } })["code"]);
        var reset = Plan("Query", new { CABINETWAYBILLFID = string.Join(",", cabinet) })["data"].AsArray();
        Assert.All(reset, r => Assert.Equal(("已进仓", (long?)null), ((string)r["FSTATUS"], (long?)r["FCABINETLINEID"])));
        Assert.Equal(0, (int)Plan("Save", route)["code"]);
    }
}
