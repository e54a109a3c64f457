/*
 * Covers how waybills get into a container. The tests list waiting waybills and their volume
 * lines, plan them, check and scan numbers, and import a loading sheet. They also copy figures
 * onto container lines, finish a container and cancel the finish. Each test builds its own
 * container and waybills through Kit. Results are read back through the container detail, the
 * waybill record or an export, so the asserts see what the actions stored, not only what they
 * answered.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Loading: Container/QueryWaitShipWayBill QueryWaitLoadingWayBill QueryWaitShipWayBillVolume QueryWaitLoadingWayBillVolume CheckContainerLoadingInfo ContainerLoadingScan CancelLoading ImportLoadingContainerInfo CopyWayBillVolumeToContainer CopyWayBillVolumeToContainerVolume
[Collection("api")]
public class ContainerLoadingTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    [Fact]
    public void WaitingWaybillsArePlannedScannedFinishedAndTheFinishCancelled()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("NB"), w1 = kit.AddWayBill(1), w2 = kit.AddWayBill(2, new { QTY = 2, Volume = 0.4m, Weight = 30 });
        // Batch marks are sent separated by a newline, and the two marks select both test
        // waybills, as the first assert shows.
        JsonArray Waiting() => Call("QueryWaitShipWayBill", new { kit.Token, BatchMarks = $"M1-{kit.Tag}\nM2-{kit.Tag}" })["data"].AsArray();
        JsonNode Check(int n) => Call("CheckContainerLoadingInfo", new { kit.Token, Id = c, WayBillNumber = kit.Number(n) });

        Assert.Equal(new[] { (kit.Number(2), 2L, 0.4m), (kit.Number(1), 3L, 0.6m) }, Waiting().Select(w => ((string)w["Number"], (long)w["QTY"], (decimal)w["Volume"])));
        var chosen = Call("QueryWaitLoadingWayBill", new { kit.Token, Id = $"{w1},{w2}" })["data"].AsArray();
        Assert.Equal(new[] { (3L, kit.ChannelName), (2L, kit.ChannelName) }, chosen.OrderBy(w => (string)w["Number"]).Select(w => ((long)w["QTY"], (string)w["CargoStowageModeName"])));

        // Only w1 is planned. The checks below can then tell a planned waybill (IsLoading 1) from
        // an unplanned one (IsLoading 0, returned with its WayBillId).
        Assert.Equal(0, (int)Call("EstimatedContainer", new { kit.Token, Id = c, WayBillCollection = new[] { new { WayBillId = w1, QTY = 3, Volume = 0.6, Weight = 50 } } })["code"]);
        Assert.Equal("1", (string)Check(1)["data"]["IsLoading"]);
        Assert.Equal(("0", w2), ((string)Check(2)["data"]["IsLoading"], (long)Check(2)["data"]["WayBillId"]));
        Assert.Equal("柜子装车扫描成功！", (string)Call("ContainerLoadingScan", new { kit.Token, Id = c, WayBillNumber = kit.Number(1), IsLoading = "1" })["msg"]);
        // Scanning w2 with IsLoading 0 loads a waybill that was never planned, and its line is
        // then flagged in IsAppend.
        Assert.Equal("柜子装车扫描成功！", (string)Call("ContainerLoadingScan", new { kit.Token, Id = c, WayBillNumber = kit.Number(2), IsLoading = "0" })["msg"]);
        // Checking a number that is already scanned answers with the repeat-scan message instead
        // of loading data.
        Assert.Equal($"检查装柜信息结果：收货单{kit.Number(2)}已扫描装车，请勿重复扫描！", (string)Check(2)["msg"]);

        var lines = kit.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]);
        Assert.Equal(new[] { (3L, "1", ""), (2L, "1", "加装") }, lines.Select(l => ((long)l["QTY"], (string)l["IsScan"], (string)l["IsAppend"])));
        // Once both waybills are scanned, neither is listed as waiting to ship.
        Assert.Empty(Waiting());

        Assert.Equal(0, (int)Call("FinishContainer", new { kit.Token, Id = c.ToString() })["code"]);
        Assert.Equal("已出货", (string)kit.Bill(1)["Status"]);
        // Cancelling the finish puts the container back in its loading status and both waybills
        // back in their in-warehouse status.
        Assert.Equal("取消完成装柜成功！", (string)Call("CancelLoading", new { kit.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("装车中", (string)kit.Container("NB" + kit.Tag)["Status"]);
        Assert.Equal(new[] { "已入库", "已入库" }, new[] { 1, 2 }.Select(n => (string)kit.Bill(n)["Status"]));
    }

    [Fact]
    public void VolumeLinesArePlannedAndTheirFiguresCopiedToTheContainer()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("YW"), w = kit.AddWayBill(1, new { QTY = 5, Volume = 1m, Weight = 80 });
        // The two receipts become the two volume lines asserted below: 50×40×30×2/1,000,000 = 0.12
        // and 60×40×30×3/1,000,000 = 0.216.
        kit.Receive(w, 50, 40, 30, 2, 10, new { GoodsName = "玩具" });
        kit.Receive(w, 60, 40, 30, 3, 20, new { GoodsName = "玩具" });
        JsonNode[] Waiting() => Call("QueryWaitShipWayBillVolume", new { kit.Token, BatchMarks = $"M1-{kit.Tag}" })["data"].AsArray().OrderBy(v => (long)v["VolumeId"]).ToArray();
        (long, decimal) Line() { var l = Assert.Single(kit.Detail(c)["WayBillCollection"].AsArray()); return ((long)l["QTY"], (decimal)l["Volume"]); }

        var volumes = Waiting();
        Assert.Equal(new[] { (2L, 0.12m), (3L, 0.216m) }, volumes.Select(v => ((long)v["QTY"], (decimal)v["Volume"])));
        long first = (long)volumes[0]["VolumeId"], second = (long)volumes[1]["VolumeId"];
        var chosen = Call("QueryWaitLoadingWayBillVolume", new { kit.Token, Id = w.ToString(), VolumeId = $"{first},{second}" })["data"].AsArray();
        Assert.Equal(new[] { "玩具", "玩具" }, chosen.Select(v => (string)v["GoodsName_V"]));

        var plan = new { kit.Token, Id = c, WayBillCollection = new[] { new { WayBillId = w, VolumeId = first, QTY = 1, Volume = 0.06, Weight = 10 } } };
        Assert.Equal(0, (int)Call("EstimatedContainer", plan)["code"]);
        // Planning 1 of the first line's 2 pieces leaves 1 waiting on it, while the second line
        // keeps its 3.
        Assert.Equal(new[] { 1L, 3L }, Waiting().Select(v => (long)v["QTY"]));
        // A waybill already in the container is not planned into it again.
        Assert.StartsWith($"预装柜：收货单{w}已在所选批次。", (string)Call("EstimatedContainer", plan)["msg"]);
        // This copy gives the single container line the full figures of its planned volume line, 2
        // and 0.12, replacing the planned 1 and 0.06.
        Assert.Equal("复制运单体积信息到确认体积成功", (string)Call("CopyWayBillVolumeToContainerVolume", new { kit.Token, Id = c })["msg"]);
        Assert.Equal((2L, 0.12m), Line());
        // This copy gives the line the waybill's received totals: 2+3 = 5 pieces and 0.12+0.216 =
        // 0.336. This replaces the Volume of 1 the waybill was added with.
        Assert.Equal(0, (int)Call("CopyWayBillVolumeToContainer", new { kit.Token, Id = c })["code"]);
        Assert.Equal((5L, 0.336m), Line());
    }

    [Fact]
    public void AnUploadedLoadingFileLoadsAContainerOnce()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("QD");
        kit.AddWayBill(1);
        kit.AddWayBill(2, new { QTY = 2, Volume = 0.4m, Weight = 30 });
        // The sheet has a title row, an empty row and a header row before its lines. Each line
        // gives the waybill number, box range, pieces and loading position.
        string file = kit.Upload("Container/UpLoadContainerFile", "loading.xlsx", Xlsx.Sheet(new[] { "装车信息" }, new string[0], new[] { "单号", "箱号", "件数", "装柜位置" },
            new[] { kit.Number(1), "1-3", "3", "A1" }, new[] { kit.Number(2), "4-5", "2", "A2" }));

        Assert.Equal("导入柜子装柜信息成功！", (string)Call("ImportLoadingContainerInfo", new { kit.Token, FilePath = file, Id = c.ToString() })["msg"]);
        var lines = kit.Detail(c)["WayBillCollection"].AsArray().OrderBy(l => (string)l["Number"]);
        Assert.Equal(new[] { ("1-3", "A1", 3L), ("4-5", "A2", 2L) }, lines.Select(l => ((string)l["BoxNo"], (string)l["LoadingPosition"], (long)l["QTY"])));
        // The container Qty becomes 3+2 = 5. Waybill 2 gets the same status that FinishContainer
        // gives in the first test.
        Assert.Equal((5L, "已出货"), ((long)kit.Container("QD" + kit.Tag)["Qty"], (string)kit.Bill(2)["Status"]));
        // The imported lines carry no weight or volume; the loading position list still lists them.
        var position = Xlsx.Export(api, (string)Call("ExportLoadingPosition", new { kit.Token, Id = c, InsideNO = "QD" + kit.Tag })["msg"]);
        // Columns D and G of rows 6 and 7 hold each waybill number and its pieces, joined here
        // with a bar.
        Assert.Equal(new[] { $"{kit.Number(1)}|3", $"{kit.Number(2)}|2" }, position.Rows("D G", 6, 7));

        // Importing the same file again is refused, because the batch already holds loading data.
        var again = Call("ImportLoadingContainerInfo", new { kit.Token, FilePath = file, Id = c.ToString() });
        Assert.Equal($"导入柜子装柜信息失败：批次QD{kit.Tag}已导入装柜信息，不可重复导入。！", (string)again["msg"]);
    }

    [Fact]
    public void OnlyAKnownWaybillOfTheContainersCarryingModeIsLoaded()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("XG");
        // The waybill is added with no channel and no carrying mode, so it cannot match the
        // container's carrying mode.
        kit.AddWayBill(1, new { ShippingChannelId = (long?)null, CargoStowageModeId = (string)null });

        var scan = Call("ContainerLoadingScan", new { kit.Token, Id = c, WayBillNumber = kit.Number(1), IsLoading = "0" });
        Assert.Equal($"柜子装车扫描失败：运单{kit.Number(1)}的运输方式与柜子的承运方式不同，不可装柜！", (string)scan["msg"]);
        // Number 9 was never added, so the check finds no waybill.
        var check = Call("CheckContainerLoadingInfo", new { kit.Token, Id = c, WayBillNumber = kit.Number(9) });
        Assert.Equal($"检查装柜信息结果：未找到收货单{kit.Number(9)}或者收货单没有明细信息！", (string)check["msg"]);
    }
}
