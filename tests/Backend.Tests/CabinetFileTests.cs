using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J25 Cabinet photos and files: Container/CabinetPhotograph QueryCabinetPhoto UpLoadContainerFile CabinetUploadFile DownloadCabinetAllFile
[Collection("api")]
public class CabinetFileTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    /// <summary>A container of a new warehouse: the administrator's token with that warehouse, its inside number and id.</summary>
    (string Token, string InsideNO, long Id) NewContainer()
    {
        string tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), ins = "KL" + tag;
        Assert.Equal(0, (int)api.Post("Warehouse/AddWarehouse", new { Token = Api.Token(1, 1), Name = "Guangzhou " + tag, CompanyId = 1 })["code"]);
        long stock = (long)api.Post("Warehouse/QueryWarehouse", new { Token = Api.Token(1, 1), Name = "Guangzhou " + tag })["data"][0]["Id"];
        string token = Api.Token(1, 1, "staff", stock, "管理员");
        Assert.Equal(0, (int)Call("AddContainer", new { Token = token, InsideNO = ins, ExternalNO = "MSKU" + tag, StockId = stock, CompanyId = 1 })["code"]);
        return (token, ins, (long)Call("QueryContainer", new { Token = token, Keywords = ins, FormNO = "PCGL" })["data"][0]["Id"]);
    }

    [Fact]
    public void PhotosAndFilesAreUploadedQueriedAndPackedWithThePackingList()
    {
        var (token, ins, id) = NewContainer();
        string customer = "陈记贸易" + ins, number = "HQ1" + ins[2..];
        Assert.Equal(0, (int)api.Post("Customer/AddCustomer", new { Token = token, Name = customer })["code"]);
        long customerId = (long)api.Post("Customer/QueryCustomer", new { Token = token, Keywords = customer })["data"][0]["Id"];
        Assert.Equal(0, (int)api.Post("WayBill/AddWayBill", new { Token = token, Number = number, CustomerId = customerId, Status = "已入库", Marks = "CJ" + ins, GoodsName = "女装连衣裙", QTY = 3, Weight = 45, Volume = 0.36 })["code"]);
        long waybillId = (long)api.Post("WayBill/QueryWayBill", new { Token = token, Number = number, page = 1, limit = 10 })["data"][0]["Id"];
        Assert.Equal(0, (int)api.Post("WayBill/WayBillReceiving", new { Token = token, WayBillId = waybillId, GoodsName = "女装连衣裙", QTY = 3, Length = 60, Width = 50, Height = 40, Weight = 15, Price = 35, Amount = 2100 })["code"]);
        Assert.Equal(0, (int)Call("ContainerLoadingScan", new { Token = token, Id = id, WayBillNumber = number })["code"]);
        byte[] photo = Encoding.UTF8.GetBytes("door photo of " + ins), bill = Encoding.UTF8.GetBytes("%PDF-1.4 bill of lading of " + ins);
        string Upload(string name, byte[] content)
        {
            using var http = new HttpClient();
            var form = new MultipartFormDataContent { { new ByteArrayContent(content), "file", name }, { new StringContent(ins), "FileName" } };
            var answer = JsonNode.Parse(http.PostAsync(api.BaseUrl + "api/Container/UpLoadContainerFile", form).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(0, (int)answer["code"]);
            Assert.Equal(content, Xlsx.Download(api, "oss/" + Uri.EscapeDataString((string)answer["filename"])));
            return (string)answer["url"];
        }
        string photoUrl = Upload("door.jpg", photo), billUrl = Upload("bl.pdf", bill);

        Assert.Equal(0, (int)Call("CabinetPhotograph", new { Token = token, ContainerId = id, InsideNO = ins, ImageList = new[] { photoUrl } })["code"]);
        Assert.Equal(0, (int)Call("CabinetUploadFile", new { Token = token, ContainerId = id, InsideNO = ins, AnnexTypeNumber = "BL", ImageList = new[] { billUrl } })["code"]);
        (string, string)[] Query(string types) => Call("QueryCabinetPhoto", new { Token = token, ContainerId = id, InsideNO = ins, AnnexTypeNumber = types })["data"].AsArray()
            .Select(f => ((string)f["AnnexTypeNumber"], (string)f["ImageUri"])).OrderBy(f => f.Item1).ToArray();
        Assert.Equal(new[] { ("CONTAINER", photoUrl) }, Query(null));
        Assert.Equal(new[] { ("BL", billUrl), ("CONTAINER", photoUrl) }, Query("CONTAINER,BL"));

        var answer = Call("DownloadCabinetAllFile", new { Token = token, Id = id, InsideNO = ins });
        Assert.Equal(ins + ".zip", (string)answer["msg"]);
        using var zip = new ZipArchive(new MemoryStream(Xlsx.Download(api, "files/Export/" + ins + ".zip")));
        byte[] Entry(ZipArchiveEntry e) { var m = new MemoryStream(); using (var s = e.Open()) s.CopyTo(m); return m.ToArray(); }
        var entries = zip.Entries.ToDictionary(e => e.Name, Entry);
        Assert.Equal(photo, entries[photoUrl.Split('/').Last()]);
        Assert.Equal(bill, entries[billUrl.Split('/').Last()]);
        var packingList = new Xlsx(Assert.Single(entries, e => e.Key.StartsWith(ins + "_装箱单_")).Value);
        Assert.Equal(new[] { ins, "MSKU" + ins[2..], number, "女装连衣裙", "3" }, packingList["A7", "F7", "A10", "C10", "E10"]);
    }

    [Theory]
    [InlineData("CabinetPhotograph", "拍照失败：拍照必须有图片才可以操作！")]
    [InlineData("CabinetUploadFile", "上传失败：上传文件必须有文件路径才可以操作！")]
    public void APictureOrFileIsRequired(string action, string message)
    {
        var (token, ins, id) = NewContainer();
        var answer = Call(action, new { Token = token, ContainerId = id, InsideNO = ins, AnnexTypeNumber = "BL", ImageList = Array.Empty<string>() });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }
}
