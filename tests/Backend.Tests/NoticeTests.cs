/*
 * Tests notices. Two are added, one is changed and the other forbidden, and both QueryAllNotice
 * (with a token) and QueryNotice (with an empty body) are checked. QueryNotice returns the newest
 * notice that is not forbidden. A notice needs a non-empty title and content that is not blank.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Notices: Notice/AddNotice ModifyNotice QueryNotice QueryAllNotice ForbiddenNotice
[Collection("api")]
public class NoticeTests(Api api)
{
    JsonNode Call(string action, object body) => api.Post("Notice/" + action, body);

    [Fact]
    public void NoticesAreAddedChangedForbiddenAndQueried()
    {
        string token = Api.Token(7, 73), tag = Guid.NewGuid().ToString("N")[..6];
        // QueryAllNotice may also hold notices from other runs, so results are narrowed to titles
        // ending in this run's tag.
        JsonNode[] All() => Call("QueryAllNotice", new { Token = token })["data"].AsArray().Where(n => ((string)n["Title"]).EndsWith(tag)).ToArray();

        Assert.Equal(0, (int)Call("AddNotice", new { Token = token, Title = "Holiday " + tag, Content = "The warehouse is closed on Friday.", CompanyId = 73 })["code"]);
        Assert.Equal(0, (int)Call("AddNotice", new { Token = token, Title = "Sea rates " + tag, Content = "New sea rates from Monday.", CompanyId = 73 })["code"]);

        var notices = All();
        Assert.Equal(new[] { "Sea rates " + tag, "Holiday " + tag }, notices.Select(n => (string)n["Title"]));
        Assert.Equal(7, (long)notices[0]["CreaterId"]);
        long rates = (long)notices[0]["Id"], holiday = (long)notices[1]["Id"];
        // Before anything is forbidden, QueryNotice returns rates, the newer notice. Once rates is
        // forbidden it returns holiday, with its changed content.
        Assert.Equal(rates, (long)Call("QueryNotice", new { })["data"]["Id"]);

        Assert.Equal(0, (int)Call("ModifyNotice", new { Token = token, Id = holiday, Content = "The warehouse is closed on Friday and Saturday." })["code"]);
        Assert.Equal(0, (int)Call("ForbiddenNotice", new { Token = token, IdCollection = new[] { rates }, Status = 1 })["code"]);

        var latest = Call("QueryNotice", new { })["data"];
        Assert.Equal(holiday, (long)latest["Id"]);
        Assert.Equal("The warehouse is closed on Friday and Saturday.", (string)latest["Content"]);
        // ForbidStatus comes back as a string: "1" for the forbidden rates notice and "0" for
        // holiday.
        Assert.Equal(new[] { "1", "0" }, All().Select(n => (string)n["ForbidStatus"]));
    }

    [Theory]
    [InlineData("", "Closed on Friday.", "公告标题不能为空")]
    [InlineData("Holiday", " ", "公告内容不能为空")]
    public void ATitleAndContentAreRequired(string title, string content, string message)
    {
        // In the second case the content is a single space, which is refused just as an empty
        // title is.
        var answer = Call("AddNotice", new { Token = Api.Token(7, 73), Title = title, Content = content, CompanyId = 73 });
        Assert.Equal(1, (int)answer["code"]);
        Assert.Contains(message, (string)answer["msg"]);
    }
}
