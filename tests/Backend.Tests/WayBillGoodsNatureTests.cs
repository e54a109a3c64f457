/*
 * Tests the actions that set a waybill's loading channel, carrying mode and goods classes, and the
 * confirmation that locks a class. Waybills start with no channel or mode, and one received line
 * each. Confirmation is refused until a waybill is shipped. Once confirmed, its class cannot
 * change until the confirmation is taken back.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Goods nature and channels: WayBill/BatchModifyCargoStowageMode BatchModifyShippingChannel BatchModifyIDNGoodsNature BatchModifyCNGoodsNature BatchConfirmIDNGoodsNature BatchBackConfirmIDNGoodsNature
[Collection("api")]
public class WayBillGoodsNatureTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void ChannelsAndClassesAreSetConfirmedAndTakenBack()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        // Null channel and mode make every assignment below start from empty.
        var none = new { ShippingChannelId = (long?)null, CargoStowageModeId = (string)null };
        long first = kit.AddWayBill(1, none), second = kit.AddWayBill(2, none);
        // One received line of 50 × 40 × 30 per waybill. The class actions work on these line ids,
        // not waybill ids.
        long[] lines = { kit.Receive(first, 50, 40, 30), kit.Receive(second, 50, 40, 30) };

        // A loading channel also gives its carrying mode (sea, 10); the other waybill gets the carrying mode alone.
        Assert.Equal(0, (int)Call("BatchModifyCargoStowageMode", new { Token = token, ChannelId = kit.Channel, wayBills = new[] { new { Id = first } } })["code"]);
        Assert.Equal(0, (int)Call("BatchModifyShippingChannel", new { Token = token, ChannelId = 10, wayBills = new[] { new { Id = second } } })["code"]);
        // Class 11 is set on both lines. It reads back as general cargo.
        Assert.Equal(0, (int)Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = lines.Select(l => l.ToString()) })["code"]);
        // The second class is set on the first line only, so the second line's stays null.
        Assert.Equal(0, (int)Call("BatchModifyCNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["code"]);

        JsonNode a = kit.Bill(1), b = kit.Bill(2);
        Assert.Equal((kit.ChannelName, "海运"), ((string)a["CargoStowageModeName"], (string)a["ShippingChannelName"]));
        Assert.Equal((null, "海运"), ((string)b["CargoStowageModeName"], (string)b["ShippingChannelName"]));
        // Reads the first volume line of the waybill's detail.
        JsonNode Line(long id) => Call("QueryWayBillDetailById", new { Token = token, Id = id })["data"]["VolumeCollection"][0];
        Assert.Equal(("普货", "普货"), ((string)Line(first)["IDNGoodsNatureName"], (string)Line(first)["CNGoodsNatureName"]));
        Assert.Equal(("普货", null), ((string)Line(second)["IDNGoodsNatureName"], (string)Line(second)["CNGoodsNatureName"]));

        // Confirmed classes are fixed until the confirmation is taken back.
        kit.Track("已出货", first, second);
        Assert.Equal("批量确认印尼分类成功", (string)Call("BatchConfirmIDNGoodsNature", new { Token = token, IdList = new[] { first.ToString(), second.ToString() } })["msg"]);
        // After confirmation, changing the class of a confirmed line is refused with a message
        // naming the waybill.
        Assert.Equal($"操作失败：收货单{kit.Number(1)}已确认印尼分类，不能修改印尼分类！", (string)Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["msg"]);
        // Only the first waybill's confirmation is taken back. Its line can change again, while
        // the second waybill's line still answers code 1.
        Assert.Equal(0, (int)Call("BatchBackConfirmIDNGoodsNature", new { Token = token, IdList = new[] { first.ToString() } })["code"]);
        Assert.Equal(0, (int)Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["code"]);
        Assert.Equal(1, (int)Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[1].ToString() } })["code"]);
    }

    [Fact]
    public void OnlyShippedWaybillsAreConfirmed()
    {
        var kit = new Kit(api);
        long id = kit.AddWayBill(1);
        // Changing a class needs no shipment. Only the confirmation is restricted.
        Assert.Equal(0, (int)Call("BatchModifyIDNGoodsNature", new { kit.Token, Id = 11, IdList = new[] { kit.Receive(id, 50, 40, 30).ToString() } })["code"]);
        // A waybill not yet shipped is refused confirmation, with a message naming the waybill.
        Assert.Equal($"批量确认印尼分类失败：收货单{kit.Number(1)}不是已出货，已出货收货单才能确认分类,！", (string)Call("BatchConfirmIDNGoodsNature", new { kit.Token, IdList = new[] { id.ToString() } })["msg"]);
    }
}
