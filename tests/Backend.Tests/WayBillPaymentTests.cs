/*
 * Tests the WayBill payment-status actions with two waybills for one customer that differ only in
 * whether freight was charged. The charged bill is set through ModifyWaybillFee and read back with
 * QueryWayBillPayment. The uncharged bill goes to paid and back, and each status is read straight
 * from its fee row. Both bills are then used to show the refusals.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Payment status: WayBill/QueryWayBillPayment WayBillPaid ReturnWayBillPaymentStatus
[Collection("api")]
public class WayBillPaymentTests(Api api)
{
    /// <summary>
    /// Prefixes WayBill/ to each action and returns the whole JSON answer, from which the test
    /// reads code, msg or data.
    /// </summary>
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void BillsArePaidWithoutChargeAndReturnedToFreightUpdate()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long customer = kit.CustomerId, charged = kit.AddWayBill(1, new { CustomerId = customer }), free = kit.AddWayBill(2, new { CustomerId = customer });
        // Reads FPAYMENTSTATUS from the fee table rather than through an action; Assert.Single
        // also checks that each waybill has exactly one fee row.
        string Status(long id) => (string)Assert.Single(kit.Rows("T_SAL_WAYBILL_FEE", $" and FWAYBILLID={id}"))["FPAYMENTSTATUS"];
        // Paid and Return each send a single waybill id and give back only the msg text, because
        // the assertions compare messages.
        string Paid(long id) => (string)Call("WayBillPaid", new { Token = token, WaybillIds = new[] { id.ToString() } })["msg"];
        string Return(long id) => (string)Call("ReturnWayBillPaymentStatus", new { Token = token, WaybillIds = new[] { id.ToString() } })["msg"];

        // A new bill waits for its freight; once charged it is payable and listed until written off.
        Assert.Equal("待更新运费", Status(free));
        // Charging 1000 makes the bill payable, so the query below lists it with TotalAmount 1000
        // and WriteOffAmount 0.
        Assert.Equal(0, (int)Call("ModifyWaybillFee", new { Token = token, Id = charged, ActualPayment = 1000 })["code"]);
        var payable = Assert.Single(Call("QueryWayBillPayment", new { Token = token, Number = kit.Number(1) })["data"].AsArray());
        Assert.Equal((charged, 1000m, 0m), ((long)payable["Id"], (decimal)payable["TotalAmount"], (decimal)payable["WriteOffAmount"]));
        // The uncharged bill, number 2, still waits for its freight, so the payment list has
        // nothing for it.
        Assert.Empty(Call("QueryWayBillPayment", new { Token = token, Number = kit.Number(2) })["data"].AsArray());

        Assert.Equal("直接转已付款成功！", Paid(free));
        Assert.Equal("已付款", Status(free));
        Assert.Equal("退回到待更新运费成功！", Return(free));
        Assert.Equal("待更新运费", Status(free));

        // Only bills waiting for their freight are paid without charge, and only such paid bills are returned.
        Assert.Equal($"直接转已付款失败：{kit.Number(1)}收货单付款状态不是待更新运费，待更新运费的收货单才支持此操作！", Paid(charged));
        // The charged bill is neither paid nor at amount 0, so the return is refused and its
        // status below stays 待付款.
        Assert.Equal("退回到待更新运费失败：传入的收货单都不支持此操作，已付款并且付款金额为0的收货单才支持此操作！", Return(charged));
        Assert.Equal("待付款", Status(charged));
    }
}
