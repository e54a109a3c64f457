/*
 * Tests messages that a messaging platform pushes for a user's openid. They are stored without a
 * token, listed by openid with an optional Status filter, and marked read by the client's receipt.
 * A message with an empty openid is refused.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Offline push messages: OfflinePushMessage/AddOfflinePushMessage ModifyOfflinePushMessage QueryOfflinePushMessage
[Collection("api")]
public class OfflinePushMessageTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("OfflinePushMessage/" + action, body);

    [Fact]
    public void MessagesAreAddedQueriedAndMarkedRead()
    {
        // A random openid suffix keeps this run's messages apart, since every query filters by
        // OpenId.
        string token = Api.Token(7, 1), openId = "oKf" + Guid.NewGuid().ToString("N")[..10];
        JsonArray Query(string status = null) => Call("QueryOfflinePushMessage", new { Token = token, OpenId = openId, Status = status })["data"].AsArray();

        // The messaging platform posts these without a token; time is in seconds since 1970.
        Assert.Equal(0, (int)Call("AddOfflinePushMessage", new { openid = openId, nick_name = "Budi", user_name = "budi01", scene = "1", content = "Where is my parcel?", time = 1765000000, channel_path = "pages/index", long_channel_path = "pages/index?id=1" })["code"]);
        Assert.Equal(0, (int)Call("AddOfflinePushMessage", new { openid = openId, nick_name = "Budi", user_name = "budi01", scene = "1", content = "It is urgent.", time = 1765000100 })["code"]);

        var messages = Query();
        // The message with the later time is listed first, and both start with Status "0", meaning
        // unread.
        Assert.Equal(new[] { "It is urgent.", "Where is my parcel?" }, messages.Select(m => (string)m["Content"]));
        Assert.Equal(new[] { "0", "0" }, messages.Select(m => (string)m["Status"]));
        // PushDate holds the Unix seconds turned into local time as yyyy-MM-dd HH:mm:ss. It is
        // compared with the same conversion done on the test machine.
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1765000000).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), (string)messages[1]["PushDate"]);
        // The snake-case field long_channel_path comes back as LongChannelPath.
        Assert.Equal("pages/index?id=1", (string)messages[1]["LongChannelPath"]);

        // The client's receipt: no status means read.
        Assert.Equal(0, (int)Call("ModifyOfflinePushMessage", new { Token = token, Id = (long)messages[1]["Id"] })["code"]);
        // After the receipt, only the first message has Status "1", and the second stays "0".
        Assert.Equal("Where is my parcel?", (string)Assert.Single(Query("1"))["Content"]);
        Assert.Equal("It is urgent.", (string)Assert.Single(Query("0"))["Content"]);
    }

    [Fact]
    public void AMessageWithoutOpenIdIsRefused()
    {
        var answer = Call("AddOfflinePushMessage", new { openid = "", content = "Where is my parcel?", time = 1765000000 });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Contains("消息的openid不能为空", (string)answer["msg"]);
    }
}
