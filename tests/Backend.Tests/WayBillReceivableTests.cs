/*
 * Tests the receivable lifecycle on waybills: generation from received volume lines, single and
 * batch edits, deletion and audit. kit.Receivables prepares the receivables from the received
 * lines, and every step after that is checked by reading ReceivableList back. The second test
 * shows three rules: one receivable per expense type, a failing batch writes nothing, and
 * generation refuses waybills with nothing left to charge.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Receivables: WayBill/GenerateReceivableInfo BatchAuditReceivable QueryWayBillReceivableById SaveReceivableInfo BatchModifyReceivableInfo DeleteReceivableInfo BatchSaveReceivableInfo QueryUnverifiedWayBillReceivable
[Collection("api")]
public class WayBillReceivableTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void ReceivablesAreGeneratedChangedAddedAndAudited()
    {
        var kit = new Kit(api);
        string token = kit.Token;
        long customer = kit.CustomerId, first = kit.AddWayBill(1, new { CustomerId = customer }), second = kit.AddWayBill(2, new { CustomerId = customer });
        // 0.8 m³ in two lines of one class (one receivable) and 0.4 m³; the seed's VIP1 sea price to Malaysia is 1200 a m³, at least 0.5 m³.
        kit.Receivables(new[] { first, second }, new[] { kit.Receive(first, 100, 100, 40), kit.Receive(first, 100, 100, 40), kit.Receive(second, 100, 80, 50) });
        // Reads a waybill's receivables, which sit in ReceivableList under data.
        JsonNode[] Receivables(long id) => Call("QueryWayBillReceivableById", new { Token = token, Id = id })["data"]["ReceivableList"].AsArray().ToArray();

        // Concat keeps the order, so generated[0] is the first waybill's freight and generated[1]
        // the second's.
        var generated = Receivables(first).Concat(Receivables(second)).ToArray();
        // The first waybill has 0.4 + 0.4 = 0.8 m³ × 1200 = 960. The second's 0.4 m³ (100×80×50
        // cm) is raised to the 0.5 m³ minimum, so 0.5 × 1200 = 600.
        Assert.Equal(new[] { ("运费", 0.8m, 960m, "0"), ("运费", 0.5m, 600m, "0") },
            generated.Select(r => ((string)r["ExpenseTypeName"], (decimal)r["ChargeQuantity"], (decimal)r["Amount"], (string)r["AuditStatus"])));
        long freight = (long)generated[0]["Id"];
        // Several numbers can be searched at once when separated by newlines.
        var unverified = Call("QueryUnverifiedWayBillReceivable", new { Token = token, Keywords = kit.Number(1) + "\n" + kit.Number(2) })["data"].AsArray();
        Assert.Equal(new[] { kit.Number(1), kit.Number(2) }, unverified.Select(r => (string)r["Number"]).Order());

        // The edit sets 880 = 0.8 m³ × 1100 and a remark; the audit check below finds both.
        Assert.Equal("保存成功", (string)Call("SaveReceivableInfo", new { Token = token, Id = freight, WayBillId = first, ExpenseTypeId = 2, UnitPrice = 1100, Amount = 880, Remarks = "Long-term rate" })["msg"]);
        Assert.Equal(0, (int)Call("BatchSaveReceivableInfo", new { Token = token, Receivables = new[] { new { WayBillId = second, CustomerId = customer, ExpenseTypeId = 12, CurrencyId = 1, UnitPrice = 35m, ChargeQuantity = 1m, Amount = 35m, Remarks = "Customs clearance" } } })["code"]);
        long clearance = (long)Receivables(second).Single(r => (string)r["ExpenseTypeName"] == "清关费")["Id"];
        // The batch modify changes only the amount, from 35 to 40.
        Assert.Equal(0, (int)Call("BatchModifyReceivableInfo", new { Token = token, Receivables = new[] { new { Id = clearance, WayBillId = second, ExpenseTypeId = 12, Amount = 40m } } })["code"]);
        // The second waybill now holds its freight plus the new charge, listed in that order.
        Assert.Equal(new[] { ("运费", 600m), ("清关费", 40m) }, Receivables(second).Select(r => ((string)r["ExpenseTypeName"], (decimal)r["Amount"])));
        // Deleting the charge leaves the second waybill with only its freight for the audit below.
        Assert.Equal("删除成功", (string)Call("DeleteReceivableInfo", new { Token = token, Id = clearance })["msg"]);

        // The generated receivables' own ids are sent under WaybillIds.
        Assert.Equal("审核成功", (string)Call("BatchAuditReceivable", new { Token = token, WaybillIds = generated.Select(r => r["Id"].ToString()) })["msg"]);
        var audited = Receivables(first).Concat(Receivables(second));
        // Audited rows have AuditStatus "1"; the freight that was never edited keeps a null
        // remark.
        Assert.Equal(new[] { (880m, "1", "Long-term rate"), (600m, "1", null) }, audited.Select(r => ((decimal)r["Amount"], (string)r["AuditStatus"], (string)r["Remarks"])));
        // Once audited, the first waybill no longer appears as unverified.
        Assert.Empty(Call("QueryUnverifiedWayBillReceivable", new { Token = token, Keywords = kit.Number(1) })["data"].AsArray());
    }

    [Fact]
    public void AWaybillHoldsOneReceivableOfEachExpenseType()
    {
        var kit = new Kit(api);
        long id = kit.AddWayBill(1, new { kit.CustomerId });
        // 100×100×80 cm gives 0.8 m³, and one freight receivable is created for it.
        kit.Receivables(new[] { id }, new[] { kit.Receive(id, 100, 100, 80) });
        // The batch holds a new charge and a second freight, and the freight clashes with the one
        // already generated.
        var repeated = Call("BatchSaveReceivableInfo", new { kit.Token, Receivables = new[] { new { WayBillId = id, ExpenseTypeId = 12, CurrencyId = 1, Amount = 35m }, new { WayBillId = id, ExpenseTypeId = 2, CurrencyId = 1, Amount = 100m } } });
        Assert.Equal((1, "保存失败：收货单已经添加了一笔费用类型为运费的费用！"), ((int)repeated["code"], (string)repeated["msg"]));
        // A batch that fails keeps none of its items.
        Assert.Equal(new[] { "运费" }, Call("QueryWayBillReceivableById", new { kit.Token, Id = id })["data"]["ReceivableList"].AsArray().Select(r => (string)r["ExpenseTypeName"]));
        // Freight was already generated for the only line, so nothing is left to generate.
        Assert.Equal("生成失败：所选收货单没有待生成运费的明细，请先确认分类！", (string)Call("GenerateReceivableInfo", new { kit.Token, WaybillIds = new[] { id.ToString() } })["msg"]);
    }
}
