/*
 * Tests shipping marks, which carry a customer's delivery address per mark, and the separate mark
 * list offered by the waybill form. Marks are added one at a time or from an uploaded xlsx sheet
 * laid out by Header. They are stored upper-cased, queried by keyword with the staff or customer
 * token, changed, forbidden, and read without a token by the all-in-one machine. Kit supplies the
 * token, tag, customer and upload. An import stores all rows or none, a mark is listed once
 * regardless of case, and repeating a customer's existing address adds no row.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Shipping marks: WayBill/AddShippingMarks ImportShippingMarks ModifyShippingMarks QueryShippingMarks QueryShippingMarksByAIO ForbiddenShippingMarks AddMarks QueryMarks
[Collection("api")]
public class ShippingMarksTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("WayBill/" + action, body);

    /// <summary>The columns of the shipping-mark import sheet (WayBill/ImportShippingMarks).</summary>
    static readonly string[] Header = ["唛头", "标签", "客户", "国家", "联系人", "邮编", "电话", "详细地址", "邮箱", "州/省", "城市", "备注"];

    [Fact]
    public void MarksAreAddedImportedChangedForbiddenAndQueried()
    {
        var kit = new Kit(api);
        string token = kit.Token, tag = kit.Tag;
        long customer = kit.CustomerId;
        // The import names the customer and the country.
        string file = kit.Upload("WayBill/uploadfile", $"marks-{tag}.xlsx", Xlsx.Sheet(Header, ["BD" + tag, "", kit.CustomerName, "马来西亚", "Ali", "50450", "012-3456789", "Jalan Ampang 8", "", "Kuala Lumpur", "Kuala Lumpur", "Gate 2"]));
        Assert.Equal(0, (int)Call("ImportShippingMarks", new { Token = token, FilePath = file })["code"]);
        // The manual add sends the lower-case number "pg…", which the query below lists as "PG…".
        Assert.Equal(0, (int)Call("AddShippingMarks", new { Token = token, Number = "pg" + tag, CustomerId = customer, ShipToCountry = 4, ShipToState = "Penang", ShipToCity = "George Town", ShipToAddr = "Lebuh Pantai 5", ShipToContact = "Siti", ShipToTel = "04-2261234" })["code"]);
        JsonArray Query(string action, string t) => Call(action, new { Token = t, Keywords = tag })["data"].AsArray();

        var marks = Query("QueryShippingMarks", token);
        // The manual PG mark, added after the import, is listed before the imported BD mark.
        Assert.Equal(new[] { "PG" + tag, "BD" + tag }, marks.Select(m => (string)m["Number"]));
        // Both marks report the kit customer's number and the same country name.
        Assert.All(marks, m => Assert.Equal((kit.CustomerNumber, "马来西亚"), ((string)m["CustomerNumber"], (string)m["ShipToCountryName"])));
        Assert.Equal(new[] { "George Town", "Kuala Lumpur" }, marks.Select(m => (string)m["ShipToCity"]));
        Assert.Equal("Gate 2", (string)marks[1]["Remarks"]);
        long penang = (long)marks[0]["Id"], kualaLumpur = (long)marks[1]["Id"];

        Assert.Equal(0, (int)Call("ModifyShippingMarks", new { Token = token, Id = kualaLumpur, ShipToContact = "Ali Hassan", ShipToTel = "012-7654321" })["code"]);
        // Without a Token the change is refused on identity, so the tel stays 012-7654321, as the
        // check below shows.
        Assert.Equal("身份识别错误，请重新登录！", (string)Call("ModifyShippingMarks", new { Id = kualaLumpur, ShipToTel = "000" })["msg"]);
        // The customer sees its own marks.
        Assert.Equal(new[] { "PG" + tag, "BD" + tag }, Query("QueryShippingMarks", kit.CustomerToken()).Select(m => (string)m["Number"]));
        // With PG forbidden, the tokenless all-in-one query returns only BD, carrying the contact
        // and tel changed above.
        Assert.Equal(0, (int)Call("ForbiddenShippingMarks", new { Token = token, IdCollection = new[] { penang }, Status = 1 })["code"]);
        // The all-in-one machine asks without a token.
        var active = Assert.Single(Query("QueryShippingMarksByAIO", null));
        Assert.Equal(kualaLumpur, (long)active["Id"]);
        Assert.Equal("Ali Hassan", (string)active["ShipToContact"]);
        Assert.Equal("012-7654321", (string)active["ShipToTel"]);

        // The mark list the waybill form offers: trimmed, upper-cased, newest first, found by its start.
        Assert.Equal(0, (int)Call("AddMarks", new { Token = token, Number = $" mk{tag}a " })["code"]);
        Assert.Equal(0, (int)Call("AddMarks", new { Token = token, Number = $"MK{tag}B" })["code"]);
        // QueryMarks answers data.Marks as an array of strings. " mk…a " comes back as "MK…A", and
        // B, added later, comes first.
        Assert.Equal(new[] { $"MK{tag}B", $"MK{tag}A" }, Call("QueryMarks", new { Token = token, Keywords = "MK" + tag })["data"]["Marks"].AsArray().Select(m => (string)m));
    }

    [Fact]
    public void AnAddressTheCustomerAlreadyHasIsNotAddedAgain()
    {
        var kit = new Kit(api);
        var mark = new { kit.Token, Number = "BD" + kit.Tag, kit.CustomerId, ShipToCountry = 4, ShipToCity = "Kuala Lumpur", ShipToAddr = "Jalan Ampang 8", ShipToContact = "Ali", ShipToTel = "012-3456789" };
        Assert.Equal(0, (int)Call("AddShippingMarks", mark)["code"]);
        // The same mark (in lower case), customer and address again.
        Assert.Equal(0, (int)Call("AddShippingMarks", mark with { Number = mark.Number.ToLower() })["code"]);
        // The lower-case repeat still answers code 0, yet only one mark is listed, so the repeat
        // is accepted without a new row.
        Assert.Single(Call("QueryShippingMarks", new { kit.Token, Keywords = kit.Tag })["data"].AsArray());
    }

    [Theory]
    [InlineData("AddShippingMarks", "新增唛头失败：请选择地址所属客户！")]
    [InlineData("AddMarks", "新增唛头失败：唛头不允许为空,请检查！！")]
    public void ACustomerAndAMarkAreRequired(string action, string message)
    {
        // AddShippingMarks gets no CustomerId, and AddMarks gets a Number that is only a space, so
        // each fails its own check.
        var answer = Call(action, new { Token = Api.Token(1, 1), Number = action == "AddMarks" ? " " : "BD" + Guid.NewGuid().ToString("N")[..6] });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal(message, (string)answer["msg"]);
    }

    [Fact]
    public void AMarkIsListedOnce()
    {
        string mark = "MK" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        Assert.Equal(0, (int)Call("AddMarks", new { Token = Api.Token(1, 1), Number = mark })["code"]);
        // The lower-case repeat is refused, and the message names the mark in upper case.
        var repeated = Call("AddMarks", new { Token = Api.Token(1, 1), Number = mark.ToLower() });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Equal($"新增唛头失败：唛头：{mark}不允许重复,请检查！！", (string)repeated["msg"]);
    }

    [Fact]
    public void AnImportWithAnUnknownCustomerAddsNoMark()
    {
        var kit = new Kit(api);
        _ = kit.CustomerId;
        // The first row names the kit's customer, and the second names "Nobody …", which no
        // customer was given as a name.
        string file = kit.Upload("WayBill/uploadfile", $"marks-bad-{kit.Tag}.xlsx", Xlsx.Sheet(Header,
            ["PG" + kit.Tag, "", kit.CustomerName, "马来西亚", "Siti", "", "", "Lebuh Pantai 5", "", "", "George Town", ""],
            ["JB" + kit.Tag, "", "Nobody " + kit.Tag, "马来西亚", "Tan", "", "", "Jalan Wong Ah Fook 3", "", "", "Johor Bahru", ""]));
        var answer = Call("ImportShippingMarks", new { kit.Token, FilePath = file });
        Assert.Equal(1, (int)answer["code"]);
        // The refusal names the customer that was not found, and the query below shows the valid
        // first row was not kept either.
        Assert.Equal($"导入唛头失败：没有找到客户名称为Nobody {kit.Tag}的客户，请检查！！！！", (string)answer["msg"]);
        // All rows or none: the first row's mark is not kept.
        Assert.Empty(Call("QueryShippingMarks", new { kit.Token, Keywords = kit.Tag })["data"].AsArray());
    }
}
