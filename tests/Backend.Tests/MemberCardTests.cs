/*
 * Tests member cards for a company: cards are added, changed, forbidden and given to customers,
 * listed by part of their name and by ForbidStatus, and read back by a customer with its own
 * token. The administrator token differs from the plain one only by its post. A plain token is
 * refused every write action, while queries accept it. Card names must be unique, and a customer
 * can be given a card only once.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace Backend.Tests;

// Member cards: MemberCardInfo/AddMemberCard ModifyMemberCard QueryMemberCard ForbiddenMemberCard GiveMemberCard QueryMemberCardbyCustomer
[Collection("api")]
public class MemberCardTests(Api api)
{
    readonly Kit kit = new(api);
    JsonNode Call(string action, object body) => api.Post("MemberCardInfo/" + action, body);

    [Fact]
    public void CardsAreAddedChangedGivenAndForbidden()
    {
        string admin = Api.Token(1, 1, post: "管理员"), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        // Cards queries with the plain token, so reading needs no administrator post. Passing the
        // tag as Name matches both cards of this run.
        JsonArray Cards(string forbidStatus = null) =>
            Call("QueryMemberCard", new { Token = Api.Token(1, 1), CompanyId = 81, Name = tag, ForbidStatus = forbidStatus })["data"].AsArray();

        Assert.Equal(0, (int)Call("AddMemberCard", new { Token = admin, Name = "Gold " + tag, Price = 100, Discount = 9, ValidDays = 365, CompanyId = 81, Remarks = "one year" })["code"]);
        Assert.Equal(0, (int)Call("AddMemberCard", new { Token = admin, Name = "Silver " + tag, Price = 50, Discount = 9.5, CompanyId = 81 })["code"]);
        var cards = Cards();
        // Silver was added second but is listed first, so this assertion expects the newest card
        // at the top.
        Assert.Equal(new[] { "Silver " + tag, "Gold " + tag }, cards.Select(c => (string)c["Name"]));
        // CreaterId is expected to be 1, the first number given to Api.Token for the admin token
        // that added the card.
        Assert.Equal((100m, 9m, 365, "one year", 1L), ((decimal)cards[1]["Price"], (decimal)cards[1]["Discount"], (int)cards[1]["ValidDays"], (string)cards[1]["Remarks"], (long)cards[1]["CreaterId"]));
        long silver = (long)cards[0]["Id"], gold = (long)cards[1]["Id"];

        // Only Price is sent here. The later check that the forbidden silver card shows 45 proves
        // the change was saved.
        Assert.Equal(0, (int)Call("ModifyMemberCard", new { Token = admin, Id = silver, Price = 45 })["code"]);
        long customer = kit.AddCustomer("MB" + tag);
        Assert.Equal(0, (int)Call("GiveMemberCard", new { Token = admin, CustomerId = customer, MemberCardId = gold })["code"]);
        Assert.Equal(0, (int)Call("GiveMemberCard", new { Token = admin, CustomerId = customer, MemberCardId = silver })["code"]);
        Assert.Equal(0, (int)Call("ForbiddenMemberCard", new { Token = admin, IdCollection = new[] { silver }, Status = 1 })["code"]);

        // With silver forbidden, the unfiltered query returns gold alone, and ForbidStatus "1"
        // returns silver with its changed price.
        Assert.Equal(gold, (long)Assert.Single(Cards())["Id"]);
        var forbidden = Assert.Single(Cards("1"));
        Assert.Equal((silver, 45m), ((long)forbidden["Id"], (decimal)forbidden["Price"]));

        // The customer sees its cards with its own token: the silver one shows as disabled, the gold one runs a year.
        string customerToken = kit.CustomerToken("MB" + tag);
        var held = Call("QueryMemberCardbyCustomer", new { Token = customerToken, CustomerId = customer })["data"].AsArray();
        // The held cards come back in the reverse order of giving. Silver shows as disabled
        // because the card itself was forbidden after it was given.
        Assert.Equal(new[] { ("Silver " + tag, "已禁用"), ("Gold " + tag, "有效") }, held.Select(c => ((string)c["MemberCardName"], (string)c["Status"])));
        // Silver was added without ValidDays and has no EndDate. Gold's EndDate is its BegDate
        // plus its 365 ValidDays, compared as yyyy-MM-dd.
        Assert.Null((string)held[0]["EndDate"]);
        Assert.Equal(DateTime.Parse((string)held[1]["BegDate"]).AddDays(365).ToString("yyyy-MM-dd"), (string)held[1]["EndDate"]);
    }

    [Theory]
    [InlineData("AddMemberCard", "会员卡添加失败：您没有新增会员卡的权限！！！！")]
    [InlineData("ModifyMemberCard", "会员卡修改失败：您没有修改会员卡的权限！！！！")]
    [InlineData("ForbiddenMemberCard", "禁用反禁用客户：您没有禁用会员卡的权限！！！！")]
    [InlineData("GiveMemberCard", "赠送客户会员卡失败：您没有修改会员卡的权限！！！！")]
    public void WritesNeedAnAdministrator(string action, string message)
    {
        // One body fills every field that any of the four actions reads, so each refusal can only
        // come from the token lacking the administrator post.
        var refused = Call(action, new { Token = Api.Token(1, 1), Name = "Bronze", Id = 1, IdCollection = new[] { 1 }, Status = 1, CustomerId = 1, MemberCardId = 1 });
        Assert.Equal((1, message), ((int)refused["code"], (string)refused["msg"]));
    }

    [Fact]
    public void ACardNameIsUniqueAndACardIsGivenOnce()
    {
        string admin = Api.Token(1, 1, post: "管理员"), tag = Guid.NewGuid().ToString("N")[..6].ToUpper();
        Assert.Equal(0, (int)Call("AddMemberCard", new { Token = admin, Name = "Platinum " + tag, Price = 300, CompanyId = 82 })["code"]);
        var repeated = Call("AddMemberCard", new { Token = admin, Name = "Platinum " + tag, Price = 200, CompanyId = 82 });
        // The repeat differs only in Price and is still refused, with the full name in the
        // message.
        Assert.Equal((1, $"会员卡添加失败：会员卡名称:Platinum {tag}不允许重复，请核查！！"), ((int)repeated["code"], (string)repeated["msg"]));

        long card = (long)Assert.Single(Call("QueryMemberCard", new { Token = admin, CompanyId = 82, Name = tag })["data"].AsArray())["Id"];
        long customer = kit.AddCustomer("MG" + tag);
        Assert.Equal(0, (int)Call("GiveMemberCard", new { Token = admin, CustomerId = customer, MemberCardId = card })["code"]);
        var again = Call("GiveMemberCard", new { Token = admin, CustomerId = customer, MemberCardId = card });
        Assert.Equal((1, $"赠送客户会员卡失败：客户已持有会员卡Platinum {tag}，不能重复赠送！！"), ((int)again["code"], (string)again["msg"]));
        // The refused second gift leaves the customer holding a single card.
        Assert.Single(Call("QueryMemberCardbyCustomer", new { Token = admin, CustomerId = customer })["data"].AsArray());
    }
}
