/*
 * Exercises the container-cost actions over HTTP and checks only the msg text each answer carries.
 * The fact makes a container through Kit and stamps its costs with user 2's token, then reads the
 * modifier name back. It then adds one expense of each of two types and shows a repeated type
 * refused on add and on modify. The theory sends each expense action a body with no container or
 * row id, and each action must refuse it with its own message.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Container costs: Container/UpdateContainerCost AddContainerExpense ModifyContainerExpense DeleteContainerExpense
[Collection("api")]
public class ContainerCostTests(Api api)
{
    /// <summary>
    /// Adds the Container/ prefix; api.Post has already required a success HTTP status, so refusals
    /// show up only in msg.
    /// </summary>
    JsonNode Call(string action, object body) => api.Post("Container/" + action, body);

    // Seed expense types: 2 运费, 21 报关费. No action lists a container's expense rows (T_SAL_CONTAINER_FEE holds only the
    // container and the type), so their ids are not known to a client; the one-row-per-type rule is what shows.
    [Fact]
    public void AContainerTakesOneExpenseOfEachTypeAndItsCostsAreStamped()
    {
        var kit = new Kit(api);
        long c = kit.AddContainer("CS");
        // Token(2, 1) signs in as user 2, so the container read back by its prefix plus kit.Tag
        // names 业务员 as its last modifier.
        Assert.Equal("批量修改柜子费用信息成功！", (string)Call("UpdateContainerCost", new { Token = Api.Token(2, 1), ContainerCostCollection = new[] { new { Id = c } } })["msg"]);
        Assert.Equal("业务员", (string)kit.Container("CS" + kit.Tag)["ModiferName"]);

        Assert.Equal("柜子费用明细添加成功", (string)Call("AddContainerExpense", new { kit.Token, ContainerId = c, FeeTypeId = 2 })["msg"]);
        Assert.Equal("柜子费用明细添加成功", (string)Call("AddContainerExpense", new { kit.Token, ContainerId = c, FeeTypeId = 21 })["msg"]);
        Assert.Equal("柜子费用明细添加失败：请不要添加相同费用类型的数据！", (string)Call("AddContainerExpense", new { kit.Token, ContainerId = c, FeeTypeId = 21 })["msg"]);
        // long.MaxValue names no expense row, yet the modify is refused because type 2 is already
        // on container c.
        Assert.Equal("修改柜子费用明细失败：已有相同费用类型的数据！", (string)Call("ModifyContainerExpense", new { kit.Token, Id = long.MaxValue, ContainerId = c, FeeTypeId = 2 })["msg"]);
        Assert.Equal("删除柜子费用成功！", (string)Call("DeleteContainerExpense", new { kit.Token, Id = long.MaxValue, ContainerId = c })["msg"]);
        Assert.Equal("删除柜子费用失败：柜子不存在。！", (string)Call("DeleteContainerExpense", new { kit.Token, Id = long.MaxValue, ContainerId = long.MaxValue })["msg"]);
    }

    [Theory]
    [InlineData("AddContainerExpense", "柜子费用明细添加失败：柜子不可为空 ！")]
    [InlineData("ModifyContainerExpense", "修改柜子费用明细失败：传入的参数不可为空 ！")]
    [InlineData("DeleteContainerExpense", "删除柜子费用失败：传入的参数不对，订单Id不允许为空！！")]
    public void AnExpenseNeedsItsContainerOrId(string action, string message) =>
        Assert.Equal(message, (string)api.Post("Container/" + action, new { Token = Api.Token(1, 1), FeeTypeId = 2 })["msg"]);
}
