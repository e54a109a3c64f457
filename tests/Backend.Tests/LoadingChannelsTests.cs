/*
 * Exercises the loading-channel endpoints through the shared Api helper, reading code, msg and
 * data from each JSON answer, where code 0 is success and 1 a refusal. One test checks that a bad
 * token is refused. The other adds two channels, rejects a repeated name, changes one channel,
 * forbids the other and checks what the query returns with and without a ForbidStatus filter.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Loading channels: LoadingChannels/AddLoadingChannels ModifyLoadingChannels ForbiddenLoadingChannels QueryLoadingChannels
[Collection("api")]
public class LoadingChannelsTests(Api api)
{
    [Fact]
    public void QueryWithoutAValidTokenIsRefused()
    {
        // "not-a-token" matches no login, so the query fails on identity with code 1 and never
        // returns data.
        var answer = api.Post("LoadingChannels/QueryLoadingChannels", new { Token = "not-a-token" });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal("身份识别错误，请重新登录！", (string)answer["msg"]);
    }

    [Fact]
    public void ChannelsAreAddedChangedForbiddenAndQueried()
    {
        // The six hex digits taken from a fresh Guid keep this run's names distinct from earlier
        // rows, so the duplicate check fires only on the name repeated below.
        string token = Api.Token(7, 51), tag = Guid.NewGuid().ToString("N")[..6];
        JsonNode Call(string action, object body) => api.Post("LoadingChannels/" + action, body);
        JsonArray Query(string forbidStatus = null) =>
            Call("QueryLoadingChannels", new { Token = token, ForbidStatus = forbidStatus })["data"].AsArray();

        Assert.Equal(0, (int)Call("AddLoadingChannels", new { Token = token, Number = "S" + tag, Name = "sea " + tag, Seq = 1, CompanyId = 51, NCompany = "51,52" })["code"]);
        Assert.Equal(0, (int)Call("AddLoadingChannels", new { Token = token, Number = "A" + tag, Name = "air " + tag, Seq = 2, CompanyId = 51 })["code"]);
        // The Number is new but the Name equals the first channel's, so this code 1 comes from the
        // name alone.
        var repeated = Call("AddLoadingChannels", new { Token = token, Number = "X" + tag, Name = "sea " + tag, CompanyId = 51 });
        Assert.Equal(1, (int)repeated["code"]);
        Assert.Contains("不允许重复", (string)repeated["msg"]);

        var channels = Query();
        Assert.Equal(new[] { "sea " + tag, "air " + tag }, channels.Select(c => (string)c["Name"]));
        Assert.Equal("51,52", (string)channels[0]["NCompany"]);
        long sea = (long)channels[0]["Id"], air = (long)channels[1]["Id"];

        Assert.Equal(0, (int)Call("ModifyLoadingChannels", new { Token = token, Id = air, Name = "air express " + tag, NCompany = "52" })["code"]);
        Assert.Equal(0, (int)Call("ForbiddenLoadingChannels", new { Token = token, IdCollection = new[] { sea }, Status = 1 })["code"]);

        var active = Query();
        Assert.Equal("air express " + tag, (string)Assert.Single(active)["Name"]);
        Assert.Equal("52", (string)active[0]["NCompany"]);
        // Query("1") lists only forbidden channels, so it holds the sea channel, while Query()
        // with no filter shows only the changed air channel.
        Assert.Equal(sea, (long)Assert.Single(Query("1"))["Id"]);
    }
}
