/*
 * Exercises the warehouse actions through the API. It adds, changes and forbids warehouses, lists
 * them for staff of different companies and for a customer, and rejects blank or repeated names.
 * Every test tags its names with a random suffix and passes it as Keywords. Queries therefore see
 * only that test's rows, although all tests share one database.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Warehouses: Warehouse/AddWarehouse ModifyWarehouse ForbiddenWarehouse QueryWarehouse
[Collection("api")]
public class WarehouseTests(Api api)
{
    /// <summary>
    /// Prefixes the controller route, so the tests name only the action.
    /// </summary>
    JsonNode Call(string action, object body) => api.Post("Warehouse/" + action, body);

    [Fact]
    public void WarehousesAreAddedChangedForbiddenAndQueried()
    {
        // The company in the token matches the CompanyId posted in the adds below.
        string token = Api.Token(7, 71), tag = Guid.NewGuid().ToString("N")[..6];
        // With no ForbidStatus the query lists only warehouses that are not forbidden, as the
        // single result after the forbid shows. Passing "1" lists only forbidden ones.
        JsonArray Query(string forbidStatus = null) =>
            Call("QueryWarehouse", new { Token = token, Keywords = tag, ForbidStatus = forbidStatus })["data"].AsArray();

        // NCompany is a comma-separated list of company ids. The queries return it as the same
        // string.
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = token, Number = "JK" + tag, Name = "Jakarta " + tag, Address = "Jl. Gaya Motor 1", Contact = "Budi", Tel = "021-5550101", CompanyId = 71, NCompany = "71,72" })["code"]);
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = token, Number = "SB" + tag, Name = "Surabaya " + tag, CompanyId = 71 })["code"]);

        var stored = Query();
        // The assertion relies on the answer listing the two warehouses in the order they were
        // added.
        Assert.Equal(new[] { "Jakarta " + tag, "Surabaya " + tag }, stored.Select(w => (string)w["Name"]));
        Assert.Equal("Jl. Gaya Motor 1", (string)stored[0]["Address"]);
        Assert.Equal("71,72", (string)stored[0]["NCompany"]);
        long jakarta = (long)stored[0]["Id"], surabaya = (long)stored[1]["Id"];

        // Only some fields are sent. The later assertions check the name, telephone and
        // shared-company list that were changed.
        Assert.Equal(0, (int)Call("ModifyWarehouse", new { Token = token, Id = surabaya, Name = "Surabaya East " + tag, Tel = "031-7770202", NCompany = "72" })["code"]);
        // Status 1 forbids the warehouse. Afterwards the default query holds only the other
        // warehouse, and the forbidden query holds only this one.
        Assert.Equal(0, (int)Call("ForbiddenWarehouse", new { Token = token, IdCollection = new[] { jakarta }, Status = 1 })["code"]);

        var active = Assert.Single(Query());
        Assert.Equal("Surabaya East " + tag, (string)active["Name"]);
        Assert.Equal("031-7770202", (string)active["Tel"]);
        Assert.Equal("72", (string)active["NCompany"]);
        Assert.Equal(jakarta, (long)Assert.Single(Query("1"))["Id"]);
    }

    [Fact]
    public void StaffSeeOnlyTheWarehousesOfTheirCompanyOrSharedWithIt()
    {
        string tag = Guid.NewGuid().ToString("N")[..6];
        // Company 74 owns the warehouse and shares it with company 75 through NCompany.
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = Api.Token(7, 74), Name = "Medan " + tag, CompanyId = 74, NCompany = "75" })["code"]);

        // Returns the owning CompanyId of each tagged warehouse that staff of the given company
        // can see.
        long[] Seen(long companyId) => Call("QueryWarehouse", new { Token = Api.Token(7, companyId), Keywords = tag })["data"].AsArray().Select(w => (long)w["CompanyId"]).ToArray();
        // The owner and the shared company each see the warehouse once. Unrelated company 76 sees
        // nothing.
        Assert.Equal(new[] { 74L }, Seen(74));
        Assert.Equal(new[] { 74L }, Seen(75));
        Assert.Empty(Seen(76));
    }

    [Fact]
    public void ACustomerSeesTheWarehousesOfItsCompany()
    {
        string token = Api.Token(7, 1), tag = Guid.NewGuid().ToString("N")[..6];
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = token, Name = "Jakarta " + tag, CompanyId = 1 })["code"]);
        // A warehouse of a different company is added with the same tag. The customer's query must
        // leave it out.
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = Api.Token(7, 74), Name = "Medan " + tag, CompanyId = 74 })["code"]);
        var kit = new Kit(api);
        kit.AddCustomer("WC" + tag);

        var seen = Call("QueryWarehouse", new { Token = kit.CustomerToken("WC" + tag), Keywords = tag })["data"].AsArray();
        Assert.Equal("Jakarta " + tag, (string)Assert.Single(seen)["Name"]);
    }

    [Fact]
    public void ANameIsRequiredAndUnique()
    {
        string token = Api.Token(7, 71), name = "Bandung " + Guid.NewGuid().ToString("N")[..6];
        Assert.Equal(0, (int)Call("AddWarehouse", new { Token = token, Name = name, CompanyId = 71 })["code"]);

        // A repeat of an existing name answers code 1, with a message that quotes the name.
        var repeated = Call("AddWarehouse", new { Token = token, Name = name, CompanyId = 71 });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Contains($"仓库名称:{name}不允许重复", (string)repeated["msg"]);
        // A name of only whitespace counts as blank and is refused with the empty-name message.
        var blank = Call("AddWarehouse", new { Token = token, Name = " ", CompanyId = 71 });
        Assert.Equal(1, (int)blank["code"]);
        Assert.Contains("仓库名称不能为空", (string)blank["msg"]);
    }
}
