/*
 * Drives a container through unloading and shelving over the API, then takes its waybills out,
 * signs for one and returns one to the shelf. Each test builds its own Kit, so container and
 * waybill numbers carry a fresh tag and never clash with other runs. Every step needs the status
 * the one before it left, so the order of calls is part of what is tested. Each step is checked
 * twice: by the reply message and by reading the status back.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Unloading and storage: Container/ContainerOneClickUnloading QueryContainerStorage ContainerStorage QueryContainerUnLoadingInfo ContainerUnLoading FinishUnLoadingContainer CancelUnLoadingContainer ContainerWaybillWarehousing ContainerWaybillOutOfWarehouse ContainerWaybillSignFor ReturnInStock
[Collection("api")]
public class ContainerUnloadingTests(Api api)
{
    /// <summary>
    /// The action names are the Container routes; the prefix is added here.
    /// </summary>
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    [Fact]
    public void AnArrivedContainerIsUnloadedStoredAndItsWaybillsShelved()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("PKL");
        // Waybill 1 has 2 cartons and waybill 2 has 1, so the stored container later reports CTN 3
        // (2 + 1).
        kit.AddWayBill(1, new { QTY = 2, Volume = 0.4m, Weight = 30 });
        kit.AddWayBill(2, new { QTY = 1, Volume = 0.2m, Weight = 15 });
        kit.LoadAndArrive(c, 1, 2);
        // The rows are sorted by DONO so later tuples compare in waybill order: "HQ1"+tag sorts
        // before "HQ2"+tag.
        JsonNode[] Rows() => Call("QueryContainerUnLoadingInfo", new { kit.Token, ContainerNo = "PKL" + kit.Tag })["data"].AsArray().OrderBy(r => (string)r["DONO"]).ToArray();
        JsonNode Unload(int n) => Call("ContainerUnLoading", new { kit.Token, ContainerNo = "PKL" + kit.Tag, DONO = kit.Number(n) });

        // Finishing before any scan is refused and both unscanned waybills are named, in either
        // order, so the next line accepts both orders.
        string notScanned = (string)Call("FinishUnLoadingContainer", new { kit.Token, Id = c.ToString() })["msg"];
        Assert.Contains(notScanned, new[] { $"完成卸柜失败：收货单{kit.Number(1)},{kit.Number(2)}未扫描,不可完成卸车！", $"完成卸柜失败：收货单{kit.Number(2)},{kit.Number(1)}未扫描,不可完成卸车！" });
        Assert.Equal("柜子一键卸车成功！", (string)Call("ContainerOneClickUnloading", new { kit.Token, Id = c })["msg"]);
        // One-click unloading marks every waybill line of the container scanned (IsScan "2").
        Assert.Equal(new[] { "2", "2" }, kit.Detail(c)["WayBillCollection"].AsArray().Select(l => (string)l["IsScan"]));
        Assert.Equal("已到库", (string)kit.Bill(1)["Status"]);
        Assert.Equal("完成卸柜成功！", (string)Call("FinishUnLoadingContainer", new { kit.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("已卸柜", (string)kit.Container("PKL" + kit.Tag)["Status"]);
        // Cancelling the finish puts the container back to the overseas-warehouse status it had on
        // arrival.
        Assert.Equal("取消完成卸柜成功！", (string)Call("CancelUnLoadingContainer", new { kit.Token, Id = c.ToString() })["msg"]);
        Assert.Equal("已入海外仓", (string)kit.Container("PKL" + kit.Tag)["Status"]);

        Assert.Equal("柜子入库成功！", (string)Call("ContainerStorage", new { kit.Token, Id = c })["msg"]);
        var stored = Assert.Single(Call("QueryContainerStorage", new { kit.Token, Keywords = kit.Tag })["data"].AsArray());
        // UnLoadingCTN is still 0 because storing the container unloads nothing by itself.
        Assert.Equal(("PKL" + kit.Tag, "已入海外仓", 3L, 0L), ((string)stored["InsideNO"], (string)stored["Status"], (long)stored["CTN"], (long)stored["UnLoadingCTN"]));
        Assert.Equal(new[] { (kit.Number(1), 2L, "已入海外仓"), (kit.Number(2), 1L, "已入海外仓") }, Rows().Select(r => ((string)r["DONO"], (long)r["CTN"], (string)r["Status"])));

        Assert.Equal("卸柜成功", (string)Unload(1)["data"]);
        Assert.Equal("卸柜成功", (string)Unload(2)["data"]);
        // Each unload call counts one carton. Waybill 1 has 2 cartons and has had one call, so it
        // is not yet in the unloaded status and shelving both waybills is refused.
        var early = Call("ContainerWaybillWarehousing", new { kit.Token, ShelfNO = "A-01", lstDONO = new[] { kit.Number(1), kit.Number(2) } });
        Assert.Equal($"进仓失败,错误：已卸柜的运单才可以进仓，运单{kit.Number(1)}不是已卸柜状态", (string)early["msg"]);
        Assert.Equal(0, (int)Unload(1)["code"]);
        // After a second call for waybill 1, the counts reach 2 and 1, matching each waybill's
        // CTN, and both rows become unloaded.
        Assert.Equal(new[] { (2L, "已卸柜"), (1L, "已卸柜") }, Rows().Select(r => ((long)r["UpLoadingCTN"], (string)r["Status"])));
        // A third call for waybill 1 is refused because its carton count is already complete.
        Assert.Equal($"卸柜失败：运单{kit.Number(1)}不存在或已卸柜！", (string)Unload(1)["msg"]);

        Assert.Equal("进仓成功", (string)Call("ContainerWaybillWarehousing", new { kit.Token, ShelfNO = "A-01", lstDONO = new[] { kit.Number(1), kit.Number(2) } })["msg"]);
        Assert.Equal(new[] { "已进仓", "已进仓" }, Rows().Select(r => (string)r["Status"]));
    }

    [Fact]
    public void ShelvedWaybillsAreTakenOutSignedForOrReturnedToTheShelf()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("PKG");
        // Shelve gives each waybill one carton and returns the cabinet row ids in waybill order:
        // cabinet[0] is waybill 1 and cabinet[1] is waybill 2.
        long[] cabinet = kit.Shelve(c, 1, 2);
        string Status(int n) => (string)Call("QueryContainerUnLoadingInfo", new { kit.Token, ContainerNo = "PKG" + kit.Tag })["data"].AsArray().Single(r => (string)r["DONO"] == kit.Number(n))["Status"];
        // The route covers both cabinet rows, joined by commas. The empty FID and the Save type
        // make a new export plan.
        var route = new { CABINETWAYBILLFID = string.Join(",", cabinet), FID = "", FNUMBER = "R-" + kit.Tag, FAREA = "Kuala Lumpur" };
        Assert.Equal(0, (int)Call("ExportPlanningList", new { kit.Token, tjdsz提交的数组 = new[] { route }, type = "Save" })["code"]);

        Assert.Equal("出仓成功", (string)Call("ContainerWaybillOutOfWarehouse", new { kit.Token, DONO = kit.Number(1) })["msg"]);
        Assert.Equal("已出仓", Status(1));
        var onePhoto = Call("ContainerWaybillSignFor", new { kit.Token, WaybillNumber = kit.Number(1), ImageList = new[] { "sign/door.jpg" } });
        // A sign-for with a single image is refused; the next call sends two images and is
        // accepted.
        Assert.Equal("签收失败,错误：签收必须有两张图片才可以操作", (string)onePhoto["msg"]);
        Assert.Equal("签收成功", (string)Call("ContainerWaybillSignFor", new { kit.Token, WaybillNumber = kit.Number(1), ImageList = new[] { "sign/door.jpg", "sign/receiver.jpg" } })["msg"]);
        Assert.Equal("已签收", Status(1));

        // Waybill 2 was planned but never taken out, so returning it to stock succeeds.
        Assert.Equal("返回到已进仓成功！", (string)Call("ReturnInStock", new { kit.Token, IdCollection = new[] { cabinet[1] } })["msg"]);
        Assert.Equal("已进仓", Status(2));
        // Waybill 1 is already signed for, so it is no longer planned and the return is refused.
        var signed = Call("ReturnInStock", new { kit.Token, IdCollection = new[] { cabinet[0] } });
        Assert.Equal($"返回到已进仓失败：The status of waybill [{kit.Number(1)}] is not 'Planned'！", (string)signed["msg"]);
    }
}
