using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J22 Unloading and storage: Container/ContainerOneClickUnloading QueryContainerStorage ContainerStorage QueryContainerUnLoadingInfo ContainerUnLoading FinishUnLoadingContainer CancelUnLoadingContainer ContainerWaybillWarehousing ContainerWaybillOutOfWarehouse ContainerWaybillSignFor ReturnInStock
[Collection("api")]
public class ContainerUnloadingTests(Api api)
{
    [Fact]
    public void AnArrivedContainerIsUnloadedStoredAndItsWaybillsShelved()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("PKL");
        s.AddWayBill(1, 2, 0.4m, 30);
        s.AddWayBill(2, 1, 0.2m, 15);
        s.LoadAndArrive(c, 1, 2);
        JsonNode[] Rows() => s.Call("QueryContainerUnLoadingInfo", new { s.Token, ContainerNo = "PKL" + s.Tag })["data"].AsArray().OrderBy(r => (string)r["DONO"]).ToArray();
        JsonNode Unload(int n) => s.Call("ContainerUnLoading", new { s.Token, ContainerNo = "PKL" + s.Tag, DONO = s.Number(n) });

        string notScanned = (string)s.Call("FinishUnLoadingContainer", new { s.Token, Id = c.ToString() })["msg"];
        Assert.Contains(notScanned, new[] { $"完成卸柜失败：收货单{s.Number(1)},{s.Number(2)}未扫描,不可完成卸车！", $"完成卸柜失败：收货单{s.Number(2)},{s.Number(1)}未扫描,不可完成卸车！" });
        Assert.Equal("柜子一键卸车成功！", (string)s.Call("ContainerOneClickUnloading", new { s.Token, Id = c })["msg"]);
        Assert.Equal(new[] { "2", "2" }, s.Detail(c)["WayBillCollection"].AsArray().Select(l => (string)l["IsScan"]));
        Assert.Equal("已到库", (string)s.WayBill(1)["Status"]);
        Assert.Equal("完成卸柜成功！", (string)s.Call("FinishUnLoadingContainer", new { s.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("已卸柜", (string)s.Query("PKL" + s.Tag)["Status"]);
        Assert.Equal("取消完成卸柜成功！", (string)s.Call("CancelUnLoadingContainer", new { s.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("已入海外仓", (string)s.Query("PKL" + s.Tag)["Status"]);

        Assert.Equal("柜子入库成功！", (string)s.Call("ContainerStorage", new { s.Token, Id = c })["msg"]);
        var stored = Assert.Single(s.Call("QueryContainerStorage", new { s.Token, Keywords = s.Tag })["data"].AsArray());
        Assert.Equal(("PKL" + s.Tag, "已入海外仓", 3L, 0L), ((string)stored["InsideNO"], (string)stored["Status"], (long)stored["CTN"], (long)stored["UnLoadingCTN"]));
        Assert.Equal(new[] { (s.Number(1), 2L, "已入海外仓"), (s.Number(2), 1L, "已入海外仓") }, Rows().Select(r => ((string)r["DONO"], (long)r["CTN"], (string)r["Status"])));

        Assert.Equal("卸柜成功", (string)Unload(1)["data"]);
        Assert.Equal("卸柜成功", (string)Unload(2)["data"]);
        var early = s.Call("ContainerWaybillWarehousing", new { s.Token, ShelfNO = "A-01", lstDONO = new[] { s.Number(1), s.Number(2) } });
        Assert.Equal($"进仓失败,错误：已卸柜的运单才可以进仓，运单{s.Number(1)}不是已卸柜状态", (string)early["msg"]);
        Assert.Equal(0, (int)Unload(1)["code"]);
        Assert.Equal(new[] { (2L, "已卸柜"), (1L, "已卸柜") }, Rows().Select(r => ((long)r["UpLoadingCTN"], (string)r["Status"])));
        Assert.Equal($"卸柜失败：运单{s.Number(1)}不存在或已卸柜！", (string)Unload(1)["msg"]);

        Assert.Equal("进仓成功", (string)s.Call("ContainerWaybillWarehousing", new { s.Token, ShelfNO = "A-01", lstDONO = new[] { s.Number(1), s.Number(2) } })["msg"]);
        Assert.Equal(new[] { "已进仓", "已进仓" }, Rows().Select(r => (string)r["Status"]));
    }

    [Fact]
    public void ShelvedWaybillsAreTakenOutSignedForOrReturnedToTheShelf()
    {
        var s = new ContainerSetup(api);
        long c = s.AddContainer("PKG");
        s.AddWayBill(1, 1, 0.2m, 15);
        s.AddWayBill(2, 1, 0.2m, 15);
        long[] cabinet = s.Shelve(c, 1, 2);
        string Status(int n) => (string)s.Call("QueryContainerUnLoadingInfo", new { s.Token, ContainerNo = "PKG" + s.Tag })["data"].AsArray().Single(r => (string)r["DONO"] == s.Number(n))["Status"];
        var route = new { CABINETWAYBILLFID = string.Join(",", cabinet), FID = "", FNUMBER = "R-" + s.Tag, FAREA = "Kuala Lumpur" };
        Assert.Equal(0, (int)s.Call("ExportPlanningList", new { s.Token, tjdsz提交的数组 = new[] { route }, type = "Save" })["code"]);

        Assert.Equal("出仓成功", (string)s.Call("ContainerWaybillOutOfWarehouse", new { s.Token, DONO = s.Number(1) })["msg"]);
        Assert.Equal("已出仓", Status(1));
        var onePhoto = s.Call("ContainerWaybillSignFor", new { s.Token, WaybillNumber = s.Number(1), ImageList = new[] { "sign/door.jpg" } });
        Assert.Equal("签收失败,错误：签收必须有两张图片才可以操作", (string)onePhoto["msg"]);
        Assert.Equal("签收成功", (string)s.Call("ContainerWaybillSignFor", new { s.Token, WaybillNumber = s.Number(1), ImageList = new[] { "sign/door.jpg", "sign/receiver.jpg" } })["msg"]);
        Assert.Equal("已签收", Status(1));

        Assert.Equal("返回到已进仓成功！", (string)s.Call("ReturnInStock", new { s.Token, IdCollection = new[] { cabinet[1] } })["msg"]);
        Assert.Equal("已进仓", Status(2));
        var signed = s.Call("ReturnInStock", new { s.Token, IdCollection = new[] { cabinet[0] } });
        Assert.Equal($"返回到已进仓失败：The status of waybill [{s.Number(1)}] is not 'Planned'！", (string)signed["msg"]);
    }
}
