/*
 * Takes waybills through status and link changes and checks the effect on the stored bill through
 * kit.Bill. The first test links a customer and a salesperson, receives goods, prints, shelves and
 * closes. The second moves five waybills each to a different end state and reads them all back in
 * one query. The last tests show which actions need an administrator's token and which need the
 * waybill in stock or shipped first. kit.Track puts waybills into 已出货 before the actions that need
 * it.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Status changes: WayBill/CancelShipmentWayBill DeleteWayBill ChangeTrackNO RelateCustomer RelateSaler WayBillReceiving UpdateCompleteWayBill ReturnedWayBill WayBillVoided WayBillAbnormal QueryWaybillAbnormal WayBillPutShelf UpdateWaybillPrintCount
[Collection("api")]
public class WayBillStatusTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void WaybillsAreLinkedReceivedShelvedAndPrinted()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long customer = kit.CustomerId, first = kit.AddWayBill(1), second = kit.AddWayBill(2);

        // The customer is linked only to the first waybill, so the second keeps a null
        // CustomerName.
        Assert.Equal(0, (int)Call("RelateCustomer", new { Token = token, CustomerId = customer, kit.CustomerName, wayBills = new[] { new { Id = first, Number = kit.Number(1) } } })["code"]);
        Assert.Equal(0, (int)Call("RelateSaler", new { Token = token, SalerId = 2, SalerName = "业务员", wayBills = new[] { new { Id = second, Number = kit.Number(2) } } })["code"]);
        kit.Receive(first, 60, 40, 50, 3, 8);
        // Each call adds one to PrintCount, which starts at 0, as the second bill shows.
        Assert.Equal(0, (int)Call("UpdateWaybillPrintCount", new { Token = token, Id = first })["code"]);
        // Shelving takes a list of waybill ids and one shelf number for all of them.
        Assert.Equal("上架成功", (string)Call("WayBillPutShelf", new { Token = token, lstWayBillId = new[] { first, second }, ShelfNO = "S-01" })["msg"]);
        // Status 1 with the same action closes the waybill; the message covers both directions.
        Assert.Equal("截单/反截单成功", (string)Call("UpdateCompleteWayBill", new { Token = token, IdCollection = new[] { first }, Status = 1 })["msg"]);
        // ChangeTrackNO answers failure whatever it is sent: its first-commit body never calls the data layer.
        var track = Call("ChangeTrackNO", new { Token = token, Id = first, TrackNo = "SF" + kit.Tag });
        Assert.Equal((1, null), ((int)track["code"], (string)track["msg"]));

        JsonNode a = kit.Bill(1), b = kit.Bill(2);
        // SalerName reads 业务员 on both bills, though RelateSaler named only the second.
        Assert.Equal((kit.CustomerName, "业务员", 1), ((string)a["CustomerName"], (string)a["SalerName"], (int)a["PrintCount"]));
        // Receiving replaces the entered totals with the sum of the volume lines: 3 boxes of 60x40x50 cm, 8 kg each.
        Assert.Equal((3, 0.36m, 24m), ((int)a["QTY"], (decimal)a["Volume"], (decimal)a["Weight"]));
        Assert.Equal((null, "业务员", 0), ((string)b["CustomerName"], (string)b["SalerName"], (int)b["PrintCount"]));
    }

    [Fact]
    public void WaybillsAreShippedCancelledReturnedVoidedAndDeleted()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        // Five waybills, one per outcome; the fifth is deleted and so is missing from the final
        // list.
        long[] ids = Enumerable.Range(1, 5).Select(n => kit.AddWayBill(n)).ToArray();

        // The first two are shipped so that cancelling shipment and abnormal handling can apply.
        kit.Track("已出货", ids[0], ids[1]);
        // Cancelling shipment brings the first waybill back to 已入库.
        Assert.Equal(0, (int)Call("CancelShipmentWayBill", new { Token = token, Id = ids[0] })["code"]);
        Assert.Equal(0, (int)Call("WayBillAbnormal", new { Token = token, WayBillId = ids[1], AbnormalCause = "Carton crushed" })["code"]);
        // Abnormal handling marks the bill 异常件.
        Assert.Equal("异常件", (string)kit.Bill(2)["Status"]);
        // AbnormalMethod 取消异常 ends the abnormal state and still records its cause; the bill then
        // reads 已到库, not 已出货.
        Assert.Equal(0, (int)Call("WayBillAbnormal", new { Token = token, WayBillId = ids[1], AbnormalCause = "Repacked", AbnormalMethod = "取消异常" })["code"]);
        var causes = Call("QueryWaybillAbnormal", new { Token = token, WayBillId = ids[1] })["data"].AsArray();
        Assert.Equal(new[] { "Carton crushed", "Repacked" }, causes.Select(c => (string)c["AbnormalCause"]).Order());
        // Each record names the waybill and the logged-in user, 管理员 for kit.Token.
        Assert.All(causes, c => Assert.Equal((kit.Number(2), "管理员"), ((string)c["WaybillNumber"], (string)c["CreateName"])));

        Assert.Equal(0, (int)Call("ReturnedWayBill", new { Token = token, Id = ids[2], ReturnedPhotoCollection = new[] { new { ImageUri = "returned-" + kit.Tag + ".png" } } })["code"]);
        Assert.Equal(0, (int)Call("WayBillVoided", new { Token = token, Id = ids[3], Remarks = "Customer cancelled" })["code"]);
        // Deleting removes the waybill from the list query altogether.
        Assert.Equal(0, (int)Call("DeleteWayBill", new { Token = token, Id = ids[4] })["code"]);

        var bills = Call("QueryWayBill", new { Token = token, Keywords = kit.Tag, page = 1, limit = 10 })["data"].AsArray();
        Assert.Equal(new[] { (kit.Number(1), "已入库"), (kit.Number(2), "已到库"), (kit.Number(3), "已退仓"), (kit.Number(4), "已作废") },
            bills.Select(w => ((string)w["Number"], (string)w["Status"])).Order());
        // Voiding writes its reason into Remarks after the prefix 作废原因:.
        Assert.Equal("作废原因:Customer cancelled", (string)bills.Single(w => (string)w["Number"] == kit.Number(4))["Remarks"]);
    }

    [Theory]
    [InlineData("DeleteWayBill", "管理员才有权限删除收货单！")]
    [InlineData("ReturnedWayBill", "登录人没有权限退仓！")]
    [InlineData("WayBillVoided", "登录人没有权限作废收货单！")]
    public void OnlyAnAdministratorDeletesReturnsOrVoids(string action, string message)
    {
        var kit = new Kit(api);
        long id = kit.AddWayBill(1);
        // One body serves all three actions: Id names the waybill, and ReturnedPhotoCollection is
        // there for ReturnedWayBill. Api.Token gives a token carrying staff and 业务员 instead of the
        // administrator behind kit.Token.
        var refused = Call(action, new { Token = Api.Token(2, 1, "staff", kit.Stock, "业务员"), Id = id, ReturnedPhotoCollection = new[] { new { ImageUri = "r.png" } } });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
        // The refusal changes nothing, and the waybill keeps its starting status 已入库.
        Assert.Equal("已入库", (string)kit.Bill(1)["Status"]);
    }

    [Fact]
    public void OnlyShippedWaybillsAreAbnormalAndOnlyInStockOnesVoided()
    {
        var kit = new Kit(api);
        long id = kit.AddWayBill(1);
        // A new waybill is 已入库, not shipped, so abnormal handling is refused.
        Assert.Equal("异常件处理失败：已出货的收货单才可以异常件处理！", (string)Call("WayBillAbnormal", new { Token = kit.Token, WayBillId = id, AbnormalCause = "Wet" })["msg"]);
        kit.Track("已出货", id);
        // Once shipped, the waybill can no longer be voided.
        Assert.Equal("作废失败：已入库的收货单才可以作废！", (string)Call("WayBillVoided", new { Token = kit.Token, Id = id })["msg"]);
    }
}
