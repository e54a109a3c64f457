using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Push to all: Track/AddAllPushMessage
[Collection("api")]
public class AllPushMessageTests(Api api)
{
    /// <summary>The queued messages (T_BD_PUSH, read through the generic data action) whose content holds the text.</summary>
    JsonArray Queued(string token, string text) =>
        api.Post("Currency/GetDataList", new { Token = token, bm表名 = "T_BD_PUSH", fhdtj返回的条件 = $" and FCONTENT like '%{text}%'" })["data"].AsArray();

    [Fact]
    public void AMessageIsQueuedForEveryActiveWeChatCustomer()
    {
        string token = Api.Token(1, 1), tag = Guid.NewGuid().ToString("N")[..6];
        // Two customers come in through the official account; one of them is then disabled.
        long[] ids = new[] { "a", "b" }.Select(c => (long)api.Post("WxPay/WxGzhLogin", new { Code = c + tag, Company = "1" })["data"]["Id"]).ToArray();
        Assert.Equal(0, (int)api.Post("Customer/ForbiddenCustomer", new { Token = token, IdCollection = new[] { ids[1] }, Status = 1 })["code"]);
        var openIds = api.Post("Currency/GetDataList", new { Token = token, bm表名 = "T_BD_CUSTOMER", fhdtj返回的条件 = $" and FID in ({ids[0]},{ids[1]})", sidx = "FID" })["data"]
            .AsArray().Select(c => (string)c["FOPENID"]).ToArray();

        var sent = api.Post("Track/AddAllPushMessage", new { Token = token, Title = "春节放假 " + tag, Remarks = "2月10日至17日仓库放假" });
        Assert.Equal("更新运单轨迹推送消息成功！", (string)sent["msg"]);
        var queued = Queued(token, "春节放假 " + tag);
        Assert.Contains(openIds[0], queued.Select(m => (string)m["FOPENID"]));
        Assert.DoesNotContain(openIds[1], queued.Select(m => (string)m["FOPENID"]));
        Assert.All(queued, m => Assert.Equal("未推送", (string)m["ISPUSH"]));
        var content = JsonNode.Parse((string)queued.First(m => (string)m["FOPENID"] == openIds[0])["FCONTENT"]);
        Assert.Equal("2月10日至17日仓库放假", (string)content["remarks"]);

        // With an openid the message goes to that customer only.
        Assert.Equal(0, (int)api.Post("Track/AddAllPushMessage", new { Token = token, openid = openIds[0], Boby = "到货通知 " + tag })["code"]);
        Assert.Equal(openIds[0], (string)Assert.Single(Queued(token, "到货通知 " + tag))["FOPENID"]);
    }

    [Fact]
    public void AMessageWithoutContentIsRefused()
    {
        var answer = api.Post("Track/AddAllPushMessage", new { Token = Api.Token(1, 1), Title = " ", Remarks = "" });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal("运单更新轨迹推送消息失败：推送内容不能为空！！", (string)answer["msg"]);
    }
}
