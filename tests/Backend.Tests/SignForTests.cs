/*
 * Tests signing for a waybill. A receipt photo is uploaded and served from its url, a package
 * label is scanned for delivery, the signing is recorded and queried, and a mistaken photo is
 * deleted. Scanning and signing are expected only at the 已到库 stage, and each may happen once per
 * waybill. Receive prepares the waybill through Kit and returns its token and number.
 */
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Sign-for: SignFor/UpLoadSignForImage DeleteSignForImage SelectSignForMsg InsertSignForMsg DeliveryScan
[Collection("api")]
public class SignForTests(Api api)
{
    /// <summary>
    /// This client fetches uploaded photos straight from their url, outside the Api helper.
    /// </summary>
    static readonly HttpClient http = new HttpClient();
    // A 1x1 PNG, as a phone's photo of the signed receipt would be sent
    static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==");

    JsonNode Call(string action, object body) => api.Post("SignFor/" + action, body);

    /// <summary>A waybill received in stock; "arrived" moves it on to the destination warehouse (已到库),
    /// the stage a track batch sets.</summary>
    (string token, string number) Receive(bool arrived)
    {
        var kit = new Kit(api);
        long id = kit.AddWayBill(1);
        if (arrived) kit.Track("已到库", id);
        return (kit.Token, kit.Number(1));
    }

    /// <summary>
    /// Every upload sends the same photo bytes. The fileName argument is the name asked for, and
    /// null is passed for the mistaken photo.
    /// </summary>
    JsonNode Upload(string fileName) => api.Upload("SignFor/UpLoadSignForImage", "IMG_0001.png", Photo, fileName);

    [Fact]
    public void AnArrivedWaybillIsScannedSignedForWithAPhotoAndQueried()
    {
        var (token, number) = Receive(arrived: true);
        var photo = Upload(number);
        Assert.Equal("上传成功", (string)photo["msg"]);
        string url = (string)photo["url"];
        // The returned url serves back exactly the bytes that were uploaded.
        Assert.Equal(Photo, http.GetByteArrayAsync(url).Result);

        // The scanner reads the label of one package: number-package.
        Assert.Equal(number, (string)Call("DeliveryScan", new { Token = token, Number = number + "-2" })["data"]);
        // SignForImage receives the upload's data value, but the signing record later reports the
        // photo's url.
        var signed = Call("InsertSignForMsg", new { Token = token, Number = number, SignForName = "Siti", SignForTel = "081298765432", Remarks = "本人签收", SignForImage = (string)photo["data"] });
        Assert.Equal("签收成功！", (string)signed["msg"]);

        var records = Call("SelectSignForMsg", new { Token = token, Number = number })["data"].AsArray();
        // The two records come back with the signing first and the delivery scan second.
        Assert.Equal(new[] { "签收", "发件" }, records.Select(r => (string)r["Type"]));
        Assert.Equal(("Siti", "081298765432", "本人签收", "已签收"), ((string)records[0]["SignForName"], (string)records[0]["SignForTel"], (string)records[0]["Remarks"], (string)records[0]["Status"]));
        Assert.Equal(url, (string)records[0]["SignForImage"]);
        var waybill = api.Post("WayBill/QueryWayBill", new { Token = token, Number = number, page = 1, limit = 10 })["data"][0];
        // The waybill's newest track starts with the signed status followed by a comma.
        Assert.StartsWith("已签收,", (string)waybill["WaybillNewTrack"]);

        // A photo taken by mistake is deleted again (the action answers code 1 on success).
        var mistaken = Upload(null);
        // With no name given, the upload still returns a data name, and that name starts with SIG.
        Assert.StartsWith("SIG", (string)mistaken["data"]);
        Assert.Equal("删除成功", (string)Call("DeleteSignForImage", new { fileName = (string)mistaken["data"] })["msg"]);
        // After deletion the photo's url answers 404.
        Assert.Equal(HttpStatusCode.NotFound, http.GetAsync((string)mistaken["url"]).Result.StatusCode);
    }

    [Theory]
    [InlineData(false, "DeliveryScan", "发件扫描失败：收货单{0}的状态为已入库，已到库的收货单才可以发件")]
    [InlineData(false, "InsertSignForMsg", "签收失败：收货单{0}的状态为已入库，已到库的收货单才可以签收")]
    [InlineData(true, "DeliveryScan", "发件扫描失败：收货单{0}已发件扫描")]
    [InlineData(true, "InsertSignForMsg", "签收失败：收货单{0}已签收，不能重复签收")]
    public void OnlyAnArrivedWaybillIsScannedAndSignedForOnce(bool arrived, string action, string message)
    {
        var (token, number) = Receive(arrived);
        // For an arrived waybill the first call succeeds, so the second fails as a repeat. A
        // waybill that is only in stock fails on its status at the first call.
        if (arrived) Assert.Equal(0, (int)Call(action, new { Token = token, Number = number })["code"]);
        var again = Call(action, new { Token = token, Number = number });
        Assert.Equal(1, (int)again["code"]);
        // Each expected message holds {0}, which string.Format fills with the waybill number.
        Assert.Equal(string.Format(message, number), (string)again["msg"]);
    }
}
