/*
 * Tests editing, numbering, confirming and clearing a waybill's volume lines, and checks that the
 * waybill's totals follow its lines. The main test receives three lines, changes one, deletes one,
 * resets box numbers, copies the lines to confirmed volume and finally clears them all. The
 * theories cover refusals: lines of a shipped waybill can't be edited, and several actions need a
 * waybill or line to be named.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Volumes: WayBill/AddWayBillVolumeByMainId ModifyWayBillVolume DeleteWayBillVolume ClearWayBillVolume ModifyWayBillCVolume CopyWayBillVolume BatchResetBoxNo
[Collection("api")]
public class WayBillVolumeTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void VolumeLinesAreChangedDeletedNumberedConfirmedAndCleared()
    {
        var kit = new Kit(api);
        string token = kit.Token, number = kit.Number(1);
        long id = kit.AddWayBill(1);
        // Line A: two 50×40×30 cm boxes at 10 kg each, giving 0.12 m³ and 20 kg.
        kit.Receive(id, 50, 40, 30, 2, 10, new { BoxNo = "A" });
        kit.Receive(id, 60, 40, 30, 1, 8, new { GoodsName = "鞋子", BoxNo = "B" });
        // Line C is deleted below, so 帽子 drops out of GoodsName.
        kit.Receive(id, 30, 30, 30, 1, 1, new { GoodsName = "帽子", BoxNo = "C" });
        JsonNode Bill() => Call("QueryWayBillDetailById", new { Token = token, Id = id })["data"];
        // PackagingId is the volume line's id, in the order the lines were received.
        long[] lineIds = Bill()["VolumeCollection"].AsArray().Select(v => (long)v["PackagingId"]).ToArray();

        // Line B goes to 2 boxes; Volume and Weight are sent explicitly as 0.144 = 2 × 0.072 and
        // 16 = 2 × 8.
        Assert.Equal(0, (int)Call("ModifyWayBillVolume", new { Token = token, Id = lineIds[1], WayBillId = id, QTY = 2, Volume = 0.144, Weight = 16 })["code"]);
        Assert.Equal(0, (int)Call("DeleteWayBillVolume", new { Token = token, Id = lineIds[2], WayBillId = id })["code"]);
        // Box numbers become <waybill id>-1, -2, ... in line order.
        Assert.Equal(0, (int)Call("BatchResetBoxNo", new { Token = token, IdList = new[] { id.ToString() } })["code"]);
        // The confirmed volume starts as a copy of the lines.
        Assert.Equal(0, (int)Call("CopyWayBillVolume", new { Token = token, WayBillId = id })["code"]);

        var bill = Bill();
        Assert.Equal(new[] { ($"{id}-1", 2, 0.12m, 20m), ($"{id}-2", 2, 0.144m, 16m) },
            bill["VolumeCollection"].AsArray().Select(v => ((string)v["BoxNo"], (int)v["QTY"], (decimal)v["Volume"], (decimal)v["Weight"])));
        // Totals: 2 + 2 = 4 pieces, 0.12 + 0.144 = 0.264 m³ and 20 + 16 = 36 kg.
        Assert.Equal((4, 0.264m, 36m), ((int)bill["QTY"], (decimal)bill["Volume"], (decimal)bill["Weight"]));
        Assert.Equal(new[] { "衣服", "鞋子" }, ((string)bill["GoodsName"]).Split(',').Order(StringComparer.Ordinal));
        var speed = Call("QueryWayBillSpeed", new { Token = token, Keywords = "精确搜索", Number = number })["data"][0];
        // After CopyWayBillVolume, the confirmed volume and weight equal these totals.
        Assert.Equal((0.264m, 36m), ((decimal)speed["ConfirmVolume"], (decimal)speed["ConfirmWeight"]));

        Assert.Equal(0, (int)Call("ClearWayBillVolume", new { Token = token, WayBillId = id })["code"]);
        bill = Bill();
        Assert.Empty(bill["VolumeCollection"].AsArray());
        // Clearing removes every line and brings the totals to zero.
        Assert.Equal((0, 0m, 0m), ((int)bill["QTY"], (decimal)bill["Volume"], (decimal)bill["Weight"]));
        // Copies the lines of the waybills combined into this one (FCOMBINENO); no action of this API combines
        // waybills, so it answers success and adds none.
        Assert.Equal(0, (int)Call("AddWayBillVolumeByMainId", new { Token = token, Id = id })["code"]);
        Assert.Empty(Bill()["VolumeCollection"].AsArray());
    }

    [Theory]
    [InlineData("ModifyWayBillVolume", "修改运单货物信息失败：收货单{0}不存在或收货单已出货。！")]
    [InlineData("DeleteWayBillVolume", "删除失败：收货单{0}不存在或收货单已出货。！")]
    [InlineData("ClearWayBillVolume", "删除失败：收货单{1}不存在或收货单已出货。！")]
    public void TheLinesOfAShippedWayBillStay(string action, string message)
    {
        var kit = new Kit(api);
        // The waybill is entered directly as 已出货.
        long id = kit.AddWayBill(1, new { Status = "已出货" });
        // One body fits all three actions by giving both Id and WayBillId.
        var answer = Call(action, new { kit.Token, Id = id, WayBillId = id, QTY = 1 });
        // {0} is the waybill number and {1} its id, so ClearWayBillVolume names the waybill by id
        // and the others by number.
        Assert.Equal(string.Format(message, kit.Number(1), id), (string)answer["msg"]);
    }

    [Theory]
    [InlineData("ModifyWayBillCVolume", "修改运单货物信息失败：传入的参数不可为空 ！")]
    [InlineData("DeleteWayBillVolume", "删除失败：传入的参数不对，订单Id不允许为空！！")]
    [InlineData("BatchResetBoxNo", "批量重置收货单明细箱号失败：传入的参数不对，请传入收货单Id! ！")]
    [InlineData("AddWayBillVolumeByMainId", "查询运单信息失败：请传入收货单号！")]
    public void ALineOrWayBillMustBeNamed(string action, string message)
    {
        // No Id is sent and IdList is empty; WayBillId 1 alone is not enough for any of these
        // actions.
        var answer = Call(action, new { Token = Api.Token(1, 1), WayBillId = 1, IdList = Array.Empty<string>() });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }
}
