using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Old customers: Customer/UpdateOldCustomer QueryOldCustomer
// The old system's customers are not made by this API: the seed holds OLD0001 (id 90001, status NULL), which this test takes over.
[Collection("api")]
public class OldCustomerTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Customer/" + action, body);

    [Fact]
    public void ANewCustomerTakesOverAnOldOne()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        var old = Assert.Single(Call("QueryOldCustomer", new { Token = token, Number = "OLD0001" })["data"].AsArray());
        Assert.Equal((90001L, "old0001@toko.example", (string)null), ((long)old["Id"], (string)old["Email"], (string)old["Status"]));
        Assert.Equal("OLD0001", (string)Assert.Single(Call("QueryOldCustomer", new { Token = token, Id = 90001 })["data"].AsArray())["Number"]);

        var kit = new Kit(api);
        long id = kit.AddCustomer("OL" + tag);
        // A waybill marked with the customer's number goes over to the old customer with it.
        kit.AddWayBill(1, new { CustomerId = id, Marks = "OL" + tag });
        var takeOver = Call("UpdateOldCustomer", new { Token = token, Id = id, Number = "OLD0001", Name = "Toko OL" + tag });
        Assert.Equal((0, "修改客户成功！"), ((int)takeOver["code"], (string)takeOver["msg"]));

        // The customer now carries the old id and number, and the old record is no longer offered.
        var customer = Assert.Single(Call("QueryCustomer", new { Token = token, Name = "Toko OL" + tag })["data"].AsArray());
        Assert.Equal((90001L, "OLD0001", Kit.Tel), ((long)customer["Id"], (string)customer["Number"], (string)customer["Tel"]));
        Assert.Empty(Call("QueryOldCustomer", new { Token = token, Number = "OLD0001" })["data"].AsArray());
        Assert.Equal(("90001", "OLD0001"), ((string)kit.Bill(1)["CustomerId"], (string)kit.Bill(1)["Marks"]));
    }

    [Theory]
    [InlineData("", "修改客户失败：请输入老客户编码！")]
    [InlineData("OLD9999", "修改客户失败：老客户编码不存在！")]
    public void AnExistingOldNumberIsRequired(string number, string message)
    {
        var refused = Call("UpdateOldCustomer", new { Token = Api.Token(1, 1), Id = 1, Number = number });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
    }
}
