using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Freight: WayBill/CalFreight CalCost TryFreight AppletsTryFreight QueryWayBillFreight QueryWayBillFreightH5 QueryCustoemrFreightCount QueryWayBillUpdateFreight BatchBackSetFreight
[Collection("api")]
public class WayBillFreightTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void FreightIsListedFromTheConfirmedLineToItsReceivable()
    {
        // A sea-freight (海运) waybill to Malaysia waiting for shipment, whose line of general cargo (普货) is confirmed
        // (BatchConfirmIDNGoodsNature) and charged at the seed's VIP1 price, 1200 a cubic metre (GenerateReceivableInfo).
        var kit = new Kit(api);
        string token = kit.Token, number = kit.Number(1);
        long id = kit.AddWayBill(1, new { Marks = kit.Mark, QTY = 1, Status = "待出货" });
        kit.Receive(id, 100, 100, 80, 1, 50, new { GoodsName = "玩具", IDNGoodsNatureId = 11 });
        Assert.Equal(0, (int)Call("BatchConfirmIDNGoodsNature", new { Token = token, IdList = new[] { id.ToString() } })["code"]);
        // The freight page asks by waybill id or by numbers and marks (Keywords).
        JsonArray Freight(string form, string keywords = null) => Call("QueryWayBillFreight", new { Token = token, FormNO = form, WaybillId = keywords == null ? id : (long?)null, Keywords = keywords })["data"].AsArray();

        var waiting = Assert.Single(Freight("DSCYF"));
        Assert.Equal((0.8m, "海运马来西亚", "普货"), ((decimal)waiting["Volume"], (string)waiting["SalesChannelName"], (string)waiting["IDNGoodsNatureName"]));
        Assert.Null(waiting["ReceivableId"]);
        Assert.Equal(0, (int)Call("GenerateReceivableInfo", new { Token = token, WaybillIds = new[] { id.ToString() } })["code"]);

        Assert.Empty(Freight("DSCYF"));
        var receivable = Assert.Single(Freight("DSH", number));
        Assert.Single(Call("QueryWayBillFreight", new { Token = token, FormNO = "DSH", Keywords = number, ShippingChannelId = 10 })["data"].AsArray());
        Assert.Equal(receivable["ReceivableId"].ToJsonString(), Assert.Single(Freight("DSH"))["ReceivableId"].ToJsonString());
        Assert.Equal(($"{number}-{waiting["VolumeId"]}", 1200m, 0.8m, 960m, "运费", "人民币"),
            ((string)receivable["ReceivableNo"], (decimal)receivable["UnitPrice"], (decimal)receivable["ChargeQuantity"], (decimal)receivable["Amount"], (string)receivable["ExpenseTypeName"], (string)receivable["CurrencyName"]));
        // The customer sees its own freight; staff count the customer's waybills.
        var own = Assert.Single(Call("QueryWayBillFreightH5", new { Token = kit.CustomerToken(), FormNO = "DSH" })["data"].AsArray());
        Assert.Equal((number, 960m), ((string)own["Number"], (decimal)own["Amount"]));
        // A single day in a date filter is that day alone.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        Assert.Single(Call("QueryWayBillFreightH5", new { Token = kit.CustomerToken(), FormNO = "DSH", BegEndDate = today })["data"].AsArray());
        Assert.Single(Call("QueryWayBillFreight", new { Token = token, FormNO = "DSH", WaybillId = id, BegEndDate = today })["data"].AsArray());
        var count = Assert.Single(Call("QueryCustoemrFreightCount", new { Token = token, Number = kit.CustomerNumber })["data"].AsArray());
        Assert.Equal((kit.CustomerName, 1), ((string)count["CustomerName"], (int)count["WaybillCount"]));
    }

    [Fact]
    public void WayBillsWaitingForShipmentAreListedForFreightChanges()
    {
        var kit = new Kit(api);
        string waiting = kit.Number(1);
        kit.AddWayBill(1, new { Marks = kit.Mark, QTY = 1, Status = "待出货" });
        kit.AddWayBill(2, new { Marks = kit.Mark });
        // Both forms list waybills waiting for, partly in or out on shipment, never group waybills (IsGroup 否); the DFK
        // form reads the waybills, the others their fee rows (V_SAL_WayBill_FEE), which AddWayBill stores.
        foreach (var form in new[] { "DFK", null })
        {
            var listed = Assert.Single(Call("QueryWayBillUpdateFreight", new { kit.Token, FormNO = form, Keywords = kit.Tag })["data"].AsArray());
            Assert.Equal((waiting, "待出货", "否", 1, kit.CustomerName), ((string)listed["Number"], (string)listed["Status"], (string)listed["IsGroup"], (int)listed["QTY"], (string)listed["CustomerName"]));
        }
    }

    [Fact]
    public void ActionsWithAFixedAnswer()
    {
        // The code computes no freight or cost here: CalFreight answers a cost of 0, CalCost an empty fee,
        // TryFreight false; AppletsTryFreight filters and sorts a result that nothing fills, so a customer gets an empty list.
        var kit = new Kit(api);
        var waybill = new { kit.Token, Marks = "M1-" + kit.Tag, QTY = 1, Volume = 0.8, Weight = 50, PortId = 4, ShippingChannelId = 10 };
        Assert.Equal(0m, (decimal)Call("CalFreight", waybill)["data"]["CostFreight"]);
        Assert.All(Call("CalCost", waybill)["data"].AsObject(), p => Assert.Null(p.Value));
        Assert.False((bool)Call("TryFreight", waybill)["data"]);
        var applets = Call("AppletsTryFreight", new { Token = kit.CustomerToken(), QTY = 1, Volume = 0.8, PortId = 4 });
        Assert.Equal((0, 0), ((int)applets["code"], applets["data"].AsArray().Count));
    }

    [Theory]
    [InlineData(new[] { "INV-NONE" }, 0, "批量返回设置运费成功")]
    [InlineData(new string[0], 1, "批量返回设置运费失败：传入的参数不对，请传入收货单Id! ！")]
    public void BatchBackSetFreightTakesInvoiceNumbers(string[] invoices, int code, string message)
    {
        // An invoice number that no waybill holds has no receivables to take back.
        var answer = Call("BatchBackSetFreight", new { Token = Api.Token(1, 1), IdList = invoices.Select(i => i + Guid.NewGuid().ToString("N")[..6]) });
        Assert.Equal((code, message), ((int)answer["code"], (string)answer["msg"]));
    }
}
