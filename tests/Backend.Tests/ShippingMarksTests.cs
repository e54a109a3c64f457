using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// J26 Shipping marks: WayBill/AddShippingMarks ImportShippingMarks ModifyShippingMarks QueryShippingMarks QueryShippingMarksByAIO ForbiddenShippingMarks AddMarks QueryMarks
[Collection("api")]
public class ShippingMarksTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    [Fact]
    public void MarksAreAddedImportedChangedForbiddenAndQueried()
    {
        // The setup imports the customer's first mark from a sheet (the import names the customer and the country).
        var setup = new WayBillSetup(api);
        string token = setup.Token, tag = setup.Tag;
        Assert.Equal(0, (int)Call("AddShippingMarks", new { Token = token, Number = "pg" + tag, setup.CustomerId, ShipToCountry = 4, ShipToState = "Penang", ShipToCity = "George Town", ShipToAddr = "Lebuh Pantai 5", ShipToContact = "Siti", ShipToTel = "04-2261234" })["code"]);
        JsonArray Query(string action, string t) => Call(action, new { Token = t, Keywords = tag })["data"].AsArray();

        var marks = Query("QueryShippingMarks", token);
        Assert.Equal(new[] { "PG" + tag, setup.Mark }, marks.Select(m => (string)m["Number"]));
        Assert.All(marks, m => Assert.Equal((setup.CustomerNumber, "马来西亚"), ((string)m["CustomerNumber"], (string)m["ShipToCountryName"])));
        Assert.Equal(new[] { "George Town", "Kuala Lumpur" }, marks.Select(m => (string)m["ShipToCity"]));
        long penang = (long)marks[0]["Id"], kualaLumpur = (long)marks[1]["Id"];

        Assert.Equal(0, (int)Call("ModifyShippingMarks", new { Token = token, Id = kualaLumpur, ShipToContact = "Ali Hassan", ShipToTel = "012-7654321" })["code"]);
        Assert.Equal(0, (int)Call("ForbiddenShippingMarks", new { Token = token, IdCollection = new[] { penang }, Status = 1 })["code"]);
        // The all-in-one machine asks without a token.
        var active = Assert.Single(Query("QueryShippingMarksByAIO", null));
        Assert.Equal(kualaLumpur, (long)active["Id"]);
        Assert.Equal("Ali Hassan", (string)active["ShipToContact"]);
        Assert.Equal("012-7654321", (string)active["ShipToTel"]);

        // The mark list the waybill form offers: trimmed, upper-cased, newest first, found by its start.
        Assert.Equal(0, (int)Call("AddMarks", new { Token = token, Number = $" mk{tag}a " })["code"]);
        Assert.Equal(0, (int)Call("AddMarks", new { Token = token, Number = $"MK{tag}B" })["code"]);
        Assert.Equal(new[] { $"MK{tag}B", $"MK{tag}A" }, Call("QueryMarks", new { Token = token, Keywords = "MK" + tag })["data"]["Marks"].AsArray().Select(m => (string)m));
    }

    [Fact]
    public void AnAddressTheCustomerAlreadyHasIsNotAddedAgain()
    {
        var setup = new WayBillSetup(api);
        // The same mark, customer and address as the one the setup imported.
        var same = new { setup.Token, Number = setup.Mark.ToLower(), setup.CustomerId, ShipToCountry = 4, ShipToCity = "Kuala Lumpur", ShipToAddr = "Jalan Ampang 8", ShipToContact = "Ali", ShipToTel = "012-3456789" };
        Assert.Equal(0, (int)Call("AddShippingMarks", same)["code"]);
        Assert.Single(Call("QueryShippingMarks", new { setup.Token, Keywords = setup.Tag })["data"].AsArray());
    }

    [Theory]
    [InlineData("AddShippingMarks", "新增唛头失败：请选择地址所属客户！")]
    [InlineData("AddMarks", "新增唛头失败：唛头不允许为空,请检查！！")]
    public void ACustomerAndAMarkAreRequired(string action, string message)
    {
        var answer = Call(action, new { Token = Api.Token(1, 1), Number = action == "AddMarks" ? " " : "BD" + Guid.NewGuid().ToString("N")[..6] });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }

    [Fact]
    public void AMarkIsListedOnce()
    {
        string mark = "MK" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        Assert.Equal(0, (int)Call("AddMarks", new { Token = Api.Token(1, 1), Number = mark })["code"]);
        var repeated = Call("AddMarks", new { Token = Api.Token(1, 1), Number = mark.ToLower() });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Equal($"新增唛头失败：唛头：{mark}不允许重复,请检查！！", (string)repeated["msg"]);
    }

    [Fact]
    public void AnImportWithAnUnknownCustomerAddsNoMark()
    {
        var setup = new WayBillSetup(api);
        string file = setup.Upload($"marks-bad-{setup.Tag}.xlsx", WayBillSetup.Sheet(WayBillSetup.MarkHeader,
            ["PG" + setup.Tag, "", setup.CustomerName, "马来西亚", "Siti", "", "", "Lebuh Pantai 5", "", "", "George Town", ""],
            ["JB" + setup.Tag, "", "Nobody " + setup.Tag, "马来西亚", "Tan", "", "", "Jalan Wong Ah Fook 3", "", "", "Johor Bahru", ""]));
        var answer = Call("ImportShippingMarks", new { setup.Token, FilePath = file });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal($"导入唛头失败：没有找到客户名称为Nobody {setup.Tag}的客户，请检查！！！！", (string)answer["msg"]);
        // All rows or none: the setup's own mark is the only one.
        Assert.Equal(setup.Mark, (string)Assert.Single(Call("QueryShippingMarks", new { setup.Token, Keywords = setup.Tag })["data"].AsArray())["Number"]);
    }
}
