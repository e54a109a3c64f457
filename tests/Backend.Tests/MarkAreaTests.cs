/*
 * Tests how marks are linked to storage areas inside one warehouse. Links are added one at a time
 * and in batches, listed by warehouse, changed, found from a waybill's mark text and deleted. A
 * mark may hold only one area per warehouse, and a batch that contains an already linked mark adds
 * nothing. Each test makes its own warehouse through Kit, so queries by StockId see only that
 * test's rows.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Mark areas: MarkArea/AddMarkArea ModifyMarkArea DeleteMarkArea QueryMarkArea BatchAddMarkArea BatchDeleteMarkArea
[Collection("api")]
public class MarkAreaTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("MarkArea/" + action, body);

    [Fact]
    public void MarksAreLinkedToAreasChangedAndDeleted()
    {
        string token = Api.Token(7, 77), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        long stock = new Kit(api).AddWarehouse("Jakarta " + tag, 77);
        JsonArray Query(object filter) => Call("QueryMarkArea", filter)["data"].AsArray();

        Assert.Equal(0, (int)Call("AddMarkArea", new { Token = token, StockId = stock, Mark = "BD" + tag, Area = "A-01" })["code"]);
        // One mark a line; a line without its own area takes Area.
        Assert.Equal(0, (int)Call("BatchAddMarkArea", new { Token = token, StockId = stock, Marks = $"SR{tag}\nMD{tag} B-02\nPL{tag},B-03", Area = "B-01" })["code"]);

        var links = Query(new { Token = token, StockId = stock });
        // The expected order is the reverse of the order the marks were sent. The batch's last
        // line PL comes first and the single add BD comes last. MD and PL carry their own areas
        // B-02 and B-03, and SR takes the batch Area B-01.
        Assert.Equal(new[] { "PL" + tag, "MD" + tag, "SR" + tag, "BD" + tag }, links.Select(l => (string)l["Mark"]));
        Assert.Equal(new[] { "B-03", "B-02", "B-01", "A-01" }, links.Select(l => (string)l["Area"]));
        Assert.All(links, l => Assert.Equal("Jakarta " + tag, (string)l["StockName"]));
        // The ids follow that same order: ids[3] is the BD link, and ids[0], ids[1] and ids[2] are
        // PL, MD and SR.
        long[] ids = links.Select(l => (long)l["Id"]).ToArray();

        Assert.Equal(0, (int)Call("ModifyMarkArea", new { Token = token, Id = ids[3], Area = "A-09" })["code"]);
        // A waybill's mark text finds the area of the mark it holds.
        Assert.Equal("A-09", (string)Assert.Single(Query(new { Token = token, WaybillMark = $"BD{tag}-0012 Budi" }))["Area"]);

        Assert.Equal(0, (int)Call("DeleteMarkArea", new { Token = token, Id = ids[0] })["code"]);
        Assert.Equal(0, (int)Call("BatchDeleteMarkArea", new { Token = token, Ids = new[] { ids[1], ids[2] } })["code"]);
        // After one single delete and one batch delete, the BD link is the only one left in the
        // warehouse.
        Assert.Equal("BD" + tag, (string)Assert.Single(Query(new { Token = token, StockId = stock }))["Mark"]);
    }

    [Fact]
    public void AMarkHasOneAreaInAWarehouse()
    {
        string token = Api.Token(7, 77), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        long stock = new Kit(api).AddWarehouse("Bekasi " + tag, 77);
        Assert.Equal(0, (int)Call("AddMarkArea", new { Token = token, StockId = stock, Mark = "BD" + tag, Area = "A-01" })["code"]);

        var repeated = Call("AddMarkArea", new { Token = token, StockId = stock, Mark = "BD" + tag, Area = "A-02" });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Contains($"唛头BD{tag}在该仓库已关联库区", (string)repeated["msg"]);
        // A batch holding a linked mark adds none of its marks.
        var batch = Call("BatchAddMarkArea", new { Token = token, StockId = stock, Marks = $"SR{tag}\nBD{tag}", Area = "B-01" });
        Assert.Equal(1, (int)batch["code"]);
        Assert.Contains($"唛头BD{tag}在该仓库已关联库区", (string)batch["msg"]);
        // Only the first BD link remains, so SR from the refused batch was not stored either.
        Assert.Single(Call("QueryMarkArea", new { Token = token, StockId = stock })["data"].AsArray());
    }

    [Theory]
    [InlineData("AddMarkArea", "库区不能为空")]
    [InlineData("DeleteMarkArea", "需要指定删除记录的ID")]
    [InlineData("BatchDeleteMarkArea", "需要指定删除记录的ID")]
    public void AnAreaOrIdIsRequired(string action, string message)
    {
        // One body carries Mark, Area and Ids for all three actions. The empty Area stops the add,
        // and the empty Ids with no Id stop both deletes.
        var answer = Call(action, new { Token = Api.Token(7, 77), Mark = "BD001", Area = "", Ids = Array.Empty<long>() });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Contains(message, (string)answer["msg"]);
    }
}
