using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J20 Loading: Container/QueryWaitShipWayBill QueryWaitLoadingWayBill QueryWaitShipWayBillVolume QueryWaitLoadingWayBillVolume CheckContainerLoadingInfo ContainerLoadingScan CancelLoading ImportLoadingContainerInfo CopyWayBillVolumeToContainer CopyWayBillVolumeToContainerVolume
[Collection("api")]
public class ContainerLoadingTests(Api api)
{
    [Fact]
    public void WaitingWaybillsArePlannedScannedFinishedAndTheFinishCancelled()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("NB"), w1 = s.AddWayBill(1), w2 = s.AddWayBill(2, 2, 0.4m, 30);
        JsonArray Waiting() => s.Call("QueryWaitShipWayBill", new { s.Token, BatchMarks = $"M1-{s.Tag}\nM2-{s.Tag}" })["data"].AsArray();
        JsonNode Check(int n) => s.Call("CheckContainerLoadingInfo", new { s.Token, Id = c, WayBillNumber = s.Number(n) });

        Assert.Equal(new[] { (s.Number(2), 2L, 0.4m), (s.Number(1), 3L, 0.6m) }, Waiting().Select(w => ((string)w["Number"], (long)w["QTY"], (decimal)w["Volume"])));
        var chosen = s.Call("QueryWaitLoadingWayBill", new { s.Token, Id = $"{w1},{w2}" })["data"].AsArray();
        Assert.Equal(new[] { (3L, "Sea " + s.Tag), (2L, "Sea " + s.Tag) }, chosen.OrderBy(w => (string)w["Number"]).Select(w => ((long)w["QTY"], (string)w["CargoStowageModeName"])));

        Assert.Equal(0, (int)s.Call("EstimatedContainer", new { s.Token, Id = c, WayBillCollection = new[] { new { WayBillId = w1, QTY = 3, Volume = 0.6, Weight = 50 } } })["code"]);
        Assert.Equal("1", (string)Check(1)["data"]["IsLoading"]);
        Assert.Equal(("0", w2), ((string)Check(2)["data"]["IsLoading"], (long)Check(2)["data"]["WayBillId"]));
        Assert.Equal("柜子装车扫描成功！", (string)s.Call("ContainerLoadingScan", new { s.Token, Id = c, WayBillNumber = s.Number(1), IsLoading = "1" })["msg"]);
        Assert.Equal("柜子装车扫描成功！", (string)s.Call("ContainerLoadingScan", new { s.Token, Id = c, WayBillNumber = s.Number(2), IsLoading = "0" })["msg"]);
        Assert.Equal($"检查装柜信息结果：收货单{s.Number(2)}已扫描装车，请勿重复扫描！", (string)Check(2)["msg"]);

