/*
 * Walks customer records through the Customer actions with a staff token and, where a customer
 * acts on itself, with that customer's own token from Kit. The first fact adds two customers
 * tagged for the run, uploads a photo, then changes, reprices, forbids, deletes and signs off
 * those customers. The other facts show a repeated number or email refused and a customer with a
 * waybill kept. Answers are judged by code: 0 when done, 1 with a message when refused.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Customer records: Customer/AddCustomer ModifyCustomer ModifyCustomerPrice ModifyCustomerReturn DeleteCustomer LogoutCustomer ForbiddenCustomer QueryCustomer QueryCustomerDetail QueryCustomerNumer QueryCustomer_CheckIn uploadfile UpdateHistoryData
// (UpdateHistoryData is walked in CustomerBalanceTests, where a receipt gives it something to write.)
[Collection("api")]
public class CustomerTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Customer/" + action, body);

    [Fact]
    public void CustomersAreAddedChangedForbiddenAndDeleted()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6];
        JsonArray Query(object body) => Call("QueryCustomer", body)["data"].AsArray();

        // Without SaleerId a customer gets the head company's salesman (XS), its number prefix and currency.
        Assert.Equal(0, (int)Call("AddCustomer", new { Token = token, Name = "Toko Budi " + tag, Tel = "0812345", Address = "Jl. Raya 1", Email = tag + "@budi.example" })["code"]);
        Assert.Equal(0, (int)Call("AddCustomer", new { Token = token, Name = "Toko Sari " + tag, Tel = "0813777" })["code"]);
        var added = Query(new { Token = token, Keywords = tag });
        // The search by tag lists the customer added last first.
        Assert.Equal(new[] { "Toko Sari " + tag, "Toko Budi " + tag }, added.Select(c => (string)c["Name"]));
        Assert.All(added, c => Assert.Equal((2L, "业务员", "1", "人民币"), ((long)c["SaleerId"], (string)c["SaleerName"], (string)c["Company"], (string)c["CurrencyName"])));
        // Numbers are made as XS followed by at least four digits.
        Assert.All(added, c => Assert.Matches("^XS[0-9]{4,}$", (string)c["Number"]));
        // The ids and numbers follow the Sari-first order checked above.
        long sari = (long)added[0]["Id"], budi = (long)added[1]["Id"];
        string sariNumber = (string)added[0]["Number"], budiNumber = (string)added[1]["Number"];

        // An ID photo is uploaded and its link kept on the customer.
        byte[] photo = Encoding.ASCII.GetBytes("GIF89a photo " + tag);
        var upload = api.Upload("Customer/uploadfile", "id-" + tag + ".gif", photo);
        Assert.Equal(0, (int)upload["code"]);
        string link = (string)upload["visiabsoluteaddress"];
        // The link answered as visiabsoluteaddress serves back the exact bytes that were uploaded.
        Assert.Equal(photo, new HttpClient().GetByteArrayAsync(link).Result);

        Assert.Equal(0, (int)Call("ModifyCustomer", new { Token = token, Id = budi, Name = "Toko Budi Jaya " + tag, Tel = "0819", ImageUrl = link })["code"]);
        // Number here carries customer ids joined by commas, and both customers get price scheme
        // 14.
        Assert.Equal(0, (int)Call("ModifyCustomerPrice", new { Token = token, Number = $"{budi},{sari}", SchemeId = 14 })["code"]);
        // The negative VolumeRebate is read back as 0 by QueryCustomerNumer, while the
        // WeightRebate of 1.5 keeps its value.
        Assert.Equal(0, (int)Call("ModifyCustomerReturn", new { Token = token, Number = $"{budi}", ReturnId = 3, WeightRebate = 1.5, VolumeRebate = -2 })["code"]);
        var detail = Call("QueryCustomerDetail", new { Token = token, Id = budi })["data"];
        // Scheme 14 reads back with the name VIP2.
        Assert.Equal(("Toko Budi Jaya " + tag, "0819", link, 14L, "VIP2"),
            ((string)detail["Name"], (string)detail["Tel"], (string)detail["ImageUrl"], (long)detail["SchemeId"], (string)detail["SchemeName"]));
        // A customer's own token changes its own record, whatever Id it sends.
        Assert.Equal(0, (int)Call("ModifyCustomer", new { Token = new Kit(api).CustomerToken(budiNumber), Id = sari, Name = "Toko Budi Baru " + tag })["code"]);
        // Budi carries the new name and Sari keeps hers, even though the call named Sari's Id.
        Assert.Equal(("Toko Budi Baru " + tag, "Toko Sari " + tag), ((string)Call("QueryCustomerDetail", new { Token = token, Id = budi, ForbidStatus = "0" })["data"]["Name"], (string)Call("QueryCustomerDetail", new { Token = token, Id = sari, ForbidStatus = "0" })["data"]["Name"]));
        var numbered = Assert.Single(Call("QueryCustomerNumer", new { Token = token, Number = budiNumber })["data"].AsArray());
        Assert.Equal((budi, 3L, 1.5m, 0m), ((long)numbered["Id"], (long)numbered["ReturnId"], (decimal)numbered["WeightRebate"], (decimal)numbered["VolumeRebate"]));
        // With both Id and Number given, the query answers both customers, Sari first.
        Assert.Equal(new[] { sari, budi }, Call("QueryCustomerNumer", new { Token = token, Id = sari, Number = budiNumber })["data"].AsArray().Select(c => (long)c["Id"]));

        // A forbidden customer is left out of the check-in search and the enabled list.
        Assert.Equal(0, (int)Call("ForbiddenCustomer", new { Token = token, IdCollection = new[] { sari }, Status = 1 })["code"]);
        // Status 1 forbids Sari: ForbidStatus 0 finds only Budi, and ForbidStatus 1 finds only
        // Sari.
        Assert.Equal(budi, (long)Assert.Single(Query(new { Token = token, Keywords = tag, ForbidStatus = "0" }))["Id"]);
        Assert.Equal("1", (string)Assert.Single(Query(new { Token = token, Keywords = tag, ForbidStatus = "1" }))["ForbidStatus"]);
        // The forbidden Sari is not found by number in the check-in search.
        Assert.Empty(Call("QueryCustomer_CheckIn", new { Token = token, Keywords = sariNumber })["data"].AsArray());
        Assert.Equal(budi, (long)Assert.Single(Call("QueryCustomer_CheckIn", new { Token = token, Keywords = budiNumber })["data"].AsArray())["Id"]);

        // Staff delete a customer; a customer signs itself off with its own token.
        Assert.Equal(0, (int)Call("DeleteCustomer", new { Token = token, Id = sari, Number = sariNumber })["code"]);
        // Budi's own token signs Budi off; after that and Sari's deletion, the tag search finds
        // nobody.
        Assert.Equal(0, (int)Call("LogoutCustomer", new { Token = new Kit(api).CustomerToken(budiNumber), Id = budi })["code"]);
        Assert.Empty(Query(new { Token = token, Keywords = tag }));
    }

    [Fact]
    public void ANumberAndAnEmailAreNotRepeated()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper(), email = tag + "@toko.example";
        Assert.Equal(0, (int)Call("AddCustomer", new { Token = token, Number = "NR" + tag, Name = "Toko " + tag, Email = email })["code"]);

        // A second customer with the same number is refused with code 1, and the message quotes
        // the number back.
        var number = Call("AddCustomer", new { Token = token, Number = "NR" + tag, Name = "Other " + tag });
        Assert.Equal((1, $"新增客户失败：客户编码【NR{tag}】重复！"), ((int)number["code"], (string)number["msg"]));
        // A new number with the first customer's email is refused on the email instead.
        var mail = Call("AddCustomer", new { Token = token, Number = "NS" + tag, Name = "Other " + tag, Email = email });
        Assert.Equal((1, $"新增客户失败：邮箱【{email}】重复！"), ((int)mail["code"], (string)mail["msg"]));
    }

    [Fact]
    public void ACustomerWithAWaybillIsNotDeleted()
    {
        var kit = new Kit(api);
        long customer = kit.CustomerId;
        // One waybill is enough for the customer to be kept.
        kit.AddWayBill(1, new { CustomerId = customer });

        var refused = Call("DeleteCustomer", new { Token = Api.Token(1, 1), Id = customer });
        Assert.Equal((1, "删除客户：该客户已经有运单数据，不能删除！"), ((int)refused["code"], (string)refused["msg"]));
        // The refused customer is still found by its number.
        Assert.Single(Call("QueryCustomer", new { Token = Api.Token(1, 1), Number = kit.CustomerNumber })["data"].AsArray());
    }
}
