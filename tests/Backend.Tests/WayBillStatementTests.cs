/*
 * Tests customer statements built from receivables: generation, confirmation, return to pending,
 * change of bank account and withdrawal. The first test generates one statement for two
 * receivables. It reads the statement back through QueryWayBillStatementById and the
 * T_AR_STATEMENT table, filtered by this test's customer. The second test shows that a receivable
 * on a statement can't go onto another or be deleted, and that only a confirmed statement can be
 * sent back.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Statements: WayBill/GenerateStatementInfo VerifyStatement QueryWayBillStatementById WithdrawStatement ModifyStatementAccount
[Collection("api")]
public class WayBillStatementTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void StatementsAreGeneratedConfirmedMovedToAnotherAccountAndWithdrawn()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long customer = kit.CustomerId, first = kit.AddWayBill(1, new { CustomerId = customer }), second = kit.AddWayBill(2, new { CustomerId = customer });
        // 100×100×80 cm = 0.8 m³ and 100×100×50 cm = 0.5 m³, giving freights of 960 and 600 at the
        // seed's price, 1560 in all.
        kit.Receivables(new[] { first, second }, new[] { kit.Receive(first, 100, 100, 80), kit.Receive(second, 100, 100, 50) });
        // Each waybill has one receivable, its freight, and its id is taken as text for the
        // comma-joined list.
        string[] receivables = new[] { first, second }.Select(id => Call("QueryWayBillReceivableById", new { Token = token, Id = id })["data"]["ReceivableList"][0]["Id"].ToString()).ToArray();
        Assert.Equal(0, (int)Call("BatchAuditReceivable", new { Token = token, WaybillIds = receivables })["code"]);

        string ids = string.Join(",", receivables);
        // The top-level ReceivableIds and the customer entry's ReceivableIds are the same list,
        // and Amount 1560 = 960 + 600.
        Assert.Equal("生成成功", (string)Call("GenerateStatementInfo", new { Token = token, ReceivableIds = ids, AccountPeriod = "2026-12-31", BankAccount = "1",
            CustomerStatementInfo = new[] { new { CustomerId = customer, kit.CustomerNumber, Amount = 1560, CurrencyId = 1, ReceivableIds = ids } } })["msg"]);
        // The statement id is read from the table, filtered to this test's customer, because
        // generation answers only a message.
        long statement = (long)Assert.Single(kit.Rows("T_AR_STATEMENT", $" and FCUSTOMERID={customer}"))["FID"];
        JsonNode Statement() => Call("QueryWayBillStatementById", new { Token = token, StatementId = statement })["data"];
        // One action both confirms and sends back, depending on the target Status given.
        string Verify(string status) => (string)Call("VerifyStatement", new { Token = token, StatementIds = statement.ToString(), Status = status })["msg"];

        var generated = Statement();
        // The number is MS-, then the customer number, then the current month as a three-letter
        // English month plus year, upper-cased, so it follows the time of the run rather than the
        // account period. EnglishDate writes the account period as day, short month and year with
        // no separators.
        Assert.Equal(($"MS-{kit.CustomerNumber}-{DateTime.Now.ToString("MMMyyyy", System.Globalization.CultureInfo.GetCultureInfo("en-GB")).ToUpper()}", "待确认", 1560m, "31Dec2026"),
            ((string)generated["StatementNumber"], (string)generated["Status"], (decimal)generated["Amount"], (string)generated["EnglishDate"]));
        Assert.Equal(new[] { (kit.Number(1), 960m), (kit.Number(2), 600m) }, generated["ReceivableList"].AsArray().Select(r => ((string)r["WayBillNumber"], (decimal)r["Amount"])).Order());
        Assert.Equal("中国银行", (string)Assert.Single(generated["BankAccountList"].AsArray())["BankName"]);

        Assert.Equal("对账单确认成功", Verify("已确认"));
        Assert.Equal("已确认", (string)Statement()["Status"]);
        // Sending back to 待确认 is allowed here because the statement was confirmed just before.
        Assert.Equal("对账单退回待确认成功", Verify("待确认"));
        // AccountIds replaces the statement's bank account list, and the status stays 待确认.
        Assert.Equal("修改对账单银行账户成功", (string)Call("ModifyStatementAccount", new { Token = token, StatementId = statement, AccountIds = "2" })["msg"]);
        Assert.Equal(("待确认", "Maybank"), ((string)Statement()["Status"], (string)Assert.Single(Statement()["BankAccountList"].AsArray())["BankName"]));

        Assert.Equal("撤回对账单成功", (string)Call("WithdrawStatement", new { Token = token, StatementId = statement })["msg"]);
        // Withdrawal removes the statement entirely: the query answers null data and the table row
        // is gone.
        Assert.Null(Statement());
        Assert.Empty(kit.Rows("T_AR_STATEMENT", $" and FCUSTOMERID={customer}"));
    }

    [Fact]
    public void AReceivableOnAStatementIsKeptUntilTheStatementIsWithdrawn()
    {
        var kit = new Kit(api);
        long customer = kit.CustomerId, id = kit.AddWayBill(1, new { CustomerId = customer });
        kit.Receivables(new[] { id }, new[] { kit.Receive(id, 100, 100, 80) });
        var line = Call("QueryWayBillReceivableById", new { kit.Token, Id = id })["data"]["ReceivableList"][0];
        string receivable = line["Id"].ToString();
        object Generate() => new { kit.Token, ReceivableIds = receivable, AccountPeriod = "2026-12-31", BankAccount = "1",
            CustomerStatementInfo = new[] { new { CustomerId = customer, kit.CustomerNumber, Amount = 960, CurrencyId = 1, ReceivableIds = receivable } } };
        // The first generation succeeds for the single 960 freight, even though the receivable was
        // never audited.
        Assert.Equal(0, (int)Call("GenerateStatementInfo", Generate())["code"]);

        // The same receivable can't go onto a second statement, and the message names the
        // receivable's Number.
        Assert.Equal($"生成失败：应收单{line["Number"]}已生成对账单！", (string)Call("GenerateStatementInfo", Generate())["msg"]);
        // Deleting a receivable that is on a statement is refused until the statement is
        // withdrawn.
        Assert.Equal("删除失败：所传入的应收已生成对账单，请先撤回对账单！", (string)Call("DeleteReceivableInfo", new { kit.Token, Id = long.Parse(receivable) })["msg"]);
        // VerifyStatement names its operation only after the data layer answers, so a refusal comes without it.
        long statement = (long)Assert.Single(kit.Rows("T_AR_STATEMENT", $" and FCUSTOMERID={customer}"))["FID"];
        // A freshly generated statement is 待确认, so sending it back to 待确认 is refused.
        Assert.Equal("失败：已确认的对账单才能退回待确认！", (string)Call("VerifyStatement", new { kit.Token, StatementIds = statement.ToString(), Status = "待确认" })["msg"]);
    }
}
