/*
 * Tests the waybill expense, cost, profit and write-off actions through the API. Each test builds
 * its own Kit, so its waybills start with no fees, costs or payments. Expense lines are read
 * straight from the expense table. Costs, profit and write-off state are read back through the
 * query actions.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Expenses, costs, profit: WayBill/SetWayBillExpenses SetWayBillCost ResetWayBillExpenses BatchSetWayBillCost AddWayBillExpense ModifyWayBillExpense DeleteWayBillExpense QueryWayBillCost AuditWaybillCost ModifyWaybillFee QueryAgencyWayBillFee QueryWayBillProfit QueryWayBillProfitByContainer_MF CheckAndWriteOffWayBillExpenses
[Collection("api")]
public class WayBillExpenseTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void ExpenseLinesAreAddedChangedAndDeleted()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        // The waybill carries only its customer, so no expense lines exist before the adds.
        long id = kit.AddWayBill(1, new { kit.CustomerId });
        // Ordered by FID, so index 0 is the line added first.
        JsonNode[] Lines() => kit.Rows("T_BD_EXPENSE", $" and FWAYBILLID={id}").OrderBy(r => (long)r["FID"]).ToArray();

        Assert.Equal(0, (int)Call("AddWayBillExpense", new { Token = token, WayBillId = id, FeeTypeId = 2, CurrencyId = 1, PaymentMethod = "到付", Amount = 300, ExchangeRate = 1 })["code"]);
        // The amount and exchange rate are stored as sent. The decimal comparison below expects
        // 80000 and 0.00046 exactly.
        Assert.Equal(0, (int)Call("AddWayBillExpense", new { Token = token, WayBillId = id, FeeTypeId = 12, CurrencyId = 2, PaymentMethod = "寄付", Amount = 80000, ExchangeRate = 0.00046 })["code"]);
        var lines = Lines();
        Assert.Equal(new[] { (2L, "到付", 300m, 1m), (12L, "寄付", 80000m, 0.00046m) },
            lines.Select(l => ((long)l["FFEETYPEID"], (string)l["FPAYMENTMETHOD"], (decimal)l["FAMOUNT"], (decimal)l["FEXCHANGERATE"])));
        // Only the amount is sent. The fee type stays 2, as the remaining line shows.
        Assert.Equal(0, (int)Call("ModifyWayBillExpense", new { Token = token, Id = (long)lines[0]["FID"], Amount = 320 })["code"]);
        // The delete answers its success text in msg, and the line it names disappears from the
        // table.
        Assert.Equal("删除成功！", (string)Call("DeleteWayBillExpense", new { Token = token, Id = (long)lines[1]["FID"], WayBillId = id })["msg"]);
        var left = Assert.Single(Lines());
        Assert.Equal((2L, 320m), ((long)left["FFEETYPEID"], (decimal)left["FAMOUNT"]));

        // Setting and resetting the expenses of a bill answer failure whatever they are sent: their first-commit bodies
        // never call the data layer.
        foreach (string action in new[] { "SetWayBillExpenses", "ResetWayBillExpenses" })
        {
            // A code of 1 with a null msg is expected even though the id is valid.
            var answer = Call(action, new { Token = token, Id = id });
            Assert.Equal((1, null), ((int)answer["code"], (string)answer["msg"]));
        }
    }

    [Fact]
    public void CostsAreSetAuditedAndGiveTheProfit()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long customer = kit.CustomerId, first = kit.AddWayBill(1, new { CustomerId = customer }), second = kit.AddWayBill(2, new { CustomerId = customer });
        // Fails unless the query answers exactly one row.
        JsonNode Cost(object filter) => Assert.Single(Call("QueryWayBillCost", filter)["data"].AsArray());

        Assert.Equal(0, (int)Call("SetWayBillCost", new { Token = token, WayBillId = first, UnitPrice = 900, ChargeVolume = 0.5, TotalAmount = 450, Remarks = "Sea freight to Port Klang" })["code"]);
        // Only the total is resent. The unit price, charge volume and remarks from the first call
        // are expected to survive this partial update.
        Assert.Equal(0, (int)Call("SetWayBillCost", new { Token = token, WayBillId = first, TotalAmount = 480 })["code"]);
        // The batch submit marks both waybills submitted. Its message lists their ids joined by a
        // comma.
        Assert.Equal($"运单{first},{second},设置成本成功", (string)Call("BatchSetWayBillCost", new { Token = token, SubmitStatus = "1", wayBills = new[] { new { Id = first }, new { Id = second } } })["msg"]);
        var cost = Cost(new { Token = token, Number = kit.Number(1) });
        Assert.Equal((900m, 0.5m, 480m, "Sea freight to Port Klang", "1", "0"), ((decimal)cost["UnitPrice"], (decimal)cost["ChargeVolume"], (decimal)cost["TotalAmount"], (string)cost["Remarks"], (string)cost["SubmitStatus"], (string)cost["AuditStatus"]));
        // The second waybill is submitted without any amount, so its total stays null.
        Assert.Equal(("1", null), ((string)Cost(new { Token = token, Id = second })["SubmitStatus"], (decimal?)Cost(new { Token = token, Id = second })["TotalAmount"]));

        // Once the cost is audited, a further SetWayBillCost is refused until the audit is taken
        // back.
        Assert.Equal(0, (int)Call("AuditWaybillCost", new { Token = token, IdCollection = new[] { first }, Status = 1 })["code"]);
        Assert.Equal("1", (string)Cost(new { Token = token, Id = first })["AuditStatus"]);
        Assert.Equal($"设置成本费用失败：收货单{first}的成本费用已审核不可修改！请反审核后再修改！！", (string)Call("SetWayBillCost", new { Token = token, WayBillId = first, TotalAmount = 500 })["msg"]);

        // The freight charged makes the bill payable; profit is freight less cost.
        Assert.Equal("运费修改成功", (string)Call("ModifyWaybillFee", new { Token = token, Id = first, ActualPayment = 1000 })["msg"]);
        // Profit is the charged freight less the cost: 1000 − 480 = 520. The bill is then pending
        // payment.
        var profit = Assert.Single(Call("QueryWayBillProfit", new { Token = token, Marks = kit.Number(1) })["data"].AsArray());
        Assert.Equal((1000m, 480m, 520m, "待付款", "马来西亚"), ((decimal)profit["ActualPayment"], (decimal)profit["TotalCost"], (decimal)profit["Profit"], (string)profit["PaymentStatus"], (string)profit["PortName"]));
        var byContainer = Call("QueryWayBillProfitByContainer_MF", new { Token = token, Marks = kit.Tag })["data"].AsArray();
        // The second waybill has no cost or freight, so its profit is null.
        Assert.Equal(new[] { (kit.Number(1), (decimal?)520m), (kit.Number(2), null) }, byContainer.Select(w => ((string)w["Number"], (decimal?)w["Profit"])).OrderBy(w => w.Item1));
        // Agency fees are the fee rows charged to an agent company (customer 1000000 + its id); the head company's
        // own bills have none.
        Assert.Empty(Call("QueryAgencyWayBillFee", new { Token = token, Marks = kit.Tag })["data"].AsArray());
    }

    [Fact]
    public void AWriteOffNeedsTheFreightAndTheBalance()
    {
        var kit = new Kit(api);
        long customer = kit.CustomerId, first = kit.AddWayBill(1, new { CustomerId = customer }), second = kit.AddWayBill(2, new { CustomerId = customer });
        // Returns the msg of the write-off answer.
        string WriteOff(long id) => (string)Call("CheckAndWriteOffWayBillExpenses", new { kit.Token, Id = id })["msg"];

        // A waybill still waiting for its freight to be set cannot be written off.
        Assert.Equal($"核价失败：收货单{kit.Number(1)}付款状态为待更新运费，不能核价！", WriteOff(first));
        Assert.Equal(0, (int)Call("ModifyWaybillFee", new { kit.Token, Id = first, ActualPayment = 1000 })["code"]);
        // With freight 1000 and a customer balance of 0, the write-off is refused. The fee is
        // printed with four decimals.
        Assert.Equal($"核价失败：客户余额0不足以支付收货单{kit.Number(1)}的费用1000.0000！", WriteOff(first));
        // A bill turned paid without charge needs no balance.
        Assert.Equal(0, (int)Call("WayBillPaid", new { kit.Token, WaybillIds = new[] { second.ToString() } })["code"]);
        Assert.Equal("核价成功！", WriteOff(second));
    }
}
