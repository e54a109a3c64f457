/*
 * Exercises the container attachment flow from start to finish. A received waybill is scanned into
 * a container, and two files are uploaded and checked as stored byte for byte. They are attached
 * as a door photo and as a typed annex, read back by annex type, and then packed into one zip with
 * a generated packing list. Call prefixes each action with the Container route. The theory checks
 * that both attach actions refuse an empty image list.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Cabinet photos and files: Container/CabinetPhotograph QueryCabinetPhoto UpLoadContainerFile CabinetUploadFile DownloadCabinetAllFile
[Collection("api")]
public class CabinetFileTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    [Fact]
    public void PhotosAndFilesAreUploadedQueriedAndPackedWithThePackingList()
    {
        var kit = new Kit(api);
        // The inside number is the folder argument of each upload and the name of the exported
        // zip, so the later steps key on it.
        string token = kit.Token, ins = "KL" + kit.Tag, number = kit.Number(1);
        long id = kit.AddContainer("KL", new { ExternalNO = "MSKU" + kit.Tag });
        long waybillId = kit.AddWayBill(1, new { kit.CustomerId, Marks = "CJ" + kit.Tag, GoodsName = "女装连衣裙", QTY = 3, Weight = 45, Volume = 0.36 });
        kit.Receive(waybillId, 60, 50, 40, 3, 15, new { GoodsName = "女装连衣裙", Price = 35, Amount = 2100 });
        Assert.Equal(0, (int)Call("ContainerLoadingScan", new { Token = token, Id = id, WayBillNumber = number })["code"]);
        byte[] photo = Encoding.UTF8.GetBytes("door photo of " + ins), bill = Encoding.UTF8.GetBytes("%PDF-1.4 bill of lading of " + ins);
        // Uploads one file and downloads it again through its escaped file name to prove the
        // stored bytes are unchanged. The attach actions take the returned url.
        string Upload(string name, byte[] content)
        {
            var answer = api.Upload("Container/UpLoadContainerFile", name, content, ins);
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal(content, Xlsx.Download(api, "oss/" + Uri.EscapeDataString((string)answer["filename"])));
            return (string)answer["url"];
        }
        string photoUrl = Upload("door.jpg", photo), billUrl = Upload("bl.pdf", bill);

        Assert.Equal(0, (int)Call("CabinetPhotograph", new { Token = token, ContainerId = id, InsideNO = ins, ImageList = new[] { photoUrl } })["code"]);
        Assert.Equal(0, (int)Call("CabinetUploadFile", new { Token = token, ContainerId = id, InsideNO = ins, AnnexTypeNumber = "BL", ImageList = new[] { billUrl } })["code"]);
        (string, string)[] Query(string types) => Call("QueryCabinetPhoto", new { Token = token, ContainerId = id, InsideNO = ins, AnnexTypeNumber = types })["data"].AsArray()
            .Select(f => ((string)f["AnnexTypeNumber"], (string)f["ImageUri"])).OrderBy(f => f.Item1).ToArray();
        // With no annex type the query returns only the photograph's CONTAINER type. Asking for
        // both types returns both, and sorting puts BL first.
        Assert.Equal(new[] { ("CONTAINER", photoUrl) }, Query(null));
        Assert.Equal(new[] { ("BL", billUrl), ("CONTAINER", photoUrl) }, Query("CONTAINER,BL"));

        var answer = Call("DownloadCabinetAllFile", new { Token = token, Id = id, InsideNO = ins });
        Assert.Equal(ins + ".zip", (string)answer["msg"]);
        // The action answers only with the zip's name, so the archive itself is fetched from the
        // export folder.
        using var zip = new ZipArchive(new MemoryStream(Xlsx.Download(api, "files/Export/" + ins + ".zip")));
        byte[] Entry(ZipArchiveEntry e) { var m = new MemoryStream(); using (var s = e.Open()) s.CopyTo(m); return m.ToArray(); }
        var entries = zip.Entries.ToDictionary(e => e.Name, Entry);
        // Each attached file sits in the zip under the last segment of its url, with its original
        // bytes.
        Assert.Equal(photo, entries[photoUrl.Split('/').Last()]);
        Assert.Equal(bill, entries[billUrl.Split('/').Last()]);
        var packingList = new Xlsx(Assert.Single(entries, e => e.Key.StartsWith(ins + "_装箱单_")).Value);
        // Cells A7 and F7 hold the inside and external numbers. Row 10 holds the waybill number,
        // the goods name and the quantity 3 the waybill was added with.
        Assert.Equal(new[] { ins, "MSKU" + kit.Tag, number, "女装连衣裙", "3" }, packingList["A7", "F7", "A10", "C10", "E10"]);
    }

    /// <summary>
    /// Each attach action answers code 1 and its own message when ImageList is empty.
    /// </summary>
    [Theory]
    [InlineData("CabinetPhotograph", "拍照失败：拍照必须有图片才可以操作！")]
    [InlineData("CabinetUploadFile", "上传失败：上传文件必须有文件路径才可以操作！")]
    public void APictureOrFileIsRequired(string action, string message)
    {
        var kit = new Kit(api);
        var answer = Call(action, new { kit.Token, ContainerId = kit.AddContainer("KL"), InsideNO = "KL" + kit.Tag, AnnexTypeNumber = "BL", ImageList = Array.Empty<string>() });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }
}
