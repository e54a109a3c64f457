using Xunit;

namespace Backend.Tests;

// J21 Customs and delivery: Container/CustomsDeclarationPassed CustomsClearancePassed DeliveryThrough ImportActualDeclarAmount ImportActualClearanceAmount ImportActualDeliveryAmount
[Collection("api")]
public class ContainerCustomsTests(Api api)
{
    // No action reads the passed flags (FISDECLARANT, FISCLEARANCEPERSON, FISDELIVER) or the imported amounts back;
    // a pass stamps the container's modifier, which QueryContainer shows.
    [Fact]
    public void ContainersPassCustomsDeclarationClearanceAndDelivery()
    {
        var s = new ContainerSetup(api);
        long c1 = s.AddContainer("PK"), c2 = s.AddContainer("PG");
        string salesman = Api.Token(2, 1);

        Assert.Equal("操作成功！", (string)s.Call("CustomsDeclarationPassed", new { Token = salesman, IdCollection = new[] { c1, c2 }, Status = 1 })["msg"]);
        Assert.Equal(new[] { "业务员", "业务员" }, new[] { "PK", "PG" }.Select(p => (string)s.Query(p + s.Tag)["ModiferName"]));
        Assert.Equal("操作成功！", (string)s.Call("CustomsClearancePassed", new { s.Token, IdCollection = new[] { c1 }, Status = 1 })["msg"]);
        Assert.Equal("操作成功！", (string)s.Call("DeliveryThrough", new { s.Token, IdCollection = new[] { c1 }, Status = 1 })["msg"]);
        Assert.Equal(new[] { "管理员", "业务员" }, new[] { "PK", "PG" }.Select(p => (string)s.Query(p + s.Tag)["ModiferName"]));

        Assert.Equal("派送通过/反通过失败，请联系管理员！", (string)s.Call("DeliveryThrough", new { s.Token, IdCollection = new[] { long.MaxValue }, Status = 1 })["msg"]);
        Assert.Equal("报关通过/反通过失败：Id不允许为空！！", (string)s.Call("CustomsDeclarationPassed", new { s.Token, IdCollection = new long[0], Status = 1 })["msg"]);
    }

    [Fact]
    public void ActualAmountsAreImportedByExternalNumberFromAnUploadedFile()
    {
        var s = new ContainerSetup(api);
        s.AddContainer("PA", "CMAU" + s.Tag);
        string amounts = s.Upload("amounts.xlsx", ContainerSetup.Sheet(new[] { "外部柜号", "金额" }, new[] { "CMAU" + s.Tag, "1200" }, new[] { "CMAU" + s.Tag, "1350.5" }));

        Assert.Equal("导入报关实付费用成功！", (string)s.Call("ImportActualDeclarAmount", new { s.Token, FilePath = amounts })["msg"]);
        Assert.Equal("导入清关实付费用成功！", (string)s.Call("ImportActualClearanceAmount", new { s.Token, FilePath = amounts })["msg"]);
        Assert.Equal("导入派送实付费用成功！", (string)s.Call("ImportActualDeliveryAmount", new { s.Token, FilePath = amounts })["msg"]);

        string noNumber = s.Upload("amounts.xlsx", ContainerSetup.Sheet(new[] { "柜号", "金额" }, new[] { "CMAU" + s.Tag, "1200" }));
        Assert.Equal("导入清关实付费用失败：文件中必须要有【外部柜号】列!！", (string)s.Call("ImportActualClearanceAmount", new { s.Token, FilePath = noNumber })["msg"]);
        Assert.Equal("导入派送实付费用失败：找不到上传文件!！", (string)s.Call("ImportActualDeliveryAmount", new { s.Token, FilePath = "missing-" + amounts })["msg"]);
    }
}
