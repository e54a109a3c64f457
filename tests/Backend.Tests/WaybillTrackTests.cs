using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J15 Waybill tracks: Track/BacthAddWayBillTrack AddWayBillTrack DelWayBillTrack QueryWayBillTrack QueryWayBillTrackbyExternal QuerySupportTrackInfo
[Collection("api")]
public class WaybillTrackTests(Api api)
{
    // Seed tracks (type 11): 5 已收货 (added when a waybill comes in), 6 已发货, 7 已签收
    JsonNode Call(string action, object body) => api.Post("Track/" + action, body);

    static string At(int hours) => DateTime.Now.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>A warehouse and the staff token that works in it; waybills received there (numbered HQ + tag: the head company's code, then digits).</summary>
    (string token, JsonArray waybills) Receive(string tag, params string[] marks)
    {
        string admin = Api.Token(1, 1);
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = admin, Name = "Guangzhou " + tag, CompanyId = 1 })["code"]);
        long stock = (long)api.Post("Warehouse/QueryWarehouse", new { Token = admin, Name = "Guangzhou " + tag })["data"][0]["Id"];
        string token = Api.Token(1, 1, stock: stock);
        for (int i = 0; i < marks.Length; i++)
            Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", new { Token = token, Number = $"HQ{tag}{i + 1}", Marks = marks[i], QTY = 2, PortId = 4, Status = "已入库" })["code"]);
        return (token, api.Post("WayBill/QueryWayBill", new { Token = token, Keywords = "HQ" + tag, page = 1, limit = 10 })["data"].AsArray());
    }

    static string[] Names(JsonNode answer) => answer["data"].AsArray().Select(t => (string)t["TrackName"]).ToArray();

    [Fact]
    public void TracksAreAddedToWaybillsQueriedAndDeleted()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString(), shipped = At(1), loaded = At(2);
        var (token, waybills) = Receive(tag, "BUDI-" + tag, "SITI-" + tag);
        long budi = (long)waybills.Single(w => (string)w["Marks"] == "BUDI-" + tag)["Id"], siti = (long)waybills.Single(w => (string)w["Marks"] == "SITI-" + tag)["Id"];

        Assert.Equal(0, (int)Call("AddWayBillTrack", new { Token = token, WayBillId = budi, TrackId = 6, CreateDate = shipped, Remarks = "Huangpu" })["code"]);
        // The batch skips a waybill that already has the track, yet sets the stage on both.
        Assert.Equal(0, (int)Call("BacthAddWayBillTrack", new { Token = token, ids = $"{budi},{siti}", TrackId = 6, CreateDate = loaded, Remarks = "Nansha", Stage = "已出货", Location = "Nansha port" })["code"]);
        var bills = api.Post("WayBill/QueryWayBill", new { Token = token, Keywords = "HQ" + tag, page = 1, limit = 10 })["data"].AsArray();
        Assert.All(bills, b => Assert.Equal("已出货", (string)b["Status"]));
        Assert.Equal(new[] { "已发货," + shipped, "已发货," + loaded }, bills.OrderBy(b => (string)b["Marks"]).Select(b => (string)b["WaybillNewTrack"]));

        var budiTracks = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = "BUDI-" + tag });
        Assert.Equal(new[] { "已发货 Huangpu", "已收货" }, Names(budiTracks));
        // A customer follows the goods by the mark.
        string customer = (string)api.Post("WxPay/WxGzhLogin", new { Code = "trk" + tag, Company = "1" })["data"]["Token"];
        var sitiTracks = Call("QueryWayBillTrackbyExternal", new { Token = Uri.EscapeDataString(customer), TrackKeywords = "SITI-" + tag });
        Assert.Equal(new[] { "已发货 Nansha", "已收货" }, Names(sitiTracks));
        Assert.Equal(loaded.Replace(" ", "  "), (string)sitiTracks["data"][0]["CreateDate"]);

        Assert.Equal(0, (int)Call("DelWayBillTrack", new { Token = token, Id = (long)budiTracks["data"][0]["Id"], WayBillId = budi })["code"]);
        Assert.Equal(new[] { "已收货" }, Names(Call("QueryWayBillTrack", new { Token = token, TrackKeywords = "HQ" + tag + "1" })));
    }

    [Fact]
    public void AWaybillTakesEachTrackOnceWithATrackAndADate()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString();
        var (token, waybills) = Receive(tag, "AGUS-" + tag);
        long id = (long)waybills[0]["Id"];
        string Refused(object body)
        {
            var answer = Call("AddWayBillTrack", body);
            Assert.Equal(1, (int)answer["code"]);
            return (string)answer["msg"];
        }

        Assert.Contains("运单不能重复添加相同轨迹", Refused(new { Token = token, WayBillId = id, TrackId = 5, CreateDate = At(1) }));
        Assert.Contains("请选择轨迹信息", Refused(new { Token = token, WayBillId = id, CreateDate = At(1) }));
        Assert.Contains("请选择轨迹发生时间", Refused(new { Token = token, WayBillId = id, TrackId = 6 }));
        Assert.Contains("运单号必须输入", Refused(new { Token = token, TrackId = 6, CreateDate = At(1) }));
        var query = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = " " });
        Assert.Equal("查询运单轨迹信息失败：运单号不可为空！！", (string)query["msg"]);
    }

    [Fact]
    public void TheTrackChoiceIsTheWaybillsOrTheContainers()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString();
        var (token, waybills) = Receive(tag, "DEWI-" + tag);
        Assert.Equal(0, (int)api.Post("Container/AddContainer", new { Token = token, InsideNO = "GZ" + tag, ExternalNO = "MSKU" + tag, LoadingDate = DateTime.Today.ToString("yyyy-MM-dd"), CompanyId = 1, CargoModeId = 10 })["code"]);

        var forWaybill = Call("QuerySupportTrackInfo", new { Token = token, WayBillId = (long)waybills[0]["Id"], Number = "HQ" + tag + "1" })["data"].AsArray();
        Assert.Equal(new[] { "已收货", "已发货", "已签收" }, forWaybill.Select(t => (string)t["Name"]));
        var forContainer = Call("QuerySupportTrackInfo", new { Token = token, InsideNO = "GZ" + tag })["data"].AsArray();
        Assert.Equal(new[] { "已出运", "已到库" }, forContainer.Select(t => (string)t["Name"]));
    }
}
