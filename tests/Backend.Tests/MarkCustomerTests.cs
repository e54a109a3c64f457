/*
 * Exercises the MarkCustomer endpoints through Call, which prefixes the controller route: linking
 * marks to customers singly and in batches, querying by customer, id, contained text and waybill
 * text, renaming, deleting, and the refusals for overlapping marks and empty input. Each test
 * makes its own customers through the Kit and builds every mark from a fresh six-character tag, so
 * marks left by other runs or tests never match its queries.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Mark customers: MarkCustomer/AddMarkCustomer ModifyMarkCustomer DeleteMarkCustomer QueryMarkCustomer BatchAddMarkCustomer BatchDeleteMarkCustomer
[Collection("api")]
public class MarkCustomerTests(Api api)
{
    readonly Kit kit = new(api);
    JsonNode Call(string action, object body) => api.Post("MarkCustomer/" + action, body);

    [Fact]
    public void MarksAreLinkedToCustomersChangedAndDeleted()
    {
        // The local tag goes into both the customer numbers and the marks; Query and every filter
        // below rely on it to see only this test's rows.
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        JsonArray Query(object filter) => Call("QueryMarkCustomer", filter)["data"].AsArray();
        long budi = kit.AddCustomer("MK" + tag + "B"), sari = kit.AddCustomer("MK" + tag + "S");

        Assert.Equal(0, (int)Call("AddMarkCustomer", new { Token = token, Mark = "BDJ-" + tag, CustomerId = budi })["code"]);
        // One Marks text with two marks separated by CR LF yields two rows for the second
        // customer, as the next query shows.
        Assert.Equal(0, (int)Call("BatchAddMarkCustomer", new { Token = token, Marks = $"SRI1-{tag}\r\nSRI2-{tag}", CustomerId = sari })["code"]);
        var saris = Query(new { Token = token, CustomerId = sari });
        // The order is newest first: SRI2, added after SRI1, comes back at index 0, and the id
        // reads two lines down depend on that order.
        Assert.Equal(new[] { "SRI2-" + tag, "SRI1-" + tag }, saris.Select(m => (string)m["Mark"]));
        Assert.All(saris, m => Assert.Equal(("MK" + tag + "S", "Toko MK" + tag + "S"), ((string)m["CustomerNumber"], (string)m["CustomerName"])));
        long sri2 = (long)saris[0]["Id"], sri1 = (long)saris[1]["Id"];
        long bdj = (long)Assert.Single(Query(new { Token = token, CustomerId = budi }))["Id"];

        // A mark is looked up by its id, and by the waybill text it appears in.
        Assert.Equal(0, (int)Call("ModifyMarkCustomer", new { Token = token, Id = bdj, Mark = "BDJ9-" + tag })["code"]);
        var byId = Assert.Single(Query(new { Token = token, Id = bdj }));
        Assert.Equal(("BDJ9-" + tag, budi), ((string)byId["Mark"], (long)byId["CustomerId"]));
        // WaybillMark works the other way round from Mark: it finds a stored mark that appears
        // inside a longer waybill text such as this carton label.
        Assert.Equal(sri2, (long)Assert.Single(Query(new { Token = token, WaybillMark = $"SRI2-{tag} carton 5/8" }))["Id"]);

        Assert.Equal(0, (int)Call("DeleteMarkCustomer", new { Token = token, Id = sri1 })["code"]);
        Assert.Equal(0, (int)Call("BatchDeleteMarkCustomer", new { Token = token, Ids = new[] { sri2 } })["code"]);
        Assert.Empty(Query(new { Token = token, CustomerId = sari }));
        // The Mark filter matches stored marks containing the tag, and only the renamed first mark
        // is left, since both of the second customer's marks are deleted.
        Assert.Equal(bdj, (long)Assert.Single(Query(new { Token = token, Mark = tag }))["Id"]);
    }

    [Fact]
    public void AMarkBelongsToOneCustomer()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        long customer = kit.AddCustomer("MO" + tag);
        Assert.Equal(0, (int)Call("AddMarkCustomer", new { Token = token, Mark = "KL-" + tag + "-01", CustomerId = customer })["code"]);

        // A single mark is refused when a linked mark contains it; a batch when it holds a linked mark.
        var single = Call("AddMarkCustomer", new { Token = token, Mark = "KL-" + tag, CustomerId = customer });
        // The new mark KL-tag is contained in the linked KL-tag-01, so it is refused with code 1
        // even though the customer is the same.
        Assert.Equal((1, $"添加失败：添加失败,Error:唛头KL-{tag}已关联客户，新增失败!！"), ((int)single["code"], (string)single["msg"]));
        var batch = Call("BatchAddMarkCustomer", new { Token = token, Marks = $"PG-{tag}\nKL-{tag}-01", CustomerId = customer });
        // The batch is refused as a whole, because its second mark is already linked: PG-tag,
        // though new, is not added either.
        Assert.Equal((1, $"批量添加失败：批量添加失败,Error:唛头KL-{tag}-01已关联客户，新增失败!！"), ((int)batch["code"], (string)batch["msg"]));
        // Neither refused call added a row, so the customer still has its one mark.
        Assert.Single(Call("QueryMarkCustomer", new { Token = token, CustomerId = customer })["data"].AsArray());
    }

    [Theory]
    [InlineData("AddMarkCustomer", "添加失败：添加失败,Error:唛头不能为空！")]
    [InlineData("BatchAddMarkCustomer", "批量添加失败：批量添加失败,Error:唛头不能为空！")]
    [InlineData("DeleteMarkCustomer", "删除失败：需要指定删除记录的ID！！")]
    [InlineData("BatchDeleteMarkCustomer", "批量删除失败：需要指定删除记录的ID！！")]
    public void AMarkOrAnIdIsRequired(string action, string message)
    {
        // One body serves all four actions: empty Mark and Marks for the adds, and an empty Ids
        // array with no Id for the deletes.
        var refused = Call(action, new { Token = Api.Token(1, 1), Mark = "", Marks = "", CustomerId = 1, Ids = new long[0] });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
    }
}
