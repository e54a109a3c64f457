/*
 * Drives the waybill track actions through the API and checks their replies. It covers tracks
 * added one at a time and in a batch, and the status and latest-track fields they set on a
 * waybill. It also covers queries by mark, by number and through a customer's own login, deleting
 * a track, and the refusals for missing or repeated input. It ends with the track choices offered
 * for a waybill and for a container.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Waybill tracks: Track/BacthAddWayBillTrack AddWayBillTrack DelWayBillTrack QueryWayBillTrack QueryWayBillTrackbyExternal QuerySupportTrackInfo
[Collection("api")]
public class WaybillTrackTests(Api api)
{
    // Seed tracks (type 11): 5 已收货 (added when a waybill comes in), 6 已发货, 7 已签收
    JsonNode Call(string action, object body) => api.Post("Track/" + action, body);

    /// <summary>
    /// Gives local time shifted by the given hours, in the format the actions accept; a positive
    /// shift dates an added track after the seeded received track.
    /// </summary>
    static string At(int hours) => DateTime.Now.AddHours(hours).ToString("yyyy-MM-dd HH:mm:ss");

    /// <summary>
    /// Returns the track names in reply order, so comparing them with an array checks their order
    /// too.
    /// </summary>
    static string[] Names(JsonNode answer) => answer["data"].AsArray().Select(t => (string)t["TrackName"]).ToArray();

    [Fact]
    public void TracksAreAddedToWaybillsQueriedAndDeleted()
    {
        var kit = new Kit(api);
        // The shipped time is one hour ahead and the loaded time two, so the batch track is newer
        // than the single add.
        string token = kit.Token, tag = kit.Tag, shipped = At(1), loaded = At(2);
        // A customer signed in through the official account (so with an OpenId, whom the tracks notify) owns the first waybill.
        var customer = api.Post("WxPay/WxGzhLogin", new { Code = "trk" + tag, Company = "1" })["data"];
        long budi = kit.AddWayBill(1, new { Marks = "BUDI-" + tag, CustomerId = (long)customer["Id"] }), siti = kit.AddWayBill(2, new { Marks = "SITI-" + tag });

        Assert.Equal(0, (int)Call("AddWayBillTrack", new { Token = token, WayBillId = budi, TrackId = 6, CreateDate = shipped, Remarks = "Huangpu" })["code"]);
        // The batch skips a waybill that already has the track, yet sets the stage on both.
        Assert.Equal(0, (int)Call("BacthAddWayBillTrack", new { Token = token, ids = $"{budi},{siti}", TrackId = 6, CreateDate = loaded, Remarks = "Nansha", Stage = "已出货", Location = "Nansha port" })["code"]);
        var bills = new[] { kit.Bill(1), kit.Bill(2) };
        Assert.All(bills, b => Assert.Equal("已出货", (string)b["Status"]));
        // The batch skipped budi, so budi's latest track stays the single add at the shipped time,
        // while siti's takes the batch date.
        Assert.Equal(new[] { "已发货," + shipped, "已发货," + loaded }, bills.Select(b => (string)b["WaybillNewTrack"]));

        var budiTracks = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = "BUDI-" + tag });
        // A name carries its remarks after a space; the seeded received track has no remarks, and
        // the later shipped track comes first.
        Assert.Equal(new[] { "已发货 Huangpu", "已收货" }, Names(budiTracks));
        // A customer follows the goods by the mark.
        var sitiTracks = Call("QueryWayBillTrackbyExternal", new { Token = Uri.EscapeDataString((string)customer["Token"]), TrackKeywords = "SITI-" + tag });
        Assert.Equal(new[] { "已发货 Nansha", "已收货" }, Names(sitiTracks));
        // The external query returns the date with its single space doubled, so "yyyy-MM-dd
        // HH:mm:ss" comes back with two spaces before the time.
        Assert.Equal(loaded.Replace(" ", "  "), (string)sitiTracks["data"][0]["CreateDate"]);

        // Item 0 is the shipped track, so after it is deleted, a query by waybill number instead
        // of mark finds only the seeded track.
        Assert.Equal(0, (int)Call("DelWayBillTrack", new { Token = token, Id = (long)budiTracks["data"][0]["Id"], WayBillId = budi })["code"]);
        Assert.Equal(new[] { "已收货" }, Names(Call("QueryWayBillTrack", new { Token = token, TrackKeywords = kit.Number(1) })));
    }

    [Fact]
    public void AWaybillTakesEachTrackOnceWithATrackAndADate()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long id = kit.AddWayBill(1);
        // Posts an add that must fail with code 1 and returns the message for the caller to match.
        string Refused(object body)
        {
            var answer = Call("AddWayBillTrack", body);
            Assert.Equal(1, (int)answer["code"]);
            return (string)answer["msg"];
        }

        // TrackId 5 is already on the waybill from its creation, so this is the duplicate case;
        // the next three each leave out the track, the date or the waybill.
        Assert.Contains("运单不能重复添加相同轨迹", Refused(new { Token = token, WayBillId = id, TrackId = 5, CreateDate = At(1) }));
        Assert.Contains("请选择轨迹信息", Refused(new { Token = token, WayBillId = id, CreateDate = At(1) }));
        Assert.Contains("请选择轨迹发生时间", Refused(new { Token = token, WayBillId = id, TrackId = 6 }));
        Assert.Contains("运单号必须输入", Refused(new { Token = token, TrackId = 6, CreateDate = At(1) }));
        // A keyword of only a space is refused as an empty waybill number.
        var query = Call("QueryWayBillTrack", new { Token = token, TrackKeywords = " " });
        Assert.Equal("查询运单轨迹信息失败：运单号不可为空！！", (string)query["msg"]);
    }

    [Fact]
    public void TheTrackChoiceIsTheWaybillsOrTheContainers()
    {
        var kit = new Kit(api);
        kit.AddContainer("GZ");
        // A waybill id and number give the three seeded waybill tracks; a container's inside
        // number, the "GZ" prefix plus the kit tag, gives the container tracks.
        var forWaybill = Call("QuerySupportTrackInfo", new { kit.Token, WayBillId = kit.AddWayBill(1), Number = kit.Number(1) })["data"].AsArray();
        Assert.Equal(new[] { "已收货", "已发货", "已签收" }, forWaybill.Select(t => (string)t["Name"]));
        var forContainer = Call("QuerySupportTrackInfo", new { kit.Token, InsideNO = "GZ" + kit.Tag })["data"].AsArray();
        Assert.Equal(new[] { "已出运", "已到库" }, forContainer.Select(t => (string)t["Name"]));
    }
}
