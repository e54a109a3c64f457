/*
 * Covers uploading photos and videos, attaching image links to waybills in several ways, and the
 * status rules around photographing. Each upload answers a link in fileType, and the test
 * downloads it to compare the bytes with what it sent. That link and a bare file name are then
 * attached as ordinary, inspection, goods-line, returned and sign-for photos. Signing for needs
 * the waybill at 已到库, so the test moves waybills there with kit.Track first. A shipped waybill is
 * refused both photographing and signing for.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Photos and files: WayBill/uploadfile uploadVideofile WaybillInspection QueryWaybillPhoto WaybillPhotograph UpdateWaybillGoodsImage QueryWaybillReturnedPhoto WaybillSignForPhotograph BatchWaybillSignForPhotograph
[Collection("api")]
public class WayBillPhotoTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void PhotosAreUploadedAttachedAndQueried()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long first = kit.AddWayBill(1), second = kit.AddWayBill(2), third = kit.AddWayBill(3), line = kit.Receive(first, 50, 40, 30);
        // The tag in the bytes makes each run's content unique, so a byte-for-byte match shows
        // that the download came from this upload.
        byte[] photo = Encoding.UTF8.GetBytes("photo of carton " + kit.Tag), video = Encoding.UTF8.GetBytes("video of loading " + kit.Tag);
        var uploaded = api.Upload("WayBill/uploadfile", $"carton-{kit.Tag}.png", photo);
        var film = api.Upload("WayBill/uploadVideofile", $"loading-{kit.Tag}.mp4", video);
        using var http = new HttpClient();
        // fileType carries a fetchable link to the stored file; a separate HttpClient fetches it
        // outside the Api helper.
        Assert.Equal(photo, http.GetByteArrayAsync((string)uploaded["fileType"]).Result);
        Assert.Equal(video, http.GetByteArrayAsync((string)film["fileType"]).Result);

        string link = (string)uploaded["fileType"], side = $"side-{kit.Tag}.png";
        // Image links are stored as given, whether a full uploaded link or a bare file name; the
        // remark goes onto the waybill, as the last check shows.
        Assert.Equal(0, (int)Call("WaybillPhotograph", new { Token = token, WaybillNumber = kit.Number(1), ImageList = new[] { link, side }, Remarks = "Carton dented" })["code"]);
        // The links are sorted before comparing, because the query's order is not relied on.
        Assert.Equal(new[] { link, side }, Call("QueryWaybillPhoto", new { Token = token, WaybillNumber = kit.Number(1) })["data"].AsArray().Select(p => (string)p["ImageUri"]).Order());
        // Inspection photos arrive as one text split at "@@#".
        Assert.Equal(0, (int)Call("WaybillInspection", new { Token = token, WaybillNumber = kit.Number(1), ImageUri = $"{link}@@#{side}" })["code"]);
        // This is checked straight in table T_SAL_WAYBILL_I through kit.Rows: one row for each
        // piece of the split text.
        Assert.Equal(new[] { link, side }, kit.Rows("T_SAL_WAYBILL_I", $" and FWAYBILLID={first}").Select(r => (string)r["FIMAGEURI"]).Order());
        // line is the volume line id from kit.Receive; Picture lands on that line in
        // VolumeCollection.
        Assert.Equal(0, (int)Call("UpdateWaybillGoodsImage", new { Token = token, Id = line, Picture = link })["code"]);
        Assert.Equal(link, (string)Call("QueryWayBillDetailById", new { Token = token, Id = first })["data"]["VolumeCollection"][0]["Picture"]);
        // Returning the first waybill also sets its status to 已退仓, as checked below.
        Assert.Equal(0, (int)Call("ReturnedWayBill", new { Token = token, Id = first, ReturnedPhotoCollection = new[] { new { ImageUri = side } } })["code"]);
        Assert.Equal(side, (string)Assert.Single(Call("QueryWaybillReturnedPhoto", new { Token = token, Id = first })["data"].AsArray())["ImageUri"]);

        kit.Track("已到库", second, third);
        Assert.Equal(0, (int)Call("WaybillSignForPhotograph", new { Token = token, WaybillNumber = kit.Number(2), ImageList = new[] { link }, Remarks = "Received by Ali" })["code"]);
        // Sign-for photos are stored under type 已签收, and the query filters by that type.
        Assert.Equal(link, (string)Assert.Single(Call("QueryWaybillPhoto", new { Token = token, WaybillNumber = kit.Number(2), Type = "已签收" })["data"].AsArray())["ImageUri"]);
        // The batch form takes waybill ids and a sign-for time instead of photos, and still ends
        // at 已签收.
        Assert.Equal(0, (int)Call("BatchWaybillSignForPhotograph", new { Token = token, WaybillIds = new[] { third }, SignForDate = "2026-12-05 10:00:00" })["code"]);
        Assert.Equal(new[] { "已退仓", "已签收", "已签收" }, new[] { 1, 2, 3 }.Select(n => (string)kit.Bill(n)["Status"]));
        // The return step leaves in place the remark that photographing put on the first waybill.
        Assert.Equal(new[] { "Carton dented", "Received by Ali" }, new[] { 1, 2 }.Select(n => (string)kit.Bill(n)["Remarks"]));
    }

    [Fact]
    public void ShippedWaybillsAreNotPhotographedAndOnlyArrivedOnesSignedFor()
    {
        var kit = new Kit(api);
        // Shipping a fresh waybill puts it out of reach of both actions; each refusal message
        // names the waybill number.
        kit.Track("已出货", kit.AddWayBill(1));
        Assert.Equal($"拍照失败：已入库的收货单才可以拍照，收货单{kit.Number(1)}未入库或已出货！", (string)Call("WaybillPhotograph", new { kit.Token, WaybillNumber = kit.Number(1), ImageList = new[] { "p.png" } })["msg"]);
        Assert.Equal($"签收拍照失败：收货单{kit.Number(1)}的状态不是已到库不可签收！", (string)Call("WaybillSignForPhotograph", new { kit.Token, WaybillNumber = kit.Number(1), ImageList = new[] { "p.png" } })["msg"]);
    }
}
