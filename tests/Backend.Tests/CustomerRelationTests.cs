/*
 * Checks reassigning a customer's salesman and company, the operation log this writes, the
 * customers one customer invited, commission waybills and the refusals for an unknown salesman or
 * company. Each action is paired with a Log call, and the test counts what both write.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Relations and logs: Customer/CustomerRelateSaler CustomerRelateSalerLog CustomerRelateCompany CustomerRelateCompanyLog QueryCustomerOperateLog QueryInvitedCustomers QueryReturnCommissionWaybillInfo
[Collection("api")]
public class CustomerRelationTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Customer/" + action, body);

    [Fact]
    public void SalesmanAndCompanyAreChangedAndLogged()
    {
        // Listing by QueryCustomer with company 1's token only finds customers of company 1.
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), number = "RL" + tag;
        JsonArray Query() => Call("QueryCustomer", new { Token = token, Number = number })["data"].AsArray();

        // A customer of another company (82), with the administrator as its salesman: not among company 1's customers.
        Assert.Equal(0, (int)Call("AddCustomer", new { Token = token, Number = number, Name = "Toko Relasi " + tag, SaleerId = 1, Company = "82" })["code"]);
        // QueryCustomerNumer finds the new customer even though it belongs to company 82.
        long id = (long)Call("QueryCustomerNumer", new { Token = token, Number = number })["data"][0]["Id"];
        Assert.Empty(Query());

        // The company change and its log call are separate requests; both must succeed before the
        // customer is listed under company 1.
        Assert.Equal(0, (int)Call("CustomerRelateCompany", new { Token = token, Id = id, Company = "1", CompanyName = "总公司" })["code"]);
        Assert.Equal(0, (int)Call("CustomerRelateCompanyLog", new { Token = token, Id = id, Company = "1", CompanyName = "总公司" })["code"]);
        var moved = Assert.Single(Query());
        Assert.Equal((1L, "1"), ((long)moved["SaleerId"], (string)moved["Company"]));
        Assert.Equal(0, (int)Call("CustomerRelateSaler", new { Token = token, Id = id, SaleerId = 2, SaleerName = "业务员" })["code"]);
        Assert.Equal(0, (int)Call("CustomerRelateSalerLog", new { Token = token, Id = id, SaleerId = 2, SaleerName = "业务员" })["code"]);
        var related = Assert.Single(Query());
        Assert.Equal((2L, "业务员"), ((long)related["SaleerId"], (string)related["SaleerName"]));

        var log = Call("QueryCustomerOperateLog", new { Token = token, Id = id })["data"].AsArray();
        // Each of the four calls writes one entry. They are compared after an ordinal sort because
        // the log's order is not fixed.
        Assert.Equal(new[] { "修改客户所属公司", "修改所属公司", "修改销售员", "修改销售员" }.Order(StringComparer.Ordinal), log.Select(l => (string)l["OperateType"]).Order(StringComparer.Ordinal));
        Assert.All(log, l => Assert.Equal("管理员", (string)l["OperaterName"]));
        // The salesman change records the customer id and the new salesman's name in its contents.
        Assert.Contains(log, l => (string)l["Contents"] == $"客户{id}修改销售员，销售员名称是业务员");
    }

    [Fact]
    public void InvitedCustomersAreListedForTheInviter()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        var kit = new Kit(api);
        long inviter = kit.AddCustomer("IV" + tag);
        // Both customers name the inviter as the one who invited them.
        kit.AddCustomer("IA" + tag, inviter);
        kit.AddCustomer("IB" + tag, inviter);

        var invited = Call("QueryInvitedCustomers", new { Token = token, Id = inviter })["data"].AsArray();
        Assert.Equal(new[] { "IA" + tag, "IB" + tag }, invited.Select(c => (string)c["CustomerNumber"]).Order(StringComparer.Ordinal));
        // The inviter itself is not listed among the customers it invited.
        Assert.DoesNotContain(invited, c => (long)c["CustomerId"] == inviter);
        // Commission receipts are written by another program: an inviter without any gets an empty list; the seed's group
        // leader 1 has one for the group's waybill, which it names.
        Assert.Empty(Call("QueryReturnCommissionWaybillInfo", new { Token = token, Id = inviter, ReturnCommissionStatus = "待返佣" })["data"].AsArray());
        // The expected values come from the seed data for customer 1.
        var commission = Assert.Single(Call("QueryReturnCommissionWaybillInfo", new { Token = token, Id = 1, ReturnCommissionStatus = "待返佣" })["data"].AsArray());
        Assert.Equal(("HQ000004G", "TZ0001", "陈团长", "女装", 6m), ((string)commission["Number"], (string)commission["Marks"], (string)commission["CustomerName"], (string)commission["GoodsName"], (decimal)commission["ReturnCommissionAmount"]));
    }

    [Theory]
    [InlineData("CustomerRelateSaler", "修改业务员失败：销售员：管理员不存在，请检查！！")]
    [InlineData("CustomerRelateCompany", "修改所属公司失败：公司：分公司不存在，请检查！！")]
    public void OnlyASalesmanOrAnExistingCompanyIsTaken(string action, string message)
    {
        // Both actions get the same body. The salesman action refuses the named salesman, and the
        // company action refuses company 99.
        var refused = Call(action, new { Token = Api.Token(1, 1), Id = 1, SaleerId = 1, SaleerName = "管理员", Company = "99", CompanyName = "分公司" });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
    }
}
