/*
 * Tests container tracks. Adding a track copies it as the latest track of the container's planned
 * waybills, except for the signed waybill shown here. Deleting a track restores the previous
 * latest track on both the waybills and the container. A track can be added by ContainerId or by
 * InsideNO alone. The same track type is refused on a container twice, and a delete sent without
 * ContainerId changes nothing.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Container tracks: Track/AddContainerTrack DelContainerTrack QueryContainerTrack
[Collection("api")]
public class ContainerTrackTests(Api api)
{
    // Seed container tracks (type GZTYGj): 8 已出运, 9 已到库; the carrying mode 10 海运
    JsonNode Call(string action, object body) => api.Post("Track/" + action, body);

    /// <summary>
    /// Formats local time offset by the given hours, in the same form the track actions echo back,
    /// so the string can be compared with the latest tracks.
    /// </summary>
    static string At(int hours) => DateTime.Now.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss");

    [Fact]
    public void TracksAreAddedToAContainerAndItsWaybillsQueriedAndDeleted()
    {
        var kit = new Kit(api);
        string token = kit.Token, insideNo = "GZ" + kit.Tag, departed = At(-48), arrived = At(-2);
        long container = kit.AddContainer("GZ"), first = kit.AddWayBill(1), second = kit.AddWayBill(2);
        var planned = new[] { first, second }.Select(id => new { WayBillId = id, QTY = 3, Volume = 0.6, Weight = 50 });
        // Planning the two waybills puts them on the container, so its tracks reach them.
        Assert.Equal(0, (int)api.Post("Container/EstimatedContainer", new { Token = token, Id = container, WayBillCollection = planned })["code"]);
        string Latest(int n) => (string)kit.Bill(n)["WaybillNewTrack"];

        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, InsideNO = insideNo, TrackId = 8, CreateDate = departed, Remarks = "Nansha" })["code"]);
        // A waybill's latest track reads as the track name, a comma and the track time.
        Assert.Equal("已出运," + departed, Latest(2));
        // The second waybill is signed for; a later container track leaves its latest track alone.
        Assert.Equal(0, (int)api.Post("Track/BacthAddWayBillTrack", new { Token = token, ids = second.ToString(), TrackId = 9, CreateDate = At(-1), Remarks = "", Stage = "已到库" })["code"]);
        Assert.Equal(0, (int)api.Post("SignFor/InsertSignForMsg", new { Token = token, Number = kit.Number(2), SignForName = "Dewi" })["code"]);
        // This add names the container only by InsideNO.
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, InsideNO = insideNo, TrackId = 9, CreateDate = arrived, Remarks = "Port Klang" })["code"]);
        Assert.Equal("已到库," + arrived, Latest(1));
        Assert.StartsWith("已签收,", Latest(2));

        var tracks = Call("QueryContainerTrack", new { Token = token, Keywords = insideNo })["data"].AsArray();
        // Tracks come back newest first.
        Assert.Equal(new[] { "已到库", "已出运" }, tracks.Select(t => (string)t["TrackName"]));
        Assert.Equal(new[] { "Port Klang", "Nansha" }, tracks.Select(t => (string)t["Remarks"]));
        // The waybill's own track list shows its container's tracks.
        var ofWaybill = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = kit.Number(1) })["data"].AsArray();
        // Container tracks appear in the waybill's list with TrackType g, with the remark joined
        // to the name.
        Assert.Equal(new[] { "已到库 Port Klang", "已出运 Nansha" }, ofWaybill.Where(t => (string)t["TrackType"] == "g").Select(t => (string)t["TrackName"]));

        // Deleting the newer track sets both the waybill's and the container's latest track back
        // to the departed one.
        Assert.Equal(0, (int)Call("DelContainerTrack", new { Token = token, Id = (long)tracks[0]["Id"], ContainerId = container, InsideNO = insideNo, TrackName = "已到库" })["code"]);
        Assert.Equal("已出运", (string)Assert.Single(Call("QueryContainerTrack", new { Token = token, Keywords = insideNo })["data"].AsArray())["TrackName"]);
        Assert.Equal("已出运," + departed, Latest(1));
        Assert.Equal("已出运," + departed, (string)kit.Container(insideNo)["NewTrack"]);
    }

    [Fact]
    public void AContainerTakesEachTrackOnceAndMustExist()
    {
        var kit = new Kit(api);
        string token = kit.Token, insideNo = "GZ" + kit.Tag;
        long container = kit.AddContainer("GZ");
        // The first add uses only ContainerId. The repeat below names the same container by
        // InsideNO and is still caught as track 8 again.
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, TrackId = 8, CreateDate = At(-1) })["code"]);

        var repeated = Call("AddContainerTrack", new { Token = token, InsideNO = insideNo, TrackId = 8, CreateDate = At(0) });
        Assert.Equal("柜子添加轨迹失败：柜子不能重复添加相同轨迹。！", (string)repeated["msg"]);
        // An InsideNO that matches no container is refused.
        var unknown = Call("AddContainerTrack", new { Token = token, InsideNO = "XX" + kit.Tag, TrackId = 8, CreateDate = At(0) });
        Assert.Equal("柜子添加轨迹失败：传入的柜号不存在！！", (string)unknown["msg"]);
    }

    [Fact]
    public void ATrackIsDeletedOnlyWithItsContainerId()
    {
        var kit = new Kit(api);
        string token = kit.Token, insideNo = "GZ" + kit.Tag;
        long container = kit.AddContainer("GZ");
        Assert.Equal(0, (int)Call("AddContainerTrack", new { Token = token, ContainerId = container, TrackId = 8, CreateDate = At(-1), Remarks = "Nansha" })["code"]);
        // The id is taken from the first row of the query, which holds this container's single
        // track.
        long id = (long)Call("QueryContainerTrack", new { Token = token, Keywords = insideNo })["data"][0]["Id"];

        // Without ContainerId the statements that refresh the latest tracks are not SQL; none of the batch runs.
        Assert.Equal(1, (int)Call("DelContainerTrack", new { Token = token, Id = id })["code"]);
        // The track is still there after the failed delete.
        Assert.Equal(id, (long)Assert.Single(Call("QueryContainerTrack", new { Token = token, Keywords = insideNo })["data"].AsArray())["Id"]);
    }
}
