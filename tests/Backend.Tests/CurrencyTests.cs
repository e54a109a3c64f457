/*
 * Exercises the generic table actions under Currency through their presets. Goods, an order and
 * its cart lines are written with MakeData, read back through GetDataList and GetPageList, and
 * then one line is deleted. A theory checks that empty or forbidden input is refused with code 1.
 * The second half builds LWYXHE packing-list workbooks with Xlsx.Sheet and uploads them to Import
 * under a preset. It checks that the lines appear one per mark, that a resent list updates them,
 * and that a repeated mark refuses the whole list.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Generic data tables: Currency/MakeData Delete GetPageList GetDataList Import
[Collection("api")]
public class CurrencyTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Currency/" + action, body);

    [Fact]
    public void GoodsOrdersAndCartLinesAreSavedQueriedAndDeleted()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6];
        // A shop customer is made through WxGzhLogin with a code unique to this run; its Id
        // becomes the order's creator and the cart lines' customer.
        string customer = ((long)api.Post("WxPay/WxGzhLogin", new { Code = "shop" + tag, Company = "1" })["data"]["Id"]).ToString();
        // A statement sent along with the rows (qtyj其它语句) is not run.
        var goods = Call("MakeData", new { Token = token, bm表名 = "商品信息", tjdsz提交的数组 = new[] { new { 商品Id = "T" + tag, 商品名称 = "男士T恤", 商铺名称 = "Toko " + tag }, new { 商品Id = "S" + tag, 商品名称 = "运动鞋", 商铺名称 = "Toko " + tag } },
            qtyj其它语句 = $"update 商品信息 set 商品名称=N'帽子' where 商品Id=N'T{tag}';" });
        // data lists the new rows' ids separated by commas, so two goods give two ids.
        Assert.Equal(("保存成功", 2), ((string)goods["msg"], ((string)goods["data"]).Split(',').Length));
        string order = (string)Call("MakeData", new { Token = token, sbcs识别参数 = "Order", tjdsz提交的数组 = new[] { new { 订单号 = "DG" + tag, 状态 = "待审核", 创建人 = customer, 总费用 = "191" } } })["data"];
        // The cart lines point at the order by its FGUID, not its Fid, so the GUID is read back
        // first.
        string guid = (string)Call("GetDataList", new { Token = token, sbcs识别参数 = "Order", qttjz前台提交值 = new { Fid = order } })["data"][0]["FGUID"];

        var lines = Call("MakeData", new { Token = token, sbcs识别参数 = "ShopCat", tjdsz提交的数组 = new[] {
            new { 订单表外键 = guid, 客户Id = customer, 商品Id = "T" + tag, 数量 = "2", 商品单价 = "35.5", 商品规格 = "¥35.5 XL 黑色" },
            new { 订单表外键 = guid, 客户Id = customer, 商品Id = "S" + tag, 数量 = "1", 商品单价 = "120", 商品规格 = "42码" } } });
        string[] ids = ((string)lines["data"]).Split(',');
        Assert.Equal(2, ids.Length);
        // A row that carries FID updates that row, and data then answers the same id.
        Assert.Equal(ids[1], (string)Call("MakeData", new { Token = token, sbcs识别参数 = "ShopCat", tjdsz提交的数组 = new[] { new { FID = ids[1], 数量 = "3" } } })["data"]);

        JsonArray Detail() => Call("GetDataList", new { Token = token, sbcs识别参数 = "详情页查订单信息", qttjz前台提交值 = new { FID = order } })["data"].AsArray();
        var detail = Detail().OrderBy(l => (string)l["商品Id"]).ToArray();
        Assert.Equal(new[] { "运动鞋", "男士T恤" }, detail.Select(l => (string)l["商品名称"]));
        Assert.Equal(new[] { "42码", "¥35.5 XL 黑色" }, detail.Select(l => (string)l["商品规格"]));
        // After the update the 运动鞋 line holds 3, and the T-shirt line keeps its 2.
        Assert.Equal(new[] { 3, 2 }, detail.Select(l => (int)l["数量"]));
        var page = Call("GetPageList", new { Token = token, sbcs识别参数 = "SHOPPING", page = 1, limit = 10, sidx = "a.FID desc", qttjz前台提交值 = new { 订单号 = "DG" + tag } });
        Assert.Equal(1, (int)page["count"]);
        // The order row's 数量 of 5 matches the lines' 3 + 2, and 待审核 reads 1.
        Assert.Equal(("DG" + tag, 5, 1), ((string)page["data"][0]["订单号"], (int)page["data"][0]["数量"], (int)page["data"][0]["待审核"]));

        var deleted = Call("Delete", new { Token = token, sbcs识别参数 = "ShopCat", ids = ids[0] });
        Assert.Equal(("删除成功", 1), ((string)deleted["msg"], (int)deleted["count"]));
        // Deleting ids[0], the T-shirt line, leaves only the 运动鞋 line on the order.
        Assert.Equal("S" + tag, (string)Assert.Single(Detail())["商品Id"]);
    }

    [Theory]
    [InlineData("MakeData", """{"sbcs识别参数":"ShopCat"}""", "提交的是空信息")]
    [InlineData("MakeData", """{"sbcs识别参数":"ShopCat","yxczdzd允许操作的字段":["数量"],"tjdsz提交的数组":[{"FID":"1","商品单价":"1"}]}""", "该字段不能修改！")]
    [InlineData("Delete", """{"sbcs识别参数":"ShopCat","ids":"0"}""", "没有提交ids或ids为0")]
    public void NothingIsWrittenForEmptyOrForbiddenInput(string action, string body, string message)
    {
        // The body is kept as raw JSON so that its keys go out exactly as written; only the token
        // is added.
        var request = JsonNode.Parse(body);
        request["Token"] = Api.Token(1, 1);
        var answer = Call(action, request);
        Assert.Equal((1, message), ((int)answer["code"], (string)answer["msg"]));
    }

    /// <summary>The LWYXHE packing list as it comes: title rows, the container number in D3, the header in row 6.</summary>
    static byte[] PackingList(string container, params string[][] rows) =>
        Xlsx.Sheet([["LWYXHE PACKING LIST"], [], ["", "", "CONTAINER NO.", container], [], [], ["MARKING", "WEIGHTS", "方数", "CTN", "姓名", "物品名称", "地址", "电话号码"], .. rows]);

    /// <summary>
    /// The token and preset travel as escaped JSON in the parameter query value, while the workbook
    /// goes as the multipart file.
    /// </summary>
    JsonNode Import(string token, string preset, byte[] workbook) =>
        api.Upload("Currency/Import?parameter=" + Uri.EscapeDataString(JsonSerializer.Serialize(new Dictionary<string, string> { ["Token"] = token, ["sbcs识别参数"] = preset })), "LWYXHE.xlsx", workbook);

    [Fact]
    public void AnLwyxhePackingListIsImportedOneLinePerMark()
    {
        // A random seven-digit container number and an upper-case tag keep this run's marks apart.
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), container = "TCNU" + Random.Shared.Next(1000000, 10000000);
        string[] budi = { $"LW{tag}-01", "182.5", "1.26", "12", "Budi", "鞋子", "Jl. Sudirman 1, Jakarta", "081234567890" };
        string[] siti = { $"LW{tag}-02", "60", "0.4", "5", "Siti", "衣服", "Jl. Thamrin 2, Jakarta (Sarinah's)", "081298765432" };
        var imported = Import(token, "导入LWYXHE装箱单", PackingList(container, budi, siti));
        Assert.Equal(("全部导入成功", 2), ((string)imported["msg"], (int)imported["count"]));

        // Read back as the packing-list page lists them (preset 装箱单列表, by mark).
        JsonArray Lines() => Call("GetPageList", new { Token = token, sbcs识别参数 = "装箱单列表", page = 1, limit = 10, sidx = "a.FMARKNO", qttjz前台提交值 = new { FMARKNO = "LW" + tag } })["data"].AsArray();
        var lines = Lines();
        // Every imported line carries the container from D3, the type LWYXHE and the status 已预报.
        Assert.All(lines, l => Assert.Equal((container, "LWYXHE", "已预报"), ((string)l["FCONTAINERNO"], (string)l["FDONOTYPE"], (string)l["FSTATUS"])));
        Assert.Equal(new[] { budi[0], siti[0] }, lines.Select(l => (string)l["FDONO"]));
        Assert.Equal(new[] { "Budi", "Siti" }, lines.Select(l => (string)l["FCONSIGNEE"]));
        Assert.Equal(new[] { "鞋子", "衣服" }, lines.Select(l => (string)l["FGOODSNAME"]));
        Assert.Equal(new[] { 12, 5 }, lines.Select(l => (int)l["FCTN"]));
        // Adding FADDRESS with an apostrophe narrows the search to Siti's line, whose address
        // holds Sarinah's.
        var found = Call("GetPageList", new { Token = token, sbcs识别参数 = "装箱单列表", page = 1, limit = 10, sidx = "a.FMARKNO", qttjz前台提交值 = new { FMARKNO = "LW" + tag, FADDRESS = "Sarinah's" } })["data"];
        Assert.Equal(siti[0], (string)Assert.Single(found.AsArray())["FDONO"]);

        // The list sent again with a corrected count updates the lines of those marks.
        budi[3] = "13";
        // The resent list answers the same data as the first import, and Budi's count now reads
        // 13.
        Assert.Equal((string)imported["data"], (string)Import(token, "导入LWYXHE装箱单", PackingList(container, budi, siti))["data"]);
        Assert.Equal(new[] { 13, 5 }, Lines().Select(l => (int)l["FCTN"]));
        // A list that names a mark twice is refused whole.
        var twice = Import(token, "导入LWYXHE装箱单", PackingList(container, siti, siti));
        // Siti's mark in both data rows is reported as rows 1 and 2, nothing is imported, and the
        // line count stays 2.
        Assert.Equal("Excel数据重复行数：1，2，", (string)twice["msg"]);
        Assert.Equal(2, Lines().Count);
    }
}
