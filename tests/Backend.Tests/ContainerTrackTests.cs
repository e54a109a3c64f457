using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J16 Container tracks: Track/AddContainerTrack DelContainerTrack QueryContainerTrack
[Collection("api")]
public class ContainerTrackTests(Api api)
{
    // Seed container tracks (type GZTYGj): 8 已出运, 9 已到库; the carrying mode 10 海运
    JsonNode Call(string action, object body) => api.Post("Track/" + action, body);

    static string At(int hours) => DateTime.Now.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>A warehouse, its sea channel, a container GZ+tag and waybills HQ+tag+n planned into it.</summary>
    (string token, long container, long[] waybills) Container(string tag, int bills)
    {
        string admin = Api.Token(1, 1);
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = admin, Name = "Foshan " + tag, CompanyId = 1 })["code"]);
        long stock = (long)api.Post("Warehouse/QueryWarehouse", new { Token = admin, Name = "Foshan " + tag })["data"][0]["Id"];
        string token = Api.Token(1, 1, stock: stock);
        Assert.Equal(0, (int)api.Post("LoadingChannels/AddLoadingChannels", new { Token = token, Name = "Sea " + tag, CompanyId = 1, StockId = stock, ShippingChannelId = 10 })["code"]);
        long channel = (long)api.Post("LoadingChannels/QueryLoadingChannels", new { Token = token, Name = "Sea " + tag })["data"][0]["Id"];
        Assert.Equal(0, (int)api.Post("Container/AddContainer", new { Token = token, InsideNO = "GZ" + tag, ExternalNO = "MSKU" + tag, LoadingDate = DateTime.Today.ToString("yyyy-MM-dd"), CompanyId = 1, CargoModeId = 10, CargoStowageModeId = channel })["code"]);
        long container = (long)api.Post("Container/QueryContainer", new { Token = token, InsideNO = "GZ" + tag, FormNO = "PCGL" })["data"][0]["Id"];
        for (int i = 1; i <= bills; i++)
            Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", new { Token = token, Number = $"HQ{tag}{i}", Marks = $"M{i}-{tag}", QTY = 4, Volume = 1.2, Weight = 150, PortId = 4, ShippingChannelId = 10, CargoStowageModeId = channel.ToString(), Status = "已入库" })["code"]);
        if (bills == 0) return (token, container, new long[0]);
        long[] ids = api.Post("WayBill/QueryWayBill", new { Token = token, Keywords = "HQ" + tag, page = 1, limit = 10 })["data"].AsArray().Select(w => (long)w["Id"]).Order().ToArray();
        var planned = ids.Select(id => new { WayBillId = id, QTY = 4, Volume = 1.2, Weight = 150 });
        Assert.Equal(0, (int)api.Post("Container/EstimatedContainer", new { Token = token, Id = container, WayBillCollection = planned })["code"]);
        return (token, container, ids);
    }

    string LatestTrack(string token, string number) =>
        (string)api.Post("WayBill/QueryWayBill", new { Token = token, Keywords = number, page = 1, limit = 10 })["data"][0]["WaybillNewTrack"];

    [Fact]
    public void TracksAreAddedToAContainerAndItsWaybillsQueriedAndDeleted()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString(), departed = At(-48), arrived = At(-2);
        var (token, container, waybills) = Container(tag, 2);

        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, InsideNO = "GZ" + tag, TrackId = 8, CreateDate = departed, Remarks = "Nansha" })["code"]);
        Assert.Equal("已出运," + departed, LatestTrack(token, $"HQ{tag}2"));
        // The second waybill is signed for; a later container track leaves its latest track alone.
        Assert.Equal(0, (int)api.Post("Track/BacthAddWayBillTrack", new { Token = token, ids = waybills[1].ToString(), TrackId = 9, CreateDate = At(-1), Remarks = "", Stage = "已到库" })["code"]);
        Assert.Equal(0, (int)api.Post("SignFor/InsertSignForMsg", new { Token = token, Number = $"HQ{tag}2", SignForName = "Dewi" })["code"]);
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, InsideNO = "GZ" + tag, TrackId = 9, CreateDate = arrived, Remarks = "Port Klang" })["code"]);
        Assert.Equal("已到库," + arrived, LatestTrack(token, $"HQ{tag}1"));
        Assert.StartsWith("已签收,", LatestTrack(token, $"HQ{tag}2"));

        var tracks = Call("QueryContainerTrack", new { Token = token, Keywords = "GZ" + tag })["data"].AsArray();
        Assert.Equal(new[] { "已到库", "已出运" }, tracks.Select(t => (string)t["TrackName"]));
        Assert.Equal(new[] { "Port Klang", "Nansha" }, tracks.Select(t => (string)t["Remarks"]));
        // The waybill's own track list shows its container's tracks.
        var ofWaybill = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = $"HQ{tag}1" })["data"].AsArray();
        Assert.Equal(new[] { "已到库 Port Klang", "已出运 Nansha" }, ofWaybill.Where(t => (string)t["TrackType"] == "g").Select(t => (string)t["TrackName"]));

        Assert.Equal(0, (int)Call("DelContainerTrack", new { Token = token, Id = (long)tracks[0]["Id"], ContainerId = container, InsideNO = "GZ" + tag, TrackName = "已到库" })["code"]);
        Assert.Equal("已出运", (string)Assert.Single(Call("QueryContainerTrack", new { Token = token, Keywords = "GZ" + tag })["data"].AsArray())["TrackName"]);
        Assert.Equal("已出运," + departed, LatestTrack(token, $"HQ{tag}1"));
        Assert.Equal("已出运," + departed, (string)api.Post("Container/QueryContainer", new { Token = token, InsideNO = "GZ" + tag, FormNO = "PCGL" })["data"][0]["NewTrack"]);
    }

    [Fact]
    public void AContainerTakesEachTrackOnceAndMustExist()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString();
        var (token, container, _) = Container(tag, 0);
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, TrackId = 8, CreateDate = At(-1) })["code"]);

        var repeated = Call("AddContainerTrack", new { Token = token, InsideNO = "GZ" + tag, TrackId = 8, CreateDate = At(0) });
        Assert.Equal("柜子添加轨迹失败：柜子不能重复添加相同轨迹。！", (string)repeated["msg"]);
        var unknown = Call("AddContainerTrack", new { Token = token, InsideNO = "XX" + tag, TrackId = 8, CreateDate = At(0) });
        Assert.Equal("柜子添加轨迹失败：传入的柜号不存在！！", (string)unknown["msg"]);
    }

    [Fact]
    public void ATrackIsDeletedOnlyWithItsContainerId()
    {
        string tag = Random.Shared.Next(100000, 1000000).ToString();
        var (token, container, _) = Container(tag, 0);
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, TrackId = 8, CreateDate = At(-1), Remarks = "Nansha" })["code"]);
        long id = (long)Call("QueryContainerTrack", new { Token = token, Keywords = "GZ" + tag })["data"][0]["Id"];

        // Without ContainerId the statements that refresh the latest tracks are not SQL; none of the batch runs.
        Assert.Equal(1, (int)Call("DelContainerTrack", new { Token = token, Id = id })["code"]);
        Assert.Equal(id, (long)Assert.Single(Call("QueryContainerTrack", new { Token = token, Keywords = "GZ" + tag })["data"].AsArray())["Id"]);
    }
}
