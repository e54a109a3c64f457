/*
 * Tests merchandise categories. Goods are added with a name, HS code, unit and price, found by
 * keyword with optional paging, pushed to customers, and deleted either for one customer or
 * entirely. A name must be present and unique, and a push that names an unknown customer stores
 * nothing.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Merchandise categories: MerchandiseCat/QueryList MerchandiseCatGetCustomerList Push Delete Add
[Collection("api")]
public class MerchandiseCatTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("MerchandiseCat/" + action, body);

    [Fact]
    public void GoodsAreAddedPushedToCustomersAndDeleted()
    {
        string token = Api.Token(7, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        JsonArray Goods(object filter) => Call("QueryList", filter)["data"].AsArray();
        // Customers returns the numbers of the customers that a good has been pushed to.
        string[] Customers(long id) => Call("MerchandiseCatGetCustomerList", new { Token = token, Id = id })["data"].AsArray().Select(c => (string)c["CustomerNumber"]).ToArray();

        Assert.Equal(0, (int)Call("Add", new { Token = token, Name = "T-shirt " + tag, EName = "Cotton T-shirt", HSCode = "6109100000", Unit = "pcs", Price = 2.5 })["code"]);
        Assert.Equal(0, (int)Call("Add", new { Token = token, Name = "Sport shoes " + tag, EName = "Sport shoes", HSCode = "6404110000", Unit = "pair", Price = 12 })["code"]);

        // With page 1 and limit 1, one row comes back while count still reports both matches, so
        // count is the total before paging. The row shown is the sport shoes, the later of the two
        // adds.
        var page = Call("QueryList", new { Token = token, Keywords = tag, page = 1, limit = 1 });
        Assert.Equal(2, (int)page["count"]);
        Assert.Equal("Sport shoes " + tag, (string)Assert.Single(page["data"].AsArray())["Name"]);
        var goods = Goods(new { Token = token, Keywords = tag });
        // The full list keeps the same order as the page, shoes before shirt, so goods[1] is the
        // shirt with its 2.5 price.
        Assert.Equal(new[] { "6404110000", "6109100000" }, goods.Select(g => (string)g["HSCode"]));
        Assert.Equal(2.5m, (decimal)goods[1]["Price"]);
        long shoes = (long)goods[0]["Id"], shirt = (long)goods[1]["Id"];

        var kit = new Kit(api);
        long first = kit.AddCustomer("MC" + tag + "1"), second = kit.AddCustomer("MC" + tag + "2");
        // CustomerIds is a single comma-separated string of ids, not an array.
        Assert.Equal(0, (int)Call("Push", new { Token = token, Id = shirt, CustomerIds = $"{first},{second}" })["code"]);
        Assert.Equal(new[] { "MC" + tag + "1", "MC" + tag + "2" }, Customers(shirt));
        // The CustomerId filter keeps only goods pushed to that customer. CustomerCount still
        // counts every customer the shirt went to, which is 2.
        var pushed = Assert.Single(Goods(new { Token = token, Keywords = tag, CustomerId = second }));
        Assert.Equal(2, (int)pushed["CustomerCount"]);

        // With a customer only that customer's push is taken back; without, the goods go.
        Assert.Equal(0, (int)Call("Delete", new { Token = token, Id = shirt, CustomerId = first })["code"]);
        Assert.Equal(new[] { "MC" + tag + "2" }, Customers(shirt));
        // Without a CustomerId the shoes themselves are deleted, which leaves the shirt as the
        // tag's only match.
        Assert.Equal(0, (int)Call("Delete", new { Token = token, Id = shoes })["code"]);
        Assert.Equal(shirt, (long)Assert.Single(Goods(new { Token = token, Keywords = tag }))["Id"]);
    }

    [Fact]
    public void ANameIsRequiredAndUnique()
    {
        string token = Api.Token(7, 1), name = "Handbag " + Guid.NewGuid().ToString("N")[..6];
        Assert.Equal(0, (int)Call("Add", new { Token = token, Name = name, HSCode = "4202210000" })["code"]);

        var repeated = Call("Add", new { Token = token, Name = name, HSCode = "4202220000" });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Contains($"商品名称:{name}不允许重复", (string)repeated["msg"]);
        var blank = Call("Add", new { Token = token, Name = "", HSCode = "4202220000" });
        Assert.Equal(1, (int)blank["code"]);
        Assert.Contains("商品名称不能为空", (string)blank["msg"]);
    }

    [Fact]
    public void PushingToAnUnknownCustomerIsRefused()
    {
        string token = Api.Token(7, 1), name = "Backpack " + Guid.NewGuid().ToString("N")[..6];
        Assert.Equal(0, (int)Call("Add", new { Token = token, Name = name })["code"]);
        long id = (long)Call("QueryList", new { Token = token, Name = name })["data"][0]["Id"];

        // The refusal names the unknown id, and the empty customer list afterwards shows that
        // nothing was pushed.
        var answer = Call("Push", new { Token = token, Id = id, CustomerIds = "987654321" });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Contains("客户987654321不存在", (string)answer["msg"]);
        Assert.Empty(Call("MerchandiseCatGetCustomerList", new { Token = token, Id = id })["data"].AsArray());
    }
}
