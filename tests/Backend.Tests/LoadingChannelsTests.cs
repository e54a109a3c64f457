using Xunit;

namespace Backend.Tests;

[Collection("api")]
public class LoadingChannelsTests(Api api)
{
    [Theory]
    [InlineData("")]
    [InlineData("not-a-token")]
    public void QueryWithoutAValidTokenIsRefused(string token)
    {
        var answer = api.Post("LoadingChannels/QueryLoadingChannels", new { Token = token });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Equal("身份识别错误，请重新登录！", (string)answer["msg"]);
    }
}