        var lines = s.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]);
        Assert.Equal(new[] { (3L, "1", ""), (2L, "1", "加装") }, lines.Select(l => ((long)l["QTY"], (string)l["IsScan"], (string)l["IsAppend"])));
        Assert.Empty(Waiting());

        Assert.Equal(0, (int)s.Call("FinishContainer", new { s.Token, Id = c.ToString() })["code"]);
        Assert.Equal("已出货", (string)s.WayBill(1)["Status"]);
        Assert.Equal("取消完成装柜成功！", (string)s.Call("CancelLoading", new { s.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("装车中", (string)s.Query("NB" + s.Tag)["Status"]);
        Assert.Equal(new[] { "已入库", "已入库" }, new[] { 1, 2 }.Select(n => (string)s.WayBill(n)["Status"]));
    }

    [Fact]
    public void VolumeLinesArePlannedAndTheirFiguresCopiedToTheContainer()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("YW"), w = s.AddWayBill(1, 5, 1m, 80);
        foreach (var (qty, length, weight) in new[] { (2, 50, 10), (3, 60, 20) })
            Assert.Equal(0, (int)api.Post("WayBill/WayBillReceiving", new { s.Token, WayBillId = w, GoodsName = "玩具", QTY = qty, Length = length, Width = 40, Height = 30, Weight = weight })["code"]);
        JsonNode[] Waiting() => s.Call("QueryWaitShipWayBillVolume", new { s.Token, BatchMarks = $"M1-{s.Tag}" })["data"].AsArray().OrderBy(v => (long)v["VolumeId"]).ToArray();
        (long, decimal) Line() { var l = Assert.Single(s.Detail(c)["WayBillCollection"].AsArray()); return ((long)l["QTY"], (decimal)l["Volume"]); }

        var volumes = Waiting();
        Assert.Equal(new[] { (2L, 0.12m), (3L, 0.216m) }, volumes.Select(v => ((long)v["QTY"], (decimal)v["Volume"])));
        long first = (long)volumes[0]["VolumeId"], second = (long)volumes[1]["VolumeId"];
        var chosen = s.Call("QueryWaitLoadingWayBillVolume", new { s.Token, Id = w.ToString(), VolumeId = $"{first},{second}" })["data"].AsArray();
        Assert.Equal(new[] { "玩具", "玩具" }, chosen.Select(v => (string)v["GoodsName_V"]));

        Assert.Equal(0, (int)s.Call("EstimatedContainer", new { s.Token, Id = c, WayBillCollection = new[] { new { WayBillId = w, VolumeId = first, QTY = 1, Volume = 0.06, Weight = 10 } } })["code"]);
        Assert.Equal(new[] { 1L, 3L }, Waiting().Select(v => (long)v["QTY"]));
        Assert.Equal("复制运单体积信息到确认体积成功", (string)s.Call("CopyWayBillVolumeToContainerVolume", new { s.Token, Id = c })["msg"]);
        Assert.Equal((2L, 0.12m), Line());
        Assert.Equal(0, (int)s.Call("CopyWayBillVolumeToContainer", new { s.Token, Id = c })["code"]);
        Assert.Equal((5L, 0.336m), Line());
    }

    [Fact]
    public void AnUploadedLoadingFileLoadsAContainerOnce()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("QD");
        s.AddWayBill(1);
        s.AddWayBill(2, 2, 0.4m, 30);
        string file = s.Upload("loading.xlsx", ContainerSetup.Sheet(new[] { "装车信息" }, new string[0], new[] { "单号", "箱号", "件数", "装柜位置" },
            new[] { s.Number(1), "1-3", "3", "A1" }, new[] { s.Number(2), "4-5", "2", "A2" }));

        Assert.Equal("导入柜子装柜信息成功！", (string)s.Call("ImportLoadingContainerInfo", new { s.Token, FilePath = file, Id = c.ToString() })["msg"]);
        var lines = s.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]);
        Assert.Equal(new[] { ("1-3", "A1", 3L), ("4-5", "A2", 2L) }, lines.Select(l => ((string)l["BoxNo"], (string)l["LoadingPosition"], (long)l["QTY"])));
        Assert.Equal((5L, "已出货"), ((long)s.Query("QD" + s.Tag)["Qty"], (string)s.WayBill(2)["Status"]));

        var again = s.Call("ImportLoadingContainerInfo", new { s.Token, FilePath = file, Id = c.ToString() });
        Assert.Equal($"导入柜子装柜信息失败：批次QD{s.Tag}已导入装柜信息，不可重复导入。！", (string)again["msg"]);
    }

    [Fact]
    public void OnlyAKnownWaybillOfTheContainersCarryingModeIsLoaded()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("XG");
        Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", new { s.Token, Number = s.Number(1), QTY = 2, Volume = 0.3, Weight = 20, PortId = 4, Status = "已入库" })["code"]);

        var scan = s.Call("ContainerLoadingScan", new { s.Token, Id = c, WayBillNumber = s.Number(1), IsLoading = "0" });
        Assert.Equal($"柜子装车扫描失败：运单{s.Number(1)}的运输方式与柜子的承运方式不同，不可装柜！", (string)scan["msg"]);
        var check = s.Call("CheckContainerLoadingInfo", new { s.Token, Id = c, WayBillNumber = s.Number(9) });
        Assert.Equal($"检查装柜信息结果：未找到收货单{s.Number(9)}或者收货单没有明细信息！", (string)check["msg"]);
    }
}
