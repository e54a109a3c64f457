/*
 * Checks the customs declaration, clearance and delivery pass actions, and the three imports of
 * actually paid amounts. A pass can be seen only through the container's modifier name. The first
 * test therefore uses two tokens with different user names, so the asserts can tell which
 * containers each action changed. The import test builds a spreadsheet, uploads it and reads the
 * container table rows directly.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Customs and delivery: Container/CustomsDeclarationPassed CustomsClearancePassed DeliveryThrough ImportActualDeclarAmount ImportActualClearanceAmount ImportActualDeliveryAmount
[Collection("api")]
public class ContainerCustomsTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    // No action reads the passed flags (FISDECLARANT, FISCLEARANCEPERSON, FISDELIVER) back; a pass stamps the container's
    // modifier, which QueryContainer shows. The imported amounts are read back as the generic data page reads them.
    [Fact]
    public void ContainersPassCustomsDeclarationClearanceAndDelivery()
    {
        var kit = new Kit(api);
        long c1 = kit.AddContainer("PK"), c2 = kit.AddContainer("PG");
        // This session's user shows under a different modifier name from the kit's user, so each
        // later pass can be traced to the containers it touched.
        string salesman = Api.Token(2, 1);

        Assert.Equal("操作成功！", (string)Call("CustomsDeclarationPassed", new { Token = salesman, IdCollection = new[] { c1, c2 }, Status = 1 })["msg"]);
        Assert.Equal(new[] { "业务员", "业务员" }, new[] { "PK", "PG" }.Select(p => (string)kit.Container(p + kit.Tag)["ModiferName"]));
        // Only c1 is passed here with the kit token. Afterwards c1 carries the kit user's name,
        // while c2 keeps the name from the declaration pass.
        Assert.Equal("操作成功！", (string)Call("CustomsClearancePassed", new { kit.Token, IdCollection = new[] { c1 }, Status = 1 })["msg"]);
        Assert.Equal("操作成功！", (string)Call("DeliveryThrough", new { kit.Token, IdCollection = new[] { c1 }, Status = 1 })["msg"]);
        Assert.Equal(new[] { "管理员", "业务员" }, new[] { "PK", "PG" }.Select(p => (string)kit.Container(p + kit.Tag)["ModiferName"]));

        // An id that matches no container gets the generic failure message. An empty id list is
        // rejected with its own validation message.
        Assert.Equal("派送通过/反通过失败，请联系管理员！", (string)Call("DeliveryThrough", new { kit.Token, IdCollection = new[] { long.MaxValue }, Status = 1 })["msg"]);
        Assert.Equal("报关通过/反通过失败：Id不允许为空！！", (string)Call("CustomsDeclarationPassed", new { kit.Token, IdCollection = new long[0], Status = 1 })["msg"]);
    }

    [Fact]
    public void ActualAmountsAreImportedByExternalNumberFromAnUploadedFile()
    {
        var kit = new Kit(api);
        kit.AddContainer("PA", new { ExternalNO = "CMAU" + kit.Tag + "A" });
        kit.AddContainer("PB", new { ExternalNO = "CMAU" + kit.Tag + "B" });
        // The headers name the external number and amount columns. Rows A and B carry 1200 and
        // 1350.5, and each import matches a row to its container by external number.
        string amounts = kit.Upload("Container/UpLoadContainerFile", "amounts.xlsx", Xlsx.Sheet(new[] { "外部柜号", "金额" }, new[] { "CMAU" + kit.Tag + "A", "1200" }, new[] { "CMAU" + kit.Tag + "B", "1350.5" }));

        Assert.Equal("导入报关实付费用成功！", (string)Call("ImportActualDeclarAmount", new { kit.Token, FilePath = amounts })["msg"]);
        Assert.Equal("导入清关实付费用成功！", (string)Call("ImportActualClearanceAmount", new { kit.Token, FilePath = amounts })["msg"]);
        Assert.Equal("导入派送实付费用成功！", (string)Call("ImportActualDeliveryAmount", new { kit.Token, FilePath = amounts })["msg"]);
        // Ordering by external number puts A before B, matching the tuple order. Each row must
        // hold the same amount in all three columns, since the same file fed all three imports.
        var rows = kit.Rows("T_SAL_CONTAINER", $" and FEXTERNALNO like 'CMAU{kit.Tag}%'").OrderBy(r => (string)r["FEXTERNALNO"]);
        Assert.Equal(new[] { (1200m, 1200m, 1200m), (1350.5m, 1350.5m, 1350.5m) },
            rows.Select(r => ((decimal)r["FACTUALDECLARAMOUNT"], (decimal)r["FACTUALCLEARANCEAMOUNT"], (decimal)r["FACTUALDELIVERYAMOUNT"])));

        // This sheet labels its number column differently, so it lacks the external number column
        // the import requires.
        string noNumber = kit.Upload("Container/UpLoadContainerFile", "amounts.xlsx", Xlsx.Sheet(new[] { "柜号", "金额" }, new[] { "CMAU" + kit.Tag, "1200" }));
        Assert.Equal("导入清关实付费用失败：文件中必须要有【外部柜号】列!！", (string)Call("ImportActualClearanceAmount", new { kit.Token, FilePath = noNumber })["msg"]);
        // Prefixing the uploaded path gives a path that no upload produced, which is reported as a
        // file that cannot be found.
        Assert.Equal("导入派送实付费用失败：找不到上传文件!！", (string)Call("ImportActualDeliveryAmount", new { kit.Token, FilePath = "missing-" + amounts })["msg"]);
    }
}
