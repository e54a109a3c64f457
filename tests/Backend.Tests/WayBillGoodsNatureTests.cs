using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J34 Goods nature and channels: WayBill/BatchModifyCargoStowageMode BatchModifyShippingChannel BatchModifyIDNGoodsNature BatchModifyCNGoodsNature BatchConfirmIDNGoodsNature BatchBackConfirmIDNGoodsNature
[Collection("api")]
public class WayBillGoodsNatureTests(Api api)
{
    [Fact]
    public void ChannelsAndClassesAreSetConfirmedAndTakenBack()
    {
        var kit = new WaybillKit(api);
        string token = kit.Token;
        long first = kit.AddWayBill(1, marks: "MK" + kit.Tag, shippingChannelId: null), second = kit.AddWayBill(2, marks: "MK" + kit.Tag, shippingChannelId: null);
        long[] lines = { kit.Receive(first, 50, 40, 30), kit.Receive(second, 50, 40, 30) };
        Assert.Equal(0, (int)api.Post("LoadingChannels/AddLoadingChannels", new { Token = token, Number = "SK" + kit.Tag, Name = "Sea KL " + kit.Tag, CompanyId = 1, StockId = kit.Stock, ShippingChannelId = 10 })["code"]);
        long channel = (long)api.Post("LoadingChannels/QueryLoadingChannels", new { Token = token })["data"].AsArray().Single(c => (string)c["Name"] == "Sea KL " + kit.Tag)["Id"];

        // A loading channel also gives its carrying mode (sea, 10); the other waybill gets the carrying mode alone.
        Assert.Equal(0, (int)kit.Call("BatchModifyCargoStowageMode", new { Token = token, ChannelId = channel, wayBills = new[] { new { Id = first } } })["code"]);
        Assert.Equal(0, (int)kit.Call("BatchModifyShippingChannel", new { Token = token, ChannelId = 10, wayBills = new[] { new { Id = second } } })["code"]);
        Assert.Equal(0, (int)kit.Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = lines.Select(l => l.ToString()) })["code"]);
        Assert.Equal(0, (int)kit.Call("BatchModifyCNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["code"]);

        JsonNode a = kit.Bill(1), b = kit.Bill(2);
        Assert.Equal(("Sea KL " + kit.Tag, "海运"), ((string)a["CargoStowageModeName"], (string)a["ShippingChannelName"]));
        Assert.Equal((null, "海运"), ((string)b["CargoStowageModeName"], (string)b["ShippingChannelName"]));
        JsonNode Line(long id) => kit.Call("QueryWayBillDetailById", new { Token = token, Id = id })["data"]["VolumeCollection"][0];
        Assert.Equal(("普货", "普货"), ((string)Line(first)["IDNGoodsNatureName"], (string)Line(first)["CNGoodsNatureName"]));
        Assert.Equal(("普货", null), ((string)Line(second)["IDNGoodsNatureName"], (string)Line(second)["CNGoodsNatureName"]));

        // Confirmed classes are fixed until the confirmation is taken back.
        kit.Track("已出货", first, second);
        Assert.Equal("批量确认印尼分类成功", (string)kit.Call("BatchConfirmIDNGoodsNature", new { Token = token, IdList = new[] { first.ToString(), second.ToString() } })["msg"]);
        Assert.Equal($"操作失败：收货单{kit.Number(1)}已确认印尼分类，不能修改印尼分类！", (string)kit.Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["msg"]);
        Assert.Equal(0, (int)kit.Call("BatchBackConfirmIDNGoodsNature", new { Token = token, IdList = new[] { first.ToString() } })["code"]);
        Assert.Equal(0, (int)kit.Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[0].ToString() } })["code"]);
        Assert.Equal(1, (int)kit.Call("BatchModifyIDNGoodsNature", new { Token = token, Id = 11, IdList = new[] { lines[1].ToString() } })["code"]);
    }

    [Fact]
    public void OnlyShippedWaybillsAreConfirmed()
    {
        var kit = new WaybillKit(api);
        long id = kit.AddWayBill(1, marks: "MK" + kit.Tag);
        Assert.Equal(0, (int)kit.Call("BatchModifyIDNGoodsNature", new { kit.Token, Id = 11, IdList = new[] { kit.Receive(id, 50, 40, 30).ToString() } })["code"]);
        Assert.Equal($"批量确认印尼分类失败：收货单{kit.Number(1)}不是已出货，已出货收货单才能确认分类,！", (string)kit.Call("BatchConfirmIDNGoodsNature", new { kit.Token, IdList = new[] { id.ToString() } })["msg"]);
    }
}
