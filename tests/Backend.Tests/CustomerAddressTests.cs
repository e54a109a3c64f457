/*
 * Covers a customer's addresses: they are added, listed, changed and deleted, and an incomplete
 * one is refused. It also covers the lookups built on other data: group cities, the destination
 * tree of pick-up points and free-text address parsing. Staff calls use the token from
 * Api.Token(1, 1). Customers and shipping marks are made through the Kit, and groups are written
 * with Currency/MakeData.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Addresses: Customer/AddCustomerAddress ModifyCustomerAddress QueryCustomerAddress DeleteCustomerAddress QueryKOLAddress QueryGroupCity QueryKOLCity AutoCompleteAddress QueryDestination
[Collection("api")]
public class CustomerAddressTests(Api api)
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets a Kit with its own tag.
    /// </summary>
    readonly Kit kit = new(api);
    JsonNode Call(string action, object body) => api.Post("Customer/" + action, body);

    [Fact]
    public void AddressesAreAddedChangedAndDeleted()
    {
        // The customer number ends in six random uppercase hex characters, so repeated runs add
        // distinct customers.
        string token = Api.Token(1, 1), number = "AD" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        long customer = kit.AddCustomer(number);
        JsonArray Query() => Call("QueryCustomerAddress", new { Token = token, CustomerId = $"{customer}" })["data"].AsArray();

        // The first address sets IsDefault and a State. The second has no State but a receiving
        // company, which must survive the later change.
        Assert.Equal(0, (int)Call("AddCustomerAddress", new { Token = token, CustomerId = customer, CustomerNumber = number, Contact = "Budi", Phone = "0812345", PostCode = "40000", Address = "Jl. Raya 1", CountryId = 4, State = "Selangor", City = "Shah Alam", IsDefault = "1" })["code"]);
        Assert.Equal(0, (int)Call("AddCustomerAddress", new { Token = token, CustomerId = customer, CustomerNumber = number, Contact = "Siti", Phone = "0813777", PostCode = "10000", Address = "Jl. Penang 2", CountryId = 4, City = "George Town", ReceveCompany = "PT Siti" })["code"]);
        var addresses = Query();
        // The list is newest first: Siti, added second, comes before Budi.
        Assert.Equal(new[] { "Siti", "Budi" }, addresses.Select(a => (string)a["Contact"]));
        // The reply resolves CountryId 4 to its country name and echoes the customer number on
        // each address.
        Assert.Equal(("Shah Alam", "40000", "1", "马来西亚", number), ((string)addresses[1]["City"], (string)addresses[1]["PostCode"], (string)addresses[1]["IsDefault"], (string)addresses[1]["CountryName"], (string)addresses[1]["CustomerNumber"]));
        long siti = (long)addresses[0]["Id"], budi = (long)addresses[1]["Id"];

        // ReceveCompany is not sent here, yet the check below still finds "PT Siti", so fields
        // left out of a change keep their values.
        Assert.Equal(0, (int)Call("ModifyCustomerAddress", new { Token = token, Id = siti, Contact = "Siti Rahma", Phone = "0813999", PostCode = "10050", Address = "Jl. Penang 20", CountryId = 4, City = "George Town" })["code"]);
        Assert.Equal(0, (int)Call("DeleteCustomerAddress", new { Token = token, Id = budi, CustomerId = customer })["code"]);
        // After Budi is deleted, exactly Siti's changed address remains.
        var left = Assert.Single(Query());
        Assert.Equal(("Siti Rahma", "0813999", "10050", "Jl. Penang 20", "PT Siti"), ((string)left["Contact"], (string)left["Phone"], (string)left["PostCode"], (string)left["Address"], (string)left["ReceveCompany"]));
    }

    [Fact]
    public void AnIncompleteAddressIsRefused()
    {
        // Contact is empty, so the add is refused with code 1 even though the other fields are
        // filled.
        var refused = Call("AddCustomerAddress", new { Token = Api.Token(1, 1), CustomerId = 1, Contact = "", Phone = "0812", PostCode = "40000", Address = "Jl. Raya 1" });
        Assert.Equal((1, "地址信息不完整！"), ((int)refused["code"], (string)refused["msg"]));
    }

    [Fact]
    public void GroupCitiesAndPickUpPointsAreOffered()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        string[] Cities(string action, object body) => Call(action, body)["data"].AsArray().Select(c => (string)c["City"]).ToArray();

        // A KOL's open group (written through the generic writer: no action of this API makes groups) and a customer it invited.
        long kol = kit.AddCustomer("KO" + tag), fan = kit.AddCustomer("KF" + tag, kol);
        // The group belongs to the KOL customer, is still open and ends 30 days from today. Its
        // city carries the tag so the checks can find it among other groups.
        Assert.Equal(1, (int)api.Post("Currency/MakeData", new { Token = token, bm表名 = "T_SAL_GROUP", tjdsz提交的数组 = new[] {
            new { FNAME = "Group " + tag, FCUSTOMERID = $"{kol}", FCOUNTRYID = "4", FSTATE = "Johor", FCITY = "Johor Bahru " + tag, FADDR = "Jl. Tebrau 8", FCONTACT = "Ali", FTEL = "07-111", FSTATUS = "未截团", FENDDATE = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd") } } })["count"]);
        var group = Assert.Single(Call("QueryKOLAddress", new { Token = token, CustomerId = kol })["data"].AsArray());
        // KOLName is the KOL's customer name, which Kit.AddCustomer builds as "Toko " plus the
        // number.
        Assert.Equal(("Group " + tag, "Toko KO" + tag, "马来西亚", "Jl. Tebrau 8"), ((string)group["Name"], (string)group["KOLName"], (string)group["CountryName"], (string)group["Address"]));
        // Other groups may exist, so the test only requires that this city is among them.
        Assert.Contains("Johor Bahru " + tag, Cities("QueryGroupCity", new { Token = token }));
        // The invited customer sees exactly the city of its inviter's group.
        Assert.Equal(new[] { "Johor Bahru " + tag }, Cities("QueryKOLCity", new { Token = token, CustomerId = fan }));

        // A pick-up point (a shipping mark tagged 自提) shows in the destination tree: country, state, city.
        Assert.Equal(0, (int)api.Post("WayBill/AddShippingMarks", new { Token = token, Number = "PU" + tag, CustomerId = kol, Tag = "自提", ShipToCountry = 4, ShipToState = "Perak " + tag, ShipToCity = "Ipoh " + tag, ShipToAddr = "Gudang Ipoh", ShipToContact = "Ali", ShipToTel = "05-222" })["code"]);
        // The tree is a flat list of name, value and parent nodes. A country's value is the parent
        // of its states, and a state's value is the parent of its cities.
        var tree = Call("QueryDestination", new { Token = token })["data"].AsArray();
        var state = tree.Single(n => (string)n["name"] == "Perak " + tag);
        Assert.Equal(4L, (long)state["parent"]);
        Assert.Contains(tree, n => (string)n["name"] == "马来西亚" && (long)n["value"] == 4);
        Assert.Equal((long)state["value"], (long)tree.Single(n => (string)n["name"] == "Ipoh " + tag)["parent"]);

        // Free text is split into contact, phone, address and post code.
        var parsed = Call("AutoCompleteAddress", new { Address = "收件人：Budi\n电话：0812345\n地址：Jl. Raya 1, Shah Alam\n40000" })["data"];
        Assert.Equal(("Budi", "0812345", "Jl. Raya 1, Shah Alam", "40000"), ((string)parsed["Contact"], (string)parsed["Phone"], (string)parsed["Address"], (string)parsed["PostCode"]));
    }
}
