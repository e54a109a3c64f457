/*
 * Checks that waybills can be found through each list, detail and report query, and that a
 * waybill's totals are sums of its volume lines. The main test adds two waybills sharing kit.Mark
 * and receives two volume lines on the first only. It then compares every query's answer with
 * those numbers. The other tests cover queries whose answer does not depend on the added data, and
 * the refusal to list an operation log without an Id.
 */
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Waybill queries: WayBill/QueryWayBill QueryWayBillSpeed QueryWayBillDetailsList QueryWayBillDetailById QueryWayBillDetail QueryWayBillbyH5 QueryGroupWayBillbyH5 QueryWrongWayBill QueryOrderOperateLog QueryWayBillReportForm test
[Collection("api")]
public class WayBillQueryTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void WayBillsAreFoundByEachQuery()
    {
        var kit = new Kit(api);
        string token = kit.Token, first = kit.Number(1), second = kit.Number(2);
        // The second waybill is entered with QTY 1 and gets no volume lines, so its entered total
        // stands, as the report shows.
        long firstId = kit.AddWayBill(1, new { Marks = kit.Mark }), secondId = kit.AddWayBill(2, new { Marks = kit.Mark, QTY = 1 });
        // Two boxes of 50×40×30 cm at 10 kg each: 0.06 m³ × 2 = 0.12 m³ and 20 kg.
        kit.Receive(firstId, 50, 40, 30, 2, 10, new { BoxNo = "1" });
        // One box of 60×40×30 cm at 8 kg gives 0.072 m³; GoodsName replaces the 衣服 that the first
        // line carries without being given it.
        kit.Receive(firstId, 60, 40, 30, 1, 8, new { GoodsName = "鞋子", BoxNo = "2" });
        string[] Numbers(JsonNode answer) => answer["data"].AsArray().Select(w => (string)w["Number"]).ToArray();

        // Ordinal sorting makes the comparison independent of the server's order and of culture.
        Assert.Equal(new[] { first, second }, Numbers(Call("QueryWayBill", new { Token = token, Keywords = kit.Tag, page = 1, limit = 10 })).Order(StringComparer.Ordinal));
        // An exact Number narrows the list to one, and Status 未打印 still matches the freshly added,
        // never printed waybill.
        Assert.Equal(new[] { first }, Numbers(Call("QueryWayBill", new { Token = token, Number = first, Status = "未打印", page = 1, limit = 10 })));
        // New waybills are listed (FGROUPID 0); 模糊搜索 matches the number, mark, ... fields given beside it.
        Assert.Equal(new[] { second, first }, Numbers(Call("QueryWayBillSpeed", new { Token = token, Keywords = "模糊搜索", Marks = kit.Tag })));
        Assert.Equal(new[] { first }, Numbers(Call("QueryWayBillSpeed", new { Token = token, Keywords = "精确搜索", Number = first })));
        // The H5 query matches on the mark itself.
        Assert.Equal(new[] { second, first }, Numbers(Call("QueryWayBillbyH5", new { Token = token, Keywords = kit.Mark })));

        // One row a volume line; the waybill's totals and its goods names come from its lines.
        var lines = Call("QueryWayBillDetailsList", new { Token = token, WaybillId = firstId.ToString(), page = 1, limit = 10 })["data"].AsArray();
        Assert.Equal(new[] { ("1", "衣服", 2, 0.12m), ("2", "鞋子", 1, 0.072m) }, lines.Select(l => ((string)l["BoxNo"], (string)l["GoodsName"], (int)l["QTY"], (decimal)l["Volume"])).OrderBy(l => l.Item1));
        var byId = Call("QueryWayBillDetailById", new { Token = token, Id = firstId })["data"];
        // Totals are summed from the lines: 2 + 1 = 3 pieces, 0.12 + 0.072 = 0.192 m³ and 20 + 8 =
        // 28 kg.
        Assert.Equal((first, 3, 0.192m, 28m, kit.CustomerName), ((string)byId["Number"], (int)byId["QTY"], (decimal)byId["Volume"], (decimal)byId["Weight"], (string)byId["CustomerName"]));
        // GoodsName is the lines' names joined by commas; the test splits and sorts it so the join
        // order does not matter.
        Assert.Equal(new[] { "衣服", "鞋子" }, ((string)byId["GoodsName"]).Split(',').Order(StringComparer.Ordinal));
        // CartonSize is length*width*height as text, listed in line order.
        Assert.Equal(new[] { "50*40*30", "60*40*30" }, byId["VolumeCollection"].AsArray().Select(v => (string)v["CartonSize"]));
        // Each line's weight is pieces times box weight: 2 × 10 = 20 and 1 × 8 = 8.
        Assert.Equal(new[] { 8m, 20m }, Call("QueryWayBillDetail", new { Token = token, Id = firstId })["data"]["VolumeCollection"].AsArray().Select(v => (decimal)v["Weight"]).Order());

        var logs = Call("QueryOrderOperateLog", new { Token = token, Id = firstId })["data"].AsArray();
        // There is one 新增 entry from adding the waybill and one 收货单增加材积信息 entry for each received
        // line.
        Assert.Equal(new[] { "收货单增加材积信息", "收货单增加材积信息", "新增" }, logs.Select(l => (string)l["OperateType"]).Order(StringComparer.Ordinal));
        var report = Call("QueryWayBillReportForm", new { Token = token, Marks = kit.Tag, page = 1, limit = 10 })["data"].AsArray();
        // The report lists the second waybill first; its QTY is the entered 1, while the first
        // waybill's is the summed 3.
        Assert.Equal(new[] { (secondId, 1), (firstId, 3) }, report.Select(r => ((long)r["Id"], (int)r["QTY"])));
        Assert.All(report, r => Assert.Equal(kit.CustomerName, (string)r["CustomerName"]));
    }

    [Fact]
    public void QueriesWithAFixedOrEmptyAnswer()
    {
        // QueryWrongWayBill answers no list (the code queries nothing); QueryGroupWayBillbyH5 lists only group
        // waybills (FGROUPID > 0), such as the seed's HQ000004G; test answers an empty success to a GET.
        var kit = new Kit(api);
        long id = kit.AddWayBill(1);
        var wrong = Call("QueryWrongWayBill", new { kit.Token, Keywords = kit.Tag });
        Assert.Equal(0, (int)wrong["code"]);
        Assert.Null(wrong["data"]);
        // A plain waybill is not a group waybill, so asking for it by Id finds nothing.
        Assert.Empty(Call("QueryGroupWayBillbyH5", new { kit.Token, Id = id })["data"].AsArray());
        var group = Assert.Single(Call("QueryGroupWayBillbyH5", new { kit.Token, Keywords = "4" })["data"].AsArray());
        Assert.Equal(("HQ000004G", 1L, "吉隆坡驿站"), ((string)group["Number"], (long)group["GroupId"], (string)group["PostStationName"]));
        using var http = new HttpClient();
        // The GET goes straight to BaseUrl plus api/WayBill/test, outside the POST helper.
        Assert.Equal(0, (int)JsonNode.Parse(http.GetStringAsync(api.BaseUrl + "api/WayBill/test").Result)["code"]);
    }

    [Fact]
    public void AnOperationLogNeedsAWayBill()
    {
        // Api.Token gives a token without building a Kit, since no data is needed; the body leaves
        // out Id.
        var answer = Call("QueryOrderOperateLog", new { Token = Api.Token(1, 1) });
        Assert.Equal("查询订单操作日志信息失败：传入的参数不对，Id不需要为空！！", (string)answer["msg"]);
    }
}
