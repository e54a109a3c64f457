using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Balances and rates: Customer/QueryMyCurrencyRate QueryCustomerBalance_ALL QueryCustomerBalance (and Customer/UpdateHistoryData)
// Receipts come from payments, which the pay stand-ins never report paid; the test writes an audited and an unaudited
// receipt through the generic writer Currency/MakeData.
[Collection("api")]
public class CustomerBalanceTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Customer/" + action, body);

    [Fact]
    public void BalancesFollowAuditedReceiptsAndRatesTheCustomersCurrency()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), number = "BL" + tag;
        var kit = new Kit(api);
        long id = kit.AddCustomer(number);
        var receipts = api.Post("Currency/MakeData", new
        {
            Token = token, bm表名 = "T_AR_RECEIPT",
            tjdsz提交的数组 = new[]
            {
                new { FCUSTOMERID = $"{id}", FCURRENCYID = "1", FAMOUNT = "500", FAUDITSTATUS = "1", FCANCELSTATUS = "0" },
                new { FCUSTOMERID = $"{id}", FCURRENCYID = "1", FAMOUNT = "200", FAUDITSTATUS = "0", FCANCELSTATUS = "0" },
            },
        });
        Assert.Equal(2, (int)receipts["count"]);
        string customerToken = kit.CustomerToken(number);
        // A second customer whose first statement row is a freight write-off of 30, before a receipt of 500.
        long other = kit.AddCustomer("BM" + tag);
        Assert.Equal(1, (int)api.Post("Currency/MakeData", new { Token = token, bm表名 = "T_AR_WRITEOFFRECORDS", tjdsz提交的数组 = new[] { new { FCUSTOMERID = $"{other}", FCURRENCYID = "1", FWRITEOFFAMOUNT = "30", FCREATEDATE = "2026-01-01" } } })["count"]);
        Assert.Equal(1, (int)api.Post("Currency/MakeData", new { Token = token, bm表名 = "T_AR_RECEIPT", tjdsz提交的数组 = new[] { new { FCUSTOMERID = $"{other}", FCURRENCYID = "1", FAMOUNT = "500", FAUDITSTATUS = "1", FCANCELSTATUS = "0", FCREATEDATE = "2026-02-01" } } })["count"]);

        // The live balance counts the audited receipt only; a customer is answered its own, whatever Id it sends.
        var balance = Assert.Single(Call("QueryCustomerBalance", new { Token = customerToken, Id = $"{id}" })["data"].AsArray());
        Assert.Equal((500m, "RMB", number), ((decimal)balance["BalanceAmount"], (string)balance["CurrencyNumber"], (string)balance["CustomerNumber"]));
        Assert.Equal(number, (string)Assert.Single(Call("QueryCustomerBalance", new { Token = customerToken, Id = $"{other}" })["data"].AsArray())["CustomerNumber"]);

        // The statement balance is written from the receipts and write-offs by UpdateHistoryData, for staff only.
        Assert.Null(Assert.Single(Call("QueryCustomerBalance_ALL", new { Token = token, kws = number })["data"].AsArray())["BalanceAmount"]);
        Assert.Equal(0, (int)Call("UpdateHistoryData", new { }));
        Assert.True((int)Call("UpdateHistoryData", new { Token = token }) >= 1);
        var all = Assert.Single(Call("QueryCustomerBalance_ALL", new { Token = token, kws = number })["data"].AsArray());
        Assert.Equal((500m, "人民币", "业务员"), ((decimal)all["BalanceAmount"], (string)all["CurrencyName"], (string)all["SaleerName"]));
        Assert.Equal(new[] { -30m, 470m }, kit.Rows("T_BD_CUSTOMERSTATEMENT", $" and FCUSTOMERID={other}").Select(r => (decimal)r["FBALANCE"]).Order());

        // The customer's currency (the head company's RMB) against MYR, asked by the customer or by staff for it.
        var mine = Call("QueryMyCurrencyRate", new { Token = customerToken, ExchangeCurrencyNumber = "MYR" })["data"];
        Assert.Equal(("RMB", "MYR", 0.65m), ((string)mine["CurrencyNumber"], (string)mine["ExchangeCurrencyNumber"], (decimal)mine["ExchangeRate"]));
        Assert.Equal(0.65m, (decimal)Call("QueryMyCurrencyRate", new { Token = token, ExchangeCurrencyNumber = "MYR", CustomerId = id })["data"]["ExchangeRate"]);
    }

    [Theory]
    [InlineData("", 1L, "查询客户信息失败：目标货币参数不能为空！")]
    [InlineData("MYR", null, "查询客户信息失败：目标客户参数不能为空！")]
    public void ARateNeedsATargetCurrencyAndStaffNameTheCustomer(string currency, long? customerId, string message)
    {
        var refused = Call("QueryMyCurrencyRate", new { Token = Api.Token(1, 1), ExchangeCurrencyNumber = currency, CustomerId = customerId });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
    }
}
